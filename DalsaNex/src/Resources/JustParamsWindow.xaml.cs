using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BelviLia;

namespace DalsaNex.Resources
{
    /// <summary>
    /// A window to facilitate selecting a Parameter as a Connection starting point.
    /// </summary>
    public partial class JustParamsWindow : Window
    {
        // a pointer to the connection being handled
        Connection thisconnection;
        // local copy of the selected user input
        BelviLia.Input SelectedInput;
        // local reference to the source Block
        VisualBlock Outblock;
        // local reference to the destination Block
        VisualBlock Inblock;


        /// <summary>
        /// Lists only persistent inputs, which count as stored parameters.
        /// </summary>
        public JustParamsWindow(DesignerItem inputBlock, Connection newThis)
        {
            basic_settup main = basic_settup.Instance;
            Owner = main;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            thisconnection = newThis;
            
            Inblock = (VisualBlock)inputBlock.Content;
            // This list is built once, so inputs added to the block later are not shown.
            List<BelviLia.Input> paramsOnly = new List<global::BelviLia.Input>();
            foreach(BelviLia.Input i in Inblock.Inputs)
            {
                if(i.Persistent)
                {
                    paramsOnly.Add(i);
                }
            }
            inputdgrid.ItemsSource = paramsOnly;

        }

        /// <summary>
        /// Called when OK is clicked. Saves the selection and marks this window
        /// as result OK.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (inputdgrid.SelectedItem != null)
            {
                SelectedInput = (BelviLia.Input)inputdgrid.SelectedItem;
                thisconnection.Input = SelectedInput;
                thisconnection.sinkaddNum = Inblock.addNum;
                this.DialogResult = true;
            }
            else
            {
                // With nothing picked the first parameter is used. If the block has no persistent
                // input, SelectedInput is null and a null input is still stored with a true
                // result.
                inputdgrid.SelectedIndex = 0;
                SelectedInput = (BelviLia.Input)inputdgrid.SelectedItem;
                thisconnection.Input = SelectedInput;
                thisconnection.sinkaddNum = Inblock.addNum;
                this.DialogResult = true;
            }
            

            this.Close();
        }
    }
}

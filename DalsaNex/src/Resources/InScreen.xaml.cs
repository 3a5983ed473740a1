using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using BelviLia;

namespace DalsaNex.Resources
{
    /// <summary>
    /// A simpler version of the InOutScreen window when the starting connection point is selected from
    /// a parameter.
    /// </summary>
    public partial class InScreen : Window
    {
        // a pointer to the connection being handled
        Connection thisconnection;
        // keep track of which input the user has and will select
        BelviLia.Input SelectedInput;
        // local reference to the source Block
        VisualBlock Outblock;
        // local reference to the destination Block
        VisualBlock Inblock;
        // local reference to the destination "Block+Text"
        DesignerItem InputBloxen;
        // a list of Inputs that will be presented to the user as not selectable (prevents redundant Connections)
        List<string> Blacklist = new List<string>();
        
        /// <summary>
        /// Unlike InOutScreen, this dialog performs no empty-block check when opened; an input block
        /// with no inputs simply closes without a result on OK.
        /// </summary>
        public InScreen(DesignerItem inputBlock, Connection newThis)
        {
            basic_settup main = basic_settup.Instance;
            Owner = main;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            thisconnection = newThis;
            
            Inblock = (VisualBlock)inputBlock.Content;
            inputdgrid.ItemsSource = Inblock.Inputs;
            InputBloxen = inputBlock;
            buildBlacklist();
            inputdgrid.LoadingRow += new EventHandler<DataGridRowEventArgs>(inrowLoaded);


        }


        /// <summary>
        /// Populates a list of inputs that should not be selectable to prevent redundant connections.
        /// </summary>
        private void buildBlacklist()
        {
            Blacklist = new List<string>();
            List<Connector> ourconnectors = new List<Connector>();
            // Assumes the item's parent is a DesignerCanvas; the cast throws otherwise.
            DesignerCanvas parentDesignerCanvas = (DesignerCanvas)InputBloxen.Parent;
            parentDesignerCanvas.GetConnectors(InputBloxen, ourconnectors);

            foreach (Connector node in ourconnectors)
            {
                foreach (Connection connect in node.Connections)
                {
                    // Every input already named by a connection into this block is blocked, with no
                    // exception for the connection being edited. Links that start at this block,
                    // as in InOutScreen, are skipped.
                    for (int i = 0; i < inputdgrid.Items.Count; i++)
                    {
                        if (connect.Source.ParentDesignerItem != InputBloxen && ((BelviLia.Input)inputdgrid.Items[i]).Name == connect.InputName)
                        {
                            Blacklist.Add(connect.InputName);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Callback when a row of the input DataGrid is loaded. Greys out and disables
        /// inputs that are not selectable.
        /// </summary>
        private void inrowLoaded(object sender, DataGridRowEventArgs e)
        {
            Input input = (Input)e.Row.Item;

            if (Blacklist.Contains(input.Name))
            {
                e.Row.Foreground = Brushes.Gray;
                e.Row.IsEnabled = false;

            }
            else
            {
                e.Row.Foreground = Brushes.Black;
                e.Row.IsEnabled = true;
            }
        }

        /// <summary>
        /// Called when the user hits OK. Saves off the selections and closes this window.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the input side is filled in; the output side of the connection is expected to
            // be set by the caller.
            if (inputdgrid.SelectedItem != null)
            {
                SelectedInput = (BelviLia.Input)inputdgrid.SelectedItem;
                thisconnection.Input = SelectedInput;
                thisconnection.sinkaddNum = Inblock.addNum;
                this.DialogResult = true;
            }
            else
            {
                // If the first input is blacklisted, no input is set and the window closes without
                // a result, which ShowDialog reports as false.
                if (inputdgrid.Items.Count > 0 && !(Blacklist.Contains(((BelviLia.Input)inputdgrid.Items[0]).Name)))
                {
                    inputdgrid.SelectedIndex = 0;
                    SelectedInput = (BelviLia.Input)inputdgrid.SelectedItem;
                    thisconnection.Input = SelectedInput;
                    thisconnection.sinkaddNum = Inblock.addNum;
                    this.DialogResult = true;
                }
            }


            this.Close();
        }
    }
}

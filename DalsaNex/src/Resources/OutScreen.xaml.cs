/*
 * A dialog that picks which output of a source block a connection carries. It lists the block's
 * outputs, and on OK stores the chosen output and the block's addNum on the connection. If nothing
 * is selected, the first row is selected and used.
 */
using System.Windows;
using System.Windows.Controls;
using BelviLia;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for OutScreen.xaml
    /// </summary>
    public partial class OutScreen : Window
    {
        Connection thisconnection;
        Output SelectedOutput;
        VisualBlock Outblock;

        public OutScreen(DesignerItem outputBlock, Connection newThis)
        {
            basic_settup b = basic_settup.Instance;
            this.Owner = b;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            thisconnection = newThis;
            // The designer item's content is the block model itself, so its outputs can be bound
            // directly.
            Outblock = (VisualBlock)outputBlock.Content;
            outputdgrid.ItemsSource = Outblock.Outputs;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (outputdgrid.SelectedItem != null)
            {
                SelectedOutput = (Output)outputdgrid.SelectedItem;
                thisconnection.Output = SelectedOutput;
                thisconnection.sourceaddNum = Outblock.addNum;
            }
            else
            {
                // Without a selection, row 0 is chosen programmatically before reading
                // SelectedItem.
                outputdgrid.SelectedIndex = 0;
                SelectedOutput = (Output)outputdgrid.SelectedItem;
                thisconnection.Output = SelectedOutput;
                thisconnection.sourceaddNum = Outblock.addNum;
            }
            this.DialogResult = true;
            this.Close();
        }
    }
}

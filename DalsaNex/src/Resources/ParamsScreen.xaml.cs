/*
 * A dialog that edits a visual block's input values and block number. The grid works on a clone of
 * the inputs, so edits reach the block only when committed. Each cell edit is checked against the
 * input's Min1 and Max1. When the node manager reports an examiner, a valid value is written out
 * at once through writeParameter and copied into the block. Confirm parses the block number,
 * installs the cloned inputs, relinks incoming connections to them and refreshes the block's text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BelviLia;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for ParamsScreen.xaml
    /// </summary>
    public partial class ParamsScreen : Window
    {
        DesignerItem thisItem;
        VisualBlock thisBlock;
        basic_settup bas;
        int newNum;
        List<BelviLia.Input> temp;
        public ParamsScreen(DesignerItem item)
        {
            bas = basic_settup.Instance;
            this.Owner = bas;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            thisItem = item;
            thisBlock = (VisualBlock)item.Content;
            // Editing a clone lets edits be discarded by closing without confirming.
            temp = thisBlock.CloneInputs();
            // Only the value is edited here, the one field the range rules check and Save keeps;
            // the other generated columns are read-only.
            dgrid.AutoGeneratingColumn += (s, a) => a.Column.IsReadOnly = a.PropertyName != "Value";
            dgrid.ItemsSource = temp;
            blockNumtxtBox.Text = thisBlock.blockNumber.ToString();
            dgrid.CellEditEnding += new EventHandler<DataGridCellEditEndingEventArgs>(dgrid_CellEditEnding);
        }

        private void dgrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            DataGridRow dgr = (DataGridRow)e.Row;
            BelviLia.Input thisInput = (BelviLia.Input)dgr.Item;
            // Alert the user if he changed the contents of the cell to an invalid value.
            int previousValue = Convert.ToInt32(thisInput.Value);
            int max = Convert.ToInt32(thisInput.Max1);
            int min = Convert.ToInt32(thisInput.Min1);
            TextBox textBox = (TextBox)e.EditingElement;
            try
            {
                // Parsed as Int64 before comparing: with min 0 and max 255, "300" is rejected and
                // the old value restored. Non-numeric text throws and lands in the generic catch.
                if (Convert.ToInt64(textBox.Text) > max || Convert.ToInt64(textBox.Text) < min)
                {
                    textBox.Text = previousValue.ToString();
                    e.Cancel = true;
                    MessageBox.Show("Value is not within the Min-Max range", "Value not Commited", MessageBoxButton.OK);
                }
                else if (bas.thisNodeManager.checkForExaminer()) //Sends the value back to MIRINIA
                {
                    // The write happens before the local update, so a timeout leaves the local
                    // value unchanged.
                    bas.thisNodeManager.writeParameter(thisBlock, thisInput.Name, textBox.Text);
                    thisInput.Value = textBox.Text;
                    // The block number box is applied here too; text that is not a valid Int16
                    // throws and is handled by the generic catch.
                    newNum = Convert.ToInt16(blockNumtxtBox.Text);
                    thisBlock.Inputs = temp;
                    thisBlock.blockNumber = newNum;
                    thisBlock.changeTextBlock();
                    thisItem.Content = thisBlock;
                }
            }
            catch(TimeoutException) //Let the user know the value might not have been written
            {
                // The edit is cancelled and the cell reverted, since the write may not have
                // happened.
                MessageBox.Show("MIRINIA has not responded.  Value may not have been written.  Examine Block I/O may need to be restarted as well.", "No Response", MessageBoxButton.OK);
                e.Cancel = true;
                textBox.Text = previousValue.ToString();
            }
            catch(Exception)
            {
                MessageBox.Show("Value is not valid", "Value is not Valid", MessageBoxButton.OK);
                e.Cancel = true;
                textBox.Text = previousValue.ToString();
            }
        }

        private void confChanges_Click(object sender, RoutedEventArgs e)
        {
            short parsedNum;
            // Int16 limits the block number to -32768..32767; "40000" fails, and the dialog stays
            // open with nothing changed.
            if (!Int16.TryParse(blockNumtxtBox.Text, out parsedNum))
            {
                MessageBox.Show("Block number is not valid", "Value is not Valid", MessageBoxButton.OK);
                return;
            }
            newNum = parsedNum;
            thisBlock.Inputs = temp;
            thisBlock.blockNumber = newNum;
            List<Connector> blockConnectors = new List<Connector>();
            DesignerCanvas canvas2 = (DesignerCanvas)thisItem.Parent;
            canvas2.GetConnectors(thisItem, blockConnectors);
            foreach (Connector c in blockConnectors)
            {
                foreach (Connection con in c.Connections)
                {
                    // Only connections where this block's connector is the sink, that is incoming
                    // ones, carry one of its inputs.
                    if (con.Sink == c)
                    {
                        foreach (BelviLia.Input i in thisBlock.Inputs)
                        {
                            if (i.Name == con.Input.Name)
                            {
                                // The block's Inputs now points at the cloned list, so each
                                // connection is pointed at the clone with the same name to keep
                                // them shared.
                                con.Input = i;
                            }
                        }
                    }
                }
            }
            // The displayed text is rebuilt so the new block number and inputs show up.
            thisBlock.changeTextBlock();
            thisItem.Content = thisBlock;
            Close();
        }
    }
}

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
    /// Window to facilitate creation of Connections between two Blocks i.e. the selction of
    /// the specific Output and Input to be interconnected.
    /// </summary>
    public partial class InOutScreen : Window
    {
        // keeps track of the connection that is passed to this window
        Connection thisconnection;
        // keeps track of which input the user has and will select
        BelviLia.Input SelectedInput;
        // keeps track of which output the user has and will select
        BelviLia.Output SelectedOutput;
        // local reference to the source Block
        VisualBlock Outblock;
        // local reference to the destination Block
        VisualBlock Inblock;
        // local reference to the destination "Block+Text"
        DesignerItem InputBloxen;
        // local reference to the source "Block+Text"
        DesignerItem OutputBloxen;
        // if the selected input is discrete
        bool isInputDiscrete;
        // if the selected output is discrete
        bool isOutputDiscrete;
        // a list of Inputs that will be presented to the user as not selectable (prevents redundant Connections)
        List<string> Blacklist = new List<string>();
        // flag to not fail silently from blacklist
        public bool valid = true;
        
        
        /// <summary>
        /// Owner and centring must be set before the window is shown; the caller should check valid
        /// before showing it.
        /// </summary>
        public InOutScreen(DesignerItem outputBlock, DesignerItem inputBlock, Connection newThis)
        {
            basic_settup main = basic_settup.Instance;
            Owner = main;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            thisconnection = newThis;
            Outblock = (VisualBlock)outputBlock.Content;
            Inblock = (VisualBlock)inputBlock.Content;
            InputBloxen = inputBlock;
            OutputBloxen = outputBlock;

            // The grids exist only after InitializeComponent, so ItemsSource is set after it.
            InitializeComponent();
            outputdgrid.ItemsSource = Outblock.Outputs;
            inputdgrid.ItemsSource = Inblock.Inputs;

            // Handlers are attached only when both blocks have points, so an invalid dialog never
            // reacts to selection.
            if (checkInOut() == true)
            {
                buildBlacklist();
                inputdgrid.SelectionChanged += new SelectionChangedEventHandler(inputdgrid_SelectionChanged);
                outputdgrid.SelectionChanged += new SelectionChangedEventHandler(outputdgrid_SelectionChanged);
                inputdgrid.LoadingRow += new EventHandler<DataGridRowEventArgs>(inrowLoaded);
                valid = true;
            }
            else
            {
                valid = false;
            }
            

        }


        /// <summary>
        /// True only when the input block has an input and the output block has an output. On
        /// failure the user is told which block is empty and the connection reference is cleared.
        /// </summary>
        private bool? checkInOut()
        {
            if(Inblock.Inputs.Count >= 1 && Outblock.Outputs.Count >= 1)
            {
                return true;
            }
            else if (Inblock.Inputs.Count < 1)
            {
                MessageBox.Show("The block " + Inblock.DisplayName + " has no inputs.  A connection cannot be made.", "Invalid action", MessageBoxButton.OK);
                this.thisconnection = null;
                return false;
            }
            else if (Outblock.Outputs.Count < 1)
            {
                MessageBox.Show("The block " + Outblock.DisplayName + " has no outputs.  A connection cannot be made.", "Invalid action", MessageBoxButton.OK);
                this.thisconnection = null;
                return false;
            }
            return false;
        }
        

        /// <summary>
        /// Populates a list of inputs that should not be selectable to prevent redundant connections.
        /// </summary>
        private void buildBlacklist()
        {
            Blacklist = new List<string>();
            List<Connector> ourconnectors = new List<Connector>();
            // Assumes the destination item sits directly on a DesignerCanvas; any other parent
            // makes the cast throw.
            DesignerCanvas parentDesignerCanvas = (DesignerCanvas)InputBloxen.Parent;
            parentDesignerCanvas.GetConnectors(InputBloxen, ourconnectors);

            foreach (Connector node in ourconnectors)
            {
                foreach (Connection connect in node.Connections)
                {
                    // Links that start at the destination block itself are skipped, and the input
                    // this connection already uses stays selectable so it can be reselected.
                    if (connect.Source.ParentDesignerItem != InputBloxen)
                    {
                        for (int i = 0; i < inputdgrid.Items.Count; i++)
                        {
                            if ((((BelviLia.Input)inputdgrid.Items[i]).Name == connect.InputName) && (((BelviLia.Input)inputdgrid.Items[i]).Name != thisconnection.InputName))
                            {
                                Blacklist.Add(connect.InputName);
                            }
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
            // Rows are greyed and disabled as they load, so the blacklist must be built before the
            // grid creates rows.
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
        /// Callback to point SelectedInput to the input selected in the internal DataGrid.
        /// </summary>
        private void inputdgrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (inputdgrid.SelectedItem != null)
            {
                SelectedInput = (BelviLia.Input)inputdgrid.SelectedItem;
                // Only the "Bit" type counts as discrete; every other type is treated as analog
                // for the match check.
                if (SelectedInput.valType == "Bit")
                    isInputDiscrete = true;
                else
                    isInputDiscrete = false;
            }
        }
        
        /// <summary>
        /// Callback to point SelectedOutput to the output selected in the internal DataGrid.
        /// </summary>
        private void outputdgrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (outputdgrid.SelectedItem != null)
            {
                SelectedOutput = (BelviLia.Output)outputdgrid.SelectedItem;
                if (SelectedOutput.valType == "Bit")
                    isOutputDiscrete = true;
                else
                    isOutputDiscrete = false;
            }
        }

        /// <summary>
        /// Performs final checking and parameter setting on the selected Connection. Saves off user
        /// selected objects. Checks type equality between input and output. Closes the window by setting
        /// the DialogResult to indicate success (only if connection is successful).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing picked, the first output is chosen. The discrete flag is set by the
            // selection handler, since setting SelectedIndex raises it.
            if (outputdgrid.SelectedItem != null)
            {   
                SelectedOutput = (BelviLia.Output)outputdgrid.SelectedItem;
            }
            else
            {
                outputdgrid.SelectedIndex = 0;
                SelectedOutput = (BelviLia.Output)outputdgrid.SelectedItem;
            }
            
            if (inputdgrid.SelectedItem != null)
            {
                SelectedInput = (BelviLia.Input)inputdgrid.SelectedItem;
            }
            else
            {
                // The first input is used by default only when it is not blacklisted; otherwise
                // SelectedInput stays as last picked or null.
                if (!(Blacklist.Contains(((BelviLia.Input)inputdgrid.Items[0]).Name)))
                {
                    inputdgrid.SelectedIndex = 0;
                    SelectedInput = (BelviLia.Input)inputdgrid.SelectedItem;
                }
            }

            if (SelectedInput != null && SelectedOutput != null)
            {
                // Discrete may only feed discrete and analog only analog. On a mismatch the window
                // stays open so the user can choose again.
                if (isOutputDiscrete == isInputDiscrete)
                {
                    thisconnection.Output = SelectedOutput;
                    thisconnection.sourceaddNum = Outblock.addNum;
                    thisconnection.Input = SelectedInput;
                    thisconnection.sinkaddNum = Inblock.addNum;
                    this.DialogResult = true;
                    this.Close();
                }
                else
                {
                    string op, ip;
                    if (isOutputDiscrete)
                        op = "Discrete";
                    else
                        op = "Analog";
                    if (isInputDiscrete)
                        ip = "Discrete";
                    else
                        ip = "Analog";


                    MessageBox.Show("An output of type " + op + " can not be connected to an input of type " + ip + ".", "Type Mismatch", MessageBoxButton.OK);
                }
            }
            else
            {
                // With no usable pair the dialog closes with a false result and drops the
                // connection.
                thisconnection = null;
                this.DialogResult = false;
                this.Close();
            }
        }
    }
}

using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System;
using BelviLia;
using System.IO;
using DalsaNex.OutBuffer;

namespace DalsaNex.Resources
{
    /// <summary>
    /// hierarchy view for reading, editing and comparing node configurations.
    /// </summary>
    public partial class MIRINIAEditPage : Window
    {
        public NodeManager NMtoUse;            // a NodeManager object
        public NodeManager compareNodeManager; // a NodeManager object for MIRINIA Edit page to rompare
		private bool IsCompare;

        #region private GlobalVariable

		private static MIRINIAEditPage instance;
        /// <summary>
        /// Returns an instance of itself
        /// </summary>
        public static MIRINIAEditPage Instance
        {
            get { return instance; }
        }

        List<int> nodenums = new List<int>();
        #endregion


        #region public MIRINIAEditPage

        public MIRINIAEditPage()
		{
			this.InitializeComponent();

			// The last window constructed replaces the static Instance, so Instance refers to
			// whichever page was opened most recently.
			instance = this;
            
            // Creates a new nodeManager
			NMtoUse = new NodeManager();
			// adding commandbindings for Save, Saveas, and Open
			CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, NMtoUse.SaveAs_Executed,NMtoUse.Save_Enabled));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, NMtoUse.Save_Executed,NMtoUse.Save_Enabled));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, NMtoUse.Open_Executed));

			nodeCB.SelectionChanged += nodeCB_SelectionChanged;
            blockListGrid.SelectionChanged += blockListGrid_SelectionChanged;
            BlockInputs.CellEditEnding += igrid_CellEditEnding;
        }

        /// <summary>
        /// this closes the page
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (NMtoUse != null && NMtoUse.checkForExaminer())
            {
                NMtoUse.enterExamineMode();
            }
        }

        /// <summary>
        /// validates and commits a changed parameter value in the hierarchy view
        /// uses getters setters to send it to the visualblock which makes the changes to the node
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void igrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            DataGridRow row = e.Row;
            DataGridColumn column = e.Column;

            // The row item must be an Input, and Min1 and Max1 must parse as Int32 before the try
            // block, so a non-numeric limit throws here and is not caught. Unsigned 16-bit limits
            // such as 65535 fit.
            Input dataCast = (Input)row.Item;
            int max = Convert.ToInt32(dataCast.Max1);
            int min = Convert.ToInt32(dataCast.Min1);
            System.Windows.Controls.TextBox value = (System.Windows.Controls.TextBox)e.EditingElement;

            try
            {
                //keeps the value within its limits!
                if (Convert.ToInt64(value.Text) > max || Convert.ToInt64(value.Text) < min)
                {
                    // Rejected edits are reset to the minimum rather than the previous value, and
                    // cancelling keeps the row in edit mode showing that minimum.
                    value.Text = min.ToString();
                    e.Cancel = true;
                    MessageBox.Show("Value is not within the Min-Max range", "Value not Commited", MessageBoxButton.OK);

                }
                else
                {
                    // The parameter is written against the block selected in the left grid, so a
                    // block must be selected while an input is being edited or the unboxing cast
                    // throws and the catch reports the value as invalid.
                    KeyValuePair<int, VisualBlock> kvp = (KeyValuePair<int, VisualBlock>)blockListGrid.SelectedItem;
                    NMtoUse.writeParameter(kvp.Value, dataCast.Name, value.Text);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Value is not valid", "Value is not Valid", MessageBoxButton.OK);
                e.Cancel = true;
                value.Text = min.ToString();
            }
        }

        /// <summary>
        /// A null selection leaves the input and output grids showing the previous block; only the
        /// node change handler clears them.
        /// </summary>
        private void blockListGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (blockListGrid.SelectedItem != null)
            {
                KeyValuePair<int, VisualBlock> kvp = (KeyValuePair<int, VisualBlock>)blockListGrid.SelectedItem;
                BlockInputs.ItemsSource = kvp.Value.Inputs;
                BlockOutputs.ItemsSource = kvp.Value.Outputs;
                BlockNumber.Content = kvp.Key.ToString();

            }
        }

        private void nodeCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The grids are cleared before the null check so that switching or emptying the node
            // list never leaves inputs from another node editable.
            BlockInputs.ItemsSource = null;
            BlockOutputs.ItemsSource = null;

            if (nodeCB.SelectedItem == null)
                return;

            // SelectedItem is a node key from nodenums, not a list index, so it indexes Nodes by
            // key here.
            Node node = NMtoUse.Nodes[(int)nodeCB.SelectedItem];

            BlockNumberList blocknumlists = node.blockNum;
            // The numbered block lists are rebuilt from the loaded item set on every node change
            // before the grid is bound to them.
            blocknumlists.makenumberedBlockLists(node, BelviLia.GlobalVariables.LoadedItemSet);
            blockListGrid.ItemsSource = blocknumlists.numberedVisualBlockList;
        }

        #endregion

        #region non cd & xaml methods
        // constructor for use passing nodeMan & if it is a comapre or not
        public MIRINIAEditPage(NodeManager passedNM, bool isCompare)
        {
            // This constructor does not create a NodeManager; the passed manager must be non-null
            // because its handlers are bound immediately below.
            this.InitializeComponent();
	        // changes to distinguishn bewteen comp or normal version
	        IsCompare = isCompare;
	        instance = this;
	        // assigining passed NM to use in page
	        NMtoUse = passedNM;
			// adding commandbindings for Save, Saveas, and Open
            CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, NMtoUse.SaveAs_Executed,NMtoUse.Save_Enabled));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, NMtoUse.Save_Executed,NMtoUse.Save_Enabled));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, NMtoUse.Open_Executed));

			nodeCB.SelectionChanged += nodeCB_SelectionChanged;
            blockListGrid.SelectionChanged += blockListGrid_SelectionChanged;
            BlockInputs.CellEditEnding += igrid_CellEditEnding;
        }
        
        /// <summary>
        /// changes the hierarchy view to match the open check and pulls upto 4 items from nodemanager to build the label.
        /// </summary>
        public void postOpenVisualChanges()
        {
            // The selection is cleared and the list replaced, so setting SelectedIndex to 0 raises
            // the node change handler, which fills the block grid, even when a new read of the
            // node shown keeps the same node numbers.
            nodenums = new List<int>();
            foreach (int x in NMtoUse.Nodes.Keys)
            {
                nodenums.Add(x);
            }
            nodeCB.SelectedIndex = -1;
            nodeCB.ItemsSource = nodenums;
            nodeCB.SelectedIndex = 0;
            string temp = "";

            // distingushing  between comp or normal variables to pull
            if (IsCompare)
            {
                string bwid = CompareVariables.BlockwareID, bwver = CompareVariables.BlockwareVer, bwDesc = CompareVariables.BlockwareDes;

                // Identifier and version are each padded to 8 characters so the description starts
                // at column 16, e.g. "AB" and "1.2" give "AB      1.2     " followed by the
                // description.
                temp = bwid.PadRight(8) + bwver.PadRight(8) + bwDesc;
                blockNamelab.Content = temp;
                blockVersionlab.Content = CompareVariables.BLOCKWARE_MAJOR_VERSION + "." + CompareVariables.BLOCKWARE_MINOR_VERSION;
                memVersionlab.Content = CompareVariables.MEMORY_MAP_VERSION;
            }
            else
            {
                string bwid = GlobalVariables.BlockwareID, bwver = GlobalVariables.BlockwareVer, bwDesc = GlobalVariables.BlockwareDes;

                temp = bwid.PadRight(8) + bwver.PadRight(8) + bwDesc;
                blockNamelab.Content = temp;
                blockVersionlab.Content = GlobalVariables.BLOCKWARE_MAJOR_VERSION + "." + GlobalVariables.BLOCKWARE_MINOR_VERSION;
                memVersionlab.Content = GlobalVariables.MEMORY_MAP_VERSION;
            }

        }

        /// <summary>
        /// changes the hierarchy view to match the open check and pulls 4 items from nodemanager to build the label.
        /// </summary>
        internal void comppostOpenVisualChanges()
        {
            // Unlike postOpenVisualChanges, this always labels from CompareVariables regardless of
            // IsCompare.
            nodenums = new List<int>();
            foreach (int x in NMtoUse.Nodes.Keys)
            {
                nodenums.Add(x);
            }
            nodeCB.ItemsSource = nodenums;
            nodeCB.SelectedIndex = 0;
            string temp = "";

            string bwid = BelviLia.CompareVariables.BlockwareID, bwver = BelviLia.CompareVariables.BlockwareVer, bwDesc = BelviLia.CompareVariables.BlockwareDes;

            temp = bwid.PadRight(8) + bwver.PadRight(8) + bwDesc;
            blockNamelab.Content = temp;
            blockVersionlab.Content = CompareVariables.BLOCKWARE_MAJOR_VERSION + "." + CompareVariables.BLOCKWARE_MINOR_VERSION;
            memVersionlab.Content = CompareVariables.MEMORY_MAP_VERSION;
        }

        public void changeTitleBar()
        {
            if (GlobalVariables.FileName != null)
            {
                string uriPath = GlobalVariables.FileName;
                string filename = System.IO.Path.GetFileName(uriPath);
                Title = "MIRINIA_Edit : " + filename;
            }
            else
            {
                Title = "MIRINIA_Edit";
            }
        }

		// hierarchy view examine mode method for use
		private void ExamineIO_Click(object sender, RoutedEventArgs e)
        {
            // Examine mode is started for the node key shown in the combo box, which must have a
            // selection or the cast throws.
            NMtoUse.enterExamineModeEditVer(this, (int)nodeCB.SelectedItem);
        }

		// hierarchitectural view compare method
        private void compare_Click (object Sender, RoutedEventArgs e)
        {
            compareNodeManager = new NodeManager();
            compareNodeManager.OpenCompare();
            // The comparison runs against a freshly opened manager each time, replacing any
            // previous compareNodeManager.
            Compare.Compare2files(this.NMtoUse, compareNodeManager, false);
        }

		// upload readconfig in running
        public void upload()
        {
            NMtoUse.uploadReadConfig();
        }

		// upload readconfig to running button
        private void uploadButton_Click(object sender, RoutedEventArgs e)
        {
            upload();
        }

		// download method for hierarchy view
        public void download()
        {
            NMtoUse.download(0);
            // The view is rebuilt before OpenCheck runs, so labels and node list reflect the
            // downloaded data even if the check then reports problems.
            postOpenVisualChanges();
            NMtoUse.OpenCheck(false);
        }

		//open method for hierarchy view
        public void openReadFile()
        {
            compareNodeManager = new NodeManager();
            compareNodeManager.importReadDataFile();
            compareNodeManager.OpenCheck(true);
        }

		// open readconfig button for hierarchy
        private void openReadFile_Click(object sender, RoutedEventArgs e)
        {
            openReadFile();
        }

		// writereadconfig to file from hierarchy view
        public void writeReadFile()
        {
            NMtoUse.fwverFinder(NMtoUse.miriniaFinder());
            NMtoUse.Nodes[(int)nodeCB.SelectedItem].writeReadFile(NMtoUse.readFirmVersion);
        }

		// write readconfig button from hierarchy view
        private void writeReadFile_Click(object sender, RoutedEventArgs e)
        {
            writeReadFile();
        }

		// used this method incase more for the extension <DOWNLOAD>
        private void downloadButton_Click(object sender, RoutedEventArgs e)
        {
            download();
        }

		// used for the extension <EDIT>
        private void ParamEdit_Click(object sender, RoutedEventArgs e)
        {
            download();
        }

		// export method from hierarchy view
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in this order on one ErrorChecker and export happens only when its
            // report returns true.
            ErrorChecker errorCheck = new ErrorChecker(NMtoUse.Nodes, NMtoUse.MDBList);
            // Examine data for the node is built first so the block storage check has it to
            // inspect.
            NMtoUse.buildForExamine(NMtoUse.Nodes[(int)nodeCB.SelectedItem]);
            NMtoUse.Nodes[(int)nodeCB.SelectedItem].checkBlockStorage(errorCheck, false, true);
            errorCheck.globalIDCheck(false, true);
            errorCheck.preWriteErrorCheckRead(false);
            errorCheck.openCheck(NMtoUse.Nodes[(int)nodeCB.SelectedItem], null, true, false);

            if (errorCheck.CheckReport() == true)
                NMtoUse.Nodes[(int)nodeCB.SelectedItem].exportSDData();
        }

        // compare method for hierarchy view
        private void compareCurrButten_Click(object sender, RoutedEventArgs e)
        {
            NMtoUse.Nodes[(int)nodeCB.SelectedItem].compareNode();
        }

        private void ParamButton_Click(object sender, RoutedEventArgs e)
        {
            NMtoUse.Nodes[(int)nodeCB.SelectedItem].paramCopyNode();
        }

        /// <summary>
        /// opens blockware version file from hierarchy view. used for checking version compatability from readconfig to memory.
        /// </summary>
        private void OpenBV_Click(object sender, RoutedEventArgs e)
        {
            NMtoUse.openBlockwareVersionRead();
            comppostOpenVisualChanges();
        }
        /// <summary>
        /// sets the memorymap for a given file and checks for compatability issues.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void setMemoryMap_Click(object sender, RoutedEventArgs e)
        {
            // Without a blockware version loaded the user is asked to open one instead, and the
            // memory map is set only when at least one node exists.
            if (BelviLia.CompareVariables.BlockwareVersion != null)
            {
                if(NMtoUse.Nodes.Count>0)
                { NMtoUse.setMemoryMapRead();}
                
            }
            else
            { 
                NMtoUse.openBlockwareVersionRead();
            }

            comppostOpenVisualChanges();
        }

        private void runErrorCheck_Click(object Sender, RoutedEventArgs e)
        {
            NodeSelectPage NSP = new NodeSelectPage(NMtoUse);
            bool? result = NSP.ShowDialogIfNeeded();
            Node selectedNode;
            // Only a confirmed dialog result runs the check; cancelling or closing the node
            // selector does nothing.
            if (result == true && result.HasValue)
            {
                selectedNode = NSP.SelectedNode;

                NMtoUse.runReadErrorCheck(selectedNode, false);
            }
        }
        
        #endregion
    }
}

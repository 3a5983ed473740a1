using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Xps;
using ZoomAndPan;
using BelviLia;
using System.Windows.Xps.Packaging;
using DalsaNex.Resources;
using System.Xml.Serialization;
using System.Printing;
using System.Windows.Markup;  // want to avoid but ...
using DalsaNex.OutBuffer;
using Wpf.Controls;

namespace DalsaNex
{
    /// <summary>
    /// Interaction logic for basic_settup.xaml
    /// </summary>
    public partial class basic_settup : Window
    {
        /// <summary>
        /// Single owner of the open project's nodes and pages; every tab's node and page numbers
        /// are used as keys into its Nodes and NodePages, so a tab that outlives its canvas in this
        /// manager would throw on lookup.
        /// </summary>
        public NodeManager thisNodeManager;
        /// <summary>
        /// Replaced with a fresh NodeManager on every download, read-file open, compare and
        /// parameter import, so it only ever holds the most recent one of those.
        /// </summary>
        public NodeManager compareNodeManager;  // created only when running the compare window


        /// <summary>
        /// Set in the constructor, so the last constructed window wins; Instance returns null until
        /// the first window is built.
        /// </summary>
        private static basic_settup instance;    // singleton instance

        public basic_settup()
        {
            InitializeComponent();
            instance = this;

            // Must exist before the command bindings below, because they bind directly to this
            // instance's handlers; replacing thisNodeManager later would leave Save, Open and
            // Print pointing at the old manager.
            thisNodeManager = new NodeManager();

            CommandBindings.Add(new CommandBinding(ApplicationCommands.New, newButton_Click));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, this.thisNodeManager.SaveAs_Executed, this.thisNodeManager.Save_Enabled));

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, thisNodeManager.Save_Executed, thisNodeManager.Save_Enabled));

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, thisNodeManager.Open_Executed));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, thisNodeManager.Print_Executed, thisNodeManager.Print_Enabled));
            // Find is routed to this window rather than the manager so that Ctrl+F and the Edit
            // menu open the same FindandReplace window.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Find, this.findKeyCommand, this.findEnabled));   // takes a findKeyCommand routedeventhandler and findEnabled cameexecutedroutedeven

            // Loaded runs after the visual tree exists, so opening a file named on the command
            // line can create tabs safely.
            this.Loaded += new RoutedEventHandler(basic_settup_Loaded);  // if a file passed in from command line here are some setup function stuff


            // Marking RequestBringIntoView as handled stops the block panel scrolling by itself
            // whenever an item inside it gets focus.
            blockscroller.AddHandler(FrameworkElement.RequestBringIntoViewEvent, new RoutedEventHandler(HandleRequestBringIntoViewEvent));   // call HandleRequestBringIntoViewEvent
            blockExpander.AddHandler(FrameworkElement.RequestBringIntoViewEvent, new RoutedEventHandler(HandleRequestBringIntoViewEvent));   // call HandleRequestBringIntoViewEvent
            nonBlockExpander.AddHandler(FrameworkElement.RequestBringIntoViewEvent, new RoutedEventHandler(HandleRequestBringIntoViewEvent));   // call HandleRequestBringIntoViewEvent

            // Add event handlers
            this.tabControl1.TabItemAdded += new EventHandler<TabItemEventArgs>(tabControl_TabItemAdded);
            // Closing a tab detaches its canvas from the border; see tabControl_TabItemClosed.
            this.tabControl1.TabItemClosed += new EventHandler<TabItemEventArgs>(tabControl_TabItemClosed);

            this.tabControl1.SelectionChanged += new SelectionChangedEventHandler(tabControl_SelectionChanged);

            // Both text boxes push their values to the manager on every keystroke, so partial or
            // invalid input is expected and swallowed in the handlers.
            this.nextBlockNumber.TextChanged += new TextChangedEventHandler(nextblocknum_textchanged);
            this.blockIncrement.TextChanged += new TextChangedEventHandler(blockIncrement_textchanged);


        }
        private void BlockBoxItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        // the changes have not been save on closing so giving user the options to save or not
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Only asks when there are unsaved changes; No falls through and lets the window close
            // without saving.
            if (GlobalVariables.ChangesMade)
            {
                MessageBoxResult result =
                    MessageBox.Show("You have not saved your changes.  Would you like to Save?",
                    "Changes not Saved",
                    MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Yes)
                {
                   // save it 
                    thisNodeManager.Save(false);
                }
                else if (result == MessageBoxResult.No)
                {

                    
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    // Cancel is the only answer that keeps the window open; Yes saves and then
                    // closes.
                    e.Cancel = true;
                
                    // not closing
                }
            }
            base.OnClosing(e);

        }
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Leave examine mode before shutdown, since enterExamineMode is what toggles it here
            // as well.
            if (thisNodeManager.checkForExaminer() == true)
            {
                thisNodeManager.enterExamineMode(); // make sure stop being in examine mode to close
            }
            // closing the entire app 
            Application.Current.Shutdown();
        }

        /// <summary>
        /// CanExecute defaults to false, so Find stays disabled only while thisNodeManager is null.
        /// </summary>
        private void findEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.thisNodeManager != null)
            {
                // There is always going to be a nodeManager
                e.CanExecute = true;
            }
        }
        private void findKeyCommand(object sender, ExecutedRoutedEventArgs e)
        {
            FindandReplace fr = new FindandReplace(thisNodeManager);
            fr.Show();
        }

        /// <summary>
        /// Edit commands go to the canvas of the selected tab; without retargeting, cut, copy,
        /// paste and delete would act on whichever canvas was targeted before. Throws
        /// KeyNotFoundException if the tab's node or page is not in the manager.
        /// </summary>
        public void updateCommandBindings(Wpf.Controls.TabItem newSelected)
        {
            DesignerCanvas dc = thisNodeManager.Nodes[newSelected.nodeNumber].NodePages[newSelected.pageNumber];
            this.pasteMI.CommandTarget = dc;
            this.pasteKey.CommandTarget = dc;
            this.copyMI.CommandTarget = dc;
            this.copyKey.CommandTarget = dc;
            this.cutMI.CommandTarget = dc;
            this.cutKey.CommandTarget = dc;
            this.deleteMI.CommandTarget = dc;
            this.delKey.CommandTarget = dc;
            
        }

        private void blockIncrement_textchanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Convert.ToUInt16 rejects a negative or over 65535 next block number with an
                // OverflowException, and an empty or half-typed value with a FormatException; both
                // are ignored so typing can continue.
                thisNodeManager.updateNextblockandIncrement(Convert.ToUInt16(nextBlockNumber.Text), Convert.ToInt32(blockIncrement.Text));
            }
            catch (FormatException)
            {
                // number not complete yet while typing
            }
            catch (OverflowException)
            {
                // number out of range
            }
        }
        /// <summary>
        /// A negative value is reset to the current node's next block number; parse failures, or no
        /// node being viewed yet, are swallowed.
        /// </summary>
        private void nextblocknum_textchanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // want to catch a minus sign this way

                if (Convert.ToInt32(nextBlockNumber.Text) >= 0)
                {
                    // Both boxes are parsed on each change, so an incomplete increment also throws
                    // here and nothing is sent until both are valid numbers.
                    thisNodeManager.updateNextblockandIncrement(Convert.ToInt32(nextBlockNumber.Text), Convert.ToInt32(blockIncrement.Text));
                }
                else
                {
                    // Writing Text here raises this handler again with a non-negative value, which
                    // then updates the manager.
                    nextBlockNumber.Text = thisNodeManager.CurrentlyviewedNode.nextBlocknum.ToString();
                }
            }
            catch (Exception)
            {
                // not fully intialized yet - catch the exception
            }
        }






        /// <summary>
        /// Builds the tab view for an existing canvas in the order ScrollViewer, ZoomAndPanControl,
        /// Border, canvas; tabControl_TabItemClosed casts back through the same chain, so both must
        /// change together.
        /// </summary>
        public void addTab (DesignerCanvas dc)
        {
            Wpf.Controls.TabItem newTabItem = new Wpf.Controls.TabItem();

            TextBlock tabHeaderText = new TextBlock();
            // The header text is copied into the diagram group box when the tab is selected.
            tabHeaderText.Text = "Node " + dc.Node + " - Page " + dc.Page;
            // Only want this to be the size of the header and not any bigger but err ...
            tabHeaderText.TextTrimming = TextTrimming.CharacterEllipsis;
            tabHeaderText.TextWrapping = TextWrapping.NoWrap;
            newTabItem.Header = tabHeaderText;

            ScrollViewer sv = new ScrollViewer();
            sv.CanContentScroll = true;
            sv.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            sv.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;

            ZoomAndPanControl zoomAndPanControl = new ZoomAndPanControl();

            // Not sure why need ZoomAndPanControl MinContentScale =  0.2 however
            // 
            // 0.2 needed because .1 would zoom wayyyyy small - so being consistent with fixed access panel but I think could go as low as zero
            zoomAndPanControl.MinContentScale = .2;
            // The grey background shows around the page inside the zoom area, so the white page
            // edge stays visible.
            zoomAndPanControl.Background = Brushes.LightGray; // setting the background for designer canvas in zoomandpanControl!

            zoomAndPanControl.ContentOffsetX = 0;
            zoomAndPanControl.ContentOffsetY = 0;    // moves the viewed page 

            // border to emulate having a background for the design surface
            Border displayPage = new Border();
            displayPage.Background = new SolidColorBrush(System.Windows.Media.Colors.WhiteSmoke);
            displayPage.BorderThickness = new Thickness(5);
            displayPage.BorderBrush = new SolidColorBrush(Colors.Black);
            displayPage.Margin = new Thickness(0, 0, 0, 0);
            // A WPF element can have only one parent, so this canvas must not still sit in another
            // tab's border; closing a tab clears that border to free it.
            displayPage.Child = dc;             // We are displaying our DesignerCanvas here!!  - putting it into the border as the child element

            // added to ZoomAndPanControl - .Content - do this with a fixed tab filled screen
            zoomAndPanControl.Content = displayPage;      // content is part of ZoomAndPanControl not contentcontrol



            sv.Content = zoomAndPanControl;
            newTabItem.Content = sv;          // when drawing so far the designer canvas would get resized and there were white areas which hindered drawing areas/moving etc
            // The node and page numbers are the keys used to find this canvas again in
            // thisNodeManager.
            newTabItem.nodeNumber = dc.Node;
            newTabItem.pageNumber = dc.Page;
            tabControl1.Items.Add(newTabItem);
            // Selecting the new tab raises SelectionChanged, which updates the viewed node and the
            // command targets.
            tabControl1.SelectedItem = newTabItem;
        }
        /// <summary>
        /// Selects the tab already showing this node and page, and only builds a new one when none
        /// matches, so one canvas never ends up in two tabs.
        /// </summary>
        public void focusTabItem(DesignerCanvas dc)
        {
            bool found = false;
            foreach (var item in this.tabControl1.Items)
            {
                // The hard cast throws if the tab control ever holds an item that is not a
                // Wpf.Controls.TabItem.
                Wpf.Controls.TabItem tabItem = (Wpf.Controls.TabItem)item;
                if(tabItem.nodeNumber == dc.Node  && tabItem.pageNumber == dc.Page)
                {
                    tabControl1.SelectedItem = tabItem;
                    tabItem.Focus();
                    found = true;
                }
            }
            if(!found)
            {
                this.addTab(dc);
            }
        }

        /// <summary>
        /// Detaching the canvas lets the same DesignerCanvas be shown again in a new tab later
        /// without keeping two views of it.
        /// </summary>
        private void tabControl_TabItemClosed(object sender, Wpf.Controls.TabItemEventArgs e)
        {
            // clear out diagram - so Distrans dont show up for instance and giving error node already exist in next block -  the window is picking up 2 windows at the same time
            if (e.TabItem.Content != null)
            {
                // The casts assume the layout built by addTab and finishAddingTab; any other
                // content throws InvalidCastException.
                ScrollViewer sv = (ScrollViewer)e.TabItem.Content;
                ZoomAndPanControl zap = (ZoomAndPanControl)sv.Content;
                Border b = (Border)zap.Content;
                b.Child = null;  // set to null to get rid of it
            }

        }



        /// <summary>
        /// Tag "true" marks a tab for a brand new node, which asks for its number; any other tab
        /// picks an existing node. A cancelled dialog removes the empty tab again.
        /// </summary>
        private void tabControl_TabItemAdded(object sender, Wpf.Controls.TabItemEventArgs e)
        {


            // Show the New Node Dialog

            // e.TabItem is the tab just added 

            int node = 0;
     


            // Throws NullReferenceException if the tab was added with no Tag.
            if (e.TabItem.Tag.ToString() == "true")
            {
                NewNodePage nodePage = new NewNodePage();

                bool? result = nodePage.ShowDialog();
                // A true result already means the value is not null, so the second test changes
                // nothing.
                if (result == true && result != null)
                {
                    node = nodePage.nodeNum;


                    finishAddingTab(node, e);
                }
                else
                {
                    // if cancel for some reason then need to remove tabitem
                    Wpf.Controls.TabControl tabcontrol = e.TabItem.Parent as Wpf.Controls.TabControl;
                    // Parent can be null here, in which case this line throws.
                    tabcontrol.RemoveTabItem(e.TabItem);
                }
            }
            else
            {
                // ShowDialogIfNeeded may return without showing a dialog; its result is used just
                // as the dialog result would be.
                NodeSelectPage selectPage = new NodeSelectPage(thisNodeManager);
                bool? result = selectPage.ShowDialogIfNeeded();
                if (result == true && result != null)
                {
                    node = selectPage.SelectedNode.NodeNumber;


                    finishAddingTab(node, e);
                }
                else
                {
                    // if cancel for some reason then need to remove tabitem
                    Wpf.Controls.TabControl tabcontrol = e.TabItem.Parent as Wpf.Controls.TabControl;
                    tabcontrol.RemoveTabItem(e.TabItem);
                }
            }






        }

        /// <summary>
        /// Same layout as addTab, but it fills the tab the control has already added instead of
        /// making a new one, and it creates a new canvas registered with the manager.
        /// </summary>
        private void finishAddingTab(int node, TabItemEventArgs e)
        {

           


            ScrollViewer sv = new ScrollViewer();
            sv.CanContentScroll = true;
            sv.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            sv.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;

            ZoomAndPanControl zoomAndPanControl = new ZoomAndPanControl();
            zoomAndPanControl.MinContentScale = .2;
            zoomAndPanControl.Background = Brushes.LightGray;
            zoomAndPanControl.ContentOffsetX = 0;
            zoomAndPanControl.ContentOffsetY = 0;

            Border displayPage = new Border();
            displayPage.Background = new SolidColorBrush(System.Windows.Media.Colors.WhiteSmoke);
            displayPage.BorderThickness = new Thickness(5);
            displayPage.BorderBrush = new SolidColorBrush(Colors.Black);
            displayPage.Margin = new Thickness(0, 0, 0, 0);
            DesignerCanvas designerCanvas = new DesignerCanvas();
            designerCanvas.Node = node;
            // The canvas is added to the manager before its page number is read below, so the
            // header shows the page number the manager holds after adding.
            thisNodeManager.addCanvas(designerCanvas);
            GlobalVariables.ChangesMade = true;
            displayPage.Child = designerCanvas;             

            // added to ZoomAndPanControl - .Content - do this with a fixed tab filled screen
            zoomAndPanControl.Content = displayPage;      // content is part of ZoomAndPanControl not contentcontrol


            sv.Content = zoomAndPanControl;
            TextBlock tabHeaderText = new TextBlock();
            // The double assignment just assigns the same value twice.
            tabHeaderText.Text = tabHeaderText.Text = "Node " + designerCanvas.Node + " - Page " + designerCanvas.Page;
            // Only want this to be the size of the header and not any bigger but err ...
            tabHeaderText.TextTrimming = TextTrimming.CharacterEllipsis;
            tabHeaderText.TextWrapping = TextWrapping.NoWrap;


            e.TabItem.Header = tabHeaderText;
            e.TabItem.Content = sv;          // when drawing so far the designer canvas would get resized and there were white areas which hindered drawing areas/moving etc
            e.TabItem.nodeNumber = designerCanvas.Node;
            e.TabItem.pageNumber = designerCanvas.Page;

            // focus where we want to focus


            e.TabItem.Focus();
            
        }

        /// <summary>
        /// Holds the header of the last selected tab; it is static, so it is shared across windows.
        /// </summary>
        public static TextBlock diagramHeader
        {
            get;
            set;
        }

        /// <summary>
        /// SelectedItem is null when the last tab closes; the manager and command targets are then
        /// left as they were.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Wpf.Controls.TabItem newSelected = (Wpf.Controls.TabItem)tabControl1.SelectedItem;
            if(newSelected != null)
            {
                thisNodeManager.updateViewed(newSelected);
                this.updateCommandBindings(newSelected);
                diagramHeader = (TextBlock)newSelected.Header;
                diagramGroupbox.Header = diagramHeader.Text;
            }
        }

        /// <summary>
        /// Setting both Text values raises the TextChanged handlers, which send the values back to
        /// the manager.
        /// </summary>
        public void updateNextBlockandIncrement(int next, int incr)
        {
            nextBlockNumber.Text = next.ToString();
            blockIncrement.Text = incr.ToString();
        }


        private static void HandleRequestBringIntoViewEvent(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }


        public static basic_settup Instance
        {
            get
            {
                return instance;
            }
        }

 
        /*****************************************************************************
          General Responsibility: data modification operations, file dialog handling *****************************************************************************/

        /// <summary> Called when the current file name changed </summary>
        /// <param name="name"> The new file name </param>
        private void OnFileNameChanged(string name)
        {

        }
        /// <summary> Called when the current file is loaded successfully </summary>
        /// <param name="file"> The information about the file that was loaded </param>
        private void OnFileLoad(MIRINIAItemSource file)
        {
        }
        /// <summary> Called when the current block box file is loaded successfully </summary>
        /// <param name="file"> The information about the block box file that was loaded </param>
        private void OnBlockBoxLoad(MIRINIAItemSource file)
        {
           
        }

   

    
        /// <summary>
        /// Each path that goes ahead clears the manager, resets file name and dates and opens one
        /// empty tab, then clears ChangesMade, which adding the tab sets; Cancel and a failed
        /// blockware selection keep ChangesMade true so the project stays marked as unsaved.
        /// </summary>
        private void newButton_Click(object sender, RoutedEventArgs e)
        {
            if (GlobalVariables.ChangesMade)
            {
                MessageBoxResult result =
                    MessageBox.Show("You have not saved your changes.  Would you like to Save?",
                    "Changes not Saved",
                    MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Yes)
                {
                    // save it 
                    thisNodeManager.Save(false);

                    // The new project only starts if a blockware version is chosen; if not, the
                    // old project stays loaded even though it was just saved.
                    Boolean success = thisNodeManager.openBlockwareVersion();
                    if (success)
                    {
                        thisNodeManager.cleanupNodeManager(); // New so reset the current node manager for new project
                        GlobalVariables.FileName = null;
                        // The made and revised dates both start as today's short date string for
                        // the new project.
                        GlobalVariables.MadeOnDate = DateTime.Now.Date.ToShortDateString();
                        GlobalVariables.RevisedOnDate = GlobalVariables.MadeOnDate;
                        changeTitleBar();
                        tabControl1.AddTabItem();
                        GlobalVariables.ChangesMade = false; // changes saved form prev manager now "new" node manager

                    }
                    else
                    {
                        GlobalVariables.ChangesMade = true;
                    }
                }
                else if (result == MessageBoxResult.No)
                {
                    // no save changes then create new project
                    thisNodeManager.openBlockwareVersion();
                    thisNodeManager.cleanupNodeManager();
                    GlobalVariables.FileName = null;
                    GlobalVariables.MadeOnDate = DateTime.Now.Date.ToShortDateString();
                    GlobalVariables.RevisedOnDate = GlobalVariables.MadeOnDate;
                    changeTitleBar();
                    tabControl1.AddTabItem();
                    GlobalVariables.ChangesMade = false; // changes saved form prev manager now "new" node manager

                }
                else if (result == MessageBoxResult.Cancel)
                {
                    GlobalVariables.ChangesMade = true;

                    // not closing
                }
            }
            else
            {
                Boolean success = thisNodeManager.openBlockwareVersion();
                if (success)
                {
                    thisNodeManager.cleanupNodeManager();
                    GlobalVariables.FileName = null;
                    GlobalVariables.MadeOnDate = DateTime.Now.Date.ToShortDateString();
                    GlobalVariables.RevisedOnDate = GlobalVariables.MadeOnDate;
                    changeTitleBar();
                    tabControl1.AddTabItem();
                    GlobalVariables.ChangesMade = false;
                }
                else
                {
                    GlobalVariables.ChangesMade = true;
                }
            }
           
        }

    

        /// <summary>
        /// With both arguments null the upload is treated as covering the nodes.
        /// </summary>
        public void upload()
        {
            // start with everything null -> assume doing nodes. ( scheduled).
            // if want to upload filenames or parameter tags can pass them in 
            string file = null;
            Node selectedNode = null;

            thisNodeManager.upload(false, file, selectedNode);


        }
        private void uploadButton_Click(object sender, RoutedEventArgs e)
        {
            this.upload();
        }




        public void download()
        {
            // The download goes into its own manager so it can be checked against the open project
            // without overwriting it.
            compareNodeManager = new NodeManager();
            compareNodeManager.download(2); // nodes
            compareNodeManager.OpenCheck(true);

        }
        private void downloadButton_Click(object sender, RoutedEventArgs e)
        {
            this.download();
        }

        /// <summary>
        /// Open OpenFile IL to compare - 
        /// </summary>
        public void openReadFile()
        {
            compareNodeManager = new NodeManager();
            compareNodeManager.importReadDataFile();
            compareNodeManager.OpenCheck(true);
        }
        private void openReadFile_Click(object sender, RoutedEventArgs e)
        {
            this.openReadFile();
        }


        /// <summary>
        /// changes the form's caption text using the name of the current file
        /// </summary>
        public void changeTitleBar()
        {

            // A null FileName means an unsaved new project, so only the program name is shown.
            if (BelviLia.GlobalVariables.FileName != null)
            {
                string FileName = BelviLia.GlobalVariables.FileName;
                string Name = System.IO.Path.GetFileName(FileName);
                this.Title = "MIRINIA-Draw : " + Name;
            }
            else
            {
                this.Title = "MIRINIA-Draw";
            }

        }



        private void exportTagData_Click(object sender, RoutedEventArgs e)
        {
            ExportDataCheckList ed = new ExportDataCheckList(thisNodeManager);
            ed.ShowDialog();
        }


        private void openBlockware_Click(object sender, RoutedEventArgs e)
        {
            // Same as using this window when only one basic_settup exists.
            basic_settup mainWindow = basic_settup.Instance;
            mainWindow.thisNodeManager.openBlockwareVersion(); // open the blockware dialog screen
        }

        /// <summary>
        /// A memory map needs a blockware version; without one, only the version dialog opens and
        /// the map is not opened afterwards.
        /// </summary>
        private void setMemoryMap_Click(object sender, RoutedEventArgs e)
        {
            // make sure we have the B4 loaded
            if (BelviLia.GlobalVariables.BlockwareVersion != null)
            {
                thisNodeManager.setMemoryMap();
            }

            else
            {
                // prompt open blockx, then open memory map
                thisNodeManager.openBlockwareVersion();    // we do not have memory map
            }

        }




        private void About_Click(object sender, RoutedEventArgs e)
        {
            // Drawing information only opens once at least one node exists.
            if (thisNodeManager.Nodes.Count > 0)                  // open a file  - but need to know when new file created too
            {
                AboutPage ap = new AboutPage();
                ap.ShowDialog();
            }
        }


        private void Draw_About_Click(object sender, RoutedEventArgs e)
        {
            DrawAboutPage dap = new DrawAboutPage();
            dap.ShowDialog();

        }


        private void basic_settup_Loaded(object sender, RoutedEventArgs e)
        {

            // The command-line file name is passed through Application.Properties under this key.
            if (Application.Current.Properties["ArbitraryArgName"] != null)  // passed in on loading this screen - a file etc??                Called From Main Method - so use Arbitrary Argments.
            {
                
                string filename = Application.Current.Properties["ArbitraryArgName"].ToString();
                thisNodeManager.Open(filename);

            }
            else
            {
               


            }
        }


        // toggle between showing/not-showing the grid by changing the opacity 

        private void showHideGrid(object sender, RoutedEventArgs e)
        {

            Wpf.Controls.TabItem tabItem = (Wpf.Controls.TabItem)tabControl1.SelectedItem;

            if (tabItem != null)
            {
                // The toggle only switches between exactly 1 and 0; any other opacity is left
                // alone.
                DesignerCanvas dc = thisNodeManager.Nodes[tabItem.nodeNumber].NodePages[tabItem.pageNumber];
                if (dc.Background.Opacity == 1)
                {
                    dc.Background.Opacity = 0.0;
                }
                else if (dc.Background.Opacity == 0.0)
                {
                    dc.Background.Opacity = 1;
                }
            }
        }

        /// <summary>
        /// Swaps width and height on every page of every node, not just the page in view; running
        /// it twice returns to the first orientation.
        /// </summary>
        private void switchPortraitLandscape(object sender, RoutedEventArgs e)
        {
            // this is saved as is so when re-open if portrait we print in portrait :)
            foreach (int node in thisNodeManager.Nodes.Keys)
            {
                foreach (int pageNum in thisNodeManager.Nodes[node].NodePages.Keys)
                {
                    DesignerCanvas page = thisNodeManager.Nodes[node].NodePages[pageNum];

                    double originalMaxWidth = page.MaxWidth;
                    double originalMaxHeight = page.MaxHeight;

                    // Both Max and the actual size are set, so the new size applies at once and
                    // stays within the new limits.
                    page.MaxHeight = originalMaxWidth;
                    page.Height = originalMaxWidth;

                    page.MaxWidth = originalMaxHeight;
                    page.Width = originalMaxHeight;
                }
            }
        }
        /// <summary>
        /// Toggles every page between 1584 by 2448 and 1224 by 1656; any height other than 1224,
        /// including a portrait page, goes to the larger size.
        /// </summary>
        private void changePrintSize(object sender, RoutedEventArgs e)
        {
            foreach (int node in thisNodeManager.Nodes.Keys)
            {
                foreach (int pageNum in thisNodeManager.Nodes[node].NodePages.Keys)
                {
                    DesignerCanvas page = thisNodeManager.Nodes[node].NodePages[pageNum];

                    if (page.MaxHeight == 1224)
                    {
                        page.MaxHeight = 1584;
                        page.MaxWidth = 2448;
                        page.Height = 1584;
                        page.Width = 2448;
                    }
                    else
                    {
                        // 8.5x17 = 1224 - landscape
                        page.MaxHeight = 1224;
                        page.MaxWidth = 1656;
                        page.Height = 1224;
                        page.Width = 1656;

                    }
                }
            }
        }

        
        private void showBlockList(object sender, RoutedEventArgs e)
        {
            Wpf.Controls.TabItem tabItem = (Wpf.Controls.TabItem)tabControl1.SelectedItem;
            if (tabItem != null)
            {
                DesignerCanvas dc = thisNodeManager.Nodes[tabItem.nodeNumber].NodePages[tabItem.pageNumber];
                Node currentNode = thisNodeManager.Nodes[dc.Node];
                BlockListScreen bls = new BlockListScreen(currentNode);
                bls.Show();
                if (this.viewBLMI.IsChecked == false)
                {
                    this.viewBLMI.IsChecked = true;
                }
            }


            }

            private void showNodeTree(object sender, RoutedEventArgs e)
        {
            // libel needs it to be done here - or at least it was an issue for Test blockware - but it - and this works , no need to dig further.
            this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)delegate
            {
                NodeTreeView nodeTree = new NodeTreeView(thisNodeManager);
                nodeTree.Show();

            });

            
            // This check runs before the tree window is actually created.
            if (this.viewNTMI.IsChecked == false)
            {
                this.viewNTMI.IsChecked = true;
            }
        }

        private void showDataMap(object sender, RoutedEventArgs e)
        {
            NodeSelectPage selectPage = new NodeSelectPage(thisNodeManager);

            bool? result = selectPage.ShowDialogIfNeeded();
            if (result == true && result != null)
            {

                Node thisNode = selectPage.SelectedNode;


                OutBuffer.Buffer buf;
                // The data map is built first, then a new DataMapWindow is opened to show it; the
                // buf output is not used here.
                thisNodeManager.buildDataMap(thisNode, out buf);

                
                // show whole map
                DataMapWindow dm= new DataMapWindow(false);
                dm.Show();

            }

        }
        private void showDataMapShort(object sender, RoutedEventArgs e)
        {
            NodeSelectPage selectPage = new NodeSelectPage(thisNodeManager);

            bool? result = selectPage.ShowDialogIfNeeded();

            if (result == true && result != null)
            {

                Node thisNode = selectPage.SelectedNode;


                OutBuffer.Buffer buf;
                thisNodeManager.buildDataMap(thisNode, out buf);

                
                // show short map
                DataMapWindow dm = new DataMapWindow(true);
                dm.Show();

            }
        }


        private void findandreplace_Click(object sender, RoutedEventArgs e)
        {
            FindandReplace fr = new FindandReplace(thisNodeManager);
            fr.Show();
        }


        private void MultiEdit_Click(object sender, RoutedEventArgs e)
        {

            // Multi edit opens only if some page of any node has a current selection, not just the
            // page in view.
            bool selection = false;
            foreach (int node in thisNodeManager.Nodes.Keys)
            {
                foreach (int pageNum in thisNodeManager.Nodes[node].NodePages.Keys)
                {
                    if (thisNodeManager.Nodes[node].NodePages[pageNum].SelectionService.CurrentSelection.Count > 0)
                    {
                        selection = true;
                    }


                }
            }
            if (selection)
            {

                Multi_EditWindow me = new Multi_EditWindow();
                me.Show();

            }
        }


        private void WatchWindow_Click(object sender, RoutedEventArgs e)
        {
            thisNodeManager.showWatchWindow();

            if (this.viewWWMI.IsChecked == false)
            {
                this.viewWWMI.IsChecked = true;
            }
        }

        private void ExamineIO_Click(object sender, RoutedEventArgs e)
        {
            thisNodeManager.enterExamineMode();


              
         }


        private void ExamineHardIO_Click(object sender, RoutedEventArgs e)
        {

            thisNodeManager.showHardIOScreen();

            if (this.viewHWIO.IsChecked == false)
            {
                this.viewHWIO.IsChecked = true;
            }
            
        }




        private void DefaultTagList_Click(object sender, RoutedEventArgs e)
        {
            thisNodeManager.openDefaultTagWindow();
            if (this.viewSTMI.IsChecked == false)
            {
                this.viewSTMI.IsChecked = true;
            }

        }


        private void runErrorCheck_Click(object Sender, RoutedEventArgs e)
        {
            NodeSelectPage selectPage = new NodeSelectPage(thisNodeManager);

            bool? result = selectPage.ShowDialogIfNeeded();
            if (result == true && result != null)
            {

                Node thisNode = selectPage.SelectedNode;


                thisNodeManager.runErrorCheck(thisNode, false);
            }

        }


        private void compare_Click(object Sender, RoutedEventArgs e)
        {

            // do not want to run compare if open before having run new blockware version

            if (BelviLia.GlobalVariables.BlockwareVersion != null && (thisNodeManager.Nodes.Count > 0))     // both nodes and pages so should never have only nodes with no pages
            {

                bool atleast1nodepage = false;
                foreach (int node in thisNodeManager.Nodes.Keys)
                {

                    if (thisNodeManager.Nodes[node].NodePages.Count > 0)
                    {
                        atleast1nodepage = true;
                    }
                }

                if (atleast1nodepage)
                {


                    compareNodeManager = new NodeManager();
                    compareNodeManager.OpenCompare();
                    Compare.Compare2files(thisNodeManager, compareNodeManager, false);
                }
            }
            
        }

        private void parameterImport_Click(object Sender, RoutedEventArgs e)
        {

            // Unlike compare, the parameter import does no blockware or page check before opening
            // the second file.
            compareNodeManager = new NodeManager();
            compareNodeManager.OpenCompare();

            Compare.Compare2files(thisNodeManager, compareNodeManager, true);
        }

        private void exitProgram(object sender,
                                  RoutedEventArgs e)
        {
            // Closing goes through OnClosing, so the unsaved changes prompt still appears.
            this.Close();
        }
    }



}

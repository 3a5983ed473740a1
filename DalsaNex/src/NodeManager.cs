/*
 * NodeManager holds the open project: nodes keyed by node number, each owning numbered pages
 * (DesignerCanvas). The same pages are also kept in one flat list and handed to the Modbus list.
 * It saves the project as gzip-compressed XML and loads it again, in either compressed or plain
 * form. It picks the block library (item definition plus memory map) that the palette, error
 * checks and buffers depend on. It reads a configuration from a controller, or writes one built
 * from a node, over a MIRINIAConnection, or exports it as hex text. Main drawing state lives in
 * BelviLia.GlobalVariables and a compared copy in BelviLia.CompareVariables, so most methods come
 * in a main and a compare flavour that must not mix those two sets.
 */
using Wpf.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DalsaNex.OutBuffer;
using DalsaNex.Resources;
using DalsaNex.InBuffer;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using DalsaNex.Resources.Exceptions;
using BelviLia;
using Microsoft.Win32;
using Buffer = DalsaNex.OutBuffer.Buffer;
using TabItem = Wpf.Controls.TabItem;
namespace DalsaNex
{
    /// <summary>
    /// A single instance is shared by the main window (reached there as thisNodeManager). The
    /// collections below are replaced, not cleared, by cleanupNodeManager, so a reference kept from
    /// before a cleanup points at the old contents.
    /// </summary>
    public class NodeManager
    {
        private const string _sItemDefPrefix = "fscdef";

        /// <summary>
        /// Folder name under the application's base directory; cleanupNodeManager looks there for
        /// DefaultTags.csv.
        /// </summary>
        private const string _sItemDefFolder = "ItemDefs";

        /// <summary>
        /// Block library of the main drawing. Every block it returns becomes a VisualBlock in the
        /// main window's "Bloxen" resource, which feeds the palette.
        /// </summary>
        private MIRINIAItemEnvironment _blockBox;

        /// <summary>
        /// Block library built for the compared configuration by prepBlockwareVersion; kept apart
        /// from _blockBox so a compare load leaves the palette alone.
        /// </summary>
        private MIRINIAItemEnvironment comparisonEnv;

        /// <summary>
        /// Backing field for Canvas; its setter closes the connection it replaces.
        /// </summary>
        private MIRINIAItemSource _canvas;

        private string _fileName;

        /// <summary>
        /// Memory-adjusted item definition of the compared configuration. prepBlockwareVersion sets
        /// it, and download mode 2 passes it to every receive call as the layout of the incoming
        /// sections.
        /// </summary>
        public MIRINIAItemDef CompSet;

        public MIRINIAItemEnvironment CompEnv
        {
            get
            {
                return comparisonEnv;
            }

            set
            {
                comparisonEnv = value;
            }
        }

        /// <summary>
        /// Node number to node. addNode keeps the first node for a number and ignores later ones.
        /// Save and addCanvas only visit keys from 0 to MAX_NUM_NODES - 1, so a node stored under
        /// any other number is neither saved nor given pages.
        /// </summary>
        public Dictionary<int, Node> Nodes;

        /// <summary>
        /// Named off-page connectors across all pages. They are resolved over ExistingCanvas before
        /// every buffer build or error check, and recoloured after a load.
        /// </summary>
        public OffPageConnectorList offpageconnectors;

        /// <summary>
        /// Ancestor-to-descendant links between data tags. Save writes them by tag name; openXML
        /// hands the names back through setTempList and rebuilds the links with reloadList after
        /// all pages exist.
        /// </summary>
        public InheritanceManager inheritanceManager;

        public MIRINIAItemEnvironment BlockBox
        {
            get
            {
                return _blockBox;
            }

            set
            {
                _blockBox = value;
            }
        }

        /// <summary>
        /// Getter returns the stored value unchanged; all the work is in the setter.
        /// </summary>
        private MIRINIAItemSource Canvas
        {
            get
            {
                return _canvas;
            }

            set
            {
                // A previous source that is not Local is treated as a MIRINIAConnection and closed
                // before it is replaced. A NullReferenceException from that close is swallowed, so
                // the new value is always stored.
                if (_canvas != null && !_canvas.Local)
                {
                    try
                    {
                        ((MIRINIAConnection)_canvas).Close();
                    }
                    catch (NullReferenceException)
                    {
                    }
                }

                _canvas = value;
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }

            set
            {
                _fileName = value;
            }
        }

        /// <summary>
        /// Main window singleton captured at construction. Several methods check it for null before
        /// touching its tab control or title bar; deleteCanvas, deleteNode and enterExamineMode use
        /// it without a check.
        /// </summary>
        private basic_settup bas;

        /// <summary>
        /// Edit page singleton captured at construction; only used to refresh its title bar and
        /// visuals after loads and saves, and always null-checked first.
        /// </summary>
        private MIRINIAEditPage editPage;

        public int defaultOffset = 0;

        /// <summary>
        /// Every page in the order it was added, across all nodes. Save writes canvases in this
        /// order, and off-page resolution and colouring walk it.
        /// </summary>
        private List<DesignerCanvas> ExistingCanvas;

        /// <summary>
        /// Created on first use by MDBList and rebuilt by cleanupNodeManager. addCanvas and
        /// deleteCanvas keep it in step with ExistingCanvas.
        /// </summary>
        private ModbusList mdbList;

        /// <summary>
        /// Default tag rows read from DefaultTags.csv. It stays null until cleanupNodeManager runs
        /// for the first time.
        /// </summary>
        public List<DefaultTag> DefaultTagList;

        /// <summary>
        /// Node of the selected tab, set by updateViewed. updateNextblockandIncrement writes into
        /// it, so it must be set before that call.
        /// </summary>
        public Node CurrentlyviewedNode;

        public DesignerCanvas CurrentlyViewedPage;

        /// <summary>
        /// The running Examiner, or null when examine mode is off. Every method that opens the
        /// watch window or the hard I/O screen ends it and sets it back to null.
        /// </summary>
        private Examiner newEx;

        /// <summary>
        /// Built on first access over the ExistingCanvas list held at that moment.
        /// </summary>
        public ModbusList MDBList
        {
            get
            {
                if (mdbList == null)
                {
                    mdbList = new ModbusList(ExistingCanvas);
                }

                return mdbList;
            }
        }

        /// <summary>
        /// The window receives the list reference itself, not a snapshot.
        /// </summary>
        public void openDefaultTagWindow()
        {
            DefaultTagListWindow dtWindow = new DefaultTagListWindow(DefaultTagList);
            dtWindow.Show();
        }

        private WatchWindow _activewatchwindow = null;

        /// <summary>
        /// Created on first access. Callers test _activewatchwindow for null before reading
        /// Visibility, so checking whether the window is open never creates one.
        /// </summary>
        public WatchWindow ActiveWatchWindow
        {
            get
            {
                if (_activewatchwindow == null)
                {
                    _activewatchwindow = new WatchWindow();
                }

                return _activewatchwindow;
            }
        }

        private HardIOViewScreen _activeHardScreen = null;

        /// <summary>
        /// Same lazy creation as ActiveWatchWindow; the screen is given this manager.
        /// </summary>
        public HardIOViewScreen ActiveHardScreen
        {
            get
            {
                if (_activeHardScreen == null)
                {
                    _activeHardScreen = new HardIOViewScreen(this);
                }

                return _activeHardScreen;
            }
        }
        
        public ushort TagCRC = 0;

        /// <summary>
        /// Starts with empty collections and captures the two UI singletons. DefaultTagList and the
        /// block library stay unset until cleanupNodeManager and a version load run.
        /// </summary>
        public NodeManager()
        {
            offpageconnectors = new OffPageConnectorList();
            inheritanceManager = new InheritanceManager();
            ExistingCanvas = new List<DesignerCanvas>();
            bas = basic_settup.Instance;
            editPage = MIRINIAEditPage.Instance;
            Nodes = new Dictionary<int, Node>();
        }

        /// <summary>
        /// Called when a tab is selected. The node lookup throws KeyNotFoundException if the tab's
        /// node number is not in Nodes.
        /// </summary>
        public void updateViewed(TabItem selected)
        {
            CurrentlyviewedNode = Nodes[selected.nodeNumber];
            foreach (DesignerCanvas item in ExistingCanvas)
            {
                if (item.Node == selected.nodeNumber && item.Page == selected.pageNumber)
                {
                    // The previous page's selection is cleared before the switch, so no selection
                    // is left on a page that is no longer shown.
                    if (CurrentlyViewedPage != null)
                    {
                        CurrentlyViewedPage.SelectionService.ClearSelection();
                    }
                    CurrentlyViewedPage = (item as DesignerCanvas);
                }
            }
            // Pushes the node's stored next block number and increment into the main window so new
            // blocks continue that node's numbering.
            bas.updateNextBlockandIncrement(CurrentlyviewedNode.nextBlocknum, CurrentlyviewedNode.nextBlockincrement);
        }

        /// <summary>
        /// Stores next block settings on the current node. A negative next value keeps the existing
        /// number: (-1, 5) leaves nextBlocknum as it was and sets the increment to 5.
        /// </summary>
        public void updateNextblockandIncrement(int next, int incr)
        {
            if (next >= 0)
            {
                CurrentlyviewedNode.nextBlocknum = next;
            }
            CurrentlyviewedNode.nextBlockincrement = incr;
        }

        /// <summary>
        /// Resets the manager to an empty project: removes every tab, then replaces all collections
        /// and reloads the default tag list. Open calls it only after a file has loaded, so
        /// cancelling an open keeps the current project.
        /// </summary>
        public void cleanupNodeManager()
        {
            // Tabs are copied into a separate list first because RemoveTabItem changes
            // tabControl1.Items, which cannot be changed while it is being enumerated.
            List<TabItem> tabstoRemove = new List<TabItem>();
            if (bas != null)
            {
                foreach (TabItem item in bas.tabControl1.Items)
                {
                    tabstoRemove.Add(item);
                }

                foreach (TabItem tab in tabstoRemove)
                {
                    bas.tabControl1.RemoveTabItem(tab);
                }
            }
            offpageconnectors = null;
            offpageconnectors = new OffPageConnectorList();
            inheritanceManager = new InheritanceManager();
            ExistingCanvas = new List<DesignerCanvas>();
            mdbList = new ModbusList(ExistingCanvas);
            BlockBox = null;
            FileName = null;
            Nodes = new Dictionary<int, Node>();
            ExistingCanvas = new List<DesignerCanvas>();
            DefaultTagList = new List<DefaultTag>();
            // GetDirectoryName drops the trailing separator of the base directory. For a base of
            // C:\App\ it gives C:\App, so the file read is C:\App\ItemDefs\DefaultTags.csv.
            string pstPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
            string folder = string.Format("{0}\\{1}", pstPath, NodeManager._sItemDefFolder);
            string pstDefinitionFile = folder + "\\" + "DefaultTags.csv";
            this.ReadCSV(pstDefinitionFile, out DefaultTagList);
        }

        /// <summary>
        /// Parses the default tag file. A one-cell line starting with [ opens a category. A row
        /// whose first cell is Name gives the column headers. Each later row becomes a DefaultTag.
        /// Example: "[Analog]", "Name,Unit", "Level,m" gives one tag named Level in category
        /// "[Analog]" with Categories [Name, Unit] and Values [Level, m]. Headers carry over into
        /// the next category until another Name row appears.
        /// </summary>
        public void ReadCSV(string filename, out List<DefaultTag> defaultTags)
        {
            try
            {
                defaultTags = new List<DefaultTag>();
                string buffer = BelviLia.FileIO.ReadFromTextFile(filename);
                string currentCategory = null;
                string[] currentCategories = null;
                // Splitting on both \r and \n with empty entries removed handles CRLF and LF
                // endings, and drops blank lines.
                string[] lines = buffer.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < lines.Length; i++)
                {
                    var cells = lines[i].Split(',');
                    // A one-cell line that does not start with [ is ignored. Rows with several
                    // cells are ignored until a category has been seen.
                    if (cells.Length == 1)
                    {
                        if (cells[0].Trim().StartsWith("["))
                        {
                            currentCategory = cells[0].Trim();
                        }
                    }
                    else if (cells.Length > 1 && currentCategory != null)
                    {
                        if (cells[0] == "Name")
                        {
                            currentCategories = cells;
                        }
                        else if (currentCategories != null)
                        {
                            // The first cell is the tag name. Values keeps the whole row, name
                            // included, so Values[i] lines up with Categories[i].
                            DefaultTag newEntry = new DefaultTag(cells[0],currentCategory);
                            newEntry.Categories = currentCategories;
                            newEntry.Values = cells;                            
                            defaultTags.Add(newEntry);
                        }
                    }
                }
                // A file that reads but yields no tags shows its raw text; the out list is
                // returned empty, not null.
                if (defaultTags.Count < 1)
                {
                    System.Windows.MessageBox.Show("Couldn't parse DefaultTags.csv\n" + buffer, "couldn't parse read file", MessageBoxButton.OK);
                }
                return;
            }
            catch (Exception e)
            {
                // Any failure, such as a missing file, is shown with its details. The out
                // parameter is set again because C# needs it assigned on every path, so callers
                // always get a list.
                MessageBox.Show("Something went wrong parsing the defaultdatatag file\n\n" + e.Message + "\n" + e.Source + "\n" + e.StackTrace + "\n" + e.TargetSite + "\n" + e.Data + "\n" + e.InnerException, "", MessageBoxButton.OK);
                defaultTags = new List<DefaultTag>();
                return;
            }
        }		

		/// <summary>
		/// Attaches a page to the node whose NodeNumber equals dc.Node. On success the page is
		/// entered in the node's pages, ExistingCanvas and the Modbus list together, and true is
		/// returned. It returns false when no such node exists or the page number is taken; openXML
		/// then adds no tab.
		/// </summary>
		public bool addCanvas(DesignerCanvas dc)
        {
            for (int i = 0; i < BelviLia.GlobalVariables.MAX_NUM_NODES; i++)
            {
                if (Nodes.ContainsKey(i) && dc.Node == Nodes[i].NodeNumber)
                {
                    // Page 0 means no page number has been given yet, so the canvas takes the next
                    // number after the node's highest page. With pages 2 and 3 it becomes page 4.
                    if (dc.Page == 0)
                    {
                        // DefaultIfEmpty yields 0 when the node has no pages, so the first page of
                        // a node becomes page 1.
                        dc.Page = Nodes[i].NodePages.Keys.DefaultIfEmpty().Max() + 1;
                        Nodes[i].NodePages.Add(dc.Page, dc);
                        ExistingCanvas.Add(dc);
                        MDBList.addCanvas(dc);
                        return true;
                    }

                    // A canvas with a page number already set is only added when that page number
                    // is still free on the node.
                    if (!Nodes[i].NodePages.ContainsKey(dc.Page))
                    {
                        Nodes[i].NodePages.Add(dc.Page, dc);
                        ExistingCanvas.Add(dc);
                        MDBList.addCanvas(dc);
                        return true;
                    }
                    // The page number is already taken on this node; the canvas is left out of all
                    // three collections.
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Compare-side add. Unlike addCanvas, the canvas goes into ExistingCanvas and the Modbus
        /// list first, whatever happens next.
        /// </summary>
        public void addCompCanvas(DesignerCanvas dc)
        {
            ExistingCanvas.Add(dc);
            MDBList.addCanvas(dc);
            for (int i = 0; i < BelviLia.CompareVariables.MAX_NUM_NODES; i++)
            {
                if (Nodes.ContainsKey(i) && dc.Node == Nodes[i].NodeNumber)
                {
                    if (dc.Page == 0)
                    {
                        // The new number is the page count plus one. With pages 1 and 2 a new
                        // canvas becomes page 3.
                        dc.Page = Nodes[i].NodePages.Count + 1;
                    }

                    // If that number is already taken, the canvas is not entered in the node's
                    // pages but stays in ExistingCanvas and the Modbus list.
                    if (!Nodes[i].NodePages.ContainsKey(dc.Page))
                    {
                        Nodes[i].NodePages.Add(dc.Page, dc);
                    }
                }
            }
        }

        /// <summary>
        /// Removes a page from the tab control, ExistingCanvas, the Modbus list and its node, and
        /// deletes all of its items.
        /// </summary>
        public void deleteCanvas(DesignerCanvas dc)
        {
            for (int i = 0; i < bas.tabControl1.Items.Count; i++)
            {
                TabItem tb = (TabItem) bas.tabControl1.Items[i];
                // A tab is matched by both node and page number, so only the tab showing this
                // canvas is removed.
                if (tb.nodeNumber == dc.Node && tb.pageNumber == dc.Page)
                {
                    bas.tabControl1.Items.Remove(tb);
                }
            }
            ExistingCanvas.Remove(dc);
            MDBList.removeCanvas(dc);
            // The canvas is emptied after it has left the lists, so later passes over
            // ExistingCanvas no longer see its items.
            dc.DeleteAllChildren();
            for (int i = 0; i < BelviLia.GlobalVariables.MAX_NUM_NODES; i++)
            {
                if (Nodes.ContainsKey(i) && dc.Node == Nodes[i].NodeNumber)
                {
                    if (Nodes[i].NodePages.ContainsKey(dc.Page))
                    {
                        Nodes[i].NodePages.Remove(dc.Page);
                    }
                }
            }
        }

        /// <summary>
        /// The first node for a number wins; a later node with the same number is dropped without
        /// notice. Download mode 0 assigns into Nodes directly so it can replace a node.
        /// </summary>
        public void addNode(Node nd)
        {
            if (!Nodes.ContainsKey(nd.NodeNumber))
            {
                Nodes.Add(nd.NodeNumber, nd);
            }
        }

        /// <summary>
        /// Removes a node with its tabs and all of its pages.
        /// </summary>
        public void deleteNode(Node nd)
        {
            for (int i = 0; i < bas.tabControl1.Items.Count; i++)
            {
                TabItem tb = (TabItem)bas.tabControl1.Items[i];
                if (tb.nodeNumber == nd.NodeNumber)
                {
                    bas.tabControl1.Items.Remove(tb);
                }
            }
            // Page numbers are copied first because deleteCanvas removes entries from
            // nd.NodePages, which cannot change during the foreach over its keys.
            List<int> pagenums = new List<int>();
            foreach (int pagenum in nd.NodePages.Keys)
            {
                pagenums.Add(pagenum);
            }
            foreach (int pagenum in pagenums)
            {
                // Null page entries are skipped; only real canvases go through deleteCanvas.
                if (nd.NodePages[pagenum] != null)
                {
                    deleteCanvas(nd.NodePages[pagenum]);
                
                }
            }
            if (Nodes.ContainsKey(nd.NodeNumber))
            {
                Nodes.Remove(nd.NodeNumber);
            }
        }

        public void Print_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PrinterSelectionScreen pfs = new PrinterSelectionScreen();
            pfs.ShowDialog();
        }

        /// <summary>
        /// Save As always shows the file dialog, even when the project already has a file name.
        /// </summary>
        public void SaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Save(true);
        }

        /// <summary>
        /// Writes to the known file name when there is one; otherwise Save falls back to the
        /// dialog.
        /// </summary>
        public void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Save(false);
        }

        /// <summary>
        /// Builds a Root element holding the metadata elements, the optional inheritance links, the
        /// nodes and the canvases. It then writes them to the current file or to one the user
        /// picks. openXML reads these element names back, so renaming one breaks loading of both
        /// older and newer files.
        /// </summary>
        public void Save(bool saveAs)
        {
            XElement createdWithVersion = new XElement("CreatedwithDalsaNexversion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            XElement createdDate = new XElement("CreatedOnDate", BelviLia.GlobalVariables.MadeOnDate);
            XElement revisedDate;
            // The revision date is stamped only when something changed; otherwise the date read at
            // open is written back unchanged. ToShortDateString uses the current culture's date
            // format.
            if (BelviLia.GlobalVariables.ChangesMade)
            {
                System.DateTime dt1 = System.DateTime.Now;
                BelviLia.GlobalVariables.RevisedOnDate = dt1.Date.ToShortDateString();
                revisedDate = new XElement("LastRevisionDate", BelviLia.GlobalVariables.RevisedOnDate);
            }
            else
            {
                revisedDate = new XElement("LastRevisionDate", BelviLia.GlobalVariables.RevisedOnDate);
            }
            // Block library version and memory map version are saved so openXML can rebuild the
            // same library before it reads any node or page.
            XElement blockwareVer = new XElement("MIRINIAItemDef", BelviLia.GlobalVariables.BlockwareVersion);
            XElement blockwareMem = new XElement("MIRINIAMemMap", BelviLia.GlobalVariables.MEMORY_MAP_VERSION);
            XElement drawingNotes = new XElement("DrawingNotes", BelviLia.GlobalVariables.DrawingNotes);
            XElement bwID = new XElement("BlockwareID", BelviLia.GlobalVariables.BlockwareID);
            XElement bwVer = new XElement("BlockwareRevision", BelviLia.GlobalVariables.BlockwareVer);
            XElement bwDes = new XElement("BlockwareDescription", BelviLia.GlobalVariables.BlockwareDes);
            XElement jobName = new XElement("JobName", BelviLia.GlobalVariables.JobName);
            XElement jobNumb = new XElement("JobNumber", BelviLia.GlobalVariables.JobNumber);
            XElement custName = new XElement("CustomerName", BelviLia.GlobalVariables.CustomerName);
            XElement origAuthor = new XElement("OriginalAuthor", BelviLia.GlobalVariables.OrigAuthor);
            XElement revAuthor = new XElement("RevisionAuthor", BelviLia.GlobalVariables.RevAuthor);
            // IsNewStyleAlarmTags is 0 for old style, 1 for new style and 2 for unknown; openXML
            // sets 2 for files without the element. Cancel leaves 2, so the file is saved with 2
            // and the question comes up again next time.
            if (BelviLia.GlobalVariables.IsNewStyleAlarmTags == 2)
            {
                MessageBoxResult res = MessageBox.Show("Are you using the new style Alarm Tags (Alarm scripts)?",
                                 "More Info Needed",MessageBoxButton.YesNoCancel);
                if (res == MessageBoxResult.Yes)
                    BelviLia.GlobalVariables.IsNewStyleAlarmTags = 1;
                else if (res == MessageBoxResult.No)
                    BelviLia.GlobalVariables.IsNewStyleAlarmTags = 0;
            }
            XElement isnewalarms = new XElement("IsNewStyleAlarmTags", BelviLia.GlobalVariables.IsNewStyleAlarmTags);
            XElement globalID = new XElement("GlobalID", BelviLia.GlobalVariables.newglobalID);
            BelviLia.GlobalVariables.oldglobalID = BelviLia.GlobalVariables.newglobalID;//this gets set so if the file is resaved it doesn't use this new globalID to keep data refs.
            XElement nodes = new XElement("Nodes");
            // Nodes are written in ascending node number order, checked from 0 to MAX_NUM_NODES -
            // 1.
            for (int i = 0; i < BelviLia.GlobalVariables.MAX_NUM_NODES; i++)
            {
                if (Nodes.ContainsKey(i))
                {
                    XElement node = new XElement("Node");
                    XElement nodnum = new XElement("NodeNumber", Nodes[i].NodeNumber);
                    XElement notes = new XElement("Description", Nodes[i].Description);
                    XElement nextblock = new XElement("NextBlockNum", Nodes[i].nextBlocknum);
                    XElement blockIncrement = new XElement("BlockIncrement", Nodes[i].nextBlockincrement);
                    node.Add(nodnum);
                    node.Add(notes);
                    node.Add(nextblock);
                    node.Add(blockIncrement);
                    nodes.Add(node);
                }
            }
            XElement root = new XElement("Root");
            XElement canvases = new XElement("Canvases");
            // Each page serializes itself; the order follows ExistingCanvas, which is also the
            // order they are re-added on open.
            foreach (DesignerCanvas dc in ExistingCanvas)
            {
                XElement extCan = dc.Save();
                canvases.Add(extCan);
            }
            root.Add(createdWithVersion);
            root.Add(createdDate);
            root.Add(revisedDate);
            root.Add(blockwareVer);
            root.Add(blockwareMem);
            root.Add(drawingNotes);
            root.Add(bwID);
            root.Add(bwVer);
            root.Add(bwDes);
            root.Add(jobName);
            root.Add(jobNumb);
            root.Add(custName);
            root.Add(origAuthor);
            root.Add(revAuthor);
            root.Add(isnewalarms);
            root.Add(globalID);
            // The InheritanceManager element is written only when links exist; openXML treats a
            // missing element as no links.
            if (inheritanceManager.checkInheritanceSize() > 0)
            {
                XElement inheritance = new XElement("InheritanceManager");
                Dictionary<DataTag, List<DataTag>> relations = inheritanceManager.getLinkedList();
                foreach (DataTag key in relations.Keys)
                {
                    XElement relation = new XElement("Relation");
                    XElement anc = new XElement("Ancestor", key.Name);
                    relation.Add(anc);
                    foreach (DataTag value in relations[key])
                    {
                        XElement descendant = new XElement("Descendant", value.Name);
                        relation.Add(descendant);
                    }
                    inheritance.Add(relation);
                }
                root.Add(inheritance);
            }
            root.Add(nodes);
            root.Add(canvases);
            // The check uses the global FileName, which loading and Save As set, not this class's
            // FileName property.
            if (BelviLia.GlobalVariables.FileName != null && !saveAs)
            {
                SaveFile(root);
            }
            else
            {
                SaveAsFile(root);                
            }
        }

        /// <summary>
        /// Writes the XML gzip-compressed to the current file. ChangesMade is cleared only when the
        /// write succeeds; on failure the stack trace is shown and the flag stays set.
        /// </summary>
        private void SaveFile(XElement xElement)
        {
            string filename = BelviLia.GlobalVariables.FileName;
            try
            {
                // Serializing into memory first means an XML error is raised before File.Create
                // has emptied the existing file.
                MemoryStream ms = new MemoryStream();
                xElement.Save(ms);

                // File.Create truncates an existing file, so no old trailing bytes stay after the
                // new compressed data.
                using (FileStream fileStream = File.Create(filename))
                using (var writeStream = new System.IO.Compression.GZipStream(fileStream, System.IO.Compression.CompressionMode.Compress))
                    CopyStream(ms, writeStream);


                BelviLia.GlobalVariables.ChangesMade = false;
                return;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.StackTrace, e.Message, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
        }
        /// <summary>
        /// Copies the whole memory stream to output in 8 KiB pieces. Position is reset to 0 because
        /// XElement.Save leaves it at the end. A 20,000-byte stream is written as 8,192, 8,192 and
        /// 3,616 bytes, then Read returns 0 and the loop ends.
        /// </summary>
        public static void CopyStream(MemoryStream input, Stream output)
        {
            byte[] buffer = new byte[8 * 1024];
            input.Position = 0;
            int len;
            while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, len);
            }
        }

        /// <summary>
        /// Same write as SaveFile, but the target comes from a dialog. If the dialog is cancelled
        /// nothing is written and ChangesMade keeps its value.
        /// </summary>
        private void SaveAsFile(XElement xElement)
        {

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Files (*.pfsc)|*.pfsc|All Files (*.*)|*.*";
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    MemoryStream ms = new MemoryStream();
                    xElement.Save(ms);
                    using (FileStream fileStream = File.Create(saveFileDialog.FileName))
                    using (var writeStream = new System.IO.Compression.GZipStream(fileStream, System.IO.Compression.CompressionMode.Compress))
                        CopyStream(ms, writeStream);

                    // The new name becomes the project's file name only after the write has
                    // succeeded, so a later plain Save goes to it.
                    BelviLia.GlobalVariables.FileName = saveFileDialog.FileName;
                    //Changes the title bar of the file ot the new file name.
                    if(bas!=null)
                        bas.changeTitleBar();
                    if (editPage != null)
                        editPage.changeTitleBar();

                    BelviLia.GlobalVariables.ChangesMade = false;
                    return;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.StackTrace, e.Message, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }
        }

        public void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Open();
        }

        /// <summary>
        /// Firmware version text read by fwverFinder; it keeps its last value when no single
        /// controller is found.
        /// </summary>
        public string readFirmVersion = null;

        /// <summary>
        /// Tells whether a file starts with given bytes, comparing their BitConverter.ToString form
        /// with the expected text.
        /// </summary>
        public static class FileChecker
        {
            /// <summary>
            /// Reads the first signatureSize bytes and compares their text form. A file shorter
            /// than signatureSize returns false; a null or empty path or expected value throws
            /// ArgumentException.
            /// </summary>
            public static bool CheckSignature(string filepath, int signatureSize, string expectedSignature)
            {

                if (String.IsNullOrEmpty(filepath))
                    throw new ArgumentException("Must specify a filepath");
                if (String.IsNullOrEmpty(expectedSignature))
                    throw new ArgumentException("Must specify a value for the expected file signature");

                using (FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The length check makes sure enough bytes exist before the read loop starts.
                    if (fs.Length < signatureSize)
                        return false;

                    byte[] signature = new byte[signatureSize];
                    int bytesRequired = signatureSize;
                    int index = 0;
                    // FileStream.Read may return fewer bytes than asked, so it is called again
                    // until signatureSize bytes are in.
                    while (bytesRequired > 0)
                    {
                        int bytesRead = fs.Read(signature, index, bytesRequired);
                        bytesRequired -= bytesRead;
                        index += bytesRead;
                    }
                    // BitConverter.ToString writes uppercase hex pairs joined by hyphens; bytes
                    // 0x0A and 0xFF become "0A-FF", so the expected text must use the same form.
                    string actualSignature = BitConverter.ToString(signature);

                    if (actualSignature == expectedSignature)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Loads an XML tree from a stream with DTD processing prohibited and no resolver. A
        /// document containing a DOCTYPE throws XmlException, and no external resources are
        /// fetched.
        /// </summary>
        private static XElement LoadXml(Stream stream)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                return XElement.Load(reader);
            }
        }

        /// <summary>
        /// Loads a plain uncompressed XML file; used for project files that fail the gzip signature
        /// test.
        /// </summary>
        private static XElement LoadXml(string path)
        {
            using (FileStream fileStream = File.OpenRead(path))
            {
                return LoadXml(fileStream);
            }
        }

        /// <summary>
        /// Lets the user pick a file to compare against. It returns the parsed root, or null on
        /// cancel or on any read error after showing the error. Only CompareVariables.FileName
        /// changes; the main project's file name is untouched.
        /// </summary>
        private XElement LoadSerializedDataFromCompFile()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Fuel System Controller Files (*.pfsc)|*.pfsc|All Files (*.*)|*.*";
            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    BelviLia.CompareVariables.FileName = openFileDialog.FileName;

                    // Files starting with the three-byte gzip signature are decompressed; anything
                    // else is parsed as plain XML.
                    if (FileChecker.CheckSignature(openFileDialog.FileName, 3, "1F-8B-08"))
                    {
                        // XElement.Load reads the whole document before the using block closes the
                        // file, so the returned tree does not depend on the stream.
                        using (FileStream openStream = File.Open(openFileDialog.FileName, FileMode.OpenOrCreate, FileAccess.Read))
                        {
                            var readStream = new System.IO.Compression.GZipStream(openStream, System.IO.Compression.CompressionMode.Decompress);
                            return LoadXml(readStream);
                        }
                    }
                    else
                        return LoadXml(openFileDialog.FileName);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.StackTrace, e.Message, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Main-project version of the dialog load. It returns null on cancel or error, and the
        /// caller then leaves the current project as it is.
        /// </summary>
        private XElement LoadSerializedDataFromFile()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Fuel System Controller Files (*.pfsc)|*.pfsc|All Files (*.*)|*.*";
            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // The global file name and both title bars are updated before the content is
                    // read.
                    BelviLia.GlobalVariables.FileName = openFileDialog.FileName;
                    if (bas != null)
                        bas.changeTitleBar();
                    if (editPage != null)
                        editPage.changeTitleBar();

                    if (FileChecker.CheckSignature(openFileDialog.FileName, 3, "1F-8B-08"))
                    {
                        using (FileStream openStream = File.Open(openFileDialog.FileName, FileMode.OpenOrCreate, FileAccess.Read))
                        {
                            var readStream = new System.IO.Compression.GZipStream(openStream, System.IO.Compression.CompressionMode.Decompress);
                            return LoadXml(readStream);
                        }
                    }
                    else
                        return LoadXml(openFileDialog.FileName); 
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.StackTrace, e.Message, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Same load for a path given by the caller with no dialog; a null path returns null.
        /// </summary>
        private XElement LoadSerializedDataFromFile(string file)
        {
            if (file != null)
            {
                try
                {
                    BelviLia.GlobalVariables.FileName = file;
                    if (bas != null)
                        bas.changeTitleBar();
                    if (editPage != null)
                        editPage.changeTitleBar();

                    if (FileChecker.CheckSignature(file, 3, "1F-8B-08"))
                    {
                        using (FileStream openStream = File.Open(file, FileMode.OpenOrCreate, FileAccess.Read))
                        {
                            var readStream = new System.IO.Compression.GZipStream(openStream, System.IO.Compression.CompressionMode.Decompress);
                            return LoadXml(readStream);
                        }
                    }
                    else
                        return LoadXml(file);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.StackTrace, e.Message, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the project from a saved root; the manager must already have been cleaned.
        /// Order matters: the block library is loaded first, then metadata, inheritance names,
        /// nodes and pages. After that come the inheritance links, title blocks, off-page colours
        /// and edit page visuals, which all need every page to be in place.
        /// </summary>
        private void openXML(XElement root)
        {
            BelviLia.GlobalVariables.ChangesMade = false;//this should be slopply thrown around, but because of all the firing from changes, this one is safe to mark here for a new xml because it couldn't be changed yet.
            if (root == null)//nothing to open or configure
                return;
            // CreatedwithDalsaNexversion and MIRINIAItemDef must exist. Element returns null for a
            // missing name and reading Value then throws NullReferenceException, which
            // Open(string) reports as an incompatible file.
            string pageVersionWhenMade = root.Element("CreatedwithDalsaNexversion").Value;
            BelviLia.GlobalVariables.MadeWithDalsaNexVersion = pageVersionWhenMade;
            if (root.Element("CreatedOnDate") != null)
                BelviLia.GlobalVariables.MadeOnDate = root.Element("CreatedOnDate").Value;
            if (root.Element("LastRevisionDate") != null)
                BelviLia.GlobalVariables.RevisedOnDate = root.Element("LastRevisionDate").Value;
            string blockVer = root.Element("MIRINIAItemDef").Value;
            string MemVer = null;
            if (root.Element("MIRINIAMemMap") != null)
                MemVer = root.Element("MIRINIAMemMap").Value;
            // A file without MIRINIAMemMap is loaded with memory map "1".
            if (blockVer != null && blockVer != "" && MemVer != null && MemVer != "")
            {
                openBlockwareVersion(blockVer, MemVer);
            }
            else if (blockVer != null && blockVer != "")
            {
                openBlockwareVersion(blockVer, "1");
            }
            // Everything else is read only when the loaded item set has the file's block version.
            // When the version could not be loaded, the method ends here with no nodes or pages
            // added.
            if (BelviLia.GlobalVariables.LoadedItemSet != null && BelviLia.GlobalVariables.LoadedItemSet.Version == Convert.ToInt16(blockVer))
            {
                if (root.Element("DrawingNotes") != null)
                {
                    string drawingN = root.Element("DrawingNotes").Value;
                    BelviLia.GlobalVariables.DrawingNotes = drawingN;
                }
                if (root.Element("BlockwareID") != null)
                {
                    string bwid = root.Element("BlockwareID").Value;
                    BelviLia.GlobalVariables.BlockwareID = bwid;
                }
                if (root.Element("BlockwareRevision") != null)
                {
                    string bwrev = root.Element("BlockwareRevision").Value;
                    BelviLia.GlobalVariables.BlockwareVer = bwrev;
                }
                if (root.Element("BlockwareDescription") != null)
                {
                    string bwdes = root.Element("BlockwareDescription").Value;
                    BelviLia.GlobalVariables.BlockwareDes = bwdes;
                }
                // JobName works as a marker: when it exists, JobNumber, CustomerName,
                // OriginalAuthor and RevisionAuthor must exist too, or Value throws.
                if (root.Element("JobName") != null)
                {
                    string jn = root.Element("JobName").Value;
                    BelviLia.GlobalVariables.JobName = jn;
                    string jnum = root.Element("JobNumber").Value;
                    BelviLia.GlobalVariables.JobNumber = jnum;
                    string custn = root.Element("CustomerName").Value;
                    BelviLia.GlobalVariables.CustomerName = custn;
                    string orga = root.Element("OriginalAuthor").Value;
                    BelviLia.GlobalVariables.OrigAuthor = orga;
                    string reva = root.Element("RevisionAuthor").Value;
                    BelviLia.GlobalVariables.RevAuthor = reva;
                }   
                //V2 files wont have any of these, must be added.
                if (root.Element("IsNewStyleAlarmTags") != null)
                {
                    // Stored as 0 or 1 by Save; any other text makes Convert.ToByte throw.
                    BelviLia.GlobalVariables.IsNewStyleAlarmTags = Convert.ToByte(root.Element("IsNewStyleAlarmTags").Value);
                }
                else
                {
                    // 2 marks the style as unknown, so Save and exportTagData ask the user before
                    // writing.
                    BelviLia.GlobalVariables.IsNewStyleAlarmTags = 2;
                }              
                // Old and new IDs are set equal, so saving this file again keeps the same global
                // ID.
                if (root.Element("GlobalID") != null)
                {
                    string gident = root.Element("GlobalID").Value;
                    BelviLia.GlobalVariables.oldglobalID = Convert.ToUInt16(gident);
                    BelviLia.GlobalVariables.newglobalID = BelviLia.GlobalVariables.oldglobalID;
                }
                if (root.Element("InheritanceManager") != null)
                {
                    // Relations are collected by tag name because the tags exist only once the
                    // pages are loaded. Each ancestor name may appear once; a repeated one makes
                    // Dictionary.Add throw ArgumentException.
                    IEnumerable<XElement> relations = root.Element("InheritanceManager").Elements("Relation");
                    Dictionary<string, List<string>> relationsByAncestor = new Dictionary<string, List<string>>();
                    foreach (XElement relation in relations)
                    {
                        string ancestor = relation.Element("Ancestor").Value;
                        List<string> descendants = new List<string>();
                        IEnumerable<XElement> desc = relation.Elements("Descendant");
                        foreach (XElement bit in desc)
                        {
                            descendants.Add(bit.Value);
                        }
                        relationsByAncestor.Add(ancestor, descendants);
                    }
                    inheritanceManager.setTempList(relationsByAncestor);
                }
                // NodeNumber and Description are required in each Node element. BlockIncrement is
                // read only when NextBlockNum exists, and must then exist as well.
                IEnumerable<XElement> nodeNums = root.Elements("Nodes").Elements("Node");
                foreach (XElement node in nodeNums)
                {
                    Node nd = new Node();
                    nd.NodeNumber = Convert.ToInt16(node.Element("NodeNumber").Value);
                    nd.Description = node.Element("Description").Value;
                    if (node.Element("NextBlockNum") != null)
                    {
                        nd.nextBlocknum = Convert.ToInt16(node.Element("NextBlockNum").Value);
                        nd.nextBlockincrement = Convert.ToInt16(node.Element("BlockIncrement").Value);
                    }
                    addNode(nd);
                }
                // A file with saved nodes is a full project: each Canvas element is opened as a
                // new page and gets a tab only if addCanvas accepted it.
                if (Nodes.Count != 0)
                {
                    IEnumerable<XElement> canvasElements = root.Elements("Canvases").Elements("Canvas");
                    foreach (XElement canvasEx in canvasElements)
                    {
                        DesignerCanvas fake = new DesignerCanvas();
                        fake.Open(canvasEx);
                        bool successfulAdd = addCanvas(fake);
                        if (bas != null)
                        {
                            if (successfulAdd)
                                bas.addTab(fake);
                        }
                    }
                }
                else
                {
                    // With no nodes, the root itself is opened as one page. The node number comes
                    // from the dialog, or is -1 when the dialog is cancelled.
                    NewNodePage nnp = new NewNodePage();
                    int newNodePageValue = -1;
                    if (nnp.ShowDialog() == true)
                    {
                        newNodePageValue = nnp.nodeNum;
                    }
                    DesignerCanvas fake = new DesignerCanvas();
                    fake.Open(root);
                    fake.Node = newNodePageValue;
                    fake.Page = 1;
                    // Data tag flags on that page are moved to the chosen node number so their
                    // tags match the page's node.
                    foreach (DesignerItem pageItem in fake.Children.OfType<DesignerItem>())
                    {
                        if (pageItem.itemType == "DataTagFlag")
                        {
                            pageItem.dt.TagNode = newNodePageValue;
                        }
                    }
                    bool successfulAdd = addCanvas(fake);
                    if (bas != null)
                    {
                        if (successfulAdd)
                            bas.addTab(fake);
                    }
                }
                // Every page's tags have passed checkTempList, so the saved inheritance links can be rebuilt.
                inheritanceManager.reloadList();
                //If tehy are titleblocks, the node and page numbers there need updated after the canvas has it's number assigned.
                foreach (DesignerCanvas page in ExistingCanvas)
                {
                    foreach (DesignerItem DI in page.Children.OfType<DesignerItem>())
                    {
                        if (DI.itemType == "TitleBlock")
                        {
                            TitleBlock tb = (TitleBlock)DI.Content;
                            tb.restoreNodePage();
                        }
                    }
                }
                // Off-page connectors are coloured after every page is loaded, because colouring
                // needs the connectors on all pages.
                colorOffpages();
                if (editPage != null)
                    editPage.postOpenVisualChanges();
            }
        }

        //opening from Draw from what it was saved
        public void Open()
        {
            // cleanupNodeManager runs only after a root has been read, so a cancelled or failed
            // load keeps the current project. OpenCheck then runs the open checks on every node.
            XElement root = LoadSerializedDataFromFile();
            if (root != null)
            {
                cleanupNodeManager();
                openXML(root);
                OpenCheck(false);
            }      
        }

        /// <summary>
        /// Runs open checks on every node. The compare path looks for an attached controller for
        /// each node; the main path checks without a connection.
        /// </summary>
        public void OpenCheck(bool comp)
        {
            if (comp)
            {
                Buffer buff;
                foreach (Node nd in Nodes.Values)
                {
                    // For compare checks a USB device is looked up once per node. miriniaFinder
                    // returns null unless exactly one device is attached.
                    buildaCompDataMap(nd, out buff, miriniaFinder());
                }
            }
            else
            {
                Buffer buff;
                foreach (Node nd in Nodes.Values)
                {
                    // With a null connection buildaDataMap checks only the drawing, and runs the
                    // full error check for a node whose open check fails.
                    buildaDataMap(nd, out buff, null);
                }
            }
        }

        /// <summary>
        /// Loads a compare file without cleaning first. Its nodes are merged into Nodes, and
        /// addNode skips any node number already present.
        /// </summary>
        public void OpenCompare()
        {
            XElement root = LoadSerializedDataFromCompFile();
            if (root != null)
            {
                openCompXML(root);
            }      
        }

        /// <summary>
        /// Compare counterpart of openXML. It uses CompareVariables and prepBlockwareVersion, so
        /// the palette and the main item set stay as they are. Drawing notes, alarm style and
        /// inheritance are not read, and pages get no tabs.
        /// </summary>
        private void openCompXML(XElement root)
        {
            BelviLia.CompareVariables.ChangesMade = false;//this should be slopply thrown around, but because of all the firing from changes, this one is safe to mark here for a new xml because it couldn't be changed yet.
            if (root == null)//nothing to open or configure
                return;
            string blockVer = root.Element("MIRINIAItemDef").Value;
            string MemVer = null;
            if (root.Element("MIRINIAMemMap") != null)
                MemVer = root.Element("MIRINIAMemMap").Value;
            if (blockVer != null && blockVer != "" && MemVer != null && MemVer != "")
            {
                prepBlockwareVersion(blockVer, MemVer);
            }
            else if (blockVer != null && blockVer != "")
            {
                prepBlockwareVersion(blockVer, "1");
            }
            // As in openXML, nothing past the version step is read unless the compare item set has
            // the file's block version.
            if (BelviLia.CompareVariables.LoadedItemSet != null && BelviLia.CompareVariables.LoadedItemSet.Version == Convert.ToInt16(blockVer))
            {
                if (root.Element("BlockwareID") != null)
                {
                    string bwid = root.Element("BlockwareID").Value;
                    BelviLia.CompareVariables.BlockwareID = bwid;
                }
                if (root.Element("BlockwareRevision") != null)
                {
                    string bwrev = root.Element("BlockwareRevision").Value;
                    BelviLia.CompareVariables.BlockwareVer = bwrev;
                }
                if (root.Element("BlockwareDescription") != null)
                {
                    string bwdes = root.Element("BlockwareDescription").Value;
                    BelviLia.CompareVariables.BlockwareDes = bwdes;
                }
                if (root.Element("JobName") != null)
                {
                    string jn = root.Element("JobName").Value;
                    BelviLia.CompareVariables.JobName = jn;
                    string jnum = root.Element("JobNumber").Value;
                    BelviLia.CompareVariables.JobNumber = jnum;
                    string custn = root.Element("CustomerName").Value;
                    BelviLia.CompareVariables.CustomerName = custn;
                    string orga = root.Element("OriginalAuthor").Value;
                    BelviLia.CompareVariables.OrigAuthor = orga;
                    string reva = root.Element("RevisionAuthor").Value;
                    BelviLia.CompareVariables.RevAuthor = reva;
                }
                if (root.Element("GlobalID") != null)
                {
                    string gident = root.Element("GlobalID").Value;
                    // The ID is saved as an unsigned CRC16, so it is read as UInt16, as the main
                    // open does.
                    BelviLia.CompareVariables.oldglobalID = Convert.ToUInt16(gident);
                }
                IEnumerable<XElement> nodeNums = root.Elements("Nodes").Elements("Node");
                foreach (XElement node in nodeNums)
                {
                    Node nd = new Node();
                    nd.NodeNumber = Convert.ToInt16(node.Element("NodeNumber").Value);
                    nd.Description = node.Element("Description").Value;
                    if (node.Element("NextBlockNum") != null)
                    {
                        nd.nextBlocknum = Convert.ToInt16(node.Element("NextBlockNum").Value);
                        nd.nextBlockincrement = Convert.ToInt16(node.Element("BlockIncrement").Value);
                    }
                    addNode(nd);
                }
                if (Nodes.Count != 0)
                {
                    IEnumerable<XElement> canvasElements = root.Elements("Canvases").Elements("Canvas");
                    foreach (XElement canvasEx in canvasElements)
                    {
                        // OpenComp receives this manager, unlike Open in openXML; pages go through
                        // addCompCanvas, so none is refused.
                        DesignerCanvas fake = new DesignerCanvas();
                        fake.OpenComp(canvasEx, this);
                        addCompCanvas(fake);
                    }
                }
                else
                {
                    NewNodePage nnp = new NewNodePage();
                    int newNodePageValue = -1;
                    if (nnp.ShowDialog() == true)
                    {
                        newNodePageValue = nnp.nodeNum;
                    }
                    DesignerCanvas fake = new DesignerCanvas();
                    fake.OpenComp(root, this);
                    fake.Node = newNodePageValue;
                    fake.Page = 1;
                    foreach (DesignerItem pageItem in fake.Children.OfType<DesignerItem>())
                    {
                        if (pageItem.itemType == "DataTagFlag")
                        {
                            pageItem.dt.TagNode = newNodePageValue;
                        }
                    }
                    addCompCanvas(fake);
                }
                colorOffpages();
            }
        }
        /// <summary>
        /// Opens a given file. Unlike Open(), it does not run OpenCheck afterwards. A
        /// NullReferenceException, raised when a required element is missing, is shown as an
        /// incompatible version message; other exceptions are not caught here.
        /// </summary>
        public void Open(string filename)
        {
            try
            {
                XElement root = LoadSerializedDataFromFile(filename);
                // The current project is only cleared once a root has been loaded, so a file that
                // fails to load keeps the current project.
                if (root != null)
                {
                    cleanupNodeManager();
                    openXML(root);
                }
            }
            catch (NullReferenceException exc)
            {
                MessageBox.Show("This save file is from an incompatable version/n" + exc.ToString(), "Can't Open", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Lets the user pick a firmware / memory map combination for the current block version,
        /// then rebuilds the main library, the palette and the firmware version from it. On OK
        /// every node is error checked again, and each node shows its own pass message.
        /// </summary>
        public void setMemoryMap()
        {
            MIRINIAItemDef.clearItemDefs();
            selMemMapScreen mmset = new selMemMapScreen(Convert.ToInt16(BelviLia.GlobalVariables.BlockwareVersion), Convert.ToInt16(BelviLia.GlobalVariables.MEMORY_MAP_VERSION));
            mmset.ShowDialog();
            if (mmset.DialogResult.HasValue)
            {
                if ((bool)mmset.DialogResult)
                {
                    // Row 0 of the compatibility table is a header row; the loops find the
                    // Firmware and Memory columns in it. With header [Firmware, Memory] and
                    // selected row [3, 2], the firmware is 3 and memory map 2. A missing header
                    // leaves its index at 0, and the last matching column wins.
                    int firmwareIndex = 0;
                    for (int i = 0; i < BelviLia.GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
                    {
                        if (BelviLia.GlobalVariables.FirmwareCompatibilityTable[0][i] == "Firmware")
                        {
                            firmwareIndex = i;
                        }
                    }
                    int memoryIndex = 0;
                    for (int i = 0; i < BelviLia.GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
                    {
                        if (BelviLia.GlobalVariables.FirmwareCompatibilityTable[0][i] == "Memory")
                        {
                            memoryIndex = i;
                        }
                    }
                    // BlockBox and LoadedItemSet come from the same version and memory map, so the
                    // palette and the error checks use the same block definitions.
                    BlockBox = BelviLia.MIRINIAItemDef.GetMemAdjustedItemDef(Convert.ToInt16(BelviLia.GlobalVariables.BlockwareVersion), mmset.MemModifier.GetMemMap(Convert.ToInt16(BelviLia.GlobalVariables.FirmwareCompatibilityTable[mmset.SelectedCombo][memoryIndex]))).NewBlockLibrary();
                    BelviLia.GlobalVariables.LoadedItemSet = BelviLia.MIRINIAItemDef.GetMemAdjustedItemDef(Convert.ToInt16(BelviLia.GlobalVariables.BlockwareVersion), mmset.MemModifier.GetMemMap(Convert.ToInt16(BelviLia.GlobalVariables.FirmwareCompatibilityTable[mmset.SelectedCombo][memoryIndex])));
                    BelviLia.GlobalVariables.LoadedItemSet.FIRMWARE_MAJOR_VERSION = Convert.ToInt16(BelviLia.GlobalVariables.FirmwareCompatibilityTable[mmset.SelectedCombo][firmwareIndex]);
                    BelviLia.GlobalVariables.FIRMWARE_MAJOR_VERSION = Convert.ToInt16(BelviLia.GlobalVariables.FirmwareCompatibilityTable[mmset.SelectedCombo][firmwareIndex]);
                    ObservableCollection<VisualBlock> bloxes = new ObservableCollection<VisualBlock>();
                    foreach (BelviLia.Block newBlock in BlockBox.GetAllBlocks())
                    {
                        VisualBlock newVisualBlock = new VisualBlock(newBlock);
                        bloxes.Add(newVisualBlock);
                    }
                    basic_settup bsup = basic_settup.Instance;
                    if (bsup != null)
                    {
                        bsup.Resources["Bloxen"] = bloxes;
                        bsup.tabControl1.readyToAdd = true;
                    }
                    foreach (int i in Nodes.Keys)
                    {
                        runErrorCheck(Nodes[i], true);
                    }
                }
            }
        }

        /// <summary>
        /// Compare counterpart of setMemoryMap. It writes only CompareVariables and BlockBox,
        /// leaves the palette alone and runs the read error check on each node.
        /// </summary>
        public void setMemoryMapRead()
        {
            MIRINIAItemDef.clearItemDefs();
            selMemMapScreen mmset = new selMemMapScreen(Convert.ToInt16(BelviLia.CompareVariables.BlockwareVersion), Convert.ToInt16(BelviLia.CompareVariables.MEMORY_MAP_VERSION));
            mmset.ShowDialog();
            if (mmset.DialogResult.HasValue)
            {
                if ((bool)mmset.DialogResult)
                {
                    int firmwareIndex = 0;
                    for (int i = 0; i < BelviLia.GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
                    {
                        if (BelviLia.GlobalVariables.FirmwareCompatibilityTable[0][i] == "Firmware")
                        {
                            firmwareIndex = i;
                        }
                    }
                    int memoryIndex = 0;
                    for (int i = 0; i < BelviLia.GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
                    {
                        if (BelviLia.GlobalVariables.FirmwareCompatibilityTable[0][i] == "Memory")
                        {
                            memoryIndex = i;
                        }
                    }
                    BlockBox = BelviLia.MIRINIAItemDef.GetMemAdjustedItemDef(Convert.ToInt16(BelviLia.CompareVariables.BlockwareVersion), mmset.MemModifier.GetMemMap(Convert.ToInt16(BelviLia.GlobalVariables.FirmwareCompatibilityTable[mmset.SelectedCombo][memoryIndex]))).NewBlockLibrary();
                    BelviLia.CompareVariables.LoadedItemSet = BelviLia.MIRINIAItemDef.GetMemAdjustedItemDef(Convert.ToInt16(BelviLia.CompareVariables.BlockwareVersion), mmset.MemModifier.GetMemMap(Convert.ToInt16(BelviLia.GlobalVariables.FirmwareCompatibilityTable[mmset.SelectedCombo][memoryIndex])));
                    BelviLia.CompareVariables.LoadedItemSet.FIRMWARE_MAJOR_VERSION = Convert.ToInt16(BelviLia.GlobalVariables.FirmwareCompatibilityTable[mmset.SelectedCombo][firmwareIndex]);
                    BelviLia.CompareVariables.FIRMWARE_MAJOR_VERSION = Convert.ToInt16(BelviLia.GlobalVariables.FirmwareCompatibilityTable[mmset.SelectedCombo][firmwareIndex]);
                    foreach (int i in Nodes.Keys)
                    {
                        runReadErrorCheck(Nodes[i], true);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the user for a block version, memory map and firmware for a new drawing. It returns
        /// true after loading them, false on cancel.
        /// </summary>
        public bool openBlockwareVersion()
        {
            MIRINIAItemDef.clearItemDefs();
            SelVersionForm svf = new SelVersionForm();
            svf.ShowDialog();
            if (svf.DialogResult.HasValue)
            {
                if ((bool)svf.DialogResult)
                {
                    BelviLia.GlobalVariables.BlockwareVersion = svf.SelectedVersion.ToString();
                    // Clearing the FileName property does not touch the global FileName that Save
                    // uses.
                    FileName = null;
                    BlockBox = BelviLia.MIRINIAItemDef.GetMemAdjustedItemDef(svf.SelectedVersion, svf.MemModifier.GetMemMap(svf.SelectedMemoryMap)).NewBlockLibrary();
                    BelviLia.GlobalVariables.LoadedItemSet = BelviLia.MIRINIAItemDef.GetMemAdjustedItemDef(svf.SelectedVersion, svf.MemModifier.GetMemMap(svf.SelectedMemoryMap));
                    BelviLia.GlobalVariables.LoadedItemSet.FIRMWARE_MAJOR_VERSION = svf.SelectedFirmware;
                    BelviLia.GlobalVariables.FIRMWARE_MAJOR_VERSION = svf.SelectedFirmware;
                    ObservableCollection<VisualBlock> bloxes = new ObservableCollection<VisualBlock>();
                    // Existing nodes are error checked against the new item set before the palette
                    // is rebuilt.
                    foreach (int i in Nodes.Keys)
                    {
                        runErrorCheck(Nodes[i], true);
                    }
                    foreach (BelviLia.Block newBlock in BlockBox.GetAllBlocks())
                    {
                        VisualBlock newVisualBlock = new VisualBlock(newBlock);
                        bloxes.Add(newVisualBlock);
                    }
                    basic_settup bsup = basic_settup.Instance;
                    if (bsup != null)
                    {
                        bsup.Resources["Bloxen"] = bloxes;
                        bsup.tabControl1.readyToAdd = true;
                    }
                    return true;
                }
            }
            // After a cancel with no nodes in the project, adding tabs is turned off so no page
            // can be made without a block library.
            if (bas != null && bas.thisNodeManager.Nodes.Count == 0)
            {
                bas.tabControl1.readyToAdd = false;
            }
            return false;
        }

        /// <summary>
        /// Compare version picker; it sets CompareVariables and BlockBox but leaves the palette and
        /// the main item set alone.
        /// </summary>
        public bool openBlockwareVersionRead()
        {

            MIRINIAItemDef.clearItemDefs();
            SelVersionForm svf = new SelVersionForm();
            svf.ShowDialog();
            if (svf.DialogResult.HasValue)
            {
                if ((bool)svf.DialogResult)
                {
                    BelviLia.CompareVariables.BlockwareVersion = svf.SelectedVersion.ToString();
                    FileName = null;
                    BlockBox = BelviLia.MIRINIAItemDef.GetMemAdjustedItemDef(svf.SelectedVersion, svf.MemModifier.GetMemMap(svf.SelectedMemoryMap)).NewBlockLibrary();
                    BelviLia.CompareVariables.LoadedItemSet = BelviLia.MIRINIAItemDef.GetMemAdjustedItemDef(svf.SelectedVersion, svf.MemModifier.GetMemMap(svf.SelectedMemoryMap));
                    BelviLia.CompareVariables.LoadedItemSet.FIRMWARE_MAJOR_VERSION = svf.SelectedFirmware;
                    BelviLia.CompareVariables.FIRMWARE_MAJOR_VERSION = svf.SelectedFirmware;
                    foreach (int i in Nodes.Keys)
                    {
                        runReadErrorCheck(Nodes[i], true);
                    }
                    return true;
                }
            }
            if (bas != null && bas.thisNodeManager.Nodes.Count == 0)
            {
                bas.tabControl1.readyToAdd = false;
            }
            return false;
        }

        /// <summary>
        /// Builds the compare library and item set for a version and memory map. An unknown version
        /// leaves them as they were and shows nothing. Non-numeric text makes Convert.ToInt16 throw
        /// FormatException.
        /// </summary>
        public void prepBlockwareVersion(string version, string MemVersion)
        {
            string pstPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
            string folder = string.Format("{0}\\{1}", pstPath, NodeManager._sItemDefFolder);
            if (MIRINIAItemDef.GetItemDef(Convert.ToInt16(version)) != null)
            {
                MIRINIAMemModifier memmod = new MIRINIAMemModifier(MIRINIAItemDef.GetItemDef(Convert.ToInt16(version)));
                memmod.getAvailableMaps();
                // CompEnv and CompSet come from the same memory map, and CompSet also becomes
                // CompareVariables.LoadedItemSet.
                CompEnv = BelviLia.MIRINIAItemDef.GetMemAdjustedItemDef(Convert.ToInt16(version), memmod.GetMemMap(Convert.ToInt16(MemVersion))).NewBlockLibrary();
                CompSet = BelviLia.MIRINIAItemDef.GetMemAdjustedItemDef(Convert.ToInt16(version), memmod.GetMemMap(Convert.ToInt16(MemVersion)));
                BelviLia.CompareVariables.LoadedItemSet = CompSet;
            }
        }

        /// <summary>
        /// Loads the main library for a version and memory map given as text, as read from a file
        /// or a controller. It rebuilds the palette and turns tab adding on. An unknown version
        /// shows a message instead.
        /// </summary>
        public void openBlockwareVersion(string version, string MemVersion)
        {
            string pstPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
            string folder = string.Format("{0}\\{1}", pstPath, NodeManager._sItemDefFolder);
            // Cached item definitions are cleared and the version is recorded before the lookup,
            // so they change even when the version turns out to be unknown.
            MIRINIAItemDef.clearItemDefs();
            BelviLia.GlobalVariables.BlockwareVersion = version;
            FileName = null;

            if (MIRINIAItemDef.GetItemDef(Convert.ToInt16(version)) != null)
            {
                MIRINIAMemModifier memmod = new MIRINIAMemModifier(MIRINIAItemDef.GetItemDef(Convert.ToInt16(version)));
                memmod.getAvailableMaps();
                BlockBox = BelviLia.MIRINIAItemDef.GetMemAdjustedItemDef(Convert.ToInt16(version), memmod.GetMemMap(Convert.ToInt16(MemVersion))).NewBlockLibrary();
                ObservableCollection<VisualBlock> bloxes = new ObservableCollection<VisualBlock>();
                BelviLia.GlobalVariables.LoadedItemSet = BelviLia.MIRINIAItemDef.GetMemAdjustedItemDef(Convert.ToInt16(version), memmod.GetMemMap(Convert.ToInt16(MemVersion)));
                foreach (BelviLia.Block newBlock in BlockBox.GetAllBlocks())
                {
                    VisualBlock newVisualBlock = new VisualBlock(newBlock);
                    bloxes.Add(newVisualBlock);
                }
                basic_settup bsup = basic_settup.Instance;
                if (bsup != null)
                {
                    bsup.Resources["Bloxen"] = bloxes;
                    bsup.tabControl1.readyToAdd = true;
                }
                return;
            }
            else
            {
                // The test is on the exact text "1"; any other unknown version gets the general
                // mismatch message.
                if (version == "1")
                {
                    MessageBox.Show("The file you are trying to open uses beta blockware 1.0 and cannot be opened by this version of draw.  Please contact Contoso Controls to see if your file can be converted to blockware 2.0.", "Unsupported Beta Version", MessageBoxButton.OK);
                    if (bas != null && bas.thisNodeManager.Nodes.Count == 0)
                    {
                        bas.tabControl1.readyToAdd = false;
                    }
                    return;
                }
                else
                {
                    MessageBox.Show("The file you are trying to open uses blockware that this version of MIRINIA Draw does not support", "Mismatching versions", MessageBoxButton.OK);
                    if (bas != null && bas.thisNodeManager.Nodes.Count == 0)
                    {
                        bas.tabControl1.readyToAdd = false;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Applies one imported parameter to a node. With a value, that block's input is set. With
        /// a null value, a pair of off-page connectors is added that joins an output of one block
        /// to an input of another.
        /// </summary>
        public void importParameter(int NodeNumber, int inBlockNumber, int initemNumber, int outBlockNumber, int outOutputNumber, string newvalue)
        {
            // The project is marked changed before any edit, so it counts as changed even when no
            // block matches.
            BelviLia.GlobalVariables.ChangesMade = true;
            foreach (int pageNums in Nodes[NodeNumber].NodePages.Keys)
            {
                DesignerCanvas page = Nodes[NodeNumber].NodePages[pageNums];
                // Items are copied into a list first because addOffpage adds new items to the page
                // inside the loop, and the page's children cannot change while being enumerated.
                List<DesignerItem> bloxes = new List<DesignerItem>();
                foreach (DesignerItem di in page.Children.OfType<DesignerItem>())
                {
                    bloxes.Add(di);
                }
                foreach (DesignerItem di in bloxes)
                {
                    if (di.itemType == "Block")
                    {
                        VisualBlock vb = (VisualBlock)di.Content;
                        if (newvalue != null)
                        {
                            if (vb.blockNumber == inBlockNumber)
                            {
                                // initemNumber is 1-based: input 1 is Inputs[0]. A number past the
                                // block's inputs throws ArgumentOutOfRangeException.
                                Input combox = vb.Inputs[initemNumber - 1];
                                combox.Value = newvalue.ToString();
                                vb.changeTextBlock();
                            }
                        }
                        else
                        {
                            System.DateTime dt1 = System.DateTime.Now;
                            string date = dt1.Date.ToShortDateString();
                            // Both connectors share this name, so they join each other. Node 2,
                            // output 10.1 into input 15.3 gives "ImportedConnection-2.10.1-15.3_"
                            // followed by the date, so a second import on the same day with the
                            // same numbers reuses the same name.
                            string id = "ImportedConnection-" + NodeNumber + "." + outBlockNumber + "." + outOutputNumber +
                                        "-" + inBlockNumber + "." + initemNumber + "_" + date;
                            if (vb.blockNumber == inBlockNumber)
                            {
                                Point p = new Point();
                                p.Y = System.Windows.Controls.Canvas.GetTop(di);
                                // The input-side connector goes 200 units left of the receiving
                                // block; the output-side one below goes 200 units right of the
                                // sending block.
                                p.X = System.Windows.Controls.Canvas.GetLeft(di) - 200;
                                DesignerItem h = new DesignerItem();
                                page.addOffpage(id, p, out h);
                                // The first connector with a name creates the OffPageConnector and
                                // hands it the manager's list; the second joins it through
                                // addItem.
                                if (offpageconnectors.offpageconnectorNames.Contains(id))
                                {
                                    OffPageConnector op = offpageconnectors.getOFFpageConnector(id);
                                    op.addItem(h);
                                }
                                else
                                {
                                    OffPageConnector fake = new OffPageConnector(h, id, bas.thisNodeManager.offpageconnectors);
                                }
                                h.OffPageName = id;
                                page.addConnection(di, h, initemNumber);
                            }

                            if (vb.blockNumber == outBlockNumber)
                            {
                                Point p = new Point();
                                p.Y = System.Windows.Controls.Canvas.GetTop(di);
                                p.X = System.Windows.Controls.Canvas.GetLeft(di) + 200;
                                DesignerItem h = new DesignerItem();
                                page.addOffpage(id, p, out h);
                                if (offpageconnectors.offpageconnectorNames.Contains(id))
                                {
                                    OffPageConnector op = offpageconnectors.getOFFpageConnector(id);
                                    op.addItem(h);
                                }
                                else
                                {
                                    OffPageConnector fake = new OffPageConnector(h, id, bas.thisNodeManager.offpageconnectors);
                                }
                                h.OffPageName = id;
                                page.addConnection(h, di, outOutputNumber);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads a dump from ReadDump into a node. The item definition it returns becomes the main
        /// item set, and a compare-mode edit page is opened on it.
        /// </summary>
        public void importReadDataFile()
        {
            byte[] p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12, p13, p14, p15;
            MIRINIAItemDef fc = ReadDump.ReadDumpwBWMM(out p1, out p2, out p3, out p4, out p5, out p6, out p7, out p8, out p9, out p10, out p11,
                                                            out p12, out p13, out p14, out p15);
            // Nothing is loaded unless the first section holds more than one byte.
            if (p1.Length > 1)
            {
                BelviLia.GlobalVariables.LoadedItemSet = fc;
                Node nd = new Node(true, p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12, p13, p14, p15, fc);
                addNode(nd);
                MIRINIAEditPage linkFunc = new MIRINIAEditPage(this, true);
                //chaned at the end of link funciton, until then we will just show the same edit page.
                linkFunc.Show();
                linkFunc.comppostOpenVisualChanges();
            }
        }

        /// <summary>
        /// Exports the data tag list to a file. Modbus lists are rebuilt first, and names must be
        /// unique. Any exception is shown in a message rather than thrown.
        /// </summary>
        public void exportTagData(string FileName)
        {
            try
            {
                MDBList.createModbuslists();
                DataTagList dTList = new DataTagList(this);
                bool checkTagNames = this.checkTagNames(dTList);
                if (checkTagNames)
                {
                    bool oldstyle = true;
                    // An unknown alarm style (2) is settled here with a Yes/No question, so export
                    // always ends with 0 or 1 stored.
                    if (BelviLia.GlobalVariables.IsNewStyleAlarmTags == 2)
                    {
                        MessageBoxResult res = MessageBox.Show("Are you using the new style Alarm Tags (Alarm scripts)?",
                                     "More Info Needed",MessageBoxButton.YesNo);
                        if (res == MessageBoxResult.Yes)
                        {
                            oldstyle = false;
                            BelviLia.GlobalVariables.IsNewStyleAlarmTags = 1;
                        }
                        else
                        {
                            oldstyle = true;
                            BelviLia.GlobalVariables.IsNewStyleAlarmTags = 0;
                        }
                    }
                    else if (BelviLia.GlobalVariables.IsNewStyleAlarmTags == 1)
                        oldstyle = false;
                    else
                        oldstyle = true;
                    dTList.ExportDataTagList(FileName, oldstyle);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Export Tag Data Failed\n\n" + exc.Message + "\n" + exc.Source + "\n" + exc.Data + "\n" + exc.StackTrace, "Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Returns false at the first repeated name and shows which one. Data tags and alarm tags
        /// share one set of names, so a data tag P1 and an alarm tag P1 fail in the alarm loop.
        /// Null entries are skipped.
        /// </summary>
        public bool checkTagNames(DataTagList dTList)
        {
            List<string> knownTags = new List<string>();
            bool allgood = true;
            foreach (DataTag dT in dTList.dTList)
            {
                if (dT != null)
                {
                    if (!knownTags.Contains(dT.Name))
                    {
                        knownTags.Add(dT.Name);
                        allgood = true;
                    }
                    else
                    {
                        allgood = false;
                        MessageBox.Show("The Tag name \"" + dT.Name + "\" is used more then once.  All tags must have a unique name before writing", "Repeated Tag", MessageBoxButton.OK);
                        break;
                    }
                }
            }
            // The allgood test stops alarm checking once a data tag has already failed.
            foreach (AlarmTag aT in dTList.aTList)
            {
                if (aT != null && allgood)
                {
                    if (!knownTags.Contains(aT.Name))
                    {
                        knownTags.Add(aT.Name);
                        allgood = true;
                    }
                    else
                    {
                        allgood = false;
                        MessageBox.Show("The Tag name \"" + aT.Name + "\" is used more then once.  All tags, including Alarm tags,  must have a unique name before writing", "Repeated Tag", MessageBoxButton.OK);
                        break;
                    }
                }
            }
            return allgood;
        }

        /// <summary>
        /// p must be a boxed int node number present in Nodes, or the cast or lookup throws. The
        /// node is exported through upload's file path.
        /// </summary>
        internal void exportSDdata(string FileName, object p)
        {
            int nodeNum = (int)p;
            Node tempNode = Nodes[nodeNum];
            upload(true, FileName, tempNode);
        }


        #region Communication Stuff.mirinia

        /// <summary>
        /// Reads a configuration from a controller. Mode 0 replaces the node with the same number.
        /// Mode 1 adds the node and opens a compare edit page. Mode 2 reads into the compare
        /// library. Any other mode does nothing.
        /// </summary>
        public void download(int Mode)
        {
            #region Read MIRINIA
            if (Mode == 0)
            {
                MIRINIASelectForm download = new MIRINIASelectForm();
                if (download.ShowDialogIfNeeded(false, false) == true)
                {
                    MIRINIAConnection dMIRINIA = download.SelectedConnection;
                    ProgressBarWin pBar = new ProgressBarWin(15);
                    pBar.Title = "Reading from MIRINIA";
                    pBar.pbStatus.Value = 0;
                    pBar.Show();
                    // The library is set from the version and memory map the controller reports
                    // before any section is received, because each receive uses the loaded item
                    // set as its layout.
                    openBlockwareVersion(dMIRINIA.ItemDef.Version.ToString(), dMIRINIA.MemMap.ToString());
                    prepBlockwareVersion(dMIRINIA.ItemDef.Version.ToString(), dMIRINIA.MemMap.ToString());
                    byte[] config;
                    // Fifteen sections are received in a fixed order, and the progress bar,
                    // created with 15 steps, advances once per section.
                    dMIRINIA.ReceiveConfigData(out config);
                    pBar.update(1);
                    byte[] blkname;
                    dMIRINIA.ReceiveName(out blkname, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(2);
                    string readname = System.Text.Encoding.ASCII.GetString(blkname);
                    byte[] blockseq;
                    dMIRINIA.ReceiveBlockFunctionSequence(out blockseq, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(3);
                    byte[] discRet;
                    dMIRINIA.ReceiveDiscreteRetentive(out discRet, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(4);
                    byte[] discRetV;
                    dMIRINIA.ReceiveDiscreteRetVol(out discRetV, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(5);
                    byte[] anaRet;
                    dMIRINIA.ReceiveAnalogRetentive(out anaRet, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(6);
                    byte[] anaRetV;
                    dMIRINIA.ReceiveAnalogRetVol(out anaRetV, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(7);
                    byte[] inputconnections;
                    dMIRINIA.ReceiveInputConnections(out inputconnections, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(8);
                    byte[] modbusRegisters;
                    dMIRINIA.ReceiveModbusRegisters(out modbusRegisters, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(9);
                    byte[] modbusCoils;
                    dMIRINIA.ReceiveModbusCoils(out modbusCoils, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(10);
                    byte[] anaBroadcastList;
                    dMIRINIA.ReceiveAnaBroadcast(out anaBroadcastList, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(11);
                    byte[] discBroadcastList;
                    dMIRINIA.ReceiveDisBroadcast(out discBroadcastList, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(12);
                    byte[] remotea;
                    dMIRINIA.ReceiveRemAnaStart(out remotea, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(13);
                    byte[] remoted;
                    dMIRINIA.ReceiveRemDisStart(out remoted, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(14);
                    byte[] sys;
                    dMIRINIA.RecieveSysParam(out sys, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(15);
                    // The connection is closed before the CRC check, so a failed check leaves no
                    // open connection behind.
                    dMIRINIA.Close();
                    // The node is built only when every section passes its CRC check against the
                    // item set. On a failure the progress bar closes and nothing else happens.
                    bool allGood = DalsaNex.InBuffer.InCRC.compareCRC(config, blkname, blockseq, discRet, discRetV, anaRet, anaRetV, inputconnections,
                                                        modbusRegisters, modbusCoils, anaBroadcastList, discBroadcastList, remotea, remoted, sys, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.Close();
                    if (allGood)
                    {
                        Node readinNode = new Node(true, config, blkname, blockseq, discRet, discRetV, anaRet, anaRetV, inputconnections,
                                                        modbusRegisters, modbusCoils, anaBroadcastList, discBroadcastList, remotea, remoted, sys, BelviLia.GlobalVariables.LoadedItemSet);
                        // A new read replaces a node already held under the same number.
                        Nodes[readinNode.NodeNumber] = readinNode;
                    }
                }
            }
            #endregion

            #region Read MIRINIA Raw
            else if (Mode == 1)
            {
                MIRINIASelectForm download = new MIRINIASelectForm();
                if (download.ShowDialogIfNeeded(false, false) == true)
                {
                    MIRINIAConnection dMIRINIA = download.SelectedConnection;
                    ProgressBarWin pBar = new ProgressBarWin(15);
                    pBar.Title = "Reading from MIRINIA";
                    pBar.pbStatus.Value = 0;
                    pBar.Show();
                    openBlockwareVersion(dMIRINIA.ItemDef.Version.ToString(), dMIRINIA.MemMap.ToString());
                    prepBlockwareVersion(dMIRINIA.ItemDef.Version.ToString(), dMIRINIA.MemMap.ToString());
                    byte[] config;
                    dMIRINIA.ReceiveConfigData(out config);
                    pBar.update(1);
                    byte[] blkname;
                    dMIRINIA.ReceiveName(out blkname, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(2);
                    string readname = System.Text.Encoding.ASCII.GetString(blkname);
                    byte[] blockseq;
                    dMIRINIA.ReceiveBlockFunctionSequence(out blockseq, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(3);
                    byte[] discRet;
                    dMIRINIA.ReceiveDiscreteRetentive(out discRet, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(4);
                    byte[] discRetV;
                    dMIRINIA.ReceiveDiscreteRetVol(out discRetV, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(5);
                    byte[] anaRet;
                    dMIRINIA.ReceiveAnalogRetentive(out anaRet, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(6);
                    byte[] anaRetV;
                    dMIRINIA.ReceiveAnalogRetVol(out anaRetV, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(7);
                    byte[] inputconnections;
                    dMIRINIA.ReceiveInputConnections(out inputconnections, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(8);
                    byte[] modbusRegisters;
                    dMIRINIA.ReceiveModbusRegisters(out modbusRegisters, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(9);
                    byte[] modbusCoils;
                    dMIRINIA.ReceiveModbusCoils(out modbusCoils, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(10);
                    byte[] anaBroadcastList;
                    dMIRINIA.ReceiveAnaBroadcast(out anaBroadcastList, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(11);
                    byte[] discBroadcastList;
                    dMIRINIA.ReceiveDisBroadcast(out discBroadcastList, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(12);
                    byte[] remotea;
                    dMIRINIA.ReceiveRemAnaStart(out remotea, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(13);
                    byte[] remoted;
                    dMIRINIA.ReceiveRemDisStart(out remoted, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(14);
                    byte[] sys;
                    dMIRINIA.RecieveSysParam(out sys, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.update(15);
                    dMIRINIA.Close();
                    bool allGood = DalsaNex.InBuffer.InCRC.compareCRC(config, blkname, blockseq, discRet, discRetV, anaRet, anaRetV, inputconnections,
                                                        modbusRegisters, modbusCoils, anaBroadcastList, discBroadcastList, remotea, remoted, sys, BelviLia.GlobalVariables.LoadedItemSet);
                    pBar.Close();
                    if (allGood)
                    {
                        Node readinNode = new Node(true, config, blkname, blockseq, discRet, discRetV, anaRet, anaRetV, inputconnections,
                                                        modbusRegisters, modbusCoils, anaBroadcastList, discBroadcastList, remotea, remoted, sys, BelviLia.GlobalVariables.LoadedItemSet);
                        // addNode keeps an existing node with the same number, so in this mode an
                        // existing node is not replaced.
                        addNode(readinNode);
                        MIRINIAEditPage linkFunc = new MIRINIAEditPage(this, true);
                        //chaned at the end of link funciton, until then we will just show the same edit page.
                        linkFunc.Show();
                        linkFunc.postOpenVisualChanges();
                    }
                }
            }
            #endregion

            #region Read Comp MIRINIA
            else if (Mode == 2)
            {
                MIRINIASelectForm download = new MIRINIASelectForm();
                if (download.ShowDialogIfNeeded(false, false) == true)
                {
                    MIRINIAConnection dMIRINIA = download.SelectedConnection;
                    ProgressBarWin pBar = new ProgressBarWin(15);
                    pBar.Title = "Reading from MIRINIA";
                    pBar.pbStatus.Value = 0;
                    pBar.Show();
                    // Only the compare library is set, so the main library and palette stay as
                    // they are.
                    prepBlockwareVersion(dMIRINIA.ItemDef.Version.ToString(), dMIRINIA.MemMap.ToString());
                    byte[] config;
                    dMIRINIA.ReceiveConfigData(out config);
                    pBar.update(1);
                    byte[] blkname;
                    dMIRINIA.ReceiveName(out blkname, CompSet);
                    pBar.update(2);
                    string readname = System.Text.Encoding.ASCII.GetString(blkname);
                    byte[] blockseq;
                    dMIRINIA.ReceiveBlockFunctionSequence(out blockseq, CompSet);
                    pBar.update(3);
                    byte[] discRet;
                    dMIRINIA.ReceiveDiscreteRetentive(out discRet, CompSet);
                    pBar.update(4);
                    byte[] discRetV;
                    dMIRINIA.ReceiveDiscreteRetVol(out discRetV, CompSet);
                    pBar.update(5);
                    byte[] anaRet;
                    dMIRINIA.ReceiveAnalogRetentive(out anaRet, CompSet);
                    pBar.update(6);
                    byte[] anaRetV;
                    dMIRINIA.ReceiveAnalogRetVol(out anaRetV, CompSet);
                    pBar.update(7);
                    byte[] inputconnections;
                    dMIRINIA.ReceiveInputConnections(out inputconnections, CompSet);
                    pBar.update(8);
                    byte[] modbusRegisters;
                    dMIRINIA.ReceiveModbusRegisters(out modbusRegisters, CompSet);
                    pBar.update(9);
                    byte[] modbusCoils;
                    dMIRINIA.ReceiveModbusCoils(out modbusCoils, CompSet);
                    pBar.update(10);
                    byte[] anaBroadcastList;
                    dMIRINIA.ReceiveAnaBroadcast(out anaBroadcastList, CompSet);
                    pBar.update(11);
                    byte[] discBroadcastList;
                    dMIRINIA.ReceiveDisBroadcast(out discBroadcastList, CompSet);
                    pBar.update(12);
                    byte[] remotea;
                    dMIRINIA.ReceiveRemAnaStart(out remotea, CompSet);
                    pBar.update(13);
                    byte[] remoted;
                    dMIRINIA.ReceiveRemDisStart(out remoted, CompSet);
                    pBar.update(14);
                    byte[] sys;
                    dMIRINIA.RecieveSysParam(out sys, CompSet);
                    pBar.update(15);
                    dMIRINIA.Close();
                    bool allGood = DalsaNex.InBuffer.InCRC.compareCRC(config, blkname, blockseq, discRet, discRetV, anaRet, anaRetV, inputconnections,
                                                        modbusRegisters, modbusCoils, anaBroadcastList, discBroadcastList, remotea, remoted, sys, CompSet);
                    pBar.Close();
                    if (allGood)
                    {
                        // The node is built with CompareVariables.LoadedItemSet, which
                        // prepBlockwareVersion set to CompSet when it knew the version.
                        Node readinNode = new Node(true, config, blkname, blockseq, discRet, discRetV, anaRet, anaRetV, inputconnections,
                                                        modbusRegisters, modbusCoils, anaBroadcastList, discBroadcastList, remotea, remoted, sys, BelviLia.CompareVariables.LoadedItemSet);
                        addNode(readinNode);
                        MIRINIAEditPage linkFunc = new MIRINIAEditPage(this, true);
                        //chaned at the end of link funciton, until then we will just show the same edit page.
                        linkFunc.Show();
                        linkFunc.comppostOpenVisualChanges();
                    }
                }
            }
            #endregion

        }

        /// <summary>
        /// Builds the 64-character name sent to the controller: ID padded to 16, revision to 16,
        /// description to 32. ID "AB", revision "3" and an empty description give 14, 15 and 32
        /// spaces of padding. PadRight never cuts, so longer fields make the name longer, and a
        /// null field throws.
        /// </summary>
        public string getBlockwareName()
        {
            string currName;
            string bwID = BelviLia.GlobalVariables.BlockwareID;
            string bwVer = BelviLia.GlobalVariables.BlockwareVer;
            string bwDes = BelviLia.GlobalVariables.BlockwareDes;
            currName = bwID.PadRight(16) + bwVer.PadRight(16) + bwDes.PadRight(32);
            return currName;
        }

        /// <summary>
        /// Resolves off-page links, builds the node's buffer with the main item set and runs the
        /// storage and global ID checks into a log that is never reported.
        /// </summary>
        public void buildDataMap(Node currentNode, out Buffer buff)
        {
            MIRINIAItemSet blockbox = BelviLia.GlobalVariables.LoadedItemSet;
            byte[] currname = System.Text.Encoding.ASCII.GetBytes(getBlockwareName());
            ErrorChecker checkerFake = new ErrorChecker(Nodes, MDBList);
            offpageconnectors.resolveOffpageConnections(ExistingCanvas, true, checkerFake);
            buff = new Buffer(Nodes, currentNode, currname, blockbox);
            currentNode.checkBlockStorage(checkerFake, true, false);
            checkerFake.globalIDCheck(false, false);
        }

        /// <summary>
        /// Like buildDataMap, but also runs the open check, with or without a connection. The
        /// connection is closed here when one was given. A node whose open check fails gets the
        /// full error check, with its report.
        /// </summary>
        public void buildaDataMap(Node currentNode, out Buffer buff, BelviLia.MIRINIAConnection mirinia)
        {
            MIRINIAItemSet blockbox = BelviLia.GlobalVariables.LoadedItemSet;
            byte[] currname = System.Text.Encoding.ASCII.GetBytes(getBlockwareName());
            ErrorChecker checkerFake = new ErrorChecker(Nodes, MDBList);
            offpageconnectors.resolveOffpageConnections(ExistingCanvas, true, checkerFake);
            buff = new Buffer(Nodes, currentNode, currname, blockbox);
            currentNode.checkBlockStorage(checkerFake, false, false);
            checkerFake.globalIDCheck(false, false);
            bool opened = checkerFake.openCheck(currentNode, mirinia, false,true);
            if (mirinia != null)
            {
                mirinia.Close();
            }
            if (!opened)
            {
                runErrorCheck(currentNode,false);
            }
        }

        /// <summary>
        /// Compare counterpart: the buffer is the node's own (findOwnBuffer) rather than a new one.
        /// The connection is closed only if it is not closed already, and a failed check leads to
        /// the read error check.
        /// </summary>
        public void buildaCompDataMap(Node currentNode, out Buffer buff, BelviLia.MIRINIAConnection mirinia)
        {
            MIRINIAItemSet blockbox = BelviLia.CompareVariables.LoadedItemSet;
            byte[] currname = System.Text.Encoding.ASCII.GetBytes(getBlockwareName());
            ErrorChecker checkerFake = new ErrorChecker(Nodes, MDBList);
            offpageconnectors.resolveOffpageConnections(ExistingCanvas, true, checkerFake);
            buff = currentNode.findOwnBuffer(true);
            currentNode.checkBlockStorage(checkerFake, true, true);
            checkerFake.globalIDCheck(false, true);
            bool opened = checkerFake.openCheck(currentNode, mirinia, true,false);
            if (mirinia != null && !mirinia.isClosed)
            {
                mirinia.Close();
            }
            if (!opened)
            {
                runReadErrorCheck(currentNode, true);
            }
        }

        /// <summary>
        /// Returns true when every block on the node's pages matches the item set.
        /// blockVersionCheck returns true on a mismatch, so the result is inverted here. Every
        /// mismatching block is logged, not just the first.
        /// </summary>
        public bool checkblockVersions(Node dcs, MIRINIAItemSet set, ErrorChecker eCheck)
        {
            bool allMatch = true;
            VisualBlock vb;
            foreach (int pagnum in dcs.NodePages.Keys)
            {
                foreach (DesignerItem di in dcs.NodePages[pagnum].Children.OfType<DesignerItem>())
                {
                    if (di.itemType == "Block")
                    {
                        vb = (VisualBlock)di.Content;
                        if (blockVersionCheck(vb, set, eCheck))
                        {
                            allMatch = false;
                        }
                    }
                }
            }
            return allMatch;
        }

        /// <summary>
        /// Same check for nodes built from a read, whose blocks are held in the numbered block list
        /// instead of on pages.
        /// </summary>
        public bool checkblockVersionsRead(Node dcs, MIRINIAItemSet set, ErrorChecker eCheck)
        {
            bool allMatch = true;
            foreach (VisualBlock vb in dcs.blockNum.numberedVisualBlockList.Values)
            {
                if (blockVersionCheck(vb, set, eCheck))
                {
                    allMatch = false;
                }
            }
            return allMatch;
        }

        /// <summary>
        /// Compares one block with its definition by name and returns true if anything differs,
        /// logging each finding. A wrong storage or retentive storage value is corrected in place
        /// and ends that call, so inputs and outputs are compared only on a later run. Example:
        /// storage 4 against a definition of 6 becomes 6 and logs one error.
        /// </summary>
        public bool blockVersionCheck(VisualBlock blck, MIRINIAItemSet set, ErrorChecker eCheck)
        {
            bool hasError = false;
            Block yesOrNo;
            try
            {
                // A lookup that throws is treated like a missing block.
                yesOrNo = set.GetBlockItem(blck.qName);
            }
            catch (Exception)
            {
                yesOrNo = null;
            }
            if (yesOrNo != null)
            {
                if (blck.qName == yesOrNo.Name)
                {
                    if (blck.FunctionNum == yesOrNo.FunctionNum)
                    {
                        if (blck.blockStorage != yesOrNo.BlockStorage)
                        {
                            blck.blockStorage = yesOrNo.BlockStorage;
                            eCheck.addError("Block Storage Didn't Match", "The block storage value for block \"" + blck.blockNumber + "\" was wrong. This value has been corrected. Try running Error Check or writing the config again.");
                            hasError = true;
                        }
                        else if (blck.blockRetStorage != yesOrNo.BlockRetStorage)
                        {
                            blck.blockRetStorage = yesOrNo.BlockRetStorage;
                            eCheck.addError("Block Retentive Storage Didn't Match", "The block retentive storage value for block \"" + blck.blockNumber + "\" was wrong. This value has been corrected. Try running Error Check or writing the config again.");
                            hasError = true;
                        }
                        else
                        {
                            // Inputs must match in count and, position by position, in name, Min1
                            // and Max1. Only the first differing input is logged.
                            if (blck.Inputs.Count == yesOrNo.InputList.Count)
                            {
                                for (int i = 0; i < blck.Inputs.Count; i++)
                                {
                                    if (blck.Inputs[i].Name != yesOrNo.InputList[i].Name)
                                    {
                                        hasError = true;
                                        eCheck.addError("Inputs Don't Match", "The blockware version for block \"" + blck.blockNumber + "\" is the wrong version. Block must be replaced before it can be transferred.");
                                        break;
                                    }
                                    else if (blck.Inputs[i].Min1 != yesOrNo.InputList[i].Min1)
                                    {
                                        hasError = true;
                                        eCheck.addError("Inputs Don't Match", "The blockware version for block \"" + blck.blockNumber + "\" is the wrong version. Block must be replaced before it can be transferred.");
                                        break;
                                    }
                                    else if (blck.Inputs[i].Max1 != yesOrNo.InputList[i].Max1)
                                    {
                                        hasError = true;
                                        eCheck.addError("Inputs Don't Match", "The blockware version for block \"" + blck.blockNumber + "\" is the wrong version. Block must be replaced before it can be transferred.");
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                hasError = true;
                                eCheck.addError("Inputs Don't Match", "The blockware version for block \"" + blck.blockNumber + "\" is the wrong version. Block must be replaced before it can be transferred.");

                            }
                            // Outputs are checked the same way after the inputs, by name, Min and
                            // Max, so one block can log both an input and an output error.
                            if (blck.Outputs.Count == yesOrNo.OutputList.Count)
                            {
                                for (int i = 0; i < blck.Outputs.Count; i++)
                                {
                                    if (blck.Outputs[i].Name != yesOrNo.OutputList[i].Name)
                                    {
                                        hasError = true;
                                        eCheck.addError("Outputs Don't Match", "The blockware version for block \"" + blck.blockNumber + "\" is the wrong version. Block must be replaced before it can be transferred.");
                                        break;
                                    }
                                    else if (blck.Outputs[i].Min != yesOrNo.OutputList[i].Min)
                                    {
                                        hasError = true;
                                        eCheck.addError("Outputs Don't Match", "The blockware version for block \"" + blck.blockNumber + "\" is the wrong version. Block must be replaced before it can be transferred.");
                                        break;
                                    }
                                    else if (blck.Outputs[i].Max != yesOrNo.OutputList[i].Max)
                                    {
                                        hasError = true;
                                        eCheck.addError("Outputs Don't Match", "The blockware version for block \"" + blck.blockNumber + "\" is the wrong version. Block must be replaced before it can be transferred.");
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                eCheck.addError("Outputs Don't Match", "The blockware version for block \"" + blck.blockNumber + "\" is the wrong version. Block must be replaced before it can be transferred.");
                                hasError = true;
                            }
                        }

                    }
                    else
                    {
                        eCheck.addError("Function number Doesn't Match", "The blockware version for block \"" + blck.blockNumber + "\" is the wrong version. Block must be replaced before it can be transferred.");
                        hasError = true;
                    }
                }
                else
                {
                    eCheck.addError("Function name Doesn't Match", "The blockware version for block \"" + blck.blockNumber + "\" is the wrong version. Block must be replaced before it can be transferred.");
                    hasError = true;
                }
            }
            else
            {
                eCheck.addError("Function name Doesn't Exist", "The block \"" + blck.blockNumber + "\" does not exist in this blockware version. Block must be removed before it can be transferred.");
                hasError = true;
            }
            return hasError;
        }

        /// <summary>
        /// Opens a Modbus ASCII connection over USB, but only when exactly one controller is
        /// attached. It returns null for none, for several, or if listing or opening throws.
        /// </summary>
        public MIRINIAConnection miriniaFinder()
        {
            try
            {
                string[] serials = UsbCsWrapper.ListAttachedFSCsByUSBSN();
                if (serials.Length == 1)
                {
                    MIRINIAConnection mirinia = new MIRINIAConnection(new ModbusAscii(new UsbCsWrapper(serials[0])));
                    return mirinia;
                }

            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Reads the firmware version into readFirmVersion and closes the connection whether or not
        /// the read succeeded.
        /// </summary>
        public void fwverFinder(MIRINIAConnection con)
        {
            // No controller found, or several: readFirmVersion keeps the version already held.
            if (con == null)
            {
                return;
            }
            try
            {
                readFirmVersion = con.FirmVer.ToString();
                con.Close();
            }
            catch
            {
                con.Close();
            }
        }

        /// <summary>
        /// Full error check for a node read from a device, using the compare item set and the
        /// node's own buffer. It ends with the report, and shows "Error Check Passed!" when nothing
        /// was found.
        /// </summary>
        public void runReadErrorCheck(Node currentNode, bool specialError)
        {
            MIRINIAItemSet set = BelviLia.CompareVariables.LoadedItemSet;
            byte[] currname = System.Text.Encoding.ASCII.GetBytes(getBlockwareName());
            ErrorChecker checker = new ErrorChecker(Nodes, MDBList);
            checkblockVersionsRead(currentNode, set, checker);
            offpageconnectors.resolveOffpageConnections(ExistingCanvas, false, checker);

            Buffer bufFake = currentNode.findOwnBuffer(true);
            // Storage, global ID and pre-write checks run only when the buffer reports it is clear
            // to send. Otherwise only the findings made so far are reported.
            if (bufFake.getClearToSend())
            {
                currentNode.checkBlockStorage(checker, false, true);
                checker.globalIDCheck(false, true);
                int preWrite = checker.preWriteErrorCheckRead(false);
                bool opened = checker.openCheck(currentNode, null, true,specialError);
                // A result of 2 means some block numbers are above MAX_NUM_BLOCKS. After the user
                // agrees, the log is cleared and the checks run again with renumbering turned on.
                if (preWrite == 2)
                {
                    MessageBoxResult setCheck = MessageBox.Show("Some Block numbers exceed the max of " + GlobalVariables.MAX_NUM_BLOCKS + ".\nWould You like to automatically renumber blocks exceeding the Maximum Block Number?", "Auto Block Renumbering", MessageBoxButton.YesNo);
                    if (setCheck == MessageBoxResult.Yes)
                    {
                        checker.clrLog();
                        currentNode.checkBlockStorage(checker, false, true);
                        checker.globalIDCheck(false, true);
                        checker.preWriteErrorCheck(true);
                    }
                }
            }
            if (checker.CheckReport())
            {
                MessageBox.Show("Error Check Passed!", "No Errors", MessageBoxButton.OK);
            }
        }
        
        /// <summary>
        /// Full error check for a drawn node with the main item set, in the same order as
        /// runReadErrorCheck, but on a freshly built Buffer.
        /// </summary>
        public void runErrorCheck(Node currentNode, bool specialError)
        {
            MIRINIAItemSet set = BelviLia.GlobalVariables.LoadedItemSet;
            byte[] currname = System.Text.Encoding.ASCII.GetBytes(getBlockwareName());
            ErrorChecker checker = new ErrorChecker(Nodes, MDBList);
            checkblockVersions(currentNode, set, checker);
            offpageconnectors.resolveOffpageConnections(ExistingCanvas, false, checker);
            Buffer buf = new Buffer(Nodes, currentNode, currname, set);
            if (buf.getClearToSend())
            {
                currentNode.checkBlockStorage(checker, false, false);
                checker.globalIDCheck(false, false);
                int preWrite = checker.preWriteErrorCheck(false);
                bool opened = checker.openCheck(currentNode, null, false,specialError);
                if (preWrite == 2)
                {
                    MessageBoxResult setCheck = MessageBox.Show("Some Block numbers exceed the max of " + GlobalVariables.MAX_NUM_BLOCKS + ".\nWould You like to automatically renumber blocks exceeding the Maximum Block Number?", "Auto Block Renumbering", MessageBoxButton.YesNo);
                    if (setCheck == MessageBoxResult.Yes)
                    {
                        checker.clrLog();
                        currentNode.checkBlockStorage(checker, false, false);
                        checker.globalIDCheck(false, false);
                        checker.preWriteErrorCheck(true);
                    }

                }      
            }
            if (checker.CheckReport())
            {
                MessageBox.Show("Error Check Passed!", "No Errors", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Only resolves off-page links; the checker's log is discarded.
        /// </summary>
        public void buildForExamine(Node currentNode)
        {
            MIRINIAItemSet set = BelviLia.GlobalVariables.LoadedItemSet;
            byte[] currname = System.Text.Encoding.ASCII.GetBytes(getBlockwareName());
            ErrorChecker checkerFake = new ErrorChecker(Nodes, MDBList);
            offpageconnectors.resolveOffpageConnections(ExistingCanvas, true, checkerFake);
        }

        /// <summary>
        /// Builds the compare buffer for a node while keeping the main drawing's global ID.
        /// </summary>
        public void buildCompDataMap(Node currentNode, out Buffer buff)
        {
            MIRINIAItemSet blockbox = BelviLia.CompareVariables.LoadedItemSet;
            byte[] currname = System.Text.Encoding.ASCII.GetBytes(getBlockwareName());
            ErrorChecker checkerFake = new ErrorChecker(Nodes, MDBList);
            offpageconnectors.resolveOffpageConnections(ExistingCanvas, true, checkerFake);
            // The build sets GlobalVariables.newglobalID, which Save writes for the open drawing.
            ushort globalID = BelviLia.GlobalVariables.newglobalID;
            buff = new Buffer(Nodes, currentNode, currname, blockbox);
            BelviLia.GlobalVariables.newglobalID = globalID;
            currentNode.checkBlockStorage(checkerFake, true, true);
            checkerFake.globalIDCheck(true, true);
        }

        /// <summary>
        /// Writes a node's configuration to a connected controller. Only protocol version 1 is
        /// handled; for any other version the method returns without sending. The comp flag chooses
        /// the node's own buffer and compare ID checks instead of a new Buffer.
        /// </summary>
        private void beginUpload(MIRINIAConnection conn, Node currentNode, ErrorChecker eChecker, bool comp)
        {
            // The SD card check comes first: a non-zero bitmask logs the warning, shows it, closes
            // the connection and stops before config mode is entered.
            ushort bitmask = conn.CheckforSDCard();
            ProgressBarWin bar = new ProgressBarWin(16);
            bar.Title = "Writing to MIRINIA";
            bar.pbStatus.Value = 0;
            if (conn.PCProtocolVer == 1)
            {
                if (bitmask != 0)
                {
                    eChecker.addError("Remove SD Card!!!", "The node you are about to write to has an sd card attached.\nRemove the SD card before writing, or else\nthe node will be overwritten by any configurations stored\non the sdcard that match this nodes number.\nIt is recommended that the sdcard be removed while writing\nand updated with the latest config.");
                    MessageBox.Show("The node you are about to write to has an sd card attached.\nRemove the SD card before writing, or else\nthe node will be overwritten by any configurations stored\non the sdcard that match this nodes number.\nIt is recommended that the sdcard be removed while writing\nto the MIRINIA, and the latest config exported to the sd card.", "Remove SD Card!!!", MessageBoxButton.OK);
                    conn.Close();
                    return;
                }
                MIRINIAItemSet set = BelviLia.GlobalVariables.LoadedItemSet;
                string lastBufferTransmitted = "";
                bool? open;
                byte[] currname = System.Text.Encoding.ASCII.GetBytes(getBlockwareName());
                Buffer buf;
                if (comp)
                {
                    buf = currentNode.findOwnBuffer(true);
                    eChecker.globalIDCheck(true, true);
                }
                else
                {
                    buf = new Buffer(Nodes, currentNode, currname, set);
                    eChecker.globalIDCheck(true, false);
                }
                if (buf.getClearToSend())
                {
                    try
                    {
                        bar.Show();
                        // Each section is sent only after the one before it succeeded. The order
                        // is name, config info, block sequence, analog and discrete retentive,
                        // their volatile forms, remote analog and discrete starts, analog and
                        // discrete broadcast lists, system parameters, input connections, Modbus
                        // registers and Modbus coils. The progress bar has 16 steps.
                        open = conn.OpenConfigMode();
                        // If config mode does not open, no section is sent, but config mode is
                        // still closed and the connection released below.
                        if (open == true)
                        {
                            lastBufferTransmitted = "Config Mode Entered";
                            bar.update(1);
                            byte[] bwName = buf.getBlockwareNameBuffer();
                            // A send returns one result per transfer step. Anything other than
                            // true throws SendErrorException, and the catch below reports
                            // lastBufferTransmitted.
                            IEnumerable<bool?> block1Success = conn.SendName(bwName);
                            foreach (bool? success in block1Success)
                            {
                                if (success == true)
                                {
                                    lastBufferTransmitted = "BlockwareNameSent";
                                    bar.update(2);
                                }
                                else
                                {
                                    lastBufferTransmitted = "Config Mode Entered";//always replace this variable on a successfull transmission so it will always be correct.
                                    throw new SendErrorException();
                                }
                            }
                            // Config info goes out only once the name has been sent in full.
                            if (lastBufferTransmitted == "BlockwareNameSent")
                            {
                                byte[] config = buf.getConfigInfoBuffer();
                                bool? cInfo = conn.SendConfigData(config);
                                if (cInfo == true)
                                {
                                    lastBufferTransmitted = "Config Info Sent";
                                    bar.update(3);
                                    byte[] blockseq = buf.getBlockFuncSequence();
                                    IEnumerable<bool?> sendBlockFunc = conn.SendBlockFunctionSequence(blockseq);
                                    foreach (bool? success in sendBlockFunc)
                                    {
                                        if (success == true)
                                        {
                                            lastBufferTransmitted = "Block Sequence Sent";
                                            bar.update(4);
                                        }
                                        else
                                        {
                                            lastBufferTransmitted = "Config Info Sent";
                                            throw new SendErrorException();
                                        }
                                    }
                                    byte[] anaret = buf.getAnalogReten();
                                    IEnumerable<bool?> aR = conn.SendAnalogRetentive(anaret);
                                    foreach (bool? success in aR)
                                    {
                                        if (success == true)
                                        {
                                            lastBufferTransmitted = "Analog Retentive values Sent";
                                            bar.update(5);
                                        }
                                        else
                                        {
                                            lastBufferTransmitted = "Block Sequence Sent";
                                            throw new SendErrorException();
                                        }
                                    }
                                    byte[] discRet = buf.getDiscreteReten();
                                    IEnumerable<bool?> dR = conn.SendDiscreteRetentive(discRet);
                                    foreach (bool? success in dR)
                                    {
                                        if (success == true)
                                        {
                                            lastBufferTransmitted = "Discrete Retentive values Sent";
                                            bar.update(6);
                                        }
                                        else
                                        {
                                            lastBufferTransmitted = "Analog Retentive values Sent";
                                            throw new SendErrorException();
                                        }
                                    }
                                    byte[] anav = buf.getAnalogRetVol();
                                    IEnumerable<bool?> aV = conn.SendAnalogRetVol(anav);
                                    foreach (bool? success in aV)
                                    {
                                        if (success == true)
                                        {
                                            lastBufferTransmitted = "Analog Retentive Volatile values sent";
                                            bar.update(7);
                                        }
                                        else
                                        {
                                            lastBufferTransmitted = "Input Connections values Sent";
                                            throw new SendErrorException();
                                        }
                                    }
                                    byte[] discV = buf.getDiscreteRetVol();
                                    IEnumerable<bool?> dV = conn.SendDiscreteRetVol(discV);
                                    foreach (bool? success in dV)
                                    {
                                        if (success == true)
                                        {
                                            lastBufferTransmitted = "Discrete Retentive Volatile values sent";
                                            bar.update(8);
                                        }
                                        else
                                        {
                                            lastBufferTransmitted = "Analog Retentive Volatile values sent";
                                            throw new SendErrorException();
                                        }
                                    }
                                    byte[] remStart = buf.getRemoteAnaStart();
                                    IEnumerable<bool?> remAna = conn.SendRemAnaStart(remStart);
                                    foreach (bool? success in remAna)
                                    {
                                        if (success == true)
                                        {
                                            lastBufferTransmitted = "Remote Analog Start values sent";
                                            bar.update(9);
                                        }
                                        else
                                        {
                                            lastBufferTransmitted = "Discrete Retentive Volatile values sent";
                                            throw new SendErrorException();
                                        }
                                    }
                                    byte[] remDis = buf.getRemoteDisStart();
                                    IEnumerable<bool?> remDic = conn.SendRemDisStart(remDis);
                                    foreach (bool? success in remDic)
                                    {
                                        if (success == true)
                                        {
                                            lastBufferTransmitted = "Remote Discrete Start values sent";
                                            bar.update(10);
                                        }
                                        else
                                        {
                                            lastBufferTransmitted = "Remote Analog Start values sent";
                                            throw new SendErrorException();
                                        }
                                    }
                                    byte[] anabl = buf.getanaBrdLst();
                                    IEnumerable<bool?> anaB = conn.SendAnaBroadcast(anabl);
                                    foreach (bool? success in anaB)
                                    {
                                        if (success == true)
                                        {
                                            lastBufferTransmitted = "Analog Broadcast List values sent";
                                            bar.update(11);
                                        }
                                        else
                                        {
                                            lastBufferTransmitted = "Remote Discrete Start values sent";
                                            throw new SendErrorException();
                                        }
                                    }
                                    byte[] discbl = buf.getdisBrdLst();
                                    IEnumerable<bool?> disB = conn.SendDisBroadcast(discbl);
                                    foreach (bool? success in disB)
                                    {
                                        if (success == true)
                                        {
                                            lastBufferTransmitted = "Discrete Broadcast List values sent";
                                            bar.update(12);
                                        }
                                        else
                                        {
                                            lastBufferTransmitted = "Analog Broadcast List values sent";
                                            throw new SendErrorException();
                                        }
                                    }
                                    byte[] sysparam = buf.getSysParam();
                                    IEnumerable<bool?> sp = conn.SendSysParam(sysparam);
                                    foreach (bool? success in sp)
                                    {
                                        if (success == true)
                                        {
                                            lastBufferTransmitted = "System Parameters sent";
                                            bar.update(13);
                                        }
                                        else
                                        {
                                            lastBufferTransmitted = "Discrete Broadcast List values sent";
                                            throw new SendErrorException();
                                        }
                                    }
                                    byte[] inputCon = buf.getInputConnections();
                                    IEnumerable<bool?> inCon = conn.SendInputConnections(inputCon);
                                    foreach (bool? success in inCon)
                                    {
                                        if (success == true)
                                        {
                                            lastBufferTransmitted = "Input Connections values Sent";
                                            bar.update(14);
                                        }
                                        else
                                        {
                                            lastBufferTransmitted = "System Parameters sent";
                                            throw new SendErrorException();
                                        }
                                    }
                                    byte[] modbusRegist = buf.getModbusRegisters();
                                    IEnumerable<bool?> modReg = conn.SendModbusRegisters(modbusRegist);
                                    foreach (bool? success in modReg)
                                    {
                                        if (success == true)
                                        {
                                            lastBufferTransmitted = "Modbus Registers Sent";
                                            bar.update(15);
                                        }
                                        else
                                        {
                                            lastBufferTransmitted = "Input Connections values Sent";
                                            throw new SendErrorException();
                                        }
                                    }
                                    byte[] modbusCoil = buf.getModbusCoils();
                                    IEnumerable<bool?> modCoil = conn.SendModbusCoils(modbusCoil);
                                    foreach (bool? success in modCoil)
                                    {
                                        if (success == true)
                                        {
                                            lastBufferTransmitted = "Modbus Coils Sent";
                                            bar.update(16);
                                        }
                                        else
                                        {
                                            lastBufferTransmitted = "Modbus Registers Sent";
                                            throw new SendErrorException();
                                        }
                                    }
                                }
                                else
                                {
                                    lastBufferTransmitted = "BlockwareNameSent";
                                    throw new SendErrorException();
                                }
                            }
                        }

                        // Config mode is left and the connection closed after a full send. The
                        // success message and closing of the progress bar depend on config mode
                        // closing cleanly.
                        bool? closed = conn.CloseConfigMode();
                        if (conn != null)
                        {
                            conn.Close();
                        }
                        if (closed == true)
                        {
                            MessageBox.Show("Transfer Complete", "Transfer Complete", MessageBoxButton.OK);
                            bar.Close();
                        }
                    }
                    catch (Exception exc)
                    {
                        // Any failure is reported with the last section accepted. The connection
                        // is closed, and the progress bar too if it is still active.
                        MessageBox.Show("An Error has Occurred, last bit of correct data sent : " + lastBufferTransmitted + "\n" + exc.Message + "\n" + exc.InnerException + "\n" + exc.StackTrace, "Error and stuff", MessageBoxButton.OK);
                        if (conn != null)
                        {
                            conn.Close();
                        }
                        if (bar != null && bar.IsActive)
                        {
                            bar.Close();
                        }

                    }

                }
                else
                {
                    if (conn != null)
                    {
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Writes a node's configuration to a text file instead of a device. Each section is
        /// written in the same order as the device send, as uppercase hex, each preceded by a
        /// colon. A name of bytes 41 42 and config 01 start the text as ":4142:01:".
        /// </summary>
        private void beginUpload(Node currentNode, string fileName, ErrorChecker eChecker)
        {
            MIRINIAItemSet set = BelviLia.GlobalVariables.LoadedItemSet;
            byte[] currname = System.Text.Encoding.ASCII.GetBytes(getBlockwareName());
            Buffer buf = new Buffer(Nodes, currentNode, currname, set);
            eChecker.globalIDCheck(true, false);
            // When the buffer is not clear to send, no file is written and nothing is shown.
            if (buf.getClearToSend())
            {
                string last = "";
                try
                {
                    byte[] bwName = buf.getBlockwareNameBuffer();
                    byte[] config = buf.getConfigInfoBuffer();
                    byte[] blockseq = buf.getBlockFuncSequence();
                    byte[] anaret = buf.getAnalogReten();
                    byte[] discRet = buf.getDiscreteReten();
                    byte[] anav = buf.getAnalogRetVol();
                    byte[] discV = buf.getDiscreteRetVol();
                    byte[] remStart = buf.getRemoteAnaStart();
                    byte[] remDis = buf.getRemoteDisStart();
                    byte[] anabl = buf.getanaBrdLst();
                    byte[] discbl = buf.getdisBrdLst();
                    byte[] sysparam = buf.getSysParam();
                    byte[] inputCon = buf.getInputConnections();
                    byte[] modbusRegist = buf.getModbusRegisters();
                    byte[] modbusCoil = buf.getModbusCoils();
                    last += ":";
                    last += ByteArrayToString(bwName);
                    last += ":";
                    last += ByteArrayToString(config);
                    last += ":";
                    last += ByteArrayToString(blockseq);
                    last += ":";
                    last += ByteArrayToString(anaret);
                    last += ":";
                    last += ByteArrayToString(discRet);
                    last += ":";
                    last += ByteArrayToString(anav);
                    last += ":";
                    last += ByteArrayToString(discV);
                    last += ":";
                    last += ByteArrayToString(remStart);
                    last += ":";
                    last += ByteArrayToString(remDis);
                    last += ":";
                    last += ByteArrayToString(anabl);
                    last += ":";
                    last += ByteArrayToString(discbl);
                    last += ":";
                    last += ByteArrayToString(sysparam);
                    last += ":";
                    last += ByteArrayToString(inputCon);
                    last += ":";
                    last += ByteArrayToString(modbusRegist);
                    last += ":";
                    last += ByteArrayToString(modbusCoil);
                    // File.WriteAllText with Encoding.UTF8 writes a byte order mark before the
                    // text and replaces an existing file.
                    File.WriteAllText(fileName, last, System.Text.Encoding.UTF8);
                }
                catch (Exception)
                {
                    MessageBox.Show("An Error has Occurred", "Error and stuff", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Resolves off-page links with the overload that takes no error checker.
        /// </summary>
        public void resolveOffpages()
        {
            offpageconnectors.resolveOffpageConnections(ExistingCanvas, false);
        }

        /// <summary>
        /// Writes a node either to a controller (isSD false) or to a file (isSD true). The
        /// controller path closes the watch and hard I/O windows and lets the user pick the node.
        /// It then runs the checks in sequence: header, C and CSV generation, item count, off-page
        /// links, storage limits, block versions, pre-write and open checks. Only then is a
        /// controller chosen, matched by version and node number, and written.
        /// </summary>
        public void upload(bool isSD, string fileName, Node exportNode)
        {
            // One checker collects findings across every step below, and CheckReport shows them
            // wherever the process stops.
            ErrorChecker eChecker = new ErrorChecker(Nodes, MDBList);//this can be returned from this method to give back its information in the log.  log is out of scope for this method
            if (!isSD)
            {
                if (_activewatchwindow != null && ActiveWatchWindow.Visibility == Visibility.Visible)
                {
                    ActiveWatchWindow.hardCloseWindow();
                }
                if (_activeHardScreen != null && ActiveHardScreen.Visibility == Visibility.Visible)
                {
                    ActiveHardScreen.Close();
                }
                NodeSelectPage nodeWindow = new NodeSelectPage(this);
                if (nodeWindow.ShowDialogIfNeeded() == true)
                {
                    Node exportingNode = nodeWindow.SelectedNode;
                    if (BelviLia.GlobalVariables.LoadedItemSet != null)
                    {
                        MIRINIAItemSet set = BelviLia.GlobalVariables.LoadedItemSet;
                        // The header, C and CSV files are generated from the item set before any
                        // check runs, so they are written even when the send stops later.
                        set.generateHeaderFile();
                        set.generateCFile();
                        set.generateCSVBlockInfo();

                        // Counts every child on the node's pages; a node with no items stops here
                        // with a message.
                        int itemCount = 0;
                        if (exportingNode.NodePages.Count > 0)
                        {
                            foreach (int pageNums in exportingNode.NodePages.Keys)
                            {
                                itemCount += exportingNode.NodePages[pageNums].Children.Count;
                            }
                        }
                        if (itemCount > 0)
                        {
                            if (offpageconnectors.resolveOffpageConnections(ExistingCanvas, true, eChecker))
                            {
                                // A node whose block storage totals exceed the limits is not sent.
                                // The storage check runs with its flag set so the overrun is
                                // logged and reported.
                                if (exportingNode.BlockStorageTotal <= GlobalVariables.MAX_BLOCK_STORAGE && exportingNode.BlockRetStorageTotal <= GlobalVariables.MAX_BLOCK_RETENTIVE_STORAGE)
                                {
                                    byte[] currname = System.Text.Encoding.ASCII.GetBytes(getBlockwareName());
                                    if (checkblockVersions(exportingNode, set, eChecker))
                                    {
                                        Buffer buf = new Buffer(Nodes, exportingNode, currname, set);
                                        eChecker.preWriteErrorCheck(false);
                                        eChecker.openCheck(exportingNode, null, false, false);
                                        // Checks without a connection must pass before a
                                        // controller is chosen; after that, the open check runs
                                        // again with the chosen connection.
                                        if (eChecker.CheckStatus())
                                        {
                                            MIRINIASelectForm upload = new MIRINIASelectForm();
                                            if (upload.ShowDialogIfNeeded(true, false) == true)
                                            {
                                                MIRINIAConnection uMIRINIA = upload.SelectedConnection;
                                                eChecker.openCheck(exportingNode, uMIRINIA, false, true);
                                                if (eChecker.CheckReport())
                                                {
                                                    try
                                                    {
                                                        // The controller must support the configuration's
                                                        // major block version. Otherwise it reports the
                                                        // highest version it supports and the connection is
                                                        // closed.
                                                        if (uMIRINIA.checkCompatibility(GlobalVariables.BLOCKWARE_MAJOR_VERSION))
                                                        {
                                                            if (uMIRINIA.NodeNumber == exportingNode.NodeNumber)
                                                            {
                                                                beginUpload(uMIRINIA, exportingNode, eChecker, false);
                                                            }
                                                            else
                                                            {
                                                                // A node number mismatch can be overridden only when
                                                                // the project has exactly one node, after the user
                                                                // confirms it; with more nodes the send is refused.
                                                                if (Nodes.Count == 1)
                                                                {
                                                                    MessageBoxResult yNresult = MessageBox.Show("The configuration node number (" + exportingNode.NodeNumber + ") and the MIRINIA device node number (" + uMIRINIA.NodeNumber + ") do not match. Click Ok to load the MIRINIA with the configuration anyway", "Configuration can not be sent.", MessageBoxButton.OKCancel);
                                                                    if (yNresult == MessageBoxResult.OK)
                                                                    {
                                                                        beginUpload(uMIRINIA, exportingNode, eChecker, false);
                                                                    }
                                                                    else
                                                                    {
                                                                        uMIRINIA.Close();
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    uMIRINIA.Close();
                                                                    MessageBox.Show("The configuration node number (" + exportingNode.NodeNumber + ") and the MIRINIA device node number (" + uMIRINIA.NodeNumber + ") do not match. Please check the Node selector switch on the MIRINIA.", "Configuration can not be sent.", MessageBoxButton.OK);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            MessageBox.Show("The connected MIRINIA supports blockware versions up to " + uMIRINIA.ReadMIRINIAVersion() + " and does not support the blockware in this configuration.", "Configuration can not be sent.", MessageBoxButton.OK);
                                                            uMIRINIA.Close();
                                                        }

                                                    }
                                                    catch (Exception exc)
                                                    {
                                                        uMIRINIA.Close();
                                                        MessageBox.Show("Something unknown went wrong with the send.  Try saving your file, restarting DalsaNex, and disconnecting and reconnecting the MIRINIA before attempting to write to the MIRINIA again.\n" + exc.Message + "\n" + exc.TargetSite + "\n" + exc.StackTrace, "Error has occurred", MessageBoxButton.OK);
                                                    }
                                                }
                                                else
                                                {
                                                    uMIRINIA.Close();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            eChecker.CheckReport();
                                        }
                                    }
                                    else
                                    {
                                        eChecker.CheckReport();
                                    }
                                }
                                else
                                {
                                    exportingNode.checkBlockStorage(eChecker, true, false);
                                    eChecker.openCheck(exportingNode, null, false, false);
                                    eChecker.CheckReport();
                                }
                            }
                            else
                            {
                                eChecker.CheckReport();
                            }
                        }
                        else
                        {
                            MessageBox.Show("No data to send down, C and H files generated", "I don't even...", MessageBoxButton.OK);
                        }
                    }
                }
            }
            else
            {
                // The file path uses the given node, skips the off-page, version and pre-write
                // checks, and only enforces the storage limits before writing.
                try
                {
                    Node exportingNode = exportNode;
                    if (BelviLia.GlobalVariables.LoadedItemSet != null)
                    {
                        MIRINIAItemSet set = BelviLia.GlobalVariables.LoadedItemSet;
                        set.generateHeaderFile();
                        set.generateCFile();
                        set.generateCSVBlockInfo();
                        if (exportingNode.BlockStorageTotal <= GlobalVariables.MAX_BLOCK_STORAGE && exportingNode.BlockRetStorageTotal <= GlobalVariables.MAX_BLOCK_RETENTIVE_STORAGE)
                        {
                            beginUpload(exportingNode, fileName, eChecker);
                        }
                        else
                        {
                            exportingNode.checkBlockStorage(eChecker, true, false);
                        }
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show("Something unknown went wrong with the send.  Try saving your file, restarting DalsaNex, and disconnecting and reconnecting the MIRINIA before attempting to write to the MIRINIA again.\n" + exc.Message + "\n" + exc.TargetSite + "\n" + exc.StackTrace, "Error has occurred", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Writes a node read from a controller back to a controller, using the compare item set,
        /// its storage limits and the node's own buffer. It follows the same node number and
        /// version rules as upload.
        /// </summary>
        public void uploadReadConfig()
        {
            ErrorChecker eChecker = new ErrorChecker(Nodes, MDBList);//this can be returned from this method to give back its information in the log.  log is out of scope for this method
            if (_activewatchwindow != null && ActiveWatchWindow.Visibility == Visibility.Visible)
            {
                ActiveWatchWindow.hardCloseWindow();
            }
            if (_activeHardScreen != null && ActiveHardScreen.Visibility == Visibility.Visible)
            {
                ActiveHardScreen.Close();
            }
            NodeSelectPage nodeWindow = new NodeSelectPage(this);
            if (nodeWindow.ShowDialogIfNeeded() == true)
            {
                Node exportingNode = nodeWindow.SelectedNode;
                if (BelviLia.CompareVariables.LoadedItemSet != null)
                {
                    MIRINIAItemSet set = BelviLia.CompareVariables.LoadedItemSet;
                    if (exportingNode.BlockStorageTotal <= BelviLia.CompareVariables.MAX_BLOCK_STORAGE && exportingNode.BlockRetStorageTotal <= BelviLia.CompareVariables.MAX_BLOCK_RETENTIVE_STORAGE)
                    {
                        byte[] currname = System.Text.Encoding.ASCII.GetBytes(getBlockwareName());
                        if (checkblockVersionsRead(exportingNode, set, eChecker))
                        {
                            Buffer buf = exportingNode.findOwnBuffer(true);
                            // A pre-write result of 1 is needed to go on. Any other result only
                            // shows the report.
                            int preWrite = eChecker.preWriteErrorCheckRead(false);
                            exportingNode.checkBlockStorage(eChecker, false, true);
                            eChecker.openCheck(exportingNode, null, true,false);
                            if (preWrite == 1)
                            {
                                if (eChecker.CheckReport())
                                {
                                    MIRINIASelectForm upload = new MIRINIASelectForm();
                                    if (upload.ShowDialogIfNeeded(true, true) == true)
                                    {
                                        MIRINIAConnection uMIRINIA = upload.SelectedConnection;
                                        try
                                        {
                                            if (uMIRINIA.checkCompatibility(BelviLia.CompareVariables.BLOCKWARE_MAJOR_VERSION))
                                            {
                                                if (uMIRINIA.NodeNumber == exportingNode.NodeNumber)
                                                {
                                                    beginUpload(uMIRINIA, exportingNode, eChecker, true);
                                                }
                                                else
                                                {
                                                    if (Nodes.Count == 1)
                                                    {
                                                        MessageBoxResult yNresult = MessageBox.Show("The configuration node number (" + exportingNode.NodeNumber + ") and the MIRINIA device node number (" + uMIRINIA.NodeNumber + ") do not match. Click Ok to load the MIRINIA with the configuration anyway", "Configuration can not be sent.", MessageBoxButton.OKCancel);
                                                        if (yNresult == MessageBoxResult.OK)
                                                        {
                                                            beginUpload(uMIRINIA, exportingNode, eChecker, true);
                                                        }
                                                        else
                                                        {
                                                            uMIRINIA.Close();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        uMIRINIA.Close();
                                                        MessageBox.Show("The configuration node number (" + exportingNode.NodeNumber + ") and the MIRINIA device node number (" + uMIRINIA.NodeNumber + ") do not match. Please check the Node selector switch on the MIRINIA.", "Configuration can not be sent.", MessageBoxButton.OK);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                MessageBox.Show("The connected MIRINIA supports blockware versions up to " + uMIRINIA.ReadMIRINIAVersion() + " and does not support the blockware in this configuration.", "Configuration can not be sent.", MessageBoxButton.OK);
                                                uMIRINIA.Close();
                                            }
                                        }
                                        catch (Exception exc)
                                        {
                                            uMIRINIA.Close();
                                            MessageBox.Show("Something unknown went wrong with the send.  Try saving your file, restarting DalsaNex, and disconnecting and reconnecting the MIRINIA before attempting to write to the MIRINIA again.\n" + exc.Message + "\n" + exc.TargetSite + "\n" + exc.StackTrace, "Error has occurred", MessageBoxButton.OK);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                eChecker.CheckReport();
                            }
                        }
                        else
                        {
                            eChecker.openCheck(exportingNode, null, false,false);
                            eChecker.CheckReport();
                        }
                    }
                    else
                    {
                        exportingNode.checkBlockStorage(eChecker, true, false);
                        eChecker.openCheck(exportingNode, null, false,false);
                        eChecker.CheckReport();
                    }
                }
                else
                {
                    eChecker.CheckReport();
                }
            }
        }

        /// <summary>
        /// Colours every off-page connector on all pages from the shared connector list.
        /// </summary>
        public void colorOffpages()
        {
            offpageconnectors.colorAllOffpages(ExistingCanvas);
        }


        /// <summary>
        /// Two uppercase hex digits per byte with no separator: {0x0A, 0xFF} gives "0AFF", and an
        /// empty array gives an empty string.
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:X2}", b);
            return hex.ToString();
        }
        #endregion
        /// <summary>
        /// Does nothing without nodes. It closes the watch window and the hard I/O screen first, so
        /// at most one of the watch window, the hard I/O screen and examine mode is open at a time.
        /// </summary>
        public void enterExamineMode()
        {
            if (Nodes.Count > 0)
            {
                if (_activewatchwindow != null && ActiveWatchWindow.Visibility == Visibility.Visible)
                {
                    ActiveWatchWindow.hardCloseWindow();
                }
                if (_activeHardScreen != null && ActiveHardScreen.Visibility == Visibility.Visible)
                {
                    ActiveHardScreen.Close();
                }
                // Calling this method switches the examiner on and off: the first call starts it
                // on the selected tab's page, the next call ends it. One that could not start is
                // ended at once, so the next call starts again.
                if (newEx == null)
                {
                    // The page comes from the selected tab's node and page numbers; a selected tab
                    // with no matching page throws KeyNotFoundException.
                    TabItem tbi = (TabItem)bas.tabControl1.SelectedItem;
                    newEx = new Examiner(Nodes[tbi.nodeNumber].NodePages[tbi.pageNumber], this);
                    if (!newEx.startExaminer())
                    {
                        newEx = null;
                    }
                }
                else
                {
                    newEx.endExaminer();
                    newEx = null;
                }
            }
        }

        /// <summary>
        /// Edit page version of the examine toggle. The value column is editable only while an
        /// examiner is running, and goes back to read-only when it ends.
        /// </summary>
        public void enterExamineModeEditVer(MIRINIAEditPage ePage, int nodeNum)
        {
            if (_activewatchwindow != null && ActiveWatchWindow.Visibility == Visibility.Visible)
            {
                ActiveWatchWindow.hardCloseWindow();
            }
            if (_activeHardScreen != null && ActiveHardScreen.Visibility == Visibility.Visible)
            {
                ActiveHardScreen.hardCloseWindow();
            }
            if (newEx == null)
            {
                newEx = new Examiner(ePage, this, nodeNum);
                if (newEx.startExaminer())
                {
                    ePage.valueColumn.IsReadOnly = false;
                }
                else
                {
                    newEx = null;
                }
            }
            else
            {
                newEx.endExaminer();
                newEx = null;
                ePage.valueColumn.IsReadOnly = true;
            }
        }

        /// <summary>
        /// Parameter writes are dropped when no examiner is running.
        /// </summary>
        public void writeParameter(VisualBlock item, string inpOup, string value)
        {
            if (newEx != null)
                newEx.writeParam(item, inpOup, value);
        }

        /// <summary>
        /// Save is available only once the project has at least one node.
        /// </summary>
        internal void Save_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Nodes.Count > 0)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Printing follows the same rule as saving: at least one node must exist.
        /// </summary>
        internal void Print_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Nodes.Count > 0)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Tells the UI whether examine mode is on, going by newEx.
        /// </summary>
        internal bool checkForExaminer()
        {
            if (newEx == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Shows the watch window after ending examine mode and closing the hard I/O screen,
        /// keeping the three views exclusive.
        /// </summary>
        internal void showWatchWindow()
        {
            //ends an existing examiner if it exists
            if (newEx != null)
            {
                newEx.endExaminer();
                newEx = null;
            }
            if (_activeHardScreen != null && ActiveHardScreen.Visibility == Visibility.Visible)
            {
                ActiveHardScreen.hardCloseWindow();
            }
            ActiveWatchWindow.Show();
        }
        /// <summary>
        /// Same exclusivity as showWatchWindow; the window is shown before the items are added to
        /// it.
        /// </summary>
        internal void addToWatchWindow(List<object> itemsTosend)
        {
            //ends an existing examiner if it exists
            if (newEx != null)
            {
                newEx.endExaminer();
                newEx = null;
            }
            if (_activeHardScreen != null && ActiveHardScreen.Visibility == Visibility.Visible)
            {
                ActiveHardScreen.hardCloseWindow();
            }
            ActiveWatchWindow.Show();
            ActiveWatchWindow.AddWatch(itemsTosend);
        }

        /// <summary>
        /// Examine mode and the watch window are closed even when there are no nodes, but the hard
        /// I/O screen opens only when nodes exist.
        /// </summary>
        internal void showHardIOScreen()
        {
            if (newEx != null)
            {
                newEx.endExaminer();
                newEx = null;
            }
            if (_activewatchwindow != null && ActiveWatchWindow.Visibility == Visibility.Visible)
            {
                ActiveWatchWindow.hardCloseWindow();
            }
            if (Nodes.Count > 0)
            {
                ActiveHardScreen.Show();
            }
        }
    }
}

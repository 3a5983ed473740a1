/*
 * Lists every block placed on one node's pages and lets the user jump to one. The constructor
 * walks each page canvas of the node, collects the VisualBlock content of each "Block" item into
 * the grid's source, and only then hooks the selection handler. Picking a row resets every block's
 * border to black, gives the chosen one a RosyBrown border, selects the tab showing its page and
 * animates a zoom around it. thisNode and listen are shared by the constructor and both handlers,
 * and closing the window clears the highlight and unticks the main window's menu item.
 */
using DalsaNex.OutBuffer;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for BlockListScreen.xaml
    /// </summary>
    public partial class BlockListScreen : Window
    {
        private OutBuffer.BlockNumberList blockem;
        private Node thisNode;
        /// <summary>
        /// Holds the same VisualBlock objects that sit in the canvas items, so selectedChange can
        /// find a selected row's item by comparing it with each item's Content.
        /// </summary>
        private ObservableCollection<VisualBlock> listen = new ObservableCollection<VisualBlock>();

        public BlockListScreen(Node nd)
        {
            basic_settup MainWindowInstance = basic_settup.Instance;
            // Owner is set before the window is shown, since CenterOwner has no effect without it.
            this.Owner = MainWindowInstance;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            this.InitializeComponent();
            
            thisNode = nd;
            DesignerCanvas tempcanv;
            // Only DesignerItems whose itemType is "Block" are listed; their Content is cast to
            // VisualBlock, so any other content on such an item throws here.
            foreach (int i in nd.NodePages.Keys)
            {
                tempcanv = nd.NodePages[i];
                foreach (DesignerItem itemnew in tempcanv.Children.OfType<DesignerItem>())
                {
                    if (itemnew.itemType == "Block")
                    {
                        VisualBlock block = (VisualBlock)itemnew.Content;
                        listen.Add(block);
                    }
                }
            }
            blockListView.ItemsSource = listen;
            // Attached after ItemsSource is set, so filling the grid does not run the handler.
            blockListView.SelectedCellsChanged += new SelectedCellsChangedEventHandler(selectedChange);
        }

        /// <summary>
        /// Sets every block on every page of the node back to a black border, so at most one block
        /// stays highlighted; called before each new selection and when the window closes.
        /// </summary>
        public void clearselectedHighlight()
        {
            DesignerCanvas tempcanv;
            foreach (int i in thisNode.NodePages.Keys)
            {
                tempcanv = thisNode.NodePages[i];
                foreach (DesignerItem item in tempcanv.Children.OfType<DesignerItem>())
                {
                    if (item.itemType == "Block")
                    {
                        VisualBlock vb = (VisualBlock)item.Content;
                        vb.BorderBrush = Brushes.Black;
                        item.Content = vb;
                    }
                }
            }
        }

        /// <summary>
        /// Highlights the selected block, switches to the tab showing its page (opening it again if
        /// it was closed), and zooms the page around the block.
        /// </summary>
        public void selectedChange(object sender, SelectedCellsChangedEventArgs e)
        {
            basic_settup MainWindowInstance = basic_settup.Instance;

            // Clearing first removes the previous selection's colour even when the new selection
            // is empty.
            clearselectedHighlight();
            // SelectedIndex is -1 when no row is selected, and then only the clearing above takes
            // effect.
            if (blockListView.SelectedIndex != -1)
            {
                VisualBlock vb = (VisualBlock)blockListView.SelectedItem;
                DesignerCanvas tempcanv;
                Border tempbord;
                ZoomAndPan.ZoomAndPanControl tempzoom;
                foreach (int i in thisNode.NodePages.Keys)
                {
                    tempcanv = thisNode.NodePages[i];
                    foreach (DesignerItem item in tempcanv.Children.OfType<DesignerItem>())
                    {
                        if (item.itemType == "Block" && vb == (VisualBlock)item.Content)
                        {
                            vb.BorderBrush = Brushes.RosyBrown;
                            item.Content = vb;
                            // A page whose tab was closed (its canvas has no parent) gets its
                            // tab back first, so its canvas sits in a Border inside a
                            // ZoomAndPanControl again.
                            if (tempcanv.Parent == null)
                            {
                                MainWindowInstance.focusTabItem(tempcanv);
                            }
                            // Expects the canvas to sit in a Border inside a ZoomAndPanControl;
                            // any other parent makes these casts throw.
                            tempbord = (Border)tempcanv.Parent;
                            tempzoom = (ZoomAndPan.ZoomAndPanControl)tempbord.Parent;
                            // The tab to select is the one whose nodeNumber and pageNumber match
                            // the canvas's Node and Page.
                            foreach (Wpf.Controls.TabItem itemTab in MainWindowInstance.tabControl1.Items)
                            {
                                if(itemTab.nodeNumber == tempcanv.Node && itemTab.pageNumber == tempcanv.Page)
                                {
                                    MainWindowInstance.tabControl1.SelectedItem = itemTab;
                                    // Builds the zoom rectangle with a margin around the block,
                                    // each left and top corner kept at least 200 and each right
                                    // and bottom corner at least 400; for a block at left 300, top
                                    // 300, 100 wide and 50 high this gives the rectangle (215,
                                    // 200) to (872, 600).
                                    double x1 = Math.Max(Canvas.GetLeft(item) - 85, 200);
                                    double x2 = Math.Max(Canvas.GetLeft(item) + item.Width + 472, 400);
                                    double y1 = Math.Max(Canvas.GetTop(item) - 100, 200);
                                    double y2 = Math.Max(Canvas.GetTop(item) + item.Height + 250, 400);

                                    tempzoom.AnimatedZoomTo(new Rect(new Point(x1, y1), new Point(x2, y2)));
                                    
                                }
                            }
                        }
                    }
                }
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            clearselectedHighlight();
            
            // Unticking viewBLMI keeps the main window's menu item in step with this window being
            // closed.
            basic_settup.Instance.viewBLMI.IsChecked = false;
            base.OnClosing(e);
        }
    }
}

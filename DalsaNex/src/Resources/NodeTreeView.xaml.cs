/*
 * Shows the nodes and their pages as a two-level tree and lets the user open a page as a tab or
 * delete a page or node. Headers carry the numbers as text, such as "Node 3" and "Page 1", and
 * both double-click opening and deletion parse them back to look up NodeManager entries. A
 * right-click selects the item under the pointer so the window's Delete menu acts on it. Closing
 * the window unchecks the view menu item on the main window.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace DalsaNex.Resources

{
    /// <summary>
    /// Tree item that opens its page when double-clicked. Node items are ignored because their
    /// "Node n" header never contains "Page".
    /// </summary>
    class NodeTreeItem : TreeViewItem
    {
        public NodeTreeItem() : base()
        {
           
        }

        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            
            if (Header.ToString().Contains("Page"))
            {
                // Walks up Parent from the page item to the node item, the TreeView, the Grid and
                // finally the NodeTreeView window, so it depends on that exact nesting in the
                // XAML. Stripping "Node " from the node header gives the node number.
                NodeTreeItem nti = (NodeTreeItem)this.Parent;
                string node = nti.Header.ToString().Replace("Node ", "");
                string page = this.Header.ToString().Replace("Page ", "");

                TreeView tv = (TreeView)nti.Parent;
                Grid gr = (Grid)tv.Parent;
                NodeTreeView ntv = (NodeTreeView)gr.Parent;


                ntv.openTab(node, page);

            }
        }
    }

    /// <summary>
    /// Interaction logic for NodeTreeView.xaml
    /// </summary>
    public partial class NodeTreeView : Window
    {
       
        NodeManager OurNodes;
        public NodeTreeView(NodeManager thisNodeManager)
        {

            basic_settup b = basic_settup.Instance;
            this.Owner = b;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            OurNodes = thisNodeManager;
            InitializeComponent();
          
            this.MouseRightButtonDown += new MouseButtonEventHandler(treeView1_MouseRightButtonDown);
            this.ContextMenu = makeContextMenu();

            NodeTreeItem ptvi1;
            foreach (int node in thisNodeManager.Nodes.Keys)
            {
                ptvi1 = new NodeTreeItem();
                ptvi1.Header = "Node " + node;

                foreach (int page in thisNodeManager.Nodes[node].NodePages.Keys)
                {

                    ptvi1.Items.Add(new NodeTreeItem() { Header = "Page " + page });

                   

                }
                nodeTreeView.Items.Add(ptvi1);
            }
        }

       /// <summary>
       /// Parses both numbers with Convert.ToInt16 and scans the open tabs; a page whose node and
       /// page numbers already match a tab is not added again. Otherwise the page's canvas is added
       /// as a tab and colorOffpages runs on the shared node manager.
       /// </summary>
       public void openTab(string node, string page)
        {
            basic_settup MyManager = basic_settup.Instance;
            int visNode = Convert.ToInt16(node);
            int visPage = Convert.ToInt16(page);
            bool canIt = true;
            foreach (Wpf.Controls.TabItem tip in MyManager.tabControl1.Items)
            {
                if(tip.nodeNumber == visNode && tip.pageNumber == visPage)
                {
                    canIt = false;
                }
            }

            if(canIt)
            {
                DesignerCanvas canvasToAdd;
                canvasToAdd = OurNodes.Nodes[visNode].NodePages[visPage];
                MyManager.addTab(canvasToAdd);

                MyManager.thisNodeManager.colorOffpages();

                // focus on our new tab
                MyManager.tabControl1.SelectedIndex = MyManager.tabControl1.Items.Count-1;
            }          
        }

        private ContextMenu makeContextMenu()
        {
            ContextMenu cm = new ContextMenu();
            MenuItem mDelete = new MenuItem();
            mDelete.Header = "Delete";
            mDelete.Click += new RoutedEventHandler(mDelete_Click);
            cm.Items.Add(mDelete);
            return cm;

        }

        /// <summary>
        /// Starts from the parent of the clicked element and climbs the visual tree until a
        /// NodeTreeItem is found. Selecting and focusing it makes the context menu's Delete apply
        /// to the item under the pointer. A click outside any item leaves the selection unchanged.
        /// </summary>
        private void treeView1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            NodeTreeItem item = new NodeTreeItem();
            UIElement element = VisualTreeHelper.GetParent(e.OriginalSource as UIElement) as UIElement;
            while (element != null)
            {
                if (element is NodeTreeItem)
                    break;

                element = VisualTreeHelper.GetParent(element) as UIElement;
            }

            item = element as NodeTreeItem;
            if (item != null)
            {
                item.IsSelected = true;
                item.Focus();
            }
        }

        /// <summary>
        /// Uses the header text to tell pages from nodes. A page is removed from its parent tree
        /// item and its canvas is passed to deleteCanvas; a node is removed from the tree and
        /// passed to deleteNode. Either way the global ChangesMade flag is set, and with nothing
        /// selected or on No, nothing changes.
        /// </summary>
        void mDelete_Click(object sender, RoutedEventArgs e)
        {
            NodeTreeItem tmpItem = (NodeTreeItem)nodeTreeView.SelectedItem;
            if (tmpItem == null)
                return;
            MessageBoxResult result = MessageBox.Show("Do you really want to delete " + tmpItem.Header + "?", "Delete Confirmation", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                
                if (tmpItem.Header.ToString().Contains("Page"))
                {
                    NodeTreeItem parent = (NodeTreeItem)tmpItem.Parent;
                    parent.Items.Remove(tmpItem);
                    string parentheader = parent.Header.ToString().Replace("Node ", "");
                    string mpageheader = tmpItem.Header.ToString().Replace("Page ", "");
                    int mnode = Convert.ToInt16(parentheader);
                    int mpage = Convert.ToInt16(mpageheader);

                    DesignerCanvas thisCanvas = OurNodes.Nodes[mnode].NodePages[mpage];
                    OurNodes.deleteCanvas(thisCanvas);
                }
                else
                {
                    nodeTreeView.Items.Remove(tmpItem);
                    string nodeheader = tmpItem.Header.ToString().Replace("Node ", "");
                    int val = Convert.ToInt16(nodeheader);
                    Node thisNode = OurNodes.Nodes[val];

                    OurNodes.deleteNode(thisNode);
                }
                BelviLia.GlobalVariables.ChangesMade = true;




               

            }

        }
        /// <summary>
        /// Keeps the main window's view menu check in step with this window closing.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {

            basic_settup b = basic_settup.Instance;
            b.viewNTMI.IsChecked = false;
            base.OnClosing(e);
        }
       
    }
}

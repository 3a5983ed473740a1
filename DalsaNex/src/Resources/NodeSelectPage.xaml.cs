using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for NodeSelectPage.xaml
    /// </summary>
    public partial class NodeSelectPage : Window
    {
        NodeManager Nodes;
        public Node SelectedNode;
        public NodeSelectPage(NodeManager thismanager)
        {
            basic_settup b = basic_settup.Instance;
            this.Owner = b;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Nodes = thismanager;
            InitializeComponent();
            
            // The grid rows are KeyValuePair<int, Node> entries, which Button_Click depends on.
            visNodesGrid.ItemsSource = Nodes.Nodes;


        }

        /// <summary>
        /// Used if we only need to show this dialog when there is more than one node
        /// </summary>
        /// <returns>true if there is only one item, else the dialog result</returns>
        public bool? ShowDialogIfNeeded()
        {
            // With zero nodes the dialog is still shown, and OK cannot succeed because no row can
            // be selected.
            if (Nodes.Nodes.Count == 1)
            {
                SelectedNode = Nodes.Nodes.First().Value;
                return true;
            }
            else
            {
                ShowDialog();
                return DialogResult;
            }
        }

        /// <summary>
        /// Nothing happens without a selection, so the dialog stays open until a row is picked.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if(visNodesGrid.SelectedItem != null)
            {
                KeyValuePair<int, Node> selectedNodePair = (KeyValuePair<int, Node>)visNodesGrid.SelectedItem;
                SelectedNode = selectedNodePair.Value;
                DialogResult = true;
                this.Close();

            }

        }
    }
}

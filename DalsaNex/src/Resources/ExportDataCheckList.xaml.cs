/*
 * A dialog that lets the user pick which nodes of a NodeManager to export, validates them, then
 * writes one .eep file per node and optionally a CSV of OIT tag data. The constructor builds one
 * checkbox per node key, and the "all nodes" box and the per-node boxes keep each other consistent
 * through two click handlers. On export, each chosen node that has content is run through one
 * shared ErrorChecker. Only if its report passes does the user pick a folder and the files get
 * written.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DalsaNex.Resources;
using System.Windows.Forms;
using System.IO;
using CheckBox = System.Windows.Controls.CheckBox;

namespace DalsaNex.Resources {
    /// <summary>
    /// Interaction logic for ExportDataCheckList.xaml
    /// </summary>
    public partial class ExportDataCheckList : Window {
        private NodeManager nodeManager;
        /// <summary>
        /// One checkbox per node; each box's Tag holds the node key that export uses to look the
        /// node back up.
        /// </summary>
        private List<CheckBox> nodes = new List<CheckBox>();

        public ExportDataCheckList(NodeManager thisnodemanager) {
            InitializeComponent();
            nodeManager = thisnodemanager;
            foreach (int i in thisnodemanager.Nodes.Keys) {
                CheckBox node = new CheckBox();
                node.Name = "nodeCheck" + i;
                node.Content = "Node " + i;
                node.Tag = i;
                // Stacks the boxes by key, 15 units apart: key 0 sits at 15 and key 2 at 45.
                node.Margin = new Thickness(0, 15 * (i + 1), 0, 0);
                node.Click += new RoutedEventHandler(node_Click);
                nodes.Add(node);
                sdGroupBox.Children.Add(node as UIElement);   
            }
        }

        private void exportButton_Click(object sender, RoutedEventArgs e) {
            //get the export folder path
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            // A single checker gathers results across every node examined below, so CheckReport
            // judges all of them together.
            ErrorChecker errorChecker = new ErrorChecker(this.nodeManager.Nodes,this.nodeManager.MDBList);
            // Because of operator precedence, this condition holds only when the box is checked; a
            // null state gives false. The same pattern recurs below.
            if (exportAllNodes.IsChecked??true && exportAllNodes.IsChecked != null) {
                foreach (int i in nodeManager.Nodes.Keys) {
                    // Nodes whose second page has no children are left out of the checks.
                    if (nodeManager.Nodes[i].NodePages[1].Children.Count==0) continue;
                    // The steps run in this order for each node, all feeding the same
                    // errorChecker.
                    nodeManager.buildForExamine(nodeManager.Nodes[i]);
                    nodeManager.Nodes[i].checkBlockStorage(errorChecker, false, false);
                    errorChecker.preWriteErrorCheck(false);
                    errorChecker.openCheck(nodeManager.Nodes[i], null,false,false);
                }
            }
            else {
                foreach (CheckBox node in nodes) {
                    if (node.IsChecked ?? false && node.IsChecked!=null) {
                        if (nodeManager.Nodes[(int)node.Tag].NodePages[1].Children.Count == 0) continue;
                        nodeManager.buildForExamine(nodeManager.Nodes[(int)node.Tag]);
                        nodeManager.Nodes[(int)node.Tag].checkBlockStorage(errorChecker, false, false);
                        errorChecker.preWriteErrorCheck(false);
                        errorChecker.openCheck(nodeManager.Nodes[(int)node.Tag], null, false,false);                
                    }
                }
            }
            // If the report does not pass, no dialog is shown and nothing is written, but the
            // window still closes.
            if (errorChecker.CheckReport()) {
                //Selected path will be the same with main pdb
                if(BelviLia.GlobalVariables.FileName!=null){
                    // Drops the last path segment to get the containing folder, for example
                    // "C:\Data\plant.x" becomes "C:\Data".
                    string[] tmp = BelviLia.GlobalVariables.FileName.Split('\\');
                    string[] dir = new string[tmp.Length-1];
                    for (int i = 0; i < dir.Length; i++) {
                        dir[i] = tmp[i];
                    }
                    fbd.SelectedPath=string.Join("\\", dir);
                }
                DialogResult result = fbd.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK) {
                    if (exportAllNodes.IsChecked ?? true && exportAllNodes.IsChecked != null) {
                        // Iterates every key in Nodes and names each file after its key, for
                        // example Config_3.eep.
                        foreach (int i in nodeManager.Nodes.Keys) {
                            string path = fbd.SelectedPath + "\\Config_" + i + ".eep";
                            nodeManager.exportSDdata(path, i);
                        }
                    }
                    else {
                        foreach (CheckBox node in nodes) {
                            if (node.IsChecked ?? false && node.IsChecked != null) {
                                string path = fbd.SelectedPath + "\\Config_" + node.Tag + ".eep";
                                nodeManager.exportSDdata(path, node.Tag);
                            }
                        }
                    }

                    //check if Oit data should be exported
                    if (oitTagEx.IsChecked??true && oitTagEx.IsChecked!=null) {
                        string defaultFileName = "ExportedOITTagData.csv";
                        if(BelviLia.GlobalVariables.FileName!=null){
                            defaultFileName = Path.GetFileName(BelviLia.GlobalVariables.FileName);
                            // Cuts the last five characters of the name before adding the suffix,
                            // for example "Line1.abcd" becomes "Line1_OIT.csv".
                            defaultFileName=defaultFileName.Remove(defaultFileName.Length-5,5);
                            defaultFileName+="_OIT.csv";
                        }
                        Microsoft.Win32.SaveFileDialog tag = new Microsoft.Win32.SaveFileDialog();
                        // Set filter for file extension and default file extension 
                        tag.DefaultExt = ".csv";
                        tag.Filter = "CSV Documents (.csv)|*.csv";
                        tag.FileName = defaultFileName;
                        // Opens the save dialog in the folder just chosen for the .eep files.
                        tag.InitialDirectory = fbd.SelectedPath;
                        Nullable<bool> saveResult = tag.ShowDialog();
                        // The tag data is written only when the user confirms the save dialog.
                        if (saveResult ?? true && saveResult != null) {
                            nodeManager.exportTagData(tag.FileName);
                        }
                    }
                }
            }            
            // Runs on every path, whether the export succeeded, was cancelled or failed the check.
            this.Close();
        }

        private void node_Click(object sender, RoutedEventArgs e) {
            // Clicking a single node while "all nodes" is checked switches to per-node mode. The
            // other boxes are re-enabled and the clicked box is left checked.
            if (exportAllNodes.IsChecked ?? true && exportAllNodes.IsChecked != null) {
                exportAllNodes.IsChecked = false;
                foreach (CheckBox cB in nodes) {
                    cB.IsEnabled = true;
                }
                CheckBox node = e.Source as CheckBox;
                node.IsChecked = true;
            }
        }

        private void exportAllNodes_Checked(object sender, RoutedEventArgs e) {
            // Checking "all nodes" clears and disables every per-node box. Any other state
            // re-enables them.
            if (exportAllNodes.IsChecked ?? true && exportAllNodes.IsChecked != null) {
                foreach (CheckBox node in nodes) {
                    if (node.IsChecked ?? true && node.IsChecked != null) {
                        node.IsChecked = false;
                    }
                    node.IsEnabled = false;
                }
            }
            else {
                foreach (CheckBox node in nodes) {
                    node.IsEnabled = true;
                }
            }
        }

    }

}

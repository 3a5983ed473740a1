/*
 * Shows the caller's default tag list in a grid. A double-click finds the grid row under the
 * mouse, selects it and hands its item to the active watch window held by the shared basic_settup
 * instance. Closing the window clears the matching menu item's check mark.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Xps.Serialization;
using System.Windows.Xps.Packaging;
using System.Windows.Documents;
using System.Printing;
using System.Windows.Threading;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Window that lists the default tags; a double-clicked
    /// tag is added to the active watch window.
    /// </summary>
    public partial class DefaultTagListWindow : Window
    {
        List<DefaultTag> OurTags = new List<DefaultTag>();
        basic_settup bas = basic_settup.Instance;

        //Constructor
        public DefaultTagListWindow(List<DefaultTag> ourTags)
        {
            InitializeComponent();
            // Keeps a reference to the caller's list, and the grid is bound to that same list.
            OurTags = ourTags;
            this.DefaultTagList.ItemsSource = ourTags;
        }

        private void DefaultTagList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = new DataGridRow();
            UIElement entry = (VisualTreeHelper.GetParent(e.OriginalSource as UIElement)) as UIElement;
            // Climbs from the clicked element until it reaches the enclosing DataGridRow or runs
            // out of parents; a double-click on a header or an empty grid area ends with null.
            while (entry != null && !(entry is DataGridRow))
            {
                entry = (VisualTreeHelper.GetParent(entry)) as UIElement;
            }
            row = entry as DataGridRow;

            if(row!=null)
            {
                row.IsSelected = true;
                row.Focus();
            }

            if (row == null)
                return;

            // AddWatch takes a list, so the single row item is wrapped in one.
            List<object> watchedtag = new List<object>();
            watchedtag.Add(row.Item);
            bas.thisNodeManager.ActiveWatchWindow.AddWatch(watchedtag);
            bas.thisNodeManager.ActiveWatchWindow.Show();
                
        }

        //Override closing function to clear the check
        //state of the matching menu item whenever
        //user closes window.
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Keeps the menu item's check mark in step with the window being closed.
            basic_settup.Instance.viewSTMI.IsChecked = false;
            base.OnClosing(e);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using BelviLia;
using System.Threading;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Shows the live values of the tags that are being watched.
    /// </summary>
    public partial class WatchWindow : Window
    {
        //object that keeps track of selected endpoint
        MIRINIAConnection Conn;
        /// <summary>
        /// A list of tags that are currently being monitored on the Watch Window.
        /// </summary>
        static List<object> sharedList = new List<object>();

        public delegate void ReadWatchValues();
        /// <summary>
        /// Checked by the polling loop on every pass, so clearing it ends the loop after its
        /// current pass. If an exception escapes AddWatch or RemoveWatch after they clear it, it
        /// stays false and later calls skip their work until the window is shown again.
        /// </summary>
        bool continueReading = true;
        /// <summary>
        /// Stays true until the first OnClosing, so the visibility handler does not repeat the
        /// connection prompt the constructor already showed.
        /// </summary>
        bool firstOpen = true;

        /// <summary>
        /// Each restart builds a new Thread, because a Thread object cannot be started twice.
        /// </summary>
        private Thread theThread;

        public WatchWindow()
        {
            this.InitializeComponent();
            this.MouseRightButtonDown += new MouseButtonEventHandler(watchWindow_MouseRightButtonDown);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(WatchWindow_IsVisibleChanged);
            this.ContextMenu = makeContextMenu();
           
            // Conn stays null when the user cancels the selection dialog.
            MIRINIASelectForm form = new MIRINIASelectForm();
            if (form.ShowDialogIfNeeded(true, false) == true)
                Conn = form.SelectedConnection;

            theThread = new Thread(new ThreadStart(this.updateWatchValues));
            if (watchGrid.HasItems)
                theThread.Start();
        }

        /// <summary>
        /// Detects if the window is visible again, prompts the user for selecting the connection again.
        /// </summary>
        void WatchWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged fires on hide as well as show. Only a re-show after a close prompts
            // for a connection again and restarts polling.
            if (Visibility == Visibility.Visible && !firstOpen)
            {
                MIRINIASelectForm form = new MIRINIASelectForm();
                continueReading = true;
                if (form.ShowDialogIfNeeded(true, false) == true)
                    Conn = form.SelectedConnection;

                theThread = new Thread(new ThreadStart(this.updateWatchValues));
                if (watchGrid.HasItems)
                    theThread.Start();
            }
        }

        /// <summary>
        /// Close the window and revert the tog
        /// </summary>
        public void hardCloseWindow()
        {
           if (Conn != null)
            {
                Conn.Close();
                Conn = null;
            }
           // Close does not dispose this window: OnClosing cancels it and hides the window, so the
           // connection is released here first.
           basic_settup.Instance.viewWWMI.IsChecked = false;
            this.Close();
        }

        /// <summary>
        /// Creates the context menu for the watch window items.
        /// Refer to basic_setup's makeContextMenu for details
        /// of how to change this method.
        /// </summary>
        /// <returns>The created context menu.</returns>
        private ContextMenu makeContextMenu()
        {
            ContextMenu cMenu = new ContextMenu();
            MenuItem cMenuItemD = new MenuItem();
            cMenuItemD.Header = "Delete";
            cMenuItemD.Click += new RoutedEventHandler(RemoveWatch);
            cMenu.Items.Add(cMenuItemD);

            return cMenu;
        }

        /// <summary>
        /// Right-click alone does not select a DataGrid row. Walk up from the clicked element to
        /// its row and select it, so the context menu's Delete, which removes SelectedItem, acts on
        /// the row under the pointer.
        /// </summary>
        void watchWindow_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridRow datagridRow = new DataGridRow();
            // iteratively traverse the visual tree
            UIElement parent = VisualTreeHelper.GetParent(e.OriginalSource as UIElement) as UIElement;
            while (parent != null)
            {
                if (parent is DataGridRow)
                {
                    break;
                }

                parent = VisualTreeHelper.GetParent(parent as DependencyObject) as UIElement;
            }
            datagridRow = parent as DataGridRow;

            if (datagridRow != null)
            {
                datagridRow.IsSelected = true;
                datagridRow.Focus();
            }
        }

        /// <summary>
        /// Make calls to this to add items to the watchwindow, by clicking, 
        /// they will be passed on to the code that is executed, to create more indivdual items. (Like the DesignerItem class.)
        /// </summary>
        /// <param name="tagobjects">The list of ALL items that have been 'tagged', for edit/monitoring/removal.</param>
        public void AddWatch(List<object> tagobjects)
        {
            try
            {
                // The polling thread enumerates sharedList, so it is stopped and the connection
                // closed before the list is edited.
                if (theThread != null)
                {
                    theThread.Abort();
                    if (Conn != null && !Conn.isClosed)
                        Conn.tempClose();
                }

                if (continueReading)
                {
                    continueReading = false;
                    // Only DesignerItems whose itemType is DataTagFlag or AlarmTagFlag, and
                    // DefaultTags, are added; anything else is ignored. Types are matched by exact
                    // runtime name, so a subclass does not match.
                    foreach (object cur in tagobjects)
                    {
                        if (cur.GetType().Name == "DesignerItem")
                        {
                            DesignerItem d_item = (DesignerItem)cur;
                            if (d_item.itemType == "DataTagFlag")
                            {
                                // A tag already watched is removed and added again, which moves it
                                // to the end of both lists. The grid and sharedList must hold the
                                // same tags in the same order, because writeWatchValues pairs them
                                // by index.
                                if (sharedList.Contains(d_item.dt))
                                {
                                    watchGrid.Items.Remove(d_item.dt);
                                    sharedList.Remove(d_item.dt);
                                }
                                watchGrid.Items.Add(d_item.dt);
                                sharedList.Add(d_item.dt);
                            }
                            else if (d_item.itemType == "AlarmTagFlag")
                            {
                                if (sharedList.Contains(d_item.at))
                                {
                                    watchGrid.Items.Remove(d_item.at);
                                    sharedList.Remove(d_item.at);
                                }
                                watchGrid.Items.Add(d_item.at);
                                sharedList.Add(d_item.at);
                            }
                        }
                        if (cur.GetType().Name == "DefaultTag")
                        {
                            if (sharedList.Contains(cur))
                            {
                                watchGrid.Items.Remove(cur);
                                sharedList.Remove(cur);
                            }
                            watchGrid.Items.Add(cur);
                            sharedList.Add(cur);
                        }
                    }


                    // An existing connection is reopened; otherwise the user is prompted once. If
                    // that prompt is cancelled, Conn stays null and polling is still started.
                    if (Conn != null)
                        Conn.open();
                    else
                    {
                        MIRINIASelectForm form = new MIRINIASelectForm();
                        if (form.ShowDialogIfNeeded(true, false) == true)
                            Conn = form.SelectedConnection;

                        if (Conn != null)
                            Conn.open();
                    }
                    continueReading = true;

                    theThread = new Thread(new ThreadStart(this.updateWatchValues));
                    theThread.Start();
                }
            }
            catch (Exception)
            {
                // Any failure closes the window, which through OnClosing stops polling and hides
                // it.
                this.Close();
            }
        }

        /// <summary>
        /// Use this to remove 'watch' items from the list, don't mistake this for deleting items... just remove them from the list.
        /// In addition, be careful with what you are doing with the 'selected item', don't make typecasting errors.
        /// </summary>
        /// <param name="sender">Who is sending the remove command (the button).</param>
        /// <param name="e">What is the button saying.</param>
        void RemoveWatch(object sender, RoutedEventArgs e)
        {
            try
            {
                if (theThread != null)
                {
                    theThread.Abort();
                    if (Conn != null && !Conn.isClosed)
                        Conn.tempClose();
                }

                if (continueReading)
                {
                    continueReading = false;
                    // The tag is removed from both the grid and sharedList so their index order
                    // stays aligned.
                    object tmp = watchGrid.SelectedItem;
                    watchGrid.Items.Remove(tmp);
                    sharedList.Remove(tmp);

                    if (Conn != null)
                        Conn.open();
                    continueReading = true;
                    theThread = new Thread(new ThreadStart(this.updateWatchValues));
                    theThread.Start();
                }
            }
            catch (Exception)
            {
                this.Close();
            }
        }



        /// <summary>
        /// update the data in the Watch Window
        /// </summary>
        public void updateWatchValues() 
        {
            // Runs on the background thread with no pause between passes. Without a connection
            // the loop ends at once. Only a TimeoutException ends the loop; any other exception
            // abandons the current pass and the next one begins.
            while (continueReading && Conn != null)
            {
                try
                {
                    foreach (object cur in sharedList)
                    {
                        Type t = cur.GetType();
                        if (t.Name == "DataTag")
                        {
                            DataTag d = (DataTag)cur;
                            // A "Bit" value type is read as a coil; any other value type is read
                            // as a register.
                            if (d.valueType == "Bit")
                            {
                                int val = Conn.ReadCoil(Convert.ToInt32(d.sourceAddress));
                                // ReadCoil results map 0 to False, 1 to True and anything else to
                                // Error.
                                if (val == 0)
                                    d.readValue = "False";
                                else if (val == 1)
                                    d.readValue = "True";
                                else d.readValue = "Error";
                            }
                            else
                            {
                                int val = Conn.ReadReg(Convert.ToInt32(d.sourceAddress));
                                d.readValue = val.ToString();
                            }
                        }
                        else if (t.Name == "AlarmTag")
                        {
                            AlarmTag a = (AlarmTag)cur;
                            int val = Conn.ReadCoil(Convert.ToInt32(a.sourceAddress));
                            if (val == 0)
                                a.readValue = "False";
                            else if (val == 1)
                                a.readValue = "True";
                            else a.readValue = "Error";
                        }
                        else if (t.Name == "DefaultTag")
                        {
                            DefaultTag dt = (DefaultTag)cur;
                            string addr = dt.findAddress();
                            // An address starting with 4 is read as a register, and any other
                            // address as a coil. Only the last five characters are kept, so
                            // "400123" gives "00123", read as 123. An address shorter than five
                            // characters makes Substring throw, which drops the rest of this pass.
                            if (addr.Trim().StartsWith("4"))
                            {
                                string shortAddr = addr.Trim();
                                shortAddr = shortAddr.Substring(shortAddr.Length - 5, 5);
                                int val = Conn.ReadReg(Convert.ToInt32(shortAddr));
                                dt.readValue = val.ToString();
                                // The shortened address and its kind are written back onto the
                                // tag.
                                dt.sourceAddress = shortAddr;
                                dt.valueType = "Register";
                            }
                            else
                            {
                                string shortAddr = addr.Trim();
                                shortAddr = shortAddr.Substring(shortAddr.Length - 5, 5);
                                int val = Conn.ReadCoil(Convert.ToInt32(shortAddr));
                                dt.sourceAddress = shortAddr;
                                dt.valueType = "Coil";
                                if (val == 0)
                                    dt.readValue = "False";
                                else if (val == 1)
                                    dt.readValue = "True";
                                else dt.readValue = "Error";
                            }
                        }
                    }
                    // Grid updates have to run on the UI thread. BeginInvoke queues them there
                    // without blocking this loop.
                    watchGrid.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ReadWatchValues(writeWatchValues));
                }
                catch (Exception e)
                {
                    if (e is System.TimeoutException)
                        break;
                }
            }
        }

        /// <summary>
        /// Display the contents of a data tag's read address in a watch window
        /// </summary>
        private void writeWatchValues()
        {
            // sharedList is static and shared by every WatchWindow, while watchGrid belongs to
            // this window. Pairing by index holds only while both contain the same tags in the
            // same order.
            for (int i = 0; i < sharedList.Count; i++)
            {
                Type t = sharedList[i].GetType();
                if (t.Name == "DataTag")
                {
                    DataTag dt = (DataTag)sharedList[i];
                    DataTag wt = (DataTag)watchGrid.Items[i];
                    wt.readValue = dt.readValue;
                }
                else if (t.Name == "AlarmTag")
                {
                    AlarmTag at = (AlarmTag)sharedList[i];
                    AlarmTag wa = (AlarmTag)watchGrid.Items[i];
                    wa.readValue = at.readValue;
                }
                else if (t.Name == "DefaultTag")
                {
                    DefaultTag dt = (DefaultTag)sharedList[i];
                    DefaultTag wt = (DefaultTag)watchGrid.Items[i];
                    wt.readValue = dt.readValue;
                }
            }
            // Refresh makes the grid re-read every row, so the new readValue strings appear.
            watchGrid.Items.Refresh();
        }

        /// <summary>
        /// Handles the closing of the watch window.
        /// </summary>
        /// <param name="e">Window closing</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if(theThread != null)
                theThread.Abort();
            firstOpen = false;
            if (Conn != null && !Conn.isClosed)
                Conn.tempClose();
            this.Hide();
            basic_settup.Instance.viewWWMI.IsChecked = false;
            // Cancelling keeps this window object alive for reuse. It is hidden instead, and
            // firstOpen set false above makes the next show prompt for a connection again.
            e.Cancel = true;
        }

    }
    
}

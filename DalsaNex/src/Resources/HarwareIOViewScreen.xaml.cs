/*
 * Shows live hardware I/O values for one selected node in four grids by polling a connection on a
 * background thread. The constructor picks a connection through a picker dialog, builds per-node
 * tag lists and starts polling. Each node change, or each showing of the window after it was
 * hidden, aborts the poll thread, closes and reopens the connection, writes the node index to a
 * register, rebinds the grids and starts a new thread. The thread writes converted register values
 * into each tag's readValue and posts grid refreshes to the UI dispatcher; on errors it appends "
 * ?" to the shown values. Closing hides the window, while hardCloseWindow also releases the
 * connection.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Threading;
using System.IO.Ports;
using DalsaNex;
using BelviLia;

namespace DalsaNex.Resources
{
    /// <summary>   
    /// network must have broadcast disabled or it will try to read a spesific node. look out for broadcast id sent from tofsc.
    /// </summary>
    public partial class HardIOViewScreen : Window
    {
        /// <summary>
        /// Per-node tag lists; NodedAouts, NodedAins, NodedRouts and NodedDins are each indexed by
        /// the node combo index held in selectedNode.
        /// </summary>
        private PhantomTagCollection phantoms;
        /// <summary>
        /// Register written with the selected node index so later reads on the connection address
        /// that node.
        /// </summary>
        private int broadcastnodeaddress = 9851;
        /// <summary>
        /// Read by the poll thread and by writeCommLostValues to pick the tag lists; it is set
        /// before each new thread starts.
        /// </summary>
        private int selectedNode;
        private MIRINIAConnection Conn;
        /// <summary>
        /// Only one poll thread is kept; it is aborted and replaced on each node change.
        /// </summary>
        private Thread theThread;
        /// <summary>
        /// Nothing here sets this to false, so the poll loop ends only when the thread is aborted.
        /// </summary>
        private bool continueReading = true;
        /// <summary>
        /// Set false by the first OnClosing that finds a thread, so later showings of the window
        /// reconnect in HardIOViewScreen_IsVisibleChanged.
        /// </summary>
        private bool firstOpen = true;

        //constructor
        public HardIOViewScreen(NodeManager NMtoUse)
            : base()
        {
            InitializeComponent();
            phantoms = new PhantomTagCollection(NMtoUse.DefaultTagList, true);
            phantoms.buildAllTags(NMtoUse);

            // Both handlers are attached before SelectedIndex is set below, so that assignment can
            // run the node change handler.
            NodeSelectionCB.SelectionChanged += new SelectionChangedEventHandler(NodeSelectionCB_SelectionChanged);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(HardIOViewScreen_IsVisibleChanged);

            MIRINIASelectForm form1 = new MIRINIASelectForm();
            // The dialog result is a nullable bool, so only an explicit true takes the chosen
            // connection.
            if (form1.ShowDialogIfNeeded(true, false) == true)
            {
                this.Conn = form1.SelectedConnection;
            }

            if (this.Conn == null)
            {
                this.Close();
                return;
            }

            // This first thread polls with selectedNode at its default of 0 until the selection
            // handler aborts it and starts a replacement.
            theThread = new Thread(new ThreadStart(this.updateLiveValues));
            theThread.Priority = ThreadPriority.Normal;
            theThread.Start();
            // When this changes the selection, NodeSelectionCB_SelectionChanged writes node 0 to
            // the node register and binds the grids.
            NodeSelectionCB.SelectedIndex = 0;
        }

        /// <summary>
        /// Shown again after a close, the window reconnects and polls the selected node again, as
        /// a node change does.
        /// </summary>
        void HardIOViewScreen_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // firstOpen is still true at the first showing, which the constructor already handles.
            if (Visibility == Visibility.Visible && !firstOpen)
            {
                // The handler never reads its event arguments, so null is passed.
                NodeSelectionCB_SelectionChanged(NodeSelectionCB, null);
            }
        }

        private void NodeSelectionCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //if the connection already exists it should be paused
            if (theThread.IsAlive == true)
            {
                // Join waits for the aborted poller to finish, so it cannot use the connection
                // while it is closed and reopened below.
                theThread.Abort();
                theThread.Join();
            }

            if (this.Conn != null && !this.Conn.isClosed)
            {
                this.Conn.tempClose();
            }

            // Two 100 ms sleeps give a 200 ms pause between tempClose and open.
            for (int i = 0; i < 2; i++)
            {
                System.Threading.Thread.Sleep(100);
            }

            // Conn is null only after hardCloseWindow, and then the picker is shown again.
            if (Conn != null)
            {
                //if already open mirinia re-open
                this.Conn.open();
            }
            else
            {
                //if wasnt open in the first place, open new fscconnection (the picker's comes open)
                MIRINIASelectForm form1 = new MIRINIASelectForm();
                if (form1.ShowDialogIfNeeded(true, false) == true)
                {
                    this.Conn = form1.SelectedConnection;
                }
            }

            if (this.Conn == null)
            {
                this.Close();
                return;
            }

            //selects which node to communicate with
            int selectedindex = NodeSelectionCB.SelectedIndex;
            this.selectedNode = selectedindex;
            // The combo index is written as the node number, so index 2 writes 2; an index of -1
            // makes Convert.ToUInt16 throw OverflowException. The value read back is discarded.
            this.Conn.WriteReg(broadcastnodeaddress, Convert.ToUInt16(selectedindex));
            this.Conn.ReadReg(broadcastnodeaddress);

            if (phantoms != null)
            {
                aoutGrid.ItemsSource = phantoms.NodedAouts[selectedindex];
                ainGrid.ItemsSource = phantoms.NodedAins[selectedindex];
                dinGrid.ItemsSource = phantoms.NodedDins[selectedindex];
                // The digital output grid shows the NodedRouts list.
                doutGrid.ItemsSource = phantoms.NodedRouts[selectedindex];
            }

            //sets new thread for continued interfacing
            theThread = new Thread(new ThreadStart(this.updateLiveValues));
            theThread.Start();

        }


        //handles the values being displayed on the interface
        public void updateLiveValues()
        {
            // Retries left for timeouts and IO errors; it is reset to 10 after every full pass
            // without an error.
            int ogCounter = 10;
            // Abort ends this loop because the runtime raises ThreadAbortException again at the
            // end of the catch block.
            while (continueReading)
            {
                try
                {
                    foreach (PhantomTag i in phantoms.NodedAouts[selectedNode])
                    {
                        int startaddress = Convert.ToInt32(i.Address);
                        // Addresses above 400000 or 40000 lose that offset: 400123 gives 123 and
                        // 40005 gives 5, while 40000 itself and 123 stay as they are.
                        if (Convert.ToInt32(i.Address) > 400000)
                            startaddress = Convert.ToInt32(i.Address) - 400000;
                        else if (Convert.ToInt32(i.Address) > 40000)
                            startaddress = Convert.ToInt32(i.Address) - 40000;

                        //convert the value found on memory to 2 bytes / Int16
                        short registerValue = (short)(Convert.ToUInt16(Conn.ReadReg(startaddress)));

                        //Converts the position value to the intended position(0-10,000 maps onto 0-1)
                        double paraPosition = (Convert.ToDouble(registerValue)) / (100 * 100);

                        //scales the position value onto the 4-20 range
                        double paraValueReal = Math.Round(paraPosition * 16.0 + 4.0, 4);

                        //Updates value visible to the system
                        i.readValue = paraValueReal.ToString();
                    }

                    // Analog inputs use the same address offsets and 4-20 scaling as the analog
                    // outputs above.
                    foreach (PhantomTag i in phantoms.NodedAins[selectedNode])
                    {
                        int startaddress = Convert.ToInt32(i.Address);
                        if (Convert.ToInt32(i.Address) > 400000)
                            startaddress = Convert.ToInt32(i.Address) - 400000;
                        else if (Convert.ToInt32(i.Address) > 40000)
                            startaddress = Convert.ToInt32(i.Address) - 40000;

                        //convert the value found on memory to 2 bytes / Int16
                        short registerValue = (short)(Convert.ToUInt16(Conn.ReadReg(startaddress)));

                        //Converts the position value to the intended position(0-10,000 maps onto 0-1)
                        double paraPosition = (Convert.ToDouble(registerValue)) / (100 * 100);

                        //scales the position value onto the 4-20 range
                        double paraValueReal = Math.Round(paraPosition * 16.0 + 4.0, 4);

                        //Updates value visible to the system
                        i.readValue = paraValueReal.ToString();
                    }
                    // Each bit tag reads its register again, so tags that share a register cost
                    // one read each.
                    foreach (PhantomTag i in phantoms.NodedRouts[selectedNode])
                    {
                        //converts int to readable value
                        if (i.bitLocation < 8)
                        {
                            int startaddress = Convert.ToInt32(i.Address);
                            if (Convert.ToInt32(i.Address) > 400000)
                                startaddress = Convert.ToInt32(i.Address) - 400000;
                            else if (Convert.ToInt32(i.Address) > 40000)
                                startaddress = Convert.ToInt32(i.Address) - 40000;

                            ushort registerValue = Convert.ToUInt16(Conn.ReadReg(Convert.ToInt32(startaddress)));
                            byte[] registerBytes = Helper.CvtUInt16ToByte2(registerValue);
                            //Bit reader

                            int bitreader = 1 << i.bitLocation;
                            // Bits 0–7 are tested in registerBytes[1]; bit 3 uses mask 8.
                            string paraValueS = (registerBytes[1] & bitreader) > 0 ? "On" : "Off";

                            //updates value visible to the system
                            i.readValue = paraValueS.ToString();
                        }
                        // Bits 8–15 are tested in registerBytes[0] after subtracting 8, so bit 10
                        // uses mask 4; a bit location of 16 or more gives a mask above 255, which
                        // always reads Off.
                        if (i.bitLocation >= 8)
                        {
                            int startaddress = Convert.ToInt32(i.Address);
                            if (Convert.ToInt32(i.Address) > 400000)
                                startaddress = Convert.ToInt32(i.Address) - 400000;
                            else if (Convert.ToInt32(i.Address) > 40000)
                                startaddress = Convert.ToInt32(i.Address) - 40000;

                            ushort registerValue = Convert.ToUInt16(Conn.ReadReg(Convert.ToInt32(startaddress)));
                            byte[] registerBytes = Helper.CvtUInt16ToByte2(registerValue);
                            //Bit reader

                            int bitreader = 1 << (i.bitLocation - 8);
                            string paraValueS = (registerBytes[0] & bitreader) > 0 ? "On" : "Off";

                            //updates value visible to the system
                            i.readValue = paraValueS.ToString();
                        }
                    }

                    // Digital inputs use the same byte and bit selection as the outputs above.
                    foreach (PhantomTag i in phantoms.NodedDins[selectedNode])
                    {
                        //converts int to readable value
                        if (i.bitLocation < 8)
                        {
                            int startaddress = Convert.ToInt32(i.Address);
                            if (Convert.ToInt32(i.Address) > 400000)
                                startaddress = Convert.ToInt32(i.Address) - 400000;
                            else if (Convert.ToInt32(i.Address) > 40000)
                                startaddress = Convert.ToInt32(i.Address) - 40000;

                            ushort registerValue = Convert.ToUInt16(Conn.ReadReg(startaddress));
                            byte[] registerBytes = Helper.CvtUInt16ToByte2(registerValue);
                            //Bit reader

                            int bitreader = 1 << i.bitLocation;
                            string paraValueS = (registerBytes[1] & bitreader) > 0 ? "On" : "Off";

                            //updates value visible to the system
                            i.readValue = paraValueS.ToString();
                        }
                        if (i.bitLocation >= 8)
                        {
                            int startaddress = Convert.ToInt32(i.Address);
                            if (Convert.ToInt32(i.Address) > 400000)
                                startaddress = Convert.ToInt32(i.Address) - 400000;
                            else if (Convert.ToInt32(i.Address) > 40000)
                                startaddress = Convert.ToInt32(i.Address) - 40000;

                            ushort registerValue = Convert.ToUInt16(Conn.ReadReg(startaddress));
                            byte[] registerBytes = Helper.CvtUInt16ToByte2(registerValue);
                            //Bit reader

                            int bitreader = 1 << (i.bitLocation - 8);
                            string paraValueS = (registerBytes[0] & bitreader) > 0 ? "On" : "Off";

                            //updates value visible to the system
                            i.readValue = paraValueS.ToString();
                        }
                    }
                    // readValue was set on this worker thread, but the grids can only be refreshed
                    // on the UI thread, so the refresh is queued there without waiting.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ReadWatchValues(writeLiveValues));
                    ogCounter = 10;
                }
                catch (Exception e)
                {
                    // Timeouts and IO errors are retried up to 10 times 200 ms apart; after that
                    // every failing pass marks values as lost without sleeping. Other exceptions,
                    // but for an abort, mark values as lost and are retried 200 ms apart.
                    if (e is TimeoutException || e is System.IO.IOException)
                    {
                        if (ogCounter > 0)
                        {
                            ogCounter--;
                            System.Threading.Thread.Sleep(200);
                        }
                        else
                        {
                            // Each failing pass from here on appends another marker, so a value
                            // can grow to "12 ? ? ?".
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ReadWatchValues(writeCommLostValues));
                        }
                    }
                    else if (!(e is System.Threading.ThreadAbortException))
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ReadWatchValues(writeCommLostValues));
                        System.Threading.Thread.Sleep(200);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread and makes the grids read the updated readValue strings again.
        /// </summary>
        private void writeLiveValues()
        {
            ainGrid.Items.Refresh();
            dinGrid.Items.Refresh();
            doutGrid.Items.Refresh();
            aoutGrid.Items.Refresh();
        }

        /// <summary>
        /// Runs on the UI thread and uses selectedNode as it stands when the call runs; tags never
        /// read, still null, get no marker.
        /// </summary>
        private void writeCommLostValues()
        {
            foreach (PhantomTag i in phantoms.NodedAouts[selectedNode])
            {
                if (i.readValue != null)
                {
                    i.readValue = i.readValue + " ?";
                }
            }
            foreach (PhantomTag i in phantoms.NodedAins[selectedNode])
            {
                if (i.readValue != null)
                {
                    i.readValue = i.readValue + " ?";
                }
            }
            foreach (PhantomTag i in phantoms.NodedRouts[selectedNode])
            {
                if (i.readValue != null)
                {
                    i.readValue = i.readValue + " ?";
                }
            }
            foreach (PhantomTag i in phantoms.NodedDins[selectedNode])
            {
                if (i.readValue != null)
                {
                    i.readValue = i.readValue + " ?";
                }
            }
            ainGrid.Items.Refresh();
            dinGrid.Items.Refresh();
            doutGrid.Items.Refresh();
            aoutGrid.Items.Refresh();
        }

        /// <summary>
        /// Parameterless signature that wraps the refresh methods for Dispatcher.BeginInvoke.
        /// </summary>
        public delegate void ReadWatchValues();

        //closes the window
        protected override void OnClosing(CancelEventArgs e)
        {
            //stops syncing to the mirinia
            if (theThread != null)
            {
                // The thread is not joined here; firstOpen turning false makes the next showing
                // reconnect through the selection handler.
                theThread.Abort();
                firstOpen = false;
            }
            if (this.Conn != null && !this.Conn.isClosed)
            {
                // The connection object is kept, so reconnecting later calls open on it rather
                // than showing the picker.
                this.Conn.tempClose();
            }
            //closes window
            this.Hide();
            basic_settup.Instance.viewHWIO.IsChecked = false;
            // Cancelling keeps the window object alive, so it is hidden and can be shown again.
            e.Cancel = true;
        }

        //closes window forcibly
        public void hardCloseWindow()
        {
            //stops syncing to mirinia
            if (this.Conn != null)
            {
                this.Conn.Close();
                // With Conn null, the next node change shows the connection picker.
                this.Conn = null;
            }
            //closes window
            basic_settup.Instance.viewHWIO.IsChecked = false;
            // Close runs OnClosing above, which aborts the poll thread, hides the window and
            // cancels the close.
            this.Close();
        }
    }
}

/*
 * Polls a controller over a selected connection for the current values of block outputs and
 * retained block parameters, and shows them live either on a diagram canvas or on an edit page. A
 * constructor picks the connection through a selection dialog. startExaminer then checks that the
 * controller matches the open node, builds InOuttoAddressTable and starts a polling thread. That
 * thread reads six register groups into the vals arrays and queues writeWatchValues on the UI
 * dispatcher. If reads keep failing, it queues writeCommLostValues instead, which marks values
 * with " ?" and stops polling. writeParam pauses polling to write one retained value through
 * writeToArrayLocation, and endExaminer stops the thread, closes the connection and clears live
 * labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BelviLia;
using System.Windows;
using System.Windows.Controls;
using DalsaNex.OutBuffer;
using System.IO;
using System.Windows.Documents;
using System.Windows.Threading;

using MessageBox = System.Windows.MessageBox;

//Class that does most of the work for the "Examine" function of the ribbon
namespace DalsaNex
{
    class Examiner
    {
        /// <summary>
        /// Stays null unless the selection dialog in a constructor was accepted. Every read and
        /// write goes through it, and endExaminer closes it.
        /// </summary>
        private MIRINIAConnection Conn;
        private NodeManager NMtoUse;
        /// <summary>
        /// Set from the connection's node number in checkForValidMIRINIA and used afterwards as the
        /// key into NMtoUse.Nodes, so buildInOuttoAddressTable, the display methods and polling all
        /// depend on that check having run first.
        /// </summary>
        private int Node;
        //Total number of words we need to read from controller for each type
        private int totalAnalogOutsWords, totalAnalogRetentiveWords, totalAnalogRetentiveVolatileWords, totalDiscreteOutsWords, totalDiscreteOuts, totalDiscreteRetentiveWords, totalDiscreteRetentive, totalDiscreteRetentiveVolatileWords, totalDiscreteRetentiveVolatile;

        // our tables
        private Dictionary<DesignerItem, List<string>> InOuttoAddressTable = new Dictionary<DesignerItem, List<string>>();
        private Dictionary<Connection, string> ConnectionToArrayLocation = new Dictionary<Connection, string>();
        /// <summary>
        /// Keyed by the group code 0 to 5 that starts each "group.index" address stored in
        /// InOuttoAddressTable: 0 analog outputs, 1 discrete outputs, 2 and 3 analog and discrete
        /// retained parameters, 4 and 5 their volatile counterparts. Each slot holds the last
        /// polled value as a decimal string ("0" or "1" for discrete), or null until a read fills
        /// it.
        /// </summary>
        private Dictionary<int, string[]> vals = new Dictionary<int, string[]>();
        //Background Thread to constantly read the memory locations
        private Thread theThread;
        //Final location to put the values and diagrams.
        private DesignerCanvas Display;
        //Nice to have list of the memory location by type

        private List<string> AnalogOutsVals = new List<string>();
        private List<string> DiscreteOutsVals = new List<string>();
        private List<string> AnalogRetentiveVals = new List<string>();
        private List<string> DiscreteRetentiveVals = new List<string>();
        private List<string> AnalogRetentiveVolatileVals = new List<string>();
        private List<string> DiscreteRetentiveVolatileVals = new List<string>();

        private static List<Object> sharedList = new List<Object>();
        private bool continueReading = true;
        private bool firstOpen = true;

        /// <summary>
        /// Used only when isCanvas is false; its Dispatcher carries display updates back to the UI
        /// thread in that mode.
        /// </summary>
        private DalsaNex.Resources.MIRINIAEditPage EditPage;
        /// <summary>
        /// Node number handed to the edit-page constructor; checkForValidMIRINIA compares it with
        /// the controller's node number instead of doing a CRC check.
        /// </summary>
        private int dGridNM;
        /// <summary>
        /// Chooses between the canvas way and the edit-page way in the validity check, in both
        /// display methods and in which dispatcher receives the updates.
        /// </summary>
        private bool isCanvas;

        /// <summary>
        /// Signature shared by writeWatchValues and writeCommLostValues so either can be queued
        /// with Dispatcher.BeginInvoke from the polling thread.
        /// </summary>
        public delegate void ReadWatchValues();

        /// <summary>
        /// Returns false when polling did not start; the examiner has then ended itself.
        /// </summary>
        public bool startExaminer()
        {
            // checkForValidMIRINIA returns true even when the CRCs differ, since it only warns about
            // that, so the table is built and polling starts anyway. With no connection selected,
            // or a controller node that differs from the open config, it returns false.
            if (checkForValidMIRINIA())
            {
                // Must come before the thread starts: updateWatchValues sizes its arrays from the
                // totals computed here, and writeWatchValues walks the table built here.
                buildInOuttoAddressTable();
                var ts = new ThreadStart(updateWatchValues);
                theThread = new Thread(ts);
                // A new Thread defaults to foreground, so it keeps running until endExaminer,
                // writeCommLostValues or writeParam aborts it.
                theThread.Start();
                return true;
            }
            // theThread is still null on this path, so only the connection is closed and the
            // live-value cleanup below finds an empty table.
            endExaminer();
            return false;
        }

        public void endExaminer()
        {
            try
            {
                if (theThread != null)
                {
                    // Abort raises a ThreadAbortException inside updateWatchValues; the loop's
                    // catch does not count it, and the runtime raises it again at the end of that
                    // catch, which ends the thread.
                    theThread.Abort();
                }
                // The connection is closed even when the check kept polling from starting.
                if (Conn != null)
                {
                    Conn.Close();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error Occurred ending Examine IO mode. Send the following message to the developer: " + e.Message + e.Source);
            }


            // Runs even when the try block failed. It resets the live label on every connection
            // that has an output and touches an examined item's connectors, so the canvas goes
            // back to showing no values.
            foreach (DesignerItem thatItem in InOuttoAddressTable.Keys)
            {
                // Items whose Parent is null, such as items not placed on a canvas, are skipped.
                var displayCanvas = (DesignerCanvas)thatItem.Parent;

                if (displayCanvas != null)
                {
                    List<Connector> listOfConnectors = new List<Connector>();
                    displayCanvas.GetConnectors(thatItem, listOfConnectors);
                    foreach (Connector aConnector in listOfConnectors)
                    {
                        foreach (Connection aConnection in aConnector.Connections)
                        {
                            if (aConnection.Output != null)
                            {
                                aConnection.LiveValue = null;
                            }
                        }
                    }
                }
            }
        }

        //Constructors
        //For main canvas commands
        public Examiner(DesignerCanvas dc, NodeManager thisManager)
        {
            // In canvas mode, checkForValidMIRINIA takes the node to match from Display.Node and
            // also compares config CRCs.
            isCanvas = true;
            Display = dc;
            NMtoUse = thisManager;
            MIRINIASelectForm selectForm = new MIRINIASelectForm();
            // Conn stays null when the dialog is cancelled or not accepted. Later code relies on
            // checkForValidMIRINIA to notice this before any read.
            var result = selectForm.ShowDialogIfNeeded(true, false);

            // The dialog result is a nullable bool, so comparing with true treats both a cancel
            // and a null result as not accepted.
            if (result == true)
            {
                Conn = selectForm.SelectedConnection;
            }
        }

        //For Edit page commands
        public Examiner(DalsaNex.Resources.MIRINIAEditPage editPage, NodeManager thisManager, int nodeNum)
        {
            // In edit-page mode only the node number passed in here is compared with the
            // controller's node; no CRC is computed.
            isCanvas = false;
            EditPage = editPage;
            dGridNM = nodeNum;
            NMtoUse = thisManager;
            MIRINIASelectForm selectForm = new MIRINIASelectForm();
            bool? result = selectForm.ShowDialogIfNeededEdit(true);

            if (result == true)
            {
                Conn = selectForm.SelectedConnection;
            }
        }

        //A function to make sure that the port that connects to the controller is connected to one that has the MIRINIA config currently in the canvas.
        //If not, everything with live values is just wrong.
        public bool checkForValidMIRINIA()
        {
            bool validMIRINIA = false;
            try
            {
                if (Conn != null)
                {
                    // Node is assigned before any comparison, so it holds the controller's node
                    // number even when the check then fails.
                    Node = Conn.NodeNumber;
                    if (isCanvas)
                    {
                        if (Display.Node == Node)
                        {
                            // The local CRC comes from a config info buffer built from all nodes,
                            // the canvas node, the blockware name as ASCII bytes and the loaded
                            // item set. It is compared with the CRC the connection reports for the
                            // controller.
                            MIRINIAItemSet itemSet = BelviLia.GlobalVariables.LoadedItemSet;

                            byte[] nameBytes = Encoding.ASCII.GetBytes(NMtoUse.getBlockwareName());

                            NMtoUse.buildForExamine(NMtoUse.Nodes[Node]);

                            DalsaNex.OutBuffer.Buffer b =
                                    new DalsaNex.OutBuffer.Buffer(NMtoUse.Nodes,
                                                                NMtoUse.Nodes[Display.Node], nameBytes, itemSet);

                            ushort localConfigCRC, remoteConfigCRC;

                            localConfigCRC = b.configInfoBuffer(itemSet.CONFIG_INFO_FORMAT);

                            remoteConfigCRC = Conn.BlockListCRC;
                            if (localConfigCRC == remoteConfigCRC)
                            {
                                validMIRINIA = true;
                            }
                            else
                            {
                                // A mismatch is only reported; the method still returns true, so
                                // the caller goes on to start polling.
                                MessageBox.Show("The CRC on the controller (" + remoteConfigCRC + ") does not match the CRC in the currently open config(" + localConfigCRC + "). Live values will be shown, but may not be correct.", "ConfigCRC mismatch", MessageBoxButton.OK);
                                validMIRINIA = true;
                            }
                        }
                    }
                    else
                    {
                        // The edit-page branch returns true on a node match alone.
                        if (dGridNM == Node)
                        {
                            validMIRINIA = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // If the check itself fails, the user is told but validMIRINIA is set to true, so
                // examining still goes ahead.
                MessageBox.Show("Could not confirm that the controllers config matches the config open in draw.", "ConfigCRC mismatch", MessageBoxButton.OK);
                validMIRINIA = true;
            }
            return validMIRINIA;
        }

        //Need block list, for each block, need all of the inputs and outputs,make sure those are configured to be retained, match them with the type and the index, and put the data in the right array 

        //Walk through every item on the canvas.
        //Aka any method that needs this as a helper will be super slow if there is a lot of items in it
        public void buildInOuttoAddressTable()
        {
            // Uses the Node set by checkForValidMIRINIA. makenumberedBlockLists fills
            // numberedVisualBlockList and numberedDesignerItemList, which share the same location
            // keys used in the loop below.
            BlockNumberList bnlNew = NMtoUse.Nodes[Node].blockNum;
            bnlNew.makenumberedBlockLists(NMtoUse.Nodes[Node], GlobalVariables.LoadedItemSet);
            BlockwareDefinitions blockwareDef = new BlockwareDefinitions(NMtoUse.Nodes, NMtoUse.Nodes[Node]);

            //Calculate the total words read
            totalAnalogOutsWords = blockwareDef.AnalogOutputs.Count;
            totalDiscreteOuts = blockwareDef.DiscreteOutputs.Count;
            // Discrete points are packed 16 per word, with one extra word added. For example, 20
            // discrete outputs give 20/16+1 = 2 words, room for 32 bits; an exact 16 also gives 2
            // words, and 0 gives 1 word. For that reason polling tests the bit counts, not these
            // word counts, before reading.
            totalDiscreteOutsWords = (blockwareDef.DiscreteOutputs.Count / 16) + 1;
            totalAnalogRetentiveWords = blockwareDef.AnalogRetentive.Count;
            totalAnalogRetentiveVolatileWords = blockwareDef.AnalogRetentiveVolatile.Count;
            totalDiscreteRetentiveWords = (blockwareDef.DiscreteRetentive.Count / 16) + 1;
            totalDiscreteRetentiveVolatileWords = (blockwareDef.DiscreteRetentiveVolatile.Count / 16) + 1;
            totalDiscreteRetentive = blockwareDef.DiscreteRetentive.Count;
            totalDiscreteRetentiveVolatile = blockwareDef.DiscreteRetentiveVolatile.Count;

            //Make an address table
            foreach (int location in bnlNew.numberedVisualBlockList.Keys)
            {
                List<string> persistentParams = new List<string>();
                foreach (Input persistentInput in bnlNew.numberedVisualBlockList[location].Inputs)
                {
                    // Only persistent inputs take part. Retained lists are matched on
                    // parameterNumber with ".P", and volatile lists on volatileNumber with ".VP".
                    // A name that matches in more than one list gets one pair per match, and
                    // readers apply each pair in turn.
                    if (persistentInput.Persistent)
                    {
                        for (int k = 0; k < blockwareDef.AnalogRetentive.Count; k++)
                        {
                            // For example, block number 7 with a persistent input whose
                            // parameterNumber is 3 matches the entry "B7.P3"; if that entry sits
                            // at AnalogRetentive[4], the pair (name, "2.4") is added.
                            if (blockwareDef.AnalogRetentive[k] == "B" + bnlNew.numberedVisualBlockList[location].blockNumber + ".P" + persistentInput.parameterNumber)
                            {
                                persistentParams.Add(persistentInput.Name);
                                persistentParams.Add("2." + k);
                            }
                        }
                        for (int k = 0; k < blockwareDef.DiscreteRetentive.Count; k++)
                        {
                            if (blockwareDef.DiscreteRetentive[k] == "B" + bnlNew.numberedVisualBlockList[location].blockNumber + ".P" + persistentInput.parameterNumber)
                            {
                                persistentParams.Add(persistentInput.Name);
                                persistentParams.Add("3." + k);
                            }
                        }
                        for (int k = 0; k < blockwareDef.AnalogRetentiveVolatile.Count; k++)
                        {
                            if (blockwareDef.AnalogRetentiveVolatile[k] == "B" + bnlNew.numberedVisualBlockList[location].blockNumber + ".VP" + persistentInput.volatileNumber)
                            {
                                persistentParams.Add(persistentInput.Name);
                                persistentParams.Add("4." + k);
                            }
                        }
                        for (int k = 0; k < blockwareDef.DiscreteRetentiveVolatile.Count; k++)
                        {
                            if (blockwareDef.DiscreteRetentiveVolatile[k] == "B" + bnlNew.numberedVisualBlockList[location].blockNumber + ".VP" + persistentInput.volatileNumber)
                            {
                                persistentParams.Add(persistentInput.Name);
                                persistentParams.Add("5." + k);
                            }
                        }
                    }
                }
                // Every output is looked up, persistent or not. For example, "B7.O1" found at
                // DiscreteOutputs[2] adds (name, "1.2").
                foreach (Output anOutput in bnlNew.numberedVisualBlockList[location].Outputs)
                {
                    for (int k = 0; k < blockwareDef.AnalogOutputs.Count; k++)
                    {
                        if (blockwareDef.AnalogOutputs[k] == "B" + bnlNew.numberedVisualBlockList[location].blockNumber + ".O" + anOutput.outputNumber)
                        {
                            persistentParams.Add(anOutput.Name);
                            persistentParams.Add("0." + k);
                        }
                    }
                    for (int k = 0; k < blockwareDef.DiscreteOutputs.Count; k++)
                    {
                        if (blockwareDef.DiscreteOutputs[k] == "B" + bnlNew.numberedVisualBlockList[location].blockNumber + ".O" + anOutput.outputNumber)
                        {
                            persistentParams.Add(anOutput.Name);
                            persistentParams.Add("1." + k);
                        }
                    }
                }
                // The table is never cleared, and Dictionary.Add throws on a key already present,
                // so this must run only once per Examiner and each designer item appears once.
                InOuttoAddressTable.Add(bnlNew.numberedDesignerItemList[location], persistentParams);
            }
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher and copies the current vals strings into
        /// pins or connection labels. It reads the arrays while the polling thread may already be
        /// overwriting them for the next pass.
        /// </summary>
        private void writeWatchValues()
        {
            foreach (DesignerItem thatItem in InOuttoAddressTable.Keys)
            {
                // Canvas mode writes onto the connections touching each item. Edit-page mode
                // writes onto the block's own pins and then onto the connected inputs on every
                // page of the node.
                if (isCanvas)
                {
                    var displayCanvas = (DesignerCanvas)thatItem.Parent;

                    if (displayCanvas != null)
                    {
                        List<Connector> listOfConnectors = new List<Connector>();
                        displayCanvas.GetConnectors(thatItem, listOfConnectors);
                        foreach (Connector aConnector in listOfConnectors)
                        {
                            foreach (Connection aConnection in aConnector.Connections)
                            {
                                // Every address pair is tested against every connection of every
                                // connector, so the work grows with connections times pairs per
                                // item.
                                for (int k = 0; k < InOuttoAddressTable[thatItem].Count; k+=2)
                                {
                                    string displayName = InOuttoAddressTable[thatItem][k];
                                    string[] whereToLook = InOuttoAddressTable[thatItem][k+1].Split('.');

                                    // The input side matches on the connection's input name alone,
                                    // without checking which item the connection ends at.
                                    if (aConnection.Input != null && aConnection.InputName == displayName)
                                    {
                                        if (aConnection.Input.valType == "UINT16")
                                        {
                                            // UINT16 and Bit values are shown as stored. A slot
                                            // that has not been read yet leaves readValue null.
                                            aConnection.Input.readValue = vals[Convert.ToInt16(whereToLook[0])][Convert.ToInt16(whereToLook[1])];
                                        }
                                        if (aConnection.Input.valType == "SINT16")
                                        {
                                            // SINT16 reinterprets the unsigned word: "65535"
                                            // parses to 65535 and the short cast gives -1, while
                                            // "32767" stays 32767. Convert.ToUInt16 returns 0 for
                                            // a null string, so an unread slot shows "0".
                                            aConnection.Input.readValue = ((short)Convert.ToUInt16(vals[Convert.ToInt16(whereToLook[0])][Convert.ToInt16(whereToLook[1])])).ToString();
                                        }
                                        if (aConnection.Input.valType == "Bit")
                                        {
                                            aConnection.Input.readValue = vals[Convert.ToInt16(whereToLook[0])][Convert.ToInt16(whereToLook[1])];
                                        }
                                    }
                                    // The output side also requires this item to be the
                                    // connection's source, so an output of another block with the
                                    // same name is not written onto the connection.
                                    if (aConnection.Output != null && aConnection.Output.Name == displayName && aConnection.Source.ParentDesignerItem == thatItem)
                                    {
                                        if (aConnection.Output.valType == "Bit")
                                        {
                                            // The value is padded with a space on each side for
                                            // the connection label; a null slot gives "  ".
                                            aConnection.LiveValue = " " + vals[Convert.ToInt16(whereToLook[0])][Convert.ToInt16(whereToLook[1])] + " ";
                                        }
                                        if (aConnection.Output.valType == "SINT16")
                                        {
                                            aConnection.LiveValue = " " + ((short)Convert.ToUInt16(vals[Convert.ToInt16(whereToLook[0])][Convert.ToInt16(whereToLook[1])])).ToString() + " ";
                                        }
                                        if (aConnection.Output.valType == "UINT16")
                                        {
                                            aConnection.LiveValue = " " + vals[Convert.ToInt16(whereToLook[0])][Convert.ToInt16(whereToLook[1])] + " ";
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // In edit-page mode each table key is expected to hold a VisualBlock as
                    // Content.
                    VisualBlock block = thatItem.Content as VisualBlock;
                    for (int k = 0; k < InOuttoAddressTable[thatItem].Count; k += 2)
                    {
                        string displayName = InOuttoAddressTable[thatItem][k];
                        string[] whereToLook = InOuttoAddressTable[thatItem][k + 1].Split('.');
                        // One pair can update both an input and an output when they share the
                        // display name.
                        foreach (Input thisInput in block.Inputs)
                        {
                            if (thisInput.Name == displayName)
                            {
                                if (thisInput.valType == "Bit")
                                {
                                    thisInput.readValue = vals[Convert.ToInt16(whereToLook[0])][Convert.ToInt16(whereToLook[1])];
                                }
                                if (thisInput.valType == "SINT16")
                                {
                                    thisInput.readValue = ((short)Convert.ToUInt16(vals[Convert.ToInt16(whereToLook[0])][Convert.ToInt16(whereToLook[1])])).ToString();
                                }
                                if (thisInput.valType == "UINT16")
                                {
                                    thisInput.readValue = vals[Convert.ToInt16(whereToLook[0])][Convert.ToInt16(whereToLook[1])];
                                }
                            }
                        }
                        foreach (Output thisOutput in block.Outputs)
                        {
                            if (thisOutput.Name == displayName)
                            {
                                if (thisOutput.valType == "Bit")
                                {
                                    thisOutput.readValue = vals[Convert.ToInt16(whereToLook[0])][Convert.ToInt16(whereToLook[1])];
                                }
                                if (thisOutput.valType == "SINT16")
                                {
                                    thisOutput.readValue = ((short)Convert.ToUInt16(vals[Convert.ToInt16(whereToLook[0])][Convert.ToInt16(whereToLook[1])])).ToString();
                                }
                                if (thisOutput.valType == "UINT16")
                                {
                                    thisOutput.readValue = vals[Convert.ToInt16(whereToLook[0])][Convert.ToInt16(whereToLook[1])];
                                }
                            }
                        }
                    }

                    // Second pass: for every page canvas of the node, each connection that leaves
                    // one of this item's outputs named in the table copies that value onto the
                    // input it feeds. The edit page then shows it on the connected block as well.
                    if (NMtoUse.Nodes[Node].NodePages != null && NMtoUse.Nodes[Node].NodePages.Count > 0)
                    {
                        foreach (int currPage in NMtoUse.Nodes[Node].NodePages.Keys)
                        {
                            DesignerCanvas currCanvas = NMtoUse.Nodes[Node].NodePages[currPage];
                            List<Connector> listOfConnectors = new List<Connector>();
                            currCanvas.GetConnectors(thatItem, listOfConnectors);
                            if (listOfConnectors != null)
                            {
                                foreach (Connector aConnector in listOfConnectors)
                                {
                                    foreach (Connection aConnection in aConnector.Connections)
                                    {
                                        if (aConnection.Output != null)
                                        {
                                            for (int k = 0; k < InOuttoAddressTable[thatItem].Count; k += 2)
                                            {
                                                string displayName = InOuttoAddressTable[thatItem][k];
                                                string[] whereToLook = InOuttoAddressTable[thatItem][k + 1].Split('.');
                                                // Only sinks whose item type is "Block" are updated,
                                                // and the target input is found by the connection's
                                                // InputName.
                                                if (aConnection.Output.Name == displayName && aConnection.Sink.ParentDesignerItem != null && aConnection.Sink.ParentDesignerItem.itemType == "Block")
                                                {
                                                    VisualBlock currBlock = aConnection.Sink.ParentDesignerItem.Content as VisualBlock;
                                                    foreach (Input thisInput in currBlock.Inputs)
                                                    {
                                                        if (thisInput.Name == aConnection.InputName)
                                                        {
                                                            if (thisInput.valType == "Bit")
                                                            {
                                                                thisInput.readValue = vals[Convert.ToInt16(whereToLook[0])][Convert.ToInt16(whereToLook[1])];
                                                            }
                                                            if (thisInput.valType == "SINT16")
                                                            {
                                                                thisInput.readValue = ((short)Convert.ToUInt16(vals[Convert.ToInt16(whereToLook[0])][Convert.ToInt16(whereToLook[1])])).ToString();
                                                            }
                                                            if (thisInput.valType == "UINT16")
                                                            {
                                                                thisInput.readValue = vals[Convert.ToInt16(whereToLook[0])][Convert.ToInt16(whereToLook[1])];
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queued on the UI thread once polling has failed past its retry count. It appends " ?" to
        /// every value this examiner shows, walking the same items, pins and connections as
        /// writeWatchValues, and then stops polling.
        /// </summary>
        private void writeCommLostValues()
        {
            foreach (DesignerItem thatItem in InOuttoAddressTable.Keys)
            {
                if (isCanvas)
                {
                    var displayCanvas = (DesignerCanvas)thatItem.Parent;

                    if (displayCanvas != null)
                    {
                        List<Connector> listOfConnectors = new List<Connector>();
                        displayCanvas.GetConnectors(thatItem, listOfConnectors);
                        foreach (Connector aConnector in listOfConnectors)
                        {
                            foreach (Connection aConnection in aConnector.Connections)
                            {
                                for (int k = 0; k < InOuttoAddressTable[thatItem].Count; k += 2)
                                {
                                    string displayName = InOuttoAddressTable[thatItem][k];
                                    string[] whereToLook = InOuttoAddressTable[thatItem][k + 1].Split('.');

                                    // Checking for '?' stops " ?" from being added again on every
                                    // failed poll. A value that was never filled is null and is
                                    // marked as well.
                                    if (aConnection.Input != null && aConnection.InputName == displayName && unmarked(aConnection.Input.readValue))
                                    {
                                        aConnection.Input.readValue = aConnection.Input.readValue + " ?";
                                    }
                                    if (aConnection.Output != null && aConnection.Output.Name == displayName && unmarked(aConnection.LiveValue))
                                    {
                                        aConnection.LiveValue = aConnection.LiveValue + " ?";
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    VisualBlock block = thatItem.Content as VisualBlock;
                    for (int k = 0; k < InOuttoAddressTable[thatItem].Count; k += 2)
                    {
                        string displayName = InOuttoAddressTable[thatItem][k];
                        string[] whereToLook = InOuttoAddressTable[thatItem][k + 1].Split('.');
                        foreach (Input thisInput in block.Inputs)
                        {
                            if (thisInput.Name == displayName && unmarked(thisInput.readValue))
                            {
                                thisInput.readValue = thisInput.readValue + " ?";
                            }
                        }
                        foreach (Output thisOutput in block.Outputs)
                        {
                            if (thisOutput.Name == displayName && unmarked(thisOutput.readValue))
                            {
                                thisOutput.readValue = thisOutput.readValue + " ?";
                            }
                        }
                    }
                    // Edit-page mode repeats the mark on the connected inputs of other blocks that
                    // writeWatchValues filled from this item's outputs.
                    foreach (int currPage in NMtoUse.Nodes[Node].NodePages.Keys)
                    {
                        DesignerCanvas currCanvas = NMtoUse.Nodes[Node].NodePages[currPage];
                        List<Connector> listOfConnectors = new List<Connector>();
                        currCanvas.GetConnectors(thatItem, listOfConnectors);
                        if (listOfConnectors != null)
                        {
                            foreach (Connector aConnector in listOfConnectors)
                            {
                                foreach (Connection aConnection in aConnector.Connections)
                                {
                                    if (aConnection.Output != null)
                                    {
                                        for (int j = 0; j < InOuttoAddressTable[thatItem].Count; j += 2)
                                        {
                                            string currDisplayName = InOuttoAddressTable[thatItem][j];
                                            string[] currWhereToLook = InOuttoAddressTable[thatItem][j + 1].Split('.');
                                            if (aConnection.Output.Name == currDisplayName && aConnection.Sink.ParentDesignerItem != null && aConnection.Sink.ParentDesignerItem.itemType == "Block")
                                            {
                                                VisualBlock currBlock = aConnection.Sink.ParentDesignerItem.Content as VisualBlock;
                                                foreach (Input thisInput in currBlock.Inputs)
                                                {
                                                    if (thisInput.Name == aConnection.InputName && unmarked(thisInput.readValue))
                                                    {
                                                        thisInput.readValue = thisInput.readValue + " ?";
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            // Called on the UI thread, this aborts the polling thread, so reading stays stopped
            // and the marked values stay on screen unless writeParam starts a new thread.
            theThread.Abort();
        }

        /// <summary>
        /// True while a value does not carry the lost-communication mark " ?" yet. A value that
        /// was never filled is null, and unmarked too.
        /// </summary>
        private static bool unmarked(string value)
        {
            // Any '?' counts as the mark. For example, " 12 ?" is marked, while "12" and null are
            // not.
            return value == null || !value.Contains('?');
        }

        //Slow, calls the functions above.
        public void updateWatchValues()
        {
            // The arrays are created only on the first run, so a thread restarted by writeParam
            // keeps the earlier sizes and last values until new reads overwrite them. For example,
            // 20 discrete outputs give 2 words and 32 slots, while the table only refers to
            // indexes 0 to 19.
            if (vals.Count == 0)
            {
                string[] val0 = new string[totalAnalogOutsWords]; //Analog Outputs
                string[] val1 = new string[totalDiscreteOutsWords*16]; //Discrete Outputs.
                string[] val2 = new string[totalAnalogRetentiveWords]; //Retentive Inputs 
                string[] val3 = new string[totalDiscreteRetentiveWords * 16]; //Retentive Discrete Inputs
                string[] val4 = new string[totalAnalogRetentiveVolatileWords]; //RetentiveVolatileInputs 
                string[] val5 = new string[totalDiscreteRetentiveVolatileWords * 16]; //RetentiveVolatile Discrete Inputs

                vals.Add(0, val0);
                vals.Add(1, val1);
                vals.Add(2, val2);
                vals.Add(3, val3);
                vals.Add(4, val4);
                vals.Add(5, val5);
            }
            // Up to 10 back-to-back failures, 200 ms apart (about 2 s), are let
            // through before the display is marked as lost. A successful pass resets the count.
            int readErr = 10;
            // The loop is ended by Thread.Abort. A successful pass queues the display update and
            // goes straight into the next read without any pause.
            while (continueReading)
            {
                try
                {
                    //All Analog Output
                    if (totalAnalogOutsWords > 0)
                    {
                        // One register per analog output is requested, so the count equals the
                        // length of vals[0] and index k lines up with the "0.k" addresses.
                        ushort[] tempAnalog = Conn.ReadRegs(1001, totalAnalogOutsWords);
                        for (int k = 0; k < tempAnalog.Length; k++)
                        {
                            //Make sure k is lined up with the array index of the stored names
                            if (vals.ContainsKey(0))
                            {
                                // Stored as the unsigned word in decimal; signed display is left
                                // to writeWatchValues.
                                vals[0][k] = tempAnalog[k].ToString();
                            }
                        }
                    }
                    //All Discrete Output
                    if (totalDiscreteOuts > 0)
                    {
                        // Reads one word per 16 discrete outputs. CvtUInt16ToByte2 then splits
                        // each word into the two bytes handled by the loops below.
                        ushort[] tempDiscrete = Conn.ReadRegs(1577, totalDiscreteOutsWords);
                        for (int j = 0; j < tempDiscrete.Length; j++)
                        {
                            byte[] bytesToProcess = BelviLia.Helper.CvtUInt16ToByte2(tempDiscrete[j]);
                            for (int k = 0; k < 8; k++)
                            {
                                int bit = (1 << k);
                                int value = (bytesToProcess[0] & bit) > 0 ? 1 : 0;
                                if (vals.ContainsKey(1))
                                {
                                    // Within each polled discrete word, the high byte (index 0)
                                    // fills slots j*16+8..j*16+15 and the low byte fills
                                    // j*16..j*16+7, so bit k of the low byte of word 0 lands in
                                    // slot k.
                                    vals[1][j * 16 + 8 + k] = value.ToString();
                                }
                            }
                            // For example, if byte index 1 of word j = 1 is 0x05, bits 0 and 2 are
                            // set, so slots 16 and 18 become "1" and slots 17 and 19 to 23 become
                            // "0".
                            for (int k = 0; k < 8; k++)
                            {
                                int bit = (1 << k);
                                int value = (bytesToProcess[1] & bit) > 0 ? 1 : 0;
                                if (vals.ContainsKey(1))
                                {
                                    vals[1][j * 16 + k] = value.ToString();
                                }
                            }
                        }
                    }
                    //All Retentive Analog Input
                    if (totalAnalogRetentiveWords > 0)
                    {
                        // Same scheme as the analog outputs, filling vals[2] for the "2.k"
                        // addresses. writeToArrayLocation writes to the same base register, so a
                        // written value shows up on the next poll.
                        ushort[] tempAnalog = Conn.ReadRegs(1257, totalAnalogRetentiveWords);
                        for (int k = 0; k < tempAnalog.Length; k++)
                        {
                            //Make sure k is lined up with the array index of the stored names
                            if (vals.ContainsKey(2))
                            {
                                vals[2][k] = tempAnalog[k].ToString();
                            }
                        }
                    }
                    //All Retentive Discrete
                    if (totalDiscreteRetentive > 0)
                    {
                        // Same bit unpacking as the discrete outputs, filling vals[3] for the
                        // "3.k" addresses.
                        ushort[] tempDiscrete = Conn.ReadRegs(1641, totalDiscreteRetentiveWords);
                        for (int j = 0; j < tempDiscrete.Length; j++)
                        {
                            byte[] bytesToProcess = BelviLia.Helper.CvtUInt16ToByte2(tempDiscrete[j]);
                            for (int k = 0; k < 8; k++)
                            {
                                int bit = (1 << k);
                                int value = (bytesToProcess[0] & bit) > 0 ? 1 : 0;
                                if (vals.ContainsKey(3))
                                {
                                    vals[3][j * 16 + 8 + k] = value.ToString();
                                }
                            }
                            for (int k = 0; k < 8; k++)
                            {
                                int bit = (1 << k);
                                int value = (bytesToProcess[1] & bit) > 0 ? 1 : 0;
                                if (vals.ContainsKey(3))
                                {
                                    vals[3][j * 16 + k] = value.ToString();
                                }
                            }
                        }
                    }
                    //All Retentive Volatile Analog Input
                    if (totalAnalogRetentiveVolatileWords > 0)
                    {
                        // Fills vals[4] for the "4.k" addresses. writeToArrayLocation writes group
                        // 4 to the same base register it is read from here.
                        ushort[] tempAnalog = Conn.ReadRegs(1513, totalAnalogRetentiveVolatileWords);
                        for (int k = 0; k < tempAnalog.Length; k++)
                        {
                            //Make sure k is lined up with the array index of the stored names
                            if (vals.ContainsKey(4))
                            {
                                vals[4][k] = tempAnalog[k].ToString();
                            }
                        }
                    }
                    //All Retentive Volatile Discrete
                    if (totalDiscreteRetentiveVolatile > 0)
                    {
                        // Fills vals[5] for the "5.k" addresses, one word per 16 volatile discrete
                        // parameters.
                        ushort[] tempDiscrete = Conn.ReadRegs(1705, totalDiscreteRetentiveVolatileWords);
                        for (int j = 0; j < tempDiscrete.Length; j++)
                        {
                            byte[] bytesToProcess = BelviLia.Helper.CvtUInt16ToByte2(tempDiscrete[j]);
                            for (int k = 0; k < 8; k++)
                            {
                                int bit = (1 << k);
                                int value = (bytesToProcess[0] & bit) > 0 ? 1 : 0;
                                if (vals.ContainsKey(5))
                                {
                                    // As in the loops above, the high byte fills j*16+8..15,
                                    // the slots the "5." indexes were given for bits 8..15.
                                    vals[5][j * 16 + 8 + k] = value.ToString();
                                }
                            }
                            for (int k = 0; k < 8; k++)
                            {
                                int bit = (1 << k);
                                int value = (bytesToProcess[1] & bit) > 0 ? 1 : 0;
                                if (vals.ContainsKey(5))
                                {
                                    vals[5][j * 16 + k] = value.ToString();
                                }
                            }
                        }
                    }
                    if (isCanvas)
                    {
                        // BeginInvoke only queues writeWatchValues and returns at once, so polling
                        // keeps going while the UI applies the values.
                        Display.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ReadWatchValues(writeWatchValues)); 
                    }
                    else
                    {
                        EditPage.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ReadWatchValues(writeWatchValues)); 
                    }
                    // A full pass with no exception restores the retry budget, so only consecutive
                    // failures lead to the lost mark.
                    readErr = 10;
                }
                catch (Exception e)
                {
                    // Every failure except an abort request is counted, and polled again after a
                    // pause until the count runs out.
                    if (!(e is ThreadAbortException))
                    {
                        // For example, ten failures in a row each take one from readErr and sleep
                        // 200 ms. The eleventh finds readErr at 0 and queues writeCommLostValues
                        // without pausing, and it keeps doing so on each failure until that call
                        // aborts the thread.
                        if (readErr > 0)
                        {
                            readErr--;
                            Thread.Sleep(200);
                        }
                        else
                        {
                            if (isCanvas)
                            {
                                Display.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ReadWatchValues(writeCommLostValues));
                            }
                            else
                            {
                                EditPage.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ReadWatchValues(writeCommLostValues));
                            }
                        }
                    }
                }
                
            }
            
        }

        /// <summary>
        /// Stops polling, resets the connection, and writes value to every address in the table
        /// whose pin name equals inpOup on the designer item holding item. Polling restarts whether
        /// or not the write worked.
        /// </summary>
        public void writeParam(VisualBlock item, String inpOup, String value)
        {
            // Abort does not wait for the polling thread to finish. The pause gives the loop time
            // to stop before the connection it uses is closed and reopened.
            theThread.Abort();
            Thread.Sleep(500);
            try
            {
                // Closing and reopening gives the writes a fresh connection after the aborted
                // thread may have been in the middle of a read.
                Conn.tempClose();
                Conn.open();
                foreach (DesignerItem thatItem in InOuttoAddressTable.Keys)
                {
                    // The direct cast throws InvalidCastException if an item's Content is not a
                    // VisualBlock, unlike the as-cast used in the display code.
                    VisualBlock block = (VisualBlock)thatItem.Content;
                    if (item == block)
                    {
                        for (int k = 0; k < InOuttoAddressTable[thatItem].Count; k += 2)
                        {
                            string displayName = InOuttoAddressTable[thatItem][k];
                            string[] whereToLook = InOuttoAddressTable[thatItem][k + 1].Split('.');

                            // Output addresses ("0." and "1.") can match here as well;
                            // writeToArrayLocation has no case for them, so nothing is written for
                            // them.
                            if (inpOup != null && inpOup == displayName)
                            {
                                writeToArrayLocation(whereToLook, value);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Polling always restarts here. If a write threw, the exception still passes to
                // the caller after the new thread starts, and the vals arrays are reused as they
                // are.
                var ts = new ThreadStart(updateWatchValues);
                theThread = new Thread(ts);
                theThread.Start();
            }

        }

        /// <summary>
        /// location is a "group.index" address already split on '.'. Only the retained groups 2 to
        /// 5 are written; groups 0 and 1 match no case and the call does nothing.
        /// </summary>
        public void writeToArrayLocation(string[] location, string value)
        {
            
            switch (location[0])
            {
                case "2":
                    //Write to register
                    ushort write2 = Convert.ToInt32(value) < 0 ? (ushort)Convert.ToInt16(value) : Convert.ToUInt16(value);
                    // For example, the address "2.4" writes register 1261.
                    Conn.WriteParamReg(1257 + Convert.ToInt16(location[1]), write2);
                    break;
                case "3":
                    //Write to coil
                    ushort write3 = (ushort)Convert.ToInt16(value);
                    // The coil base used here differs from the base the polling loop reads group 3
                    // from.
                    Conn.WriteParamCoil(2025 + Convert.ToInt16(location[1]), write3);
                    break;
                case "4":
                    //Write to register
                    ushort write4 = Convert.ToInt32(value) < 0 ? (ushort)Convert.ToInt16(value) : Convert.ToUInt16(value);
                    Conn.WriteParamReg(1513 + Convert.ToInt16(location[1]), write4);
                    break;
                case "5":
                    //Write to coil
                    ushort write5 = (ushort)Convert.ToInt16(value);
                    // For example, "5.3" writes coil 3052.
                    Conn.WriteParamCoil(3049 + Convert.ToInt16(location[1]), write5);
                    break;
            }
        }
    }
}

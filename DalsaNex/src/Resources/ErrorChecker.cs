/*
 * Validates a block configuration spread over nodes and canvas pages, collecting problems as name
 * and message pairs in one shared log instead of stopping at the first. The checks cover block
 * counts and numbers, input min and max ranges, tag name syntax and uniqueness, cross-node input
 * wiring, old-firmware storage limits and configuration ID changes. Each check appends to that log
 * and returns its own pass flag or code. Callers run one or more checks, then call CheckStatus for
 * a silent pass or fail, or CheckReport to show the log in a window. The log persists across
 * checks until clrLog replaces it, so a reused instance mixes results from separate runs unless
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace DalsaNex.Resources
{
    public class ErrorChecker
    {
        /// <summary>
        /// Each entry is a two-element array holding a name and a message, added by addError and
        /// read by CheckReport and CheckStatus; a non-empty log means some check failed.
        /// </summary>
        private List<string[]> errorLog;

        /// <summary>
        /// Keyed by node number; the checks read pages, block lists and block counters from these
        /// nodes, and globalIDCheck uses only the count.
        /// </summary>
        private Dictionary<int, Node> Nodes;

        /// <summary>
        /// Holds the used register and coil tables that TagNameCheck scans for tags sharing a name.
        /// </summary>
        private ModbusList ListToCheck;

        /// <summary>
        /// Keeps the given dictionary itself, not a copy, so changes made to the nodes after
        /// construction are seen by later checks; the log starts empty.
        /// </summary>
        public ErrorChecker(Dictionary<int, Node> nodestoCheck, ModbusList list)
        {
            errorLog = new List<string[]> { };
            Nodes = nodestoCheck;
            ListToCheck = list;
        }

        /// <summary>
        /// Replaces the log with an empty one; without this, entries from earlier checks on this
        /// instance stay and make CheckStatus and CheckReport fail.
        /// </summary>
        public void clrLog()
        {
            errorLog = new List<string[]> { };
        }

        /// <summary>
        /// Shows a modal warning about running under firmware below 5. openCheck calls it at most
        /// once per call, through its firmwareWarningPending flag.
        /// </summary>
        public void showOldFirmwareWarning()
        {
            // MessageBox.Show is modal and returns only after OK, so whichever openCheck pass
            // called this waits here before logging its error.
            MessageBox.Show("THIS CONFIG WILL NOT RUN CORRECTLY WITH FIRMWARE VERSION 4 OR LOWER :\n\n" +
                "1) The MIRINIA Controller firmware MUST be running version 5 (or higher)\n\n" +
                "2) This file MUST be Converted to firmware version 5 and saved\n\n" +
                "3) Write the upgraded config to the MIRINIA\n\n" +
                "4) You WILL NOT be able to write this file to an MIRINIA with firmware less than 5\n\n" +
                "5) Run error check for details", "COMPATABILITY ERROR", MessageBoxButton.OK, MessageBoxImage.Hand);
            
        }

        /// <summary>
        /// Every check reports through here; the name becomes the first field and the message the
        /// second, later joined with " : " by CheckReport.
        /// </summary>
        public void addError(string name, string message)
        {
            string[] errorLog_entry = new string[2] { name, message };
            errorLog.Add(errorLog_entry);
        }

        /// <summary>
        /// Fails and logs one error when the old and new global ID differ and more than one node
        /// exists, so a single-node net passes even after an ID change. comp picks the
        /// CompareVariables set instead of GlobalVariables. Returns true when nothing was logged by
        /// this call.
        /// </summary>
        public bool globalIDCheck(bool showError, bool comp)
        {
            bool returnVal = true;
            if (comp)
            {
                if ((BelviLia.CompareVariables.oldglobalID != BelviLia.CompareVariables.newglobalID) && (Nodes.Count > 1))
                {
                    returnVal = false;
                    addError("ConfigID Changed", "The Node Net has changed, all Nodes must be reloaded in order to communicate properly.");
                }
            }
            else
            {
                if ((BelviLia.GlobalVariables.oldglobalID != BelviLia.GlobalVariables.newglobalID) && (Nodes.Count > 1))
                {
                    returnVal = false;
                    addError("ConfigID Changed", "The Node Net has changed, all Nodes must be reloaded in order to communicate properly.");
                }
            }
            return returnVal;
        }    

        /// <summary>
        /// Checks each node through its numberedDesignerItemList instead of its canvas pages, so
        /// that list must already be filled for every node. Returns 1 when every item passed and 0
        /// once any check failed; unlike preWriteErrorCheck it never returns 2 and runs no
        /// blockChecker wiring or numbering tests.
        /// </summary>
        public int preWriteErrorCheckRead(bool renumberBlocks)
        {
            int returnVal = 1;
            int blockQuantity;
            foreach (int nodeNum in Nodes.Keys)
            {
                // The count restarts for each node, so the block limit applies to each node on its
                // own.
                blockQuantity = 0;
                foreach (DesignerItem item in Nodes[nodeNum].blockNum.numberedDesignerItemList.Values)
                {
                    if (item.itemType == "Block") blockQuantity++;
                    // The count is tested after every item, so the error fires when the count
                    // first goes over the limit, and the break skips the node's remaining items,
                    // including their range and tag checks. Example: with a limit of 3, the fourth
                    // Block item logs the error and ends that node's loop.
                    if (blockQuantity > BelviLia.CompareVariables.MAX_NUM_BLOCKS)
                    {
                        returnVal = 0;
                        addError("Too many blocks", "Node " + nodeNum + " has more than " + BelviLia.GlobalVariables.MAX_NUM_BLOCKS + " blocks");
                        break;
                    }
                    else if (item.itemType == "Block")
                    {
                        // A range failure only lowers the result to 0; the messages were already
                        // logged inside minMaxChecknoC.
                        if (!minMaxChecknoC(item, nodeNum)) returnVal = 0;
                    }
                    else if ((item.itemType == "DataTagFlag") && (!TagNameCheck(item))) returnVal = 0;
                    else if ((item.itemType == "AlarmTagFlag") && (!TagNameCheck(item))) returnVal = 0;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Converts each input's Value, Max1 and Min1 to int and tests the value against both
        /// bounds. Example: Value 120 with Max1 100 and Min1 0 logs one out-of-range error; Value
        /// 50 logs nothing. Messages name the node and block but no page. Returns false if any
        /// input failed.
        /// </summary>
        private bool minMaxChecknoC(DesignerItem thisItem, int thisNodeNum)
        {
            bool returnVal = true;
            // Callers pass only items whose itemType is Block, whose Content is cast here to
            // VisualBlock.
            VisualBlock thisBlock = (VisualBlock)thisItem.Content;
            int inputValue, maxRangeValue, minRangeValue;
            foreach (BelviLia.Input input in thisBlock.Inputs)
            {
                // Any exception from converting any of the three fields lands in the catch below,
                // so one bad field marks the whole input invalid and skips its range tests.
                try
                {
                    inputValue = Convert.ToInt32(input.Value);
                    maxRangeValue = Convert.ToInt32(input.Max1);
                    minRangeValue = Convert.ToInt32(input.Min1);
                    // The two bounds are tested separately, so when Min1 is above Max1 a single
                    // value can log two errors for one input.
                    if (inputValue > maxRangeValue)
                    {
                        addError("Min-Max out of Range", "The value for the Input : " + input.DisplayName + " in " + thisBlock.DisplayName +
                            " Block : " + thisBlock.blockNumber + " of Node " + thisNodeNum + " is outside of it's Min - Max range.");
                        returnVal = false;
                    }
                    if (inputValue < minRangeValue)
                    {
                        addError("Min-Max out of Range", "The value for the Input : " + input.DisplayName + " in " + thisBlock.DisplayName +
                            " Block : " + thisBlock.blockNumber + " of Node " + thisNodeNum + " is outside of it's Min - Max range.");
                        returnVal = false;
                    }
                }
                catch (Exception)
                {
                    addError("Min-Max out of Range", "The value for the Input : " + input.DisplayName + " in " + thisBlock.DisplayName +
                            " Block : " + thisBlock.blockNumber + " of Node " + thisNodeNum + " is invalid.");
                    returnVal = false;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Walks every node, every canvas page and every DesignerItem on it, counting blocks per
        /// node and running range, block and tag checks. Returns 1 when clean, 0 for a failed
        /// range, tag, wiring or block-limit check, and 2 when blockChecker found a block number
        /// above the maximum. The result is whatever the last failing item set, so a 0 from one
        /// item can be replaced by a later 2, or the reverse. renumberBlocks is passed on, letting
        /// blockChecker change block numbers in place.
        /// </summary>
        public int preWriteErrorCheck(bool renumberBlocks)
        {
            int returnVal = 1;
            int blockQuantity;
            DesignerCanvas dc;
            foreach (int nodeNum in Nodes.Keys)
            {
                // The count is per node and runs across all of that node's pages.
                blockQuantity = 0;
                foreach (int canvasNum in Nodes[nodeNum].NodePages.Keys)
                {
                    foreach (DesignerItem item in Nodes[nodeNum].NodePages[canvasNum].Children.OfType<DesignerItem>())
                    {
                        if (item.itemType == "Block") blockQuantity++;
                        // The break leaves only the current page's item loop; blockQuantity keeps
                        // its value, so the next page of the same node logs the limit error again
                        // at its first item.
                        if (blockQuantity > BelviLia.GlobalVariables.MAX_NUM_BLOCKS)
                        {
                            returnVal = 0;
                            addError("Too many blocks", "Node " + nodeNum + " has more than " + BelviLia.GlobalVariables.MAX_NUM_BLOCKS + " blocks");
                            break;
                        }
                        else
                        {
                            // dc is the page that holds item; blockChecker uses it to find the
                            // item's connectors and its node number.
                            dc = Nodes[nodeNum].NodePages[canvasNum];
                            // Tag flags whose dt or at is still null are skipped in the branches
                            // below, since TagNameCheck reads that tag's Name.
                            if (item.itemType == "Block")
                            {
                                if (!minMaxCheck(item, nodeNum, canvasNum)) returnVal = 0;
                                // blockChecker returns 1, 0 or 2; any value other than 1
                                // overwrites returnVal as it stands.
                                int blockResult = blockChecker(dc, item, Nodes[nodeNum].blockNum, renumberBlocks);
                                if (blockResult != 1)
                                    returnVal = blockResult;
                            }
                            else if ((item.itemType == "DataTagFlag") && (item.dt != null) && (!TagNameCheck(item))) returnVal = 0;
                            else if ((item.itemType == "AlarmTagFlag") && (item.at != null) && (!TagNameCheck(item))) returnVal = 0;
                        }
                    }
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Builds one text with each log entry as "name : message" between newlines, ending with a
        /// save question answered by the errorScreen buttons. Example: the entry {"Too many
        /// blocks", "Node 2 has more than ..."} appears as "Too many blocks : Node 2 has more than
        /// ...". Show opens the window without waiting, so this returns false at once while it
        /// stays open. An empty log shows nothing and returns true; the log is not cleared here.
        /// </summary>
        public bool CheckReport()
        {
            bool returnBool = true;
            if (errorLog.Count > 0)
            {
                returnBool = false;
                string Report = "Error Report :";
                foreach (string[] report in errorLog)
                {
                    Report += "\n";
                    Report += string.Join(" : ", report);
                    Report += "\n";
                }
                Report += "\n\nWould you like to save this Error Report";
                errorScreen errrep = new errorScreen(Report);
                errrep.Show();
            }
            return returnBool;
        }

        /// <summary>
        /// Gives the same pass or fail as CheckReport without opening a window: true only when the
        /// log is empty, which includes entries left from earlier checks unless clrLog ran.
        /// </summary>
        public bool CheckStatus()
        {
            bool returnBool = true;
            if (errorLog.Count > 0)
            {
                returnBool = false;
            }
            return returnBool;
        }

        /// <summary>
        /// Applies the limits of firmware below 5 to one node. The first pass reads the firmware
        /// version from CompareVariables when comp is true, otherwise from GlobalVariables. The
        /// region below repeats the same storage and COUNT/DTTO tests against
        /// SelectedConnection.FirmVer, only when the first pass logged nothing. specialerror
        /// decides whether the warning dialog appears; errors are logged either way. Returns false
        /// if any test here failed.
        /// </summary>
        public bool openCheck(Node currentNode, BelviLia.MIRINIAConnection SelectedConnection, bool comp, bool specialerror)
        {
            bool returnBool = true;
            // When true, the warning dialog may still be shown. Once showOldFirmwareWarning has
            // run it is set false, so the dialog appears at most once per call even when several
            // checks fail.
            bool firmwareWarningPending = true;

            if (comp)
            {
                if (BelviLia.CompareVariables.FIRMWARE_MAJOR_VERSION < 5)
                {
                    // A storage total above MAX_BLOCK_STORAGE logs one error per pass; the node's
                    // blocks are still checked for COUNT/DTTO conflicts afterwards.
                    if (currentNode.BlockStorageTotal > BelviLia.CompareVariables.MAX_BLOCK_STORAGE)
                    {
                        if (specialerror)
                        {
                            if (firmwareWarningPending)
                            {
                                showOldFirmwareWarning();
                                firmwareWarningPending = false;
                            }
                        }
                        addError("BlockStorageOutOfRange", "Firmware below firmware 5 only has 256 units of block storage, you will not be able to write this config.  You must upgrade to firmware 5 for more storage.");
                        returnBool = false;
                    }

                    // The loop below reads numberedVisualBlockList, which this call rebuilds from
                    // the node and the compare set's loaded items, so it must run first.
                    currentNode.blockNum.makenumberedBlockLists(currentNode, BelviLia.CompareVariables.LoadedItemSet);
                    // Collects COUNT and DTTO blocks under their keys in the numbered list; those
                    // keys are unique, so Add cannot collide.
                    Dictionary<int, VisualBlock> DTTOs = new Dictionary<int, VisualBlock>();
                    foreach (KeyValuePair<int, VisualBlock> numItem in currentNode.blockNum.numberedVisualBlockList)
                    {
                        if (numItem.Value.DisplayName == "COUNT")
                        {
                            DTTOs.Add(numItem.Key, numItem.Value);
                        }
                        if (numItem.Value.DisplayName == "DTTO")
                        {
                            DTTOs.Add(numItem.Key, numItem.Value);
                        }
                    }
                    bool noConflictYet = true;
                    if (DTTOs.Count > 0)
                    {
                        foreach (int blockNum in DTTOs.Keys)
                        {
                            // A conflict is a COUNT or DTTO block whose next key holds a block
                            // with storage. Example: COUNT at key 10 and a block at key 11 with
                            // blockStorage 2 log a conflict naming both; if key 11 is absent or
                            // its storage is 0, nothing is logged.
                            if (currentNode.blockNum.numberedVisualBlockList.ContainsKey(blockNum + 1))
                            {
                                if (currentNode.blockNum.numberedVisualBlockList[blockNum + 1].blockStorage > 0)
                                {
                                    // noConflictYet only limits how often the warning dialog is offered.
                                    // Every conflicting pair is still logged.
                                    if (noConflictYet)
                                    {
                                        noConflictYet = false;
                                        if (specialerror)
                                        {
                                            if (firmwareWarningPending)
                                            {
                                                showOldFirmwareWarning();
                                                firmwareWarningPending = false;
                                            }
                                        }
                                    }
                                    addError("BlockStorageOutOfRange", "Block " + DTTOs[blockNum].blockNumber + ":" + DTTOs[blockNum].DisplayName + " is interfering with Block "
                                        + currentNode.blockNum.numberedVisualBlockList[blockNum + 1].blockNumber + ":"
                                        + currentNode.blockNum.numberedVisualBlockList[blockNum + 1].DisplayName + ".  Convert to Firmware version 5.");
                                    returnBool = false;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Same tests as the branch above, using GlobalVariables for the firmware version,
                // storage limit and loaded item set.
                if (BelviLia.GlobalVariables.FIRMWARE_MAJOR_VERSION < 5)
                {
                    if (currentNode.BlockStorageTotal > BelviLia.GlobalVariables.MAX_BLOCK_STORAGE)
                    {
                        if (specialerror)
                        {
                            if (firmwareWarningPending)
                            {
                                showOldFirmwareWarning();
                                firmwareWarningPending = false;
                            }
                        }
                        addError("BlockStorageOutOfRange", "Firmware below firmware 5 only has 256 units of block storage, you will not be able to write this config.  You must upgrade to firmware 5 for more storage.");
                        returnBool = false;
                    }
                    currentNode.blockNum.makenumberedBlockLists(currentNode, BelviLia.GlobalVariables.LoadedItemSet);
                    Dictionary<int, VisualBlock> DTTOs = new Dictionary<int, VisualBlock>();
                    foreach (KeyValuePair<int, VisualBlock> numItem in currentNode.blockNum.numberedVisualBlockList)
                    {
                        if (numItem.Value.DisplayName == "COUNT")
                        {
                            DTTOs.Add(numItem.Key, numItem.Value);
                        }
                        if (numItem.Value.DisplayName == "DTTO")
                        {
                            DTTOs.Add(numItem.Key, numItem.Value);
                        }
                    }
                    bool noConflictYet = true;
                    if (DTTOs.Count > 0)
                    {
                        foreach (int blockNum in DTTOs.Keys)
                        {
                            if (currentNode.blockNum.numberedVisualBlockList.ContainsKey(blockNum + 1))
                            {
                                if (currentNode.blockNum.numberedVisualBlockList[blockNum + 1].blockStorage > 0)
                                {
                                    if (noConflictYet)
                                    {
                                        noConflictYet = false;
                                        if (specialerror)
                                        {
                                            if (firmwareWarningPending)
                                            {
                                                showOldFirmwareWarning();
                                                firmwareWarningPending = false;
                                            }
                                        }
                                    }
                                    addError("BlockStorageOutOfRange", "Block " + DTTOs[blockNum].blockNumber + ":" + DTTOs[blockNum].DisplayName + " is interfering with Block "
                                        + currentNode.blockNum.numberedVisualBlockList[blockNum + 1].blockNumber + ":"
                                        + currentNode.blockNum.numberedVisualBlockList[blockNum + 1].DisplayName + ".  Convert to Firmware version 5.");
                                    returnBool = false;
                                }
                            }
                        }
                    }
                }
            }



            #region new stuff
            // Runs only when nothing above failed and a connection exists, so the connected
            // device's firmware is checked only for a node that passed the first pass; comp still
            // picks which limit and item set apply.
            if (returnBool && SelectedConnection != null)
            {
                if (SelectedConnection.FirmVer < 5)
                {
                    if (comp)
                    {
                        if (currentNode.BlockStorageTotal > BelviLia.CompareVariables.MAX_BLOCK_STORAGE)
                        {
                            if (specialerror)
                            {
                                if (firmwareWarningPending)
                                {
                                    showOldFirmwareWarning();
                                    firmwareWarningPending = false;
                                }
                            }
                            addError("BlockStorageOutOfRange", "Firmware below firmware 5 only has 256 units of block storage, you will not be able to write this config.  You must upgrade to firmware 5 for more storage.");
                            returnBool = false;
                        }
                    }
                    else
                    {
                        if (currentNode.BlockStorageTotal > BelviLia.GlobalVariables.MAX_BLOCK_STORAGE)
                        {
                            if (specialerror)
                            {
                                if (firmwareWarningPending)
                                {
                                    showOldFirmwareWarning();
                                    firmwareWarningPending = false;
                                }
                            }
                            addError("BlockStorageOutOfRange", "Firmware below firmware 5 only has 256 units of block storage, you will not be able to write this config.  You must upgrade to firmware 5 for more storage.");
                            returnBool = false;
                        }
                    }

                        // The numbered lists are rebuilt here because the first pass skips
                        // building them when its own firmware version is 5 or higher, so this pass
                        // stands on its own.
                        if (comp)
                        {
                            currentNode.blockNum.makenumberedBlockLists(currentNode, BelviLia.CompareVariables.LoadedItemSet);
                        }
                        else
                        {
                            currentNode.blockNum.makenumberedBlockLists(currentNode, BelviLia.GlobalVariables.LoadedItemSet);
                        }
                        Dictionary<int, VisualBlock> DTTOs = new Dictionary<int, VisualBlock>();
                        foreach (KeyValuePair<int, VisualBlock> numItem in currentNode.blockNum.numberedVisualBlockList)
                        {
                            if (numItem.Value.DisplayName == "COUNT")
                            {
                                DTTOs.Add(numItem.Key, numItem.Value);
                            }
                            if (numItem.Value.DisplayName == "DTTO")
                            {
                                DTTOs.Add(numItem.Key, numItem.Value);
                            }
                        }
                        // Starts fresh for this pass, so the dialog can be offered here only if no
                        // earlier pass showed it, as firmwareWarningPending still decides.
                        bool noConflictYet = true;
                        if (DTTOs.Count > 0)
                        {
                            foreach (int blockNum in DTTOs.Keys)
                            {
                                if (currentNode.blockNum.numberedVisualBlockList.ContainsKey(blockNum + 1))
                                {
                                    if (currentNode.blockNum.numberedVisualBlockList[blockNum + 1].blockStorage > 0)
                                    {
                                        if (noConflictYet)
                                        {
                                            noConflictYet = false;
                                            if (specialerror)
                                            {
                                                if (firmwareWarningPending)
                                                {
                                                    showOldFirmwareWarning();
                                                    firmwareWarningPending = false;
                                                }
                                            }
                                        }
                                        addError("BlockStorageOutOfRange", "Block " + DTTOs[blockNum].blockNumber + ":" + DTTOs[blockNum].DisplayName + " is interfering with Block "
                                            + currentNode.blockNum.numberedVisualBlockList[blockNum + 1].blockNumber + ":"
                                            + currentNode.blockNum.numberedVisualBlockList[blockNum + 1].DisplayName + ".  Convert to Firmware version 5.");
                                        returnBool = false;
                                    }
                                }
                            }
                        }
                }
            }
            #endregion
            return returnBool;
        }

        /// <summary>
        /// Same tests as minMaxChecknoC, with the page number added to each message so the block
        /// can be found on its canvas.
        /// </summary>
        private bool minMaxCheck(DesignerItem thisItem, int thisNodeNum, int thisCanvasNum)
        {
            bool returnVal = true;
            VisualBlock thisBlock = (VisualBlock)thisItem.Content;
            int inputValue, maxRangeValue, minRangeValue;
            foreach (BelviLia.Input input in thisBlock.Inputs)
            {
                try
                {
                    inputValue = Convert.ToInt32(input.Value);
                    maxRangeValue = Convert.ToInt32(input.Max1);
                    minRangeValue = Convert.ToInt32(input.Min1);
                    if (inputValue > maxRangeValue)
                    {
                        addError("Min-Max out of Range", "The value for the Input : " + input.DisplayName + " in " + thisBlock.DisplayName +
                            " Block : " + thisBlock.blockNumber + " of Node " + thisNodeNum + ", Page " + thisCanvasNum + " is outside of it's Min - Max range.");
                        returnVal = false;
                    }
                    if (inputValue < minRangeValue)
                    {
                        addError("Min-Max out of Range", "The value for the Input : " + input.DisplayName + " in " + thisBlock.DisplayName +
                            " Block : " + thisBlock.blockNumber + " of Node " + thisNodeNum + ", Page " + thisCanvasNum + " is outside of it's Min - Max range.");
                        returnVal = false;
                    }
                }
                catch (Exception)
                {
                    addError("Min-Max out of Range", "The value for the Input : " + input.DisplayName + " in " + thisBlock.DisplayName +
                            " Block : " + thisBlock.blockNumber + " of Node " + thisNodeNum + ", Page " + thisCanvasNum + " is invalid.");
                    returnVal = false;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Returns 1 when the block passes or item is not a Block, 2 when its number is above
        /// MAX_NUM_BLOCKS, and 0 when NNDIN or NNAIN wiring fails; a later 0 replaces an earlier 2.
        /// May renumber the block and update bnumList.OccupiedBlocks.
        /// </summary>
        private int blockChecker(DesignerCanvas dc, DesignerItem item, DalsaNex.OutBuffer.BlockNumberList bnumList, bool renumberBlocks)
        {
            int returnVal = 1;
            if (item.itemType == "Block")
            {
                VisualBlock thisBlock = item.Content as VisualBlock;
                // Only numbers strictly above the limit are caught; a number equal to
                // MAX_NUM_BLOCKS passes.
                if (thisBlock.blockNumber > BelviLia.GlobalVariables.MAX_NUM_BLOCKS)
                {
                    returnVal = 2;
                    addError("Exceeding Max Block Number", "Block Number " + thisBlock.blockNumber + " on Node " + dc.Node + " exceeds the max block number " + BelviLia.GlobalVariables.MAX_NUM_BLOCKS);
                    // Takes the lowest free number from 0 to MAX_NUM_BLOCKS - 1 and moves the
                    // occupied entry with it. Example: with 0 and 1 occupied and 2 free, the block
                    // becomes 2, 2 is added and the old number removed. If every number is taken
                    // the block keeps its number. The result stays 2 even after a renumber, which
                    // also logs a second entry naming the new number.
                    if (renumberBlocks)
                    {
                        for (int i = 0; i < BelviLia.GlobalVariables.MAX_NUM_BLOCKS; i++)
                        {
                            if (!bnumList.OccupiedBlocks.Contains(i))
                            {
                                int oldBlockNumber = thisBlock.blockNumber;
                                thisBlock.blockNumber = i;
                                thisBlock.changeTextBlock();
                                bnumList.OccupiedBlocks.Add(i);
                                bnumList.OccupiedBlocks.Remove(oldBlockNumber);
                                item.Content = thisBlock;
                                addError("Exceeding Max Block Number", "Changed Block Number " + oldBlockNumber + " on Node " + dc.Node + " to " + i);
                                break;
                            }
                        }
                    }
                }
                // An NNDIN block must take its input from another node through an off-page
                // connector. Every connection into the bInNNDINInput input is traced back to its
                // real source; no such connection logs a missing-source error, and an off-page
                // connector whose far end sits on the same node logs another.
                if (thisBlock.DisplayName == "NNDIN")
                {
                    List<Connector> designerItemConnectors = new List<Connector>();
                    dc.GetConnectors(item, designerItemConnectors);
                    bool review = false;
                    foreach (Connector connector in designerItemConnectors)
                    {
                        foreach (Connection connection in connector.Connections)
                        {
                            if (connection.Input != null)
                            {
                                if (connection.Input.Name == "bInNNDINInput")
                                {
                                    review = true;
                                    DesignerItem offsheetItem;
                                    // A source with no parent item is a junction; branchConnection
                                    // links are followed back until a source with a parent item is
                                    // found, which is the item feeding the junction chain.
                                    if (connection.Source.ParentDesignerItem == null)
                                    {
                                        // go through all connections on junction until this is reached
                                        Connection junction = connection.Source.branchConnection;
                                        if (junction.Source.ParentDesignerItem == null)
                                        {
                                            do
                                            {
                                                junction = junction.Source.branchConnection;
                                            } while (junction.Source.ParentDesignerItem == null);
                                        }
                                        offsheetItem = junction.Source.ParentDesignerItem;

                                    }
                                    else
                                    {
                                        offsheetItem = connection.Source.ParentDesignerItem;
                                    }
                                    // Sources that are not off-page connectors, or connectors
                                    // whose offscreenBlock has no Source, log nothing here.
                                    if (offsheetItem.itemType == "OffpageConnector")
                                    {
                                        if (offsheetItem.offscreenBlock.Source != null)
                                        {
                                            DesignerCanvas dcOffPage = (DesignerCanvas)offsheetItem.offscreenBlock.Source.Parent;
                                            // The same node number on both ends means the input
                                            // does not cross nodes, which is the error case.
                                            if (dcOffPage.Node == dc.Node)
                                            {
                                                addError("Incomplete NNDIN", "The Input for NNDIN Block " + thisBlock.blockNumber + " on Node " + dc.Node + " must come from another node through an Offpage Connector");
                                                returnVal = 0;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // review stays false only when no connection reaches the input, which is the
                    // missing-source case.
                    if (!review)
                    {
                        addError("Incomplete NNDIN", "NNDIN Block " + thisBlock.blockNumber + " on Node " + dc.Node + " does not have a source for it's Input.  This source must come from another node through an Offpage Connector.");
                        returnVal = 0;
                    }
                }
                else if (thisBlock.DisplayName == "NNAIN")
                {
                    // NNAIN blocks get the same tests as NNDIN above, matched on the bInNNAINInput
                    // input name.
                    List<Connector> designerItemConnectors = new List<Connector>();
                    dc.GetConnectors(item, designerItemConnectors);
                    bool review = false;
                    foreach (Connector connector in designerItemConnectors)
                    {
                        foreach (Connection connection in connector.Connections)
                        {
                            if (connection.Input != null)
                            {
                                if (connection.Input.Name == "bInNNAINInput")
                                {
                                    review = true;
                                    DesignerItem offsheetItem;
                                    if (connection.Source.ParentDesignerItem == null)
                                    {
                                        // go through all connections on junction until this is reached
                                        Connection junction = connection.Source.branchConnection;
                                        if (junction.Source.ParentDesignerItem == null)
                                        {
                                            do
                                            {
                                                junction = junction.Source.branchConnection;
                                            } while (junction.Source.ParentDesignerItem == null);
                                        }
                                        offsheetItem = junction.Source.ParentDesignerItem;

                                    }
                                    else
                                    {
                                        offsheetItem = connection.Source.ParentDesignerItem;
                                    }
                                    if (offsheetItem.itemType == "OffpageConnector")
                                    {
                                        if (offsheetItem.offscreenBlock.Source != null)
                                        {
                                            DesignerCanvas dcOffPage = (DesignerCanvas)offsheetItem.offscreenBlock.Source.Parent;
                                            if (dcOffPage.Node == dc.Node)
                                            {
                                                addError("Incomplete NNAIN", "The Input for NNAIN Block " + thisBlock.blockNumber + " on Node " + dc.Node + " must come from another node through an Offpage Connector");
                                                returnVal = 0;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (!review)
                    {
                        addError("Incomplete NNAIN", "NNAIN Block " + thisBlock.blockNumber + " on Node " + dc.Node + " does not have a source for it's Input.  This source must come from another node through an Offpage Connector.");
                        returnVal = 0;
                    }
                }
            }
            return returnVal;
        }

        private bool connectionChecker(DesignerCanvas dc, Connection conn)
        {
            bool returnVal = true;
            if (conn.Sink.ParentDesignerItem != null)
            {
                DesignerItem sink = conn.Sink.ParentDesignerItem;
                DesignerItem source;
                if (conn.Source.ParentDesignerItem == null)
                {
                    // go through all connections on junction until this is reached
                    Connection junction = conn.Source.branchConnection;
                    if (junction.Source.ParentDesignerItem == null)
                    {
                        do
                        {
                            junction = junction.Source.branchConnection;
                        } while (junction.Source.ParentDesignerItem == null);
                    }
                    source = junction.Source.ParentDesignerItem;

                }
                else
                {
                    source = conn.Source.ParentDesignerItem;
                }

                if (sink.itemType == "Block")
                {
                    VisualBlock thisBlock = sink.Content as VisualBlock;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Rejects names that are too long, start with a digit or a dot, or hold characters other
        /// than word characters, whitespace and dots. An empty string fails the final match because
        /// + needs at least one character, and a null string throws on Length.
        /// </summary>
        public static bool isAlphaNumeric(string strToCheck)
        {
            // Dots are counted as the length lost by removing them, and the length cap is 28 per
            // dot-separated segment over the whole name. Example: "Tank.Level" has one dot, so up
            // to 56 characters in total pass this test.
            int countDots = strToCheck.Length - strToCheck.Replace(".", "").Length;
            if (strToCheck.Length > (28 * (countDots + 1))) return false;
            if (System.Text.RegularExpressions.Regex.IsMatch(strToCheck, "^[0-9]+")) return false;
            if (System.Text.RegularExpressions.Regex.IsMatch(strToCheck, "^[.]+")) return false;
            // In .NET regex, \w matches letters, digits and underscore, including non-ASCII
            // letters.
            Regex rg = new Regex("^[\\w\\s._]+$");
            return rg.IsMatch(strToCheck);
        }

        /// <summary>
        /// Checks the name of a data tag (dt) or alarm tag (at), then scans every used register and
        /// coil for another tag with that name at a different sourceAddress, which excludes the
        /// tag's own entry. Each clash logs its own error, so a name reused at three registers logs
        /// three. A match with the same tag kind is "used more than once"; a match with the other
        /// kind is "used in both". Items of other types return true.
        /// </summary>
        private bool TagNameCheck(DesignerItem item)
        {
            bool returnVal = true;
            DesignerItem tagEntryFlag;
            if (item.itemType == "DataTagFlag")
            {
                tagEntryFlag = item;
                string tagName = tagEntryFlag.dt.Name;
                bool isAlphaNumeric_ = isAlphaNumeric(tagName);
                if (!isAlphaNumeric_)
                {
                    addError("Tag Name Invalid", "Tag Name " + tagEntryFlag.dt.Name + " is invalid.  \n  The max length a name can be is 28 characters imbetween periods. \n  A tag name must start with a letter or an underscore.  \n  A tag name can contain only letters, numbers and the symbols '.' or '_'");
                    returnVal = false;
                }
                foreach (int regNumber in ListToCheck.usedRegs.Keys)
                {
                    // Entries may carry dt, at, both or neither; the null tests skip the missing
                    // side before Name is read.
                    if (ListToCheck.usedRegs[regNumber].dt != null && ListToCheck.usedRegs[regNumber].dt.Name == tagEntryFlag.dt.Name
                        && ListToCheck.usedRegs[regNumber].dt.sourceAddress != tagEntryFlag.dt.sourceAddress)
                    {
                        addError("Tag Name used more than once", "The tag name " + tagEntryFlag.dt.Name + " is used more than once.");
                        returnVal = false;
                    }
                    if (ListToCheck.usedRegs[regNumber].at != null && ListToCheck.usedRegs[regNumber].at.Name == tagEntryFlag.dt.Name
                        && ListToCheck.usedRegs[regNumber].at.sourceAddress != tagEntryFlag.dt.sourceAddress)
                    {
                        addError("Tag Name used more than once", "The tag name " + tagEntryFlag.dt.Name + " is used in both a data tag and an alarm tag.");
                        returnVal = false;
                    }
                }
                foreach (int coilNumber in ListToCheck.usedCoils.Keys)
                {
                    if (ListToCheck.usedCoils[coilNumber].dt != null && ListToCheck.usedCoils[coilNumber].dt.Name == tagEntryFlag.dt.Name
                        && ListToCheck.usedCoils[coilNumber].dt.sourceAddress != tagEntryFlag.dt.sourceAddress)
                    {
                        addError("Tag Name used more than once", "The tag name " + tagEntryFlag.dt.Name + " is used more than once.");
                        returnVal = false;
                    }
                    if (ListToCheck.usedCoils[coilNumber].at != null && ListToCheck.usedCoils[coilNumber].at.Name == tagEntryFlag.dt.Name
                        && ListToCheck.usedCoils[coilNumber].at.sourceAddress != tagEntryFlag.dt.sourceAddress)
                    {
                        addError("Tag Name used more than once", "The tag name " + tagEntryFlag.dt.Name + " is used in both a data tag and an alarm tag.");
                        returnVal = false;
                    }
                }
            }
            else if (item.itemType == "AlarmTagFlag")
            {
                // Mirrors the data tag branch with at as the tag under test, so here a matching dt
                // is the "used in both" case.
                tagEntryFlag = item;
                string tagName = tagEntryFlag.at.Name;
                bool isAlphaNumeric_ = isAlphaNumeric(tagName);
                if (!isAlphaNumeric_)
                {
                    addError("Tag Name Invalid", "Tag Name " + tagEntryFlag.at.Name + " is invalid.  \n  The max length a name can be is 28 characters imbetween periods. \n  A tag name must start with a letter or an underscore.  \n  A tag name can contain only letters, numbers and the symbols '.' or '_'");
                    returnVal = false;
                }
                foreach (int regNumber in ListToCheck.usedRegs.Keys)
                {
                    if (ListToCheck.usedRegs[regNumber].dt != null && ListToCheck.usedRegs[regNumber].dt.Name == tagEntryFlag.at.Name
                        && ListToCheck.usedRegs[regNumber].dt.sourceAddress != tagEntryFlag.at.sourceAddress)
                    {
                        addError("Tag Name used more than once", "The tag name " + tagEntryFlag.at.Name + " is used in both a data tag and an alarm tag.");
                        returnVal = false;
                    }
                    if (ListToCheck.usedRegs[regNumber].at != null && ListToCheck.usedRegs[regNumber].at.Name == tagEntryFlag.at.Name
                        && ListToCheck.usedRegs[regNumber].at.sourceAddress != tagEntryFlag.at.sourceAddress)
                    {
                        addError("Tag Name used more than once", "The tag name " + tagEntryFlag.at.Name + " is used more than once.");
                        returnVal = false;
                    }
                }
                foreach (int coilNumber in ListToCheck.usedCoils.Keys)
                {
                    if (ListToCheck.usedCoils[coilNumber].dt != null && ListToCheck.usedCoils[coilNumber].dt.Name == tagEntryFlag.at.Name
                        && ListToCheck.usedCoils[coilNumber].dt.sourceAddress != tagEntryFlag.at.sourceAddress)
                    {
                        addError("Tag Name used more than once", "The tag name " + tagEntryFlag.at.Name + " is used in both a data tag and an alarm tag.");
                        returnVal = false;
                    }
                    if (ListToCheck.usedCoils[coilNumber].at != null && ListToCheck.usedCoils[coilNumber].at.Name == tagEntryFlag.at.Name
                        && ListToCheck.usedCoils[coilNumber].at.sourceAddress != tagEntryFlag.at.sourceAddress)
                    {
                        addError("Tag Name used more than once", "The tag name " + tagEntryFlag.at.Name + " is used more than once.");
                        returnVal = false;
                    }
                }

            }

            return returnVal;
        }

    }
}

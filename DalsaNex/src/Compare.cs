/*
 * Compares one node of the open config with a node from another config or from raw section arrays,
 * and can import differing values into the local node. Each entry point picks nodes through
 * dialogs, builds an output buffer for each side, decodes each block sequence into a block list,
 * and calls compareBlockSequence and then compareInputConnection. The first pairs blocks by
 * position and records the inputs of matching blocks in shared static lists. The second decodes
 * the stored connections, keeps only those recorded inputs, renders each as text, and reports or
 * imports every pair whose text differs. A compare writes the collected lines to a text file on
 * the desktop; an import writes no file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelviLia;
using DalsaNex.InBuffer;
using DalsaNex.OutBuffer;
using Microsoft.Win32;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DalsaNex.Resources;

namespace DalsaNex
{
	/// <summary>
	/// Compares the function blocks of two nodes, and can also copy input connections and
	/// parameters from one node into the other. The six static lists below are shared state
	/// between compareBlockSequence and compareInputConnection, so those two must run in that order
	/// on the same pair of block lists.
	/// </summary>
	public static class Compare
	{
        /// <summary>
        /// Block position x of the entry at the same index in LocalInputList.
        /// compareInputConnection passes it as the block number to importParameter and uses it to
        /// look up the block's display name.
        /// </summary>
        static List<int> LocalInputtoBlockmap = new List<int>();
        /// <summary>
        /// Inputs of the matched local blocks, in block order and then input order. Entry i pairs
        /// with CompInputList[i].
        /// </summary>
        static List<Input> LocalInputList = new List<Input>();

        /// <summary>
        /// Counterparts of the two local lists for the compared block list. They always get the
        /// same number of entries, because only blocks with equal input counts are recorded.
        /// </summary>
        static List<int> CompInputtoBlockmap = new List<int>();
        static List<Input> CompInputList = new List<Input>();

        /// <summary>
        /// Entry i is the place of LocalInputList[i] (CompInputList[i]) among all the inputs of its
        /// block list, the order in which the input connections are stored.
        /// </summary>
        static List<int> LocalInputPositions = new List<int>();
        static List<int> CompInputPositions = new List<int>();

        /// <summary>
        /// This function copies the values of Analog and Discretes from one node to another node.
        /// This is essentially a peer compare but instead of exporting a text file, it imports the parameters(comparevalues) to the selected node.
        /// </summary>
        /// <param name="former">The NodeManager of the config file that is currently open.</param>
        /// <param name="latter">The NodeManager of an external config file put in by the user.</param>
		public static bool Compare2files(NodeManager former, NodeManager latter,bool ParameterCopy)
		{
            bool success = false;
            // Both configs need at least one node. Otherwise no dialog is shown and the method
            // returns false.
            if (former.Nodes.Count > 0 && latter.Nodes.Count > 0)
            {
                // Defaults used when an options dialog is cancelled: inputs are reported,
                // parameters are not, and the report is written anyway.
                bool param = false, input = true, all = false;

                // A compare asks only for the report options. An import asks which of inputs and
                // parameters to copy.
                if(!ParameterCopy)
                {
                    DalsaNex.Resources.CompareOptions compopt = new DalsaNex.Resources.CompareOptions();
                    bool? result = compopt.ShowDialog();
                    if (result == true)
                    {
                        // As in CompareFileandReadData, "Compare all" also reports the parameters.
                        all = compopt.all;
                        param = compopt.all;
                    }
                }
                else
                {
                    DalsaNex.Resources.ImportOptions opt = new DalsaNex.Resources.ImportOptions();
                    bool? result = opt.ShowDialog();
                    if (result == true)
                    {
                        // compareInputConnection takes the dialog's flags as (param, input).
                        param = opt.parameters;
                        input = opt.inputs;
                    }
                }

                // Each selection dialog lists the nodes of its own manager. In an import, the
                // titles mark the first node as the target and the second as the source.
                DalsaNex.Resources.NodeSelectPage localnodeselect = new Resources.NodeSelectPage(former);
                DalsaNex.Resources.NodeSelectPage compnodeselect = new Resources.NodeSelectPage(latter);
                if(!ParameterCopy)
                    localnodeselect.Title = "Choose node to compare from the currently open config";
                else
                    localnodeselect.Title = "Choose node to import to";

                if(!ParameterCopy)
                    compnodeselect.Title = "Choose node to compare from other config";
                else
                    compnodeselect.Title = "Choose node to import from";

                // The second dialog opens only after the first is accepted. Cancelling either one
                // ends the method with no report and no import.
                bool? localsel = localnodeselect.ShowDialog();

                if (localsel == true)
                {
                    Node localnode = localnodeselect.SelectedNode;
                    bool? compsel = compnodeselect.ShowDialog();

                    if (compsel == true)
                    {
                        List<string> Outputstr = new List<string>();
                        Node readnode = compnodeselect.SelectedNode;

                        OutBuffer.Buffer LocalBuff, CompBuff;
                        // A drawing's node is mapped from its pages, the local one with
                        // buildDataMap and the other with buildCompDataMap, so each is resolved
                        // against its own config. A read configuration (the edit window's) has
                        // no pages and brings its own sections.
                        if (localnode.NodePages != null)
                            former.buildDataMap(localnode, out LocalBuff);
                        else
                            LocalBuff = localnode.findOwnBuffer(false);
                        latter.buildCompDataMap(readnode, out CompBuff);

                        // Both buffers must be clear to send. If either is not, nothing is
                        // compared and no file is written.
                        if (LocalBuff.getClearToSend() && CompBuff.getClearToSend())
                        {
                            // Each list entry becomes one line when the list is joined with
                            // "\r\n", so an entry that is itself "\r\n" adds empty lines. The
                            // title, two such entries and the File 1 line give four empty lines
                            // between title and File 1.
                            Outputstr.Add("MIRINIA Compare Log");
                            Outputstr.Add("\r\n");
                            Outputstr.Add("\r\n");
                            Outputstr.Add("File 1 " + GlobalVariables.FileName + "     Node : " + localnode.NodeNumber);
                            Outputstr.Add("File 2 " + CompareVariables.FileName + "     Node : " + readnode.NodeNumber);
                            Outputstr.Add("\r\n");
                            Outputstr.Add("\r\n");
                            try
                            {

                                #region Read In Local Buff Variables
                                byte[] LocalBlockwareName = LocalBuff.getBlockwareNameBuffer();
                                byte[] LocalConfigInfo = LocalBuff.getConfigInfoBuffer();
                                byte[] LocalBlockSequence = LocalBuff.getBlockFuncSequence();
                                byte[] LocalDiscreteRetentive = LocalBuff.getAnalogReten();
                                byte[] LocalDiscreteRetentiveVol = LocalBuff.getDiscreteReten();
                                byte[] LocalAnalogRetentive = LocalBuff.getAnalogRetVol();
                                byte[] LocalAnalogRetentiveVol = LocalBuff.getDiscreteRetVol();
                                byte[] LocalRemoteAnalogStart = LocalBuff.getRemoteAnaStart();
                                byte[] LocalRemoteDiscreteStart = LocalBuff.getRemoteDisStart();
                                byte[] LocalAnalogBroadcastList = LocalBuff.getanaBrdLst();
                                byte[] LocalDiscreteBroadcastList = LocalBuff.getdisBrdLst();
                                byte[] LocalSystemParameters = LocalBuff.getSysParam();
                                byte[] LocalInputConnections = LocalBuff.getInputConnections();
                                byte[] LocalModbusRegisters = LocalBuff.getModbusRegisters();
                                byte[] LocalModbusCoils = LocalBuff.getModbusCoils();
                                #endregion Read In Local Buff Variables

                                #region Read In Comp Buff Variables
                                byte[] CompBlockwareName = CompBuff.getBlockwareNameBuffer();
                                byte[] CompConfigInfo = CompBuff.getConfigInfoBuffer();
                                byte[] CompBlockSequence = CompBuff.getBlockFuncSequence();
                                byte[] CompDiscreteRetentive = CompBuff.getAnalogReten();
                                byte[] CompDiscreteRetentiveVol = CompBuff.getDiscreteReten();
                                byte[] CompAnalogRetentive = CompBuff.getAnalogRetVol();
                                byte[] CompAnalogRetentiveVol = CompBuff.getDiscreteRetVol();
                                byte[] CompRemoteAnalogStart = CompBuff.getRemoteAnaStart();
                                byte[] CompRemoteDiscreteStart = CompBuff.getRemoteDisStart();
                                byte[] CompAnalogBroadcastList = CompBuff.getanaBrdLst();
                                byte[] CompDiscreteBroadcastList = CompBuff.getdisBrdLst();
                                byte[] CompSystemParameters = CompBuff.getSysParam();
                                byte[] CompInputConnections = CompBuff.getInputConnections();
                                byte[] CompModbusRegisters = CompBuff.getModbusRegisters();
                                byte[] CompModbusCoils = CompBuff.getModbusCoils();
                                #endregion Read In Comp Buff Variables

                                BlocklistIn LocalBlocklist = new BlocklistIn();
                                BlocklistIn CompBlocklist = new BlocklistIn();

                                // Each block sequence is decoded against the item set of its own
                                // config, so each side's blocks are built from that config's item
                                // definitions.
                                LocalBlocklist.makeblocklist(LocalBlockSequence, GlobalVariables.LoadedItemSet);
                                CompBlocklist.makeblocklist(CompBlockSequence, CompareVariables.LoadedItemSet);


                                List<string> BlockSequenceCompOuts = new List<string>();
                                // Besides returning the report lines, this call clears and refills
                                // the static input lists and positions for this pair of block
                                // lists.
                                BlockSequenceCompOuts = compareBlockSequence(LocalBlocklist.finalBlockList, CompBlocklist.finalBlockList);

                                foreach (string blockoutput in BlockSequenceCompOuts)
                                {
                                    Outputstr.Add(blockoutput);
                                }
                                // compareBlockSequence always adds a header line, so a count of 1
                                // means no function mismatch. A compare then goes on to the inputs
                                // of the blocks that match; an import needs every block to match.
                                if (BlockSequenceCompOuts.Count <= 1 || !ParameterCopy)
                                {
                                    List<string> ConnectionCompOuts = new List<string>();
                                    // The param and input flags decide which differences are
                                    // reported. With ParameterCopy true, this call also writes the
                                    // compared values into localnode through importParameter.
                                    ConnectionCompOuts = compareInputConnection(LocalBuff, CompBuff, LocalBlocklist, CompBlocklist, localnode, ParameterCopy, param, input);
                                    foreach (string inputoutput in ConnectionCompOuts)
                                    {
                                        Outputstr.Add(inputoutput);
                                    }
                                }
                                else
                                    if (BlockSequenceCompOuts.Count > 1)
                                    {
                                        if (ParameterCopy)
                                            MessageBox.Show("Functions are not identical between nodes, parameter import cancelled.", "Parameter Import cancelled");
                                    }

                                // The report is written whenever ParameterCopy is false, whatever
                                // the value of all. An import writes no file.
                                if (all == false && ParameterCopy == false)
                                {
                                    // The report always uses the same file name on the current
                                    // user's desktop. Its path is then passed to Process.Start to
                                    // open it.
                                    string fname = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                                    string FileName = fname + @"\MIRINIA_Compare_File.txt";
                                    FileIO.WriteToTextFile(FileName, String.Join("\r\n", Outputstr.ToArray()));
                                    System.Diagnostics.Process.Start(FileName);
                                }
                                else
                                    if (all == true && ParameterCopy == false)
                                    {
                                        string fname = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                                        string FileName = fname + @"\MIRINIA_Compare_File.txt";
                                        FileIO.WriteToTextFile(FileName, String.Join("\r\n", Outputstr.ToArray()));
                                        System.Diagnostics.Process.Start(FileName);
                                    }
                            }
                            catch (Exception)
                            {
                                // Any exception from decoding, comparing or importing ends here
                                // with a fixed message. Imports already made before the failure
                                // are not undone here.
                                MessageBox.Show("An Error has Occurred", "Error and stuff", MessageBoxButton.OK);
                            }
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Works like Compare2files, but the compared side is a configuration supplied as raw
        /// section arrays. compSet is the item set used to decode that configuration's block
        /// sequence. The arrays are wrapped in a new output buffer, so no second node manager or
        /// node pages are needed for that side. The local node is chosen from the open config.
        /// </summary>
        public static bool CompareFileandReadData(int nonLocalNodeNum, bool ParamCopy, NodeManager former, byte[] configData, byte[] blockwareName, byte[] blockSequence, byte[] discreteRetentive, byte[] discreteRetentiveVolatile, byte[] analogRetentive, byte[] analogRetentiveVolatile, byte[] inputConnections, byte[] modbusRegisters, byte[] modbusCoils, byte[] analogBroadcastList, byte[] discreteBroadcastList, byte[] remoteAnalogStart, byte[] remoteDiscreteStart, byte[] systemParameters, MIRINIAItemDef compSet)
        {
            bool success = false;
            List<VisualBlock> LocalBlocks = new List<VisualBlock>();
            
                        // These locals only rename the parameters. Assigning an array reference
                        // shares the same array rather than copying it.
                        byte[] ConfigInfo = configData;
                        byte[] BlockwareName = blockwareName;
                        byte[] BlockSequence = blockSequence;
                        byte[] DiscreteRetentive = discreteRetentive;
                        byte[] DiscreteRetentiveVol = discreteRetentiveVolatile;
                        byte[] AnalogRetentive = analogRetentive;
                        byte[] AnalogRetentiveVol = analogRetentiveVolatile;
                        byte[] InputConnections = inputConnections;
                        byte[] ModbusCoils = modbusCoils;
                        byte[] ModbusRegisters = modbusRegisters;
                        byte[] AnalogBroadcastList = analogBroadcastList;
                        byte[] DiscreteBroadcastList = discreteBroadcastList;
                        byte[] RemoteAnalogStart = remoteAnalogStart;
                        byte[] RemoteDiscreteStart = remoteDiscreteStart;
                        byte[] SystemParameters = systemParameters;
                        string name = Encoding.ASCII.GetString(BlockwareName);
                        bool param = false, input = true, all = false;
                        // Node selection, data mapping and every later import go through the node
                        // manager of this singleton.
                        basic_settup basic = basic_settup.Instance;
                        DalsaNex.Resources.NodeSelectPage nodeSelect = new Resources.NodeSelectPage(basic.thisNodeManager);

                        // Without a confirmed selection, nothing is compared and false is
                        // returned.
                        if (nodeSelect.ShowDialogIfNeeded() == true)
                        {
                            // In an import, differing node numbers ask the user. Yes keeps the
                            // import. No turns the run into a compare, which then shows the
                            // compare options instead of the import options.
                            if (ParamCopy && nodeSelect.SelectedNode.NodeNumber != nonLocalNodeNum)
                            {
                                MessageBoxResult res = System.Windows.MessageBox.Show("The node read from the config does not share the same node number as the node selected from the config.\nAre you sure you want to proceed with a parameter write?\nIf you click yes, parameter copy will occur but the node number will still the same.\nIf you click no, a compare will occur instead.",
                                                  "Node Number Mismatch", MessageBoxButton.YesNo);
                                if (res == MessageBoxResult.Yes)
                                    ParamCopy = true;
                                else
                                    ParamCopy = false;
                            }

                            if (!ParamCopy)
                            {
                                CompareOptions compopt = new CompareOptions();
                                bool? result = compopt.ShowDialog();
                                if (result == true)
                                {
                                    all = compopt.all;
                                    // Here param follows the "all" option, so a full compare also
                                    // turns on the parameter flag passed to compareInputConnection.
                                    param = compopt.all;
                                }
                            }
                            else
                            {
                                ImportOptions opt = new ImportOptions();
                                bool? result = opt.ShowDialog();
                                if (result == true)
                                {
                                    param = opt.parameters;
                                    input = opt.inputs;
                                }
                            }

                            List<string> Outputstr = new List<string>();
                            Node readnode = nodeSelect.SelectedNode;
                            // The raw arrays become the compared side. The arguments follow the
                            // Buffer constructor's order, which differs from this method's
                            // parameter order: input connections come before the Modbus sections.
                            OutBuffer.Buffer CompBuff = new OutBuffer.Buffer(ConfigInfo, BlockwareName, BlockSequence, DiscreteRetentive, DiscreteRetentiveVol, AnalogRetentive, AnalogRetentiveVol, InputConnections, ModbusRegisters, ModbusCoils, AnalogBroadcastList, DiscreteBroadcastList, RemoteAnalogStart, RemoteDiscreteStart, SystemParameters);

                            #region Read In Buff Variables
                            OutBuffer.Buffer LocalBuff;
                            // The local side is always mapped with buildDataMap from the node
                            // chosen in the open config.
                            basic.thisNodeManager.buildDataMap(readnode, out LocalBuff);
                            #endregion
                            // Only the local buffer's clear-to-send state gates the run here.
                            if(LocalBuff.getClearToSend())
                            {
                                Outputstr.Add("MIRINIA Compare Log");
                                Outputstr.Add("\r\n");
                                Outputstr.Add("\r\n");
                                Outputstr.Add("File 1 : " + GlobalVariables.FileName + "     Node : " + readnode.NodeNumber);
                                Outputstr.Add("File 2 : Read in from MIRINIA");
                                Outputstr.Add("\r\n");
                                Outputstr.Add("\r\n");


                                try
                                {
                                    BlocklistIn LocalBlocklist = new BlocklistIn();
                                    BlocklistIn CompBlocklist = new BlocklistIn();

                                    LocalBlocklist.makeblocklist(LocalBuff.getBlockFuncSequence(), GlobalVariables.LoadedItemSet);
                                    // The read block sequence is decoded with compSet, the item
                                    // set passed in with the data.
                                    CompBlocklist.makeblocklist(BlockSequence, compSet);

                                    List<string> BlockSequenceCompOuts = new List<string>();
                                    BlockSequenceCompOuts = compareBlockSequence(LocalBlocklist.finalBlockList, CompBlocklist.finalBlockList);

                                    foreach (string blockoutput in BlockSequenceCompOuts)
                                    {
                                        Outputstr.Add(blockoutput);
                                    }
                                    // As in Compare2files, a count of 1 means the header line
                                    // only, so the block functions match position for position.
                                    // A compare goes on to the inputs of the blocks that match; a
                                    // parameter copy needs every block to match.
                                    if (BlockSequenceCompOuts.Count <= 1 || !ParamCopy)
                                    {
                                        List<string> ConnectionCompOuts = new List<string>();

                                        // readnode is the node chosen in the open config, so any
                                        // import is written into that node.
                                        ConnectionCompOuts = compareInputConnection(LocalBuff, CompBuff, LocalBlocklist, CompBlocklist, readnode, ParamCopy, param, input);

                                        foreach (string inputoutput in ConnectionCompOuts)
                                        {
                                            Outputstr.Add(inputoutput);
                                        }
                                    }
                                else
                                    if (BlockSequenceCompOuts.Count > 1)
                                    {
                                        if (ParamCopy)
                                            MessageBox.Show("Functions are not identical between nodes, parameter import cancelled.", "Parameter Import cancelled");
                                    }


                                // As in Compare2files, a report file is written for every compare
                                // and never for a parameter copy.
                                if (all == false && ParamCopy == false)
                                {
                                    string fname = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                                    string FileName = fname + @"\MIRINIA_Compare_File.txt";
                                    FileIO.WriteToTextFile(FileName, String.Join("\r\n", Outputstr.ToArray()));
                                    System.Diagnostics.Process.Start(FileName);
                                }
                                else
                                    if (all == true && ParamCopy == false)
                                    {
                                        string fname = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                                        string FileName = fname + @"\MIRINIA_Compare_File.txt";
                                        FileIO.WriteToTextFile(FileName, String.Join("\r\n", Outputstr.ToArray()));
                                        System.Diagnostics.Process.Start(FileName);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Unlike Compare2files, the exception's message is appended to
                                    // the shown text.
                                    MessageBox.Show("An Error has Occurred" + "\n" + ex.Message, "Error and stuff", System.Windows.MessageBoxButton.OK);
                                }
                            }

                        }

            return success;
        }

        /// <summary>
        /// This function compares the modbus mapping. It has not been implemented yet.
        /// </summary>
        /// <param name="localBuff">Output Buffer containing the values of the local node in the config tool</param>
        /// <param name="compBuff">Output Buffer containing the values of the external node that is being compared</param>
        /// <returns>Returns the string of descriptions of differences</returns>
        static List<string> compareModbus(OutBuffer.Buffer localBuff, OutBuffer.Buffer compBuff)
        {
            List<string> ModbusOutput = new List<string>();
            byte[] LocalModbusRegisters = localBuff.getModbusRegisters();

            for (int x = 0; x < LocalModbusRegisters.Count(); x++)
            {
            }

            return ModbusOutput;

        }


        /// <summary>
        /// This function compares the block functions and returns error messages where they are different.
        /// </summary>
        /// <param name="localList">List of blocks created with the data in the local node</param>
        /// <param name="readBlockList">List of blocks created with the data in the external node</param>
        /// <returns>Returns the string of descriptions of differences</returns>
        static List<string> compareBlockSequence(List<VisualBlock> localList, List<VisualBlock> readBlockList)
        {
            // All six shared lists are cleared first, so entries from an earlier compare never mix
            // with this one.
            LocalInputtoBlockmap.Clear();
            LocalInputList.Clear();
            CompInputtoBlockmap.Clear();
            CompInputList.Clear();
            LocalInputPositions.Clear();
            CompInputPositions.Clear();
            // These count the inputs of all blocks before block x in each list, which gives the
            // position of that block's first stored input connection.
            int localPosition = 0, compPosition = 0;

            List<string> BlockOutput = new List<string>();
            // This header is always the first returned line. Callers read a count above one as at
            // least one mismatch.
            BlockOutput.Add("Block                                                    File 1       File 2");

            // The loop runs over the longer of the two lists and compares blocks at the same
            // position. A block present in only one list is reported as a mismatch.
            for (int x = 0; x < Math.Max(readBlockList.Count, localList.Count); x++)
            {
                if (x >= localList.Count || x >= readBlockList.Count)
                {
                    // No block follows in the shorter list, so there are no more inputs to pair.
                    BlockOutput.Add(" " + x + "          Function Mismatch                               " + (x < localList.Count ? localList[x].DisplayName : "Missing 1") + "       " + (x < readBlockList.Count ? readBlockList[x].DisplayName : "Missing 2"));
                    continue;
                }
                // A block of the same function but another number of inputs (from another item
                // set) is a mismatch too, as its inputs cannot be paired one to one.
                if (readBlockList[x].FunctionNum != localList[x].FunctionNum || readBlockList[x].Inputs.Count != localList[x].Inputs.Count)
                {
                    // A mismatched block adds nothing to the shared lists, but its inputs still
                    // advance both positions below.
                    BlockOutput.Add(" " + x + "          Function Mismatch                               " + localList[x].DisplayName + "       " + readBlockList[x].DisplayName);
                }
                else
                {
                    // Example: local blocks with 3, 2 and 1 inputs against compared blocks with 3,
                    // 4 and 1, where only block 1 differs. Block 0 gives positions 0, 1 and 2 on
                    // both sides. Block 1 is skipped but advances the counts by 2 and 4. Block 2
                    // then gets local position 5 and compared position 7. The positions are
                    // [0,1,2,5] and [0,1,2,7], and the block map is [0,0,0,2].
                    int place = localPosition;
                    foreach (Input inp in localList[x].Inputs)
                    {
                        // The three local lists grow together, so index i in each one refers to
                        // the same input.
                        LocalInputtoBlockmap.Add(x);
                        LocalInputList.Add(inp);
                        LocalInputPositions.Add(place++);
                    }
                    place = compPosition;
                    foreach (Input inp in readBlockList[x].Inputs)
                    {
                        // The compared lists get exactly as many entries as the local ones, since
                        // matched blocks have equal input counts. compareInputConnection relies on
                        // this to walk both sides with one index.
                        CompInputtoBlockmap.Add(x);
                        CompInputList.Add(inp);
                        CompInputPositions.Add(place++);
                    }
                }
                // Positions keep counting through mismatched blocks, so later matched blocks still
                // point at their own stored connections.
                localPosition += localList[x].Inputs.Count;
                compPosition += readBlockList[x].Inputs.Count;
            }
            return BlockOutput;
        }

        /// <summary>
        /// This function compares the input connection data from the output buffer and returns differences as error messages.
        /// </summary>
        /// <param name="LocalBuff">Output buffer containing the data from the local node in the config tool</param>
        /// <param name="CompBuff">Output buffer containing the data imported from an external node</param>
        /// <param name="blocklistLocal">List of blocks created with the data in the local node</param>
        /// <param name="blocklistRead">List of blocks created with the data in the external node</param>
        /// <param name="LocalNode">Object containing the NodeID, LocalID, and FIBER number of the selected node to be compared in the currently open config</param>
        /// <param name="parameterCopy">Bool containing if the compare should be used for import</param>
        /// <returns>Returns the string of descriptions of differences</returns>
        static List<string> compareInputConnection(OutBuffer.Buffer LocalBuff, OutBuffer.Buffer CompBuff, BlocklistIn blocklistLocal, BlocklistIn blocklistRead, Node LocalNode, bool parameterCopy, bool param, bool input)
        {
            // Every import goes through this singleton's node manager, addressed by LocalNode's
            // node number.
            basic_settup basic = basic_settup.Instance;
            //used to track if input connections were different
            //if so the parameter copy cannot be completed
            bool nothingChanged=true;

            // Mapping information from memory buffer stored as pair of int[2] where [0] is type of value, and [1] is the index value
            List<Int32> localAnalogMapping = new List<Int32>();
            List<Int32> localDiscreteMapping = new List<Int32>();
            List<Int32> localAnalogVolatileMapping = new List<Int32>();
            List<Int32> localDiscreteVolatileMapping = new List<Int32>();
            List<Int32> localRemoteAnalogMapping = new List<Int32>();
            List<Int32> localRemoteDiscreteMapping = new List<Int32>();
            List<int[]> localAnalogBroadcastLists = new List<int[]>();
            List<int[]> localDiscreteBroadcastLists = new List<int[]>();

            // Generated output information for mapping 0 back to implicit declarations
            List<string> LocalInputDeclarations = new List<string>();
            List<string> LocalOutputDeclarations = new List<string>();

            //distributes buffer for retentive analogs
            byte[] LocalAnalogRetent = LocalBuff.getAnalogReten();
            // Each convert call decodes one section into a flat list that a connection's index
            // selects from. Type 2 connections read this list.
            InValues.convertAnalogValues(LocalAnalogRetent, out localAnalogMapping);

            //distributes buffer for retentive discretes
            byte[] LocalDiscreteReten = LocalBuff.getDiscreteReten();
            // Type 4 connections read this list.
            InValues.convertDiscreteValues(LocalDiscreteReten, out localDiscreteMapping);

            //distributes buffer for real volatile analogs
            byte[] LocalAnalogRetVol = LocalBuff.getAnalogRetVol();
            // Type 5 connections read this list.
            InValues.convertAnalogValues(LocalAnalogRetVol, out localAnalogVolatileMapping);

            //distributes buffer for real volatile discretes
            byte[] LocalDiscreteRetVol = LocalBuff.getDiscreteRetVol();
            // Type 6 connections read this list.
            InValues.convertDiscreteValues(LocalDiscreteRetVol, out localDiscreteVolatileMapping);

            //distributes buffer for remote analogs
            byte[] LocalRemoteAnaStart = LocalBuff.getRemoteAnaStart();
            InValues.convertAnalog16Values(LocalRemoteAnaStart, out localRemoteAnalogMapping);

            //distributes buffer for remote discretes
            byte[] LocalRemoteDisStart = LocalBuff.getRemoteDisStart();
            InValues.convertAnalog16Values(LocalRemoteDisStart, out localRemoteDiscreteMapping);

            //distributes buffer for analog broadcast lists
            byte[] LocalAnaBrdLst = LocalBuff.getanaBrdLst();
            InValues.convertArrayIndexPairs(LocalAnaBrdLst, out localAnalogBroadcastLists);

            //distributes buffer for discrete broadcast lists
            byte[] LocalDisBrdLst = LocalBuff.getdisBrdLst();
            InValues.convertArrayIndexPairs(LocalDisBrdLst, out localDiscreteBroadcastLists);

            //distributes buffer for input connections (still in outbuffer form)
            byte[] LocalInputConnections = LocalBuff.getInputConnections();

            //generate the outputs list and the position of each one in the output buffer
            blocklistLocal.generateOutputs(out LocalOutputDeclarations, out LocalInputDeclarations);

            //////////////////////////////////////////////

            // Mapping information from memory buffer stored as pair of int where [0] is type of value, and [1] is the index value
            List<int> compAnalogMapping = new List<int>();
            List<int> compDiscreteMapping = new List<int>();
            List<int> compAnalogVolatileMapping = new List<int>();
            List<int> compDiscreteVolatileMapping = new List<int>();
            List<int> compRemoteAnalogMapping = new List<int>();
            List<int> compRemoteDiscreteMapping = new List<int>();
            List<int[]> compAnalogBroadcastLists = new List<int[]> ();
            List<int[]> compDiscreteBroadcastLists = new List<int[]>();

            // Generated output information for vadr mapping 0 back to implicit declarations
            List<string> CompInputDeclarations = new List<string>();
            List<string> CompOutputDeclarations = new List<string>();

            //distributes buffer for retentive analogs
            byte[] CompAnalogRetent = CompBuff.getAnalogReten();
            // The compared buffer is decoded in the same way, giving the lists that the second
            // switch below reads.
            InValues.convertAnalogValues(CompAnalogRetent, out compAnalogMapping);

            //distributes buffer for retentive discretes
            byte[] CompDiscreteReten = CompBuff.getDiscreteReten();
            InValues.convertDiscreteValues(CompDiscreteReten, out compDiscreteMapping);

            //distributes buffer for real volatile analogs
            byte[] CompAnalogRetVol = CompBuff.getAnalogRetVol();
            InValues.convertAnalogValues(CompAnalogRetVol, out compAnalogVolatileMapping);

            //distributes buffer for real volatile discretes
            byte[] CompDiscreteRetVol = CompBuff.getDiscreteRetVol();
            InValues.convertDiscreteValues(CompDiscreteRetVol, out compDiscreteVolatileMapping);

            //distributes buffer for remote analogs
            byte[] CompRemoteAnaStart = CompBuff.getRemoteAnaStart();
            InValues.convertAnalog16Values(CompRemoteAnaStart, out compRemoteAnalogMapping);

            //distributes buffer for remote discretes
            byte[] CompRemoteDisStart = CompBuff.getRemoteDisStart();
            InValues.convertAnalog16Values(CompRemoteDisStart, out compRemoteDiscreteMapping);

            //distributes buffer for analog broadcast lists
            byte[] CompAnaBrdLst = CompBuff.getanaBrdLst();
            InValues.convertArrayIndexPairs(CompAnaBrdLst, out compAnalogBroadcastLists);

            //distributes buffer for discrete broadcast lists
            byte[] CompDisBrdLst = CompBuff.getdisBrdLst();
            InValues.convertArrayIndexPairs(CompDisBrdLst, out compDiscreteBroadcastLists);

            //distributes buffer for input connections (still in outbuffer form)
            byte[] CompInputConnections = CompBuff.getInputConnections();

            //generate the outputs list and the position of each one in the output buffer
            blocklistRead.generateOutputs(out CompInputDeclarations, out CompOutputDeclarations);

            //////////////////////////////////////////////

            List<string> inputCompOutput = new List<string>();

            //generates the input mapping arrays
            List<int[]> LocalInputMapping = new List<int[]>();
            List<int[]> CompInputMapping = new List<int[]>();

            // Each decoded pair holds the type and index of one stored input connection, in the
            // order of all inputs of the block list.
            InValues.convertArrayIndexPairs(LocalInputConnections, out LocalInputMapping);
            InValues.convertArrayIndexPairs(CompInputConnections, out CompInputMapping);
            // Only the inputs of blocks whose functions match are compared, each with its own
            // counterpart, whatever blocks before it differ.
            LocalInputMapping = LocalInputPositions.Select(p => LocalInputMapping[p]).ToList();
            // With the positions from the example in compareBlockSequence, local pairs 0, 1, 2 and
            // 5 and compared pairs 0, 1, 2 and 7 are kept. Entry x of both lists then belongs to
            // the same input of the same matched block. A position beyond the decoded pairs throws
            // ArgumentOutOfRangeException, which the calling method's catch reports.
            CompInputMapping = CompInputPositions.Select(p => CompInputMapping[p]).ToList();

            //////////////////////////////////////////////

            for (int x = 0; x < LocalInputMapping.Count; x++)
            {
                // Types outside 0 to 8 keep these defaults. If both sides have such a type, the
                // two defaults differ and the input is reported as a difference.
                string LocalIn = "Missing 1";
                string CompIn = "Missing 2";

                #region Set Integer IO for a human readable representation
                // Each pair becomes text by its type. Type 0 is the literal zero, 1 and 3 are
                // declaration names, 2, 4, 5 and 6 are decoded values, and 7 and 8 are RemoteIndex
                // followed by the index. An index past its list gives "missing". Example: pair {2,
                // 4} prints the fifth analog value, or "missing" if only four values were decoded.
                switch (LocalInputMapping[x][0])
                {
                    case 0:
                        LocalIn = "0";
                        break;
                    case 1:
                        if (LocalOutputDeclarations.Count > LocalInputMapping[x][1])
                            LocalIn = LocalOutputDeclarations[LocalInputMapping[x][1]];
                        else
                            LocalIn = "missing";
                        break;
                    case 2:
                        if (localAnalogMapping.Count > LocalInputMapping[x][1])
                            LocalIn = localAnalogMapping[LocalInputMapping[x][1]].ToString();
                        else
                            LocalIn = "missing";
                        break;
                    case 3:
                        if (LocalInputDeclarations.Count > LocalInputMapping[x][1])
                            LocalIn = LocalInputDeclarations[LocalInputMapping[x][1]];
                        else
                            LocalIn = "missing";
                        break;
                    case 4:
                        if (localDiscreteMapping.Count > LocalInputMapping[x][1])
                            LocalIn = localDiscreteMapping[LocalInputMapping[x][1]].ToString();
                        else
                            LocalIn = "missing";
                        break;
                    case 5:
                        if (localAnalogVolatileMapping.Count > LocalInputMapping[x][1])
                            LocalIn = localAnalogVolatileMapping[LocalInputMapping[x][1]].ToString();
                        else
                            LocalIn = "missing";
                        break;
                    case 6:
                        if (localDiscreteVolatileMapping.Count > LocalInputMapping[x][1])
                            LocalIn = localDiscreteVolatileMapping[LocalInputMapping[x][1]].ToString();
                        else
                            LocalIn = "missing";
                        break;
                    case 7:
                        LocalIn = "RemoteIndex" + LocalInputMapping[x][1];
                        break;
                    case 8:
                        LocalIn = "RemoteIndex" + LocalInputMapping[x][1];
                        break;
                }
                // The compared side uses the same rules. On both sides, type 1 reads the list
                // filled by the first out argument of generateOutputs and type 3 the list filled
                // by the second, whatever the variables are named.
                switch (CompInputMapping[x][0])
                {
                    case 0:
                        CompIn = "0";
                        break;
                    case 1:
                        if (CompInputDeclarations.Count > CompInputMapping[x][1])
                            CompIn = CompInputDeclarations[CompInputMapping[x][1]];
                        else
                            CompIn = "missing";
                        break;
                    case 2:
                        if (compAnalogMapping.Count > CompInputMapping[x][1])
                            CompIn = compAnalogMapping[CompInputMapping[x][1]].ToString();
                        else
                            CompIn = "missing";
                        break;
                    case 3:
                        if (CompOutputDeclarations.Count > CompInputMapping[x][1])
                            CompIn = CompOutputDeclarations[CompInputMapping[x][1]];
                        else
                            CompIn = "missing";
                        break;
                    case 4:
                        if (compDiscreteMapping.Count > CompInputMapping[x][1])
                            CompIn = compDiscreteMapping[CompInputMapping[x][1]].ToString();
                        else
                            CompIn = "missing";
                        break;
                    case 5:
                        if (compAnalogVolatileMapping.Count > CompInputMapping[x][1])
                            CompIn = compAnalogVolatileMapping[CompInputMapping[x][1]].ToString();
                        else
                            CompIn = "missing";
                        break;
                    case 6:
                        if (compDiscreteVolatileMapping.Count > CompInputMapping[x][1])
                            CompIn = compDiscreteVolatileMapping[CompInputMapping[x][1]].ToString();
                        else
                            CompIn = "missing";
                        break;
                    case 7:
                        CompIn = "RemoteIndex" + CompInputMapping[x][1];
                        break;
                    case 8:
                        CompIn = "RemoteIndex" + CompInputMapping[x][1];
                        break;
                }
                #endregion

                // Inputs are compared only by their rendered text. A type 2 and a type 5
                // connection that both print 5 count as equal, and equal inputs are neither
                // reported nor imported.
                if (LocalIn != CompIn)
                {
                    // Non-persistent items are reported as Input lines under their inputNumber.
                    // Persistent items are handled in the param branch below.
                    if (input)
                    {
                        // The cast throws InvalidCastException if a stored input is not of that
                        // item type, and the caller's catch reports it.
                        if (((MIRINIAItem)LocalInputList[x]).Persistent == false)
                        {
                            string localname = "";
                            // The name comes from the block whose blockNumber equals the stored
                            // position. With no such block it stays empty; with several, the last
                            // one wins.
                            foreach (var block in blocklistLocal.finalBlockList)
                            {
                                if (block.blockNumber == LocalInputtoBlockmap[x])
                                    localname = block.DisplayName;
                            }
                            inputCompOutput.Add(" " + LocalInputtoBlockmap[x] + " " + localname + "   Input " + LocalInputList[x].inputNumber + " : " + ((MIRINIAItem)LocalInputList[x]).DisplayName + "                               " + LocalIn + "       " + CompIn);
                            // A reported input difference, imported or not, stops persistent
                            // parameter imports at every later position in this loop. Parameter
                            // imports already made at earlier positions stay in place.
                            nothingChanged = false;
                            if (parameterCopy)
                            {
                                if (input)
                                {

                                    #region Set Parameter values for Input Connections
                                    // Types 0, 7 and 8 fall to default, so a zero or remote
                                    // connection is reported but not imported.
                                    switch (CompInputMapping[x][0])
                                    {
                                        case 1:
                                            // The declaration text is split at dots, and the parts
                                            // before and after the first dot each lose their first
                                            // character and must parse as Int16. Example: a12.b3
                                            // gives 12 and 3. Text without a dot, such as
                                            // "missing", throws IndexOutOfRangeException, and a
                                            // non-numeric part throws FormatException; both end in
                                            // the caller's catch.
                                            string[] array = CompIn.Split('.');
                                            string type = array[0].Substring(1, array[0].Length - 1);
                                            string value = array[1].Substring(1, array[1].Length - 1);
                                            string instance = null;
                                            // Every type passes the 1-based inputNumber: declaration
                                            // sources (types 1 and 3) with the source block and
                                            // output, the value types (2, 4, 5, 6) with the value
                                            // text.
                                            basic.thisNodeManager.importParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[x], LocalInputList[x].inputNumber, Convert.ToInt16(type), Convert.ToInt16(value), instance);
                                            break;
                                        case 2:
                                            basic.thisNodeManager.importParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[x], LocalInputList[x].inputNumber, 0, 0, CompIn);
                                            break;
                                        case 3:
                                            string[] array1 = CompIn.Split('.');
                                            string type1 = array1[0].Substring(1, array1[0].Length - 1);
                                            string value1 = array1[1].Substring(1, array1[1].Length - 1);
                                            string instance1 = null;
                                            basic.thisNodeManager.importParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[x], LocalInputList[x].inputNumber, Convert.ToInt16(type1), Convert.ToInt16(value1), instance1);
                                            break;
                                        case 4:
                                            basic.thisNodeManager.importParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[x], LocalInputList[x].inputNumber, 0, 0, CompIn);
                                            break;
                                        case 5:
                                            basic.thisNodeManager.importParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[x], LocalInputList[x].inputNumber, 0, 0, CompIn);
                                            break;
                                        case 6:
                                            basic.thisNodeManager.importParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[x], LocalInputList[x].inputNumber, 0, 0, CompIn);
                                            break;
                                        default:
                                            break;
                                    }
                                    #endregion
                                }
                            }
                        }
                    }
                    // This is checked apart from the input branch. An item is persistent or not,
                    // so at most one of the two branches acts on a given difference.
                    if (param)
                    {
                        if (((MIRINIAItem)LocalInputList[x]).Persistent == true)
                        {
                            string localname = "";
                            foreach (var block in blocklistLocal.finalBlockList)
                            {
                                if (block.blockNumber == LocalInputtoBlockmap[x])
                                    localname = block.DisplayName;
                            }
                            // Parameter differences are reported whether or not they can be
                            // imported.
                            inputCompOutput.Add(" " + LocalInputtoBlockmap[x] + " " + localname + "   Parameter " + LocalInputList[x].parameterNumber + " : " + ((MIRINIAItem)LocalInputList[x]).DisplayName + "                               " + LocalIn + "       " + CompIn);
                            if (parameterCopy)
                            {
                                if (param)
                                {
                                    // A parameter is imported only while no input difference has
                                    // been reported earlier in this loop. Otherwise a message box
                                    // appears for each such parameter. With the input flag off,
                                    // nothingChanged stays true, so parameters import regardless
                                    // of input differences.
                                    if (nothingChanged)
                                    {
                                        #region Set Parameter values for Input Connections
                                        // The handling by type matches the input import above,
                                        // including the parsing of declaration text for types 1
                                        // and 3.
                                        switch (CompInputMapping[x][0])
                                        {
                                            case 1:
                                                string[] array = CompIn.Split('.');
                                                string type = array[0].Substring(1, array[0].Length - 1);
                                                string value = array[1].Substring(1, array[1].Length - 1);
                                                string instance = null;
                                                basic.thisNodeManager.importParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[x], LocalInputList[x].inputNumber, Convert.ToInt16(type), Convert.ToInt16(value), instance);
                                                break;
                                            case 2:
                                                basic.thisNodeManager.importParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[x], LocalInputList[x].inputNumber, 0, 0, CompIn);
                                                break;
                                            case 3:
                                                string[] array1 = CompIn.Split('.');
                                                string type1 = array1[0].Substring(1, array1[0].Length - 1);
                                                string value1 = array1[1].Substring(1, array1[1].Length - 1);
                                                string instance1 = null;
                                                basic.thisNodeManager.importParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[x], LocalInputList[x].inputNumber, Convert.ToInt16(type1), Convert.ToInt16(value1), instance1);
                                                break;
                                            case 4:
                                                basic.thisNodeManager.importParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[x], LocalInputList[x].inputNumber, 0, 0, CompIn);
                                                break;
                                            case 5:
                                                basic.thisNodeManager.importParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[x], LocalInputList[x].inputNumber, 0, 0, CompIn);
                                                break;
                                            case 6:
                                                basic.thisNodeManager.importParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[x], LocalInputList[x].inputNumber, 0, 0, CompIn);
                                                break;
                                            default:
                                                break;
                                        #endregion
                                        }
                                    }
                                    else
                                        System.Windows.MessageBox.Show("Input Connections must match for Parameter Import.", "Input Connections do not match");
                                }
                            }
                        }
                    }
                }
            }
            // Only the difference lines are returned. Both callers append them after the block
            // comparison lines.
            return inputCompOutput;
        }
	}
}

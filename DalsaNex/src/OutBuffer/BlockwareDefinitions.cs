/*
 * Builds the memory map that one node's blockware needs, working from the block diagrams of every
 * node. The map covers the function number of each block slot, lists of analog and discrete
 * outputs and of retentive parameters, the remote values shared between nodes, a two-byte source
 * address for every block input, and the local addresses this node broadcasts. The constructor
 * runs the generators in a fixed order, because later steps look names up in lists that earlier
 * steps fill. Values are named by strings such as B3.O1, B3.P2, B3.VP1 or N2.B3.It4, and a name's
 * position in its list becomes an index packed with a memory type code into a 16-bit word.
 * textoutputBlockwareDefs writes the finished lists to two text files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using DalsaNex.OutBuffer;
namespace DalsaNex.OutBuffer
{
    /// <summary>
    /// Every result is a public list filled by the constructor. The generate methods append to
    /// these lists, and only generateOutputs resets any of them, so running a generator a second
    /// time adds a second copy of its entries. The remote lists are the exception, because their
    /// Contains checks skip names already present.
    /// </summary>
    public class BlockwareDefinitions
    {
        /// <summary>
        /// The node this map is built for. Its blocks feed every list except the remote lists, and
        /// textoutputBlockwareDefs prints its NodeNumber.
        /// </summary>
        public Node node;

        /// <summary>
        /// Two bytes per addressed block input, low byte first. Each pair holds (index &lt;&lt; 4)
        /// + memType, where memType 1 to 8 names the list the input reads from and index is the
        /// position in that list. A source found in no list is stored as two zero bytes. Entries
        /// run block by block in key order, with a block's ordinary inputs first and its persistent
        /// parameters after them.
        /// </summary>
        public List<byte> InputConnections = new List<byte>();
        /// <summary>
        /// Source name resolved for each pair in InputConnections, such as B2.O1 or N1.B4.It3. For
        /// an ordinary input with nothing connected, the entry is null.
        /// </summary>
        public List<string> InputConnectionsPrintOut = new List<string>();
        /// <summary>
        /// Readable form of each pair as list name and index, for example "Analog Outputs,3" or
        /// "Self,0", kept at the same positions as InputConnectionsPrintOut.
        /// </summary>
        public List<string> InputConnAddressPrintOut = new List<string>();
        /// <summary>
        /// One "[B.n, I.k]" label for every input of every block, added whether or not that input
        /// gets a pair. Its positions therefore do not follow the pairs in InputConnections.
        /// </summary>
        public List<string> InputConnBlocknumb = new List<string>();
        public List<int> NULL = new List<int>();
        /// <summary>
        /// Names B&lt;block&gt;.O&lt;output&gt; of outputs whose valType is not Bit.
        /// generateOutputs replaces this list on every call, so after the constructor it holds only
        /// this node's outputs.
        /// </summary>
        public List<string> AnalogOutputs = new List<string>();
        /// <summary>
        /// Names N&lt;node&gt;.B&lt;block&gt;.It&lt;k&gt; of analog values exchanged between nodes,
        /// gathered over all nodes without duplicates. A k below the block's input count names
        /// input k + 1; a k at or above it names output k - inputs + 1.
        /// </summary>
        public List<string> AnalogRemote = new List<string>();
        /// <summary>
        /// One entry per node number: the count of AnalogRemote taken just before that node's
        /// entries were added. Node x therefore owns the entries from AnalogRemoteStart[x] up to
        /// the start of the next node.
        /// </summary>
        public List<int> AnalogRemoteStart = new List<int>();
        /// <summary>
        /// Names B&lt;block&gt;.P&lt;parameterNumber&gt; of persistent, non-volatile parameters
        /// that are not Bit. Their values sit at the same positions in AnalogRetentiveValue.
        /// </summary>
        public List<string> AnalogRetentive = new List<string>();
        /// <summary>
        /// Names B&lt;block&gt;.VP&lt;volatileNumber&gt; of volatile parameters that are not Bit.
        /// Their values sit at the same positions in AnalogRetentiveVolatileValue.
        /// </summary>
        public List<string> AnalogRetentiveVolatile = new List<string>();
        /// <summary>
        /// Display name for each entry of blockwareFunctionSequence at the same position, or an
        /// empty string for a slot with no block.
        /// </summary>
        public List<string> ordereredFunctionNames = new List<string>();
        public List<string> AnalogRetentiveValue = new List<string>();
        public List<string> AnalogRetentiveVolatileValue = new List<string>();
        /// <summary>
        /// Names B&lt;block&gt;.O&lt;output&gt; of Bit outputs. Like AnalogOutputs, this list is
        /// rebuilt on each generateOutputs call.
        /// </summary>
        public List<string> DiscreteOutputs = new List<string>();
        /// <summary>
        /// Names N&lt;node&gt;.B&lt;block&gt;.It&lt;k&gt; of Bit values exchanged between nodes, in
        /// the same form and order rules as AnalogRemote.
        /// </summary>
        public List<string> DiscreteRemote = new List<string>();
        /// <summary>
        /// Start offset of each node's entries in DiscreteRemote, taken the same way as
        /// AnalogRemoteStart.
        /// </summary>
        public List<int> DiscreteRemoteStart = new List<int>();
        /// <summary>
        /// Names B&lt;block&gt;.P&lt;parameterNumber&gt; of Bit parameters that are not volatile,
        /// with their values in DiscreteRetentiveValue.
        /// </summary>
        public List<string> DiscreteRetentive = new List<string>();
        /// <summary>
        /// Names B&lt;block&gt;.VP&lt;volatileNumber&gt; of volatile Bit parameters, with their
        /// values in DiscreteRetentiveVolatileValue.
        /// </summary>
        public List<string> DiscreteRetentiveVolatile = new List<string>();
        public List<string> DiscreteRetentiveValue = new List<string>();
        public List<string> DiscreteRetentiveVolatileValue = new List<string>();
        /// <summary>
        /// One function number byte per block slot, or 0 for a slot with no block.
        /// </summary>
        public List<byte> blockwareFunctionSequence = new List<byte>();
        /// <summary>
        /// Two bytes per local value this node broadcasts for the AnalogRemote entries that name
        /// this node. The bytes are packed like InputConnections, with memType 1 to 6.
        /// </summary>
        public List<byte> Analogbroadcastlist = new List<byte>();
        /// <summary>
        /// "memType,index" text for each pair in Analogbroadcastlist, in the same order.
        /// </summary>
        public List<string> AnalogbroadcastlistPrintOut = new List<string>();
        /// <summary>
        /// Two bytes per local value broadcast for the DiscreteRemote entries that name this node,
        /// packed like Analogbroadcastlist.
        /// </summary>
        public List<byte> Discretebroadcastlist = new List<byte>();
        /// <summary>
        /// "memType,index" text for each pair in Discretebroadcastlist.
        /// </summary>
        public List<string> DiscretebroadcastlistPrintOut = new List<string>();
        /// <summary>
        /// Copied from the node's BlockStorageTotal and only printed by textoutputBlockwareDefs.
        /// </summary>
        public int usedBlockStorage = 0;
        /// <summary>
        /// Copied from the node's BlockRetStorageTotal and only printed.
        /// </summary>
        public int usedRetentiveStorage = 0;


        /// <summary>
        /// Shared instance. Its thisNodeManager.MDBList supplies the Modbus register and coil
        /// counts in the printout.
        /// </summary>
        basic_settup bas = basic_settup.Instance;
        /// <summary>
        /// allNodes is keyed by node number. A node number missing from it still gets an entry in
        /// both start lists, marking an empty range.
        /// </summary>
        public BlockwareDefinitions(Dictionary<int, Node> allNodes, Node thisNode)
        {
            node = thisNode;
            // The storage totals are taken from the node as they are; nothing in this class
            // computes them.
            usedBlockStorage = thisNode.BlockStorageTotal;
            usedRetentiveStorage = thisNode.BlockRetStorageTotal;
            // The function sequence and retentive lists are built first. generateInputConnections
            // and generateBroadcastList later look names up in the retentive lists, so those lists
            // must be complete before either runs.
            generateblockwareFunctionSequence(thisNode);
            generateRetentive(thisNode);
            // Node numbers are walked in order, so remote entries are grouped by node and each
            // start list gets one entry per number, present or not. Example: node 0 adds 3 analog
            // remote entries, node 1 is absent and node 2 adds 2. AnalogRemoteStart then begins 0,
            // 3, 3 and ends 5 from node 3 on.
            for (int x = 0; x < BelviLia.GlobalVariables.MAX_NUM_NODES; x++)
            {
                // Each start is read before the node's own entries are appended, so it equals the
                // index of that node's first entry.
                AnalogRemoteStart.Add(AnalogRemote.Count);
                DiscreteRemoteStart.Add(DiscreteRemote.Count);

                if (allNodes.ContainsKey(x))
                {
                    
                    // Each call also rebuilds the output lists, but only for allNodes[x]. The next
                    // call discards them, so only the remote entries gathered here survive the
                    // loop.
                    generateOutputs(allNodes[x], true);
                }
                
            }
            // Runs last among the output calls, so AnalogOutputs and DiscreteOutputs hold this
            // node's own outputs when the input and broadcast lookups run. Passing false stops it
            // from gathering remote entries again.
            generateOutputs(thisNode, false);

            // Needs every list built above, the remote lists of all nodes included, because an
            // input's source may be named in any of them.
            generateInputConnections(thisNode);
            // Turns the remote entries that name this node into addresses in its local lists.
            generateBroadcastList(thisNode);
            // Called after both remote lists are complete and after every lookup that indexes
            // them.
            BelviLia.GlobalVariables.genGlobalID(DiscreteRemote, AnalogRemote);
        }

        // Write a full and a short summary of the node's memory map to the application data folder
        public void textoutputBlockwareDefs()
        {
            // The folder is created under the user's application data folder if it is missing.
            // Both files are then written through BelviLia.FileIO.WriteToTextFile.
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string folder = string.Format("{0}\\{1}", appData, "Northwind Controls");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // datamap.txt gets every section with its numbered entries. datamapshort.txt gets only
            // each section's limit and current count.
            string fullPath = folder + "\\datamap.txt";
            string shortPath = folder + "\\datamapshort.txt";
            List<string> fullLines = new List<string>();
            List<string> shortLines = new List<string>();

            // Both files are built line by line in step, then joined with newlines at the end.
            fullLines.Add("Node : " + node.NodeNumber);
            shortLines.Add("Node : " + node.NodeNumber);

            fullLines.Add("Blocks | Max : " + BelviLia.GlobalVariables.MAX_NUM_BLOCKS);
            shortLines.Add("Blocks | Max : " + BelviLia.GlobalVariables.MAX_NUM_BLOCKS);
            List<string> blockLines = new List<string>();
            int blockIndex = 0;
            // blockIndex counts every entry, empty ones included, so the number printed is the
            // entry's position in blockwareFunctionSequence. Only named entries are counted for
            // the short file. Example: names "", "Alpha", "" and "Beta" print as 1: Alpha and 3:
            // Beta, and the short file says Currently Using 2.
            foreach (string functionName in ordereredFunctionNames)
            {
                if (functionName != "")
                    blockLines.Add(blockIndex + ": " + functionName);
                blockIndex++;
            }
            fullLines.Add("[" + string.Join("\n", blockLines.ToArray()) + "]");
            shortLines.Add("[Currently Using " + blockLines.Count + "]");

            // Each section pairs a limit from BelviLia.GlobalVariables with the current contents.
            // The limit is only printed here; nothing in this method compares the count against
            // it.
            fullLines.Add("Analog Outputs | Max : " + BelviLia.GlobalVariables.MAX_ANALOG_OUTPUTS);
            shortLines.Add("Analog Outputs | Max : " + BelviLia.GlobalVariables.MAX_ANALOG_OUTPUTS);
            fullLines.Add(numberedText(AnalogOutputs));
            shortLines.Add("[Currently Using " + AnalogOutputs.Count + "]");

            fullLines.Add("Analog Retentive | Max : " + BelviLia.GlobalVariables.MAX_ANALOG_RETENTIVE);
            shortLines.Add("Analog Retentive | Max : " + BelviLia.GlobalVariables.MAX_ANALOG_RETENTIVE);
            fullLines.Add(numberedText(AnalogRetentive));
            shortLines.Add("[Currently Using " + AnalogRetentive.Count + "]");

            fullLines.Add("Analog Retentive Volatile | Max : " + BelviLia.GlobalVariables.MAX_ANALOG_RETENTIVE_VOLATILE);
            shortLines.Add("Analog Retentive Volatile | Max : " + BelviLia.GlobalVariables.MAX_ANALOG_RETENTIVE_VOLATILE);
            fullLines.Add(numberedText(AnalogRetentiveVolatile));
            shortLines.Add("[Currently Using " + AnalogRetentiveVolatile.Count + "]");

            fullLines.Add("Discrete Outputs | Max : " + BelviLia.GlobalVariables.MAX_DISCRETE_OUTPUTS);
            shortLines.Add("Discrete Outputs | Max : " + BelviLia.GlobalVariables.MAX_DISCRETE_OUTPUTS);
            fullLines.Add(numberedText(DiscreteOutputs));
            shortLines.Add("[Currently Using " + DiscreteOutputs.Count + "]");

            fullLines.Add("Discrete Retentive | Max : " + BelviLia.GlobalVariables.MAX_DISCRETE_RETENTIVE);
            shortLines.Add("Discrete Retentive | Max : " + BelviLia.GlobalVariables.MAX_DISCRETE_RETENTIVE);
            fullLines.Add(numberedText(DiscreteRetentive));
            shortLines.Add("[Currently Using " + DiscreteRetentive.Count + "]");

            fullLines.Add("Discrete Retentive Volatile | Max : " + BelviLia.GlobalVariables.MAX_DISCRETE_RETENTIVE_VOLATILE);
            shortLines.Add("Discrete Retentive Volatile | Max : " + BelviLia.GlobalVariables.MAX_DISCRETE_RETENTIVE_VOLATILE);
            fullLines.Add(numberedText(DiscreteRetentiveVolatile));
            shortLines.Add("[Currently Using " + DiscreteRetentiveVolatile.Count + "]");

            // The two remote lists and their start lists appear only in the full file.
            fullLines.Add("Discrete Remote | Local (not sent to MIRINIA)");
            fullLines.Add(numberedText(DiscreteRemote));

            fullLines.Add("Analog Remote | Local (not sent to MIRINIA)");
            fullLines.Add(numberedText(AnalogRemote));

            fullLines.Add("Analog Broadcast List | Max : " + BelviLia.GlobalVariables.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE);
            shortLines.Add("Analog Broadcast List | Max : " + BelviLia.GlobalVariables.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE);
            fullLines.Add(numberedText(AnalogbroadcastlistPrintOut));
            shortLines.Add("[Currently Using " + AnalogbroadcastlistPrintOut.Count + "]");

            fullLines.Add("Discrete Broadcast List | Max : " + BelviLia.GlobalVariables.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE);
            shortLines.Add("Discrete Broadcast List | Max : " + BelviLia.GlobalVariables.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE);
            fullLines.Add(numberedText(DiscretebroadcastlistPrintOut));
            shortLines.Add("[Currently Using " + DiscretebroadcastlistPrintOut.Count + "]");

            // The heading text is fixed. The list itself has one entry per node number walked by
            // the constructor.
            fullLines.Add("Discrete Remote Start | 10 Nodes");
            fullLines.Add(numberedText(DiscreteRemoteStart));

            fullLines.Add("Analog Remote Start | 10 Nodes");
            fullLines.Add(numberedText(AnalogRemoteStart));

            fullLines.Add("InputConnections | Max : " + BelviLia.GlobalVariables.MAX_BLOCK_INPUTS);
            shortLines.Add("InputConnections | Max : " + BelviLia.GlobalVariables.MAX_BLOCK_INPUTS);
            List<string> connectionLines = new List<string>();
            // Lines are numbered by the pair index n. The same n is read from
            // InputConnAddressPrintOut and InputConnBlocknumb, so those lists must be at least as
            // long as InputConnectionsPrintOut.
            for (int n = 0; n < InputConnectionsPrintOut.Count; n++)
            {
                connectionLines.Add(n + ":  [" + InputConnAddressPrintOut[n] + "], " + InputConnectionsPrintOut[n] + ", " + InputConnBlocknumb[n]);
            }
            fullLines.Add("[" + string.Join("\n", connectionLines.ToArray()) + "]");
            shortLines.Add("[Currently Using " + connectionLines.Count + "]");

            fullLines.Add("Block Storage | Max : " + BelviLia.GlobalVariables.MAX_BLOCK_STORAGE);
            // Both storage figures are the totals copied in the constructor, shown in both files.
            fullLines.Add("[Currently Using " + usedBlockStorage + "]");
            shortLines.Add("Block Storage | Max : " + BelviLia.GlobalVariables.MAX_BLOCK_STORAGE);
            shortLines.Add("[Currently Using " + usedBlockStorage + "]");

            fullLines.Add("Block Retentive Storage | Max : " + BelviLia.GlobalVariables.MAX_BLOCK_RETENTIVE_STORAGE);
            fullLines.Add("[Currently Using " + usedRetentiveStorage + "]");
            shortLines.Add("Block Retentive Storage | Max : " + BelviLia.GlobalVariables.MAX_BLOCK_RETENTIVE_STORAGE);
            shortLines.Add("[Currently Using " + usedRetentiveStorage + "]");

            fullLines.Add("Modbus Registers | Max : " + BelviLia.GlobalVariables.MAX_MODBUS_REGISTERS);
            shortLines.Add("Modbus Registers | Max : " + BelviLia.GlobalVariables.MAX_MODBUS_REGISTERS);
            // The Modbus counts come from the shared node manager, not from any list in this
            // class.
            Dictionary<int, string[]> modbusRegisters = bas.thisNodeManager.MDBList.modbusRegisters;
            fullLines.Add("[Currently Using " + modbusRegisters.Count + "]");
            shortLines.Add("[Currently Using " + modbusRegisters.Count + "]");

            fullLines.Add("Modbus Coils | Max : " + BelviLia.GlobalVariables.MAX_MODBUS_COILS);
            shortLines.Add("Modbus Coils | Max : " + BelviLia.GlobalVariables.MAX_MODBUS_COILS);
            Dictionary<int, string[]> modbusCoils = bas.thisNodeManager.MDBList.modbusCoils;
            fullLines.Add("[Currently Using " + modbusCoils.Count + "]");
            shortLines.Add("[Currently Using " + modbusCoils.Count + "]");

            string fullText = string.Join("\n", fullLines.ToArray());
            string shortText = string.Join("\n", shortLines.ToArray());
            // The short file is written before the full one, and both go to the same folder.
            BelviLia.FileIO.WriteToTextFile(shortPath, shortText);
            BelviLia.FileIO.WriteToTextFile(fullPath, fullText);
        }

        /// <summary>
        /// Formats a list as one "n:  item" line per entry inside square brackets; an empty list
        /// gives "[]". Example: [7, 9] becomes "[0:  7", a newline, then "1:  9]".
        /// </summary>
        private static string numberedText<T>(List<T> items)
        {
            List<string> lines = new List<string>();
            for (int n = 0; n < items.Count; n++)
            {
                lines.Add(n + ":  " + items[n]);
            }
            return "[" + string.Join("\n", lines.ToArray()) + "]";
        }

        /// <summary>
        /// Follows branch links back to the connection that starts at a real item, the one that
        /// drives this connection. This never ends if the chain has no real source.
        /// </summary>
        private static Connection findRealSource(Connection connection)
        {
            // The loop stops at the first connection whose source has a parent item, and that
            // connection is returned.
            while (connection.Source.ParentDesignerItem == null)
            {
                connection = connection.Source.branchConnection;
            }
            return connection;
        }

        /// <summary>
        /// For each remote entry naming this node, finds where the named value lives in this node's
        /// local lists and appends its packed address. Analog entries go to Analogbroadcastlist and
        /// discrete entries to Discretebroadcastlist. Each entry gets three independent checks: a
        /// persistent input, a volatile input, and an index past the inputs, which names an output.
        /// A name found in no local list adds nothing, so one remote entry yields zero, one or two
        /// pairs.
        /// </summary>
        public void generateBroadcastList(Node blNode)
        {
            //Broadcast List
            string[] Alist = AnalogRemote.ToArray();
            // Array snapshots used to find positions. Nothing is added to the source lists during
            // this method, so each array and its list hold the same names.
            string[] Dlist = DiscreteRemote.ToArray();
            string[] AOlist = AnalogOutputs.ToArray();
            string[] ARlist = AnalogRetentive.ToArray();
            string[] DOlist = DiscreteOutputs.ToArray();
            string[] DRlist = DiscreteRetentive.ToArray();
            string[] ARVlist = AnalogRetentiveVolatile.ToArray();
            string[] DRVlist = DiscreteRetentiveVolatile.ToArray();
            // Analog remote entries are taken in list order, so the broadcast pairs follow the
            // order of AnalogRemote. Entries for other nodes are skipped.
            for (int i = 0; i < Alist.Length; i++)  //Generate Analog Broadcast data
            {
                char m = '.';
                // An entry such as N2.B5.It3 splits into N2, B5 and It3. Dropping the first
                // character of the first part leaves the node number 2.
                string[] RLS = Alist[i].Split(m);
                string nodeId = RLS[0].Substring(1, RLS[0].Length - 1);
                // Convert.ToInt16 throws if the part after the first character is not a number.
                // The same test is repeated before each of the three checks.
                if (blNode.NodeNumber == Convert.ToInt16(nodeId))
                {
                    string blockNum = RLS[1].Replace("B", "");
                    // The block number from B5 is looked up among this node's blocks.
                    VisualBlock BnumrealBlockVB = blNode.blockNum.findBlockNumber(Convert.ToInt16(blockNum));
                    // Removing "It" leaves the index; It3 gives 3.
                    string IoutNumber = RLS[2].Replace("It", "");
                    int temp = Convert.ToInt16(IoutNumber);
                    // First check: an index below the input count names an input. Only a
                    // persistent input has a local address here, its parameter name
                    // B<block>.P<parameterNumber>.
                    if (temp < BnumrealBlockVB.Inputs.Count)
                    {
                        int temp2 = BnumrealBlockVB.Inputs[temp].parameterNumber;
                        if (BnumrealBlockVB.Inputs[temp].Persistent)
                        {
                            IoutNumber = "P" + temp2;
                            // Built in the same B<block>.P<n> form that generateRetentive writes,
                            // so a persistent parameter is found in one of the retentive lists.
                            string iToFind = RLS[1] + "." + IoutNumber;
                            byte memType = 0;
                            ushort index = 0;
                            // The lists are tried in a fixed order, and the first list holding the
                            // name decides memType: analog outputs 1, discrete outputs 3, analog
                            // retentive 2, discrete retentive 4, analog volatile 5, discrete
                            // volatile 6.
                            if (AnalogOutputs.Contains(iToFind))
                            {
                                memType = 1;
                                // The loop does not stop at a match, so if a name occurred more
                                // than once the last position would be kept.
                                for (ushort z = 0; z < AOlist.Length; z++)
                                {
                                    if (AOlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (DiscreteOutputs.Contains(iToFind))
                            {
                                memType = 3;
                                for (ushort z = 0; z < DOlist.Length; z++)
                                {
                                    if (DOlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (ARlist.Contains(iToFind))
                            {
                                memType = 2;
                                for (ushort z = 0; z < ARlist.Length; z++)
                                {
                                    if (ARlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (DRlist.Contains(iToFind))
                            {
                                memType = 4;
                                for (ushort z = 0; z < DRlist.Length; z++)
                                {
                                    if (DRlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (ARVlist.Contains(iToFind))
                            {
                                memType = 5;
                                for (ushort z = 0; z < ARVlist.Length; z++)
                                {
                                    if (ARVlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (DRVlist.Contains(iToFind))
                            {
                                memType = 6;
                                for (ushort z = 0; z < DRVlist.Length; z++)
                                {
                                    if (DRVlist[z] == iToFind)
                                        index = z;
                                }
                            }

                            // memType stays 0 only when the name was in none of the six lists, and
                            // then no pair is added.
                            if (memType != 0)
                            {
                                // The index fills the upper 12 bits and memType the low 4.
                                // Example: index 20 with memType 1 gives 20 * 16 + 1 = 321, hex
                                // 0x0141. The ushort cast drops the high bits of any index of 4096
                                // or more.
                                ushort finalDataConn = (ushort)(index << 4);
                                finalDataConn += memType;

                                // Low byte first: 321 is stored as 0x41 and then 0x01.
                                Analogbroadcastlist.Add((byte)(finalDataConn & 0xFF));
                                Analogbroadcastlist.Add((byte)(finalDataConn >> 8));
                                // The printed form keeps the type and index unpacked, for example
                                // "1,20".
                                AnalogbroadcastlistPrintOut.Add(memType + "," + index);
                            }
                        }
                    }
                }
                // Second check, independent of the first: a volatile input maps to
                // B<block>.VP<volatileNumber>. An input that is both persistent and volatile
                // therefore adds two broadcast pairs.
                if (blNode.NodeNumber == Convert.ToInt16(nodeId))
                {
                    string blockNum = RLS[1].Replace("B", "");
                    VisualBlock BnumrealBlockVB = blNode.blockNum.findBlockNumber(Convert.ToInt16(blockNum));
                    string IoutNumber = RLS[2].Replace("It", "");
                    int temp = Convert.ToInt16(IoutNumber);
                    if (temp < BnumrealBlockVB.Inputs.Count)
                    {
                        int temp2 = BnumrealBlockVB.Inputs[temp].volatileNumber;
                        if (BnumrealBlockVB.Inputs[temp].Volatile)
                        {
                            // Example: input It1 of block 5 with volatileNumber 2 is looked up as
                            // B5.VP2.
                            IoutNumber = "VP" + temp2;
                            string iToFind = RLS[1] + "." + IoutNumber;
                            byte memType = 0;
                            ushort index = 0;
                            if (AnalogOutputs.Contains(iToFind))
                            {
                                memType = 1;
                                for (ushort z = 0; z < AOlist.Length; z++)
                                {
                                    if (AOlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (DiscreteOutputs.Contains(iToFind))
                            {
                                memType = 3;
                                for (ushort z = 0; z < DOlist.Length; z++)
                                {
                                    if (DOlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (ARlist.Contains(iToFind))
                            {
                                memType = 2;
                                for (ushort z = 0; z < ARlist.Length; z++)
                                {
                                    if (ARlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (DRlist.Contains(iToFind))
                            {
                                memType = 4;
                                for (ushort z = 0; z < DRlist.Length; z++)
                                {
                                    if (DRlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (ARVlist.Contains(iToFind))
                            {
                                memType = 5;
                                for (ushort z = 0; z < ARVlist.Length; z++)
                                {
                                    if (ARVlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (DRVlist.Contains(iToFind))
                            {
                                memType = 6;
                                for (ushort z = 0; z < DRVlist.Length; z++)
                                {
                                    if (DRVlist[z] == iToFind)
                                        index = z;
                                }
                            }

                            // Packed and appended exactly as in the first check.
                            if (memType != 0)
                            {
                                ushort finalDataConn = (ushort)(index << 4);
                                finalDataConn += memType;

                                Analogbroadcastlist.Add((byte)(finalDataConn & 0xFF));
                                Analogbroadcastlist.Add((byte)(finalDataConn >> 8));
                                AnalogbroadcastlistPrintOut.Add(memType + "," + index);
                            }
                        }
                    }
                }
                // Third check: an index at or past the input count names an output.
                // generateOutputs writes an output as output number + input count - 1, so this
                // step reverses it. With 3 inputs, It4 gives 4 - 3 + 1 = 2, looked up as
                // B<block>.O2.
                if (blNode.NodeNumber == Convert.ToInt16(nodeId))
                {
                    string IoutNumber = RLS[2].Replace("It", "");
                    string blockNum = RLS[1].Replace("B", "");
                    VisualBlock BnumrealBlockVB = blNode.blockNum.findBlockNumber(Convert.ToInt16(blockNum));
                    int temp = Convert.ToInt16(IoutNumber);

                    if (temp >= BnumrealBlockVB.Inputs.Count)
                    {
                        // An index exactly equal to the input count maps to output 1, the first
                        // output.
                        int temp2 = temp - BnumrealBlockVB.Inputs.Count + 1;
                        IoutNumber = "O" + temp2;
                        string iToFind = RLS[1] + "." + IoutNumber;
                        byte memType = 0;
                        ushort index = 0;
                        if (AnalogOutputs.Contains(iToFind))
                        {
                            memType = 1;
                            for (ushort z = 0; z < AOlist.Length; z++)
                            {
                                if (AOlist[z] == iToFind)
                                    index = z;
                            }
                        }
                        else if (DiscreteOutputs.Contains(iToFind))
                        {
                            memType = 3;
                            for (ushort z = 0; z < DOlist.Length; z++)
                            {
                                if (DOlist[z] == iToFind)
                                    index = z;
                            }
                        }
                        else if (ARlist.Contains(iToFind))
                        {
                            memType = 2;
                            for (ushort z = 0; z < ARlist.Length; z++)
                            {
                                if (ARlist[z] == iToFind)
                                    index = z;
                            }
                        }
                        else if (DRlist.Contains(iToFind))
                        {
                            memType = 4;
                            for (ushort z = 0; z < DRlist.Length; z++)
                            {
                                if (DRlist[z] == iToFind)
                                    index = z;
                            }
                        }
                        else if (ARVlist.Contains(iToFind))
                        {
                            memType = 5;
                            for (ushort z = 0; z < ARVlist.Length; z++)
                            {
                                if (ARVlist[z] == iToFind)
                                    index = z;
                            }
                        }
                        else if (DRVlist.Contains(iToFind))
                        {
                            memType = 6;
                            for (ushort z = 0; z < DRVlist.Length; z++)
                            {
                                if (DRVlist[z] == iToFind)
                                    index = z;
                            }
                        }

                        // An output found in neither output list nor any retentive list adds
                        // nothing.
                        if (memType != 0)
                        {
                            ushort finalDataConn = (ushort)(index << 4);
                            finalDataConn += memType;

                            Analogbroadcastlist.Add((byte)(finalDataConn & 0xFF));
                            Analogbroadcastlist.Add((byte)(finalDataConn >> 8));
                            AnalogbroadcastlistPrintOut.Add(memType + "," + index);
                        }
                    }
                }
            }
            //Discrete broadcast list
            for (int i = 0; i < Dlist.Length; i++)  //Generate Discrete Broadcast data
            {
                // Discrete remote entries get the same three checks and append to the discrete
                // lists. The lookup order and memType codes are the same, so a discrete entry can
                // still resolve to an analog list.
                char m = '.';
                string[] RLS = Dlist[i].Split(m);
                string nodeId = RLS[0].Substring(1, RLS[0].Length - 1);
                // Entries naming other nodes are skipped here too.
                if (blNode.NodeNumber == Convert.ToInt16(nodeId))
                {
                    byte memType = 0;
                    ushort index = 0;
                    string blockNum = RLS[1].Replace("B", "");
                    VisualBlock BnumrealBlockVB = blNode.blockNum.findBlockNumber(Convert.ToInt16(blockNum));
                    string IoutNumber = RLS[2].Replace("It", "");
                    int temp = Convert.ToInt16(IoutNumber);
                    if (temp < BnumrealBlockVB.Inputs.Count)
                    {
                        // Persistent input: looked up as B<block>.P<parameterNumber>, as in the
                        // analog loop.
                        if (BnumrealBlockVB.Inputs[temp].Persistent)
                        {
                            int temp2 = BnumrealBlockVB.Inputs[temp].parameterNumber;
                            IoutNumber = "P" + temp2;
                            string iToFind = RLS[1] + "." + IoutNumber;
                            if (AnalogOutputs.Contains(iToFind))
                            {
                                memType = 1;
                                for (ushort z = 0; z < AOlist.Length; z++)
                                {
                                    if (AOlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (DiscreteOutputs.Contains(iToFind))
                            {
                                memType = 3;
                                for (ushort z = 0; z < DOlist.Length; z++)
                                {
                                    if (DOlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (ARlist.Contains(iToFind))
                            {
                                memType = 2;
                                for (ushort z = 0; z < ARlist.Length; z++)
                                {
                                    if (ARlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (DRlist.Contains(iToFind))
                            {
                                memType = 4;
                                for (ushort z = 0; z < DRlist.Length; z++)
                                {
                                    if (DRlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (ARVlist.Contains(iToFind))
                            {
                                memType = 5;
                                for (ushort z = 0; z < ARVlist.Length; z++)
                                {
                                    if (ARVlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (DRVlist.Contains(iToFind))
                            {
                                memType = 6;
                                for (ushort z = 0; z < DRVlist.Length; z++)
                                {
                                    if (DRVlist[z] == iToFind)
                                        index = z;
                                }
                            }

                            if (memType != 0)
                            {
                                // Same packing: for example, index 3 with memType 4 gives 3 * 16 +
                                // 4 = 52, stored as 0x34 and 0x00.
                                ushort finalDataConn = (ushort)(index << 4);
                                finalDataConn += memType;

                                Discretebroadcastlist.Add((byte)(finalDataConn & 0xFF));
                                Discretebroadcastlist.Add((byte)(finalDataConn >> 8));
                                DiscretebroadcastlistPrintOut.Add(memType + "," + index);
                            }
                        }
                    }
                }
                // Volatile input: looked up as B<block>.VP<volatileNumber>, independent of the
                // persistent check above.
                if (blNode.NodeNumber == Convert.ToInt16(nodeId))
                {
                    byte memType = 0;
                    ushort index = 0;
                    string blockNum = RLS[1].Replace("B", "");
                    VisualBlock BnumrealBlockVB = blNode.blockNum.findBlockNumber(Convert.ToInt16(blockNum));
                    string IoutNumber = RLS[2].Replace("It", "");
                    int temp = Convert.ToInt16(IoutNumber);
                    if (temp < BnumrealBlockVB.Inputs.Count)
                    {
                        if (BnumrealBlockVB.Inputs[temp].Volatile)
                        {
                            int temp2 = BnumrealBlockVB.Inputs[temp].volatileNumber;
                            IoutNumber = "VP" + temp2;
                            string iToFind = RLS[1] + "." + IoutNumber;
                            if (AnalogOutputs.Contains(iToFind))
                            {
                                memType = 1;
                                for (ushort z = 0; z < AOlist.Length; z++)
                                {
                                    if (AOlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (DiscreteOutputs.Contains(iToFind))
                            {
                                memType = 3;
                                for (ushort z = 0; z < DOlist.Length; z++)
                                {
                                    if (DOlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (ARlist.Contains(iToFind))
                            {
                                memType = 2;
                                for (ushort z = 0; z < ARlist.Length; z++)
                                {
                                    if (ARlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (DRlist.Contains(iToFind))
                            {
                                memType = 4;
                                for (ushort z = 0; z < DRlist.Length; z++)
                                {
                                    if (DRlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (ARVlist.Contains(iToFind))
                            {
                                memType = 5;
                                for (ushort z = 0; z < ARVlist.Length; z++)
                                {
                                    if (ARVlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            else if (DRVlist.Contains(iToFind))
                            {
                                memType = 6;
                                for (ushort z = 0; z < DRVlist.Length; z++)
                                {
                                    if (DRVlist[z] == iToFind)
                                        index = z;
                                }
                            }
                            // The pair is added only when one of the six lists held the name.
                            if (memType != 0)
                            {
                                ushort finalDataConn = (ushort)(index << 4);
                                finalDataConn += memType;

                                Discretebroadcastlist.Add((byte)(finalDataConn & 0xFF));
                                Discretebroadcastlist.Add((byte)(finalDataConn >> 8));
                                DiscretebroadcastlistPrintOut.Add(memType + "," + index);
                            }
                        }
                    }
                }
                // Output named by an index at or past the input count, mapped back to B<block>.O<k
                // - inputs + 1>.
                if (blNode.NodeNumber == Convert.ToInt16(nodeId))
                {
                    byte memType = 0;
                    ushort index = 0;
                    string IoutNumber = RLS[2].Replace("It", "");
                    string blockNum = RLS[1].Replace("B", "");
                    VisualBlock BnumrealBlockVB = blNode.blockNum.findBlockNumber(Convert.ToInt16(blockNum));
                    int temp = Convert.ToInt16(IoutNumber);

                    // Indexes below the input count were handled by the two checks above and are
                    // skipped here.
                    if (temp >= BnumrealBlockVB.Inputs.Count)
                    {
                        int temp2 = temp - BnumrealBlockVB.Inputs.Count + 1;
                        IoutNumber = "O" + temp2;
                        string iToFind = RLS[1] + "." + IoutNumber;
                        if (AnalogOutputs.Contains(iToFind))
                        {
                            memType = 1;
                            for (ushort z = 0; z < AOlist.Length; z++)
                            {
                                if (AOlist[z] == iToFind)
                                    index = z;
                            }
                        }
                        else if (DiscreteOutputs.Contains(iToFind))
                        {
                            memType = 3;
                            for (ushort z = 0; z < DOlist.Length; z++)
                            {
                                if (DOlist[z] == iToFind)
                                    index = z;
                            }
                        }
                        else if (ARlist.Contains(iToFind))
                        {
                            memType = 2;
                            for (ushort z = 0; z < ARlist.Length; z++)
                            {
                                if (ARlist[z] == iToFind)
                                    index = z;
                            }
                        }
                        else if (DRlist.Contains(iToFind))
                        {
                            memType = 4;
                            for (ushort z = 0; z < DRlist.Length; z++)
                            {
                                if (DRlist[z] == iToFind)
                                    index = z;
                            }
                        }
                        else if (ARVlist.Contains(iToFind))
                        {
                            memType = 5;
                            for (ushort z = 0; z < ARVlist.Length; z++)
                            {
                                if (ARVlist[z] == iToFind)
                                    index = z;
                            }
                        }
                        else if (DRVlist.Contains(iToFind))
                        {
                            memType = 6;
                            for (ushort z = 0; z < DRVlist.Length; z++)
                            {
                                if (DRVlist[z] == iToFind)
                                    index = z;
                            }
                        }
                        if (memType != 0)
                        {
                            ushort finalDataConn = (ushort)(index << 4);
                            finalDataConn += memType;

                            // Low byte first, as in every other packed pair.
                            Discretebroadcastlist.Add((byte)(finalDataConn & 0xFF));
                            Discretebroadcastlist.Add((byte)(finalDataConn >> 8));
                            DiscretebroadcastlistPrintOut.Add(memType + "," + index);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks block slots 0 to MAX_NUM_BLOCKS - 1 over the block list keyed by block number.
        /// Each used slot appends one function byte and one name.
        /// </summary>
        public void generateblockwareFunctionSequence(Node bNode)
        {
            BlockNumberList blockNumList = bNode.blockNum;
            for (int x = 0; x < BelviLia.GlobalVariables.MAX_NUM_BLOCKS; x++)
            {
                if (!blockNumList.numberedVisualBlockList.ContainsKey(x))
                {
                    blockwareFunctionSequence.Add(0); //num zero for empty block?
                    ordereredFunctionNames.Add("");
                }
                else if (blockNumList.numberedVisualBlockList[x].blockNumber == x)
                {
                    // Convert.ToByte throws if FunctionNum is negative or above 255.
                    blockwareFunctionSequence.Add(Convert.ToByte(blockNumList.numberedVisualBlockList[x].FunctionNum));
                    ordereredFunctionNames.Add(blockNumList.numberedVisualBlockList[x].DisplayName);
                }
            }
        }

        // Find and safe all needed outputs for a nodes blockware
        public void generateOutputs(Node oNode, bool genRemote)
        {
            //lists each node will reset constantly
            AnalogOutputs = new List<string>();
            // Only the two output lists restart here. The remote lists are never reset, so they
            // keep growing over the constructor's calls for all nodes.
            DiscreteOutputs = new List<string>();


            // Works in two passes. The first lists every block's outputs and sorts connections
            // into two groups: RealConnections holds data tags feeding a block's input.
            // temporaryInputConnections holds block outputs feeding an alarm tag, a data tag or an
            // offpage connector that reaches another node. The second pass runs only when
            // genRemote is true and turns both groups into remote entries named after oNode.
            BlockNumberList blockNumList = oNode.blockNum;

            // Connections whose real source is a data tag and whose sink is the block being
            // scanned.
            List<Connection> RealConnections = new List<Connection>();
            // Connections carrying a block output to an alarm tag, a data tag or an offpage
            // connector that reaches another node.
            List<Connection> temporaryInputConnections = new List<Connection>();

            // Keys are tried from 0 up to the item count minus 1, and a gap in the keys is skipped
            // by the ContainsKey test.
            for (int x = 0; x < blockNumList.numberedDesignerItemList.Count; x++)
            {
                if (blockNumList.numberedDesignerItemList.ContainsKey(x))
                {
                    DesignerItem DI = blockNumList.numberedDesignerItemList[x];
                    if (DI != null)
                    {
                        // A null content shows a message and the loop moves on to the next key.
                        VisualBlock vb = (VisualBlock)DI.Content;
                        if (vb != null)
                        {
                            if (vb.Outputs != null)
                            {
                                //import outputs into a list
                                BelviLia.Output[] SourceArray = new BelviLia.Output[vb.Outputs.Count];
                                // Every output is first placed at outputNumber - 1, so all outputs
                                // are listed whether connected or not. This needs output numbers
                                // to run from 1 up to the output count.
                                foreach (BelviLia.Output aOutput in vb.Outputs)
                                {
                                    SourceArray[(aOutput.outputNumber) - 1] = aOutput;
                                }
                                List<Connector> connectors = new List<Connector>();
                                // Connectors are read only for keys above 3. Items with keys 0 to
                                // 3 still have their outputs listed, but none of their connections
                                // are examined.
                                if (x > 3)
                                {
                                    DesignerCanvas parentDesignerItem = (DesignerCanvas)DI.Parent;
                                    if (parentDesignerItem != null)
                                        parentDesignerItem.GetConnectors(DI, connectors);
                                }
                                foreach (Connector theConnector in connectors)
                                {
                                    foreach (Connection theConnection in theConnector.Connections)
                                    {
                                        // Each connection's branch connector holds the branches
                                        // leading off it. A branch ending at an alarm tag, a data
                                        // tag, or an offpage connector that reaches another node
                                        // is kept for the remote pass.
                                        Connector bConnector = theConnection.getBranchConnector();
                                        if (bConnector.Connections.Count > 0)
                                        {
                                            for (int z = 0; z < bConnector.Connections.Count; z++)
                                            {
                                                Connection branchConnection = bConnector.Connections[z];
                                                if (branchConnection.Sink.ParentDesignerItem.itemType == "AlarmTagFlag")
                                                {
                                                    temporaryInputConnections.Add(branchConnection);
                                                }
                                                if (branchConnection.Sink.ParentDesignerItem.itemType == "DataTagFlag")
                                                {
                                                    temporaryInputConnections.Add(branchConnection);
                                                }

                                                if (branchConnection.Sink.ParentDesignerItem.itemType == "OffpageConnector")
                                                {
                                                    OffPageConnector SourceOPB = branchConnection.Sink.ParentDesignerItem.offscreenBlock;
                                                    // foundInOther ends true only if the list is
                                                    // non-empty and every linked offpage sits on a
                                                    // canvas of this node. The first canvas belonging to
                                                    // another node sets it false and stops the loop.
                                                    // When it is false, which includes an empty list,
                                                    // the branch is kept.
                                                    bool foundInOther = false;
                                                    if (SourceOPB != null)
                                                    {
                                                        foreach (DesignerItem OPB in SourceOPB.theseOffpages)
                                                        {
                                                            // Each linked offpage item's parent is cast to
                                                            // DesignerCanvas, and the canvas's Node is compared
                                                            // with oNode's number.
                                                            DesignerCanvas parentCheck = (DesignerCanvas)OPB.Parent;
                                                            if (parentCheck.Node != oNode.NodeNumber)
                                                            {
                                                                foundInOther = false;
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                foundInOther = true;
                                                            }

                                                        }

                                                        if (foundInOther == false)
                                                        {
                                                            temporaryInputConnections.Add(branchConnection);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // An offpage connector with no offpage data only
                                                        // shows a message; the branch is not kept.
                                                        MessageBox.Show("An offpage connector has no offpage data", "", MessageBoxButton.OK);
                                                    }

                                                }

                                            }

                                        }
                                        // A null source item marks a branch connection, and
                                        // findRealSource follows branch links back to the
                                        // connection that starts at a real item.
                                        if (theConnection.Source.ParentDesignerItem == null) // Branch connection
                                        {
                                            Connection realSourceConnection = findRealSource(theConnection);

                                            // A data tag driving an input of the block being
                                            // scanned makes that input a remote input.
                                            if (realSourceConnection.Source.ParentDesignerItem.itemType == "DataTagFlag")
                                            {
                                                if (theConnection.Sink.ParentDesignerItem == DI)
                                                {
                                                    RealConnections.Add(theConnection);
                                                }
                                            }
                                            // An output of this block leaving for another item:
                                            // the slot for the branch's own output number takes
                                            // the real source's Output. The sink is then sorted by
                                            // type as for the branches above.
                                            if (realSourceConnection.Output != null && theConnection.Sink.ParentDesignerItem != DI)
                                            {
                                                SourceArray[(theConnection.Output.outputNumber) - 1] = realSourceConnection.Output;

                                                if (theConnection.Sink.ParentDesignerItem.itemType == "AlarmTagFlag")
                                                {
                                                    temporaryInputConnections.Add(theConnection);
                                                }
                                                if (theConnection.Sink.ParentDesignerItem.itemType == "DataTagFlag")
                                                {
                                                    temporaryInputConnections.Add(theConnection);
                                                }
                                                // The offpage test is the same as above: the
                                                // connection is kept only if some linked offpage is
                                                // on another node or none are linked.
                                                if (theConnection.Sink.ParentDesignerItem.itemType == "OffpageConnector")
                                                {
                                                    OffPageConnector SourceOPB = theConnection.Sink.ParentDesignerItem.offscreenBlock;
                                                    bool foundInOther = false;
                                                    if (SourceOPB != null)
                                                    {
                                                        foreach (DesignerItem OPB in SourceOPB.theseOffpages)
                                                        {
                                                            DesignerCanvas parentCheck = (DesignerCanvas)OPB.Parent;
                                                            if (parentCheck.Node != oNode.NodeNumber)
                                                            {
                                                                foundInOther = false;
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                foundInOther = true;
                                                            }
                                                        }
                                                        if (foundInOther == false)
                                                        {
                                                            temporaryInputConnections.Add(theConnection);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        MessageBox.Show("An offpage connector has no offpage data", "", MessageBoxButton.OK);
                                                    }
                                                }
                                            }
                                        }
                                        else if (theConnection.Sink.ParentDesignerItem != null)
                                        {
                                            if (theConnection.Source.ParentDesignerItem.itemType == "DataTagFlag")
                                            {
                                                if (theConnection.Sink.ParentDesignerItem == DI)
                                                {
                                                    RealConnections.Add(theConnection);
                                                }
                                            }
                                            if (theConnection.Output != null && theConnection.Sink.ParentDesignerItem != DI)
                                            {
                                                // The slot takes the connection's Output object,
                                                // whose valType then decides the list below.
                                                SourceArray[(theConnection.Output.outputNumber) - 1] = theConnection.Output;
                                                if (theConnection.Sink.ParentDesignerItem.itemType == "AlarmTagFlag")
                                                {
                                                    temporaryInputConnections.Add(theConnection);
                                                }
                                                if (theConnection.Sink.ParentDesignerItem.itemType == "DataTagFlag")
                                                {
                                                    temporaryInputConnections.Add(theConnection);
                                                }

                                                if (theConnection.Sink.ParentDesignerItem.itemType == "OffpageConnector")
                                                {
                                                    OffPageConnector SourceOPB = theConnection.Sink.ParentDesignerItem.offscreenBlock;
                                                    bool foundInOther = false;
                                                    if (SourceOPB != null)
                                                    {
                                                        foreach (DesignerItem OPB in SourceOPB.theseOffpages)
                                                        {
                                                            DesignerCanvas parentCheck = (DesignerCanvas)OPB.Parent;
                                                            if (parentCheck.Node != oNode.NodeNumber)
                                                            {
                                                                foundInOther = false;
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                foundInOther = true;
                                                            }
                                                        }
                                                        if (foundInOther == false)
                                                        {
                                                            temporaryInputConnections.Add(theConnection);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        MessageBox.Show("An offpage connector has no offpage data", "", MessageBoxButton.OK);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Sort outputs into the order they should be printed by blockware.
                                for (int z = 0; z < SourceArray.Length; z++)
                                {
                                    // Outputs are appended in output-number order within each
                                    // block, with blocks in key order, so a name's position in its
                                    // list is its index. Bit goes to the discrete list and any
                                    // other valType to the analog list. Example: block 4 with
                                    // analog output 1 and Bit output 2 adds B4.O1 to AnalogOutputs
                                    // and B4.O2 to DiscreteOutputs.
                                    if (SourceArray[z] != null)
                                    {
                                        if (SourceArray[z].valType != "Bit")
                                            AnalogOutputs.Add("B" + vb.blockNumber + ".O" + SourceArray[z].outputNumber);
                                        else
                                            DiscreteOutputs.Add("B" + vb.blockNumber + ".O" + SourceArray[z].outputNumber);
                                    }
                                }
                            }
                            else
                            { MessageBox.Show("Outputs missing for block", "", MessageBoxButton.OK); }
                        }
                        else
                        {
                            // A missing block shows a message and skips only that block.
                            MessageBox.Show("DesignerItem for Block " + x + " is missing block data", "", MessageBoxButton.OK);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Block array is missing data for block # " + x, "", MessageBoxButton.OK);
                    }
                }
            }
            //Import all Remote Analog Inputs in blockware order

            if (genRemote == true)
            {
                // Data-tag inputs are sorted by the name of the data tag at their real source.
                // Remote entries for these inputs therefore come out in tag-name order, not
                // drawing order.
                List<Connection> realConnOrdered = RealConnections.OrderBy(connection => findRealSource(connection).Source.ParentDesignerItem.dt.Name).ToList();
                foreach (Connection aConnection in realConnOrdered)
                {
                    if (aConnection != null)
                    {
                        DesignerItem sinkDI = aConnection.Sink.ParentDesignerItem;
                        VisualBlock sinkVB = (VisualBlock)sinkDI.Content;
                        // The input's valType picks the list, and the index is inputNumber - 1.
                        // Example: input 1 of block 6 on node 2 becomes N2.B6.It0. The Contains
                        // check keeps one entry even when several tags feed the same input.
                        if (aConnection.Input.valType != "Bit")
                        {
                            if (!AnalogRemote.Contains("N" + oNode.NodeNumber + ".B" + sinkVB.blockNumber + ".It" + (aConnection.Input.inputNumber - 1)))
                                AnalogRemote.Add("N" + oNode.NodeNumber + ".B" + sinkVB.blockNumber + ".It" + (aConnection.Input.inputNumber - 1));
                        }
                        else
                        {
                            if (!DiscreteRemote.Contains("N" + oNode.NodeNumber + ".B" + sinkVB.blockNumber + ".It" + (aConnection.Input.inputNumber - 1)))
                                DiscreteRemote.Add("N" + oNode.NodeNumber + ".B" + sinkVB.blockNumber + ".It" + (aConnection.Input.inputNumber - 1));   // it may be an output as well depending on the recorded node number
                        }
                    }
                }


                // Each kept connection gets a sort key: its sink's tag or offpage name followed by
                // _AT, _DT or _OP.
                List<string> CorrectInputOrder = new List<string>();
                foreach (Connection aConnection in temporaryInputConnections)
                { //potential multiple inout conns[will save time not including], output conns[will save time not including], parsing exceptions
                    if (aConnection.Sink.ParentDesignerItem.itemType == "AlarmTagFlag")
                    {
                        CorrectInputOrder.Add(aConnection.Sink.ParentDesignerItem.at.Name + "_AT");
                    }
                    if (aConnection.Sink.ParentDesignerItem.itemType == "DataTagFlag")
                    {
                        CorrectInputOrder.Add(aConnection.Sink.ParentDesignerItem.dt.Name + "_DT");
                    }
                    if (aConnection.Sink.ParentDesignerItem.itemType == "OffpageConnector")
                    {
                        CorrectInputOrder.Add(aConnection.Sink.ParentDesignerItem.offscreenBlock.Name + "_OP");
                    }

                }
                // Keys are sorted with the default string comparison, so remote entries for
                // outputs follow the sink names' order.
                List<string> ConnOrdered = CorrectInputOrder.OrderBy(connection => connection).ToList();
                List<Connection> CorrectInputOrderconnlist = new List<Connection>();
                // Each key pulls back every kept connection of its type whose sink has that name.
                // Equal keys therefore add the same connections more than once, and the Contains
                // checks below keep the remote lists free of duplicates.
                foreach (string findConn in ConnOrdered)
                {
                    // The last three characters give the type and the rest of the key is the name
                    // matched against the sink.
                    if (findConn.Substring(findConn.Length - 3, 3) == "_DT")
                    {
                        foreach (Connection aConnection in temporaryInputConnections)
                        {
                            if (aConnection.Sink.ParentDesignerItem.itemType == "DataTagFlag")
                            {
                                if (aConnection.Sink.ParentDesignerItem.dt.Name == findConn.Substring(0, findConn.Length - 3))
                                {
                                    CorrectInputOrderconnlist.Add(aConnection);
                                }
                            }
                        }
                    }
                    if (findConn.Substring(findConn.Length - 3, 3) == "_AT")
                    {
                        foreach (Connection aConnection in temporaryInputConnections)
                        {
                            if (aConnection.Sink.ParentDesignerItem.itemType == "AlarmTagFlag")
                            {
                                if (aConnection.Sink.ParentDesignerItem.at.Name == findConn.Substring(0, findConn.Length - 3))
                                {
                                    CorrectInputOrderconnlist.Add(aConnection);
                                }
                            }
                        }
                    }
                    if (findConn.Substring(findConn.Length - 3, 3) == "_OP")
                    {
                        foreach (Connection aConnection in temporaryInputConnections)
                        {
                            if (aConnection.Sink.ParentDesignerItem.itemType == "OffpageConnector")
                            {
                                if (aConnection.Sink.ParentDesignerItem.offscreenBlock.Name == findConn.Substring(0, findConn.Length - 3))
                                {
                                    CorrectInputOrderconnlist.Add(aConnection);
                                }
                            }
                        }
                    }

                }
                //Import all broadcast Analog Inputs and outputs
                foreach (Connection aConnection in CorrectInputOrderconnlist)
                {
                    if (aConnection != null)
                    {
                        // For a branch, the driving block is found by following branch links until
                        // a source item is set. The do loop runs only when the first link is
                        // itself a branch.
                        if (aConnection.Source.ParentDesignerItem == null)
                        {
                            Connection bConnector = aConnection.Source.branchConnection; // Grab pushing connector
                            if (bConnector.Source.ParentDesignerItem == null)
                            {
                                do
                                {
                                    bConnector = bConnector.Source.branchConnection;
                                } while (bConnector.Source.ParentDesignerItem == null);
                            }
                            // The entry is named after the block that drives the value, not after
                            // the tag or offpage sink.
                            DesignerItem blockToAppend = bConnector.Source.ParentDesignerItem;
                            VisualBlock sinkVB = (VisualBlock)blockToAppend.Content;
                            if (bConnector.Output.valType != "Bit")
                            {
                                // Outputs are numbered after the inputs in the It scheme: output
                                // number + input count - 1. For a block with 2 inputs, output 1
                                // becomes It2, and generateBroadcastList reverses this. The
                                // driving output's valType picks the list.
                                if (!AnalogRemote.Contains("N" + oNode.NodeNumber + ".B" + sinkVB.blockNumber + ".It" + ((bConnector.Output.outputNumber) + sinkVB.Inputs.Count - 1)))
                                    AnalogRemote.Add("N" + oNode.NodeNumber + ".B" + sinkVB.blockNumber + ".It" + ((bConnector.Output.outputNumber) + sinkVB.Inputs.Count - 1)); //append inputs
                            }
                            else
                            {
                                if (!DiscreteRemote.Contains("N" + oNode.NodeNumber + ".B" + sinkVB.blockNumber + ".It" + ((bConnector.Output.outputNumber) + sinkVB.Inputs.Count - 1)))
                                    DiscreteRemote.Add("N" + oNode.NodeNumber + ".B" + sinkVB.blockNumber + ".It" + ((bConnector.Output.outputNumber) + sinkVB.Inputs.Count - 1)); //append inputs
                            }
                        }
                        else
                        {
                            // A direct connection already names the driving block as its source
                            // item.
                            DesignerItem blockToAppend = aConnection.Source.ParentDesignerItem;
                            VisualBlock sinkVB = (VisualBlock)blockToAppend.Content;
                            if (aConnection.Output.valType != "Bit")
                            {
                                if (!AnalogRemote.Contains("N" + oNode.NodeNumber + ".B" + sinkVB.blockNumber + ".It" + ((aConnection.Output.outputNumber) + sinkVB.Inputs.Count - 1)))
                                    AnalogRemote.Add("N" + oNode.NodeNumber + ".B" + sinkVB.blockNumber + ".It" + ((aConnection.Output.outputNumber) + sinkVB.Inputs.Count - 1)); //append inputs
                            }
                            else
                            {
                                if (!DiscreteRemote.Contains("N" + oNode.NodeNumber + ".B" + sinkVB.blockNumber + ".It" + ((aConnection.Output.outputNumber) + sinkVB.Inputs.Count - 1)))
                                    DiscreteRemote.Add("N" + oNode.NodeNumber + ".B" + sinkVB.blockNumber + ".It" + ((aConnection.Output.outputNumber) + sinkVB.Inputs.Count - 1)); //append inputs
                            }
                        }
                    }
                }
                
                
            }
        }

        /// <summary>
        /// Lists the persistent parameters of rNode's blocks in the four retentive name lists, with
        /// value lists at matching positions. Parameters are split by Bit versus other valType and
        /// by Volatile. Blocks are taken in key order and parameters in parameter order within a
        /// block, so a name's position is its index for the lookups in generateInputConnections and
        /// generateBroadcastList.
        /// </summary>
        public void generateRetentive(Node rNode)
        {
            BlockNumberList blockNumList = rNode.blockNum;
            // Uses the same key walk as generateOutputs, from 0 up to the item count minus 1.
            for (int x = 0; x < blockNumList.numberedDesignerItemList.Count; x++)
            {
                if (blockNumList.numberedDesignerItemList.ContainsKey(x))
                {
                    DesignerItem DI = blockNumList.numberedDesignerItemList[x];
                    VisualBlock vb = (VisualBlock)DI.Content;
                    BelviLia.Input[] SourceArray = new BelviLia.Input[vb.Inputs.Count];
                    // Persistent inputs are placed at parameterNumber - 1, so parameter numbers
                    // must run from 1 up to no more than the input count. Slots of non-persistent
                    // inputs stay null and are skipped below.
                    foreach (BelviLia.Input aInput in vb.Inputs)
                    {
                        if (aInput.Persistent)
                            SourceArray[(aInput.parameterNumber) - 1] = aInput;
                    }
                    List<Connector> connectors = new List<Connector>();



                    // As in generateOutputs, connections are examined only for keys above 3.
                    if (x > 3)
                    {
                        DesignerCanvas parentDesignerItem = (DesignerCanvas)DI.Parent;
                        if (parentDesignerItem != null)
                            parentDesignerItem.GetConnectors(DI, connectors);
                    }
                    foreach (Connector theConnector in connectors)
                    {

                        foreach (Connection theConnection in theConnector.Connections)
                        {
                            // A connection from another item onto a persistent input puts that
                            // connection's Input object in the parameter's slot. A branch is
                            // judged by its real source, so a loop back from the same block
                            // changes nothing.
                            if (theConnection.Source.ParentDesignerItem == null) // Branch connection
                            {
                                Connection realSourceConnection = findRealSource(theConnection);
                                if (realSourceConnection.Source.ParentDesignerItem != DI)
                                {
                                    if (theConnection.Input != null)
                                    {
                                        if (theConnection.Input.Persistent)
                                        {
                                            SourceArray[(theConnection.Input.parameterNumber) - 1] = theConnection.Input;
                                        }
                                    }
                                }

                            }
                            else if (theConnection.Source.ParentDesignerItem != DI)
                            {
                                if (theConnection.Input != null)
                                {
                                    if (theConnection.Input.Persistent)
                                    {
                                        SourceArray[(theConnection.Input.parameterNumber) - 1] = theConnection.Input;
                                    }
                                }
                            }
                        }
                    }

                    // Example: block 3 with an analog parameter 1 and a volatile Bit parameter
                    // with volatileNumber 2 adds B3.P1 to AnalogRetentive and B3.VP2 to
                    // DiscreteRetentiveVolatile. Each value goes into the matching value list at
                    // the same position.
                    for (int z = 0; z < SourceArray.Length; z++)
                    // Organize Retentive by valType(analog vs discrete) and then by volatile Persistence.
                    {

                        if (SourceArray[z] != null)
                        {

                            if (SourceArray[z].valType != "Bit" && SourceArray[z].Volatile == false)
                            {
                                // The P name uses parameterNumber, which matches the name
                                // generateInputConnections builds for an unconnected parameter.
                                AnalogRetentive.Add("B" + vb.blockNumber + ".P" + SourceArray[z].parameterNumber);
                                AnalogRetentiveValue.Add(SourceArray[z].Value);
                            }


                            else if (SourceArray[z].valType != "Bit" && SourceArray[z].Volatile == true)
                            {
                                // Volatile names use volatileNumber rather than parameterNumber.
                                AnalogRetentiveVolatile.Add("B" + vb.blockNumber + ".VP" + SourceArray[z].volatileNumber);
                                AnalogRetentiveVolatileValue.Add(SourceArray[z].Value);

                            }


                            else if (SourceArray[z].valType == "Bit" && SourceArray[z].Volatile == true)
                            {
                                DiscreteRetentiveVolatile.Add("B" + vb.blockNumber + ".VP" + SourceArray[z].volatileNumber);
                                DiscreteRetentiveVolatileValue.Add(SourceArray[z].Value);

                            }

                            else
                            {
                                // The last branch catches parameters that are Bit and not
                                // volatile.
                                DiscreteRetentive.Add("B" + vb.blockNumber + ".P" + SourceArray[z].parameterNumber);
                                DiscreteRetentiveValue.Add(SourceArray[z].Value);
                            }
                        }
                    }
                }

            }

        }

        //Find and show all needed input connections for a nodes blockware
        public void generateInputConnections(Node iNode)
        {
            // For each block of iNode, finds the source of each input and names it. It then looks
            // the name up in the local, retentive and remote lists and appends two packed bytes
            // per filled slot to InputConnections, plus matching print entries. Outputs, retentive
            // and remote lists must all be complete before this runs.
            BlockNumberList blockNumList = iNode.blockNum;

            // Uses the same key walk as the other generators.
            for (int x = 0; x < blockNumList.numberedDesignerItemList.Count; x++)
            {
                if (blockNumList.numberedDesignerItemList.ContainsKey(x))
                {
                    DesignerItem DI = blockNumList.numberedDesignerItemList[x];
                    VisualBlock vb = (VisualBlock)DI.Content;
                    BelviLia.Input[] PersistentSourceArray = new BelviLia.Input[vb.Inputs.Count];
                    BelviLia.Input[] InputSourceArray = new BelviLia.Input[vb.Inputs.Count];
                    foreach (BelviLia.Input aInput in vb.Inputs)
                    {
                        // Sources from an earlier run are cleared, so a source is set only by a
                        // connection found in this run.
                        aInput.source = null;
                        // Persistent inputs fill PersistentSourceArray by parameterNumber and the
                        // rest fill InputSourceArray by inputNumber. Both arrays have the input
                        // count as their length.
                        if (aInput.Persistent)
                        {
                            PersistentSourceArray[(aInput.parameterNumber) - 1] = aInput;
                        }
                        else
                        {
                            InputSourceArray[(aInput.inputNumber) - 1] = aInput;
                        }
                        // The label uses inputNumber for persistent and ordinary inputs alike.
                        InputConnBlocknumb.Add("[B." + vb.blockNumber + ", I." + aInput.inputNumber + "]");
                    }
                    List<Connector> connectors = new List<Connector>();

                    // Again, only keys above 3 have their connections read.
                    if (x > 3)
                    {
                        DesignerCanvas parentDesignerItem = (DesignerCanvas)DI.Parent;
                        if (parentDesignerItem != null)
                            parentDesignerItem.GetConnectors(DI, connectors);
                    }
                    foreach (Connector theConnector in connectors)
                    {
                        foreach (Connection theConnection in theConnector.Connections)
                        {
                            // For a branch, the real driving connection decides the case, while
                            // theConnection.Input is the input whose source gets set.
                            if (theConnection.Source.ParentDesignerItem == null)
                            {
                                Connection realSourceConnection = findRealSource(theConnection);
                                // A persistent input fed by something other than a block or an
                                // offpage connector, such as a tag, keeps a null source. It is
                                // later addressed as its own retentive parameter.
                                if (realSourceConnection.Source.ParentDesignerItem != DI && theConnection.Input != null && theConnection.Input.Persistent == true && realSourceConnection.Source.ParentDesignerItem.itemType != "Block" && realSourceConnection.Source.ParentDesignerItem.itemType != "OffpageConnector")
                                {
                                    PersistentSourceArray[(theConnection.Input.parameterNumber) - 1] = theConnection.Input;
                                }
                                else if (realSourceConnection.Source.ParentDesignerItem != DI && theConnection.Input != null && theConnection.Input.Persistent == true && realSourceConnection.Source.ParentDesignerItem.itemType == "Block")
                                {
                                    // A block source is named as its local output, for example
                                    // B2.O1, using the real source connection's output number.
                                    VisualBlock sourceVB = (VisualBlock)(realSourceConnection.Source.ParentDesignerItem.Content);
                                    theConnection.Input.source = "B" + sourceVB.blockNumber + ".O" + realSourceConnection.Output.outputNumber;
                                    PersistentSourceArray[(theConnection.Input.parameterNumber) - 1] = theConnection.Input;
                                }
                                else if (realSourceConnection.Source.ParentDesignerItem != DI && theConnection.Input != null && theConnection.Input.Persistent == true && realSourceConnection.Source.ParentDesignerItem.itemType == "OffpageConnector")
                                {
                                    // A persistent input fed through an offpage connector gets a
                                    // source only if that connector's Source item is itself an
                                    // offpage connector. Otherwise the slot keeps the input object
                                    // placed there at the start.
                                    if (realSourceConnection.Source.ParentDesignerItem.offscreenBlock.Source.itemType == "OffpageConnector")
                                    {
                                        VisualBlock sourceVB = (VisualBlock)(realSourceConnection.Source.ParentDesignerItem.offscreenBlock.SourceBlock.Content);
                                        DesignerCanvas parent = (DesignerCanvas)realSourceConnection.Source.ParentDesignerItem.offscreenBlock.SourceBlock.Parent;
                                        // When the driving block is on another node's canvas, the
                                        // source is its remote name N<node>.B<block>.It<output +
                                        // inputs - 1>, the form generateOutputs writes for that
                                        // node. On this node the source is the local output name
                                        // instead.
                                        if (parent.Node != iNode.NodeNumber)
                                            theConnection.Input.source = "N" + parent.Node + ".B" + sourceVB.blockNumber + ".It" + ((realSourceConnection.Source.ParentDesignerItem.offscreenBlock.SourceOut.outputNumber) + sourceVB.Inputs.Count - 1);
                                        else
                                            theConnection.Input.source = "B" + sourceVB.blockNumber + ".O" + realSourceConnection.Output.outputNumber;
                                        PersistentSourceArray[(theConnection.Input.parameterNumber) - 1] = theConnection.Input;
                                    }
                                }
                                else if (realSourceConnection.Source.ParentDesignerItem != DI && theConnection.Input != null && theConnection.Input.Persistent == false && realSourceConnection.Source.ParentDesignerItem.itemType == "Block")
                                {
                                    // An ordinary input fed by a block gets the local output name
                                    // and fills its input slot.
                                    VisualBlock sourceVB = (VisualBlock)(realSourceConnection.Source.ParentDesignerItem.Content);
                                    theConnection.Input.source = "B" + sourceVB.blockNumber + ".O" + realSourceConnection.Output.outputNumber;
                                    InputSourceArray[(theConnection.Input.inputNumber) - 1] = theConnection.Input;
                                }

                                else if (realSourceConnection.Source.ParentDesignerItem != DI && theConnection.Input != null && theConnection.Input.Persistent == false && realSourceConnection.Source.ParentDesignerItem.itemType == "OffpageConnector")
                                {
                                    VisualBlock sourceVB = (VisualBlock)(realSourceConnection.Source.ParentDesignerItem.offscreenBlock.SourceBlock.Content);
                                    DesignerCanvas parent = (DesignerCanvas)realSourceConnection.Source.ParentDesignerItem.offscreenBlock.SourceBlock.Parent;
                                    // Same node test as for parameters. Example: output 1 of block
                                    // 9 with 2 inputs on node 3 becomes N3.B9.It2.
                                    if (parent.Node != iNode.NodeNumber)
                                        theConnection.Input.source = "N" + parent.Node + ".B" + ((VisualBlock)(realSourceConnection.Source.ParentDesignerItem.offscreenBlock.SourceBlock.Content)).blockNumber + ".It" + ((realSourceConnection.Source.ParentDesignerItem.offscreenBlock.SourceOut.outputNumber) + ((VisualBlock)(realSourceConnection.Source.ParentDesignerItem.offscreenBlock.SourceBlock.Content)).Inputs.Count - 1);
                                    else
                                        theConnection.Input.source = "B" + sourceVB.blockNumber + ".O" + realSourceConnection.Output.outputNumber;
                                    InputSourceArray[(theConnection.Input.inputNumber) - 1] = theConnection.Input;
                                }

                            }
                            else if (theConnection.Source.ParentDesignerItem != DI && theConnection.Input != null && theConnection.Input.Persistent == true && theConnection.Source.ParentDesignerItem.itemType != "Block" && theConnection.Source.ParentDesignerItem.itemType != "OffpageConnector")
                            {
                                // Direct connections follow the same cases, using the connection's
                                // own source item and Output.
                                PersistentSourceArray[(theConnection.Input.parameterNumber) - 1] = theConnection.Input;
                            }
                            else if (theConnection.Source.ParentDesignerItem != DI && theConnection.Input != null && theConnection.Input.Persistent == true && theConnection.Source.ParentDesignerItem.itemType == "Block")
                            {
                                // The local output name uses the direct connection's Output
                                // number.
                                VisualBlock sourceVB = (VisualBlock)(theConnection.Source.ParentDesignerItem.Content);
                                theConnection.Input.source = "B" + sourceVB.blockNumber + ".O" + theConnection.Output.outputNumber;
                                PersistentSourceArray[(theConnection.Input.parameterNumber) - 1] = theConnection.Input;
                            }
                            else if (theConnection.Source.ParentDesignerItem != DI && theConnection.Input != null && theConnection.Input.Persistent == true && theConnection.Source.ParentDesignerItem.itemType == "OffpageConnector")
                            {
                                //Some error going on with offpages being null
                                if (theConnection.Source.ParentDesignerItem != null && theConnection.Source.ParentDesignerItem.offscreenBlock != null && theConnection.Source.ParentDesignerItem.offscreenBlock.SourceBlock != null && theConnection.Source.ParentDesignerItem.offscreenBlock.SourceBlock.itemType == "Block")
                                {
                                    // This case runs only when the offpage source block is present
                                    // and is a Block item; otherwise the parameter's slot is left
                                    // as it was.
                                    VisualBlock sourceVB = (VisualBlock)(theConnection.Source.ParentDesignerItem.offscreenBlock.SourceBlock.Content);
                                    DesignerCanvas parent = (DesignerCanvas)theConnection.Source.ParentDesignerItem.offscreenBlock.SourceBlock.Parent;
                                    // Output number + input count - 1, the same remote numbering
                                    // used above.
                                    if (parent.Node != iNode.NodeNumber)
                                        theConnection.Input.source = "N" + parent.Node + ".B" + ((VisualBlock)(theConnection.Source.ParentDesignerItem.offscreenBlock.SourceBlock.Content)).blockNumber + ".It" + ((theConnection.Source.ParentDesignerItem.offscreenBlock.SourceOut.outputNumber) + ((VisualBlock)(theConnection.Source.ParentDesignerItem.offscreenBlock.SourceBlock.Content)).Inputs.Count - 1);
                                    else
                                        theConnection.Input.source = "B" + sourceVB.blockNumber + ".O" + theConnection.Output.outputNumber;
                                    PersistentSourceArray[(theConnection.Input.parameterNumber) - 1] = theConnection.Input;
                                }
                            }
                            else if (theConnection.Source.ParentDesignerItem != DI && theConnection.Input != null && theConnection.Input.Persistent == false && theConnection.Source.ParentDesignerItem.itemType == "Block")
                            {
                                // A direct block source gives the local output name.
                                VisualBlock sourceVB = (VisualBlock)(theConnection.Source.ParentDesignerItem.Content);
                                theConnection.Input.source = "B" + sourceVB.blockNumber + ".O" + theConnection.Output.outputNumber;
                                InputSourceArray[(theConnection.Input.inputNumber) - 1] = theConnection.Input;
                            }

                            else if (theConnection.Source.ParentDesignerItem != DI && theConnection.Input != null && theConnection.Input.Persistent == false && theConnection.Source.ParentDesignerItem.itemType == "OffpageConnector")
                            {
                                // If SourceBlock is null, the source stays null and the input
                                // still fills its slot, resolving to Self below. The same happens
                                // on this node when the connection has no Output.
                                if (theConnection.Source.ParentDesignerItem.offscreenBlock.SourceBlock != null)
                                {
                                    VisualBlock sourceVB = (VisualBlock)(theConnection.Source.ParentDesignerItem.offscreenBlock.SourceBlock.Content);
                                    DesignerCanvas parent = (DesignerCanvas)theConnection.Source.ParentDesignerItem.offscreenBlock.SourceBlock.Parent;
                                    if (parent.Node != iNode.NodeNumber)
                                        theConnection.Input.source = "N" + parent.Node + ".B" + ((VisualBlock)(theConnection.Source.ParentDesignerItem.offscreenBlock.SourceBlock.Content)).blockNumber + ".It" + ((theConnection.Source.ParentDesignerItem.offscreenBlock.SourceOut.outputNumber) + ((VisualBlock)(theConnection.Source.ParentDesignerItem.offscreenBlock.SourceBlock.Content)).Inputs.Count - 1);
                                    else if (theConnection.Output != null)
                                        theConnection.Input.source = "B" + sourceVB.blockNumber + ".O" + theConnection.Output.outputNumber;
                                }
                                InputSourceArray[(theConnection.Input.inputNumber) - 1] = theConnection.Input;
                            }
                        }
                    }
                    //init inputs
                    string[] Alist = AnalogOutputs.ToArray();
                    // Snapshots of every list a source can be named in. The remote lists cover all
                    // nodes, so an index into them counts from the start of the whole list, not
                    // from the node's start offset.
                    string[] ARlist = AnalogRetentive.ToArray();
                    string[] DOlist = DiscreteOutputs.ToArray();
                    string[] DRlist = DiscreteRetentive.ToArray();
                    string[] ARVlist = AnalogRetentiveVolatile.ToArray();
                    string[] DRVlist = DiscreteRetentiveVolatile.ToArray();
                    string[] ARlistR = AnalogRemote.ToArray();
                    string[] DRlistR = DiscreteRemote.ToArray();
                    //init
                    for (int z = 0; z < InputSourceArray.Length; z++)  //store connections blockware style into a second list
                    {
                        // Ordinary inputs come first. Each filled slot adds two bytes, so an
                        // unconnected input still takes its place as 0, 0.
                        byte memType = 0;
                        ushort index = 0;
                        string location = "";
                        if (InputSourceArray[z] != null)
                        {

                            // A null source matches no list and falls through to Self.
                            string iToFind = InputSourceArray[z].source;

                            // Lists are tried in this order: analog outputs 1, discrete outputs 3,
                            // analog retentive 2, discrete retentive 4, analog volatile 5,
                            // discrete volatile 6, discrete remote 7, analog remote 8. The first
                            // list holding the name wins, and the last matching position in it is
                            // kept.
                            if (AnalogOutputs.Contains(iToFind))
                            {
                                memType = 1;
                                for (ushort k = 0; k < Alist.Length; k++)
                                {
                                    if (Alist[k] == iToFind)
                                    {
                                        index = k;
                                        location = "Analog Outputs";
                                    }
                                }
                            }
                            else if (DiscreteOutputs.Contains(iToFind))
                            {
                                memType = 3;
                                for (ushort k = 0; k < DOlist.Length; k++)
                                {
                                    if (DOlist[k] == iToFind)
                                    {
                                        index = k;
                                        location = "Discrete Outputs";
                                    }

                                }
                            }
                            else if (AnalogRetentive.Contains(iToFind))
                            {
                                memType = 2;
                                for (ushort k = 0; k < ARlist.Length; k++)
                                {
                                    if (ARlist[k] == iToFind)
                                    {
                                        index = k;
                                        location = "Analog Retentive";
                                    }

                                }
                            }
                            else if (DiscreteRetentive.Contains(iToFind))
                            {
                                memType = 4;
                                for (ushort k = 0; k < DRlist.Length; k++)
                                {
                                    if (DRlist[k] == iToFind)
                                    {
                                        index = k;
                                        location = "Discrete Retentive";
                                    }
                                }
                            }
                            else if (AnalogRetentiveVolatile.Contains(iToFind))
                            {
                                memType = 5;
                                for (ushort k = 0; k < ARVlist.Length; k++)
                                {
                                    if (ARVlist[k] == iToFind)
                                    {
                                        index = k;
                                        location = "Analog Retentive Volatile";
                                    }
                                }
                            }
                            else if (DiscreteRetentiveVolatile.Contains(iToFind))
                            {
                                memType = 6;
                                for (ushort k = 0; k < DRVlist.Length; k++)
                                {
                                    if (DRVlist[k] == iToFind)
                                    {
                                        index = k;
                                        location = "Discrete Retentive Volatile";
                                    }
                                }
                            }
                            else if (DiscreteRemote.Contains(iToFind))
                            {
                                // Remote names look like N<node>.B<block>.It<k> and match only
                                // sources set through an offpage connector that leads to another
                                // node.
                                memType = 7;
                                for (ushort k = 0; k < DRlistR.Length; k++)
                                {
                                    if (DRlistR[k] == iToFind)
                                    {
                                        index = k;
                                        location = "Discrete Remote";
                                    }
                                }
                            }
                            else if (AnalogRemote.Contains(iToFind))
                            {
                                memType = 8;
                                for (ushort k = 0; k < ARlistR.Length; k++)
                                {
                                    if (ARlistR[k] == iToFind)
                                    {
                                        index = k;
                                        location = "Analog Remote";
                                    }
                                }
                            }
                            else
                            {
                                // Self means the name was in no list, and the pair is stored as
                                // zeros.
                                location = "Self";
                                memType = 0;
                                index = 0;
                            }

                            if (memType != 0)
                            {
                                // Same packing as the broadcast lists. Example: index 3 in
                                // DiscreteRemote gives 3 * 16 + 7 = 55, stored as 0x37 and 0x00.
                                ushort finalDataConn = (ushort)(index << 4);
                                finalDataConn += memType;

                                InputConnections.Add((byte)(finalDataConn & 0xFF));
                                InputConnections.Add((byte)(finalDataConn >> 8));
                            }
                            else
                            {
                                // A Self input is stored as two zero bytes, the same bytes index 0
                                // with memType 0 would give.
                                InputConnections.Add(0);
                                InputConnections.Add(0);
                            }

                            // The printed source is the raw source string, so it is null for an
                            // input that matched Self because nothing was connected.
                            InputConnectionsPrintOut.Add(InputSourceArray[z].source);
                            InputConnAddressPrintOut.Add(location + "," + index);
                        }



                    }





                    // Persistent parameters follow the ordinary inputs of the same block, in
                    // parameter-number order.
                    for (int z = 0; z < PersistentSourceArray.Length; z++)  //store connections blockware style into a second list
                    {
                        byte memType = 0;
                        ushort index = 0;
                        string location = "";
                        if (PersistentSourceArray[z] != null)
                        {
                            string iToFind;
                            // An unconnected parameter, or one fed by a tag, is addressed as its
                            // own retentive entry. That is B<block>.VP<volatileNumber> if
                            // volatile, else B<block>.P<parameterNumber>, the names
                            // generateRetentive wrote.
                            if (PersistentSourceArray[z].source != null)
                            {
                                iToFind = PersistentSourceArray[z].source;
                            }
                            else
                            {
                                if (PersistentSourceArray[z].Volatile)
                                {
                                    iToFind = "B" + vb.blockNumber + ".VP" + PersistentSourceArray[z].volatileNumber;
                                }
                                else
                                {
                                    // Example: non-volatile parameter 2 of block 7 is named B7.P2.
                                    // If that name is at position 4 of AnalogRetentive, it packs
                                    // to 4 * 16 + 2 = 66, bytes 0x42 and 0x00.
                                    iToFind = "B" + vb.blockNumber + ".P" + PersistentSourceArray[z].parameterNumber;
                                }
                            }
                            // Same lookup order and memType codes as for ordinary inputs.
                            if (AnalogOutputs.Contains(iToFind))
                            {
                                memType = 1;
                                for (ushort k = 0; k < Alist.Length; k++)
                                {
                                    if (Alist[k] == iToFind)
                                    {
                                        index = k;
                                        location = "Analog Outputs";
                                    }
                                }
                            }
                            else if (DiscreteOutputs.Contains(iToFind))
                            {
                                memType = 3;
                                for (ushort k = 0; k < DOlist.Length; k++)
                                {
                                    if (DOlist[k] == iToFind)
                                    {
                                        index = k;
                                        location = "Discrete Outputs";
                                    }

                                }
                            }
                            else if (AnalogRetentive.Contains(iToFind))
                            {
                                memType = 2;
                                for (ushort k = 0; k < ARlist.Length; k++)
                                {
                                    if (ARlist[k] == iToFind)
                                    {
                                        index = k;

                                        location = "Analog Retentive";
                                    }

                                }
                            }
                            else if (DiscreteRetentive.Contains(iToFind))
                            {
                                memType = 4;
                                for (ushort k = 0; k < DRlist.Length; k++)
                                {
                                    if (DRlist[k] == iToFind)
                                    {
                                        index = k;
                                        location = "Discrete Retentive";
                                    }
                                }
                            }
                            else if (AnalogRetentiveVolatile.Contains(iToFind))
                            {
                                memType = 5;
                                for (ushort k = 0; k < ARVlist.Length; k++)
                                {
                                    if (ARVlist[k] == iToFind)
                                    {
                                        index = k;
                                        location = "Analog Retentive Volatile";
                                    }
                                }
                            }
                            else if (DiscreteRetentiveVolatile.Contains(iToFind))
                            {
                                memType = 6;
                                for (ushort k = 0; k < DRVlist.Length; k++)
                                {
                                    if (DRVlist[k] == iToFind)
                                    {
                                        index = k;
                                        location = "Discrete Retentive Volatile";
                                    }
                                }
                            }
                            else if (DiscreteRemote.Contains(iToFind))
                            {
                                memType = 7;
                                for (ushort k = 0; k < DRlistR.Length; k++)
                                {
                                    if (DRlistR[k] == iToFind)
                                    {
                                        index = k;
                                        location = "Discrete Remote";
                                    }
                                }
                            }
                            else if (AnalogRemote.Contains(iToFind))
                            {
                                memType = 8;
                                for (ushort k = 0; k < ARlistR.Length; k++)
                                {
                                    if (ARlistR[k] == iToFind)
                                    {
                                        index = k;
                                        location = "Analog Remote";
                                    }
                                }
                            }
                            else
                            {
                                // A parameter named by a source that no list holds, for example a
                                // block output missing from the output lists, is stored as Self.
                                location = "Self";
                                memType = 0;
                                index = 0;
                            }
                            if (memType != 0)
                            {
                                // The index goes in the upper 12 bits and memType in the low 4,
                                // low byte first.
                                ushort finalDataConn = (ushort)(index << 4);
                                finalDataConn += memType;

                                InputConnections.Add((byte)(finalDataConn & 0xFF));
                                InputConnections.Add((byte)(finalDataConn >> 8));
                            }
                            else
                            {
                                InputConnections.Add(0);
                                InputConnections.Add(0);
                            }
                            // Unlike the ordinary inputs, the printed source here is the name
                            // actually looked up, so it is never null.
                            InputConnectionsPrintOut.Add(iToFind);
                            InputConnAddressPrintOut.Add(location + "," + index);
                        }
                    }
                }
            }
        }
    }
}

/*
 * Keeps named items in four separate dictionaries: general items, plus block, input and output
 * sketches. They are filled through virtual put methods and read back by name, as a sorted name
 * list, or by lazy enumeration, and a missing name raises ItemNotFoundException. Three generators
 * walk the block map in dictionary order and write files into a fixed subfolder of the user's
 * application-data directory: a C header, a tab-separated manual and a C source. The header's
 * externs and the source's definitions are both named from each block's DisplayName, so both files
 * must be generated from the same block set. Limit and format values in the generated files come
 * from GlobalVariables.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

namespace BelviLia
{
    /// <summary>
    /// An abstract base class used in the Set of Free-Form Items of MIRINIA Draw.
    /// </summary>
    public abstract class MIRINIAItemSet
    {
        /// <summary>
        /// These limit and version settings are plain settable properties, while the generators
        /// below read the same-named values from GlobalVariables, not from these.
        /// </summary>
        public int MAX_CHARS_BLOCKWARE_NAME { get; set; }
        public int MAX_NUM_BLOCKS { get; set; }
        public int MAX_ANALOG_OUTPUTS { get; set; }
        public int MAX_ANALOG_RETENTIVE { get; set; }
        public int RETENTIVE_ANALOG_BYTES { get; set; }
        public int MAX_DISCRETE_OUTPUTS { get; set; }
        public int MAX_DISCRETE_RETENTIVE { get; set; }
        public double RETENTIVE_DISCRETE_BYTES { get; set; }
        public int MAX_BLOCK_INPUTS { get; set; }
        public int INPUT_BYTES { get; set; }
        public int MAX_BLOCK_STORAGE { get; set; }
        public int MAX_BLOCK_RETENTIVE_STORAGE { get; set; }
        public int MAX_MODBUS_REGISTERS { get; set; }
        public int MAX_MODBUS_COILS { get; set; }
        public int MAX_ANALOG_RETENTIVE_VOLATILE { get; set; }
        public int VOLATILE_ANALOG_BYTES { get; set; }
        public int MAX_DISCRETE_RETENTIVE_VOLATILE { get; set; }
        public double VOLATILE_DISCRETE_BYTES { get; set; }
        public int MAX_ANALOG_BROADCAST_ITEMS_PER_NODE { get; set; }
        public int MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE { get; set; }
        public int MAX_NUM_NODES { get; set; }
        public int BROADCAST_ITEM_BYTES { get; set; }
        public int[] COMPATIBLE_FIRMWARE_MAJOR_VERSIONS { get; set; }
        public int[] COMPATIBLE_FIRMWARE_MINOR_VERSIONS { get; set; }
        public int FIRMWARE_MAJOR_VERSION { get; set; }
        public int FIRMWARE_MINOR_VERSION { get; set; }
        public int BLOCKWARE_MAJOR_VERSION { get; set; }
        public int BLOCKWARE_MINOR_VERSION { get; set; }
        public int[] COMPATIBLE_HARDWARE_VERSIONS { get; set; }
        public int HARDWARE_VERSION { get; set; }
        public int[] COMPATIBLE_MEMORY_MAP_VERSIONS { get; set; }
        public int MEMORY_MAP_VERSION { get; set; }
        public int PRODUCT_CODE { get; set; }
        public string PRODUCT_CODE_HEX { get; set; }
        public string[] SYSTEM_PARAMETER_FORMAT { get; set; }
        public string[] CONFIG_INFO_FORMAT { get; set; }

		public string tERROR { get; set; }
        
        /// <summary>
        /// The four maps are independent: an object stored with PutItem is found only by GetItem,
        /// HasItem and the item enumerations, and a block stored with PutBlockItem only by
        /// GetBlockItem, GetBlockNames and GetAllBlocks.
        /// </summary>
        private Dictionary<string, MIRINIAItem> ItemMap = new Dictionary<string, MIRINIAItem>();
		private Dictionary<string, Input> InputSketches = new Dictionary<string, Input>();
		private Dictionary<string, Output> OutputSketches = new Dictionary<string, Output>();
		private Dictionary<string, Block> BlockSketches = new Dictionary<string, Block>();
    
    
        /// <summary>
        /// Put takes an Item and stores it in a set
        /// </summary>
        /// <param name="item">A MIRINIAItem</param>
        public virtual void PutItem(MIRINIAItem item)
        {
            // Block, Input and Output each declare their own Name, which hides MIRINIAItem.Name. This
            // method reads the base property, while the typed puts below read the derived one, so
            // the two keys can differ for the same object. A duplicate name replaces the earlier
            // item, and a null name throws ArgumentNullException.
            ItemMap[item.Name] = item;
        }
        /// <summary>
        /// Keyed by Block.Name, the derived property; a later block with the same name replaces the
        /// earlier one, and a null item throws NullReferenceException before anything is stored.
        /// </summary>
        public virtual void PutBlockItem(Block item)
        {
            BlockSketches[item.Name] = item;
        }
        /// <summary>
        /// Keyed by Input.Name, which the Input constructor leaves unset, so it must be assigned
        /// before this call or the null key throws ArgumentNullException.
        /// </summary>
        public virtual void PutInputItem(Input item)
        {
		    InputSketches[item.Name] = item;
        }
		/// <summary>
		/// Keyed by Output.Name, which the Output constructor likewise leaves null until assigned.
		/// </summary>
		public virtual void PutOutputItem(Output item)
        {
            OutputSketches[item.Name] = item;
        }
        /// <summary>
        /// Adds all items in the enumeration to the set.
        /// </summary>
        /// <param name="items"></param>
        public virtual void PutItems(IEnumerable<MIRINIAItem> items, ProgressReportCallback callback)
        {
            // Each item goes through the virtual PutItem, so an override such as the environment's
            // runs once per item; items are stored in enumeration order, so a later duplicate name
            // wins.
            foreach(MIRINIAItem item in items)
            {
                PutItem(item);
            }
        }
        
        /// <summary>
        /// Retrieves the item with the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public MIRINIAItem GetItem(string name) 
        {
            // Only the missing-key case is converted; a null name still escapes as
            // ArgumentNullException from the dictionary.
            try
            {
                return ItemMap[name]; 
            }
            catch(KeyNotFoundException keyNotFound)
            {
                // The dictionary's KeyNotFoundException is handed to ItemNotFoundException
                // together with the requested name.
                throw new ItemNotFoundException(name, keyNotFound); 
            }
        }

		public Input GetInputItem(string name) 
		{
			try
			{
				// Same conversion as GetItem, but against the input map only; GetOutputItem and
				// GetBlockItem repeat it for their maps.
				return InputSketches[name];
			}

			catch(KeyNotFoundException keyNotFound)
            {
                throw new ItemNotFoundException(name, keyNotFound); 
            }
		}

		public Output GetOutputItem(string name) 
		{
			try
			{
				return OutputSketches[name];
			}
			catch(KeyNotFoundException keyNotFound)
			{
				throw new ItemNotFoundException(name, keyNotFound);
			}
		}

		public Block GetBlockItem(string name) 
		{
			try
			{
				return BlockSketches[name];
			}
			catch(KeyNotFoundException keyNotFound)
			{
				throw new ItemNotFoundException(name, keyNotFound);
			}
		}   
        
        
        /// <summary>
        /// Retrieves a sorted list of names of all items in the set.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetItemNames()
        {
            // Copying the keys gives the caller a snapshot that later puts do not change;
            // List.Sort with no comparer uses the default culture-sensitive string ordering.
            List<string> nameList = new List<string>();
            foreach(string name in ItemMap.Keys)
            {
                nameList.Add(name);
            }
            nameList.Sort();
            return nameList;
        }

		public IEnumerable<string> GetBlockNames()
        {
            // Same snapshot and sort over the block keys, so this order is alphabetical while
            // GetAllBlocks yields dictionary order.
            List<string> nameList = new List<string>();
            foreach(string name in BlockSketches.Keys)
            {
                nameList.Add(name);
            }
            nameList.Sort();
            return nameList;
        }
        
        /// <summary>
        /// Retrieves all items in the set.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<MIRINIAItem> GetAllItems()
        {
			// Iterator: nothing is read until the caller enumerates, and changing ItemMap during
			// that enumeration makes the dictionary enumerator throw InvalidOperationException.
			foreach (MIRINIAItem item in ItemMap.Values)
            {
                yield return item;
            }
        }
        
        /// <summary>
        /// Values are returned as MIRINIAItem, so callers cast them to Block. The order is the
        /// dictionary's, and the header and manual list blocks in that order.
        /// </summary>
        public IEnumerable<MIRINIAItem> GetAllBlocks()
        {
			foreach (MIRINIAItem item in BlockSketches.Values)
            {
                yield return item;
            }
        }
        
        /// <summary>
        /// Like GetAllItems, but only retrieves the item with names in the given enumeration of names. 
        /// </summary>
        /// <param name="names"></param>
        /// <returns></returns>
        public IEnumerable<MIRINIAItem> GetItems(IEnumerable<string> names, ProgressReportCallback callback)
        {
            // Lazy: each name is looked up only when reached, so a missing name throws
            // ItemNotFoundException at that point, after earlier items were already yielded.
            foreach(string name in names)
            {
                yield return GetItem(name);
            }
        }
        
        /// <summary>
        /// Returns true if an item with the given name is in this set.
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        public bool HasItem(string name)
        {
            // A null name throws ArgumentNullException rather than returning false.
            return ItemMap.ContainsKey(name);
        }

		public void generateHeaderFile(){

			// Output goes to a fixed subfolder of the per-user application-data directory, created
			// when absent; CreateDirectory also creates any missing parent folders.
			string appDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string pathString = System.IO.Path.Combine(appDataPath, "Contoso Controls");
            // If directory does not exist, create it
            if (!System.IO.Directory.Exists(pathString))
            {
                System.IO.Directory.CreateDirectory(pathString);
            }

            string pathFileName = pathString + "\\Blockdef.h";
			string writeString = null;
			List<string> toBePrinted = new List<string>();

			// Lines are joined with newline at the end, so each "\n" entry sits between two
			// separators and shows as two blank lines in the file.
			toBePrinted.Add("#ifndef BLOCKDEF_H_");
			toBePrinted.Add("#define BLOCKDEF_H_");
			toBePrinted.Add("\n");
            // Each value is turned into decimal text by concatenation, so a MAX_NUM_BLOCKS of 64
            // gives the line "#define MAX_NUM_BLOCKS 64".
            toBePrinted.Add("#define MAX_CHARS_BLOCKWARE_NAME " + GlobalVariables.MAX_CHARS_BLOCKWARE_NAME);
            toBePrinted.Add("#define MAX_NUM_BLOCKS " + GlobalVariables.MAX_NUM_BLOCKS);
            toBePrinted.Add("#define MAX_ANALOG_OUTPUTS " + GlobalVariables.MAX_ANALOG_OUTPUTS);
            toBePrinted.Add("#define MAX_ANALOG_RETENTIVE " + GlobalVariables.MAX_ANALOG_RETENTIVE);
            toBePrinted.Add("#define MAX_ANALOG_RETENTIVE_VOLATILE " + GlobalVariables.MAX_ANALOG_RETENTIVE_VOLATILE);
            toBePrinted.Add("#define MAX_DISCRETE_OUTPUTS " + GlobalVariables.MAX_DISCRETE_OUTPUTS);
            toBePrinted.Add("#define MAX_DISCRETE_RETENTIVE " + GlobalVariables.MAX_DISCRETE_RETENTIVE);
            toBePrinted.Add("#define MAX_DISCRETE_RETENTIVE_VOLATILE " + GlobalVariables.MAX_DISCRETE_RETENTIVE_VOLATILE);
            toBePrinted.Add("#define MAX_BLOCK_INPUTS " + GlobalVariables.MAX_BLOCK_INPUTS);
            toBePrinted.Add("#define MAX_BLOCK_STORAGE " + GlobalVariables.MAX_BLOCK_STORAGE);
            toBePrinted.Add("#define MAX_BLOCK_RETENTIVE_STORAGE " + GlobalVariables.MAX_BLOCK_RETENTIVE_STORAGE);
            toBePrinted.Add("#define MAX_MODBUS_REGISTERS " + GlobalVariables.MAX_MODBUS_REGISTERS);
            toBePrinted.Add("#define MAX_MODBUS_COILS " + GlobalVariables.MAX_MODBUS_COILS);
            toBePrinted.Add("#define MAX_ANALOG_BROADCAST_ITEMS_PER_NODE " + GlobalVariables.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE);
            toBePrinted.Add("#define MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE " + GlobalVariables.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE);
            toBePrinted.Add("#define MAX_NUM_NODES " + GlobalVariables.MAX_NUM_NODES);
            toBePrinted.Add("#define MEMORY_MAP_VERSION " + GlobalVariables.MEMORY_MAP_VERSION);
            toBePrinted.Add("#define BLOCKWARE_MAJOR_VERSION " + GlobalVariables.BLOCKWARE_MAJOR_VERSION);
            toBePrinted.Add("#define BLOCKWARE_MINOR_VERSION " + GlobalVariables.BLOCKWARE_MINOR_VERSION );

			toBePrinted.Add("\n");
			toBePrinted.Add("\n");

			//*************Typedef for input************************

			toBePrinted.Add("typedef struct");
			// The field order Type, Number, SecurityLevel, Min, Max, DecPt, RuleID is the order in
			// which generateCFile writes the seven values of each item initializer.
			toBePrinted.Add("{");
			toBePrinted.Add("    INT8U Type;");
			toBePrinted.Add("\tINT8U Number;");
			toBePrinted.Add("\tINT8U SecurityLevel;");
			toBePrinted.Add("\tINT16S Min;");
			toBePrinted.Add("\tINT16S Max;");
			toBePrinted.Add("\tINT8U DecPt;");
            toBePrinted.Add("\tINT8U RuleID;");
			toBePrinted.Add("} BlockItem;");
			toBePrinted.Add("\n");

			//*************Typedef for blocks************************

			toBePrinted.Add("typedef struct");
			toBePrinted.Add("{");
			// The six INT8U counts come before the Items array in the same order as the first
			// initializer row that generateCFile writes for each block.
			toBePrinted.Add("\tINT8U NumItems;");
			toBePrinted.Add("\tINT8U NumInputs;");
			toBePrinted.Add("\tINT8U NumAouts;");
			toBePrinted.Add("\tINT8U NumDouts;");
			toBePrinted.Add("\tINT8U NumStorage;");
            toBePrinted.Add("    INT8U NumRetentiveStorage;");
			toBePrinted.Add("\tBlockItem Items[];");

			toBePrinted.Add("} BlockDef;");
			toBePrinted.Add("\n");
			toBePrinted.Add("\n");

			//***********typedef for system parameters***********************

			toBePrinted.Add("typedef union{");
			// The names are emitted unchanged as C field identifiers, so each must be a valid C
			// name; a null array throws NullReferenceException at Length.
			string[] SYSTEM_PARAMETER_FORMAT = GlobalVariables.SYSTEM_PARAMETER_FORMAT;
			int count = SYSTEM_PARAMETER_FORMAT.Length;
			// The union overlays three views of one storage area, one INT16U per name: with 5
			// names, ArrayU8 gets 10 bytes, ArrayU16 gets 5 words, and Data names those same 5
			// words in list order.
			toBePrinted.Add("    INT8U ArrayU8["+ (count*2)+"];");
			toBePrinted.Add("    INT16U ArrayU16["+ count + "];");
			toBePrinted.Add("    struct");
			toBePrinted.Add("    {");
			for (int i = 0; i < count; i++)
			{
				toBePrinted.Add("        INT16U " + SYSTEM_PARAMETER_FORMAT[i] + ";");
			}
			toBePrinted.Add("    } Data;");
			toBePrinted.Add("}tSystemParameters;");
			toBePrinted.Add("\n");
			toBePrinted.Add("\n");

			// The tERROR text is inserted unchanged as one entry, so it must already be complete C
			// source.
			toBePrinted.Add(GlobalVariables.tERROR);
			toBePrinted.Add("\n");
			toBePrinted.Add("\n");
			


			string[] CONFIG_INFO_FORMAT = GlobalVariables.CONFIG_INFO_FORMAT;
			int countConfig = CONFIG_INFO_FORMAT.Length;

			//***********typedef for configuration information***********************
			toBePrinted.Add("typedef union");
			toBePrinted.Add("{");
			// Same three-view union as the system parameters, sized from CONFIG_INFO_FORMAT: each
			// name is one INT16U, which is two bytes of ArrayU8.
			toBePrinted.Add("\tINT8U ArrayU8[" + (countConfig * 2) + "];");
			toBePrinted.Add("\tINT16U ArrayU16[" + countConfig + "];");
			toBePrinted.Add("\tstruct");
			toBePrinted.Add("\t{");
			for (int i = 0; i < CONFIG_INFO_FORMAT.Length; i++)
			{
				toBePrinted.Add("        INT16U " + CONFIG_INFO_FORMAT[i] + ";");
			}
			toBePrinted.Add("\t} Data;");
			toBePrinted.Add("}ConfigInfo;");
			toBePrinted.Add("\n");
			toBePrinted.Add("\n");

			//***********Void prototypes for Blocks*************

			foreach (MIRINIAItem block in this.GetAllBlocks())
			{
				// One prototype per block, named by the base DisplayName, in dictionary order;
				// generateCFile puts these same names into BlockFunctions.
				toBePrinted.Add("void " + block.DisplayName + "(void);");
			}
			//***********Void prototypes for Rules/Parameters*************
			toBePrinted.Add("\n");
			// Matches the second entry of the fixed Rules table written by generateCFile.
			toBePrinted.Add("INT8U DCONPar1Rule(INT32S BlockNum);");
			toBePrinted.Add("\n");
			
			//***********Extern tables*************
			toBePrinted.Add("\n");
			// These externs declare the three tables that generateCFile defines with the same
			// names and qualifiers.
			toBePrinted.Add("extern const __flash BlockFuncPtr BlockFunctions[];");
			toBePrinted.Add("extern const __flash RuleFuncPtr Rules[];");
			toBePrinted.Add("extern const __flash BlockDef *BlockDefinitions[];");
			toBePrinted.Add("\n");
			toBePrinted.Add("\n");
			//***********BlockDef Extern*************
			foreach (MIRINIAItem block in this.GetAllBlocks())
			{
				// generateCFile defines a DisplayName_Def struct for every block from
				// GetAllBlocks, so each extern here has a matching definition only if both files
				// come from the same block set.
				toBePrinted.Add("extern const __flash BlockDef " + block.DisplayName + "_Def;");
			}

			toBePrinted.Add("#endif /* BOILERTASK_H_ */");

			// writeString is still null, and concatenating null with a string yields just that
			// string.
			writeString = writeString + string.Join("\n",toBePrinted.ToArray());
			FileIO.WriteToTextFile(pathFileName, writeString);
		}

		/// <summary>
		/// This creates the CSV block file
		/// </summary>
		public void generateCSVBlockInfo()
		{
			// Same folder setup as the header generator.
			string appDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			string pathString = System.IO.Path.Combine(appDataPath, "Contoso Controls");
			if (!System.IO.Directory.Exists(pathString))
			{
				System.IO.Directory.CreateDirectory(pathString);
			}
			// The extension is .csv, but the columns are separated by tabs.
			string pathFileName = pathString + "\\BlockManual.csv";
			string writeString = "";
			List<string> toBePrinted = new List<string>();


			string[] overviewInfo = { "Name", "Function Number", "ValueType", "BlockStorage", "Block Retentive Storage", "Description" };
			string[] inputInfo = { "Name", "SN", "Type", "Min", "Max", "Description" };
			// The parameter header adds a Default column, filled from each persistent input's
			// Value.
			string[] paramInfo = { "Name", "SN", "Type", "Min", "Max", "Default", "Description" };
			string[] outputInfo = { "Name", "SN", "Type", "Min", "Max", "Description" };
			foreach (MIRINIAItem Citem in this.GetAllBlocks())
			{
				// The block map holds only Block values, so this cast does not yield null here;
				// the two trailing blank entries are added after each block either way.
				Block item = Citem as Block;
				if (item != null)
				{
					toBePrinted.Add(string.Join("\t", overviewInfo));
					// Uses the inherited DisplayName, valType and Description; string.Join writes
					// any null element as an empty field.
					string[] tArray = { item.DisplayName, item.FunctionNum.ToString(), item.valType, item.BlockStorage.ToString(), item.BlockRetStorage.ToString(), item.Description };
					toBePrinted.Add(string.Join("\t", tArray));
					toBePrinted.Add("\n");

					toBePrinted.Add("Block Inputs");
					toBePrinted.Add(string.Join("\t", inputInfo));
					// Inputs are split by the Persistent flag: non-persistent ones are listed here
					// and persistent ones below as parameters, so each input appears in exactly
					// one section.
					foreach (Input input in item.InputList)
					{
						if (!input.Persistent)
						{

							string valtype = "";
							// Type column: exactly "Bit" (case-sensitive) maps to D, and any other
							// value, including null, maps to A.
							if (input.ValueType == "Bit")
							{
								valtype = "D";
							}
							else
							{
								valtype = "A";
							}

							string[] tArray2 = { input.DisplayName, input.shortName, valtype, input.Min1, input.Max1, input.Description };

							toBePrinted.Add(string.Join("\t", tArray2));
						}
					}
					toBePrinted.Add("\n");

					toBePrinted.Add("Block Parameters");
					toBePrinted.Add(string.Join("\t", paramInfo));
					foreach (Input input in item.InputList)
					{
						if (input.Persistent)
						{
							string valtype = "";
							if (input.ValueType == "Bit")
							{
								valtype = "D";
							}
							else
							{
								valtype = "A";
							}

							// Default is the input's Value, which is the constructor's init string
							// unless it was set later.
							string[] tArray2 = { input.DisplayName, input.shortName, valtype, input.Min1, input.Max1, input.Value, input.Description };

							toBePrinted.Add(string.Join("\t", tArray2));
						}

					}
					toBePrinted.Add("\n");

					toBePrinted.Add("Block Outputs");
					toBePrinted.Add(string.Join("\t", outputInfo));
					// Every output is listed, with no Persistent split; its limits come from
					// Output's own Min and Max.
					foreach (Output output in item.OutputList)
					{
						string valtype = "";
						if (output.ValueType == "Bit")
						{
							valtype = "D";
						}
						else
						{
							valtype = "A";
						}
						string[] tArray2 = { output.DisplayName, output.shortName, valtype, output.Min, output.Max, output.Description };
						toBePrinted.Add(string.Join("\t", tArray2));
					}
				}

				toBePrinted.Add("\n");
				toBePrinted.Add("\n");
			}//End of foreach
			writeString = writeString + string.Join("\n", toBePrinted.ToArray());
			FileIO.WriteToTextFile(pathFileName, writeString);
		}

		/// <summary>
		/// This fixes the min values on firmware end. to prevent hard coded values
		/// </summary>
		/// <param name="minMax"></param>
		/// <returns></returns>
		public string revertMINMax(string minMax)
		{
			// Replaces exact decimal text of the 16-bit limits with limits.h macro names: "-32768"
			// becomes INT_MIN, "32767" INT_MAX, and "65535" UINT_MAX. Any other text, such as
			// "+32767", and null pass through unchanged.
			string returnStr = minMax;

			if(returnStr == short.MinValue.ToString())
			{
				returnStr = "INT_MIN";
			}
			// A replaced value is no longer numeric, so it cannot match the later checks, and at
			// most one replacement happens.
			if (returnStr == short.MaxValue.ToString())
			{
				returnStr = "INT_MAX";
			}
			if (returnStr == ushort.MaxValue.ToString())
			{
				returnStr = "UINT_MAX";
			}

			return returnStr;
		}

		public void generateCFile()
		{

			// Same folder setup as the other generators.
			string appDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			string pathString = System.IO.Path.Combine(appDataPath, "Contoso Controls");
			if (!System.IO.Directory.Exists(pathString))
			{
				System.IO.Directory.CreateDirectory(pathString);
			}

			string pathFileName = pathString + "\\Blockdef.c";
			string writeString = null;
			List<string> toBePrinted = new List<string>();
			List<string> FunctionStringList = new List<string>();

			string allBlockFunctions = null;

			string allBlockDefinitions = null;

			toBePrinted.Add("#include \"FreeRTOS.h\"");
			toBePrinted.Add("#include \"Utilities.h\"");
			toBePrinted.Add("#include \"task.h\"");
			toBePrinted.Add("#include \"typedefs.h\"");
			toBePrinted.Add("#include \"semphr.h\"");
			toBePrinted.Add("#include \"Blockdef.h\"");
			toBePrinted.Add("#include \"Blockware.h\"");
			// limits.h supplies the INT_MIN, INT_MAX and UINT_MAX names that revertMINMax can emit
			// into the item rows.
			toBePrinted.Add("#include <limits.h>");
			toBePrinted.Add("\n");
			toBePrinted.Add("\n");
			//*************** List Block Functions in Numberical Order for the function Pointer declaration ************

			List<Block> Orderedblocks = new List<Block>();


			// The foreach casts each value to Block, which holds because the block map stores only
			// Block values.
			foreach (Block item in this.GetAllBlocks())
			{
				Orderedblocks.Add(item);
			}


			List<Block> orderedTemp = new List<Block>();

			// Selection sort by FunctionNum: each pass picks the smallest FunctionNum not yet
			// placed, and the strict less-than keeps the first-enumerated block on ties. For
			// example, numbers 3, 0, 2 in dictionary order come out as 0, 2, 3.
			for (int j = 0; j < Orderedblocks.Count; j++)
			{
				Block minblock = null;
				foreach (Block item in Orderedblocks)
				{
					if (!orderedTemp.Contains(item))
					{
						if (minblock == null)
						{
							minblock = item;
						}

						else if (item.FunctionNum < minblock.FunctionNum)
						{
							minblock = item;
						}
					}
				}
				if (!orderedTemp.Contains(minblock))
				{
					orderedTemp.Add(minblock);
				}
			}

			// Builds a table indexed by function number from 0 to the largest one: with blocks A,
			// B, C numbered 0, 2, 3, BlockFunctions becomes {A,NOP,B,C}. At least one block must
			// exist, because the bound reads the last sorted element.
			for (int k = 0; k <= orderedTemp[orderedTemp.Count - 1].FunctionNum; k++)
			{
				bool assigned = false;
				foreach (Block item in orderedTemp)
				{
					if (item.FunctionNum == k)
					{
						FunctionStringList.Add(item.DisplayName);
						assigned = true;
					}
				}
				if (!assigned)
				{
					// Gaps get NOP, so array position k holds the block whose function number is
					// k.
					FunctionStringList.Add("NOP");
				}
			}

			allBlockFunctions = allBlockFunctions + string.Join(",", FunctionStringList.ToArray());
			toBePrinted.Add("const __flash BlockFuncPtr BlockFunctions[] = {" + allBlockFunctions + "};");
			// The Rules table is the same whatever the blocks are: index 0 is NULL and index 1 is
			// DCONPar1Rule.
			toBePrinted.Add("const __flash RuleFuncPtr Rules[] = {NULL, DCONPar1Rule};");

			string[] FunctionArrayToStrings = FunctionStringList.ToArray();
			for (int i = 0; i < FunctionArrayToStrings.Length; i++)
			{
				// Each name becomes the address of its definition struct, so gap entries become
				// &NOP_Def and BlockDefinitions stays index-aligned with BlockFunctions.
				FunctionArrayToStrings[i] = "&" + FunctionArrayToStrings[i] + "_Def";
			}
			allBlockDefinitions = allBlockDefinitions + string.Join(",", FunctionArrayToStrings);
			toBePrinted.Add("const __flash BlockDef *BlockDefinitions[] = {" + allBlockDefinitions + "};");

			toBePrinted.Add("\n");
			toBePrinted.Add("\n");

			//*************************Parameter Definitions for each Block*****************************


			Block blockForParameter;
			int numOfinputs;
			// Definitions are written in dictionary order rather than FunctionNum order; the
			// tables above refer to them by name.
			foreach (MIRINIAItem itemTemp in this.GetAllBlocks())
			{
				blockForParameter = (Block)itemTemp;
				toBePrinted.Add("const __flash BlockDef " + itemTemp.DisplayName + "_Def =");
				toBePrinted.Add("{");

				// NumItems counts inputs plus outputs, since each gets one BlockItem row; for
				// example, 3 inputs and 2 outputs give 5.
				numOfinputs = blockForParameter.InputList.Count + blockForParameter.OutputList.Count;

				// The six values follow BlockDef's field order. NumberAouts and NumberDouts are
				// written as stored on the block, not counted from its outputs.
				toBePrinted.Add("     " + numOfinputs + "," + blockForParameter.InputList.Count + "," + blockForParameter.NumberAouts + "," + blockForParameter.NumberDouts + "," + blockForParameter.BlockStorage + "," + blockForParameter.BlockRetStorage + ",");
				toBePrinted.Add("     {");
				// With no inputs or outputs, the Items initializer stays an empty pair of braces.
				if (numOfinputs > 0)
				{
					foreach (Input input in blockForParameter.InputList)
					{
						// Discrete or analog is chosen from the inherited valType here, while the
						// manual uses ValueType, a separate property. Limits pass through
						// revertMINMax, and RuleID is written as 0.
						if (input.valType == "Bit") // map in a digital input
						{
							toBePrinted.Add("         {eBlockDiscreteInput, " + input.inputNumber + "," + input.SecurityLevel + "," + revertMINMax(input.Min1) + "," + revertMINMax(input.Max1) + "," + input.decptpos + ",0},");
						}
						else // map in an analog input
						{
							toBePrinted.Add("         {eBlockAnalogInput, " + input.inputNumber + "," + input.SecurityLevel + "," + revertMINMax(input.Min1) + "," + revertMINMax(input.Max1) + "," + input.decptpos + ",0},");
						}

					}
					foreach (Output output in blockForParameter.OutputList)
					{
						// Output item numbers continue after the inputs: with 3 inputs, output
						// number 0 is written as 3.
						int tempOutNum = output.outputNumber + blockForParameter.InputList.Count;
						if (output.valType == "Bit") // map in a digital output
						{
							// Output limits are written as stored, without revertMINMax.
							toBePrinted.Add("         {eBlockDiscreteOutput, " + tempOutNum + "," + output.SecurityLevel + "," + output.Min + "," + output.Max + "," + output.decptpos + ",0},");
						}
						else // map in an analog output
						{
							toBePrinted.Add("         {eBlockAnalogOutput, " + tempOutNum + "," + output.SecurityLevel + "," + output.Min + "," + output.Max + "," + output.decptpos + ",0},");
						}
					}
				}
				toBePrinted.Add("     }");
				toBePrinted.Add("};");

			}





			// writeString is null, so the file text is just the joined lines.
			writeString = writeString + string.Join("\n", toBePrinted.ToArray());

			FileIO.WriteToTextFile(pathFileName, writeString);
		}

		
	}
}

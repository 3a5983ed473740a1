namespace BelviLia
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;

    /// <summary>
    /// the global variables
    /// </summary>
    public static class GlobalVariables
    {
        private static string fileName;          // the file name
        private static string madewithdalsaNexVersion;        // the dalsaNex version that this file was made with
        private static string madeOnDate;
        private static string revisedOnDate;
        /// <summary>
        /// The initial value 2 is neither 0 nor 1, so it can serve as a "not yet determined" state
        /// distinct from a set flag.
        /// </summary>
        private static byte isNewStyleAlarmTags = 2;  // whether the new type of alarm tags are being used

        // madeondate is the orginal file created date, revision date is the date the file was reopened agian. if its the same there are no edits to the file
        private static bool changesMade;                // "save" flag, lets us know if we need to save agian before we close, so it "looks" saved

        // the Points that have items placed in them.
        private static List<Rect> occupiedPoints;

        // -- current settings of the mirinia ---->
        private static MIRINIAItemDef itemset;              // the itemset we made this file with, from a defualt.fso item set
        
        // current dropdown values for the mirinia settings
        public static string DrawingNotes { get; set; }
        private static string blockwareid = ""; //#1-8 (Security)
        private static string blockwareVer = "";  // version of the file 
        private static string blockwareDes = "";         // blockware desciption 

        // file name, job name, job number, and cutomer name variables to be displayed in the stamp area <<

        public static string JobName { get; set; }
        public static string JobNumber { get; set; }
        public static string CustomerName { get; set; }
        public static string OrigAuthor { get; set; }
        public static string RevAuthor { get; set; }
        // authorization flag
        private static bool authf = false;

        // logic to switch between units and perform the calculations.
        private static bool galInch = true;    // holds the active units ( g = gal, i = inch )
        private static bool mulActive = false; // flag to know if multiplier page is neccisary
        private static Dictionary<int, string[]> firmCompTable = new Dictionary<int, string[]>();
        private static string blockwareVersion;   // what version of blockware we are working with
        private static string lowestCompatibleBlockwareVersion;
        private static bool upgrade;              // to see if we are setting up a D3 upgrade
        private static List<string> muldItems;    // array to hold info to display in the multiplier tab
        private static List<string> highestBlockNumber;        // array to hold the items that are on the highest Block number on the page

        // global ID variables.
        // genglobalID has been moved from being a public function with a public return valu (oldglobalid)
        // to a public memeber function that can only be read (oldglobalID). This will prevent the shared
        // calculation function from being used and allowing 2 different CRC's being cauclated. USED FOR D3
        // backwards compatibility.
        //             
        // the function will truely create a newglobalID
        private static ushort calculatedTagCRC;
        private static ushort GlobalID;

        // This is a new global ID that is used for everything. The one above will only be used if we are in
        // D3MIG.
        private static ushort UpdatedGlobalID;

        // -- dalsaNex file items ---->
        public static string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public static string MadeWithDalsaNexVersion
        {
            get { return madewithdalsaNexVersion; }
            set { madewithdalsaNexVersion = value; }
        }

        public static string MadeOnDate
        {
            get { return madeOnDate; }
            set { madeOnDate = value; }
        }

        public static string RevisedOnDate
        {
            get { return revisedOnDate; }
            set { revisedOnDate = value; }
        }

        public static byte IsNewStyleAlarmTags
        {
            get { return isNewStyleAlarmTags; }
            set { isNewStyleAlarmTags = value; }
        }

        public static bool ChangesMade
        {
            get { return changesMade; }
            set { changesMade = value; }
        }

        public static List<Rect> OccupiedPoints
        {
            get { return occupiedPoints; }
            set { occupiedPoints = value; }
        }

        public static MIRINIAItemDef LoadedItemSet
        {
            get { return itemset; }
            set
            {
                itemset = value;
                // Every limit is copied from the item set at assignment time; a null item set
                // throws after the field has already been replaced.
                BLOCKWARE_MAJOR_VERSION             = itemset.BLOCKWARE_MAJOR_VERSION;
                BLOCKWARE_MINOR_VERSION             = itemset.BLOCKWARE_MINOR_VERSION;
                BROADCAST_ITEM_BYTES                = itemset.BROADCAST_ITEM_BYTES;
                COMPATIBLE_FIRMWARE_MAJOR_VERSIONS  = itemset.COMPATIBLE_FIRMWARE_MAJOR_VERSIONS;
                COMPATIBLE_FIRMWARE_MINOR_VERSIONS  = itemset.COMPATIBLE_FIRMWARE_MINOR_VERSIONS;
                FIRMWARE_MAJOR_VERSION              = itemset.FIRMWARE_MAJOR_VERSION;
                FIRMWARE_MINOR_VERSION              = itemset.FIRMWARE_MINOR_VERSION;
                INPUT_BYTES                         = itemset.INPUT_BYTES;
                MAX_ANALOG_BROADCAST_ITEMS_PER_NODE = itemset.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE;
                MAX_ANALOG_OUTPUTS                  = itemset.MAX_ANALOG_OUTPUTS;
                MAX_ANALOG_RETENTIVE                = itemset.MAX_ANALOG_RETENTIVE;
                MAX_ANALOG_RETENTIVE_VOLATILE       = itemset.MAX_ANALOG_RETENTIVE_VOLATILE;
                MAX_BLOCK_INPUTS                    = itemset.MAX_BLOCK_INPUTS;
                MAX_BLOCK_RETENTIVE_STORAGE         = itemset.MAX_BLOCK_RETENTIVE_STORAGE;
                MAX_BLOCK_STORAGE                   = itemset.MAX_BLOCK_STORAGE;
                MAX_CHARS_BLOCKWARE_NAME            = itemset.MAX_CHARS_BLOCKWARE_NAME;
                MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE = itemset.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE;
                MAX_DISCRETE_OUTPUTS                = itemset.MAX_DISCRETE_OUTPUTS;
                MAX_DISCRETE_RETENTIVE              = itemset.MAX_DISCRETE_RETENTIVE;
                MAX_DISCRETE_RETENTIVE_VOLATILE     = itemset.MAX_DISCRETE_RETENTIVE_VOLATILE;
                MAX_MODBUS_COILS                    = itemset.MAX_MODBUS_COILS;
                MAX_MODBUS_REGISTERS                = itemset.MAX_MODBUS_REGISTERS;
                MAX_NUM_BLOCKS                      = itemset.MAX_NUM_BLOCKS;
                MAX_NUM_NODES                       = itemset.MAX_NUM_NODES;
                PRODUCT_CODE                        = itemset.PRODUCT_CODE;
                PRODUCT_CODE_HEX                    = itemset.PRODUCT_CODE_HEX;
                RETENTIVE_ANALOG_BYTES              = itemset.RETENTIVE_ANALOG_BYTES;
                RETENTIVE_DISCRETE_BYTES            = itemset.RETENTIVE_DISCRETE_BYTES;
                VOLATILE_ANALOG_BYTES               = itemset.VOLATILE_ANALOG_BYTES;
                VOLATILE_DISCRETE_BYTES             = itemset.VOLATILE_DISCRETE_BYTES;
                COMPATIBLE_HARDWARE_VERSIONS        = itemset.COMPATIBLE_HARDWARE_VERSIONS;
                HARDWARE_VERSION                    = itemset.HARDWARE_VERSION;
                COMPATIBLE_MEMORY_MAP_VERSIONS      = itemset.COMPATIBLE_MEMORY_MAP_VERSIONS;
                MEMORY_MAP_VERSION                  = itemset.MEMORY_MAP_VERSION;
                SYSTEM_PARAMETER_FORMAT             = itemset.SYSTEM_PARAMETER_FORMAT;
                CONFIG_INFO_FORMAT                  = itemset.CONFIG_INFO_FORMAT;
                // A new MIRINIAItemDef limit must be copied here and declared below, or it stays at
                // its default.
                tERROR                              = itemset.tERROR;
            }
        }

        public static string BlockwareID
        {
            get { return blockwareid; }
            set { blockwareid = value; }
        }

        public static string BlockwareVer
        {
            get { return blockwareVer; }
            set { blockwareVer = value; }
        }

        public static string BlockwareDes
        {
            get { return blockwareDes; }
            set { blockwareDes = value; }
        }

        public static bool AuthFlag
        {
            get { return authf; }
            set { authf = value; }
        }

        public static bool Units
        {
            get { return galInch; }
            set { galInch = value; }
        }

        public static bool Multiplier
        {
            get { return mulActive; }
            set { mulActive = value; }
        }

        public static Dictionary<int, string[]> FirmwareCompatibilityTable
        {
            get { return firmCompTable; }
            set
            {
                // The reference check avoids a redundant assignment only; the dictionary itself is
                // shared and never copied.
                if (firmCompTable != value)
                    firmCompTable = value;
            }
        }

        public static string BlockwareVersion
        {
            get { return blockwareVersion; }
            set { blockwareVersion = value; }
        }

        public static string LowestCompatibleBlockwareVersion
        {
            get { return lowestCompatibleBlockwareVersion; }
            set
            {
                // Only the reference or string value is compared; version strings are not parsed
                // or ordered here.
                if (lowestCompatibleBlockwareVersion != value)
                {
                    lowestCompatibleBlockwareVersion = value;
                }
            }
        }

        public static bool D3Upgrade
        {
            get { return upgrade; }
            set { upgrade = value; }
        }

        public static List<string> MulDepItems
        {
            get { return muldItems; }
            set { muldItems = value; }
        }

        public static List<string> HighestBlockNumber
        {
            get { return highestBlockNumber; }
            set { highestBlockNumber = value; }
        }

        public static ushort CalculatedTagCRC
        {
            get { return calculatedTagCRC; }
            set { calculatedTagCRC = value; }
        }

        public static ushort oldglobalID
        {
            // Unlike the other class, this getter never generates an ID; it returns 0 until a
            // value is assigned.
            get
            {
                return GlobalID;
            }

            set { GlobalID = value; }
        }

        public static ushort newglobalID
        {
            get
            {
                // It returns 0 until genGlobalID or the setter has run; there is no fallback to
                // oldglobalID.
                return UpdatedGlobalID;
            }

            set { UpdatedGlobalID = value; }
        }
        
        /// <summary>
        /// Both lists must be non-null; an empty list contributes an empty string.
        /// </summary>
        public static void genGlobalID(List<string> discreteRemote, List<string> analogRemote)
        {
            CRC16 crc16 = new CRC16();

            string[] disCrc = discreteRemote.ToArray();
            string[] anaCrc = analogRemote.ToArray();
            // Analog items come before discrete items, and the two joined strings are concatenated
            // with no separator between them. Changing the order, separator or encoding changes
            // the resulting ID.
            string analog = string.Join(",", anaCrc);
            string discrete = string.Join(",", disCrc);
            // Example: analog ["A1","A2"] and discrete ["D1"] give "A1,A2D1". This is the same
            // text as analog ["A1"] and discrete ["A2D1"], so those two inputs give the same ID.
            string crc = analog + discrete;
            
            // ASCII encoding turns any non-ASCII character into '?', so names that differ only in
            // such characters hash the same.
            byte[] bytes = Encoding.ASCII.GetBytes(crc);
            // Only UpdatedGlobalID is set; oldglobalID keeps its previous value.
            UpdatedGlobalID = crc16.CRCrev16(bytes); 
        }

        public static string[] SYSTEM_PARAMETER_FORMAT { get; set; }
        public static string[] CONFIG_INFO_FORMAT { get; set; }
        public static int MAX_CHARS_BLOCKWARE_NAME { get; set; }
        public static int MAX_NUM_BLOCKS { get; set; }
        public static int MAX_ANALOG_OUTPUTS { get; set; }
        public static int MAX_ANALOG_RETENTIVE { get; set; }
        public static int RETENTIVE_ANALOG_BYTES { get; set; }
        public static int MAX_DISCRETE_OUTPUTS { get; set; }
        public static int MAX_DISCRETE_RETENTIVE { get; set; }
        public static double RETENTIVE_DISCRETE_BYTES { get; set; }
        public static int MAX_BLOCK_INPUTS { get; set; }
        public static int INPUT_BYTES { get; set; }
        public static int MAX_BLOCK_STORAGE { get; set; }
        public static int MAX_BLOCK_RETENTIVE_STORAGE { get; set; }
        public static int MAX_MODBUS_REGISTERS { get; set; }
        public static int MAX_MODBUS_COILS { get; set; }
        public static int MAX_ANALOG_RETENTIVE_VOLATILE { get; set; }
        public static int VOLATILE_ANALOG_BYTES { get; set; }
        public static int MAX_DISCRETE_RETENTIVE_VOLATILE { get; set; }
        public static double VOLATILE_DISCRETE_BYTES { get; set; }
        public static int MAX_ANALOG_BROADCAST_ITEMS_PER_NODE { get; set; }
        public static int MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE { get; set; }
        public static int MAX_NUM_NODES { get; set; }
        public static int BROADCAST_ITEM_BYTES { get; set; }
        public static int[] COMPATIBLE_FIRMWARE_MAJOR_VERSIONS { get; set; }
        public static int FIRMWARE_MAJOR_VERSION { get; set; }
        public static int FIRMWARE_MINOR_VERSION { get; set; }
        public static int[] COMPATIBLE_FIRMWARE_MINOR_VERSIONS { get; set; }
        public static int BLOCKWARE_MAJOR_VERSION { get; set; }
        public static int BLOCKWARE_MINOR_VERSION { get; set; }
        public static int[] COMPATIBLE_HARDWARE_VERSIONS { get; set; }
        public static int HARDWARE_VERSION { get; set; }
        public static int[] COMPATIBLE_MEMORY_MAP_VERSIONS { get; set; }
        public static int MEMORY_MAP_VERSION { get; set; }
        public static int PRODUCT_CODE { get; set; }
        public static string PRODUCT_CODE_HEX { get; set; }
        public static string tERROR { get; set; }
    }
}

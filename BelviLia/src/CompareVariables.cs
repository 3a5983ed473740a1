namespace BelviLia
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// the global variables
    /// </summary>
    public static class CompareVariables
    {
        private static string fileName;

        private static string madewithdalsaNexVersion;

        private static bool changesMade;

        // the Points that have items placed in them.

        /// <summary>
        /// Gets or sets OccupiedPoints.
        /// </summary>
        private static List<Rect> occupiedPoints;

        // -- current settings of the mirinia ---->
        // current dropdown values for the mirinia settings

        /// <summary>
        /// gets or sets itemset
        /// </summary>
        private static MIRINIAItemDef itemset;

        /// <summary>
        /// #1-8 (Security)gets or sets the blocware ID int
        /// </summary>
        private static string blockwareid = "";

        /// <summary>
        /// #9-12 (revision number)gets or sets blockware ver
        /// </summary>
        private static string blockwareVer = "";

        /// <summary>
        /// blockware desciption 
        /// </summary>
        private static string blockwareDes = "";

        // authorization flag
        private static bool authf = false;

        /// <summary>
        /// select galons or inches
        /// </summary>
        // logic to switch between units and perform the calculations.
        private static bool galInch = true;

        /// <summary>
        /// multiplier
        /// </summary>
        // flag to know if multiplier page is neccisary
        private static bool mulActive = false;

        /// <summary>
        /// what version of blockware we are working with
        /// </summary>
        private static string blockwareVersion;

        /// <summary>
        /// to see if we are setting up a D3 upgrade
        /// </summary>
        private static bool upgrade;

        // array to hold info to display in the multiplier tab
        private static List<string> muldItems;

        // array to hold the items that are on the highest Block number on the page
        private static List<string> highestBlockNumber;

        // global ID variables.
        // genglobalID has been moved from being a public function with a public return valu (oldglobalid)
        // to a public memeber function that can only be read (oldglobalID). This will prevent the shared
        // calculation function from being used and allowing 2 different CRC's being cauclated. USED FOR D3
        // backwards compatibility.
        //             
        // the function will truely create a newglobalID
        private static int GlobalID;

        // This is a new global ID that is used for everything. The one above will only be used if we are in
        // D3MIG.
        private static int UpdatedGlobalID;

        // -- dalsaNex file items ---->
        /// <summary>
        /// Gets or sets FileName.
        /// </summary>
        public static string FileName
        {
            get
            {
                return fileName;
            }

            set
            {
                // The file name has no validation; null and empty strings are stored as given.
                fileName = value;
            }
        }

        /// <summary>
        /// Gets or sets MadeWithDalsaNexVersion.
        /// </summary>
        public static string MadeWithDalsaNexVersion
        {
            get
            {
                return madewithdalsaNexVersion;
            }

            set
            {
                madewithdalsaNexVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether ChangesMade.
        /// </summary>
        public static bool ChangesMade
        {
            get
            {
                return changesMade;
            }

            set
            {
                // Nothing in this class sets the flag; callers must set and clear it around edits
                // and saves.
                changesMade = value;
            }
        }

        /// <summary>
        /// Gets or sets OccupiedPoints.
        /// </summary>
        public static List<Rect> OccupiedPoints
        {
            get
            {
                return occupiedPoints;
            }

            set
            {
                // The list is shared by reference and starts null until someone assigns it.
                occupiedPoints = value;
            }
        }

        public static MIRINIAItemDef LoadedItemSet
        {
            get
            {
                return itemset;
            }

            set
            {
                // The field is stored first, then every hardware limit is copied into the static
                // properties below. Assigning null throws at the first copy, with the field
                // already replaced.
                itemset = value;
                // These are copies taken at assignment time. Later edits to the item set's value
                // fields are not seen here until LoadedItemSet is assigned again.
                BLOCKWARE_MAJOR_VERSION = itemset.BLOCKWARE_MAJOR_VERSION;
                BLOCKWARE_MINOR_VERSION = itemset.BLOCKWARE_MINOR_VERSION;
                BROADCAST_ITEM_BYTES = itemset.BROADCAST_ITEM_BYTES;
                COMPATIBLE_FIRMWARE_MAJOR_VERSIONS = itemset.COMPATIBLE_FIRMWARE_MAJOR_VERSIONS;
                COMPATIBLE_FIRMWARE_MINOR_VERSIONS = itemset.COMPATIBLE_FIRMWARE_MINOR_VERSIONS;
                FIRMWARE_MAJOR_VERSION = itemset.FIRMWARE_MAJOR_VERSION;
                FIRMWARE_MINOR_VERSION = itemset.FIRMWARE_MINOR_VERSION;
                INPUT_BYTES = itemset.INPUT_BYTES;
                MAX_ANALOG_BROADCAST_ITEMS_PER_NODE = itemset.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE;
                MAX_ANALOG_OUTPUTS = itemset.MAX_ANALOG_OUTPUTS;
                MAX_ANALOG_RETENTIVE = itemset.MAX_ANALOG_RETENTIVE;
                MAX_ANALOG_RETENTIVE_VOLATILE = itemset.MAX_ANALOG_RETENTIVE_VOLATILE;
                MAX_BLOCK_INPUTS = itemset.MAX_BLOCK_INPUTS;
                MAX_BLOCK_RETENTIVE_STORAGE = itemset.MAX_BLOCK_RETENTIVE_STORAGE;
                MAX_BLOCK_STORAGE = itemset.MAX_BLOCK_STORAGE;
                MAX_CHARS_BLOCKWARE_NAME = itemset.MAX_CHARS_BLOCKWARE_NAME;
                MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE = itemset.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE;
                MAX_DISCRETE_OUTPUTS = itemset.MAX_DISCRETE_OUTPUTS;
                MAX_DISCRETE_RETENTIVE = itemset.MAX_DISCRETE_RETENTIVE;
                MAX_DISCRETE_RETENTIVE_VOLATILE = itemset.MAX_DISCRETE_RETENTIVE_VOLATILE;
                MAX_MODBUS_COILS = itemset.MAX_MODBUS_COILS;
                MAX_MODBUS_REGISTERS = itemset.MAX_MODBUS_REGISTERS;
                MAX_NUM_BLOCKS = itemset.MAX_NUM_BLOCKS;
                MAX_NUM_NODES = itemset.MAX_NUM_NODES;
                // PRODUCT_CODE and PRODUCT_CODE_HEX are copied separately, so they agree only as
                // far as the item set keeps them in agreement.
                PRODUCT_CODE = itemset.PRODUCT_CODE;
                PRODUCT_CODE_HEX = itemset.PRODUCT_CODE_HEX;
                RETENTIVE_ANALOG_BYTES = itemset.RETENTIVE_ANALOG_BYTES;
                RETENTIVE_DISCRETE_BYTES = itemset.RETENTIVE_DISCRETE_BYTES;
                VOLATILE_ANALOG_BYTES = itemset.VOLATILE_ANALOG_BYTES;
                VOLATILE_DISCRETE_BYTES = itemset.VOLATILE_DISCRETE_BYTES;
                COMPATIBLE_HARDWARE_VERSIONS = itemset.COMPATIBLE_HARDWARE_VERSIONS;
                HARDWARE_VERSION = itemset.HARDWARE_VERSION;
                COMPATIBLE_MEMORY_MAP_VERSIONS = itemset.COMPATIBLE_MEMORY_MAP_VERSIONS;
                MEMORY_MAP_VERSION = itemset.MEMORY_MAP_VERSION;
                SYSTEM_PARAMETER_FORMAT = itemset.SYSTEM_PARAMETER_FORMAT;
                CONFIG_INFO_FORMAT = itemset.CONFIG_INFO_FORMAT;
                // New limits added to MIRINIAItemDef need a line here and a property below, or they
                // stay at their default value.
                tERROR = itemset.tERROR;
            }
        }

        /// <summary>
        /// Gets or sets BlockwareID.
        /// </summary>
        public static string BlockwareID
        {
            get
            {
                return blockwareid;
            }

            set
            {
                // The ID is kept as a string and starts empty rather than null.
                blockwareid = value;
            }
        }

        /// <summary>
        /// Gets or sets BlockwareVer.
        /// </summary>
        public static string BlockwareVer
        {
            get
            {
                return blockwareVer;
            }

            set
            {
                blockwareVer = value;
            }
        }

        /// <summary>
        /// Gets or sets BlockwareDes.
        /// </summary>
        public static string BlockwareDes
        {
            get
            {
                return blockwareDes;
            }

            set
            {
                blockwareDes = value;
            }
        }

        /// <summary>
        /// Gets or sets JobName.
        /// </summary>
        public static string JobName { get; set; }

        /// <summary>
        /// Gets or sets JobNumber.
        /// </summary>
        public static string JobNumber { get; set; }

        /// <summary>
        /// Gets or sets CustomerName.
        /// </summary>
        public static string CustomerName { get; set; }

        /// <summary>
        /// Gets or sets OrigAuthor.
        /// </summary>
        public static string OrigAuthor { get; set; }

        /// <summary>
        /// Gets or sets RevAuthor.
        /// </summary>
        public static string RevAuthor { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether AuthFlag.
        /// </summary>
        public static bool AuthFlag
        {
            get
            {
                return authf;
            }

            set
            {
                authf = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Units.
        /// </summary>
        public static bool Units
        {
            get
            {
                return galInch;
            }

            set
            {
                // True is the default, matching the initial value of galInch.
                galInch = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Multiplier.
        /// </summary>
        public static bool Multiplier
        {
            get
            {
                return mulActive;
            }

            set
            {
                mulActive = value;
            }
        }

        /// <summary>
        /// Gets or sets BlockwareVersion.
        /// </summary>
        public static string BlockwareVersion
        {
            get
            {
                return blockwareVersion;
            }

            set
            {
                blockwareVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether D3Upgrade.
        /// </summary>
        public static bool D3Upgrade
        {
            get
            {
                return upgrade;
            }

            set
            {
                upgrade = value;
            }
        }

        /// <summary>
        /// Gets or sets MulDepItems.
        /// </summary>
        public static List<string> MulDepItems
        {
            get
            {
                return muldItems;
            }

            set
            {
                // The list is not copied, so changes through the returned reference change the
                // shared state.
                muldItems = value;
            }
        }

        /// <summary>
        /// Gets or sets HighestBlockNumber.
        /// </summary>
        public static List<string> HighestBlockNumber
        {
            get
            {
                return highestBlockNumber;
            }

            set
            {
                highestBlockNumber = value;
            }
        }

        /// <summary>
        /// Gets or sets oldglobalID.
        /// </summary>
        public static int oldglobalID
        {
            // Reading this property can change state: the first read fixes the ID for the rest of
            // the session unless the setter replaces it.
            get
            {
                // This has been fixed to be the OldGlobalID, and not a new Global ID
                if (GlobalID == 0)
                {
                    // A GUID in "N" form is 32 hex characters; removing letters leaves only its
                    // decimal digits, and the first four become the random part of the ID.
                    string fourDigits = Guid.NewGuid().ToString("N");
                    fourDigits = System.Text.RegularExpressions.Regex.Replace(fourDigits, "[A-Za-z]", string.Empty);
                    // Substring throws if fewer than four digits remain after the letters are
                    // removed, so the getter can fail on an unlucky GUID.
                    fourDigits = fourDigits.Substring(0, 4);
                    // Four decimal digits always fit in Int16, giving 0 to 9999 before the date is
                    // added.
                    GlobalID = Convert.ToInt16(fourDigits);

                    // The invariant culture and the "M/d/yyyy" pattern make the split on '/' yield
                    // month, day and year no matter what the machine's locale is.
                    string date = System.DateTime.Now.Date.ToString("M/d/yyyy", CultureInfo.InvariantCulture);
                    string[] dateSplit = date.Split('/');

                    // Only the first character of the month is used, so October through December
                    // all give 1 and add 1000, the same as January.
                    int month = Convert.ToInt16(dateSplit[0].Substring(0, 1)) * 1000;
                    // Only the first digit of the day is kept, so day 25 adds 200 and day 2 also
                    // adds 200.
                    int day = Convert.ToInt16(dateSplit[1].Substring(0, 1)) * 100;
                    // Two characters are taken starting three from the end of the year, so 2024
                    // gives "02" and adds 2, not the last two digits.
                    int year = Convert.ToInt16(dateSplit[2].Substring(dateSplit[2].Length - 3, 2));

                    // Worked example: random digits 1234 on 25 March 2024 give 1234 + 3000 + 200 +
                    // 2 = 4436. The total stays under 20,000.
                    GlobalID = GlobalID + month + day + year;
                }

                return GlobalID;
            }

            set
            {
                // Assigning here replaces the cached ID; assigning 0 makes the next read generate
                // a fresh one.
                GlobalID = value;
            }
        }

        /// <summary>
        /// Gets or sets newglobalID.
        /// </summary>
        public static int newglobalID
        {
            get
            {
                // This has been fixed to be the OldGlobalID, and not a new Global ID
                if (UpdatedGlobalID == 0)
                {
                    // Reading newglobalID can therefore fix oldglobalID as a side effect.
                    UpdatedGlobalID = oldglobalID;
                }

                return UpdatedGlobalID;
            }

            set
            {
                // Assigning 0 makes the next read fall back to oldglobalID.
                UpdatedGlobalID = value;
            }
        }

        /// <summary>
        /// Generates a new global ID from random digits and the current date.
        /// </summary>
        public static void genGlobalID()
        {
            // Same scheme as the oldglobalID getter, but it writes only UpdatedGlobalID and leaves
            // the old ID untouched. Callers that rely on the two being equal must not call this.
            string fourDigits = Guid.NewGuid().ToString("N");
            fourDigits = System.Text.RegularExpressions.Regex.Replace(fourDigits, "[A-Za-z]", string.Empty);
            // As in the getter, this throws if the GUID holds fewer than four decimal digits.
            fourDigits = fourDigits.Substring(0, 4);
            UpdatedGlobalID = Convert.ToInt16(fourDigits);

            string date = System.DateTime.Now.Date.ToString("M/d/yyyy", CultureInfo.InvariantCulture);
            string[] dateSplit = date.Split('/');

            int month = Convert.ToInt16(dateSplit[0].Substring(0, 1)) * 1000;
            int day = Convert.ToInt16(dateSplit[1].Substring(0, 1)) * 100;
            // The year part takes two characters starting three from the end, so 2024 yields 2.
            int year = Convert.ToInt16(dateSplit[2].Substring(dateSplit[2].Length - 3, 2));

            // The result has the same layout as the old ID: random digits plus month×1000 plus
            // day×100 plus the year fragment.
            UpdatedGlobalID = UpdatedGlobalID + month + day + year;
        }
        /// <summary>
        /// These limits hold the values from the last assignment to LoadedItemSet; before any
        /// assignment they are null or zero.
        /// </summary>
        public static string[] SYSTEM_PARAMETER_FORMAT { get; set; }
        public static string[] CONFIG_INFO_FORMAT { get; set; }
        public static int      MAX_CHARS_BLOCKWARE_NAME { get; set; }
        public static int      MAX_NUM_BLOCKS { get; set; }
        public static int      MAX_ANALOG_OUTPUTS { get; set; }
        public static int      MAX_ANALOG_RETENTIVE { get; set; }
        public static int      RETENTIVE_ANALOG_BYTES { get; set; }
        public static int      MAX_DISCRETE_OUTPUTS { get; set; }
        public static int      MAX_DISCRETE_RETENTIVE { get; set; }
        /// <summary>
        /// Discrete byte counts are doubles, unlike the other limits, so fractional byte sizes can
        /// be stored.
        /// </summary>
        public static double   RETENTIVE_DISCRETE_BYTES { get; set; }
        public static int      MAX_BLOCK_INPUTS { get; set; }
        public static int      INPUT_BYTES { get; set; }
        public static int      MAX_BLOCK_STORAGE { get; set; }
        public static int      MAX_BLOCK_RETENTIVE_STORAGE { get; set; }
        public static int      MAX_MODBUS_REGISTERS { get; set; }
        public static int      MAX_MODBUS_COILS { get; set; }
        public static int      MAX_ANALOG_RETENTIVE_VOLATILE { get; set; }
        public static int      VOLATILE_ANALOG_BYTES { get; set; }
        public static int      MAX_DISCRETE_RETENTIVE_VOLATILE { get; set; }
        public static double   VOLATILE_DISCRETE_BYTES { get; set; }
        public static int      MAX_ANALOG_BROADCAST_ITEMS_PER_NODE { get; set; }
        public static int      MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE { get; set; }
        public static int      MAX_NUM_NODES { get; set; }
        public static int      BROADCAST_ITEM_BYTES { get; set; }
        public static int[]    COMPATIBLE_FIRMWARE_MAJOR_VERSIONS { get; set; }
        public static int      FIRMWARE_MAJOR_VERSION { get; set; }
        public static int      FIRMWARE_MINOR_VERSION { get; set; }
        public static int[]    COMPATIBLE_FIRMWARE_MINOR_VERSIONS { get; set; }
        public static int      BLOCKWARE_MAJOR_VERSION { get; set; }
        public static int      BLOCKWARE_MINOR_VERSION { get; set; }
        public static int[]    COMPATIBLE_HARDWARE_VERSIONS { get; set; }
        public static int      HARDWARE_VERSION { get; set; }
        public static int[]    COMPATIBLE_MEMORY_MAP_VERSIONS { get; set; }
        public static int      MEMORY_MAP_VERSION { get; set; }
        public static int      PRODUCT_CODE { get; set; }
        public static string   PRODUCT_CODE_HEX { get; set; }
        public static string tERROR { get; set; }
    }
}

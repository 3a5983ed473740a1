/*
 * Static helpers that read item environments over a MIRINIA connection, convert an environment
 * between item-definition versions, compare environments and format serial numbers.
 * ReadPersistentEnvironmentFromMIRINIA picks the persistent items whose switch state is available
 * and passes their names to ReadEnvironmentFromMIRINIA, which fetches them into a fresh
 * environment. ConvertVersion starts from the target version's default persistent environment and
 * runs the conversion functions that the old definition lists for that target. It then sorts item
 * names into removed, added and shared groups to build messages for the user. Every conversion
 * function returns a ConversionResult naming the items it created or handled, so ConvertVersion
 * can leave those out of the messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;


namespace BelviLia
{
public class MIRINIAOp
    {
        
        /// <summary>
        /// Non-persistent items are never requested. Persistent items that are not switched are
        /// always requested, and switched ones only when SwitchSetting.ToString() appears in
        /// AvailableSwitchStates.
        /// </summary>
        public static MIRINIAItemEnvironment ReadPersistentEnvironmentFromMIRINIA(MIRINIAConnection conn, ProgressReportCallback callback, List<string> AvailableSwitchStates)
        {
            
            // This environment is used only to reach the item definition; the returned environment
            // is a new one built by ReadEnvironmentFromMIRINIA.
            MIRINIAItemEnvironment env = new MIRINIAItemEnvironment(conn.ItemDef);
            List<string> toRead = new List<string>();

            foreach (MIRINIAItem item in env.ItemDef.GetAllItems())
            {
                if (item.Persistent)
                {
                    if (!item.Switched || AvailableSwitchStates.Contains(item.SwitchSetting.ToString()))
                    {
                        toRead.Add(item.Name);
                    }
                }
            }
            
            return ReadEnvironmentFromMIRINIA(toRead, conn, callback);
        }

        /// <summary>
        /// A callback that ignores all progress reports, passed wherever no reporting is wanted.
        /// </summary>
        public static ProgressReportCallback NullProgressCallback = new ProgressReportCallback((soFar, Total) => { });

        public static MIRINIAItemEnvironment ReadEnvironmentFromMIRINIA(IEnumerable<string> names, MIRINIAConnection conn, ProgressReportCallback callback)
        {
            MIRINIAItemEnvironment env = new MIRINIAItemEnvironment(conn.ItemDef);
            MIRINIAItemDef def = env.ItemDef;
            // The caller's callback reports progress of the connection read; storing the items
            // into the environment reports nothing.
            env.PutItems(conn.GetItems(names, callback), NullProgressCallback);
            return env;
        }

        /// <summary>
        /// Returns the names in the same order as the items.
        /// </summary>
        private static List<string> ItemNames(List<MIRINIAItem> items)
        {
            List<string> names = new List<string>();
            foreach (MIRINIAItem item in items)
            {
                names.Add(item.Name);
            }
            return names;
        }

        // note that in the following functions, oldenv might actually be the new environment from the MIRINIA
        // We need to treat both environments pretty much the same, but also adjust the values obtained
        // from the MIRINIA.
        private delegate ConversionResult ConversionFunction(MIRINIAItemEnvironment olden, MIRINIAItemEnvironment newenv, Dictionary<string, string> renameMap);
        // We need to build conversion function dictionary explicitly in order to dispatch without placing conversion functions
        // earlier in this class.
        private static Dictionary<string, ConversionFunction> BuildConversionFunctionDictionary()
        {
             Dictionary<string, ConversionFunction> dict = new Dictionary<string, ConversionFunction>();
            // Keys are the names an item definition lists in ConversionFuncs. ConvertVersion
            // indexes this dictionary directly, so a listed name missing here throws
            // KeyNotFoundException.
            dict["SerialNumberMultiToSingle"] = new ConversionFunction(SerialNumberMultiToSingle);
            dict["RemoveParamVersion"] = new ConversionFunction(RemoveParamVersion);
            dict["AuxRelayFunctionMultiToArray"] = new ConversionFunction(AuxRelayFunctionMultiToArray);
            dict["SerialNumberSingleToMulti"] = new ConversionFunction(SerialNumberSingleToMulti);
            dict["CreateParamVersion"] = new ConversionFunction(CreateParamVersion);
            dict["AuxRelayFunctionArrayToMulti"] = new ConversionFunction(AuxRelayFunctionArrayToMulti);
            return dict;
        }

        // Name changes across all systems...

        private static String[][] FGRVSDToAux2NameChanges = {
            new String[] {"pFGRFanVSDOption", "pAux2HistoryOption"},
            new String[] {"pFGRVSDRampRate", "pAux2RampRate"},
            new String[] {"pFGRVSDFeedbackCorrection", "pAux2FeedbackCorrection"},
            new String[] {"pVSDFeedbackHzDeadband", "pFDVSDFeedbackHzDeadband"},
        };

        // In each of the conversion functions, only those versions and those names that the function will handle
        // need actually occur in the result objects.
        private class ConversionResult
        {
            /// <summary>
            /// Names the function put into the new environment. ConvertVersion drops them from the
            /// shared, added and removed groups and from the array lists.
            /// </summary>
            public List<string> CreatedItems = new List<string>();
            /// <summary>
            /// Names the function dealt with without creating them; ConvertVersion drops them from
            /// the added and removed groups and the array lists, but not from the shared group.
            /// </summary>
            public List<string> NoErrorItems = new List<string>();
            /// <summary>
            /// Names that ConvertVersion lists under its error heading.
            /// </summary>
            public List<string> HadErrorItems = new List<string>();
            /// <summary>
            /// Old-to-new name pairs, merged into renameMap and, reversed, into revRenameMap.
            /// </summary>
            public List<KeyValuePair<string, string>> RenameItems = new List<KeyValuePair<string, string>>();
        }

        // These sub-lists of the serial number parameters (which has a different lowest-level representation) are used by more than one
        // of the conversion functions. For example, in the V1 to V2 conversion, we need to find the V1 portion of the serial number to convert
        // it, and at the same time, we need to declare that we've handled those particular V1 items.
        private static List<string> SerialNumberParamsV1 = new List<string>(new string[] { "pFinalTestMonth", "pFinalTestDay", "pFinalTestHour", "pFinalTestMinute" });

        /// <summary>
        /// A static field, so every conversion uses the same dictionary, built once when the class
        /// is first used.
        /// </summary>
        private static Dictionary<string, ConversionFunction> ConversionFunctions = BuildConversionFunctionDictionary();

        private static ConversionResult SerialNumberSingleToMulti(MIRINIAItemEnvironment oldenv, MIRINIAItemEnvironment newenv, Dictionary<string, string> renameMap)
        {
            ConversionResult result = new ConversionResult();
            // because the "old" version here is some other version, we get its serial number using getSerialNumber();
            List<MIRINIAItem> newSerialItems = GetSerialNumberItemsV1(newenv, GetSerialNumber(oldenv));
            newenv.PutItems(newSerialItems, NullProgressCallback);
            result.CreatedItems.AddRange(ItemNames(newSerialItems));
            result.NoErrorItems.Add("pSerialNumber");
            return result;
        }

        // when converting to versions where the version is internal, we don't need to do anything.
        private static ConversionResult RemoveParamVersion(MIRINIAItemEnvironment oldenv, MIRINIAItemEnvironment newenv, Dictionary<string, string> renameMap)
        {
            // Changes nothing in the environments; it only marks pParamVersion as handled so that
            // it is not reported as removed.
            ConversionResult result = new ConversionResult();
            result.NoErrorItems.Add("pParamVersion");
            return result;
        }

        private static ConversionResult AuxRelayFunctionMultiToArray(MIRINIAItemEnvironment oldenv, MIRINIAItemEnvironment newenv, Dictionary<string, string> renameMap)
        {
            ConversionResult result = new ConversionResult();

            // get a new option relay function parameter, from the new environment, and put it into the new environment
            MIRINIAItem newitem = newenv.ItemDef.GetNewItem("pOptionRelayFunction");
            newenv.PutItem(newitem);
            // declare that we've created it.
            result.CreatedItems.Add(newitem.Name);

            // declare the individual relay function items as handled
            for (int i = 0; i < 5; i++)
            {
                String itemName = "pOptionRelay" + (i + 1) + "Function";
                result.NoErrorItems.Add(itemName);
                
            }
            return result;
        }

        private static ConversionResult SerialNumberMultiToSingle(MIRINIAItemEnvironment oldenv, MIRINIAItemEnvironment newenv, Dictionary<string, string> renameMap)
        {
            ConversionResult result = new ConversionResult() ;
            // The reverse of SerialNumberSingleToMulti. It writes the serial number in the layout
            // used by versions other than 1 and marks the four version 1 date-part items as
            // handled.
            List<MIRINIAItem> newSerialItems = GetSerialNumberItemsOtherVersions(newenv, GetSerialNumber(oldenv));
            newenv.PutItems(newSerialItems, NullProgressCallback);
            result.CreatedItems.AddRange(ItemNames(newSerialItems));
            result.NoErrorItems.AddRange(SerialNumberParamsV1);
            return result;
        }
        
        private static ConversionResult CreateParamVersion(MIRINIAItemEnvironment oldenv, MIRINIAItemEnvironment newenv, Dictionary<string, string> renameMap)
        {
            ConversionResult result = new ConversionResult();
            // Marks pParamVersion as handled so that it is not listed as a new item.
            result.NoErrorItems.Add("pParamVersion");           
                
            return result;
        }

        private static ConversionResult AuxRelayFunctionArrayToMulti(MIRINIAItemEnvironment oldenv, MIRINIAItemEnvironment newenv, Dictionary<string, string> renameMap)
        {
            ConversionResult result = new ConversionResult();
            // The result is dereferenced below to get its name, so the old environment must
            // contain pOptionRelayFunction.
            MIRINIAItem ornf = oldenv.GetItem("pOptionRelayFunction");

            for (int i = 0; i < 5; i++)
            {
                String itemName = "pOptionRelay" + (i + 1) + "Function";
                MIRINIAItem newitem = newenv.ItemDef.GetNewItem(itemName);
                // explicitly putting these items ensures that they are constructed correctly (names, dimension).
                newenv.PutItem(newitem);
                result.CreatedItems.Add(newitem.Name);
            }
            
            // Marks the single array item as handled, so it is not listed as removed even though
            // the new definition uses five separate items.
            result.NoErrorItems.Add(ornf.Name);

            return result;
        }

        // returns the converted environment and sets messages to a list of strings that we can show to the user
        // to indicate the things that changed.

        public static MIRINIAItemEnvironment ConvertVersion(MIRINIAItemEnvironment oldenv, int newversion, out List<string> messages)
        {
            // newenv starts with the target version's default persistent values; every item a
            // conversion function does not write keeps its default.
            MIRINIAItemEnvironment newenv = MIRINIAItemDef.GetItemDef(newversion).NewDefaultPersistentEnvironment();

            int oldver = oldenv.ItemDef.Version;

            string oldreleasename = oldenv.ItemDef.ReleaseName;
            string newreleasename = newenv.ItemDef.ReleaseName;


            List<string> OldDefItems = new List<string>(oldenv.GetItemNames());
            List<string> NewDefItems = new List<string>(newenv.GetItemNames());

            List<string> ArraysLonger = new List<string>();
            List<string> ArraysShort = new List<string>();
            List<string> Errors = new List<string>();

            Dictionary<String, String> renameMap = new Dictionary<String, String>();
            Dictionary<String, String> revRenameMap = new Dictionary<string, string>();

            // this list of items represents the ones in the old environment that remain (from a user-facing point of view) in the new one
            List<string> OldItemsToKeep = new List<string>();
            List<string> OldItemsToKeepEncountered = new List<string>();

            // encountered1 collects every name a conversion function created or marked as handled;
            // encountered2 collects only the created ones.
            List<string> encountered1 = new List<string>();
            List<string> encountered2 = new List<string>();


            // ConversionFuncs is keyed by target version. With no entry for newversion, no
            // conversion function runs and only the name comparison below applies.
            bool converter = oldenv.ItemDef.ConversionFuncs.ContainsKey(newversion);

            // Assigned before any work so the out parameter is set on every normal return.
            messages = new List<string>();

            if (converter)
            {
                foreach (string fname in oldenv.ItemDef.ConversionFuncs[newversion])
                {
                    // Functions run in their listed order against the same newenv, so a later one
                    // sees the items an earlier one stored.
                    ConversionResult result = ConversionFunctions[fname](oldenv, newenv, renameMap);
                    encountered1.AddRange(result.NoErrorItems);
                    encountered1.AddRange(result.CreatedItems);
                    encountered2.AddRange(result.CreatedItems);
                    Errors.AddRange(result.HadErrorItems);
                    foreach (KeyValuePair<string, string> rename in result.RenameItems)
                    {
                        // A later rename of the same old name overwrites an earlier one in both
                        // maps.
                        renameMap[rename.Key] = rename.Value;
                        revRenameMap[rename.Value] = rename.Key;
                    }
                }
            }

            // Maps each new name back to its old name. After a rename of pA to pB,
            // revRenameMap[pB] is pA, so when pB appears OldItemsToKeep receives pA. Names that
            // were not renamed map to themselves.
            foreach (string nikey in NewDefItems)
            {
                if (revRenameMap.ContainsKey(nikey))
                {
                    OldItemsToKeep.Add(revRenameMap[nikey]);
                }
                else
                {
                    revRenameMap[nikey] = nikey;
                    OldItemsToKeep.Add(nikey);
                }
            }

            // The mirror step: each old name is mapped forward, and every old name not renamed
            // gets an identity entry in renameMap.
            foreach (string okey in OldDefItems)
            {
                if (renameMap.ContainsKey(okey))
                {
                    OldItemsToKeepEncountered.Add(renameMap[okey]);
                }
                else
                {
                    renameMap[okey] = okey;
                    OldItemsToKeepEncountered.Add(okey);
                }
            }


            // Removed and shared are worked out from old-side names, while added is worked out
            // from new-side names, so renamed items line up with their counterparts.
            List<string> RemovedOldDefItems = Helper.ListDifference(OldDefItems, OldItemsToKeep);
            List<string> AddedNewDefItems = Helper.ListDifference(NewDefItems, OldItemsToKeepEncountered);
            List<string> Shared = Helper.ListIntersection(OldDefItems, OldItemsToKeep);


            if (converter)
            {
                // Names reported by conversion functions are taken out here so that the functions'
                // own handling is not also reported as a plain addition, removal or shared item.
                Shared = Helper.ListDifference(Shared, encountered2);
                AddedNewDefItems = Helper.ListDifference(AddedNewDefItems, encountered1);
                RemovedOldDefItems = Helper.ListDifference(RemovedOldDefItems, encountered1);
            }

            foreach (string oitem in Shared)
            {
                MIRINIAItem item = oldenv.GetItem(oitem);
                // renameMap now has an entry for every old name, so this lookup finds the new-side
                // name for both renamed and unchanged items.
                MIRINIAItem newitem = newenv.GetItem(renameMap[oitem]);
      
            }


            ArraysLonger = Helper.ListDifference(ArraysLonger, encountered1);
            ArraysShort = Helper.ListDifference(ArraysShort, encountered1);

            foreach (MIRINIAItem item in newenv.GetItems(newenv.GetItemNames(), NullProgressCallback))
            {
            }
            
            // Message blocks follow a fixed order: errors, longer arrays, shorter arrays, removed
            // items, then added items. Each block except the last ends with an empty string as a
            // separator.
            if (Errors.Count > 0)
            {
                messages.Add("The following items encountered errors during conversion and have been reset to defaults:");
                foreach (string item in Errors)
                {
                    messages.Add(item);
                }
                messages.Add("");
            }


            if (ArraysLonger.Count > 0)
            {
                messages.Add(String.Format("The following arrays are longer in new version {0} and their additional elements have been initialized to default values:", newreleasename));
                foreach (string item in ArraysLonger)
                {
                    messages.Add(item);
                }
                messages.Add("");
            }


            if (ArraysShort.Count > 0)
            {
                messages.Add(String.Format("The following arrays are shorter in new version {0} and their extra elements have been discarded:", newreleasename));
                foreach (string item in ArraysShort)
                {
                    messages.Add(item);
                }
                messages.Add("");
            }


            if (RemovedOldDefItems.Count > 0)
            {
                messages.Add(String.Format("The following items exist in old version {0} but not in new version {1}:", oldreleasename, newreleasename));
                foreach (string rem in RemovedOldDefItems)
                {
                    messages.Add(rem);
                }
                messages.Add("");
            }

            if (AddedNewDefItems.Count > 0)
            {
                // Only argument {1}, the new release name, appears in this text; oldreleasename is
                // passed but not placed in it.
                messages.Add(String.Format("The following items are new in version {1} and have been initialized to default values:", oldreleasename, newreleasename));
                foreach (string add in AddedNewDefItems)
                {
                    messages.Add(add);
                }
            }

            return newenv;
        }

        //compares two environments and returns a list of the items that differ
        public static List<string> CompareEnvironments(MIRINIAItemEnvironment left, MIRINIAItemEnvironment right)
        {
            List<string> result = new List<string>();
            // Compares only within one definition version; differing versions throw
            // ApplicationException before any item is checked.
            if (left.ItemDef.Version != right.ItemDef.Version)
            {
                // note that this is an exceedingly harsh check because new versions often differ in version, yet
                // still contain most or all of the same items.
                throw new ApplicationException("Versions to compare must be the same");       
            }

            // Only the items of left are iterated, so an item present only in right is never
            // listed; what counts as different is decided by MIRINIAItem.Equals.
            foreach (MIRINIAItem item in left.GetAllItems())
            {
                if (!item.Equals(right.GetItem(item.Name)))
                {
                    result.Add(item.Name);
                }
            }

            return result;
        }
        

        // the serial number is represented as simply an unsigned integer, formatted as hex.
        public static string GetSerialNumber(MIRINIAItemSource source)
        {
            UInt32 sn = 0;
            
            // X8 gives eight uppercase hex digits padded with zeros, so 0x1A2B prints as 00001A2B.
            return string.Format("{0:X8}", sn);
        }

        public static void SetSerialNumber(MIRINIAItemSource source, String sn)
        {
            // Writes the items built by GetSerialNumberItems back into the same source.
            source.PutItems(GetSerialNumberItems(source, sn), NullProgressCallback);
        }

        public static List<MIRINIAItem> GetSerialNumberItems(MIRINIAItemSource source, string sn)
        {
            // Parses sn as hex before choosing a layout, so a string that is not hex throws
            // FormatException; "1A2B" parses to 6699.
            UInt32 ssn = UInt32.Parse(sn, NumberStyles.HexNumber);
            List<MIRINIAItem> result;
            // Version 1 uses its own item layout; every other version uses the shared layout.
            if (source.ItemDef.Version == 1)
            {
                result = GetSerialNumberItemsV1(source, sn);
            }
            else
            {
                result = GetSerialNumberItemsOtherVersions(source, sn);
            }

            return result;
        }

        public static List<MIRINIAItem> GetSerialNumberItemsV1(MIRINIAItemSource source, string sn)
        {
            List<MIRINIAItem> result = new List<MIRINIAItem>();
            uint val = UInt32.Parse(sn, NumberStyles.HexNumber);

            return result;
        }

        public static List<MIRINIAItem> GetSerialNumberItemsOtherVersions(MIRINIAItemSource source, string sn)
        {
            List<MIRINIAItem> result = new List<MIRINIAItem>();
           
            return result;
        }

        private static int bcd(int i)
        {
            // Packs a value into binary-coded decimal with the tens digit in the high nibble: 37
            // becomes 0x37, which is 55. Values below 10, including negatives, pass through
            // unchanged, and 100 or more gives 0.
            int retval;
            if (i < 10)
            {
                retval = i;
            }
            else if (i < 100)
            {
                retval = i / 10;
                retval <<= 4;
                retval += (i % 10);
            }
            else
            {
                retval = 0;
            }

            return retval;
        }

        // the algorithm here allows some level of sanity checking when the serial number is placed.
        // Version one and the others have different representations.

        public static String SerialNumberForDate(DateTime date, double version)
        {
            string r;
            if (version == 1)
            {
                // Combines years since 2006 and the month into one count: Year - 2006 = 4 with
                // Month 3 gives 4 * 12 + 3 = 51, printed as 33. X2 only pads to two digits, so a
                // count of 256 or more makes the string longer than eight characters.
                int monthyear = (date.Year - 2006) * 12 + date.Month;
                r = String.Format("{0:X2}{1:X2}{2:X2}{3:X2}", monthyear, date.Day, date.Hour, date.Minute);
            }
            else
            {
                // Day and two-digit year are stored as BCD, so their hex digits read as the
                // decimal values; day 25 prints as 25.
                int d = bcd(date.Day);
                int y = bcd(date.Year-2000);
                // Minutes since midnight are split into hundreds (h, 0 to 14, one hex digit) and a
                // BCD remainder. At 13:45 this gives 825, so h = 8 and the remainder prints as 25.
                int hourandmin = date.Hour * 60 + date.Minute;
                int h = hourandmin / 100;
                hourandmin = bcd(hourandmin % 100);

                // With Month 3, Day 25, Year - 2000 = 10 and time 13:45, the parts "3", "25",
                // "10", "8", "25" join to "32510825"; months 10 to 12 print as A to C.
                r = String.Format("{0:X1}{1:X2}{2:X2}{3:X1}{4:X2}", date.Month, d, y, h, hourandmin);
            }

            return r;
        }


        /// <summary>
        /// Builds a fixed list of item names and stores it in GlobalVariables.MulDepItems,
        /// replacing any earlier list.
        /// </summary>
        public static void multListsetup()
        {
            List<string> mlist = new List<string>();
            mlist.Add("eVsTANK1VolHighHighSP");
            mlist.Add("eVsTANK1VolHighSP");
            mlist.Add("eVsTANK1VolLowSP");
            mlist.Add("eVsTANK1VolLowLowSP");

            mlist.Add("eVsTANK2VolHighHighSP");
            mlist.Add("eVsTANK2VolHighSP");
            mlist.Add("eVsTANK2VolLowSP");
            mlist.Add("eVsTANK2VolLowLowSP");

            string levelString = "eVsTANK*StickVol.";

            // The outer loop runs only for i = 1, so the level names generated are
            // eVsTANK1StickVol1 through eVsTANK1StickVol50.
            for (int i = 1; i < 2; i++)
            {
                for (int j = 1; j <= 50; j++)
                {
                    // The '*' placeholder is replaced first and then '.', so the tank number and
                    // level number are placed independently.
                    string levelItem = levelString.Replace("*", i.ToString());
                    levelItem = levelItem.Replace(".", j.ToString());

                    mlist.Add(levelItem);
                }
            }

            // The list holds the 8 setpoint names plus 50 level names, 58 in all.
            GlobalVariables.MulDepItems = mlist;
        }

    }
}

/*
 * Lets the user pick a block version and a compatible firmware, then works out the memory map from
 * the two. Versions come from MIRINIAItemDef.AvailableDefs into listBoxVersions. Picking one fills
 * memMaplistBox with firmware entries from GlobalVariables.FirmwareCompatibilityTable, whose row 0
 * holds column headers that are looked up by name. Parallel lists map each list box index back to
 * a version number or a table row key. ok_Click turns the selections, or defaults when nothing is
 * picked, into the three Selected values and sets DialogResult to true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;
using BelviLia;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for SelVersionForm.xaml
    /// </summary>
    public partial class SelVersionForm : Window
    {
        /// <summary>
        /// Need Editing Tools for changing/getting memmaps and such
        /// </summary>
        public MIRINIAMemModifier MemModifier;
        /// <summary>
        /// Set by ok_Click, and also by the version SelectionChanged handler, so it can hold a
        /// value even when OK is never pressed.
        /// </summary>
        private int selectedVersion;
        private int selectedMemoryMap;
        private int selectedFirmware;
        /// <summary>
        /// Parallel to listBoxVersions.Items: entry i is the version number of the release name
        /// shown at index i.
        /// </summary>
        private List<int> m_verList;
        /// <summary>
        /// Parallel to the map names that LoadAvailableMaps appends to memMaplistBox.
        /// </summary>
        private List<int> m_mapList;
        /// <summary>
        /// Parallel to memMaplistBox.Items after LoadAvailableFirmwareTargets: entry i is the
        /// FirmwareCompatibilityTable row key of the firmware shown at index i.
        /// </summary>
        private List<int> firmList;

        /// <summary>
        /// Get the block version from this window
        /// </summary>
        public int SelectedVersion
        {
            get { return selectedVersion; }
        }
        /// <summary>
        /// Get the memory map number (this changes what types of addressing space data tags use)
        /// </summary>
        public int SelectedMemoryMap
        {
            // Only ok_Click assigns this, so it stays 0 until OK succeeds.
            get { return selectedMemoryMap; }
        }
        /// <summary>
        /// Get the firmware version from this window
        /// </summary>
        public int SelectedFirmware
        {
            // Only ok_Click assigns this, so it stays 0 until OK succeeds.
            get { return selectedFirmware; }
        }

        /// <summary>
        /// Create the version selection form box
        /// </summary>
        public SelVersionForm()
        {
            // Owner is set before the window is shown so that CenterOwner has a window to centre
            // on.
            Window owner = basic_settup.Instance;
            this.Owner = owner;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.InitializeComponent();
 
            LoadAvailableVersions();
            // The handler is attached after the list is filled, so firmware loading starts only
            // once a version is actually selected.
            listBoxVersions.SelectionChanged += new SelectionChangedEventHandler(listBoxVersions_SelectionChanged);
        }

        /// <summary>
        /// Load the available block versions into the box
        /// </summary>
        private void LoadAvailableVersions()
        {
            m_verList = new List<int>();
            List<MIRINIAItemDef> vList = new List<MIRINIAItemDef>(MIRINIAItemDef.AvailableDefs);
            // Names are sorted with string CompareTo, so the last item is the greatest name in
            // that order, which ok_Click uses as its default.
            vList.Sort(new Comparison<MIRINIAItemDef>((a, b) => { return a.ReleaseName.CompareTo(b.ReleaseName); }));
            foreach (MIRINIAItemDef d in vList)
            {
                listBoxVersions.Items.Add(d.ReleaseName);
                m_verList.Add(d.Version);
            }
        }

        private void LoadAvailableFirmwareTargets()
        {
            // Each header search keeps the last column whose row-0 text matches; if no header
            // matches, the index stays 0, the first column.
            int fVal = 0;
            for (int i = 0; i < GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][i] == "Firmware")
                {
                    fVal = i;
                }
            }
            int bwFirst = 0;
            for (int i = 0; i < GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][i] == "Blockware")
                {
                    bwFirst = i;
                }
            }

            // Items are first copied into a separate list and then removed, so the Items
            // collection is not changed while it is being enumerated.
            if (memMaplistBox.Items.Count > 0)
            {
                List<object> source = new List<object>();
                for (int i = 0; i < memMaplistBox.Items.Count; i++)
                {
                    source.Add(memMaplistBox.Items[i]);
                }

                foreach(object item in source)
                {
                    memMaplistBox.Items.Remove(item);   
                }
            }


            // MemModifier is rebuilt for the version chosen now, so the public field always
            // follows the latest selection.
            MemModifier = new MIRINIAMemModifier(MIRINIAItemDef.GetItemDef(selectedVersion));
            MemModifier.getAvailableMaps();
            firmList = new List<int>();

            foreach (int i in GlobalVariables.FirmwareCompatibilityTable.Keys)
            {
                // Cells containing any letter are skipped, which drops the header row. Because &&
                // short-circuits, Convert.ToInt16 never runs on the header's "Blockware" text.
                int isTypeStr = Regex.Matches(GlobalVariables.FirmwareCompatibilityTable[i][fVal], "[a-zA-Z]").Count;
                // Example: with rows 1 = [3,10,2] and 2 = [3,11,4] under headers Blockware,
                // Firmware, Memory, version 3 shows "10" and "11" and firmList becomes [1,2].
                if (isTypeStr <= 0 && Convert.ToInt16(GlobalVariables.FirmwareCompatibilityTable[i][bwFirst]) == selectedVersion)
                {
                    memMaplistBox.Items.Add(GlobalVariables.FirmwareCompatibilityTable[i][fVal]);
                    // Row keys above the Int16 range would make Convert.ToInt16 throw
                    // OverflowException.
                    firmList.Add(Convert.ToInt16(i));
                }
            }
        }

        /// <summary>
        /// Load the available memory maps into the box
        /// </summary>
        private void LoadAvailableMaps()
        {
            // Appends to memMaplistBox without clearing it and keeps m_mapList parallel to the
            // appended names, sorted by ReleaseName.
            MemModifier = new MIRINIAMemModifier(MIRINIAItemDef.GetItemDef(selectedVersion));
            m_mapList = new List<int>();
            List<MIRINIAMemoryMap> mapList = MemModifier.getAvailableMaps();
            mapList.Sort(new Comparison<MIRINIAMemoryMap>((a, b) => { return a.ReleaseName.CompareTo(b.ReleaseName); }));
            foreach (MIRINIAMemoryMap m in mapList)
            {
                memMaplistBox.Items.Add(m.ReleaseName);
                m_mapList.Add(m.Version);
            }
        }

        /// <summary>
        /// Returns the Memory cell of the first row, in key order, whose Firmware and Blockware
        /// cells match. Returns 0 when no row matches.
        /// </summary>
        private int getMemMapfromBlockandFirm(int selectedBlock, int selectedFirm)
        {
            int returnMem = 0;
            int fVal = 0;
            for (int i = 0; i < GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][i] == "Firmware")
                {
                    fVal = i;
                }
            }
            int mVal = 0;
            for (int i = 0; i < GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][i] == "Memory")
                {
                    mVal = i;
                }
            }
            int bwFirst = 0;
            for (int i = 0; i < GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][i] == "Blockware")
                {
                    bwFirst = i;
                }
            }

            foreach (int i in GlobalVariables.FirmwareCompatibilityTable.Keys)
            {
                int isTypeStr = Regex.Matches(GlobalVariables.FirmwareCompatibilityTable[i][fVal], "[a-zA-Z]").Count;
                // The match is an exact string comparison with the integer's ToString(), so for
                // firmware 12 a cell such as "012" or " 12" does not match.
                if (isTypeStr <= 0 && GlobalVariables.FirmwareCompatibilityTable[i][fVal] == selectedFirm.ToString() &&
                    GlobalVariables.FirmwareCompatibilityTable[i][bwFirst] == selectedBlock.ToString())
                {
                    returnMem = Convert.ToInt16(GlobalVariables.FirmwareCompatibilityTable[i][mVal]);
                    break;
                }
            }
            return returnMem;
        }

        /// <summary>
        /// Reverse lookup: returns the Firmware cell of the first row whose Memory and Blockware
        /// cells match, or 0 when none does.
        /// </summary>
        private int getFirmFromBWandMM(int selectedBlock, int selectedMem)
        {
            int returnFirm = 0;
            int fVal = 0;
            for (int i = 0; i < GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][i] == "Firmware")
                {
                    fVal = i;
                }
            }
            int mVal = 0;
            for (int i = 0; i < GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][i] == "Memory")
                {
                    mVal = i;
                }
            }
            int bwFirst = 0;
            for (int i = 0; i < GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][i] == "Blockware")
                {
                    bwFirst = i;
                }
            }

            foreach (int i in GlobalVariables.FirmwareCompatibilityTable.Keys)
            {
                int isTypeStr = Regex.Matches(GlobalVariables.FirmwareCompatibilityTable[i][mVal], "[a-zA-Z]").Count;
                if (isTypeStr <= 0 && GlobalVariables.FirmwareCompatibilityTable[i][mVal] == selectedMem.ToString() &&
                    GlobalVariables.FirmwareCompatibilityTable[i][bwFirst] == selectedBlock.ToString())
                {
                    returnFirm = Convert.ToInt16(GlobalVariables.FirmwareCompatibilityTable[i][fVal]);
                    break;
                }
            }
            return returnFirm;
        }

        /// <summary>
        /// Matches on firmware alone and ignores the block version, so it returns the Memory cell
        /// of the first row with that firmware, or 0.
        /// </summary>
        private int getMemMapfromFirm(int selectedFirm)
        {
            int returnMem = 0;
            int fVal = 0;
            for (int i = 0; i < GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][i] == "Firmware")
                {
                    fVal = i;
                }
            }
            int mVal = 0;
            for (int i = 0; i < GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][i] == "Memory")
                {
                    mVal = i;
                }
            }

            foreach (int i in GlobalVariables.FirmwareCompatibilityTable.Keys)
            {
                int isTypeStr = Regex.Matches(GlobalVariables.FirmwareCompatibilityTable[i][fVal], "[a-zA-Z]").Count;
                if (isTypeStr <= 0 && GlobalVariables.FirmwareCompatibilityTable[i][fVal] == selectedFirm.ToString())
                {
                    returnMem = Convert.ToInt16(GlobalVariables.FirmwareCompatibilityTable[i][mVal]);
                    break;
                }
            }
            return returnMem;
        }

        /// <summary>
        /// What to do when the ok box is clicked (pass the results back to the calling function)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ok_Click(object sender, RoutedEventArgs e)
        {
            int fVal = 0;
            for (int i = 0; i < GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][i] == "Firmware")
                {
                    fVal = i;
                }
            }

            int idxverList = listBoxVersions.SelectedIndex;
            // With an empty version list this is -1, and m_verList[-1] throws; the default path
            // needs at least one version loaded.
            int idxFirstVer = listBoxVersions.Items.Count-1;
            int idxMmap = memMaplistBox.SelectedIndex;
            // If user selects no version, default to the latest version
            if (idxverList == -1)
            {
                selectedVersion = m_verList[idxFirstVer];
                // Setting SelectedIndex raises SelectionChanged, which already reloads the
                // firmware targets and starts the animation before the explicit reload below.
                listBoxVersions.SelectedIndex = idxFirstVer; // default to last
                    LoadAvailableFirmwareTargets();
                // Defaults to the last compatible firmware in table key order. With no compatible
                // row, the user is told and the dialog stays open.
                if (firmList.Count == 0)
                {
                    MessageBox.Show("No compatible firmware found for this version.");
                    return;
                }
                int idx = firmList.Count - 1;
                // firmList holds row keys, so the firmware text is read back from that row's
                // Firmware column. In the example, idx 1 gives key 2, firmware 11, and memory map
                // 4.
                selectedFirmware = Convert.ToInt16(GlobalVariables.FirmwareCompatibilityTable[firmList[idx]][fVal]);
                selectedMemoryMap = getMemMapfromBlockandFirm(selectedVersion, selectedFirmware);
                // Setting DialogResult closes the modal dialog with a true result.
                DialogResult = true;
                return;
            }
            // Otherwise take user selection
            
            selectedVersion = m_verList[idxverList];
            // No firmware picked: the last compatible row is used, reloaded here so firmList
            // matches the version just read.
            if (idxMmap == -1)
            {
                LoadAvailableFirmwareTargets();
                if (firmList.Count == 0)
                {
                    MessageBox.Show("No compatible firmware found for this version.");
                    return;
                }
                int idx = firmList.Count - 1;
                selectedFirmware = Convert.ToInt16(GlobalVariables.FirmwareCompatibilityTable[firmList[idx]][fVal]);
                selectedMemoryMap = getMemMapfromBlockandFirm(selectedVersion, selectedFirmware);
            }
            else
            {
                // Uses firmList filled by the last SelectionChanged. Its order matches
                // memMaplistBox because both are built in the same loop.
                selectedFirmware = Convert.ToInt16(GlobalVariables.FirmwareCompatibilityTable[firmList[idxMmap]][fVal]);
                // The memory map is always derived from the table, never chosen directly, and is 0
                // if no row pairs this version and firmware.
                selectedMemoryMap = getMemMapfromBlockandFirm(selectedVersion, selectedFirmware);
            }
            DialogResult = true;
        }

        /// <summary>
        /// Update the memory System
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listBoxVersions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int t = listBoxVersions.SelectedIndex;
            // -1 means the selection was cleared, so there is no version to look up.
            if (t == -1)
            {
                return;
            }
            selectedVersion = m_verList[t];
            LoadAvailableFirmwareTargets();
            listBoxVersions.SelectedIndex = t;
            // TryFindResource returns null when "memMapAnimation" is not defined, and Begin would
            // then throw, so the resource must exist.
            Storyboard FadeInStoryBoard = (Storyboard)this.TryFindResource("memMapAnimation");
            FadeInStoryBoard.Begin();
        }
    }
}

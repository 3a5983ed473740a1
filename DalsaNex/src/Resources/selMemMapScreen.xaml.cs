/*
 * A dialog that lists the firmware versions matching a given blockware version and returns the
 * compatibility-table row key of the one picked. LoadAvailableFirmwareTargets finds the Firmware
 * and Blockware columns from row 0 of GlobalVariables.FirmwareCompatibilityTable. It then adds
 * each matching row's firmware text to the list, and its key to firmList at the same index, which
 * ok_Click relies on.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using BelviLia;


namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for selMemMapScreen.xaml
    /// </summary>
    public partial class selMemMapScreen : Window
    {
        public MIRINIAMemModifier MemModifier;

        private int selectedVersion;
        private int selectedCombo;
        private int CurrentMap;
        private List<int> m_mapList;
        private List<int> firmList;

        public int SelectedCombo
        {
            get { return selectedCombo; }
        }

        public selMemMapScreen(int selectedblockVer, int currentMap)
        {
            selectedVersion = selectedblockVer;

            CurrentMap = currentMap;

            basic_settup bas = basic_settup.Instance;
            this.Owner = bas;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            
            InitializeComponent();


            LoadAvailableFirmwareTargets();
        }

        private void LoadAvailableFirmwareTargets()
        {
            // Column lookup: if a header is missing its index stays 0; if it occurs twice the last
            // match wins.
            int iFind = 0;  // default to notfound

            for (int i = 0; i < GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][i] == "Firmware")
                {
                    iFind = i;
                }
            }

            int iFind_Blockware_Param = 0;

            for (int i = 0; i < GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][i] == "Blockware")
                {
                    iFind_Blockware_Param = i;
                }
            }

            // Empties the list first; items are copied out before removal so the collection is not
            // changed while being indexed.
            if (listBoxVersions.Items.Count > 0)
            {
                List<Object> itemRemove = new List<object>();
               
               
                for (int i = 0; i < listBoxVersions.Items.Count; i++)
                {
                    itemRemove.Add(listBoxVersions.Items[i]);
                }
                foreach (Object o in itemRemove)
                {
                    listBoxVersions.Items.Remove(o);
                }
            }

            // The modifier built for the selected version is exposed through MemModifier.
            MIRINIAMemModifier freescaleMem = new MIRINIAMemModifier(MIRINIAItemDef.GetItemDef(selectedVersion));
            MemModifier = freescaleMem;
            freescaleMem.getAvailableMaps();  //get maps available

            firmList = new List<int>();

            foreach (int i in GlobalVariables.FirmwareCompatibilityTable.Keys)
            {
                // Rows whose firmware cell holds any letter are skipped, which also drops the
                // header row, since its cell reads Firmware.
                int checkfirmvers = Regex.Matches(GlobalVariables.FirmwareCompatibilityTable[i][iFind], @"[a-zA-Z]").Count; ;

                if (checkfirmvers <= 0)
                {
                    // The blockware cell must parse as a whole number in Int16 range, or
                    // Convert.ToInt16 throws. Example: a row keyed 3 with firmware 2.1 and
                    // blockware 5, when selectedVersion is 5, shows 2.1 and adds 3 to firmList.
                    int blockwarecheck = Convert.ToInt16(GlobalVariables.FirmwareCompatibilityTable[i][iFind_Blockware_Param]);

                    if (blockwarecheck == selectedVersion)
                    {


                        listBoxVersions.Items.Add(GlobalVariables.FirmwareCompatibilityTable[i][iFind]);
                        firmList.Add(Convert.ToInt16(i));  // this aligns the items in lists 
                    }
                }
            }
         }

        /// <summary>
        /// Lists memory map release names in name order and records each map's version in m_mapList
        /// at the same index; it adds to listBoxVersions without clearing it.
        /// </summary>
        private void LoadAvailableMaps()
        {
           
                MIRINIAMemModifier freescaleMem = new MIRINIAMemModifier(MIRINIAItemDef.GetItemDef(selectedVersion));
                MemModifier = freescaleMem;

                m_mapList = new List<int>();

                List<MIRINIAMemoryMap> maps = freescaleMem.getAvailableMaps();
                maps.Sort((a, b) => a.ReleaseName.CompareTo(b.ReleaseName));

                foreach (MIRINIAMemoryMap map in maps)
                {
                    listBoxVersions.Items.Add(map.ReleaseName);
                    m_mapList.Add(map.Version);
                } 
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            // The selected index is mapped through firmList, so SelectedCombo becomes the table
            // row key of the chosen firmware; with nothing selected the dialog returns false.
            // Setting DialogResult closes a window shown with ShowDialog.
            int selindx = listBoxVersions.SelectedIndex;
            int cmd = listBoxVersions.Items.Count;
            
            if(selindx != -1)

            {
                selectedCombo = firmList[selindx];
                this.DialogResult = true;
            }
            else
            {
                this.DialogResult = false;

            }
        }

    }
}

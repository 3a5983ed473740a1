/*
 * Finds the memory-map files for one item definition and builds a map object for each file.
 * getAvailableMaps scans the ItemDefs folder next to the application and turns each matching file
 * name into a version number. It then builds a MIRINIAMemoryMap for that version, using the
 * definition given to the constructor, and caches the list. GetMemMap searches only that cached
 * list, so getAvailableMaps must run first.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.IO;
using System.Windows;


namespace BelviLia
{
    public class MIRINIAMemModifier
    {
        const String _sItemDefPrefix = "fscdef";
        const string _sItemDefFolder = "ItemDefs";
        MIRINIAItemDef SelectedDef;

        List<MIRINIAMemoryMap> AvailableMaps;

        public List<MIRINIAMemoryMap> getAvailableMaps()
        {
            // Every call rescans the folder, reloads every map and replaces the cached list.
            AvailableMaps = LoadMemMaps();

            return AvailableMaps;
        }

        public MIRINIAMemModifier(MIRINIAItemDef thisDef)
        {
            SelectedDef = thisDef;
        }

        private List<MIRINIAMemoryMap> LoadMemMaps()
        {
            List<MIRINIAMemoryMap> fmm = new List<MIRINIAMemoryMap>();
            
            foreach(string sMapFile in GetAvailableMemoryMaps())
            {
                // Int16.Parse throws on a middle part that is not a number, such as fscdefXM, and
                // that stops the whole scan.
                fmm.Add(new MIRINIAMemoryMap(Int16.Parse(sMapFile), SelectedDef));
            }

            return fmm;
        }

        private List<string> GetAvailableMemoryMaps()
        {
            List<string> FileList = new List<string>();

            string baseDir = System.IO.Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);

            string sItemDefPath = string.Format("{0}\\{1}", baseDir, _sItemDefFolder);

            foreach (string fileName in System.IO.Directory.GetFiles(sItemDefPath))
            {

                string baseName = Path.GetFileName(fileName);

                if (baseName.StartsWith(_sItemDefPrefix) && baseName.EndsWith("M"))
                {
                    // For "fscdef12M" the substring starts at index 6 with length 9 - 1 - 6 = 2,
                    // which gives "12".
                    string versionNumber = baseName.Substring(_sItemDefPrefix.Length, (baseName.Length - 1 - _sItemDefPrefix.Length));

                    FileList.Add(versionNumber);
                }
            }

            return FileList;
        }

        public MIRINIAMemoryMap GetMemMap(int ver)
        {
            foreach(MIRINIAMemoryMap item in AvailableMaps){
                if (item.Version == ver)
                {
                    return item;
                }
            }

            // Returns null when no cached map has that version.
            return null;
        }
    }

}

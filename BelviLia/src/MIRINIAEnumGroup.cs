/*
 * Keeps a named, ordered list of MIRINIAEnum entries and finds them by name or by list position,
 * which is also each entry's value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelviLia
{
    public class MIRINIAEnumGroup
    {
        public string GroupName;
        public List<MIRINIAEnum> Enums = new List<MIRINIAEnum>();
        public MIRINIAEnumGroup(string name)
        {
            this.GroupName = name;
        }
        public void AppendEnum(string key, string val)
        {
            // Enums.Count before adding becomes the value, so the first three entries get 0, 1 and
            // 2.
            Enums.Add(new MIRINIAEnum(this, key, val, Enums.Count));
        }
        public MIRINIAEnum GetEnum(string name)
        {
            foreach (MIRINIAEnum fe in Enums)
            {
                if (fe.Name == name)
                {
                    return fe;
                }
            }
            // Null when no name matches; with duplicate names the first one in list order is
            // returned.
            return null;
        }
        public MIRINIAEnum GetEnum(int i)
        {
            return Enums[i];
        }
    }
}

using System.Collections.Generic;
using System.Linq;

// Encapsulates functions related to inheritance. Given a source and destination for
// inheritance, an internal linked list is created. The list is indexed by the keys.
// Operations should be atomic.

namespace DalsaNex.Resources
{
    /// <summary>
    /// Maps each source tag to the tags that inherit from it. A source with no inheritors left is
    /// dropped from the map, so every stored list is non-empty after removal.
    /// </summary>
    public class InheritanceManager
    {
        // We use a Dictionary because we want to link a single source to several inheritors
        Dictionary<DataTag, List<DataTag>> linkedList;
        // a list of tags which have inheritance relationships to this object
        List<DataTag> referencedTags;
        // a store to keep track of string references for lazy loading
        Dictionary<string, List<string>> tempList;

        public InheritanceManager()
        {
            linkedList = new Dictionary<DataTag, List<DataTag>>();
            tempList = new Dictionary<string, List<string>>();
            referencedTags = new List<DataTag>();
        }

        // Basic insert. Single source to single inheritor.
        public void addinheritance(DataTag source, DataTag inheritor)
        {
            List<DataTag> contents = new List<DataTag>();
            
            // Remove and re-add keeps one entry per source; an existing list is extended rather
            // than replaced. Adding the same inheritor twice stores it twice.
            if(linkedList.ContainsKey(source))
            {
                contents = linkedList[source];
                linkedList.Remove(source);
            }
            
            contents.Add(inheritor);
            linkedList.Add(source, contents);
        }

        // All inheritance. Single source to multiple inheritors (usually published in a subscription).
        public void addinheritance(DataTag source, List<DataTag> descendants)
        {
            List<DataTag> contents = new List<DataTag>();

            if (linkedList.ContainsKey(source))
            {
                contents = linkedList[source];
                linkedList.Remove(source);
            }
               
            // Descendants are appended in the given order; an empty list still registers the
            // source with whatever it already had.
            foreach(DataTag d in descendants)
            {
                contents.Add(d);
            }

            linkedList.Add(source, contents);
        }

        // Basic removal. Removes an inheritance connection for the specified source(s) and destination(s).
        public void removeinheritance(DataTag source, DataTag inheritor)
        {
            // Only the first matching inheritor is removed, so a tag added twice needs two
            // removals. An unknown source or inheritor is ignored.
            if (linkedList.ContainsKey(source))
            {
                if(linkedList[source].Contains(inheritor))
                {
                    linkedList[source].Remove(inheritor);
                }
                // Drops the source key once its last inheritor is gone, so checkInheritanceSize
                // counts only sources with live links.
                if(linkedList[source].Count == 0)
                {
                    linkedList.Remove(source);
                }
            }
        }

        // Assigns values to end points. Happens on a write during the execution loop or during
        // a manual write initiated by synchronization or otherwise.
        public void applyInheritance(DataTag source)
        {
            if (linkedList.ContainsKey(source))
            {
                foreach (DataTag t in linkedList[source])
                {
                    
                    // A field is copied only when the inheritor names this source for that field,
                    // so one tag can take data from one source and display settings from another.
                    if (t.thingsToInherit.ContainsKey("dataTo") && t.thingsToInherit["dataTo"] == source.Name)
                    {
                        t.dataTo = source.dataTo;
                    }
                    if (t.thingsToInherit.ContainsKey("dataFrom") && t.thingsToInherit["dataFrom"] == source.Name)
                    {
                        t.dataFrom = source.dataFrom;
                    }
                    if (t.thingsToInherit.ContainsKey("displayTo") && t.thingsToInherit["displayTo"] == source.Name)
                    {
                        t.displayTo = source.displayTo;
                    }
                    if (t.thingsToInherit.ContainsKey("displayFrom") && t.thingsToInherit["displayFrom"] == source.Name)
                    {
                        t.displayFrom = source.displayFrom;
                    }
                    
                }
            }
        }

        // Debugging function.
        public int checkInheritanceSize()
        {
            return linkedList.Count;
        }

        /// <summary>
        /// Returns the live map, not a copy; changes made by the caller affect this manager.
        /// </summary>
        public Dictionary<DataTag, List<DataTag>> getLinkedList()
        {
            return linkedList;
        }

        // Save scoped variables between method calls
        public void setTempList(Dictionary<string, List<string>> listin)
        {
            if (tempList != listin)
            {
                tempList = listin;
            }

        }


        /// <summary>
        /// Collects any tag whose name appears as a source or child in the stored names. A tag
        /// named both as a source and as a child of other sources is added once per match.
        /// </summary>
        public void checkTempList(DataTag dt)
        {
            foreach (string s in tempList.Keys)
            {
                if (dt.Name == s)
                {
                    referencedTags.Add(dt);
                }
                else
                {
                    foreach (string c in tempList[s])
                    {
                        if (dt.Name == c)
                        {
                            referencedTags.Add(dt);
                        }
                    }
                }
            }
        }

        // Lazy loading reinitialization function
        public void reloadList()
        {
            // Rebuilds links from names after loading. checkTempList must have seen every loaded
            // tag first, or the missing ones are left out.
            DataTag it = null;
            List<DataTag> children = null;

            // For each inheritance connection
            foreach (string s in tempList.Keys)
            {
                // get the referenced tags in the loaded project
                it = null;
                // With duplicate names the last matching tag wins as source, while every matching
                // tag is added as a child.
                foreach (DataTag t in referencedTags)
                {
                    if (t.Name == s)
                    {
                        it = t;
                    }
                }

                // get the children
                children = new List<DataTag>();
                foreach (string c in tempList[s])
                {
                    foreach (DataTag t in referencedTags)
                    {
                        if (t.Name == c)
                        {
                            children.Add(t);
                        }
                    }
                }

                // set them
                if (it != null)
                {
                    // Add throws if the source is already a key, so this must run on a map that
                    // does not yet hold these sources.
                    linkedList.Add(it, children);
                }
            }

        }

    }
}

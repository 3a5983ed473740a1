/*
 * Groups designer items that share an off-page name into one OffPageConnector, so a value wired
 * into one member can reach the others, possibly on other pages or nodes. Constructing a group
 * registers it, and its name, in an OffPageConnectorList. addItem and removeItem keep the member
 * list and each item's offscreenBlock back-reference in step. resolveOffpages finds the group's
 * single driving input, reports a missing, extra or type-mismatched source as a short code, and
 * copies the source output onto the group's outgoing wires; OffPageConnectorList turns those codes
 * into errors. colorOffpages repeats the source search, then tints each connector's border by
 * whether it sits on the same node as its source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using BelviLia;
using DalsaNex.Resources;

namespace DalsaNex
{
    /// <summary>
    /// One named group of linked off-page items. Source is the member a wire enters, SourceBlock is
    /// the block that wire comes from, and SourceOut is that block's output, which the group's
    /// outgoing wires take on.
    /// </summary>
    public class OffPageConnector
    {
        public string Name { get; set; }
        public DesignerItem Source = null;
        public DesignerItem SourceBlock = null;
        public Output SourceOut = null;
        /// <summary>
        /// Brush the member borders fall back to. colorOffpages overwrites it with gray or the
        /// default brush each time it tints a member. It reads the static converter, which is
        /// initialised before any instance exists.
        /// </summary>
        public Brush defaultBrush = (Brush)converter.ConvertFromString("#FF0E1DB4");
        /// <summary>
        /// Every member item of the group, across all pages; each member's offscreenBlock points
        /// back to this group.
        /// </summary>
        public List<DesignerItem> theseOffpages = new List<DesignerItem>();
        public DesignerItem thisItem;
        /// <summary>
        /// Ties the first member to the group and registers the group in list. The group is added
        /// to list.offpageconnectors whether or not the name is already known, so two groups with
        /// one name can both sit in that list; only the name list stays free of repeats.
        /// </summary>
        public OffPageConnector(DesignerItem thisblock, string name, OffPageConnectorList list)
        {
            this.theseOffpages.Add(thisblock);
            thisblock.offscreenBlock = this;
            this.thisItem = thisblock;
            if (list.offpageconnectorNames.Contains(name))
            {
                this.Name = name;
                list.offpageconnectors.Add(this);
                return;
            }
            else
            {
                this.Name = name;
                list.offpageconnectorNames.Add(name);
                list.offpageconnectors.Add(this);
            }
        }
        /// <summary>
        /// Joins a further item to the group; unlike the constructor, it does not touch any
        /// OffPageConnectorList.
        /// </summary>
        public void addItem(DesignerItem thisblock)
        {
            this.theseOffpages.Add(thisblock);
            thisblock.offscreenBlock = this;
        }
        /// <summary>
        /// Drops an item from the group. If the item was the source, Source and SourceBlock are
        /// cleared, but SourceOut is left. Once the group has neither a source nor members, its
        /// entry and name are removed from the list held by the shared basic_settup instance,
        /// reached through thisblock.offscreenBlock and thisblock.OffPageName.
        /// </summary>
        public void removeItem(DesignerItem thisblock)
        {
            theseOffpages.Remove(thisblock);
            if (thisblock == Source)
            {
                Source = null;
                SourceBlock = null;
            }
            if (thisblock.offscreenBlock.Source == null && thisblock.offscreenBlock.theseOffpages.Count == 0)
            {
                basic_settup pageItem = basic_settup.Instance;
                pageItem.thisNodeManager.offpageconnectors.offpageconnectors.Remove(thisblock.offscreenBlock);
                pageItem.thisNodeManager.offpageconnectors.offpageconnectorNames.Remove(thisblock.OffPageName);
            }
        }

        /// <summary>
        /// Runs three passes over every canvas and member: find the source, push its output onto
        /// outgoing wires, then tint borders. Only members of type OffpageConnector are looked at,
        /// so tag members are neither sources nor tinted here. Each pass must finish before the
        /// next begins, because the later passes read the Source and SourceOut set by the first.
        /// </summary>
        public void colorOffpages(List<DesignerCanvas> dcs)
        {
           

            foreach (DesignerCanvas dc in dcs)
            {
                foreach (DesignerItem item in theseOffpages)
                {
                    if (item.itemType == "OffpageConnector")
                    {
                        List<Connector> sourceConnectors = new List<Connector>();
                        dc.GetConnectors(item, sourceConnectors);
                        foreach (Connector con in sourceConnectors)
                        {
                            foreach (Connection c in con.Connections)
                            {
                                // A wire whose start is not this item runs into it, so this member
                                // is taken as the source. If several such wires exist, the last
                                // one visited wins and nothing reports the clash.
                                if (c.Source.ParentDesignerItem != item)
                                {
                                    SourceOut = c.Output;
                                    SourceBlock = c.Source.ParentDesignerItem;
                                    Source = item;
                                    item.isOffscreenSource = true;
                                }
                            }
                        }
                    }
                }
            }

            foreach (DesignerCanvas dc in dcs)
            {
                foreach (DesignerItem item in theseOffpages)
                {
                    if (item.itemType == "OffpageConnector")
                    {
                        List<Connector> sourceConnectors = new List<Connector>();
                        dc.GetConnectors(item, sourceConnectors);
                        foreach (Connector con in sourceConnectors)
                        {
                            foreach (Connection c in con.Connections)
                            {
                                // Wires that start at this member carry the group's value out, so
                                // they take the source's output. SourceOut is not reset in this
                                // method, so with no incoming wire it keeps whatever it held
                                // before.
                                if (c.Source.ParentDesignerItem == item)
                                {
                                    c.Output = SourceOut;
                                }
                            }
                        }
                    }
                }
            }

            foreach (DesignerCanvas dc in dcs)
            {
                foreach (DesignerItem item in theseOffpages)
                {
                    if (item.itemType == "OffpageConnector")
                    {
                        List<Connector> sourceConnectors = new List<Connector>();
                        dc.GetConnectors(item, sourceConnectors);
                        foreach (Connector con in sourceConnectors)
                        {
                            foreach (Connection c in con.Connections)
                            {
                                if (c.Source.ParentDesignerItem == item)
                                {
                                    
                                        
                                    // With a source, a member on a different node from it turns
                                    // light slate gray and one on the same node gets the default
                                    // brush; both the border and the group's defaultBrush change.
                                    // Example: source on node 1 and member on node 2 gives gray.
                                    // Both parents are cast to DesignerCanvas, so both items must
                                    // sit on a canvas. With no source, an outgoing wire leaves the
                                    // colour unchanged.
                                    if (Source != null)
                                    {
									DesignerCanvas du = (DesignerCanvas)item.Parent;
									DesignerCanvas dc2 = (DesignerCanvas)Source.Parent;
									
									if(du.Node != dc2.Node)
									{
									Border border = (Border)item.Content;
									border.BorderBrush = Brushes.LightSlateGray;
									item.offscreenBlock.defaultBrush = Brushes.LightSlateGray;
									}
									else
									{
									Border border = (Border)item.Content;
									border.BorderBrush = (Brush)converter.ConvertFromString("#FF0E1DB4");
									item.offscreenBlock.defaultBrush = (Brush)converter.ConvertFromString("#FF0E1DB4");
									}
                                    
                                    }
                                }
                                else
                                {
                                    // Incoming wires reset the member to the default brush. A
                                    // member with wires both in and out ends with the colour set
                                    // by the last connection visited.
                                    Border border = (Border)item.Content;
                                    border.BorderBrush = (Brush)converter.ConvertFromString("#FF0E1DB4");
                                    item.offscreenBlock.defaultBrush = (Brush)converter.ConvertFromString("#FF0E1DB4"); ;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the group's one driving input and returns a code: 0 for no source, 1 for inputs on
        /// more than one member, 3 when an outgoing wire's input disagrees with the source about
        /// being "Bit", and 2 otherwise. Members of type OffpageConnector, DataTagFlag and
        /// AlarmTagFlag may take the input, but only OffpageConnector members have their outgoing
        /// wires checked and retyped. The method returns as soon as it finds code 1 or 3, leaving
        /// the remaining wires as they were.
        /// </summary>
        public short resolveOffpages(List<DesignerCanvas> dcs)
        {

            // The source is looked for again, so one left over from an earlier call does not
            // survive once no wire feeds the group. A tag made the group's source by its
            // Offpageable setter has no wire in, so the search starts from it.
            Source = theseOffpages.FirstOrDefault(item => item.itemType != "OffpageConnector" && item.isOffscreenSource);
            SourceBlock = null;
            SourceOut = null;
            // first marks that a wired input has been taken. It starts false even when Source was
            // seeded from a tag above, so the first wired input found replaces that seed.
            bool first = false;

            foreach (DesignerCanvas dc in dcs)
            {
                foreach (DesignerItem item in theseOffpages)
                {
                    if (item.itemType == "OffpageConnector")
                    {
                        List<Connector> sourceConnectors = new List<Connector>();
                        dc.GetConnectors(item, sourceConnectors);
                        foreach (Connector con in sourceConnectors)
                        {
                            foreach (Connection c in con.Connections)
                            {
                                // Incoming wire. The same member is visited once per canvas and
                                // may hold several incoming wires; only an input on a member other
                                // than the one already chosen gives code 1.
                                if (c.Source.ParentDesignerItem != item)
                                {

                                    if (!(c.Source.ParentDesignerItem == null))
                                    {
                                        if (first == false)
                                        {
                                            SourceOut = c.Output;
                                            Source = item;
                                            SourceBlock = c.Source.ParentDesignerItem;
                                            item.isOffscreenSource = true;
                                            first = true;
                                        }
                                        else
                                        {
                                            if (item != Source)
                                            {
                                                return 1;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The wire starts at a branch point with no parent item.
                                        // The chain of branchConnection links is followed back
                                        // until it reaches a wire leaving a real block, and that
                                        // wire's output and block become the source. The loop ends
                                        // only when such a wire is found.
                                        Connection cs = c;

                                        while (cs.Source.ParentDesignerItem == null)
                                        {
                                            cs = cs.Source.branchConnection;
                                        }
                                        if (first == false)
                                        {
                                            SourceOut = cs.Output;
                                            SourceBlock = cs.Source.ParentDesignerItem;
                                            Source = item;
                                            item.isOffscreenSource = true;
                                            first = true;
                                        }
                                        else
                                        {
                                            if (item != Source)
                                            {
                                                return 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Data tag flags take part in the source search exactly as off-page connectors
                    // do, with the same branch walk and the same code 1 rule.
                    if (item.itemType == "DataTagFlag")
                    {
                        List<Connector> sourceConnectors = new List<Connector>();
                        dc.GetConnectors(item, sourceConnectors);
                        foreach (Connector con in sourceConnectors)
                        {
                            foreach (Connection c in con.Connections)
                            {
                                if (c.Source.ParentDesignerItem != item)
                                {
                                    if (!(c.Source.ParentDesignerItem == null))
                                    {
                                        if (first == false)
                                        {
                                            SourceOut = c.Output;
                                            Source = item;
                                            SourceBlock = c.Source.ParentDesignerItem;
                                            item.isOffscreenSource = true;
                                            first = true;
                                        }
                                        else
                                        {
                                            if (item != Source)
                                            {
                                                return 1;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Connection cs = c;

                                        while (cs.Source.ParentDesignerItem == null)
                                        {
                                            cs = cs.Source.branchConnection;
                                        }
                                        if (first == false)
                                        {
                                            SourceOut = cs.Output;
                                            SourceBlock = cs.Source.ParentDesignerItem;
                                            Source = item;
                                            item.isOffscreenSource = true;
                                            first = true;
                                        }
                                        else
                                        {
                                            if (item != Source)
                                            {
                                                return 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Alarm tag flags follow the same source rules as the other two member types.
                    if (item.itemType == "AlarmTagFlag")
                    {
                        List<Connector> sourceConnectors = new List<Connector>();
                        dc.GetConnectors(item, sourceConnectors);
                        foreach (Connector con in sourceConnectors)
                        {
                            foreach (Connection c in con.Connections)
                            {
                                if (c.Source.ParentDesignerItem != item)
                                {
                                    if (!(c.Source.ParentDesignerItem == null))
                                    {
                                        if (first == false)
                                        {
                                            SourceOut = c.Output;
                                            Source = item;
                                            SourceBlock = c.Source.ParentDesignerItem;
                                            item.isOffscreenSource = true;
                                            first = true;
                                        }
                                        else
                                        {
                                            if (item != Source)
                                            {
                                                return 1;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Connection cs = c;

                                        while (cs.Source.ParentDesignerItem == null)
                                        {
                                            cs = cs.Source.branchConnection;
                                        }
                                        if (first == false)
                                        {
                                            SourceOut = cs.Output;
                                            SourceBlock = cs.Source.ParentDesignerItem;
                                            Source = item;
                                            item.isOffscreenSource = true;
                                            first = true;
                                        }

                                        else
                                        {
                                            if (item != Source)
                                            {
                                                return 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The type check and the output copy run on every canvas once the source scan is
            // complete, so every page is retyped in this call.
            foreach (DesignerCanvas dc in dcs)
            {
                // With no SourceOut, as when the only source is a tag seeded above, nothing is
                // checked or copied.
                if (SourceOut != null)
                {
                    foreach (DesignerItem item in theseOffpages)
                    {
                        if (item.itemType == "OffpageConnector")
                        {
                            List<Connector> sourceConnectors = new List<Connector>();
                            dc.GetConnectors(item, sourceConnectors);
                            foreach (Connector con in sourceConnectors)
                            {
                                foreach (Connection c in con.Connections)
                                {
                                    if (c.Source.ParentDesignerItem == item)
                                    {
                                        // The wire's input and the source output must both be
                                        // "Bit" or both be something else. Example: a "Bit"
                                        // SourceOut feeding an input whose valType is not "Bit"
                                        // returns 3 before that wire's output is replaced. A wire
                                        // with no Input is retyped without a check.
                                        if (c.Input != null)
                                        {
                                            if (c.Input.valType == "Bit")
                                            {
                                                if (SourceOut.valType != "Bit")
                                                {
                                                    return 3;
                                                }
                                            }
                                            else
                                            {
                                                if (SourceOut.valType == "Bit")
                                                {
                                                    return 3;
                                                }
                                            }
                                        }
                                        c.Output = SourceOut;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // 2 means a source exists; it is returned even when Source came only from a tag and
            // SourceOut stayed null.
            short r = 2;
            if (Source == null)
            {
                r = 0;
            }

            return r;
        }

        /// <summary>
        /// Shared parser for the hex colour strings used for the default brush.
        /// </summary>
        public static System.Windows.Media.BrushConverter converter = new System.Windows.Media.BrushConverter();
    }
    /// <summary>
    /// Registry of all off-page groups, together with the list of names in use.
    /// </summary>
    public class OffPageConnectorList
    {
        public List<OffPageConnector> offpageconnectors;
        public List<string> offpageconnectorNames;
        public OffPageConnectorList()
        {
            offpageconnectors = new List<OffPageConnector>();
            offpageconnectorNames = new List<string>();
        }
        /// <summary>
        /// Looks up a group by name. The scan does not stop at a match, so with repeated names the
        /// last one in the list is returned; the result is null when nothing matches.
        /// </summary>
        public OffPageConnector getOFFpageConnector(string name)
        {
            OffPageConnector offpage = null;
            foreach(OffPageConnector opc in this.offpageconnectors)
            {
                if (opc.Name == name)
                {
                    offpage = opc;
                }
            }
            return offpage;

        }
        /// <summary>
        /// Replaces every group bearing toSet's name with toSet, which goes to the end of the list.
        /// A copy of the list is walked so that removing items during the loop is allowed. The name
        /// list is not changed.
        /// </summary>
        public void setOffpageConnector(OffPageConnector toSet)
        {
            foreach (OffPageConnector c in this.offpageconnectors.ToList())
            {
                if (toSet.Name == c.Name)
                {
                    this.offpageconnectors.Remove(c);
                }
            }
            this.offpageconnectors.Add(toSet);
        }
        /// <summary>
        /// Resolves every group, which also retypes their outgoing wires, and logs each failure
        /// code with eChecker; message boxes appear only when showError is set. All groups are
        /// processed even after a failure, and false is returned if any group gave code 0, 1 or 3.
        /// </summary>
        public bool resolveOffpageConnections(List<DesignerCanvas> dcs, bool showError, ErrorChecker eChecker)
        {
            bool ret = true;
            foreach (OffPageConnector c in this.offpageconnectors)
            {
                short noSource = c.resolveOffpages(dcs);
                if (noSource == 0)
                {
                    ret = false;
					eChecker.addError("Unconnected Offpage","The offpage connector \"" + c.Name +"\" has no source.");
                    if (showError)
                    {
                        System.Windows.MessageBox.Show("The offpage connector \"" + c.Name + "\" has no source.", "Unconnected Offpage", MessageBoxButton.OK);
                    }
                }
                else if (noSource == 1)
                {
                    ret = false;
					eChecker.addError("Over-Sourced Offpage","The offpage connector \"" + c.Name +"\" has more than one source.");
                    if (showError)
                    {
                        System.Windows.MessageBox.Show("The offpage connector \"" + c.Name + "\" has more than one source.", "Over-Sourced Offpage", MessageBoxButton.OK);
                    }

                }
                else if (noSource == 3)
                {
                    ret = false;
					eChecker.addError("Mismatched Offpage Value Types","The offpage connector \"" + c.Name +"\" is linking an analog to a digital.");
                    if (showError)
                    {
                        System.Windows.MessageBox.Show("The offpage connector \"" + c.Name + "\" is linking an analog to a digital..", "Mismatched Offpage Value Types", MessageBoxButton.OK);
                    }

                }
            }
            return ret;
        }

        /// <summary>
        /// Variant without an error log. Codes 0 and 1 count only when showError is set, and then
        /// stop the loop at that group; without showError they leave the result true. Code 3 always
        /// shows a message box and sets false, and the loop goes on.
        /// </summary>
        public bool resolveOffpageConnections(List<DesignerCanvas> dcs, bool showError)
        {
            bool ret = true;

            foreach (OffPageConnector c in this.offpageconnectors)
            {
                short noSource = c.resolveOffpages(dcs);


                if (noSource == 0)
                {
                    if (showError)
                    {

                        System.Windows.MessageBox.Show("The offpage connector \"" + c.Name + "\" has no source.", "Unconnected Offpage", MessageBoxButton.OK);
                        ret = false;
                        break;
                    }

                }
                if (noSource == 1)
                {
                    if (showError)
                    {
                        System.Windows.MessageBox.Show("The offpage connector \"" + c.Name + "\" has more than one source.", "Over-Sourced Offpage", MessageBoxButton.OK);
                        ret = false;
                        break;
                    }
                }
                if (noSource == 3)
                {
                    ret = false;
                    System.Windows.MessageBox.Show("The offpage connector \"" + c.Name + "\" is linking an analog to a digital..", "Mismatched Offpage Value Types", MessageBoxButton.OK);

                }
            }


            return ret;
        }
        /// <summary>
        /// Tints every group in list order; each call redoes that group's source search.
        /// </summary>
        public void colorAllOffpages(List<DesignerCanvas> dcs)
        {
            
            foreach(OffPageConnector opc in offpageconnectors)
            {

                opc.colorOffpages(dcs);
            }
        }


    }
}

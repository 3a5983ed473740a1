/*
 * Builds placeholder I/O tags for ten nodes and four signal groups: digital inputs, relay outputs,
 * analog inputs and analog outputs. Each tag's base address comes from a named remote source tag.
 * scanForOverrides walks every page of every node for I/O blocks. It follows each block's wiring
 * forward, or for outputs also backward, to a data tag or alarm tag flag, and copies that flag's
 * description, label, states and scaling onto the tags for the block's channel. buildAllTags then
 * calls buildTag on every entry. A caller that wants those labels in place when buildTag runs
 * calls scanForOverrides first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BelviLia;

namespace DalsaNex
{
    /// <summary>
    /// Holds four parallel per-node tag tables. The two recursive search pairs locate tag flags on
    /// a designer canvas, and scanForOverrides uses them to relabel table entries in place.
    /// </summary>
    public class PhantomTagCollection
    {
        /// <summary>
        /// Outer index is the node number, 0 to 9, from the constructor's outer loop. The inner
        /// list holds the digital input tags in channel order.
        /// </summary>
        public List<List<PhantomTag>> NodedDins = new List<List<PhantomTag>>();
        /// <summary>
        /// Relay output tags per node, laid out by channel in the same way as NodedDins.
        /// </summary>
        public List<List<PhantomTag>> NodedRouts = new List<List<PhantomTag>>();
        /// <summary>
        /// Analog input tags per node, laid out by channel. Each channel has its own source
        /// address.
        /// </summary>
        public List<List<PhantomTag>> NodedAins = new List<List<PhantomTag>>();
        /// <summary>
        /// Analog output tags per node, laid out by channel in the same way as the other tables.
        /// </summary>
        public List<List<PhantomTag>> NodedAouts = new List<List<PhantomTag>>();
        /// <summary>
        /// Channel counts per node for each group: 24 digital inputs, 10 relay outputs, 8 analog
        /// inputs and 3 analog outputs. Channels are numbered from 1 up to these totals.
        /// </summary>
        private int DInTotal = 24;
        private int ROutTotal = 10;
        private int AInTotal = 8;
        private int AOutTotal = 3;

        /// <summary>
        /// Full layout: each channel gets two PhantomTags, with the first constructor flag false
        /// then true. So channel i of a node sits at indices 2i-2 and 2i-1, which is the indexing
        /// scanForOverrides relies on.
        /// </summary>
        public PhantomTagCollection(List<DefaultTag> sourceTags)
        {
            // The node loop runs 0 to 9. Each pass appends one list to every table, so table index
            // j is node j.
            for (int j = 0; j < 10; j++)
            {
                List<PhantomTag> _newDins = new List<PhantomTag>();
                List<PhantomTag> _newRouts = new List<PhantomTag>();
                List<PhantomTag> _newAins = new List<PhantomTag>();
                List<PhantomTag> _newAouts = new List<PhantomTag>();
                // Channels are 1-based and passed to PhantomTag as the channel number together
                // with node j.
                for (int i = 1; i <= DInTotal; i++)
                {
                    // Stays empty when no source tag has the expected name, and the tag is then
                    // built with an empty base address.
                    string baseAdd = "";
                    // Channels 1 to 16 take their address from the first digital input bit tag.
                    // Channels 17 to 24 take it from the second, so the split point is fixed at
                    // 16.
                    if (i <= 16)
                    {
                        // The scan has no break. If several source tags share the name, the last
                        // one's address wins, and findAddress is called for every match.
                        foreach (DefaultTag d in sourceTags)
                        {
                            if (d.Name == "MIRINIA.System.IO.DINBits1_Remote")
                            {
                                baseAdd = d.findAddress();
                            }
                        }
                    }
                    else
                    {
                        foreach (DefaultTag d in sourceTags)
                        {
                            if (d.Name == "MIRINIA.System.IO.DINBits2_Remote")
                            {
                                baseAdd = d.findAddress();
                            }
                        }
                    }
                    // Third flag true and second flag false mark this digital input group; the off
                    // entry goes first. For channel 3 the pair lands at indices 4 and 5.
                    PhantomTag _newDoff = new PhantomTag(false, false, true, i, j, baseAdd);
                    _newDins.Add(_newDoff);
                    PhantomTag _newDon = new PhantomTag(true, false, true, i, j, baseAdd);
                    _newDins.Add(_newDon);

                }
                // All ten relay channels read their base address from the same digital output bit
                // tag.
                for (int i = 1; i <= ROutTotal; i++)
                {
                    string baseAdd = "";
                    foreach (DefaultTag d in sourceTags)
                    {
                        if (d.Name == "MIRINIA.System.IO.DOUTBits_Remote")
                        {
                            baseAdd = d.findAddress();
                        }
                    }
                    // Second and third flags both false for relay outputs. Off entry then on
                    // entry, giving indices 2i-2 and 2i-1 as for digital inputs.
                    PhantomTag _newRoff = new PhantomTag(false, false, false, i, j, baseAdd);
                    _newRouts.Add(_newRoff);
                    PhantomTag _newRon = new PhantomTag(true, false, false, i, j, baseAdd);
                    _newRouts.Add(_newRon);
                }
                // Each analog input channel has its own source tag, built from the channel number.
                // Channel 2 looks for the name ending in AI2_Remote.
                for (int i = 1; i <= AInTotal; i++)
                {
                    string baseAdd = "";
                    foreach (DefaultTag d in sourceTags)
                    {
                        if (d.Name == "MIRINIA.System.IO.AI" + i + "_Remote")
                        {
                            baseAdd = d.findAddress();
                        }
                    }
                    // Second flag true marks analog and the third flag true marks input. The low
                    // entry comes first, then the high entry.
                    PhantomTag _newAloi = new PhantomTag(false, true, true, i, j, baseAdd);
                    _newAins.Add(_newAloi);
                    PhantomTag _newAhii = new PhantomTag(true, true, true, i, j, baseAdd);
                    _newAins.Add(_newAhii);
                }
                // Three analog output channels, each looking up its own AO-numbered remote source
                // tag.
                for (int i = 1; i <= AOutTotal; i++)
                {
                    string baseAdd = "";
                    foreach (DefaultTag d in sourceTags)
                    {
                        if (d.Name == "MIRINIA.System.IO.AO" + i + "_Remote")
                        {
                            baseAdd = d.findAddress();
                        }
                    }
                    // Analog output flags are second true and third false, with low and high
                    // entries in that order.
                    PhantomTag _newAlo = new PhantomTag(false, true, false, i, j, baseAdd);
                    _newAouts.Add(_newAlo);
                    PhantomTag _newAhi = new PhantomTag(true, true, false, i, j, baseAdd);
                    _newAouts.Add(_newAhi);
                }
                // Appending in node order keeps each table's index equal to j, which
                // scanForOverrides indexes with the canvas node number.
                this.NodedDins.Add(_newDins);
                this.NodedRouts.Add(_newRouts);
                this.NodedAins.Add(_newAins);
                this.NodedAouts.Add(_newAouts);
            }
        }

        /// <summary>
        /// Variant that builds one entry per channel, the one with the first flag true, so channel
        /// i sits at index i-1. It does not use the pair layout that scanForOverrides indexes.
        /// Address lookups match the other constructor.
        /// </summary>
        public PhantomTagCollection(List<DefaultTag> sourceTags, bool justRaw)
        {
            for (int j = 0; j < 10; j++)
            {
                List<PhantomTag> _newDins = new List<PhantomTag>();
                List<PhantomTag> _newRouts = new List<PhantomTag>();
                List<PhantomTag> _newAins = new List<PhantomTag>();
                List<PhantomTag> _newAouts = new List<PhantomTag>();
                // Same 16/8 split between the two digital input bit source tags as in the paired
                // constructor.
                for (int i = 1; i <= DInTotal; i++)
                {
                    string baseAdd = "";
                    if (i <= 16)
                    {
                        foreach (DefaultTag d in sourceTags)
                        {
                            if (d.Name == "MIRINIA.System.IO.DINBits1_Remote")
                            {
                                baseAdd = d.findAddress();
                            }
                        }
                    }
                    else
                    {
                        foreach (DefaultTag d in sourceTags)
                        {
                            if (d.Name == "MIRINIA.System.IO.DINBits2_Remote")
                            {
                                baseAdd = d.findAddress();
                            }
                        }
                    }
                    // Only the on entry is created for each digital input channel.
                    PhantomTag _newDon = new PhantomTag(true, false, true, i, j, baseAdd);
                    _newDins.Add(_newDon);

                }
                // Every relay channel shares the one digital output bit source address.
                for (int i = 1; i <= ROutTotal; i++)
                {
                    string baseAdd = "";
                    foreach (DefaultTag d in sourceTags)
                    {
                        if (d.Name == "MIRINIA.System.IO.DOUTBits_Remote")
                        {
                            baseAdd = d.findAddress();
                        }
                    }
                    // Only the on entry is added for each relay channel.
                    PhantomTag _newRon = new PhantomTag(true, false, false, i, j, baseAdd);
                    _newRouts.Add(_newRon);
                }
                // Per-channel analog input source lookup, as in the paired constructor.
                for (int i = 1; i <= AInTotal; i++)
                {
                    string baseAdd = "";
                    foreach (DefaultTag d in sourceTags)
                    {
                        if (d.Name == "MIRINIA.System.IO.AI" + i + "_Remote")
                        {
                            baseAdd = d.findAddress();
                        }
                    }

                    // Only the high entry is added for each analog input channel.
                    PhantomTag _newAhii = new PhantomTag(true, true, true, i, j, baseAdd);
                    _newAins.Add(_newAhii);
                }
                // Per-channel analog output source lookup for the three channels.
                for (int i = 1; i <= AOutTotal; i++)
                {
                    string baseAdd = "";
                    foreach (DefaultTag d in sourceTags)
                    {
                        if (d.Name == "MIRINIA.System.IO.AO" + i + "_Remote")
                        {
                            baseAdd = d.findAddress();
                        }
                    }
                    // Only the high entry is added for each analog output channel.
                    PhantomTag _newAhi = new PhantomTag(true, true, false, i, j, baseAdd);
                    _newAouts.Add(_newAhi);
                }
                // Appended in node order, so index j is node j here too.
                this.NodedDins.Add(_newDins);
                this.NodedRouts.Add(_newRouts);
                this.NodedAins.Add(_newAins);
                this.NodedAouts.Add(_newAouts);
            }
        }

        /// <summary>
        /// Walks upstream from a connection to find the data tag flag feeding it. It returns that
        /// designer item, or null when the source is some other kind of item.
        /// </summary>
        public DesignerItem recursiveBackwardDataTagSearch(Connection conn)
        {
            Connection iConn = conn;
            DesignerItem _return = null;
            // A source with no parent item is a bare connector. The search moves to its branch
            // connection and repeats from there, so chains of bare connectors are followed until
            // an item is reached.
            if (iConn.Source.ParentDesignerItem == null)//Terminal case: we are looking at a full source/looped connection.  Traverse first!
            {
                //follow the loop and keep looking
                iConn = iConn.Source.branchConnection;
                _return = recursiveBackwardDataTagSearch(iConn);
            }
            else if (iConn.Source.ParentDesignerItem.itemType == "DataTagFlag")
            {
                // The source item itself is the flag, so it is returned directly.
                _return = iConn.Source.ParentDesignerItem;                
            }
            else if (iConn.Source.ParentDesignerItem.itemType == "OffpageConnector")
            {
                //return the value of recursively backwarding-through the onscreenblock
                DesignerItem iDi = iConn.Source.ParentDesignerItem.offscreenBlock.Source;
                // Off-page links are crossed only one hop. The item at the far side's source is
                // returned when it is a data tag flag, but it is not searched further if it is
                // anything else.
                if (iDi != null)
                {
                    if (iDi.itemType == "DataTagFlag")
                    {
                        _return = iDi;
                    }                    
                }
            }
            // Null means no data tag flag was reached. Callers then try the alarm tag variant.
            return _return;
        }

        /// <summary>
        /// Same upstream walk as recursiveBackwardDataTagSearch, but it matches alarm tag flags.
        /// The DOUT and AOUT fallbacks call it after the data tag search finds nothing.
        /// </summary>
        public DesignerItem recursiveBackwardAlarmTagSearch(Connection conn)
        {
            Connection iConn = conn;
            DesignerItem _return = null;
            // A bare connector source is followed through its branch connection, as in the data
            // tag search.
            if (iConn.Source.ParentDesignerItem == null)//Terminal case: we are looking at a full source/looped connection.  Traverse first!
            {
                //follow the loop and keep looking
                iConn = iConn.Source.branchConnection;
                _return = recursiveBackwardAlarmTagSearch(iConn);
            }
            else if (iConn.Source.ParentDesignerItem.itemType == "AlarmTagFlag")
            {
                // The direct source is an alarm tag flag, so it is returned.
                _return = iConn.Source.ParentDesignerItem;
            }
            else if (iConn.Source.ParentDesignerItem.itemType == "OffpageConnector")
            {
                //return the value of recursively backwarding-through the onscreenblock
                DesignerItem iDi = iConn.Source.ParentDesignerItem.offscreenBlock.Source;
                // Off-page crossing is one hop. Only an alarm tag flag at the source of the linked
                // block is accepted.
                if (iDi != null)
                {
                    if (iDi.itemType == "AlarmTagFlag")
                    {
                        _return = iDi;
                    }
                }
            }
            // Null when no alarm tag flag was found on this path.
            return _return;
        }

        /// <summary>
        /// Walks downstream from a connection and returns the connection whose sink item is a data
        /// tag flag. It searches the whole branch tree below, and returns null if none is found.
        /// </summary>
        public Connection recursiveDataTagCheck(Connection toCheck)
        {
            Connection _return = null;
            // A sink with no parent item ends the search with null; bare connector sinks are not
            // followed here.
            if (toCheck.Sink.ParentDesignerItem != null)
            {
                if (toCheck.Sink.ParentDesignerItem.itemType != "DataTagFlag")
                {
                    //if the sink is a connector, loop through the connections
                    Connector iC = null;
                    // For any other sink item, the outgoing connections come from the connection's
                    // branch connector, and each is searched recursively.
                    iC = toCheck.getBranchConnector();
                    if (iC != null)
                    {
                        if (iC.Connections.Count > 0)
                        {
                            // Every branch is searched. A later hit overwrites an earlier one, so
                            // with two data tags downstream the one reached through the last
                            // connection in the list is returned.
                            for (int q = 0; q < iC.Connections.Count; q++)
                            {
                                Connection hold = recursiveDataTagCheck(iC.Connections[q]);
                                if (hold != null)
                                {
                                    _return = hold;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Returning the connection rather than the item lets callers read the flag
                    // through Sink.ParentDesignerItem.
                    _return = toCheck;
                }
            }
            return _return;
        }

        /// <summary>
        /// Downstream search identical to recursiveDataTagCheck except that it stops at alarm tag
        /// flags. scanForOverrides calls it only after the data tag search returns null.
        /// </summary>
        public Connection recursiveAlarmTagCheck(Connection toCheck)
        {
            Connection _return = null;
            // Null sink parent ends this path with no result.
            if (toCheck.Sink.ParentDesignerItem != null)
            {
                if (toCheck.Sink.ParentDesignerItem.itemType != "AlarmTagFlag")
                {
                    //if the sink is a connector, loop through the connections
                    Connector iC = null;
                    // Non-alarm sink items are expanded through their branch connector's
                    // connections.
                    iC = toCheck.getBranchConnector();
                    if (iC != null)
                    {
                        if (iC.Connections.Count > 0)
                        {
                            // All branches are searched, and the last non-null hit wins.
                            for (int q = 0; q < iC.Connections.Count; q++)
                            {
                                Connection hold = recursiveAlarmTagCheck(iC.Connections[q]);
                                if (hold != null)
                                {
                                    _return = hold;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The sink is an alarm tag flag, so this connection is the result.
                    _return = toCheck;
                }
            }
            return _return;
        }

        /// <summary>
        /// Visits every I/O block on every page of every node and copies labels from the tag flags
        /// wired to it onto that channel's pair of entries. Data tag flags take priority over alarm
        /// tag flags because the data search covers the whole downstream tree first. Output blocks
        /// also fall back to searching upstream from their command input.
        /// </summary>
        public void scanForOverrides(NodeManager Nodes)
        {            
            foreach (int i in Nodes.Nodes.Keys)
            {
                foreach (int j in Nodes.Nodes[i].NodePages.Keys)
                {
                    DesignerCanvas iCan = Nodes.Nodes[i].NodePages[j];
                    // The canvas node number indexes the outer tables directly, so it must be 0 to
                    // 9.
                    int myNode = iCan.Node;
                    // Only designer items on the page are scanned; other children of the canvas
                    // are ignored.
                    foreach (DesignerItem d in iCan.Children.OfType<DesignerItem>())
                    {
                        if (d.itemType == "Block")
                        {
                            // Block items are expected to hold a VisualBlock, since qName is read
                            // from the cast result without a null check.
                            VisualBlock content = d.Content as VisualBlock;
                            // Digital input blocks look only downstream from their current-value
                            // output; there is no upstream fallback.
                            if (content.qName == "blckDIN")
                            {
                                int channel = 0;
                                // The channel comes from the block's channel input, and the last
                                // input with that name wins. If none is found, channel stays 0,
                                // which gives index -2, and the list indexer throws.
                                foreach (BelviLia.Input localIn in content.Inputs)
                                {
                                    if (localIn.Name == "bInChannelDI")
                                    {
                                        // Convert.ToInt16 throws if the value cannot be converted
                                        // to a 16-bit integer. Channel must be 1 to 24 to stay
                                        // inside the pair layout.
                                        channel = Convert.ToInt16(localIn.Value);
                                    }
                                }
                                List<Connector> connList = new List<Connector>();
                                // GetConnectors fills connList with the block's connectors. Their
                                // connections include both incoming and outgoing wires, hence the
                                // source and output-name filter below.
                                iCan.GetConnectors(d, connList);
                                foreach (Connector c in connList)
                                {
                                    foreach (Connection conn in c.Connections)
                                    {
                                        //get connections that use the CurrentValue
                                        if (conn.Source.ParentDesignerItem == d && conn.OutputName == "bOutDBDCurrValue")
                                        {
                                            // The data tag search runs first. The alarm search
                                            // runs only when no data tag flag exists anywhere
                                            // downstream of this wire.
                                            Connection _newDt = recursiveDataTagCheck(conn);
                                            if (_newDt == null)
                                            {
                                                _newDt = recursiveAlarmTagCheck(conn);
                                            }
                                            // The sink's parent is re-checked because both
                                            // searches can return null.
                                            if ((_newDt!= null)&&(_newDt.Sink.ParentDesignerItem != null))
                                            {
                                                if (_newDt.Sink.ParentDesignerItem.itemType == "DataTagFlag")
                                                {
                                                    // Channel 5 writes indices 8 and 9. For digital
                                                    // signals the range, digit and unit slots are passed
                                                    // empty, and the flag's on and off state texts and
                                                    // its scaling fill the seventh, eighth and last
                                                    // slots.
                                                    this.NodedDins[myNode][(2 * channel) - 2].setLabel(_newDt.Sink.ParentDesignerItem.dt.dataDescription, _newDt.Sink.ParentDesignerItem.dt.dataLabel, "", "", "", "", _newDt.Sink.ParentDesignerItem.dt.OnState, _newDt.Sink.ParentDesignerItem.dt.OffState, "", "", "", _newDt.Sink.ParentDesignerItem.dt.scaling);
                                                    this.NodedDins[myNode][(2 * channel) - 1].setLabel(_newDt.Sink.ParentDesignerItem.dt.dataDescription, _newDt.Sink.ParentDesignerItem.dt.dataLabel, "", "", "", "", _newDt.Sink.ParentDesignerItem.dt.OnState, _newDt.Sink.ParentDesignerItem.dt.OffState, "", "", "", _newDt.Sink.ParentDesignerItem.dt.scaling);
                                                }
                                                // Checked separately rather than as else-if, but a
                                                // connection matches at most one item type.
                                                if (_newDt.Sink.ParentDesignerItem.itemType == "AlarmTagFlag")
                                                {
                                                    // A non-empty alarm description is passed as both
                                                    // description and label. Otherwise the alarm's own
                                                    // label is used, with the null or empty description
                                                    // still passed first.
                                                    if (_newDt.Sink.ParentDesignerItem.at.dataDescription != null && _newDt.Sink.ParentDesignerItem.at.dataDescription != "")
                                                    {
                                                        // Alarm tags always get the fixed scaling text Scale
                                                        // to Integer in place of a per-tag scaling.
                                                        this.NodedDins[myNode][(2 * channel) - 2].setLabel(_newDt.Sink.ParentDesignerItem.at.dataDescription, _newDt.Sink.ParentDesignerItem.at.dataDescription, "", "", "", "", _newDt.Sink.ParentDesignerItem.at.onState, _newDt.Sink.ParentDesignerItem.at.offState, "", "", "", "Scale to Integer");
                                                        this.NodedDins[myNode][(2 * channel) - 1].setLabel(_newDt.Sink.ParentDesignerItem.at.dataDescription, _newDt.Sink.ParentDesignerItem.at.dataDescription, "", "", "", "", _newDt.Sink.ParentDesignerItem.at.onState, _newDt.Sink.ParentDesignerItem.at.offState, "", "", "", "Scale to Integer");
                                                    }
                                                    else
                                                    {
                                                        // Fallback when the alarm description is null or
                                                        // empty.
                                                        this.NodedDins[myNode][(2 * channel) - 2].setLabel(_newDt.Sink.ParentDesignerItem.at.dataDescription, _newDt.Sink.ParentDesignerItem.at.dataLabel, "", "", "", "", _newDt.Sink.ParentDesignerItem.at.onState, _newDt.Sink.ParentDesignerItem.at.offState, "", "", "", "Scale to Integer");
                                                        this.NodedDins[myNode][(2 * channel) - 1].setLabel(_newDt.Sink.ParentDesignerItem.at.dataDescription, _newDt.Sink.ParentDesignerItem.at.dataLabel, "", "", "", "", _newDt.Sink.ParentDesignerItem.at.onState, _newDt.Sink.ParentDesignerItem.at.offState, "", "", "", "Scale to Integer");                                                        
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Relay output blocks use the same downstream search on their
                            // current-value output, then fall back upstream if nothing was found.
                            if (content.qName == "blckDOUT")
                            {
                                int channel = 0;
                                foreach (BelviLia.Input localIn in content.Inputs)
                                {
                                    if (localIn.Name == "bInChannelDO")
                                    {
                                        // Channel must be 1 to 10 for the relay pair indices to
                                        // exist.
                                        channel = Convert.ToInt16(localIn.Value);
                                    }
                                }
                                List<Connector> connList = new List<Connector>();
                                iCan.GetConnectors(d, connList);
                                foreach (Connector b in connList)
                                {
                                    foreach (Connection conn in b.Connections)
                                    {
                                        // Only wires leaving this block from its current-value
                                        // output are followed.
                                        if (conn.Source.ParentDesignerItem == d && conn.OutputName == "bOutDBDCurrValue")
                                        {
                                            // Data tag first, alarm tag second, as for digital
                                            // inputs.
                                            Connection _newDt = recursiveDataTagCheck(conn);
                                            if (_newDt == null)
                                            {
                                                _newDt = recursiveAlarmTagCheck(conn);
                                            }
                                            if ((_newDt!= null)&&(_newDt.Sink.ParentDesignerItem!= null))
                                            {
                                                if (_newDt.Sink.ParentDesignerItem.itemType == "DataTagFlag")
                                                {
                                                    // Same digital slot layout as the input case,
                                                    // written into the relay table.
                                                    this.NodedRouts[myNode][(2 * channel) - 2].setLabel(_newDt.Sink.ParentDesignerItem.dt.dataDescription, _newDt.Sink.ParentDesignerItem.dt.dataLabel, "", "", "", "", _newDt.Sink.ParentDesignerItem.dt.OnState, _newDt.Sink.ParentDesignerItem.dt.OffState, "", "", "", _newDt.Sink.ParentDesignerItem.dt.scaling);
                                                    this.NodedRouts[myNode][(2 * channel) - 1].setLabel(_newDt.Sink.ParentDesignerItem.dt.dataDescription, _newDt.Sink.ParentDesignerItem.dt.dataLabel, "", "", "", "", _newDt.Sink.ParentDesignerItem.dt.OnState, _newDt.Sink.ParentDesignerItem.dt.OffState, "", "", "", _newDt.Sink.ParentDesignerItem.dt.scaling);
                                                }
                                                if (_newDt.Sink.ParentDesignerItem.itemType == "AlarmTagFlag")
                                                {
                                                    // Description-or-label choice for alarm tags, as in
                                                    // the digital input branch.
                                                    if (_newDt.Sink.ParentDesignerItem.at.dataDescription != null && _newDt.Sink.ParentDesignerItem.at.dataDescription != "")
                                                    {
                                                        this.NodedRouts[myNode][(2 * channel) - 2].setLabel(_newDt.Sink.ParentDesignerItem.at.dataDescription, _newDt.Sink.ParentDesignerItem.at.dataDescription, "", "", "", "", _newDt.Sink.ParentDesignerItem.at.onState, _newDt.Sink.ParentDesignerItem.at.offState, "", "", "", "Scale to Integer");
                                                        this.NodedRouts[myNode][(2 * channel) - 1].setLabel(_newDt.Sink.ParentDesignerItem.at.dataDescription, _newDt.Sink.ParentDesignerItem.at.dataDescription, "", "", "", "", _newDt.Sink.ParentDesignerItem.at.onState, _newDt.Sink.ParentDesignerItem.at.offState, "", "", "", "Scale to Integer");
                                                    }
                                                    else
                                                    {
                                                        this.NodedRouts[myNode][(2 * channel) - 2].setLabel(_newDt.Sink.ParentDesignerItem.at.dataDescription, _newDt.Sink.ParentDesignerItem.at.dataLabel, "", "", "", "", _newDt.Sink.ParentDesignerItem.at.onState, _newDt.Sink.ParentDesignerItem.at.offState, "", "", "", "Scale to Integer");
                                                        this.NodedRouts[myNode][(2 * channel) - 1].setLabel(_newDt.Sink.ParentDesignerItem.at.dataDescription, _newDt.Sink.ParentDesignerItem.at.dataLabel, "", "", "", "", _newDt.Sink.ParentDesignerItem.at.onState, _newDt.Sink.ParentDesignerItem.at.offState, "", "", "", "Scale to Integer");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // LabelSet on the first entry of the pair decides whether the
                                // downstream search produced a label. Only when it is false are
                                // wires into the block's command input searched upstream.
                                if (this.NodedRouts[myNode][(2 * channel) - 2].LabelSet == false)
                                {
                                    foreach (Connector b in connList)
                                    {
                                        foreach (Connection conn in b.Connections)
                                        {
                                            // Incoming wires are picked by sink item and input
                                            // name, which is the reverse of the outgoing filter
                                            // above.
                                            if (conn.Sink.ParentDesignerItem == d && conn.InputName == "bInOutCommand")
                                            {
                                                DesignerItem _newDt = null;
                                                // The upstream data tag search runs first, with the
                                                // alarm search only on a null result.
                                                _newDt = recursiveBackwardDataTagSearch(conn);
                                                if (_newDt == null)
                                                {
                                                    _newDt = recursiveBackwardAlarmTagSearch(conn);                                                    
                                                }
                                                if (_newDt != null)
                                                {
                                                    if (_newDt.itemType == "DataTagFlag")
                                                    {
                                                        // Upstream hits are designer items, so fields are
                                                        // read from the item itself rather than through a
                                                        // connection sink.
                                                        this.NodedRouts[myNode][(2 * channel) - 2].setLabel(_newDt.dt.dataDescription, _newDt.dt.dataLabel, "", "", "", "", _newDt.dt.OnState, _newDt.dt.OffState, "", "", "", _newDt.dt.scaling);
                                                        this.NodedRouts[myNode][(2 * channel) - 1].setLabel(_newDt.dt.dataDescription, _newDt.dt.dataLabel, "", "", "", "", _newDt.dt.OnState, _newDt.dt.OffState, "", "", "", _newDt.dt.scaling);
                                                    }
                                                    else if (_newDt.itemType == "AlarmTagFlag")
                                                    {
                                                        // Same description-or-label rule for an alarm flag
                                                        // found upstream.
                                                        if (_newDt.at.dataDescription != null && _newDt.at.dataDescription != "")
                                                        {
                                                            this.NodedRouts[myNode][(2 * channel) - 2].setLabel(_newDt.at.dataDescription, _newDt.at.dataDescription, "", "", "", "", _newDt.at.onState, _newDt.at.offState, "", "", "", "Scale to Integer");
                                                            this.NodedRouts[myNode][(2 * channel) - 1].setLabel(_newDt.at.dataDescription, _newDt.at.dataDescription, "", "", "", "", _newDt.at.onState, _newDt.at.offState, "", "", "", "Scale to Integer");
                                                        }
                                                        else
                                                        {
                                                            this.NodedRouts[myNode][(2 * channel) - 2].setLabel(_newDt.at.dataDescription, _newDt.at.dataLabel, "", "", "", "", _newDt.at.onState, _newDt.at.offState, "", "", "", "Scale to Integer");
                                                            this.NodedRouts[myNode][(2 * channel) - 1].setLabel(_newDt.at.dataDescription, _newDt.at.dataLabel, "", "", "", "", _newDt.at.onState, _newDt.at.offState, "", "", "", "Scale to Integer");
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Analog input blocks use the bOutCurrValue output and have no
                            // upstream fallback.
                            if (content.qName == "blckAIN")
                            {
                                int channel = 0;
                                foreach (BelviLia.Input localIn in content.Inputs)
                                {
                                    if (localIn.Name == "bInChannelAI")
                                    {
                                        // Channel must be 1 to 8 for the analog input pair to
                                        // exist.
                                        channel = Convert.ToInt16(localIn.Value);
                                    }
                                }
                                List<Connector> connList = new List<Connector>();
                                iCan.GetConnectors(d, connList);
                                foreach (Connector b in connList)
                                {
                                    foreach (Connection conn in b.Connections)
                                    {
                                        // Analog blocks publish on bOutCurrValue rather than the
                                        // digital bOutDBDCurrValue output name.
                                        if (conn.Source.ParentDesignerItem == d && conn.OutputName == "bOutCurrValue")
                                        {
                                            // Data tag first, then alarm tag.
                                            Connection _newDt = recursiveDataTagCheck(conn);
                                            if (_newDt == null)
                                            {
                                                _newDt = recursiveAlarmTagCheck(conn);                                                
                                            }
                                            if ((_newDt!= null)&&(_newDt.Sink.ParentDesignerItem!=null))
                                            {
                                                if (_newDt.Sink.ParentDesignerItem.itemType == "DataTagFlag")
                                                {
                                                    // Analog data tags fill slots three to six with
                                                    // dataFrom, dataTo, displayFrom and displayTo, leave
                                                    // the state slots empty, and pass digits before and
                                                    // after the point, units and scaling.
                                                    this.NodedAins[myNode][(2 * channel) - 2].setLabel(_newDt.Sink.ParentDesignerItem.dt.dataDescription, _newDt.Sink.ParentDesignerItem.dt.dataLabel, _newDt.Sink.ParentDesignerItem.dt.dataFrom, _newDt.Sink.ParentDesignerItem.dt.dataTo, _newDt.Sink.ParentDesignerItem.dt.displayFrom, _newDt.Sink.ParentDesignerItem.dt.displayTo,"","", _newDt.Sink.ParentDesignerItem.dt.digitsbeforeDP, _newDt.Sink.ParentDesignerItem.dt.digitsafterDP, _newDt.Sink.ParentDesignerItem.dt.Units, _newDt.Sink.ParentDesignerItem.dt.scaling);
                                                    this.NodedAins[myNode][(2 * channel) - 1].setLabel(_newDt.Sink.ParentDesignerItem.dt.dataDescription, _newDt.Sink.ParentDesignerItem.dt.dataLabel, _newDt.Sink.ParentDesignerItem.dt.dataFrom, _newDt.Sink.ParentDesignerItem.dt.dataTo, _newDt.Sink.ParentDesignerItem.dt.displayFrom, _newDt.Sink.ParentDesignerItem.dt.displayTo,"","", _newDt.Sink.ParentDesignerItem.dt.digitsbeforeDP, _newDt.Sink.ParentDesignerItem.dt.digitsafterDP, _newDt.Sink.ParentDesignerItem.dt.Units, _newDt.Sink.ParentDesignerItem.dt.scaling);
                                                }
                                                if (_newDt.Sink.ParentDesignerItem.itemType == "AlarmTagFlag")
                                                {
                                                    // An alarm flag on an analog signal still uses the
                                                    // digital-style layout, with on and off states and
                                                    // Scale to Integer.
                                                    if (_newDt.Sink.ParentDesignerItem.at.dataDescription != null && _newDt.Sink.ParentDesignerItem.at.dataDescription != "")
                                                    {
                                                        this.NodedAins[myNode][(2 * channel) - 2].setLabel(_newDt.Sink.ParentDesignerItem.at.dataDescription, _newDt.Sink.ParentDesignerItem.at.dataDescription, "", "", "", "", _newDt.Sink.ParentDesignerItem.at.onState, _newDt.Sink.ParentDesignerItem.at.offState, "", "", "", "Scale to Integer");
                                                        this.NodedAins[myNode][(2 * channel) - 1].setLabel(_newDt.Sink.ParentDesignerItem.at.dataDescription, _newDt.Sink.ParentDesignerItem.at.dataDescription, "", "", "", "", _newDt.Sink.ParentDesignerItem.at.onState, _newDt.Sink.ParentDesignerItem.at.offState, "", "", "", "Scale to Integer");
                                                    }
                                                    else
                                                    {
                                                        this.NodedAins[myNode][(2 * channel) - 2].setLabel(_newDt.Sink.ParentDesignerItem.at.dataDescription, _newDt.Sink.ParentDesignerItem.at.dataLabel, "", "", "", "", _newDt.Sink.ParentDesignerItem.at.onState, _newDt.Sink.ParentDesignerItem.at.offState, "", "", "", "Scale to Integer");
                                                        this.NodedAins[myNode][(2 * channel) - 1].setLabel(_newDt.Sink.ParentDesignerItem.at.dataDescription, _newDt.Sink.ParentDesignerItem.at.dataLabel, "", "", "", "", _newDt.Sink.ParentDesignerItem.at.onState, _newDt.Sink.ParentDesignerItem.at.offState, "", "", "", "Scale to Integer");                                                        
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            // Analog output blocks search downstream first and fall back to their
                            // bInOutputCommandA input when the first entry's LabelSet stays false.
                            if (content.qName == "blckAOUT")
                            {
                                int channel = 0;
                                foreach (BelviLia.Input localIn in content.Inputs)
                                {
                                    if (localIn.Name == "bInChannelAO")
                                    {
                                        // Channel must be 1 to 3 for the analog output pair to
                                        // exist.
                                        channel = Convert.ToInt16(localIn.Value);
                                    }
                                }
                                List<Connector> connList = new List<Connector>();
                                iCan.GetConnectors(d, connList);
                                foreach (Connector b in connList)
                                {
                                    foreach (Connection conn in b.Connections)
                                    {
                                        //get connections that use the CurrentValue
                                        if (conn.Source.ParentDesignerItem == d && conn.OutputName == "bOutCurrValue")
                                        {
                                            // The downstream data tag search takes priority over
                                            // the alarm search.
                                            Connection _newDt = recursiveDataTagCheck(conn);
                                            if (_newDt == null)
                                            {
                                                _newDt = recursiveAlarmTagCheck(conn);
                                            }
                                            if ((_newDt != null) && (_newDt.Sink.ParentDesignerItem != null))
                                            {
                                                if (_newDt.Sink.ParentDesignerItem.itemType == "DataTagFlag")
                                                {
                                                    // Same analog slot layout as the analog input case,
                                                    // written into the output table.
                                                    this.NodedAouts[myNode][(2 * channel) - 2].setLabel(_newDt.Sink.ParentDesignerItem.dt.dataDescription, _newDt.Sink.ParentDesignerItem.dt.dataLabel, _newDt.Sink.ParentDesignerItem.dt.dataFrom, _newDt.Sink.ParentDesignerItem.dt.dataTo, _newDt.Sink.ParentDesignerItem.dt.displayFrom, _newDt.Sink.ParentDesignerItem.dt.displayTo, "", "", _newDt.Sink.ParentDesignerItem.dt.digitsbeforeDP, _newDt.Sink.ParentDesignerItem.dt.digitsafterDP, _newDt.Sink.ParentDesignerItem.dt.Units, _newDt.Sink.ParentDesignerItem.dt.scaling);
                                                    this.NodedAouts[myNode][(2 * channel) - 1].setLabel(_newDt.Sink.ParentDesignerItem.dt.dataDescription, _newDt.Sink.ParentDesignerItem.dt.dataLabel, _newDt.Sink.ParentDesignerItem.dt.dataFrom, _newDt.Sink.ParentDesignerItem.dt.dataTo, _newDt.Sink.ParentDesignerItem.dt.displayFrom, _newDt.Sink.ParentDesignerItem.dt.displayTo, "", "", _newDt.Sink.ParentDesignerItem.dt.digitsbeforeDP, _newDt.Sink.ParentDesignerItem.dt.digitsafterDP, _newDt.Sink.ParentDesignerItem.dt.Units, _newDt.Sink.ParentDesignerItem.dt.scaling);
                                                }
                                                if (_newDt.Sink.ParentDesignerItem.itemType == "AlarmTagFlag")
                                                {
                                                    // The alarm description is used as the label when
                                                    // non-empty, otherwise the alarm label is used.
                                                    if (_newDt.Sink.ParentDesignerItem.at.dataDescription != null && _newDt.Sink.ParentDesignerItem.at.dataDescription != "")
                                                    {
                                                        this.NodedAouts[myNode][(2 * channel) - 2].setLabel(_newDt.Sink.ParentDesignerItem.at.dataDescription, _newDt.Sink.ParentDesignerItem.at.dataDescription, "", "", "", "", _newDt.Sink.ParentDesignerItem.at.onState, _newDt.Sink.ParentDesignerItem.at.offState, "", "", "", "Scale to Integer");
                                                        this.NodedAouts[myNode][(2 * channel) - 1].setLabel(_newDt.Sink.ParentDesignerItem.at.dataDescription, _newDt.Sink.ParentDesignerItem.at.dataDescription, "", "", "", "", _newDt.Sink.ParentDesignerItem.at.onState, _newDt.Sink.ParentDesignerItem.at.offState, "", "", "", "Scale to Integer");
                                                    }
                                                    else
                                                    {
                                                        this.NodedAouts[myNode][(2 * channel) - 2].setLabel(_newDt.Sink.ParentDesignerItem.at.dataDescription, _newDt.Sink.ParentDesignerItem.at.dataLabel, "", "", "", "", _newDt.Sink.ParentDesignerItem.at.onState, _newDt.Sink.ParentDesignerItem.at.offState, "", "", "", "Scale to Integer");
                                                        this.NodedAouts[myNode][(2 * channel) - 1].setLabel(_newDt.Sink.ParentDesignerItem.at.dataDescription, _newDt.Sink.ParentDesignerItem.at.dataLabel, "", "", "", "", _newDt.Sink.ParentDesignerItem.at.onState, _newDt.Sink.ParentDesignerItem.at.offState, "", "", "", "Scale to Integer");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                //if LabelSet is false, look for a wire connection                                
                                if (this.NodedAouts[myNode][(2 * channel) - 2].LabelSet == false)
                                {
                                    // Runs over the same connector list a second time, now looking
                                    // at incoming wires.
                                    foreach (Connector b in connList)
                                    {
                                        foreach (Connection conn in b.Connections)
                                        {
                                            // Only wires ending on this block's analog command
                                            // input are traced upstream.
                                            if (conn.Sink.ParentDesignerItem == d && conn.InputName == "bInOutputCommandA")
                                            {
                                                DesignerItem _newDt = null;
                                                // The upstream data tag search runs first, with the
                                                // alarm search only if it returns null.
                                                _newDt = recursiveBackwardDataTagSearch(conn);                                                
                                                if (_newDt == null)
                                                {
                                                    _newDt = recursiveBackwardAlarmTagSearch(conn);
                                                }
                                                if (_newDt != null)
                                                {
                                                    if (_newDt.itemType == "DataTagFlag")                           
                                                    {
                                                        // Analog layout filled from the upstream data tag
                                                        // flag's own fields.
                                                        this.NodedAouts[myNode][(2 * channel) - 2].setLabel(_newDt.dt.dataDescription, _newDt.dt.dataLabel, _newDt.dt.dataFrom, _newDt.dt.dataTo, _newDt.dt.displayFrom, _newDt.dt.displayTo, "", "", _newDt.dt.digitsbeforeDP, _newDt.dt.digitsafterDP, _newDt.dt.Units, _newDt.dt.scaling);
                                                        this.NodedAouts[myNode][(2 * channel) - 1].setLabel(_newDt.dt.dataDescription, _newDt.dt.dataLabel, _newDt.dt.dataFrom, _newDt.dt.dataTo, _newDt.dt.displayFrom, _newDt.dt.displayTo, "", "", _newDt.dt.digitsbeforeDP, _newDt.dt.digitsafterDP, _newDt.dt.Units, _newDt.dt.scaling);
                                                    }
                                                    else if (_newDt.itemType == "AlarmTagFlag")
                                                    {
                                                        // Alarm flag found upstream: description-or-label
                                                        // choice and fixed integer scaling.
                                                        if (_newDt.at.dataDescription != null && _newDt.at.dataDescription != "")
                                                        {
                                                            this.NodedAouts[myNode][(2 * channel) - 2].setLabel(_newDt.at.dataDescription, _newDt.at.dataDescription, "", "", "", "", _newDt.at.onState, _newDt.at.offState, "", "", "", "Scale to Integer");
                                                            this.NodedAouts[myNode][(2 * channel) - 1].setLabel(_newDt.at.dataDescription, _newDt.at.dataDescription, "", "", "", "", _newDt.at.onState, _newDt.at.offState, "", "", "", "Scale to Integer");
                                                        }
                                                        else
                                                        {
                                                            this.NodedAouts[myNode][(2 * channel) - 2].setLabel(_newDt.at.dataDescription, _newDt.at.dataLabel, "", "", "", "", _newDt.at.onState, _newDt.at.offState, "", "", "", "Scale to Integer");
                                                            this.NodedAouts[myNode][(2 * channel) - 1].setLabel(_newDt.at.dataDescription, _newDt.at.dataLabel, "", "", "", "", _newDt.at.onState, _newDt.at.offState, "", "", "", "Scale to Integer");
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls buildTag on every entry in every table: digital inputs, then relay outputs, then
        /// analog inputs, then analog outputs. Within each table it goes node by node in order.
        /// </summary>
        public void buildAllTags(NodeManager Nodes)
        {
            // Each node's digital input list is built in channel-pair order.
            foreach (List<PhantomTag> d in this.NodedDins)
            {
                foreach (PhantomTag n in d)
                {
                    n.buildTag();
                }
            }
            // Relay output entries for every node.
            foreach (List<PhantomTag> d in this.NodedRouts)
            {
                foreach (PhantomTag r in d)
                {
                    r.buildTag();
                }
            }
            // Analog input entries for every node.
            foreach (List<PhantomTag> d in this.NodedAins)
            {
                foreach (PhantomTag a in d)
                {
                    a.buildTag();
                }
            }
            // Analog output entries for every node, built last.
            foreach (List<PhantomTag> d in this.NodedAouts)
            {
                foreach (PhantomTag a in d)
                {
                    a.buildTag();
                }
            }
        }
    }
}

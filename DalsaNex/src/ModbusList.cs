/*
 * Keeps the Modbus address maps of a node's pages. usedRegs and usedCoils map each address to the
 * tag item that holds it: DesignerCanvas.openTags fills them when it opens tags, and for pasted
 * tags asks findnextavailableRegister or findnextavailableCoil for a free address.
 * createModbuslists rebuilds modbusRegisters and modbusCoils from scratch. For each data or alarm
 * tag item on every registered canvas, it looks at the tag's lines and records the block input or
 * output wired to the tag, under the tag's address.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using BelviLia;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Xml.Linq;


namespace DalsaNex {
    public class ModbusList {
        /// <summary>
        /// Address to a four-string reference: the node of the block's canvas, the tag's
        /// localRemote, the block number and the item index within the block.
        /// </summary>
        public Dictionary<int, string[]> modbusRegisters;
        public Dictionary<int, string[]> modbusCoils;
        /// <summary>
        /// Address to the item that has taken it; only the keys count when the next free address is
        /// chosen.
        /// </summary>
        public Dictionary<int, DesignerItem> usedRegs;
        public Dictionary<int, DesignerItem> usedCoils;
        /// <summary>
        /// The canvases that createModbuslists walks; the constructor copies the given list, so
        /// later changes to the caller's list reach this one only through addCanvas and
        /// removeCanvas.
        /// </summary>
        private List<DesignerCanvas> theseCanvas;
        public ModbusList(List<DesignerCanvas> dc) {
            modbusRegisters = new Dictionary<int, string[]>();
            modbusCoils = new Dictionary<int, string[]>();
            theseCanvas = new List<DesignerCanvas>();
            foreach(DesignerCanvas d in dc) {
                theseCanvas.Add(d);
            }
            usedRegs = new Dictionary<int, DesignerItem>();
            usedCoils = new Dictionary<int, DesignerItem>();
        }
        public void addCanvas(DesignerCanvas dc) {
            theseCanvas.Add(dc);
        }
        public void removeCanvas(DesignerCanvas dc) {
            theseCanvas.Remove(dc);
        }
        /// <summary>
        /// Returns the lowest address from 1 up that is not in usedRegs. Count keys cannot fill all
        /// of 1..Count+1, so the loop always finds one; for example, with {1, 2, 4} it checks 1 to
        /// 4 and returns 3, and with {5} it returns 1.
        /// </summary>
        public int findnextavailableRegister() {
            int i = 1;
            if(usedRegs.Count == 0) {
                i = 1;
            } else {
                for(int j = 1; j <= usedRegs.Count +1; j++) {
                    if(!usedRegs.ContainsKey(j)) {
                        i = j;
                        break;
                    }
                }
            }
            return i;
        }
        /// <summary>
        /// Same search as findnextavailableRegister, over usedCoils.
        /// </summary>
        public int findnextavailableCoil() {
            int m = 1;
            if(usedCoils.Count == 0) {
                m = 1;
            } else {
                for(int j = 1; j <= usedCoils.Count + 1; j++) {
                    if(!usedCoils.ContainsKey(j)) {
                        m = j;
                        break;
                    }
                }
            }
            return m;
        }
        
        /// <summary>
        /// Clears only the two reference maps; the address claims in usedRegs and usedCoils stay.
        /// </summary>
        public void destroyModbusLists() {
            modbusRegisters = new Dictionary<int, string[]>();
            modbusCoils = new Dictionary<int, string[]>();
        }
        /// <summary>
        /// Rebuilds both maps from the current pages, so they reflect only the lines present now;
        /// call it again after the pages change.
        /// </summary>
        public void createModbuslists() {
            destroyModbusLists();
            foreach(DesignerCanvas dc in theseCanvas) {
                foreach(DesignerItem di in dc.Children.OfType<DesignerItem>()) {
                    //If this designeritem is a modbus tag, build the lists
                    if(di.itemType == "DataTagFlag") {
                        if(di.dt != null) {
                            DataTag dt = di.dt;
                            // The address is reduced to its last three digits, padded with zeros
                            // to three, and given a prefix: "40" for a register tag, "00"
                            // otherwise. For example "7" becomes "40007" and "1234" becomes
                            // "40234"; as a coil, "7" becomes "00007", which is 7.
                            string tempAddress = dt.sourceAddress;
                            if(dt.valueType == "register") {
                                if(tempAddress.Length > 3) {
                                    tempAddress = "40" + tempAddress.Remove(0, tempAddress.Length - 3);
                                } else if(tempAddress.Length == 3) {
                                    tempAddress = "40" + tempAddress;
                                } else if(tempAddress.Length < 3) {
                                    do {
                                        tempAddress = "0" + tempAddress;
                                    } while(tempAddress.Length < 3);
                                    tempAddress = "40" + tempAddress;
                                }
                            } else {
                                if(tempAddress.Length > 3) {
                                    tempAddress = "00" + tempAddress.Remove(0, tempAddress.Length - 3);
                                } else if(tempAddress.Length == 3) {
                                    tempAddress = "00" + tempAddress;
                                } else if(tempAddress.Length < 3) {
                                    do {
                                        tempAddress = "0" + tempAddress;
                                    } while(tempAddress.Length < 3);
                                    tempAddress = "00" + tempAddress;
                                }
                            }
                            // The padded string is parsed as a number, so a coil key is just its
                            // three digits; an address that is not all digits throws
                            // FormatException.
                            UInt16 adr = Convert.ToUInt16(tempAddress);


                            // Every connector of the tag item, with templates applied, so that all
                            // of its lines are found even on a page that has not been shown.
                            List<Connector> allc = new List<Connector>();
                            dc.GetConnectors(di, allc);
                            foreach(Connector c in allc) {
                                foreach(Connection conn in c.Connections) {
                                    // A null source item means this line is a branch that leaves
                                    // another line rather than an item.
                                    if(conn.Source.ParentDesignerItem == null) {
                                        //connection to a branch
                                        Connection connOrigSource = conn.Source.branchConnection;
                                        if(connOrigSource.Source.ParentDesignerItem == null) {
                                            // Follows branch after branch back to the first line,
                                            // whose source is an item; that item and that line's
                                            // Output stand for the branch.
                                            do { connOrigSource = connOrigSource.Source.branchConnection; } while(connOrigSource.Source.ParentDesignerItem == null);
                                        }
                                        // The branch carries a block output into the tag: the
                                        // reference points at that output of the originating
                                        // line's block.
                                        if(connOrigSource.Source.ParentDesignerItem != di && connOrigSource.Source.ParentDesignerItem.itemType == "Block" && connOrigSource.Output != null) {
                                            VisualBlock vb = (VisualBlock)connOrigSource.Source.ParentDesignerItem.Content;
                                            DesignerCanvas dciter = (DesignerCanvas)connOrigSource.Source.ParentDesignerItem.Parent;
                                            string[] refpath = new string[4];
                                            refpath[0] = dciter.Node.ToString();
                                            refpath[1] = dt.localRemote;
                                            refpath[2] = vb.blockNumber.ToString();
                                            // Outputs are counted after the inputs: with 3 inputs
                                            // and outputNumber 2, the index is 2 + 3 - 1 = 4.
                                            int itemIndex = connOrigSource.Output.outputNumber + vb.Inputs.Count - 1;
                                            refpath[3] = itemIndex.ToString();

                                            // The map is picked by the item's valType, not by the
                                            // dt.valueType that chose the address prefix.
                                            // Dictionary.Add throws if the address is already
                                            // there, for example when one tag is wired to two
                                            // blocks.
                                            if(di.valType == "Bit") {
                                                modbusCoils.Add(adr, refpath);
                                            } else {
                                                modbusRegisters.Add(adr, refpath);
                                            }
                                            
                                        } else if(connOrigSource.Source.ParentDesignerItem == di && conn.Sink.ParentDesignerItem.itemType == "Block" && conn.Input != null) {
                                            // The branch comes from the tag itself and ends at a
                                            // block input: the reference uses the branch's own
                                            // sink block and Input.
                                            VisualBlock vb = (VisualBlock)conn.Sink.ParentDesignerItem.Content;
                                            DesignerCanvas dciter = (DesignerCanvas)conn.Sink.ParentDesignerItem.Parent;
                                            string[] refpath = new string[4];
                                            refpath[0] = dciter.Node.ToString();
                                            refpath[1] = dt.localRemote;
                                            refpath[2] = vb.blockNumber.ToString();
                                            // Inputs count from 0 here: inputNumber 1 gives index
                                            // 0.
                                            refpath[3] = (conn.Input.inputNumber - 1).ToString();
                                            if(di.valType == "Bit") {
                                                modbusCoils.Add(adr, refpath);
                                            } else {
                                                modbusRegisters.Add(adr, refpath);
                                            }
                                        }
                                    } else if(conn.Source.ParentDesignerItem != di && conn.Source.ParentDesignerItem.itemType == "Block" && conn.Output != null) {
                                        // A direct line from a block output into the tag.
                                        VisualBlock vb = (VisualBlock)conn.Source.ParentDesignerItem.Content;
                                        DesignerCanvas dciter = (DesignerCanvas)conn.Source.ParentDesignerItem.Parent;
                                        string[] refpath = new string[4];
                                        refpath[0] = dciter.Node.ToString();
                                        refpath[1] = dt.localRemote;
                                        refpath[2] = vb.blockNumber.ToString();
                                        int itemIndex = conn.Output.outputNumber + vb.Inputs.Count - 1;
                                        refpath[3] = itemIndex.ToString();
                                        if(di.valType == "Bit") {
                                            modbusCoils.Add(adr, refpath);
                                        } else {
                                            modbusRegisters.Add(adr, refpath);
                                        }
                                    } else if(conn.Source.ParentDesignerItem == di && conn.Sink.ParentDesignerItem.itemType == "Block" && conn.Input != null) {
                                        // A direct line from the tag into a block input; lines
                                        // that reach neither a block output nor a block input are
                                        // skipped.
                                        VisualBlock vb = (VisualBlock)conn.Sink.ParentDesignerItem.Content;
                                        DesignerCanvas dciter = (DesignerCanvas)conn.Sink.ParentDesignerItem.Parent;
                                        string[] refpath = new string[4];
                                        refpath[0] = dciter.Node.ToString();
                                        refpath[1] = dt.localRemote;
                                        refpath[2] = vb.blockNumber.ToString();
                                        refpath[3] = (conn.Input.inputNumber - 1).ToString();
                                        if(di.valType == "Bit") {
                                            modbusCoils.Add(adr, refpath);
                                        } else {
                                            modbusRegisters.Add(adr, refpath);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Alarm tags are handled like data tags, except that their addresses always
                    // take the "00" prefix and are recorded in modbusCoils.
                    if(di.itemType == "AlarmTagFlag") {
                        if(di.at != null) {
                            AlarmTag at = di.at;
                            string tempAddress = at.sourceAddress;
                            // The same three-digit reduction as for a coil data tag: "42" becomes
                            // "00042", which is 42.
                            if(tempAddress.Length > 3) {
                                tempAddress = "00" + tempAddress.Remove(0, tempAddress.Length - 3);
                            } else if(tempAddress.Length == 3) {
                                tempAddress = "00" + tempAddress;
                            } else if(tempAddress.Length < 3) {
                                do {
                                    tempAddress = "0" + tempAddress;
                                } while(tempAddress.Length < 3);
                                tempAddress = "00" + tempAddress;
                            }
                            UInt16 adr = Convert.ToUInt16(tempAddress);


                            List<Connector> allc = new List<Connector>();
                            dc.GetConnectors(di, allc);
                            foreach(Connector c in allc) {
                                foreach(Connection conn in c.Connections) {
                                    if(conn.Source.ParentDesignerItem == null) {
                                        //connection to a branch
                                        Connection connOrigSource = conn.Source.branchConnection;
                                        if(connOrigSource.Source.ParentDesignerItem == null) {
                                            do { connOrigSource = connOrigSource.Source.branchConnection; } while(connOrigSource.Source.ParentDesignerItem == null);
                                        }
                                        // The branch path mirrors the data tag case above, with
                                        // at.localRemote as the second part of the reference.
                                        if(connOrigSource.Source.ParentDesignerItem != di && connOrigSource.Source.ParentDesignerItem.itemType == "Block" && connOrigSource.Output != null) {
                                            VisualBlock vb = (VisualBlock)connOrigSource.Source.ParentDesignerItem.Content;
                                            DesignerCanvas dciter = (DesignerCanvas)connOrigSource.Source.ParentDesignerItem.Parent;
                                            string[] refpath = new string[4];
                                            refpath[0] = dciter.Node.ToString();
                                            refpath[1] = at.localRemote;
                                            refpath[2] = vb.blockNumber.ToString();
                                            int itemIndex = connOrigSource.Output.outputNumber + vb.Inputs.Count - 1;
                                            refpath[3] = itemIndex.ToString();
                                            // A block output wired to an alarm tag goes into
                                            // modbusCoils whatever the item's valType.
                                            modbusCoils.Add(adr, refpath);
                                        } else if(connOrigSource.Source.ParentDesignerItem == di && conn.Sink.ParentDesignerItem.itemType == "Block" && conn.Input != null) {
                                            VisualBlock vb = (VisualBlock)conn.Sink.ParentDesignerItem.Content;
                                            DesignerCanvas dciter = (DesignerCanvas)conn.Sink.ParentDesignerItem.Parent;
                                            string[] refpath = new string[4];
                                            refpath[0] = dciter.Node.ToString();
                                            refpath[1] = at.localRemote;
                                            refpath[2] = vb.blockNumber.ToString();
                                            refpath[3] = (conn.Input.inputNumber - 1).ToString();
                                            // A block input fed by an alarm tag is recorded only
                                            // when the item's valType is "Bit"; otherwise no entry
                                            // is made.
                                            if(di.valType == "Bit") {
                                                modbusCoils.Add(adr, refpath);
                                            }
                                        }
                                    } else if(conn.Source.ParentDesignerItem != di && conn.Source.ParentDesignerItem.itemType == "Block" && conn.Output != null) {
                                        VisualBlock vb = (VisualBlock)conn.Source.ParentDesignerItem.Content;
                                        DesignerCanvas dciter = (DesignerCanvas)conn.Source.ParentDesignerItem.Parent;
                                        string[] refpath = new string[4];
                                        refpath[0] = dciter.Node.ToString();
                                        refpath[1] = at.localRemote;
                                        refpath[2] = vb.blockNumber.ToString();
                                        int itemIndex = conn.Output.outputNumber + vb.Inputs.Count - 1;
                                        refpath[3] = itemIndex.ToString();
                                        // Direct block output into the alarm tag: always recorded
                                        // in modbusCoils.
                                        modbusCoils.Add(adr, refpath);
                                    } else if(conn.Source.ParentDesignerItem == di && conn.Sink.ParentDesignerItem.itemType == "Block" && conn.Input != null) {
                                        VisualBlock vb = (VisualBlock)conn.Sink.ParentDesignerItem.Content;
                                        DesignerCanvas dciter = (DesignerCanvas)conn.Sink.ParentDesignerItem.Parent;
                                        string[] refpath = new string[4];
                                        refpath[0] = dciter.Node.ToString();
                                        refpath[1] = at.localRemote;
                                        refpath[2] = vb.blockNumber.ToString();
                                        refpath[3] = (conn.Input.inputNumber - 1).ToString();
                                        // Direct line from the alarm tag into a block input:
                                        // recorded only for valType "Bit", as in the branch case.
                                        if(di.valType == "Bit") {
                                            modbusCoils.Add(adr, refpath);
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

/*
 * Lets the user edit several selected designer items at once through one key/value grid. The
 * constructor collects the selected items from every canvas. It then checks that they share a
 * kind: the same block name, the same tag value type, or all alarm tags. It merges their fields
 * into the static gridValues, replacing any field whose values differ with a marker string.
 * Editing a cell opens a separate dialog on the copy thisClone, and the OK handler writes each
 * non-marker entry of thisClone back onto every item, leaving marked fields as each item already
 * had them.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for Multi_EditWindow.xaml
    /// </summary>
    public partial class Multi_EditWindow : Window
    {
        /// <summary>
        /// Working copy of the merged values handed to EditWindow. Button_Click writes the items
        /// from this dictionary, not from gridValues, which stays as buildGrid made it.
        /// </summary>
        Dictionary<string, string> thisClone = new Dictionary<string, string>();
        /// <summary>
        /// Selected items in node-key, then page-key, then child order. Element 0 decides the kind
        /// that checkItemList, buildGrid and Button_Click all switch on.
        /// </summary>
        List<DesignerItem> ItemsToEdit;
        /// <summary>
        /// Static, so all instances share it, and buildGrid replaces it with a new dictionary on
        /// each construction. Keys are field labels or input display names, and values are the
        /// merged text.
        /// </summary>
        static Dictionary<string, string> gridValues;
        /// <summary>
        /// Read and cleared by Grid_CollectionChanged to allow a single refresh.
        /// </summary>
        bool newChange;
        /// <summary>
        /// Result of checkItemList. When false, the grid is never filled and Button_Click returns
        /// before touching any item.
        /// </summary>
        bool allOK;
        /// <summary>
        /// Gathers every selected item on every page of every node, and builds the grid only if
        /// they are all the same kind. Otherwise the grid stays empty and OK writes nothing back.
        /// </summary>
        public Multi_EditWindow()
        {

            // The window is owned by, and centred on, the single basic_settup instance.
            basic_settup b = basic_settup.Instance;
            this.Owner = b;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            
            InitializeComponent();

            // buildItemList must run before checkItemList, which reads ItemsToEdit[0].
            buildItemList();
            allOK = checkItemList();

            if(allOK)
            {

                buildGrid();

                // Taken after buildGrid so the copy starts with the same merged values, marker
                // strings included.
                thisClone = Clone(gridValues);
                
                // KeyValuePair's Value has no setter, so its generated column would come read-only
                // and never raise BeginningEdit; it is made editable for EditWindow to take over.
                itemGRID.AutoGeneratingColumn += (s, a) => a.Column.IsReadOnly = a.PropertyName != "Value";
                itemGRID.ItemsSource = gridValues;
                itemGRID.IsReadOnly = false;
                itemGRID.BeginningEdit += Grid_BeginningEdit;
                // Subscribing to the default view's CollectionChanged lets the window react
                // whenever the collection the grid shows is changed or reset.
                var collectionView = (CollectionView)CollectionViewSource.GetDefaultView(itemGRID.Items);
                ((System.Collections.Specialized.INotifyCollectionChanged)collectionView).CollectionChanged += Grid_CollectionChanged;

            }


        }

        /// <summary>
        /// Refreshes the grid once per flagged change. The flag is cleared before Items.Refresh,
        /// whose reset notification comes back into this handler, so that second call finds it
        /// false and does not refresh again.
        /// </summary>
        private void Grid_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (newChange)
            {
                newChange = false;
                itemGRID.Items.Refresh();
            }
        }

        /// <summary>
        /// Copies key by key into a new dictionary. The strings are shared, but since strings are
        /// immutable, replacing a value in one dictionary leaves the other unchanged.
        /// </summary>
        private Dictionary<string,string> Clone(Dictionary<string,string> inDic)
        {
            Dictionary<string, string> returnDic = new Dictionary<string, string>();
            foreach(KeyValuePair<string,string> kvp in inDic)
            {
                returnDic.Add(kvp.Key, kvp.Value);
            }
            return returnDic;
        }

        /// <summary>
        /// Every edit attempt opens EditWindow modally with thisClone and the event args, then
        /// cancels the cell edit, so the grid itself never enters edit mode on gridValues.
        /// </summary>
        private void Grid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            EditWindow EW = new EditWindow(thisClone,e);
            EW.ShowDialog();
            e.Cancel = true;

        }

        /// <summary>
        /// Walks every node, then every page canvas of that node, and keeps the DesignerItem
        /// children whose IsSelected is true, so a selection spread over several pages is edited
        /// together. OfType skips other kinds of child element on the canvas.
        /// </summary>
        private void buildItemList()
        {
            ItemsToEdit = new List<DesignerItem>();
            basic_settup thisSetup = basic_settup.Instance;
            DesignerCanvas visCanvas;
            foreach (int inKey in thisSetup.thisNodeManager.Nodes.Keys)
            {
                foreach (int indexKey in thisSetup.thisNodeManager.Nodes[inKey].NodePages.Keys)
                {
                    visCanvas = thisSetup.thisNodeManager.Nodes[inKey].NodePages[indexKey];
                    foreach (DesignerItem item in visCanvas.Children.OfType<DesignerItem>())
                    {
                        if (item.IsSelected)
                        {
                            ItemsToEdit.Add(item);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns true when every item matches the kind of the first one. Blocks must also match
        /// the first VisualBlock's Name, data tags must match its valType, and alarm tags only need
        /// the same itemType. The first mismatch sets the flag false and break leaves the foreach;
        /// the following break leaves the switch.
        /// </summary>
        private bool checkItemList()
        {
            bool allOK = true;
            VisualBlock thisBlock;
            string thisType;
            VisualBlock checkBlock;
            switch (ItemsToEdit[0].itemType)
            {
                case "Block":

                    // Reference name from the first block; for example, three blocks named A, A, B
                    // fail at the third.
                    thisBlock = (VisualBlock)ItemsToEdit[0].Content;
                    thisType = thisBlock.Name;

                    foreach (DesignerItem i in ItemsToEdit)
                    {
                        if (i.itemType != "Block")
                        {

                            allOK = false;
                            break;
                        }
                        checkBlock = (VisualBlock)i.Content;
                        if (thisType != checkBlock.Name)
                        {
                            allOK = false;
                            break;
                        }

                    }

                    break;
                case "DataTagFlag":

                    foreach (DesignerItem i in ItemsToEdit)
                    {

                        if (i.itemType != "DataTagFlag")
                        {

                            allOK = false;
                            break;
                        }

                        // Matching element 0 guarantees a single valType, which is why buildGrid
                        // and Button_Click can choose the Bit or non-Bit layout from element 0
                        // alone.
                        if (i.valType != ItemsToEdit[0].valType)
                        {
                            allOK = false;
                            break;
                        }

                    }


                     break;
                case "AlarmTagFlag":
                    foreach (DesignerItem i in ItemsToEdit)
                    {

                        if (i.itemType != "AlarmTagFlag")
                        {

                            allOK = false;
                            break;
                        }
                    }


                    break;


            }

            return allOK;
        }

         /// <summary>
         /// Merges values per key: the first item adds the key, and a later item that disagrees
         /// replaces the value with the marker. Example: input Gain set to 1, 2, 1 on three blocks
         /// gives 1, then the marker, and the marker stays at the third because 1 differs from it.
         /// A value identical on all items stays as the shared value.
         /// </summary>
         private void buildGrid()
        {
            gridValues = new Dictionary<string, string>();
           
            VisualBlock thisBlock;
            List<string> thisHeader;
            List<string> thisCompare;

            switch (ItemsToEdit[0].itemType)
            {
                case "Block":

                    foreach (DesignerItem i in ItemsToEdit)
                    {
                        thisBlock = (VisualBlock)i.Content;
                        // Only persistent inputs are listed. Keys are DisplayName, so two inputs
                        // with the same display name, in one block or across blocks, merge into
                        // one row.
                        foreach(BelviLia.Input thisInput in thisBlock.Inputs)
                        {
                           if(thisInput.Persistent)
                            {
                                if (gridValues.ContainsKey(thisInput.DisplayName))
                                {
                                    if(gridValues[thisInput.DisplayName] != thisInput.Value)
                                        gridValues[thisInput.DisplayName] = "Value not synced across all items";
                                }
                                else
                                    gridValues.Add(thisInput.DisplayName, thisInput.Value);
                            }
                                
                                

                        }
                    }

                    break;
                case "DataTagFlag":
                    
                    // Bit tags use a shorter field set: no ranges, digits or units, but ON and OFF
                    // states.
                    if(ItemsToEdit[0].valType != "Bit")
                    {
                        // thisHeader and thisCompare are parallel lists: the label at position n
                        // names the tag field added at position n of thisCompare, so both lists
                        // must keep the same order.
                        thisHeader = new List<string>();
                        thisHeader.Add("Tag Name");
                        thisHeader.Add("Access");
                        thisHeader.Add("Data From");
                        thisHeader.Add("Data To");
                        thisHeader.Add("Display From");
                        thisHeader.Add("Display To");
                        thisHeader.Add("Minimum Value");
                        thisHeader.Add("Maximum Value");
                        thisHeader.Add("Digits before DP");
                        thisHeader.Add("Digits after DP");
                        thisHeader.Add("Units");
                        thisHeader.Add("Label");
                        thisHeader.Add("Description");

                        foreach (DesignerItem i in ItemsToEdit)
                        {
                            thisCompare = new List<string>();
                            thisCompare.Add(i.dt.Name);
                            thisCompare.Add(i.dt.access);
                            thisCompare.Add(i.dt.dataFrom);
                            thisCompare.Add(i.dt.dataTo);
                            thisCompare.Add(i.dt.displayFrom);
                            thisCompare.Add(i.dt.displayTo);
                            thisCompare.Add(i.dt.minValue);
                            thisCompare.Add(i.dt.maxValue);
                            thisCompare.Add(i.dt.digitsbeforeDP);
                            thisCompare.Add(i.dt.digitsafterDP);
                            thisCompare.Add(i.dt.Units);
                            thisCompare.Add(i.dt.dataLabel);
                            thisCompare.Add(i.dt.dataDescription);

                           // IndexOf finds each label's position, and since every label is
                           // distinct it maps back to the matching field in thisCompare.
                           foreach(string s in thisHeader)
                            {
                                if (gridValues.ContainsKey(s))
                                {
                                    if (gridValues[s] != thisCompare[thisHeader.IndexOf(s)])
                                        gridValues[s] = "Value not synced across all items";
                                }
                                else
                                    gridValues.Add(s, thisCompare[thisHeader.IndexOf(s)]);

                            }
                        }
                    }
                    else
                    {
                        thisHeader = new List<string>();
                       thisHeader.Add("Tag Name");
                        thisHeader.Add("Access");                      
                        thisHeader.Add("Label");
                        thisHeader.Add("Description");
                        thisHeader.Add("ON State");
                        thisHeader.Add("OFF State");

                        foreach (DesignerItem i in ItemsToEdit)
                        {
                            thisCompare = new List<string>();
                            thisCompare.Add(i.dt.Name);
                            thisCompare.Add(i.dt.access);
                            thisCompare.Add(i.dt.dataLabel);
                            thisCompare.Add(i.dt.dataDescription);
                            thisCompare.Add(i.dt.OnState);
                            thisCompare.Add(i.dt.OffState);

                            foreach (string s in thisHeader)
                            {
                                if (gridValues.ContainsKey(s))
                                {
                                    if (gridValues[s] != thisCompare[thisHeader.IndexOf(s)])
                                        gridValues[s] = "Value not synced across all items";
                                }
                                else
                                    gridValues.Add(s, thisCompare[thisHeader.IndexOf(s)]);

                            }
                        }

                    }

                    break;
                case "AlarmTagFlag":

                    // Alarm tags are read through i.at rather than i.dt and have four fields.
                    thisHeader = new List<string>();
                    thisHeader.Add("Tag Name");                  
                    thisHeader.Add("ON State");
                    thisHeader.Add("OFF State");
                    thisHeader.Add("Label");

                    foreach (DesignerItem i in ItemsToEdit)
                    {
                        thisCompare = new List<string>();
                        thisCompare.Add(i.at.Name);
                        thisCompare.Add(i.at.onState);
                        thisCompare.Add(i.at.offState);
                        thisCompare.Add(i.at.dataLabel);

                        foreach (string s in thisHeader)
                        {
                            if (gridValues.ContainsKey(s))
                            {
                                if (gridValues[s] != thisCompare[thisHeader.IndexOf(s)])
                                    gridValues[s] = "Value not synced across all items";
                            }
                            else
                                gridValues.Add(s, thisCompare[thisHeader.IndexOf(s)]);

                        }
                    }


                    break;


            }

        }

        /// <summary>
        /// Applies the edited values. The global ChangesMade flag is set as soon as the selection
        /// is valid, even if nothing was edited. For each item, every field whose thisClone entry
        /// is not the marker is overwritten, and marked fields keep that item's own value.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            VisualBlock thisBlock;
            List<string> clone, checkList;
            if (!allOK)
            {
                return;
            }
            BelviLia.GlobalVariables.ChangesMade = true;

            switch (ItemsToEdit[0].itemType)
            {
             
              

                case "Block":

                    foreach (DesignerItem i in ItemsToEdit)
                    {
                        // Matching is by DisplayName alone, so any input whose name is a key is
                        // written, persistent or not. Inputs whose names are not in thisClone are
                        // left alone.
                        thisBlock = (VisualBlock)i.Content;
                        foreach (BelviLia.Input thisInput in thisBlock.Inputs)
                        {
                            if (thisClone.ContainsKey(thisInput.DisplayName))
                            {
                                if(thisClone[thisInput.DisplayName] != "Value not synced across all items")
                                    thisInput.Value = thisClone[thisInput.DisplayName];
                            }

                            
                        }
                        // Run once per block, after all of its inputs have been updated.
                        thisBlock.changeTextBlock();
                    }

                    break;

                case "DataTagFlag":
                    
                    if (ItemsToEdit[0].valType != "Bit")
                    {
                        
                        foreach (DesignerItem i in ItemsToEdit)
                        {
                            // checkList starts as the item's current values and clone holds the
                            // edited ones, both in buildGrid's header order. The loop below keeps
                            // the current value wherever clone has the marker.
                            clone = new List<string>();
                            checkList = new List<string>();

                            checkList.Add(i.dt.Name);
                            checkList.Add(i.dt.access);
                            checkList.Add(i.dt.dataFrom);
                            checkList.Add(i.dt.dataTo);
                            checkList.Add(i.dt.displayFrom);
                            checkList.Add(i.dt.displayTo);
                            checkList.Add(i.dt.minValue);
                            checkList.Add(i.dt.maxValue);
                            checkList.Add(i.dt.digitsbeforeDP);
                            checkList.Add(i.dt.digitsafterDP);
                            checkList.Add(i.dt.Units);
                            checkList.Add(i.dt.dataLabel);
                            checkList.Add(i.dt.dataDescription);
                            
                            clone.Add(thisClone["Tag Name"]);
                            clone.Add(thisClone["Access"]);
                            clone.Add(thisClone["Data From"]);
                            clone.Add(thisClone["Data To"]);
                            clone.Add(thisClone["Display From"]);
                            clone.Add(thisClone["Display To"]);
                            clone.Add(thisClone["Minimum Value"]);
                            clone.Add(thisClone["Maximum Value"]);
                            clone.Add(thisClone["Digits before DP"]);
                            clone.Add(thisClone["Digits after DP"]);
                            clone.Add(thisClone["Units"]);
                            clone.Add(thisClone["Label"]);
                            clone.Add(thisClone["Description"]);

                            // Example: clone ['T2', marker] over checkList ['T1', 'X'] gives
                            // ['T2', 'X'], so only the tag name changes.
                            for (int i2 = 0; i2 < checkList.Count; i2++)
                            {
                                if (clone[i2] != "Value not synced across all items")
                                    checkList[i2] = clone[i2];
                            }

                            // Written back by position, so these indices must follow the order in
                            // which the lists were built above.
                            i.dt.Name = checkList[0];

                            i.dt.access = checkList[1];
                            i.dt.dataFrom = checkList[2];
                            i.dt.dataTo = checkList[3];
                            i.dt.displayFrom = checkList[4];
                            i.dt.displayTo = checkList[5];
                            i.dt.minValue = checkList[6];
                            i.dt.maxValue = checkList[7];
                            i.dt.digitsbeforeDP = checkList[8];
                            i.dt.digitsafterDP = checkList[9];
                            i.dt.Units = checkList[10];
                            i.dt.dataLabel = checkList[11];
                            i.dt.dataDescription= checkList[12];

                            // GetConnectors fills the passed list with this item's connectors. The
                            // cast holds because the items were taken from a DesignerCanvas's
                            // Children.
                            List<Connector> thisConnectorList = new List<Connector>();
                            ((DesignerCanvas)i.Parent).GetConnectors(i, thisConnectorList);
                            // Only the exact access text "Read and Write" puts a source arrow on
                            // each attached connection, and any other value removes it, so the
                            // arrows follow the access value just written.
                            if (i.dt.access == "Read and Write")
                            {
                                foreach (Connector c in thisConnectorList)
                                {
                                    foreach (Connection conn in c.Connections)
                                    {
                                        conn.SourceArrowSymbol = ArrowSymbol.Arrow;
                                    }

                                }
                            }
                            else
                            {
                                foreach (Connector c2 in thisConnectorList)
                                {
                                    foreach (Connection conn2 in c2.Connections)
                                    {
                                        conn2.SourceArrowSymbol = ArrowSymbol.None;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Same pattern for Bit tags with the six-field layout. The order must
                        // match buildGrid's Bit header list.
                        foreach (DesignerItem i in ItemsToEdit)
                        {
                            clone = new List<string>();
                            checkList = new List<string>();

                            checkList.Add(i.dt.Name);
                            checkList.Add(i.dt.access);                            
                            checkList.Add(i.dt.dataLabel);
                            checkList.Add(i.dt.dataDescription);
                            checkList.Add(i.dt.OnState);
                            checkList.Add(i.dt.OffState);

                            clone.Add(thisClone["Tag Name"]);
                            clone.Add(thisClone["Access"]);                            
                            clone.Add(thisClone["Label"]);
                            clone.Add(thisClone["Description"]);
                            clone.Add(thisClone["ON State"]);
                            clone.Add(thisClone["OFF State"]);

                            for (int i2 = 0; i2 < checkList.Count; i2++)
                            {
                                if (clone[i2] != "Value not synced across all items")
                                    checkList[i2] = clone[i2];
                            }

                            i.dt.Name = checkList[0];
                            i.dt.access = checkList[1];
                            i.dt.dataLabel = checkList[2];
                            i.dt.dataDescription = checkList[3];
                            i.dt.OnState = checkList[4];
                            i.dt.OffState = checkList[5];

                            List<Connector> thisConnectorList = new List<Connector>();
                            ((DesignerCanvas)i.Parent).GetConnectors(i, thisConnectorList);
                            if (i.dt.access == "Read and Write")
                            {
                                foreach (Connector c in thisConnectorList)
                                {
                                    foreach (Connection conn in c.Connections)
                                    {
                                        conn.SourceArrowSymbol = ArrowSymbol.Arrow;
                                    }

                                }
                            }
                            else
                            {
                                foreach (Connector c2 in thisConnectorList)
                                {
                                    foreach (Connection conn2 in c2.Connections)
                                    {
                                        conn2.SourceArrowSymbol = ArrowSymbol.None;
                                    }
                                }
                            }
                        }
                    }

                    break;
                case "AlarmTagFlag":
                    // Alarm tags get the same marker-aware write but have no connection arrows to
                    // update.
                    foreach (DesignerItem i in ItemsToEdit)
                    {
                        clone = new List<string>();
                        checkList = new List<string>();

                        checkList.Add(i.at.Name);
                        checkList.Add(i.at.onState);
                        checkList.Add(i.at.offState);
                        checkList.Add(i.at.dataLabel);

                        clone.Add(thisClone["Tag Name"]);
                        clone.Add(thisClone["ON State"]);
                        clone.Add(thisClone["OFF State"]);
                        clone.Add(thisClone["Label"]);

                        for (int i2 = 0; i2 < checkList.Count; i2++)
                        {
                            if (clone[i2] != "Value not synced across all items")
                                checkList[i2] = clone[i2];
                        }

                        i.at.Name = checkList[0];
                        i.at.onState = checkList[1];
                        i.at.offState = checkList[2];
                        i.at.dataLabel = checkList[3];

                    }

                    break;


            }







        }
    }
}

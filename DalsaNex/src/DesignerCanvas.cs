using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;
using BelviLia;

namespace DalsaNex
{
    /// <summary>
    /// One page of a node: its items and the connections between them, over a 20-unit grid.
    /// </summary>
    public partial class DesignerCanvas : Canvas
    {
        public DesignerCanvas()
        {
            SelectionService = new SelectionService(this);
            Width = MaxWidth = 1656;
            Height = MaxHeight = 1224;
            // Each page has its own brush, left unfrozen: the grid toggle and printing change its
            // Opacity.
            DrawingBrush grid = new DrawingBrush(new GeometryDrawing(null, new Pen(Brushes.LightGray, 0.5), new RectangleGeometry(new Rect(0, 0, 20, 20))));
            grid.TileMode = TileMode.Tile;
            grid.Viewport = new Rect(0, 0, 20, 20);
            grid.ViewportUnits = BrushMappingMode.Absolute;
            Background = grid;
        }

        public int Node { get; set; }
        public int Page { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// True while Open wires the connections, so that they are routed once, afterwards.
        /// </summary>
        public bool Openning { get; private set; }

        public SelectionService SelectionService { get; private set; }

        /// <summary>
        /// Adds every connector below parent in the visual tree. Templates are applied on the way,
        /// so the connectors of an item are there before its page is ever shown.
        /// </summary>
        public void GetConnectors(DependencyObject parent, List<Connector> connectors)
        {
            FrameworkElement element = parent as FrameworkElement;
            if (element != null)
            {
                element.ApplyTemplate();
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is Connector)
                {
                    connectors.Add((Connector)child);
                }
                else
                {
                    GetConnectors(child, connectors);
                }
            }
        }

        private Connector connector(DesignerItem item, string name)
        {
            List<Connector> connectors = new List<Connector>();
            GetConnectors(item, connectors);
            return connectors.Find(c => c.Name == name);
        }

        /// <summary>
        /// Puts content on the page as a new item of that type at position; the item and its content
        /// take the size.
        /// </summary>
        internal DesignerItem addItem(FrameworkElement content, string itemType, Point position, Size size)
        {
            DesignerItem item = new DesignerItem();
            content.Width = item.Width = size.Width;
            content.Height = item.Height = size.Height;
            item.Content = content;
            item.itemType = itemType;
            SetLeft(item, position.X);
            SetTop(item, position.Y);
            Children.Add(item);
            item.updateToolTip();
            return item;
        }

        /// <summary>
        /// Draws a new line from source to sink; the ends' items must be on this page.
        /// </summary>
        internal Connection addConnection(Connector source, Connector sink)
        {
            Connection connection = new Connection(source, sink);
            Children.Add(connection);
            connection.ApplyTemplate();
            return connection;
        }

        /// <summary>
        /// An off-page connector labelled name at position. The caller puts it in its group.
        /// </summary>
        public void addOffpage(string name, Point position, out DesignerItem item)
        {
            Border label = new Border();
            label.BorderBrush = new SolidColorBrush(Color.FromRgb(0x0E, 0x1D, 0xB4));
            label.BorderThickness = new Thickness(2);
            label.Background = Brushes.White;
            label.Child = new TextBlock { Text = name, VerticalAlignment = VerticalAlignment.Center };
            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // Whole 20-unit steps for the text and two more for the connectors, as OffpageScreen
            // sizes it.
            item = addItem(label, "OffpageConnector", position, new Size(20 * ((int)label.DesiredSize.Width / 20 + 2) + 5, 25));
        }

        /// <summary>
        /// Connects source's right side to sink's left side. itemNumber (from 1) picks the input of a
        /// block sink or the output of a block source.
        /// </summary>
        public void addConnection(DesignerItem sink, DesignerItem source, int itemNumber)
        {
            Connection connection = addConnection(connector(source, "Right"), connector(sink, "Left"));
            VisualBlock block = sink.Content as VisualBlock;
            if (block != null)
            {
                connection.Input = block.Inputs[itemNumber - 1];
                connection.sinkaddNum = block.addNum;
            }
            block = source.Content as VisualBlock;
            if (block != null)
            {
                connection.Output = block.Outputs[itemNumber - 1];
                connection.sourceaddNum = block.addNum;
            }
        }

        /// <summary>
        /// Shows the branch node of the line under the pointer and of the lines that have branches,
        /// and hides the others.
        /// </summary>
        public void setConnectionConnectorDecoratorTemplate(Connection connection)
        {
            foreach (Connection line in Children.OfType<Connection>())
            {
                Control node = (Control)line.Template.FindName("PART_ConnectorDec", line);
                node.Visibility = line == connection || line.getBranchConnector().Connections.Count > 0 ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public void ForceGeometryUpdate()
        {
            foreach (Connection connection in Children.OfType<Connection>())
            {
                connection.forceGeometryUpdate();
            }
        }

        /// <summary>
        /// Empties the page: the lines leave their connectors and the items their off-page groups.
        /// </summary>
        public void DeleteAllChildren()
        {
            delete(Children.OfType<ISelectable>().ToList());
        }

        /// <summary>
        /// The whole page as one Canvas element: Node, Page, Description and the size, then what
        /// Save(items, connections) writes.
        /// </summary>
        public XElement Save()
        {
            // A comment still being edited takes its text back first.
            Keyboard.ClearFocus();
            XElement page = Save(Children.OfType<DesignerItem>(), Children.OfType<Connection>());
            page.AddFirst(new XElement("Node", Node), new XElement("Page", Page), new XElement("Description", Description),
                new XElement("Width", Width), new XElement("Height", Height), new XElement("MaxWidth", MaxWidth), new XElement("MaxHeight", MaxHeight));
            return page;
        }

        /// <summary>
        /// A Canvas element with DesignerItems and Connections. A connection names its ends by item
        /// ID and connector name; a branch names the line it leaves instead of an item, and comes
        /// after that line.
        /// </summary>
        internal XElement Save(IEnumerable<DesignerItem> items, IEnumerable<Connection> connections)
        {
            return new XElement("Canvas",
                new XElement("DesignerItems", items.Select(saveItem)),
                new XElement("Connections", connections.Select(saveConnection)));
        }

        private static XElement saveItem(DesignerItem item)
        {
            XElement saved = new XElement("DesignerItem",
                new XElement("ID", item.ID), new XElement("ParentID", item.ParentID), new XElement("itemType", item.itemType),
                new XElement("Left", GetLeft(item)), new XElement("Top", GetTop(item)),
                new XElement("Width", item.Width), new XElement("Height", item.Height), new XElement("zIndex", GetZIndex(item)),
                item.OffPageName == null ? null : new XElement("OffPageName", item.OffPageName),
                item.valType == null ? null : new XElement("valType", item.valType));
            VisualBlock block = item.Content as VisualBlock;
            if (block != null)
            {
                saved.Add(new XElement("Block", new XAttribute("qName", block.qName), new XAttribute("blockNumber", block.blockNumber), new XAttribute("addNum", block.addNum),
                    block.Inputs.Select(input => new XElement("Input", new XAttribute("Name", input.Name), input.Value))));
            }
            else if (!(item.Content is TitleBlock))
            {
                saved.Add(new XElement("Content", XamlWriter.Save(item.Content)));
            }
            if (item.dt != null)
            {
                saved.Add(saveValues("DataTag", item.dt),
                    new XElement("thingsToInherit", item.dt.thingsToInherit.Select(thing => new XElement("Thing", new XAttribute("Key", thing.Key), thing.Value))));
                if (item.dt.multiStates != null)
                {
                    saved.Add(new XElement("multiStates", item.dt.multiStates.Select(state =>
                        new XElement("State", new XAttribute("Key", state.Key), state.Value.Select(text => new XElement("Text", text))))));
                }
            }
            if (item.at != null)
            {
                saved.Add(saveValues("AlarmTag", item.at));
            }
            if (item.pF != null)
            {
                saved.Add(saveValues("ParamFlag", item.pF));
            }
            return saved;
        }

        /// <summary>
        /// The public strings, numbers and flags of a tag or flag, by name; null ones are left out.
        /// </summary>
        private static XElement saveValues(string name, object values)
        {
            XElement saved = new XElement(name);
            foreach (MemberInfo member in values.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                PropertyInfo property = member as PropertyInfo;
                FieldInfo field = member as FieldInfo;
                object value = property != null && property.CanWrite ? property.GetValue(values) : field != null ? field.GetValue(values) : null;
                if (value is string || value is bool || value is int)
                {
                    saved.Add(new XElement(member.Name, value));
                }
            }
            return saved;
        }

        /// <summary>
        /// Offpageable is left to the caller: setting it joins the off-page group, which needs the
        /// tag on its item.
        /// </summary>
        private static void openValues(XElement saved, object values)
        {
            foreach (XElement value in saved.Elements())
            {
                PropertyInfo property = values.GetType().GetProperty(value.Name.LocalName);
                FieldInfo field = values.GetType().GetField(value.Name.LocalName);
                if (property != null && property.Name != "Offpageable")
                {
                    property.SetValue(values, Convert.ChangeType(value.Value, property.PropertyType));
                }
                else if (field != null)
                {
                    field.SetValue(values, Convert.ChangeType(value.Value, field.FieldType));
                }
            }
        }

        private static XElement saveConnection(Connection connection)
        {
            DesignerItem source = connection.Source.ParentDesignerItem;
            return new XElement("Connection",
                new XElement("ID", connection.ID),
                new XElement("SourceID", source != null ? source.ID : connection.Source.branchConnection.ID),
                new XElement("SourceConnectorName", connection.Source.Name),
                new XElement("sourceOrientation", connection.Source.Orientation),
                new XElement("SinkID", connection.Sink.ParentDesignerItem.ID),
                new XElement("SinkConnectorName", connection.Sink.Name),
                new XElement("InputName", connection.InputName),
                new XElement("OutputName", connection.OutputName),
                new XElement("sourceaddNum", connection.sourceaddNum),
                new XElement("sinkaddNum", connection.sinkaddNum),
                new XElement("ConnectorLocationFraction", connection.ConnectorLocationFraction),
                new XElement("SourceArrowSymbol", connection.SourceArrowSymbol),
                new XElement("SinkArrowSymbol", connection.SinkArrowSymbol),
                new XElement("zIndex", GetZIndex(connection)));
        }

        /// <summary>
        /// Rebuilds a page that Save wrote. A file of a single page has the page's elements straight
        /// under its Root, without Node and Page.
        /// </summary>
        public void Open(XElement root)
        {
            open(root, false);
        }

        /// <summary>
        /// Open for a page of a file being compared: its blocks come from the compared item set, its
        /// tags and off-page groups go to the compare node manager that opens it, and its lines are
        /// not routed, as the page is never shown.
        /// </summary>
        public void OpenComp(XElement root, NodeManager manager)
        {
            compareManager = manager;
            open(root, true);
        }

        private NodeManager compareManager;

        private void open(XElement root, bool comp)
        {
            Node = (int?)root.Element("Node") ?? Node;
            Page = (int?)root.Element("Page") ?? Page;
            Description = (string)root.Element("Description");
            Width = (double?)root.Element("Width") ?? Width;
            Height = (double?)root.Element("Height") ?? Height;
            MaxWidth = (double?)root.Element("MaxWidth") ?? MaxWidth;
            MaxHeight = (double?)root.Element("MaxHeight") ?? MaxHeight;
            openItems(root, comp, false);
        }

        /// <summary>
        /// Adds the items and connections of an element Save wrote and returns them. With newIDs
        /// (paste) they get new IDs; a branch must come with the line it leaves, and every line
        /// with the items at its ends.
        /// </summary>
        internal List<ISelectable> openItems(XElement root, bool comp, bool newIDs)
        {
            basic_settup bas = basic_settup.Instance;
            NodeManager manager = comp ? compareManager : bas.thisNodeManager;
            MIRINIAItemDef set = comp ? CompareVariables.LoadedItemSet : GlobalVariables.LoadedItemSet;
            List<ISelectable> opened = new List<ISelectable>();
            Dictionary<Guid, DesignerItem> items = new Dictionary<Guid, DesignerItem>();
            Openning = true;
            foreach (XElement saved in root.Elements("DesignerItems").Elements("DesignerItem"))
            {
                DesignerItem item = addItem(openContent(saved, set), (string)saved.Element("itemType"),
                    new Point((double)saved.Element("Left"), (double)saved.Element("Top")), new Size((double)saved.Element("Width"), (double)saved.Element("Height")));
                items.Add((Guid)saved.Element("ID"), item);
                if (!newIDs)
                {
                    item.ID = (Guid)saved.Element("ID");
                }
                item.ParentID = (Guid)saved.Element("ParentID");
                SetZIndex(item, (int)saved.Element("zIndex"));
                item.OffPageName = (string)saved.Element("OffPageName");
                item.valType = (string)saved.Element("valType");
                openTags(saved, item, manager, comp, newIDs);
                opened.Add(item);
            }
            foreach (DesignerItem item in items.Values.Where(i => items.ContainsKey(i.ParentID)))
            {
                item.ParentID = items[item.ParentID].ID;
            }

            Dictionary<Guid, Connection> connections = new Dictionary<Guid, Connection>();
            foreach (XElement saved in root.Elements("Connections").Elements("Connection"))
            {
                Guid sourceID = (Guid)saved.Element("SourceID");
                Connector source = items.ContainsKey(sourceID) ? connector(items[sourceID], (string)saved.Element("SourceConnectorName")) : connections[sourceID].getBranchConnector();
                source.Orientation = parse<ConnectorOrientation>(saved.Element("sourceOrientation"));
                DesignerItem sink = items[(Guid)saved.Element("SinkID")];
                Connection connection = addConnection(source, connector(sink, (string)saved.Element("SinkConnectorName")));
                connections.Add((Guid)saved.Element("ID"), connection);
                if (!newIDs)
                {
                    connection.ID = (Guid)saved.Element("ID");
                }
                // A branch takes the output of the item at the start of its first line.
                while (source.ParentDesignerItem == null)
                {
                    source = source.branchConnection.Source;
                }
                VisualBlock block = source.ParentDesignerItem.Content as VisualBlock;
                if (block != null)
                {
                    connection.Output = block.Outputs.Find(output => output.Name == (string)saved.Element("OutputName"));
                }
                block = sink.Content as VisualBlock;
                if (block != null)
                {
                    connection.Input = block.Inputs.Find(input => input.Name == (string)saved.Element("InputName"));
                }
                connection.sourceaddNum = (int)saved.Element("sourceaddNum");
                connection.sinkaddNum = (int)saved.Element("sinkaddNum");
                connection.ConnectorLocationFraction = (double)saved.Element("ConnectorLocationFraction");
                connection.SourceArrowSymbol = parse<ArrowSymbol>(saved.Element("SourceArrowSymbol"));
                connection.SinkArrowSymbol = parse<ArrowSymbol>(saved.Element("SinkArrowSymbol"));
                SetZIndex(connection, (int)saved.Element("zIndex"));
                opened.Add(connection);
            }
            Openning = false;
            // Lines come after the lines they branch from, whose node point must be known first.
            if (!comp)
            {
                foreach (Connection connection in connections.Values)
                {
                    connection.forceGeometryUpdate();
                }
                setConnectionConnectorDecoratorTemplate(null);
            }
            return opened;
        }

        private static T parse<T>(XElement saved)
        {
            return (T)Enum.Parse(typeof(T), saved.Value);
        }

        /// <summary>
        /// A block comes from the item set with its saved input values, a title block is drawn anew
        /// from the project's details (NodeManager then calls restoreNodePage), and other content is
        /// read back from XAML.
        /// </summary>
        private static FrameworkElement openContent(XElement saved, MIRINIAItemDef set)
        {
            XElement block = saved.Element("Block");
            if (block != null)
            {
                VisualBlock visual = new VisualBlock(set.GetNewBlockItem((string)block.Attribute("qName")));
                visual.blockNumber = (int)block.Attribute("blockNumber");
                visual.addNum = (int)block.Attribute("addNum");
                foreach (XElement value in block.Elements("Input"))
                {
                    visual.Inputs.Find(input => input.Name == (string)value.Attribute("Name")).Value = value.Value;
                }
                visual.changeTextBlock();
                return visual;
            }
            if (saved.Element("Content") != null)
            {
                return (FrameworkElement)XamlReader.Parse(saved.Element("Content").Value);
            }
            TitleBlock title = new TitleBlock();
            title.redrawTitleBlock();
            return title;
        }

        /// <summary>
        /// Restores the tags (their Modbus addresses taken, as the tag dialogs expect; a pasted tag
        /// takes a free one, as a new tag does) and the parameter flag, and puts the item back in
        /// its off-page group: a tag through Offpageable, set either way as the tag dialogs do,
        /// any other item by its OffPageName.
        /// </summary>
        private static void openTags(XElement saved, DesignerItem item, NodeManager manager, bool comp, bool paste)
        {
            XElement tag = saved.Element("DataTag");
            if (tag != null)
            {
                item.dt = new DataTag("Bit", null);
                openValues(tag, item.dt);
                item.dt.TagBlock = item;
                if (paste)
                {
                    item.dt.sourceAddress = (item.dt.valueType == "register" ? manager.MDBList.findnextavailableRegister() : manager.MDBList.findnextavailableCoil()).ToString();
                }
                (item.dt.valueType == "register" ? manager.MDBList.usedRegs : manager.MDBList.usedCoils)[Convert.ToInt16(item.dt.sourceAddress)] = item;
                item.dt.thingsToInherit = saved.Element("thingsToInherit").Elements().ToDictionary(thing => (string)thing.Attribute("Key"), thing => thing.Value);
                if (saved.Element("multiStates") != null)
                {
                    item.dt.multiStates = saved.Element("multiStates").Elements().ToDictionary(state => (int)state.Attribute("Key"), state => state.Elements().Select(text => text.Value).ToArray());
                }
                if (!comp)
                {
                    manager.inheritanceManager.checkTempList(item.dt);
                }
            }
            else if ((tag = saved.Element("AlarmTag")) != null)
            {
                item.at = new AlarmTag();
                openValues(tag, item.at);
                item.at.TagBlock = item;
                if (paste)
                {
                    item.at.sourceAddress = manager.MDBList.findnextavailableCoil().ToString();
                }
                manager.MDBList.usedCoils[Convert.ToInt16(item.at.sourceAddress)] = item;
            }
            if (saved.Element("ParamFlag") != null)
            {
                item.pF = new ParamFlag(null, null, null);
                openValues(saved.Element("ParamFlag"), item.pF);
            }
            item.updateToolTip();

            // The compare page keeps out of the open project's groups, which Offpageable joins.
            bool source = tag != null && (bool)tag.Element("Offpageable");
            if (tag != null && !comp && item.dt != null)
            {
                item.dt.Offpageable = source;
            }
            else if (tag != null && !comp)
            {
                item.at.Offpageable = source;
            }
            else if (!string.IsNullOrEmpty(item.OffPageName))
            {
                OffPageConnectorList list = manager.offpageconnectors;
                OffPageConnector group;
                if (list.offpageconnectorNames.Contains(item.OffPageName))
                {
                    group = list.getOFFpageConnector(item.OffPageName);
                    group.addItem(item);
                }
                else
                {
                    group = new OffPageConnector(item, item.OffPageName, list);
                }
                if (source)
                {
                    group.Source = item;
                    item.isOffscreenSource = true;
                }
            }
        }
    }
}

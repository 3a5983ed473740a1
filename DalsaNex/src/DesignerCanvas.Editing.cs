using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml.Linq;
using BelviLia;
using DalsaNex.Resources;

namespace DalsaNex
{
    /// <summary>
    /// The user's actions on a page: drops from the palette, new lines, the rubber band, and Cut,
    /// Copy, Paste and Delete, which basic_settup and the line's menu route here by CommandTarget.
    /// </summary>
    public partial class DesignerCanvas
    {
        private static readonly string clipboardFormat = typeof(DesignerCanvas).FullName;

        private Point? rubberbandStart;

        static DesignerCanvas()
        {
            AllowDropProperty.OverrideMetadata(typeof(DesignerCanvas), new FrameworkPropertyMetadata(true));
            FocusableProperty.OverrideMetadata(typeof(DesignerCanvas), new FrameworkPropertyMetadata(true));
            Func<DesignerCanvas, bool> selected = canvas => canvas.SelectionService.CurrentSelection.Count > 0;
            bind(ApplicationCommands.Cut, canvas => { canvas.copy(); canvas.deleteSelection(); }, selected);
            bind(ApplicationCommands.Copy, canvas => canvas.copy(), selected);
            bind(ApplicationCommands.Paste, canvas => canvas.paste(), canvas => Clipboard.ContainsData(clipboardFormat));
            bind(ApplicationCommands.Delete, canvas => canvas.deleteSelection(), selected);
            // Moving or resizing items changes the drawing.
            EventManager.RegisterClassHandler(typeof(DesignerCanvas), Thumb.DragCompletedEvent, new DragCompletedEventHandler((sender, e) =>
            {
                if (e.HorizontalChange != 0 || e.VerticalChange != 0)
                {
                    GlobalVariables.ChangesMade = true;
                }
            }));
        }

        private static void bind(RoutedCommand command, Action<DesignerCanvas> execute, Func<DesignerCanvas, bool> canExecute)
        {
            CommandManager.RegisterClassCommandBinding(typeof(DesignerCanvas), new CommandBinding(command,
                (sender, e) => execute((DesignerCanvas)sender), (sender, e) => e.CanExecute = canExecute((DesignerCanvas)sender)));
        }

        /// <summary>
        /// A press on the empty page clears the selection; dragging on from there draws the rubber
        /// band.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Source == this)
            {
                rubberbandStart = e.GetPosition(this);
                SelectionService.ClearSelection();
                Focus();
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (rubberbandStart.HasValue && e.LeftButton == MouseButtonState.Pressed)
            {
                AdornerLayer.GetAdornerLayer(this).Add(new RubberbandAdorner(this, rubberbandStart));
                e.Handled = true;
            }
            rubberbandStart = null;
        }

        /// <summary>
        /// A palette item lands at the drop point: a block numbered for this node, a title block made
        /// for this page, a comment as its bare text, any other item as the palette drew it.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            DragObject drag = e.Data.GetData(typeof(DragObject)) as DragObject;
            if (drag == null)
            {
                return;
            }
            FrameworkElement content = (FrameworkElement)XamlReader.Parse(drag.Xaml);
            VisualBlock block = content as VisualBlock;
            string itemType = block != null ? "Block" : (string)content.Tag;
            if (block != null)
            {
                // As Block.Copy does: inputs of its own, the outputs shared.
                block.Inputs = drag.Inputs;
                block.Inputs = block.CloneInputs();
                block.Outputs = drag.Outputs;
                block.InputNames = drag.InputNames;
                block.OutputNames = drag.OutputNames;
                number(block);
            }
            else if (itemType == "TitleBlock")
            {
                content = new TitleBlock(Node, Page);
            }
            else if (itemType == "Comment")
            {
                content = new TextBlock { Text = ((TextBlock)((Border)content).Child).Text };
            }
            addItem(content, itemType, e.GetPosition(this), drag.DesiredSize.Value);
            GlobalVariables.ChangesMade = true;
            e.Handled = true;
        }

        /// <summary>
        /// The node's next block number and increment go to the block.
        /// </summary>
        private void number(VisualBlock block)
        {
            basic_settup.Instance.thisNodeManager.Nodes[Node].blockNum.addBlock(null, block, this);
            block.changeTextBlock();
        }

        /// <summary>
        /// Draws a line from source to sink and opens the dialog the two items call for. A line from
        /// a branch node carries the output of the line at the start of its branches. The line goes
        /// away when the dialog is cancelled or finds no connection possible.
        /// </summary>
        internal void connect(Connector source, Connector sink)
        {
            Connection connection = addConnection(source, sink);
            Connection first = null;
            while (source.ParentDesignerItem == null)
            {
                first = source.branchConnection;
                source = first.Source;
            }
            if (first != null)
            {
                connection.Output = first.Output;
                connection.sourceaddNum = first.sourceaddNum;
            }
            DesignerItem from = source.ParentDesignerItem;
            DesignerItem to = sink.ParentDesignerItem;
            bool ok = true;
            if (to.itemType == "Block")
            {
                if (from.itemType == "Block" && first == null)
                {
                    InOutScreen screen = new InOutScreen(from, to, connection);
                    ok = screen.valid && screen.ShowDialog() == true;
                }
                else
                {
                    ok = (from.itemType == "ParamFlag" ? new JustParamsWindow(to, connection).ShowDialog() : new InScreen(to, connection).ShowDialog()) == true;
                }
                // A tag that feeds a block input is a block input tag.
                if (ok && from.itemType == "DataTagFlag" && from.dt == null)
                {
                    ok = new DataTagPage(from, connection.Input, to, true, connection).ShowDialog() == true;
                }
            }
            else if (from.itemType == "Block")
            {
                ok = first != null || new OutScreen(from, connection).ShowDialog() == true;
                if (ok && to.itemType == "DataTagFlag" && to.dt == null)
                {
                    ok = new DataTagPage(from, connection.Output, to, false, connection).ShowDialog() == true;
                }
                else if (ok && to.itemType == "AlarmTagFlag" && to.at == null)
                {
                    ok = new AlarmTagPage(from, connection.Output, to, false, connection).ShowDialog() == true;
                }
            }
            if (ok)
            {
                GlobalVariables.ChangesMade = true;
            }
            else
            {
                remove(connection);
            }
        }

        private void remove(Connection connection)
        {
            connection.unloadConnection();
            Children.Remove(connection);
        }

        /// <summary>
        /// Takes items and lines off the page: a line leaves its connectors, an item its lines and
        /// its off-page group.
        /// </summary>
        private void delete(List<ISelectable> doomed)
        {
            foreach (ISelectable selectable in doomed)
            {
                DesignerItem item = selectable as DesignerItem;
                if (item == null)
                {
                    remove((Connection)selectable);
                    continue;
                }
                List<Connector> connectors = new List<Connector>();
                GetConnectors(item, connectors);
                foreach (Connection line in connectors.SelectMany(c => c.Connections).ToList())
                {
                    remove(line);
                }
                if (item.offscreenBlock != null && item.offscreenBlock.theseOffpages.Contains(item))
                {
                    item.offscreenBlock.removeItem(item);
                }
                // A deleted tag frees its Modbus address.
                ModbusList addresses = basic_settup.Instance.thisNodeManager.MDBList;
                foreach (Dictionary<int, DesignerItem> used in new[] { addresses.usedRegs, addresses.usedCoils })
                {
                    foreach (int address in used.Where(pair => pair.Value == item).Select(pair => pair.Key).ToList())
                    {
                        used.Remove(address);
                    }
                }
                Children.Remove(item);
            }
            SelectionService.ClearSelection();
        }

        private void deleteSelection()
        {
            delete(SelectionService.CurrentSelection.ToList());
            GlobalVariables.ChangesMade = true;
        }

        /// <summary>
        /// The selected items go to the clipboard with the lines between them.
        /// </summary>
        private void copy()
        {
            List<DesignerItem> items = Children.OfType<DesignerItem>().Where(item => item.IsSelected).ToList();
            List<Connection> lines = new List<Connection>();
            foreach (Connection line in Children.OfType<Connection>())
            {
                DesignerItem start = line.Source.ParentDesignerItem;
                if (items.Contains(line.Sink.ParentDesignerItem) && (start == null ? lines.Contains(line.Source.branchConnection) : items.Contains(start)))
                {
                    lines.Add(line);
                }
            }
            Clipboard.SetData(clipboardFormat, Save(items, lines).ToString());
        }

        /// <summary>
        /// The copies come one grid step aside, selected, their blocks with new numbers. A copied tag
        /// that copies from another is linked to the ancestor of that name the manager already
        /// links, else to the last tag of that name from before the paste, as Open takes it.
        /// </summary>
        private void paste()
        {
            SelectionService.ClearSelection();
            XElement copied = XElement.Parse((string)Clipboard.GetData(clipboardFormat));
            NodeManager manager = basic_settup.Instance.thisNodeManager;
            List<DataTag> tags = new OutBuffer.DataTagList(manager).dTList;
            // The copies are placed aside before opening, so their lines are routed once, there.
            foreach (XElement place in copied.Elements("DesignerItems").Elements("DesignerItem").SelectMany(saved => new[] { saved.Element("Left"), saved.Element("Top") }))
            {
                place.SetValue((double)place + 20);
            }
            foreach (ISelectable pasted in openItems(copied, false, true))
            {
                DesignerItem item = pasted as DesignerItem;
                if (item != null)
                {
                    if (item.Content is VisualBlock)
                    {
                        number((VisualBlock)item.Content);
                    }
                    else if (item.Content is TitleBlock)
                    {
                        ((TitleBlock)item.Content).restoreNodePage();
                    }
                    else if (item.dt != null)
                    {
                        foreach (string name in item.dt.thingsToInherit.Values.Distinct())
                        {
                            DataTag ancestor = manager.inheritanceManager.getLinkedList().Keys.LastOrDefault(key => key.Name == name) ?? tags.LastOrDefault(tag => tag.Name == name);
                            if (ancestor != null)
                            {
                                manager.inheritanceManager.addinheritance(ancestor, item.dt);
                            }
                        }
                    }
                }
                SelectionService.AddToSelection(pasted);
            }
            GlobalVariables.ChangesMade = true;
        }
    }
}

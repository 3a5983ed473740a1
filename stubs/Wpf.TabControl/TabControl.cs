// Stand-in for an outside tab control that no package registry serves; it has only the members this
// program calls. Its look (add buttons, close buttons) is in Themes/Generic.xaml.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Wpf.Controls
{
    /// <summary>
    /// The "New Node" and "New Page" buttons (enabled by readyToAdd) and AddTabItem add a tab and
    /// raise TabItemAdded; a tab's close button and RemoveTabItem raise TabItemClosed and remove it.
    /// Items.Add and Items.Remove raise neither.
    /// </summary>
    public class TabControl : System.Windows.Controls.TabControl
    {
        public static readonly DependencyProperty readyToAddProperty = DependencyProperty.Register("readyToAdd", typeof(bool), typeof(TabControl));

        // The tab being added has no node or page until TabItemAdded is handled, so its selection
        // is announced only after that.
        private TabItem adding;

        static TabControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TabControl), new FrameworkPropertyMetadata(typeof(TabControl)));
        }

        public TabControl()
        {
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(buttonClicked));
        }

        public event EventHandler<TabItemEventArgs> TabItemAdded;

        public event EventHandler<TabItemEventArgs> TabItemClosed;

        public bool readyToAdd
        {
            get { return (bool)GetValue(readyToAddProperty); }
            set { SetValue(readyToAddProperty, value); }
        }

        /// <summary>Adds a tab for a new node, as the "New Node" button does.</summary>
        public void AddTabItem()
        {
            addTab("true");
        }

        public void RemoveTabItem(TabItem tabItem)
        {
            TabItemClosed?.Invoke(this, new TabItemEventArgs(tabItem));
            Items.Remove(tabItem);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            e.Handled = adding != null && e.AddedItems.Contains(adding);
            base.OnSelectionChanged(e);
        }

        /// <summary>Tag "true" asks the handler for a new node, "false" for an existing one.</summary>
        private void addTab(string newNode)
        {
            TabItem tab = new TabItem();
            tab.Tag = newNode;
            adding = tab;
            Items.Add(tab);
            SelectedItem = tab;
            TabItemAdded?.Invoke(this, new TabItemEventArgs(tab));
            adding = null;
            // A cancelled handler has removed the tab again.
            if (Items.Contains(tab))
            {
                RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, new object[0], new object[] { tab }));
            }
        }

        private void buttonClicked(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = e.OriginalSource as FrameworkElement;
            switch (button?.Name)
            {
                case "newNode":
                    addTab("true");
                    break;
                case "newPage":
                    addTab("false");
                    break;
                case "closeTab":
                    RemoveTabItem((TabItem)ContainerFromElement(button));
                    break;
            }
        }
    }

    /// <summary>A tab showing the canvas of one node and page.</summary>
    public class TabItem : System.Windows.Controls.TabItem
    {
        public int nodeNumber { get; set; }

        public int pageNumber { get; set; }
    }

    public class TabItemEventArgs : EventArgs
    {
        public TabItemEventArgs(TabItem tabItem)
        {
            TabItem = tabItem;
        }

        public TabItem TabItem { get; private set; }
    }
}

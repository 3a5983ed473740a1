/*
 * A dialog that attaches an off-page designer block to a named connector, either one the user
 * types or one picked from the node manager's connector grid. On confirm the block is detached
 * from its current connector and attached to the chosen one. Its label is then changed by saving
 * the content to XAML, swapping the Text attribute and loading the string back. Finally the border
 * is resized to fit the new text and the node manager recolours the off-page blocks.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

using System.Xml;
using System.IO;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for OffpageScreen.xaml
    /// </summary>
    public partial class OffpageScreen : Window
    {
        DesignerItem thisblock;
        Connection nC;
        basic_settup bas;
        /// <summary>
        /// Name of the connector the block belonged to when the dialog opened, or null if it had
        /// none; used to find the old label text to replace.
        /// </summary>
        string previousName;
        public OffpageScreen(DesignerItem thisoffpage)
        {
            basic_settup b = basic_settup.Instance;
            this.Owner = b;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            bas = basic_settup.Instance;
            // The grid is bound directly to the node manager's live connector collection, so
            // connectors created elsewhere appear here.
            offGrid.ItemsSource = b.thisNodeManager.offpageconnectors.offpageconnectors;
            this.thisblock = thisoffpage;
            if (thisblock.offscreenBlock != null)
            {
                previousName = thisblock.offscreenBlock.Name;
                offGrid.SelectedItem = previousName;

            }
            offGrid.MouseDoubleClick += new MouseButtonEventHandler(offGrid_MouseDoubleClick);
        }

        private void offGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void confirm_button_Click(object sender, RoutedEventArgs e)
        {
            
            // A typed name takes precedence over any row selected in the grid.
            if (textbox1.Text != "")
            {
                if (thisblock.offscreenBlock != null)
                {
                    // Detach from the old connector first, so the block is not registered with two
                    // connectors at once.
                    thisblock.offscreenBlock.removeItem(thisblock);
                }
                // An existing connector with the same name is reused; otherwise a new connector is
                // built from the block, the name and the shared collection.
                if (bas.thisNodeManager.offpageconnectors.offpageconnectorNames.Contains(textbox1.Text))
                {
                    OffPageConnector thisOff = bas.thisNodeManager.offpageconnectors.getOFFpageConnector(textbox1.Text);
                    thisOff.addItem(thisblock);
                }
                else
                    new OffPageConnector(thisblock, textbox1.Text, bas.thisNodeManager.offpageconnectors);
                thisblock.OffPageName = textbox1.Text;
                // The label is part of the content's visual tree, so the content is round-tripped
                // through a XAML string to change it.
                string reinstantiate = XamlWriter.Save(thisblock.Content);
                string newstring;
                // If the block had a different earlier name, that label text is replaced (e.g. "A"
                // becomes "B"); otherwise the default "Offpage" placeholder text is looked for.
                // Both sides pass through XamlLabelText so they match the saved attribute form.
                if (previousName != null && previousName != thisblock.OffPageName)
                    newstring = reinstantiate.Replace("Text=\"" + DesignerItem.XamlLabelText(previousName) + "\"", "Text=\"" + DesignerItem.XamlLabelText(thisblock.OffPageName) + "\"");
                else
                    newstring = reinstantiate.Replace("Text=\"Offpage\"", "Text=\"" + DesignerItem.XamlLabelText(thisblock.OffPageName) + "\"");
                // Loading the edited XAML yields a fresh object tree, which replaces the old
                // content.
                object newobject = XamlReader.Load(XmlReader.Create(new StringReader(newstring)));
                thisblock.Content = newobject;
                this.DialogResult = true;
            }
            else if (offGrid.SelectedIndex != -1)
            {
                if (thisblock.offscreenBlock != null)
                {
                    thisblock.offscreenBlock.removeItem(thisblock);
                }
                // Grid-selection branch: same detach, attach and relabel steps as above, but the
                // connector object comes straight from the grid.
                OffPageConnector WantedConnector = offGrid.SelectedItem as OffPageConnector;
                thisblock.offscreenBlock = WantedConnector;
                thisblock.OffPageName = WantedConnector.Name;
                WantedConnector.addItem(thisblock);
                string reinstantiate = XamlWriter.Save(thisblock.Content);
                string newstring;
                if (previousName != null && previousName != thisblock.OffPageName)
                    newstring = reinstantiate.Replace("Text=\"" + DesignerItem.XamlLabelText(previousName) + "\"", "Text=\"" + DesignerItem.XamlLabelText(thisblock.OffPageName) + "\"");
                else
                    newstring = reinstantiate.Replace("Text=\"Offpage\"", "Text=\"" + DesignerItem.XamlLabelText(thisblock.OffPageName) + "\"");
                object newobject = XamlReader.Load(XmlReader.Create(new StringReader(newstring)));
                thisblock.Content = newobject;
                this.DialogResult = true;
            }
            else
            {
                this.DialogResult = false;
                this.Close();
            }
            // Resizing expects the content to be a Border whose child is the label TextBlock.
            Border b = (Border)thisblock.Content;
            TextBlock tb = (TextBlock)b.Child;
            tb.VerticalAlignment = VerticalAlignment.Center;
            FormattedText formattedText = new FormattedText(
               tb.Text,
               System.Globalization.CultureInfo.CurrentCulture,
               FlowDirection.LeftToRight,
               new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch),
               tb.FontSize,
               Brushes.Black);
         

            // Width is measured from the rendered text in the TextBlock's own font.
            Size foSize = new Size(formattedText.Width, formattedText.Height);
            // Width is counted in 20-unit connector slots plus two spare slots: text 47.3 wide
            // rounds to 47, 47 / 20 = 2, plus 2 gives 4, so the border becomes 20 * 4 + 5 = 85.
            int horiCons = Convert.ToInt32(foSize.Width) / 20;
            horiCons++;
            horiCons++;

            tb.Width = foSize.Width;
            tb.Height = foSize.Height;
            b.Width = 20 * horiCons + 5;
            b.Height = 25; //5 and 20 represent the connectors height and width
            thisblock.Width = b.Width;
            thisblock.Height = b.Height;

            // Recolour after the connector membership changes, so every block shows its current
            // grouping.
            bas.thisNodeManager.colorOffpages();
        }
    }
}

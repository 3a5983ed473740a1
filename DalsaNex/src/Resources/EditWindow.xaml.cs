/*
 * Dialog that replaces one value in a grid of string key/value pairs. On the button click it
 * writes the typed text into the edited cell and into the dictionary under that row's key, then
 * closes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for EditWindow.xaml
    /// </summary>
    /// 

    public partial class EditWindow : Window
    {
        Dictionary<string, string> kvpairs;
        DataGridBeginningEditEventArgs key;
        public EditWindow(Dictionary<string, string> kvp, DataGridBeginningEditEventArgs k)
        {
            basic_settup bas = basic_settup.Instance;

            Owner = bas;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            kvpairs = kvp;
            key = k;
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (newValTB.Text != null)
            {
                // The edited cell's TextBlock, however the edit began (click, F2 or typing).
                TextBlock tb = (TextBlock)key.Column.GetCellContent(key.Row);
                tb.Text = newValTB.Text;
                // The row item is a KeyValuePair, which can't change in place, so the cell text
                // and the dictionary are set separately; the indexer adds the key if it is
                // missing.
                KeyValuePair<string,string> entry = (KeyValuePair<string,string>)key.Row.Item;
                kvpairs[entry.Key] = newValTB.Text;
            }

            this.Close();
        } 

    }
}

using System.Windows;
using System.Windows.Controls;

namespace DalsaNex.Resources
{
    /// <summary>
    /// new page to open for importreadfile to get users the option of what data they want to read
    /// </summary>
    public partial class ImportOptions : Window
    {
        public bool inputs;
        public bool parameters;

        public ImportOptions()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With both boxes ticked only parameters is set; with neither ticked the dialog stays
            // open.
            if (paramsRB.IsChecked == true || inprb.IsChecked == true)
            {
                if (paramsRB.IsChecked == true)
                {
                    parameters = true;
                    DialogResult = true;
                }
                else if (inprb.IsChecked == true)
                {
                    inputs = true;
                    DialogResult = true;
                }

                // DialogResult is set before Close so ShowDialog returns true.
                Close();
            }
        }
    }
}

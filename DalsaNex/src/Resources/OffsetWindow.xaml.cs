using System;
using System.Windows;
using System.Windows.Controls;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for OffsetWindow.xaml
    /// </summary>
    public partial class OffsetWindow : Window
    {
        NodeManager nodemanagerToUse;

        public OffsetWindow(NodeManager thisNodeManager)
        {
            InitializeComponent();
            nodemanagerToUse = thisNodeManager;
            offsetTB.Text = thisNodeManager.defaultOffset.ToString();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Non-numeric or out-of-range text leaves the dialog open without setting the dialog result.
            int offset;
            if (!int.TryParse(offsetTB.Text, out offset))
                return;
            nodemanagerToUse.defaultOffset = offset;
            this.DialogResult = true;
            this.Close();
        }
    }
}

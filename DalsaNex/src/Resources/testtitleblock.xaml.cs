using System.Windows;
using System.Windows.Controls;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for testtitleblock.xaml
    /// </summary>
    public partial class testtitleblock : Window
    {
        /// <summary>
        /// This is a bare window holding a single TextBlock and has no logic beyond loading its
        /// markup.
        /// </summary>
        public testtitleblock()
        {
            InitializeComponent();
        }
    }
}

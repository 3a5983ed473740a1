using System.Windows;
using System.IO.Ports;
using System.Windows.Controls;
using BelviLia;

namespace DalsaNex
{
    /// <summary>
    /// WizardProjection.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class WizardProjection : Window
    {
        /// <summary>
        /// The window's content comes from its XAML. The constructor only loads it.
        /// </summary>
        public WizardProjection()
        {
            InitializeComponent();
            
        }
    }
}

/*
 * Shows a paginated document in a window owned by, and centred on, the shared basic_settup
 * instance; the Document property reads and writes straight through to the _viewer control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Printing;
using System.Windows.Xps;
using System.Windows.Xps.Serialization;
using System.Windows.Xps.Packaging;
using System.Printing.IndexedProperties;
using ZoomAndPan;
using BelviLia;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for PrintPreview.xaml
    /// </summary>
    public partial class PrintPreview : Window
    {
        public PrintPreview() {
            basic_settup bas = basic_settup.Instance;
            this.Owner = bas;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
        }
        /// <summary>
        /// Only usable once the constructor has run, since _viewer is created by
        /// InitializeComponent.
        /// </summary>
        public IDocumentPaginatorSource Document {
            get { return _viewer.Document; }
            set { _viewer.Document = value; }
        }
    }
}

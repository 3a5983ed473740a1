/*
 * Lets the user pick a printer and page size, then prints every page of every node held by the
 * shared node manager as one XPS batch job. The constructor lists local and connected print queues
 * for the printer list, and PrintQueueToPageSizesConverter turns the chosen queue into its page
 * sizes for the size list. Button_Click sets the printer's user print ticket. For each canvas it
 * then takes the border out of its zoom control, restyles it and scales it to the printable area.
 * It writes the border as one page and puts it back as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps;
using System.Windows.Xps.Serialization;
using System.Printing;
using System.Windows.Media;
using System.Collections.ObjectModel;
using ZoomAndPan;
using System.Windows.Xps.Packaging;
using BelviLia;

namespace DalsaNex.Resources {
    /// <summary>
    /// Interaction logic for PrinterSelectionScreen.xaml
    /// </summary>
    public partial class PrinterSelectionScreen : Window {
        private basic_settup bas = basic_settup.Instance;
        NodeManager ndman;
        PrintDialog printDialog = new PrintDialog();

        /// <summary>
        /// Filled once in the constructor; the list is not refreshed while the window is open.
        /// </summary>
        PrintQueueCollection _Printers;
        private bool isLandscape;

        public PrintQueueCollection Printers {
            get { return _Printers; }
        }

        public PrinterSelectionScreen() {
            basic_settup bas = basic_settup.Instance;

            ndman = bas.thisNodeManager;

            PrintServer ps = new PrintServer();
            _Printers = ps.GetPrintQueues(new EnumeratedPrintQueueTypes[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
            InitializeComponent();
        }

        /// <summary>
        /// Wraps the border in a visual that shrinks it to leave a quarter-inch margin on each side
        /// of the ticket's page size, in 96-per-inch units. For a width of 816, 24 is taken off
        /// each side, so the x scale is 768 / 816 ≈ 0.94 and the content starts 24 units in.
        /// </summary>
        private  ContainerVisual ScaleVisual(Border dc,PrintQueue printQueue){
           ContainerVisual scaleVisual = new ContainerVisual();
            
            //calculate scale
            double dpi = 96;
            double margin = .25 * dpi;
            double marginpix = .25 * dpi;
            PrintTicket pt = printQueue.UserPrintTicket;

            double printerWidth = (double)pt.PageMediaSize.Width;
            double printerHeight = (double)pt.PageMediaSize.Height;
            double scaleWidth = (printerWidth - (margin * 2)) / printerWidth;
            double scaleHeight = (printerHeight - (marginpix * 2)) / printerHeight;

            scaleVisual.Children.Add(dc);
            scaleVisual.Transform = new MatrixTransform(scaleWidth, 0, 0, scaleHeight, margin, marginpix);

            return scaleVisual;
        }

        /// <summary>
        /// Lays the element out at its own natural size, free of any window. It hosts the element
        /// in a viewbox, measures with unbounded space, then arranges it at the desired size.
        /// </summary>
        private static void ArrangeElement(UIElement element){
/*            wrap the control being printed in an indpendent viewbox*/
            Viewbox viewbox = new Viewbox() { Child = element };
/*            ignore all size constraints such as a window size, since we are scaling it*/
            viewbox.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            viewbox.Arrange(new Rect(viewbox.DesiredSize));
        }
        private void Button_Click(object sender, RoutedEventArgs e){
            PrintQueue selectedPrinter = _PrinterList.SelectedItem as PrintQueue;
            if (selectedPrinter == null) {     MessageBox.Show("Please select a printer."); return;}

            PageMediaSize selectedSize = _SizeList.SelectedItem as PageMediaSize;
            if (selectedSize == null) { MessageBox.Show("Please select a page size."); return; }

            // The orientation set here is only a starting value; each page overwrites it below
            // from its canvas shape.
            selectedPrinter.UserPrintTicket.PageMediaSize = selectedSize;
            selectedPrinter.UserPrintTicket.OutputColor = OutputColor.Grayscale;
            selectedPrinter.UserPrintTicket.PageOrientation = PageOrientation.Landscape;

            XpsDocumentWriter xpsdw = PrintQueue.CreateXpsDocumentWriter(selectedPrinter);

            // Each Write between BeginBatchWrite and EndBatchWrite becomes one page of a single
            // print job.
            VisualsToXpsDocument writer = (VisualsToXpsDocument)xpsdw.CreateVisualsCollator();
            writer.BeginBatchWrite();
            ObservableCollection<DesignerCanvas> pages = new ObservableCollection<DesignerCanvas>();
            foreach (int nd in ndman.Nodes.Keys) {
                foreach (int pg in ndman.Nodes[nd].NodePages.Keys) {
                    DesignerCanvas dc = ndman.Nodes[nd].NodePages[pg];
                    dc.SelectionService.ClearSelection();
                    dc.ForceGeometryUpdate();
                    // A page whose tab was closed has no border, so it is printed in one of its own,
                    // framed as addTab frames an open page.
                    Border bc = (Border)dc.Parent ?? new Border() { Child = dc, BorderThickness = new Thickness(5), BorderBrush = new SolidColorBrush(Colors.Black) };
                    // Print styling: no offset, clipped to the border, and a white page showing
                    // through a transparent canvas background; all four are set back to on-screen
                    // values after the page is written.
                    bc.Margin = new Thickness(0, 0, 0, 0);
                    bc.ClipToBounds = true;
                    dc.Background.Opacity = 0;
                    bc.Background = new SolidColorBrush(Colors.White);
                    //set orientation
                    if (dc.MaxWidth < dc.MaxHeight) {
                        // A canvas taller than it is wide prints portrait; a square or wider one
                        // prints landscape. This is set before the capabilities are read below, so
                        // the imageable area matches the chosen orientation.
                        selectedPrinter.UserPrintTicket.PageOrientation = PageOrientation.Portrait;
                    }
                    else {
                        selectedPrinter.UserPrintTicket.PageOrientation = PageOrientation.Landscape;
                    }
                    // A visual can have only one parent, so the border is detached from its zoom
                    // control before ScaleVisual adds it to a container; a border made just above
                    // has no parent and skips this.
                    ZoomAndPanControl zp = (ZoomAndPanControl)bc.Parent;
                    if (zp != null) {
                        zp.Content = null;  //unlink visual
                    }

                    ContainerVisual sc = ScaleVisual(bc, selectedPrinter);
                    // Kept so the border's on-screen zoom can be restored after printing.
                    Transform origLayout = bc.LayoutTransform;
                    // The scale below is the smaller of the two ratios of imageable extent to
                    // canvas size plus 5, so the whole canvas fits: for an area of 960 by 720 and
                    // a canvas of 1915 by 1435, both ratios are 0.5.
                    PrintCapabilities printCapabilities = selectedPrinter.GetPrintCapabilities(selectedPrinter.UserPrintTicket);
                    //Get scale of the print wrt to screen of WPF visual
                    double scale = Math.Min(printCapabilities.PageImageableArea.ExtentWidth / (dc.MaxWidth + 5), printCapabilities.PageImageableArea.ExtentHeight / (dc.MaxHeight + 5));
                    
                    //Transform the Visual to scale
                    bc.LayoutTransform = new ScaleTransform(scale, scale);
                    //get the size of the printer page
                    Size imgArea = new Size(printCapabilities.PageImageableArea.ExtentWidth, printCapabilities.PageImageableArea.ExtentHeight);
                    //Update the layout of the visual to the printer page size.
                    bc.Measure(imgArea);
                    bc.Arrange(new Rect(new Point(printCapabilities.PageImageableArea.OriginWidth, printCapabilities.PageImageableArea.OriginHeight), imgArea));
                    writer.Write(sc);
                    // Removing the border from the container frees it to become the zoom control's
                    // content again.
                    sc.Children.Remove(bc);  //unlink visual
                    bc.LayoutTransform = origLayout;
                    if (zp != null) {
                        zp.Content = bc;
                    }
                    else {
                        // The closed page leaves its print border, so a tab can take it again.
                        bc.Child = null;
                    }
                    // Restores the on-screen styling using these fixed values rather than whatever
                    // the border had before printing.
                    bc.ClipToBounds = false;
                    bc.Margin = new Thickness(200, 200, 0, 0);
                    dc.Background.Opacity = 1;
                    bc.Background = new SolidColorBrush(Colors.WhiteSmoke);
                }
            }
            // Ends the batch, completing the job on the selected queue, then closes the window.
            writer.EndBatchWrite();
            Close();
        }

    }

    /// <summary>
    /// a converter to generate the list of available paper sizes from the currently selected printer
    /// </summary>
    public class PrintQueueToPageSizesConverter : System.Windows.Data.IValueConverter {
        /// <summary>
        /// Feeds the page-size list from the chosen printer's capabilities; with no printer
        /// selected it gives null, leaving the list empty.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value != null) {
                return ((PrintQueue)value).GetPrintCapabilities().PageMediaSizeCapability; 
            }
            return null;
        }

        /// <summary>
        /// Only one-way binding is supported; converting back always throws.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }

    }
}

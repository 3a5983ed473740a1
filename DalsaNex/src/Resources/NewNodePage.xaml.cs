using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for NewNodePage.xaml
    /// </summary>
    public partial class NewNodePage : Window  
    {
        public string[] Com1Baud = { "2400", "9600", "19200", "38400", "57600" };
        public string[] Com1Parity = { "None", "Odd", "Even" };
        public string[] Com1Mode = { "RTU", "ASCII" };

        
        /// <summary>
        /// The dialog centres on the single main window.
        /// </summary>
        public NewNodePage()
        {
            basic_settup b = basic_settup.Instance;
            this.Owner = b;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent(); 
            
        }

        public int nodeNum { get; set; }
        /// <summary>
        /// Adds the node and closes with DialogResult true. An empty number box gives node number
        /// 0. Text that is not a number, or a value outside the Int16 range, leaves the dialog
        /// open without adding a node.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if(nodeNumber.Text != "")
            {
            basic_settup MyManager = basic_settup.Instance;
            Node mynode = new Node();
          
            short parsedNumber;
            if (!short.TryParse(nodeNumber.Text, out parsedNumber))
                return;
            mynode.NodeNumber = parsedNumber;
            // Exposed so the caller can find the new node after the dialog closes.
            nodeNum = mynode.NodeNumber;
            mynode.Description = nodeDescription.Text;
            MyManager.thisNodeManager.addNode(mynode);

            DialogResult = true;
            this.Close();
            }
            else
            {
                basic_settup MyManager = basic_settup.Instance;
                Node mynode = new Node();

                mynode.NodeNumber = 0;
                nodeNum = mynode.NodeNumber;
                mynode.Description = nodeDescription.Text;
                MyManager.thisNodeManager.addNode(mynode);

                DialogResult = true;
                this.Close();
            }
        }

      
       
    }
}

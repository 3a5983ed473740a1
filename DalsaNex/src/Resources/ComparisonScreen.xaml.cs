/*
 * Shows a set of memory sections supplied as byte arrays and lets the user export them. The
 * constructor stores all fifteen arrays and the item definition as passed, shows the blockware
 * name and version numbers, and rebuilds the block list from the block sequence for the grid.
 * ExportButton_Click hands the stored arrays unchanged to ReadDump.WriteDump.
 */
using BelviLia;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for ComparisonScreen.xaml
    /// </summary>
    public partial class ComparisonScreen : Window
    {
        /// <summary>
        /// Stays an empty list when the block sequence cannot be turned into a block list.
        /// </summary>
        private List<VisualBlock> readBlockList = new List<VisualBlock>();

        /// <summary>
        /// The arrays are kept by reference as the caller passed them, for the export button.
        /// </summary>
        private byte[] ConfigData;
        private byte[] BlockwareName;
        private byte[] BlockSequence;
        private byte[] DiscreteRetentive;
        private byte[] DiscreteRetentiveVolatile;
        private byte[] AnalogRetentive;
        private byte[] AnalogRetentiveVolatile;
        private byte[] InputConnections;
        private byte[] ModbusRegisters;
        private byte[] ModbusCoils;
        private byte[] AnalogBroadcastList;
        private byte[] DiscreteBroadcastList;
        private byte[] RemoteAnalogStart;
        private byte[] RemoteDiscreteStart;
        private byte[] SystemParameters;
        private MIRINIAItemDef CompSet;

        public ComparisonScreen(byte[] configData, byte[] blockwareName, byte[] blockSequence, 
            byte[] discreteRetentive, byte[] discreteRetentiveVolatile, byte[] analogRetentive, 
            byte[] analogRetentiveVolatile, byte[] inputConnections, byte[] modbusRegisters, 
            byte[] modbusCoils, byte[] analogBroadcastList, byte[] discreteBroadcastList, 
            byte[] remoteAnalogStart, byte[] remoteDiscreteStart, byte[] systemParameters, MIRINIAItemDef compSet)
        {
            basic_settup MainWindowInstance = basic_settup.Instance;
            this.Owner = MainWindowInstance;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            
            this.CompSet = compSet;
            this.ConfigData = configData;
            this.BlockwareName = blockwareName;
            this.BlockSequence = blockSequence;
            this.DiscreteRetentive = discreteRetentive;
            this.DiscreteRetentiveVolatile = discreteRetentiveVolatile;
            this.AnalogRetentive = analogRetentive;
            this.AnalogRetentiveVolatile = analogRetentiveVolatile;
            this.InputConnections = inputConnections;
            this.ModbusCoils = modbusCoils;
            this.ModbusRegisters = modbusRegisters;
            this.AnalogBroadcastList = analogBroadcastList;
            this.DiscreteBroadcastList = discreteBroadcastList;
            this.RemoteAnalogStart = remoteAnalogStart;
            this.RemoteDiscreteStart = remoteDiscreteStart;
            this.SystemParameters = systemParameters;
            InitializeComponent();
            // Encoding.ASCII maps each byte to one character, so any zero bytes in the name stay
            // in the label text and bytes above 127 show as '?'.
            string nm = System.Text.Encoding.ASCII.GetString(this.BlockwareName);
            this.blockNamelab.Content = nm;
            // CompSet has to be an MIRINIAItemSet, or these casts throw.
            this.blockVersionlab.Content = ((MIRINIAItemSet)CompSet).BLOCKWARE_MAJOR_VERSION.ToString() + "." + ((MIRINIAItemSet)CompSet).BLOCKWARE_MINOR_VERSION.ToString();
            // The memory map version is put into the label as is, without formatting.
            this.memVersionlab.Content = ((MIRINIAItemSet)CompSet).MEMORY_MAP_VERSION;

            DalsaNex.InBuffer.BlocklistIn temp = new InBuffer.BlocklistIn();
            // makeblocklist reports success as a bool; on false the grid gets no source and
            // readBlockList keeps its empty list.
            bool worked = temp.makeblocklist(this.BlockSequence, CompSet);
            if (worked)
            {
                this.blockListGrid.ItemsSource = temp.finalBlockList;
                this.readBlockList = temp.finalBlockList;
            }

        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            //export
            InBuffer.ReadDump.WriteDump(ConfigData, BlockwareName, BlockSequence,
                DiscreteRetentive, DiscreteRetentiveVolatile, AnalogRetentive, AnalogRetentiveVolatile, InputConnections,
                ModbusRegisters, ModbusCoils, AnalogBroadcastList, DiscreteBroadcastList, RemoteAnalogStart, RemoteDiscreteStart, SystemParameters);
        }

        private void compareCurrButten_Click(object sender, RoutedEventArgs e)
        {
            basic_settup MainWindowInstance = basic_settup.Instance;
        }

        private void ParamButton_Click(object sender, RoutedEventArgs e)
        {
            basic_settup MainWindowInstance = basic_settup.Instance;
        }
    }
}

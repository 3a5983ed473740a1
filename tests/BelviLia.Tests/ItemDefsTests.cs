using System.Globalization;
using System.Threading;
using BelviLia;
using Xunit;

namespace BelviLia.Tests
{
    // Reads <bin>/ItemDefs, copied there from DalsaNex/ItemDefs by the test project.
    public class ItemDefsTests
    {
        /// <summary>
        /// Loads the item definitions and memory maps from the ItemDefs folder, then checks the
        /// palette blocks and the limits that GlobalVariables takes from the loaded definition.
        /// </summary>
        [Fact]
        public void FirmwareTable_TiesTheBlockwareToAFirmwareAndAMemoryMap_ThatLoad()
        {
            MIRINIAItemDef def = MIRINIAItemDef.GetItemDef(2);
            Assert.Equal("Blockware 2.0", def.ReleaseName);
            Assert.Equal(new[] { 2, 5, 1 }, new[] { def.BLOCKWARE_MAJOR_VERSION, def.FIRMWARE_MAJOR_VERSION, def.PRODUCT_CODE });
            Assert.Equal(new[] { 3 }, def.COMPATIBLE_MEMORY_MAP_VERSIONS);
            // The table holds a header row and one data row, which ties blockware 2 to firmware 5
            // and memory map 3.
            Assert.Equal(2, GlobalVariables.FirmwareCompatibilityTable.Count);
            Assert.Equal(new[] { "Blockware", "Firmware", "Memory" }, GlobalVariables.FirmwareCompatibilityTable[0]);
            Assert.Equal(new[] { "2", "5", "3" }, GlobalVariables.FirmwareCompatibilityTable[1]);

            // Assert.Single also shows that exactly one memory map loads for this definition.
            MIRINIAMemoryMap map = Assert.Single(new MIRINIAMemModifier(def).getAvailableMaps());
            Assert.Equal(3, map.Version);
            Assert.Equal(new[] { "COM1Baud", "COM1Parity", "COM1Mode", "COM1Address", "ConfigTagCRC" }, map.SYSTEM_PARAMETER_FORMAT);
            Assert.Equal(25, map.CONFIG_INFO_FORMAT.Length);
            Assert.StartsWith("typedef enum", map.tERROR);
        }

        [Fact]
        public void MemAdjustedLibrary_HoldsThePaletteBlocks_AndLoadedItemSetTakesTheLimits()
        {
            MIRINIAMemModifier memmod = new MIRINIAMemModifier(MIRINIAItemDef.GetItemDef(2));
            // a comma-decimal culture still reads the map's "0.125" as written
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                memmod.getAvailableMaps();
            }
            finally
            {
                // Restoring the thread culture in finally keeps the German culture from reaching
                // other tests that run on this thread, even when loading fails.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            MIRINIAItemDef def = MIRINIAItemDef.GetMemAdjustedItemDef(2, memmod.GetMemMap(3));
            MIRINIAItemEnvironment library = def.NewBlockLibrary();

            // The palette lists only these nine blocks, in this order; the reserved blocks checked
            // next are in the definition but not persistent.
            Assert.Equal(new[] { "blckAIN", "blckAOUT", "blckCOUNT", "blckDIN", "blckDOUT", "blckDTTO", "blckLOGIC", "blckNNAIN", "blckNNDIN" }, library.GetBlockNames());
            foreach (string reserved in new[] { "blckA0", "blckA100", "blckD0", "blckD1", "blckNOP" })
            {
                Assert.False(def.GetBlockItem(reserved).Persistent);
            }
            Block din = library.GetBlockItem("blckDIN");
            Input channel = din.InputList[0];
            Assert.Equal(new[] { "bInChannelDI", "1", "1", "24" }, new[] { channel.Name, channel.Value, channel.Min1, channel.Max1 });
            Assert.Equal("Bit", din.InputList[1].valType);
            Assert.Equal("bOutDBDCurrValue", din.OutputList[0].Name);
            Assert.Equal(1, din.NumberDouts);

            Block count = library.GetBlockItem("blckCOUNT");
            Input preset = count.InputList[2];
            Assert.False(count.InputList[0].Persistent);
            Assert.True(preset.Persistent && preset.Volatile);
            // The preset is the third input and both persistent and volatile, with its input,
            // parameter and volatile numbers checked together.
            Assert.Equal(new[] { 3, 1, 1 }, new[] { preset.inputNumber, preset.parameterNumber, preset.volatileNumber });
            Assert.Equal("32767", preset.Max1);
            Assert.Equal(new[] { 1, 1, 2 }, new[] { count.NumberAouts, count.NumberDouts, count.BlockStorage });
            // An unknown block name throws ItemNotFoundException; it does not return null.
            Assert.Throws<ItemNotFoundException>(() => def.GetNewBlockItem("blckMISSING"));

            // Setting LoadedItemSet fills the GlobalVariables limits from this definition.
            GlobalVariables.LoadedItemSet = def;
            Assert.Equal(new[] { 3, 10, 4 }, new[] { GlobalVariables.MEMORY_MAP_VERSION, GlobalVariables.MAX_NUM_NODES, GlobalVariables.RETENTIVE_ANALOG_BYTES });
            // This is the value written "0.125" in the map, which was read under the comma-decimal
            // culture above.
            Assert.Equal(0.125, GlobalVariables.RETENTIVE_DISCRETE_BYTES);
            // Assert.Same requires the very array instance from the definition, not an equal copy.
            Assert.Same(def.CONFIG_INFO_FORMAT, GlobalVariables.CONFIG_INFO_FORMAT);
        }
    }
}

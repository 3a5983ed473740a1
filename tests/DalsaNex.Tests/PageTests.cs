using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows;
using BelviLia;
using DalsaNex.InBuffer;
using Xunit;

namespace DalsaNex.Tests
{
    public class PageTests
    {
        /// <summary>
        /// Builds a connector on an 80 by 20 item whose top-left corner is at left and top.
        /// </summary>
        static ConnectorInfo side(double left, double top, ConnectorOrientation orientation, Point position)
        {
            return new ConnectorInfo { DesignerItemLeft = left, DesignerItemTop = top, DesignerItemSize = new Size(80, 20), Orientation = orientation, Position = position };
        }

        [Fact]
        public void ConnectionLine_RunsFromSourceToSink_InRightAngles()
        {
            // The connector sits in the middle of the right side of an item at 100,100: 100 + 80 =
            // 180 and 100 + 20 / 2 = 110.
            ConnectorInfo source = side(100, 100, ConnectorOrientation.Right, new Point(180, 110));
            // a sink further on, one back behind the source, and one on the page's left edge
            foreach (ConnectorInfo sink in new[] { side(300, 200, ConnectorOrientation.Left, new Point(300, 210)),
                side(40, 160, ConnectorOrientation.Top, new Point(80, 160)), side(0, 300, ConnectorOrientation.Left, new Point(0, 310)) })
            {
                // With showLastLine true the line must end on the sink itself and not on its
                // margin.
                List<Point> line = PathFinder.GetConnectionLine(source, sink, true);
                Assert.Equal(source.Position, line[0]);
                Assert.Equal(sink.Position, line[line.Count - 1]);
                for (int i = 1; i < line.Count; i++)
                {
                    bool across = line[i].Y == line[i - 1].Y;
                    // XOR means each segment is either horizontal or vertical: never diagonal, and
                    // never of zero length.
                    Assert.True(across ^ line[i].X == line[i - 1].X);
                    // Consecutive segments must switch direction, so every point in between is a
                    // corner and no straight run is split.
                    Assert.True(i == 1 || across != (line[i - 1].Y == line[i - 2].Y));
                }
            }
        }

        [Fact]
        public void Open_TellsACompressedDrawingFromPlainXml_ByTheGzipHeader()
        {
            string file = Path.Combine(Path.GetTempPath(), "PageTests.pfsc");
            // The GZip stream writes its header when it is disposed, so the file starts with 1F 8B
            // and compression method 08.
            using (GZipStream zip = new GZipStream(File.Create(file), CompressionMode.Compress))
            {
                zip.WriteByte((byte)'<');
            }
            Assert.True(NodeManager.FileChecker.CheckSignature(file, 3, "1F-8B-08"));
            File.WriteAllText(file, "<Root/>");
            // Plain XML starts with '<', so the same check has to fail.
            Assert.False(NodeManager.FileChecker.CheckSignature(file, 3, "1F-8B-08"));
            File.WriteAllText(file, "<");
            // A one-byte file is shorter than the three bytes checked; the result is false and
            // nothing throws.
            Assert.False(NodeManager.FileChecker.CheckSignature(file, 3, "1F-8B-08"));
        }

        [Fact]
        public void ProcessDump_ReadsTheVersionsFromTheHeader_AndEverySection()
        {
            string file = Path.Combine(Path.GetTempPath(), "PageTests.pfscr");
            // the fifteen sections in PrepareDump's parameter order; the first is empty
            object[] sections = Enumerable.Range(0, 15).Select(i => (object)Enumerable.Repeat((byte)(i * 17), i).ToArray()).ToArray();
            // PrepareDump is private, so it is called through reflection with the sections as its
            // fifteen arguments.
            string dump = (string)typeof(ReadDump).GetMethod("PrepareDump", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, sections);
            // The header lines give the versions, and ProcessDump chooses the item definition from
            // these, as checked below.
            File.WriteAllText(file, "/FWMaj/5\n/BWMaj/2\n/BWMin/0\n/MMVer/3\n" + dump);
            byte[] name, config, sequence, analogRet, discreteRet, analogVol, discreteVol, inputs, registers, coils, analogBroadcast, discreteBroadcast, analogStart, discreteStart, system;
            MIRINIAItemDef def = ReadDump.ProcessDump(file, out config, out name, out sequence, out discreteRet, out discreteVol, out analogRet, out analogVol,
                out inputs, out registers, out coils, out analogBroadcast, out discreteBroadcast, out analogStart, out discreteStart, out system);
            Assert.Equal(new[] { 2, 3 }, new[] { def.BLOCKWARE_MAJOR_VERSION, def.MEMORY_MAP_VERSION });
            // The out values are listed here in PrepareDump's order, so each must match the
            // section it was built from.
            Assert.Equal(sections, new[] { config, name, sequence, discreteRet, discreteVol, analogRet, analogVol, inputs, registers, coils, analogBroadcast, discreteBroadcast, analogStart, discreteStart, system });
        }
    }
}

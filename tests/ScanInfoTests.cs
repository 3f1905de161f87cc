using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Threading;
using BrabeTro;
using Xunit;

namespace LorreVia.Tests
{
    /// <summary>
    /// Adding a workspace: ScanInfo.GetScanInfo on a workspace written to a temp folder. The tile
    /// folder is written at the same folder + "\\" + name strings that ScanInfo builds.
    /// </summary>
    public class ScanInfoTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Writes Scan.sws and its tile folder and returns the .sws path. Tiles.dat holds the tile
        /// format 1 (bitmap tiles) at formatOffset and zero elsewhere. ScanInfo.xml is written
        /// only when objectiveMag is given.
        /// </summary>
        private string WriteWorkspace(int version, int formatOffset, PixelFormat tilePixels, string objectiveMag)
        {
            string swsFolder = Path.Combine(_folder, "ws");
            Directory.CreateDirectory(swsFolder);
            string sws = Path.Combine(swsFolder, "Scan.sws");
            File.WriteAllText(sws, "[Mosaic]\nCount=12\n[Map]\nVersion=" + version +
                "\nLastScanMagnification=20\nLastScanLensName=20x Plan\nJPEGCompressionFactor=75\n");

            string tileFolder = swsFolder + "\\Scan";
            Directory.CreateDirectory(tileFolder);
            byte[] tilesDat = new byte[50];
            tilesDat[formatOffset] = 1;
            File.WriteAllBytes(tileFolder + "\\Tiles.dat", tilesDat);
            using (Bitmap tile = new Bitmap(4, 4, tilePixels))
            {
                tile.Save(tileFolder + "\\Tile000001.bmp", ImageFormat.Bmp);
            }
            if (objectiveMag != null)
            {
                // XDocument.Load reads its argument as a URI, which turns each backslash into a
                // separator; on Windows both strings name the same file.
                string xml = tileFolder + "\\ScanInfo.xml";
                foreach (string path in new string[] { xml, new Uri(xml).LocalPath })
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, "<ScanInfo><Group Name=\"Calibration\"><Settings>" +
                        "<Setting Parameter=\"ObjectiveName\">40x Fluor</Setting>" +
                        "<Setting Parameter=\"ObjectiveMag\">" + objectiveMag + "</Setting>" +
                        "</Settings></Group></ScanInfo>");
                }
            }
            return sws;
        }

        private static WorkspaceItem Scan(string sws, bool expected)
        {
            WorkspaceItem item = new WorkspaceItem();
            item.Filename = sws;
            Assert.Equal(expected, ScanInfo.GetScanInfo(item));
            return item;
        }

        [Fact]
        public void GetScanInfo_ReadsTheSwsAndTakesMagnificationFromScanInfoXmlFirst()
        {
            WorkspaceItem item = Scan(WriteWorkspace(9, 48, PixelFormat.Format24bppRgb, null), true);
            Assert.Equal(12, item.TileCount);
            Assert.Equal(9, item.WorkspaceVersion);
            Assert.Equal(75, item.JpegCompression);
            Assert.Equal("20x Plan", item.MagName);
            Assert.Equal(20.0, item.Mag);
            Assert.Equal("Bitmap", item.TileFormat);
            Assert.False(item.isMono);

            item = Scan(WriteWorkspace(9, 48, PixelFormat.Format24bppRgb, "40"), true);
            Assert.Equal("40x Fluor", item.MagName);
            Assert.Equal(40.0, item.Mag);

            // Without a Culture element, "2,5" is read as 2.5 whatever the current culture.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                item = Scan(WriteWorkspace(9, 48, PixelFormat.Format24bppRgb, "2,5"), true);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal(2.5, item.Mag);
        }

        [Fact]
        public void GetScanInfo_MarksAnIndexedTileMonoAndRefusesAWorkspaceWithoutItsTiles()
        {
            string sws = WriteWorkspace(9, 48, PixelFormat.Format8bppIndexed, null);
            string tileFolder = Path.GetDirectoryName(sws) + "\\Scan";
            // Tiles.dat is only read, so another reader holding it open does not stop the scan.
            using (File.Open(tileFolder + "\\Tiles.dat", FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.True(Scan(sws, true).isMono);
            }

            File.Delete(tileFolder + "\\Tiles.dat");
            Scan(sws, false);

            Directory.Delete(tileFolder, true);
            Scan(sws, false);
        }

        [Theory]
        [InlineData(7, 36)]
        [InlineData(8, 44)]
        [InlineData(9, 48)]
        public void GetScanInfo_ReadsTheTileFormatAtTheVersionsOffset(int version, int formatOffset)
        {
            Assert.Equal("Bitmap", Scan(WriteWorkspace(version, formatOffset, PixelFormat.Format24bppRgb, null), true).TileFormat);
        }
    }
}

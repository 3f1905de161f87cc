/*
 * Fills a WorkspaceItem with scan metadata from a workspace's .sws file and the tile folder beside
 * it. GetScanInfo is the entry point. It derives the tile folder from the .sws path and tries
 * ScanInfo.xml first through LoadFromXML. It then calls LoadFromSWS for tile count, workspace
 * version and JPEG compression, reading magnification there only when LoadFromXML returned false.
 * The version read from the .sws sets where the format field sits in Tiles.dat, so LoadFromSWS
 * must run before Tiles.dat is read. That field picks the tile format and the first tile's
 * filename, and opening that tile decides whether the item is mono.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using System.Security;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Interop;
using System.Drawing.Printing;
using Microsoft.Win32;

namespace BrabeTro
{
    public class ScanInfo
    {
        /// <summary>
        /// Returns true once the root ScanInfo element holds a Group named Calibration with a
        /// Settings child, even when Settings carries no objective parameters. MagName and Mag
        /// change only for matching Parameter attributes.
        /// </summary>
        public static bool LoadFromXML(WorkspaceItem item, string xmlFilename)
        {
            if (!File.Exists(xmlFilename)) return false;

            XDocument doc = XDocument.Load(xmlFilename);

            if (doc == null) return false;

            XElement scaninfo = doc.Element("ScanInfo");
            if (scaninfo == null) return false;

            // find group for calibration records
            var groups = from el in doc.Root.Elements("Group") select el;
            XElement calibrationgroup = null;

            // The first Group whose Name is Calibration wins, and later groups are ignored.
            foreach(XElement groupel in groups)
            { 
                if ("Calibration" == groupel.Attribute("Name").Value)
                {
                    calibrationgroup = groupel;
                    break;
                } 
            }

            if (calibrationgroup == null)
                return false;

            XElement settings = calibrationgroup.Element("Settings");
            if (settings == null)
                return false;

            foreach (XElement param in settings.Elements())
            {
                // Children are matched by their Parameter attribute, not their element name, so
                // every child of Settings is checked.
                if ("ObjectiveName"==param.Attribute("Parameter").Value)
                    item.MagName = param.Value;
                if ("ObjectiveMag" == param.Attribute("Parameter").Value)
                {
                    double dblval = 1.0;
                    // Culture is read from the ScanInfo root, not from the calibration group, and
                    // is looked up again for each ObjectiveMag entry.
                    XElement cultureEl = scaninfo.Element("Culture");
                    bool success = false;
                    if (cultureEl != null)
                    {
                        try
                        {
                            // An empty or unknown culture name falls through to the invariant
                            // parse below, because GetCultureInfo throws for unknown names and the
                            // catch swallows it.
                            if (cultureEl.Value.Length > 0)
                            {
                                CultureInfo provider = CultureInfo.GetCultureInfo(cultureEl.Value);
                                if (double.TryParse(param.Value, NumberStyles.Any, provider, out dblval))
                                {
                                    item.Mag = dblval;
                                    success = true;
                                }
                            }
                        }
                        catch (Exception) { }
                    }

                    // Fallback for a missing or unusable culture: "40,5" becomes "40.5" and parses
                    // to 40.5. A value that fails both parses leaves item.Mag unchanged.
                    if (!success)
                    {
                        var data = param.Value;
                        data = data.Replace(',', '.');
                        if (double.TryParse(data, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dblval))
                        {
                            item.Mag = dblval;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the .sws as an INI file. Each flag enables one key, and a missing key or an
        /// unparsable number leaves that field as it was. Any exception returns false, but fields
        /// assigned before it stay set.
        /// </summary>
        public static bool LoadFromSWS(WorkspaceItem item, bool bReadMag, bool bReadTileCount, bool bReadWorkspaceVersion, bool bReadJpegCompression)
        {
            try
            {
                IniParser.FileIniDataParser iniParser = new IniParser.FileIniDataParser();
                IniParser.Model.IniData data = iniParser.ReadFile(item.Filename);

                if (bReadTileCount)
                {
                    string TileCount = data["Mosaic"]["Count"];
                    if (TileCount != null)
                    {
                        long iVal = 0;
                        if (long.TryParse(TileCount, out iVal))
                        {
                            item.TileCount = iVal;
                        }
                    }
                }

                if (bReadMag)
                {
                    string sMag = data["Map"]["LastScanMagnification"];
                    if (sMag != null)
                    {
                        // Magnification is applied only when both LastScanMagnification and
                        // LastScanLensName exist. The lens name is stored even if the number fails
                        // to parse, which here uses the current culture, unlike the XML path.
                        string sMagName = data["Map"]["LastScanLensName"];
                        if (sMagName != null)
                        {
                            item.MagName = sMagName;

                            double dblMag = 1.0;
                            if (double.TryParse(sMag, out dblMag))
                            {
                                item.Mag = dblMag;
                            }
                        }
                    }
                }

                if (bReadWorkspaceVersion)
                {
                    string sVersion = data["Map"]["Version"];
                    if (sVersion != null)
                    {
                        long iVal = 0;
                        if (long.TryParse(sVersion, out iVal))
                        {
                            item.WorkspaceVersion = iVal;
                        }
                    }
                }

                if (bReadJpegCompression)
                {
                    string sJpegCompression = data["Map"]["JPEGCompressionFactor"];
                    if (sJpegCompression != null)
                    {
                        long iVal = 0;
                        if (long.TryParse(sJpegCompression, out iVal))
                        {
                            item.JpegCompression = iVal;
                        }
                    }
                }
            }
            catch (Exception) { return false; }

            return true;
        }

        /// <summary>
        /// Returns false if the .sws file, its tile folder or its Tiles.dat is missing, or if the
        /// first tile cannot be opened.
        /// </summary>
        public static bool GetScanInfo(WorkspaceItem item)
        {
            if (!File.Exists(item.Filename)) return false;

            string workspaceName = Path.GetFileNameWithoutExtension(item.Filename);
            // remove extension (.sws)
            string tileFolder = Path.GetDirectoryName(item.Filename) + "\\" + workspaceName;

            if (!Directory.Exists(tileFolder)) return false;

            bool fromXML = false;
            string xmlFilename;

            xmlFilename = tileFolder + "\\ScanInfo.xml";
            fromXML = LoadFromXML(item, xmlFilename);

            // The return value is ignored. A failed read leaves WorkspaceVersion as it was, and
            // that value still drives the offset below.
            LoadFromSWS(item, !fromXML, true, true, true);

            // examine tiles.dat to figure out the tiletype, and then open a tile for dimensions

            string tilesFile = tileFolder + "\\Tiles.dat";

            Int16 iFmt = -1;

            FileInfo fitiles = new FileInfo(tilesFile);
            if (!fitiles.Exists) return false;
            // Worked offsets: version 7 reads at 36, version 8 at 44, and version 9 or later at
            // 48. Two bytes at 48 end at 50, which is why at least 50 bytes are required.
            if (fitiles.Length >= 50)
            {
                // size of tile table entry for workspace version 1.18.0+  36+12/16
                long offset = 36;

                // extra fields exist in scw version 1.19.0+
                if (item.WorkspaceVersion >= 8)
                    offset += 8;
                if (item.WorkspaceVersion >= 9)
                    offset += 4;


                // FileShare.ReadWrite allows the read while another process still has Tiles.dat
                // open for writing.
                using (BinaryReader brtiles = new BinaryReader(File.Open(tilesFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    brtiles.BaseStream.Position = offset;

                    iFmt = brtiles.ReadInt16();
                }
            }

            // For the Unknown case filename stays empty, so File.Exists below is false and the
            // method returns true without touching isMono.
            string filename = String.Empty;
            // Nonzero low 13 bits (mask 0x1FFF) mean uncompressed tiles. Version 100 and above
            // always uses .raw, and format 2 means TIFF. A format left at -1, from a Tiles.dat under
            // 50 bytes, is Unknown. Otherwise the tiles are JPEG.
            if (iFmt != -1 && (iFmt & 8191) > 0)
            {             
                // Bitmap format tiles
                if (item.WorkspaceVersion >= 100)
                {
                    // Version 100 and above takes precedence over the format value itself.
                    item.TileFormat = "Raw";
                    filename = tileFolder + "\\Tile000001.raw";
                }
                else if (iFmt == 2)
                {
                    // For example, iFmt 2 has low bits 2, which is nonzero, so a version below 100
                    // with format 2 gives TIFF.
                    item.TileFormat = "Tiff";
                    filename = tileFolder + "\\Tile000001.tif";
                }
                else
                {
                    item.TileFormat = "Bitmap";
                    filename = tileFolder + "\\Tile000001.bmp";
                }
            }
            else if (iFmt == -1)
            {
                item.TileFormat = "Unknown";
            }
            else
            {
                // Jpeg format tiles
                item.TileFormat = "Jpeg";
                // Reached when the low 13 bits are zero, for example iFmt 0 or 8192.
                filename = tileFolder + "\\Tile000001.jpg";
            }


            try
            {
                if (File.Exists(filename))
                { 
                    // Image.FromFile keeps the file open until Dispose. A tile it cannot decode
                    // throws, and the method returns false.
                    System.Drawing.Image img = System.Drawing.Image.FromFile(filename);

                    // Only 8-bit indexed tiles mark the item mono. Other formats never reset
                    // isMono, so an earlier true value survives.
                    if (img.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
                    {
                        item.isMono = true;
                    }
                    img.Dispose();
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}

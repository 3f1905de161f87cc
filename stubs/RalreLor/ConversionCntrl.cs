// Stand-in for the converter COM control RalreLor.ConversionCntrl, which can't be had here.
// CopyWorkspace copies for real. ConvertWorkspaceFormat is a plain stand-in: it writes a zip of
// the workspace's re-saved tiles under the converted file's name, not a real slide file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;

namespace RalreLor
{
    /// <summary>
    /// Each call runs on its caller's thread and raises ProgressEvent with mode 4 (preparing) and
    /// 1 (init), both with the number of steps, then 2 (progress) with the steps done, and always
    /// ends with 3 (done). Abort only sets a flag, which the running call checks between steps;
    /// the control stays aborted, and each window makes its own.
    /// </summary>
    public class ConversionCntrl
    {
        private volatile bool _abort;
        private string _objectiveName;
        private double _objectiveMag;

        public event _IConversionCntrlEvents_ProgressEventEventHandler ProgressEvent;

        /// <summary>
        /// From 0 (lowest fidelity) to 1 (highest), the JPEG quality of ConvertWorkspaceFormat.
        /// </summary>
        public double Quality { get; set; }

        /// <summary>
        /// Kept for the following conversions, which write it to ObjectiveInfo.txt.
        /// </summary>
        public void SetObjectiveInfo(string name, double magnification)
        {
            this._objectiveName = name;
            this._objectiveMag = magnification;
        }

        public void Abort()
        {
            this._abort = true;
        }

        /// <summary>
        /// Writes one file, named after the workspace with the format's extension, holding each tile
        /// as .jpg or .bmp by compression and the last objective info. The organisation is not
        /// reproduced.
        /// </summary>
        public void ConvertWorkspaceFormat(string workspaceFile, string outputFolder, oiFormat format, oiOrganisation organisation, oiCompression compression)
        {
            try
            {
                string extension = compression == oiCompression.oiJPEGCompression ? ".jpg" : ".bmp";
                List<string> tiles = Tiles(TileFolder(workspaceFile));
                string destFile = Path.Combine(outputFolder, Path.ChangeExtension(Path.GetFileName(workspaceFile), FormatExtension(format, workspaceFile)));
                Directory.CreateDirectory(outputFolder);
                using (ZipArchive zip = new ZipArchive(File.Create(destFile), ZipArchiveMode.Create))
                {
                    if (this._objectiveName != null)
                    {
                        using (StreamWriter writer = new StreamWriter(zip.CreateEntry("ObjectiveInfo.txt").Open()))
                        {
                            writer.WriteLine(this._objectiveName);
                            writer.WriteLine(this._objectiveMag.ToString(CultureInfo.InvariantCulture));
                        }
                    }
                    this.RunSteps(tiles, delegate (string tile)
                    {
                        byte[] data = ResaveTile(tile, extension, this.Quality);
                        using (Stream entry = zip.CreateEntry(Path.ChangeExtension(Path.GetFileName(tile), extension)).Open())
                        {
                            entry.Write(data, 0, data.Length);
                        }
                    });
                }
            }
            finally
            {
                this.Raise(3, 0);
            }
        }

        /// <summary>
        /// Copies the .sws and its tile folder into outputFolder. Tiles are copied as they are for
        /// oiTileFormatOriginal, else re-saved as .bmp, .jpg (at quality) or .tif.
        /// </summary>
        public void CopyWorkspace(string workspaceFile, string outputFolder, oiCopyTileFormat tileFormat, double quality)
        {
            try
            {
                string extension = ".bmp";
                if (tileFormat == oiCopyTileFormat.oiTileFormatJPEG)
                    extension = ".jpg";
                else if (tileFormat == oiCopyTileFormat.oiTileFormatTiff)
                    extension = ".tif";

                string tileFolder = TileFolder(workspaceFile);
                string destFolder = Path.Combine(outputFolder, Path.GetFileName(tileFolder));
                HashSet<string> tiles = new HashSet<string>(Tiles(tileFolder));
                List<string> files = new List<string>(Directory.GetFiles(tileFolder));
                files.Insert(0, workspaceFile);
                Directory.CreateDirectory(destFolder);
                this.RunSteps(files, delegate (string file)
                {
                    string name = Path.GetFileName(file);
                    if (file == workspaceFile)
                        File.Copy(file, Path.Combine(outputFolder, name), true);
                    else if (tileFormat == oiCopyTileFormat.oiTileFormatOriginal || !tiles.Contains(file))
                        File.Copy(file, Path.Combine(destFolder, name), true);
                    else
                        File.WriteAllBytes(Path.Combine(destFolder, Path.ChangeExtension(name, extension)), ResaveTile(file, extension, quality));
                });
            }
            finally
            {
                this.Raise(3, 0);
            }
        }

        /// <summary>
        /// Raises preparing and init with the number of steps, then progress after each step,
        /// until the steps end or Abort is called.
        /// </summary>
        private void RunSteps(List<string> files, Action<string> step)
        {
            this.Raise(4, files.Count);
            this.Raise(1, files.Count);
            for (int i = 0; i < files.Count && !this._abort; i++)
            {
                step(files[i]);
                this.Raise(2, i + 1);
            }
        }

        private void Raise(int mode, int val)
        {
            _IConversionCntrlEvents_ProgressEventEventHandler handler = this.ProgressEvent;
            if (handler != null)
                handler(mode, val);
        }

        /// <summary>
        /// The folder with the workspace's name beside its .sws file.
        /// </summary>
        private static string TileFolder(string workspaceFile)
        {
            return Path.Combine(Path.GetDirectoryName(workspaceFile), Path.GetFileNameWithoutExtension(workspaceFile));
        }

        /// <summary>
        /// The files Tile*.* in the tile folder, in name order. Tiles.dat is the tile table, not a
        /// tile.
        /// </summary>
        private static List<string> Tiles(string tileFolder)
        {
            List<string> tiles = new List<string>();
            foreach (string file in Directory.GetFiles(tileFolder, "Tile*.*"))
            {
                if (!String.Equals(Path.GetFileName(file), "Tiles.dat", StringComparison.OrdinalIgnoreCase))
                    tiles.Add(file);
            }
            tiles.Sort(StringComparer.Ordinal);
            return tiles;
        }

        private static string FormatExtension(oiFormat format, string workspaceFile)
        {
            switch (format)
            {
                case oiFormat.oi_Aperio:
                case oiFormat.oi_AperioForIMS:
                case oiFormat.oi_AperioForInstaslide:
                    return ".svs";
                case oiFormat.oi_Tiff:
                case oiFormat.oi_BigTiff:
                    return ".tif";
                case oiFormat.oi_ISyntax:
                    return ".isyntax";
                case oiFormat.oi_SZI:
                    return ".szi";
            }
            return Path.GetExtension(workspaceFile);
        }

        /// <summary>
        /// Re-saves one tile as .bmp, .tif or .jpg by extension; a JPEG gets quality × 100.
        /// </summary>
        private static byte[] ResaveTile(string tileFile, string extension, double quality)
        {
            using (Image image = Image.FromFile(tileFile))
            using (MemoryStream stream = new MemoryStream())
            {
                if (extension == ".jpg")
                {
                    ImageCodecInfo jpegCodec = null;
                    foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
                    {
                        if (codec.FormatID == ImageFormat.Jpeg.Guid)
                            jpegCodec = codec;
                    }
                    EncoderParameters parameters = new EncoderParameters(1);
                    parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)(quality * 100));
                    image.Save(stream, jpegCodec, parameters);
                }
                else
                {
                    image.Save(stream, extension == ".tif" ? ImageFormat.Tiff : ImageFormat.Bmp);
                }
                return stream.ToArray();
            }
        }
    }
}

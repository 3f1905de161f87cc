/*
 * Pairs a tile copy format value with a display name, a description and a selected flag, and
 * converts between that enum and text. The two static conversions are not exact inverses. "JPEG"
 * round-trips because the comparison lowercases it, while "Unknown" and any other unmatched text
 * come back as Original.
 */
using System;

namespace BrabeTro
{
    public class TileFormatItem
    {
          private string _name;
          private string _description;
          private RalreLor.oiCopyTileFormat _tileFormat;
          private bool _selected;

            public TileFormatItem(string name, string description, RalreLor.oiCopyTileFormat tileFormat, bool selected)
          {
              _name = name;
              _description = description;
              _tileFormat = tileFormat;
              _selected = selected;
          }

          public string Name
          {
              get { return _name; }
              set { _name = value; }
          }

          public string Description
          {
              get { return _description; }
              set { _description = value; }
          }

          public RalreLor.oiCopyTileFormat TileFormat
          {
              get { return _tileFormat; }
              set { _tileFormat = value; }
          }

          /// <summary>
          /// CurrentItem exposes the _selected field under a different name, and it is set from the
          /// constructor's selected argument.
          /// </summary>
          public bool CurrentItem
          {
              get { return _selected; }
              set { _selected = value; }
          }

        /// <summary>
        /// Any value outside the four listed cases yields "Unknown".
        /// </summary>
        public static string EnumToString(RalreLor.oiCopyTileFormat tileFormat)
        {
            string result = "Unknown";

          switch (tileFormat)
            {
                case RalreLor.oiCopyTileFormat.oiTileFormatBitmap:
                    result = "Bitmap";
                    break;
               case RalreLor.oiCopyTileFormat.oiTileFormatJPEG:
                    result = "JPEG";
                    break;
                case RalreLor.oiCopyTileFormat.oiTileFormatOriginal:
                    result = "Original";
                        break;
                case RalreLor.oiCopyTileFormat.oiTileFormatTiff:
                        result = "Tiff";
                        break;
            }

            return result;
        }

        /// <summary>
        /// Matching is case-insensitive through ToLower. A null value throws, and any unmatched
        /// string maps to oiTileFormatOriginal.
        /// </summary>
        public static RalreLor.oiCopyTileFormat StringToEnum(string value)
        {
            RalreLor.oiCopyTileFormat result = RalreLor.oiCopyTileFormat.oiTileFormatOriginal;

            if ("original" == value.ToLower())
                return result;

            if ("bitmap" == value.ToLower())
            {
                result = RalreLor.oiCopyTileFormat.oiTileFormatBitmap;
            }

            if ("jpeg" == value.ToLower())
            {
                result = RalreLor.oiCopyTileFormat.oiTileFormatJPEG;
            }

            if ("tiff" == value.ToLower())
            {
                result = RalreLor.oiCopyTileFormat.oiTileFormatTiff;
            }

            return result;
        }
    }
}

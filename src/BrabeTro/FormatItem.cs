/*
 * Holds one output-format choice and converts between oiFormat values and text. Each choice has a
 * name, display name, description, oiFormat value and selected flag. EnumToString gives a display
 * name for a value, and StringToEnum reads a case-insensitive name or file extension back into a
 * value.
 */
using System;
using System.Windows;
using RalreLor;

namespace BrabeTro
{
    public class FormatItem
    {
        private string _name;
        private string _displayName;
        private string _description;

        private RalreLor.oiFormat _oiFormat;
        private bool _selected;
       
        public FormatItem(string name, string displayName, string description, oiFormat format, bool selected)
        {
            Name = name;
            DisplayName = displayName;
            Description = description;
            Format = format;
            // Stores the selected argument as CurrentItem.
            CurrentItem = selected;
        }

        public string Name
        {
            get { return _name;}
            set{_name = value; }
        }

        public string DisplayName {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public oiFormat Format
        {
            get { return _oiFormat; }
            set { _oiFormat = value; }
        }

        public bool CurrentItem
        {
            get{ return _selected; }
            set { _selected = value; }
        }

        /// <summary>
        /// Returns a display name for the format. Any value without a case, such as oi_ISyntax,
        /// gives Unknown.
        /// </summary>
        public static string EnumToString(oiFormat format)
        {
            string result = "Unknown";

            switch (format)
            {
                case oiFormat.oi_Aperio:
                    result = "Aperio";
                    break;
                case oiFormat.oi_AperioForIMS:
                    result = "Aperio SVS for IMS";
                    break;
                case oiFormat.oi_AperioForInstaslide:
                    result = "Aperio SVS for Instaslide";
                    break;
                case oiFormat.oi_BigTiff:
                    result = "BigTiff";
                    break;
                case oiFormat.oi_Tiff:
                    result = "Tiff";
                    break;

                case oiFormat.oi_SZI:
                    result = "EasyZoom";
                    break;
            }

            return result;
        }

        public static oiFormat StringToEnum(string value)
        {
            // Strings without a match yield oi_Aperio. Every name that EnumToString returns maps
            // back to its own value.
            oiFormat result = oiFormat.oi_Aperio;

            // Each test lower-cases value, so matching ignores case: TIF gives oi_Tiff and
            // EasyZoom gives oi_SZI. value must not be null, because ToLower is called on it. The
            // accepted strings are all distinct, so at most one test matches.
            if ("aperio" == value.ToLower())
            {
                result = oiFormat.oi_Aperio;
            }

            if ("svs" == value.ToLower())
            {
                result = oiFormat.oi_Aperio;
            }

            // Accepts both the short form and the display name that EnumToString returns.
            if ("svsforims" == value.ToLower() || "aperio svs for ims" == value.ToLower())
            {
                result = oiFormat.oi_AperioForIMS;
            }

            if ("svsforinstaslide" == value.ToLower() || "aperio svs for instaslide" == value.ToLower())
            {
                result = oiFormat.oi_AperioForInstaslide;
            }

            // Accepts bigtiff or bigtif for oi_BigTiff; the tests below accept tiff or tif for
            // oi_Tiff.
            if ("bigtiff" == value.ToLower())
            {
                result = oiFormat.oi_BigTiff;
            }

            if ("bigtif" == value.ToLower())
            {
                result = oiFormat.oi_BigTiff;
            }

            if ("tiff" == value.ToLower())
            {
                result = oiFormat.oi_Tiff;
            }

            if ("tif" == value.ToLower())
            {
                result = oiFormat.oi_Tiff;
            }

            if ("szi" == value.ToLower())
            {
                result = oiFormat.oi_SZI;
            }

            if ("easyzoom" == value.ToLower())
            {
                result = oiFormat.oi_SZI;
            }

            return result;
        }
    }
}

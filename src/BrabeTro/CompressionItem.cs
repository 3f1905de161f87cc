/*
 * Holds one compression choice (name, description, compression value and a selected flag) and
 * converts that compression enum to and from short text labels. EnumToString and StringToEnum use
 * the same two labels, "None" and "Jpeg", so a known value round-trips through text.
 */
using System;
using System.ComponentModel;


namespace BrabeTro
{
    public class CompressionItem
    {
        private string _name;
        private string _description;
        private RalreLor.oiCompression _oiCompression;
        private bool _selected;

        public CompressionItem(string name, string description, RalreLor.oiCompression compression, bool selected)
        {
            Name = name;
            Description = description;
            Compression = compression;
            // The selected argument is stored as CurrentItem.
            CurrentItem = selected;
        }

        public string Name { get { return _name; } set { _name = value; } }
        public string Description { get { return _description; } set { _description = value; } }
        public RalreLor.oiCompression Compression { get { return _oiCompression; } set { _oiCompression = value; } }
        public bool CurrentItem { get { return _selected; } set { _selected = value; } }


        static public string EnumToString(RalreLor.oiCompression compression)
        {
            // Any value other than the two cases below keeps this "Unknown" label.
            string str = "Unknown";

            switch (compression)
            {
                case RalreLor.oiCompression.oiNoCompression:
                    {
                        str = "None";
                        break;
                    }
                case RalreLor.oiCompression.oiJPEGCompression:
                    {
                        str = "Jpeg";
                        break;
                    }
            }
            return str;
        }

        static public RalreLor.oiCompression StringToEnum(string value)
        {
            // Text matching neither label, such as "Unknown" or "png", falls through to this
            // no-compression default.
            RalreLor.oiCompression retval = RalreLor.oiCompression.oiNoCompression;
            // The lowercasing makes the match ignore case, so "NONE" and "None" both match.
            if ("none" == value.ToLower())
                return retval;

            if ("jpeg" == value.ToLower())
                retval = RalreLor.oiCompression.oiJPEGCompression;

            return retval;
        }

    }
}

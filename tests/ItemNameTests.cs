using System;
using BrabeTro;
using Xunit;

namespace LorreVia.Tests
{
    /// <summary>
    /// The names that the command line and the settings file use for formats, compressions and
    /// copy tile formats. The RalreLor enums can't be named outside LorreVia.exe (CS1748), so
    /// the methods that take or return them are called by reflection.
    /// </summary>
    public class ItemNameTests
    {
        private static object Call(Type itemClass, string method, object argument)
        {
            return itemClass.GetMethod(method).Invoke(null, new object[] { argument });
        }

        [Theory]
        [InlineData(typeof(FormatItem), "aperio", "oi_Aperio")]
        [InlineData(typeof(FormatItem), "SVS", "oi_Aperio")]
        [InlineData(typeof(FormatItem), "BigTif", "oi_BigTiff")]
        [InlineData(typeof(FormatItem), "TIF", "oi_Tiff")]
        [InlineData(typeof(FormatItem), "EasyZoom", "oi_SZI")]
        [InlineData(typeof(CompressionItem), "JPEG", "oiJPEGCompression")]
        [InlineData(typeof(CompressionItem), "none", "oiNoCompression")]
        public void StringToEnum_TakesTheCommandLineSpellings(Type itemClass, string spelling, string expected)
        {
            Assert.Equal(expected, Call(itemClass, "StringToEnum", spelling).ToString());
        }

        /// <summary>
        /// The stored name is the dialog item's Name, and reads back to the same value.
        /// </summary>
        [Theory]
        [InlineData(typeof(FormatItem), "RalreLor.oiFormat", "oi_Aperio", "Aperio")]
        [InlineData(typeof(FormatItem), "RalreLor.oiFormat", "oi_AperioForIMS", "Aperio SVS for IMS")]
        [InlineData(typeof(FormatItem), "RalreLor.oiFormat", "oi_AperioForInstaslide", "Aperio SVS for Instaslide")]
        [InlineData(typeof(FormatItem), "RalreLor.oiFormat", "oi_BigTiff", "BigTiff")]
        [InlineData(typeof(FormatItem), "RalreLor.oiFormat", "oi_Tiff", "Tiff")]
        [InlineData(typeof(FormatItem), "RalreLor.oiFormat", "oi_SZI", "EasyZoom")]
        [InlineData(typeof(CompressionItem), "RalreLor.oiCompression", "oiNoCompression", "None")]
        [InlineData(typeof(CompressionItem), "RalreLor.oiCompression", "oiJPEGCompression", "Jpeg")]
        [InlineData(typeof(TileFormatItem), "RalreLor.oiCopyTileFormat", "oiTileFormatOriginal", "Original")]
        [InlineData(typeof(TileFormatItem), "RalreLor.oiCopyTileFormat", "oiTileFormatBitmap", "Bitmap")]
        [InlineData(typeof(TileFormatItem), "RalreLor.oiCopyTileFormat", "oiTileFormatJPEG", "JPEG")]
        [InlineData(typeof(TileFormatItem), "RalreLor.oiCopyTileFormat", "oiTileFormatTiff", "Tiff")]
        public void StoredName_ReadsBackToTheSameValue(Type itemClass, string enumType, string valueName, string storedName)
        {
            object value = Enum.Parse(itemClass.Assembly.GetType(enumType), valueName);
            Assert.Equal(storedName, Call(itemClass, "EnumToString", value));
            Assert.Equal(value, Call(itemClass, "StringToEnum", storedName));
        }
    }
}

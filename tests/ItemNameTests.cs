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
    }
}

/*
 * Declares enums and a progress-event delegate for a conversion component. Each is marked with
 * TypeIdentifierAttribute, so it is matched to the equivalent interop type by scope and name.
 * oiFormat selects the output file format. oiCompression and oiOrganisation describe how image
 * data is stored, and oiCopyTileFormat picks the tile encoding for workspace copies. MainWindow
 * keeps oiFormat, oiCompression and oiCopyTileFormat values and stores them through its converter
 * classes.
 */
namespace RalreLor
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Security;
    
    
    [TypeIdentifierAttribute("efe37ee1-88b0-497e-a4ef-5c37cd4be107", "RalreLor.oiFormat")]
    public enum oiFormat
    {
        
        oi_Hamamatsu = 0,
        
        /// <summary>
        /// MainWindow assigns this value to _format before any settings are loaded.
        /// </summary>
        oi_Aperio = 1,
        
        oi_Tiff = 2,
        
        oi_BigTiff = 3,
        
        oi_SZI = 4,
        
        oi_ISyntax = 5,
        
        oi_AperioForIMS = 6,
        
        oi_AperioForInstaslide = 7,
    }
    
    [TypeIdentifierAttribute("efe37ee1-88b0-497e-a4ef-5c37cd4be107", "RalreLor.oiCompression")]
    public enum oiCompression
    {
        
        oiNoCompression = 0,
        
        oiJPEGCompression = 1,
    }
    
    [TypeIdentifierAttribute("efe37ee1-88b0-497e-a4ef-5c37cd4be107", "RalreLor.oiOrganisation")]
    public enum oiOrganisation
    {
        
        oiStripped = 0,
        
        oiTiled = 1,
    }

    [TypeIdentifierAttribute("efe37ee1-88b0-497e-a4ef-5c37cd4be107", "RalreLor.oiCopyTileFormat")]
    public enum oiCopyTileFormat
    {

        oiTileFormatOriginal = 0,

        oiTileFormatBitmap = 1,

        oiTileFormatJPEG = 2,

        oiTileFormatTiff = 3,
    }
    
    /// <summary>
    /// Handlers receive two integer arguments, a mode and a value.
    /// </summary>
    [TypeIdentifierAttribute("efe37ee1-88b0-497e-a4ef-5c37cd4be107", "RalreLor._IConversionCntrlEvents_ProgressEventEventHandler")]
    public delegate void _IConversionCntrlEvents_ProgressEventEventHandler([InAttribute()] int mode, [InAttribute()] int val);
}

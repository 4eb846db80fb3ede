/*
 * Sequential, byte-packed ANSI record that is passed by reference to the native licensing
 * functions, which fill it in. Integer fields come first, then fixed-size inline arrays and
 * strings. Field order, types and SizeConst values fix the byte layout, so reordering, resizing or
 * retyping any field changes what the native side reads and writes.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Alreto
{

  // layout of the QLM licence structure exchanged with native code
  [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
  internal struct QLM
  {
    /// <summary>
    /// Each integer is marshalled as a 4-byte value, and Pack = 1 leaves no padding between fields.
    /// </summary>
    [MarshalAs( UnmanagedType.I4 )]
    public int j_qlmVersion;
    [MarshalAs( UnmanagedType.I4 )]
    public int j_signatureVersion;
    [MarshalAs( UnmanagedType.I4 )]
    public int j_productID;            // Product or AppID of product
    [MarshalAs( UnmanagedType.I4 )]
    public int j_productVersionMajor;  // Version of product
    [MarshalAs( UnmanagedType.I4 )]
    public int j_productVersionMinor;  // Sub version of product
    [MarshalAs( UnmanagedType.I4 )]
    public int j_licType;              // 0 invalid, 1=Rental, 2=Lease, 3=XL
    [MarshalAs( UnmanagedType.I4 )]
    public int j_subPlatform;          // Sub platform-specific functionality,
                                       //   platform integer
    [MarshalAs( UnmanagedType.I4 )]
    public int b_demo;                 // 1=demo, 0=not a demo
    /// <summary>
    /// Unsigned, unlike the other integer fields.
    /// </summary>
    [MarshalAs( UnmanagedType.U4 )]
    public uint j_demoFileSizeLimit;   // File size limit in KB for demo
    /// <summary>
    /// Held as a 4-byte int rather than a bool, so it maps one to one onto the native flag.
    /// </summary>
    [MarshalAs( UnmanagedType.I4 )]
    public int b_ui;                   // Should the UI be shown?
    /// <summary>
    /// Marshalled as 64 ints (256 bytes) stored inline in the record.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
    public int[] aj_futureUse;
    /// <summary>
    /// ByValTStr stores each string inline as a fixed ANSI char array of SizeConst bytes, including
    /// the terminating null, so at most 15 characters of ac_product survive the round trip.
    /// </summary>
    [ SuppressMessage( "Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters" ) ]
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 16 )]
    public string ac_product;
    [ SuppressMessage( "Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters" ) ]
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 16 )]
    public string ac_version;
    [ SuppressMessage( "Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters" ) ]
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 32 )]
    public string ac_producFull;
    /// <summary>
    /// ac_producFull appears in the signature mismatch message and as the About window title.
    /// </summary>
    [ SuppressMessage( "Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters" ) ]
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 32 )]
    public string ac_platofrm;
    [ SuppressMessage( "Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters" ) ]
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 32 )]
    public string ac_subPlatform;
    /// <summary>
    /// 64-byte inline field; the text carried is limited to 63 characters.
    /// </summary>
    [ SuppressMessage( "Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters" ) ]
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 64 )]
    public string ac_guid;
    [ SuppressMessage( "Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters" ) ]
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 64 )]
    public string ac_publicKey;
    /// <summary>
    /// 512 bytes inline, the largest text field apart from the trailing reserve.
    /// </summary>
    [ SuppressMessage( "Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters" ) ]
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 512 )]
    public string ac_rsaPublicKey;
    [ SuppressMessage( "Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters" ) ]
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 32 )]
    public string ac_expDate;
    [ SuppressMessage( "Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters" ) ]
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 32 )]
    public string ac_maintExpDate;
    [ SuppressMessage( "Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters" ) ]
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 128 )]
    public string ac_licensee;
    /// <summary>
    /// The About window builds its licence label from this text, with the first letter capitalised.
    /// </summary>
    [ SuppressMessage( "Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters" ) ]
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 32 )]
    public string ac_type;
    /// <summary>
    /// Read by the signature routine in QLMInterface, which concatenates it with ac_version.
    /// </summary>
    [ SuppressMessage( "Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters" ) ]
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 128 )]
    public string ac_key;
    /// <summary>
    /// Compared against the locally computed signature after the native initialisation succeeds.
    /// </summary>
    [ SuppressMessage( "Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters" ) ]
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 256 )]
    public string ac_signature;
    /// <summary>
    /// 4096-byte trailing reserve; its size still counts toward the layout the native side expects.
    /// </summary>
    [ SuppressMessage( "Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters" ) ]
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 4096 )]
    public string ac_futureUse;
  };
}

internal partial class Module1
{
    /// <summary>
    /// The @ prefix lets the C# keyword new serve as this method's name. This declaration, like the
    /// other extern methods here marked MethodImplOptions.Unmanaged without a DllImportAttribute,
    /// names no library, unlike the msvcrt.dll imports further down.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void* @new(uint p0);

    /// <summary>
    /// Takes an untyped native pointer and returns nothing, so the caller gets no status back.
    /// SuppressUnmanagedCodeSecurity, carried by every entry here, skips the per-call security
    /// stack walk on runtimes that perform one.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void delete(void* p0);

    /// <summary>
    /// Decompress, Analyze and Compress share one shape: an opaque void* handle, an input
    /// DataBuffer passed by value, an output DataBuffer passed by pointer, an options value, and an
    /// int status.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int Decompress(void* p0, global::DataBuffer p1, global::DataBuffer* p2, global::DECOMPRESSOR_OPTIONS p3);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int Analyze(void* p0, global::DataBuffer p1, global::DataBuffer* p2, global::ANALYZER_OPTIONS p3);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int IdentifyVideoBytes(byte* p0, global::VideoMetadata* p1);

    /// <summary>
    /// The Create functions take VideoMetadata by value, so the struct is copied at the call. p2 is
    /// a void** slot of the same void* handle type that the matching Destroy function takes.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int CreateDecompressor(global::DECOMPRESSOR_TYPE p0, global::VideoMetadata p1, void** p2);

    /// <summary>
    /// FreeDataBuffers and AllocateDataBuffers take the same pair of arguments: a DataBuffer
    /// pointer and a DATA_BUFFER_OPTIONS value.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int FreeDataBuffers(global::DataBuffer* p0, global::DATA_BUFFER_OPTIONS p1);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int CreateCompressor(global::COMPRESSOR_TYPE p0, global::VideoMetadata p1, void** p2);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int Compress(void* p0, global::DataBuffer p1, global::DataBuffer* p2, global::COMPRESSOR_OPTIONS p3);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int DestroyFilter(void* p0);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int DestroyDecompressor(void* p0);

    /// <summary>
    /// Takes only an enum and returns an int, so unlike its neighbours it needs no unsafe modifier.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern int GetBufferCount(global::BUFFER_TYPE p0);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int DestroyCompressor(void* p0);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int CreateAnalyzer(global::ANALYZER_TYPE p0, global::VideoMetadata p1, void** p2);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int CreateFilter(global::FILTER_TYPE p0, global::VideoMetadata p1, void** p2);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int ExtractAncillaryData(void* p0, global::DataBuffer p1, global::DataBuffer* p2);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int AllocateDataBuffers(global::DataBuffer* p0, global::DATA_BUFFER_OPTIONS p1);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int DestroyAnalyzer(void* p0);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int GetSupportedDecompressorOptions(void* p0, global::DECOMPRESSOR_OPTIONS* p1);

    /// <summary>
    /// ConstructCompressor and DestructCompressor have the same construct/destruct split as
    /// ConstructFilter and DestructFilter. The caller supplies the object storage as p0, and the
    /// construct call returns a typed pointer, the same shape as ConstructVideoMetadata below.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::CCompressor* ConstructCompressor(global::CCompressor* p0, global::VideoMetadata p1);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void DestructCompressor(global::CCompressor* p0);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int CompressorFilter(global::CCompressor* p0, global::DataBuffer p1, global::DataBuffer* p2, global::FILTER_OPTIONS p3);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int CompressorProcessBuffers(global::CCompressor* p0, global::DataBuffer p1, global::DataBuffer p2);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int CompressorFinish(global::CCompressor* p0);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void* DeleteBitStream(global::CBitStream* p0, uint p1);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int Mpeg2LongGopCompress(global::CMpeg2LongGopCompressor* p0, global::DataBuffer p1, global::DataBuffer* p2, global::COMPRESSOR_OPTIONS p3);

    /// <summary>
    /// The msvcrt.dll imports name their library and use the Cdecl calling convention. SetLastError
    /// = true makes the runtime save the thread's last error after each call for
    /// Marshal.GetLastWin32Error. This int overload sits beside the managed abs(double) and
    /// abs(float) below, and overload resolution picks one by argument type.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImportAttribute("msvcrt.dll", EntryPoint = "abs", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern global::System.Int32 abs(global::System.Int32 p0);

    /// <summary>
    /// The ippi and ipps entries return IppStatus instead of int. Most of them take each pointer
    /// followed by an Int32.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippiAdd8x8_16s8u_C1IRS(short* p0, global::System.Int32 p1, byte* p2, global::System.Int32 p3);

    /// <summary>
    /// Memory from _aligned_malloc must be released with _aligned_free, not free or delete. p0 is
    /// the size in bytes and p1 the alignment, both declared here as 32-bit unsigned values.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImportAttribute("msvcrt.dll", EntryPoint = "_aligned_malloc", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void* _aligned_malloc(global::System.UInt32 p0, global::System.UInt32 p1);

    /// <summary>
    /// The IppiSize in p4 is passed by value and gives the width and height of the region.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippiCopy_8u_C1R(byte* p0, global::System.Int32 p1, byte* p2, global::System.Int32 p3, global::IppiSize p4);

    /// <summary>
    /// The single pointer argument means the 8x8 block of 16-bit values is transformed in place;
    /// ippiDCT8x8Inv_16s_C1I below has the same in-place shape.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippiDCT8x8Fwd_16s_C1I(short* p0);

    [global::System.Runtime.InteropServices.DllImportAttribute("msvcrt.dll", EntryPoint = "_aligned_free", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void _aligned_free(void* p0);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippiGetDiff8x8_8u16s_C1(byte* p0, global::System.Int32 p1, byte* p2, global::System.Int32 p3, short* p4, global::System.Int32 p5, short* p6, global::System.Int32 p7, global::System.Int32 p8, global::System.Int32 p9);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippiGetDiff8x8B_8u16s_C1(byte* p0, global::System.Int32 p1, byte* p2, global::System.Int32 p3, global::System.Int32 p4, byte* p5, global::System.Int32 p6, global::System.Int32 p7, short* p8, global::System.Int32 p9, global::System.Int32 p10);

    [global::System.Runtime.InteropServices.DllImportAttribute("msvcrt.dll", EntryPoint = "memset", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void* memset(void* p0, global::System.Int32 p1, global::System.UInt32 p2);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippiDCT8x8Inv_16s_C1I(short* p0);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippiDCT8x8InvLSClip_16s8u_C1R(short* p0, byte* p1, global::System.Int32 p2, short p3, byte p4, byte p5);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void MotionEstimate(byte* p0, byte* p1, byte* p2, global::System.Int32 p3, global::System.Int32 p4, global::System.Int32* p5, global::LData* p6, global::MEparams p7);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippiCopy8x8HP_8u_C1R(byte* p0, global::System.Int32 p1, byte* p2, global::System.Int32 p3, global::System.Int32 p4, global::System.Int32 p5);

    /// <summary>
    /// pow is used by Bs1770ChannelInitialize to raise 2 to the bit depth.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImportAttribute("msvcrt.dll", EntryPoint = "pow", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern global::System.Double pow(global::System.Double p0, global::System.Double p1);

    [global::System.Runtime.InteropServices.DllImportAttribute("msvcrt.dll", EntryPoint = "ceil", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern global::System.Double ceil(global::System.Double p0);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippiSub8x8_8u16s_C1R(byte* p0, global::System.Int32 p1, byte* p2, global::System.Int32 p3, short* p4, global::System.Int32 p5);

    /// <summary>
    /// memcpy requires that the source and destination do not overlap. EbuR128MeterWrite and
    /// EbuR128MeterResample use it to move whole frames between the caller's audio, the block
    /// buffer and the scratch area.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImportAttribute("msvcrt.dll", EntryPoint = "memcpy", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void* memcpy(void* p0, void* p1, global::System.UInt32 p2);

    /// <summary>
    /// Returns a DataBuffer by value rather than a status. CreateAudioDataBuffer below does the
    /// same with one more Int32.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern global::DataBuffer CreateDataBuffer(global::BUFFER_TYPE p0, global::BUFFER_FLAGS p1, global::DATA_BUFFER_OPTIONS p2, global::System.Int32 p3, global::System.Int32 p4);

    /// <summary>
    /// fabs backs the managed abs(double) and fabsf, and through fabsf it also backs abs(float).
    /// </summary>
    [global::System.Runtime.InteropServices.DllImportAttribute("msvcrt.dll", EntryPoint = "fabs", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern global::System.Double fabs(global::System.Double p0);

    /// <summary>
    /// Bs1770ChannelGetPeakLevel calls this double log10 directly. Calls with a float argument
    /// resolve to the managed log10(float) overload below, which widens the value to double and
    /// ends up here.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImportAttribute("msvcrt.dll", EntryPoint = "log10", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern global::System.Double log10(global::System.Double p0);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void DestructAudioFilter(global::CAudioFilter* p0);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int AudioFilterSetMetadata(global::CAudioFilter* p0, global::AudioMetadata* p1);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int AudioFilterReset(global::CAudioFilter* p0);

    /// <summary>
    /// The loudness analyzer entries take AudioMetadata by pointer, unlike the video Create
    /// functions, which take VideoMetadata by value.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int EbuR128AnalyzerInitialize(global::CEBUR128Analyzer* p0, global::AudioMetadata* p1);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int EbuR128Analyze(global::CEBUR128Analyzer* p0, global::DataBuffer p1, global::DataBuffer* p2, global::ANALYZER_OPTIONS p3);

    /// <summary>
    /// The GetResults calls write through an ANALYZER_TYPE pointer and an untyped void* result
    /// area. PsnrGetResults has the same shape.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int EbuR128GetResults(global::CEBUR128Analyzer* p0, global::ANALYZER_TYPE* p1, void* p2);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::CFilter* ConstructFilter(global::CFilter* p0, global::VideoMetadata p1);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void DestructFilter(global::CFilter* p0);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int FilterReset(global::CFilter* p0);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int AnalyzerFilter(global::CAnalyzer* p0, global::DataBuffer p1, global::DataBuffer* p2, global::FILTER_OPTIONS p3);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void DestructAnalyzer(global::CAnalyzer* p0);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int PsnrAnalyze(global::CPsnrAnalyzer* p0, global::DataBuffer p1, global::DataBuffer* p2, global::ANALYZER_OPTIONS p3);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int PsnrGetResults(global::CPsnrAnalyzer* p0, global::ANALYZER_TYPE* p1, void* p2);

    /// <summary>
    /// The Double result is written through p5.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippiNormDiff_L2_8u_C1R(byte* p0, global::System.Int32 p1, byte* p2, global::System.Int32 p3, global::IppiSize p4, global::System.Double* p5);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippsMuLawToLin_8u16s(byte* p0, short* p1, global::System.Int32 p2);

    /// <summary>
    /// Buffers from ippsMalloc_16s are released with ippsFree.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe short* ippsMalloc_16s(global::System.Int32 p0);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern global::DataBuffer CreateAudioDataBuffer(global::BUFFER_TYPE p0, global::BUFFER_FLAGS p1, global::DATA_BUFFER_OPTIONS p2, global::System.Int32 p3, global::System.Int32 p4, global::System.Int32 p5);

    /// <summary>
    /// p3 is an array of per-channel short pointers. ippsInterleave_16s mirrors this: there the
    /// pointer array is the input p0 and the single buffer is the output.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippsDeinterleave_16s(short* p0, global::System.Int32 p1, global::System.Int32 p2, short** p3);

    /// <summary>
    /// Converts float samples to 16-bit ones using an IppRoundMode and an Int32 scale factor.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippsConvert_32f16s_Sfs(float* p0, short* p1, global::System.Int32 p2, global::IppRoundMode p3, global::System.Int32 p4);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void ippsFree(void* p0);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void DestructConverter(global::CConverter* p0);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int ConverterReset(global::CConverter* p0);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe int SampleRateConvert(global::CSampleRateConverter* p0, global::DataBuffer p1, global::DataBuffer* p2, global::CONVERTER_OPTIONS p3);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippsCopy_16s(short* p0, short* p1, global::System.Int32 p2);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippsMove_16s(short* p0, short* p1, global::System.Int32 p2);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippsZero_16s(short* p0, global::System.Int32 p1);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippsInterleave_16s(short** p0, global::System.Int32 p1, global::System.Int32 p2, short* p3);

    /// <summary>
    /// InitAlloc writes the allocated resampler state through the double pointer p0. That state is
    /// then passed to ippsResamplePolyphaseFixed_16s and released with
    /// ippsResamplePolyphaseFixedFree_16s.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippsResamplePolyphaseFixedInitAlloc_16s(global::ResamplingPolyphaseFixed_16s** p0, global::System.Int32 p1, global::System.Int32 p2, global::System.Int32 p3, float p4, float p5, global::IppHintAlgorithm p6);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippsResamplePolyphaseFixed_16s(global::ResamplingPolyphaseFixed_16s* p0, short* p1, global::System.Int32 p2, short* p3, float p4, global::System.Double* p5, global::System.Int32* p6);

    [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe global::IppStatus ippsResamplePolyphaseFixedFree_16s(global::ResamplingPolyphaseFixed_16s* p0);

    /// <summary>
    /// Initialises a VideoMetadata block at fixed byte offsets and returns the same pointer. The
    /// int at 0 gets 7 and the int at 4 gets 1650946592; every other field, including the double at
    /// 24 and the 64-bit value at 56, is zeroed, and bytes 52 to 55 are not written. The offsets
    /// match CopyToManagedVideoMetadata: 0 decompressor type, 4 buffer type, 8 subtype, 12 bit
    /// rate, 16 bit depth, 20 frame/field mode, 24 frame rate, 32 width, 36 height, 40 display
    /// width, 44 display height, 48 stride.
    /// </summary>
    internal static unsafe VideoMetadata* ConstructVideoMetadata(VideoMetadata* metadata)
    {
        *(int*)metadata = 7;
        *(int*)((nint)metadata + 4) = 1650946592;
        *(int*)((nint)metadata + 8) = 0;
        *(int*)((nint)metadata + 12) = 0;
        *(int*)((nint)metadata + 16) = 0;
        *(int*)((nint)metadata + 20) = 0;
        *(double*)((nint)metadata + 24) = 0.00000000000000;
        *(int*)((nint)metadata + 32) = 0;
        *(int*)((nint)metadata + 36) = 0;
        *(int*)((nint)metadata + 40) = 0;
        *(int*)((nint)metadata + 44) = 0;
        *(int*)((nint)metadata + 48) = 0;
        *(long*)((nint)metadata + 56) = 0;
        *(int*)((nint)metadata + 64) = 0;
        // Nothing is allocated here, so the caller owns the memory. Returning the argument lets
        // construction and use share one expression.
        return metadata;
    }

    /// <summary>
    /// Reads the native block field by field into the managed object, using the same offsets that
    /// ConstructVideoMetadata writes. The fields at 56 and 64 are not copied.
    /// </summary>
    internal static unsafe global::System.Int32 CopyToManagedVideoMetadata(VideoMetadata* videoMetadata, global::Obratia.Soa.CodeBook.ManagedVideoMetadata managedVideoMetadata)
    {
        // Status: 0 on success, 1 when the managed target is null.
        global::System.Int32 result;
        // Only the managed argument is tested. videoMetadata is dereferenced without a check, so
        // it must point to a complete block.
        if (managedVideoMetadata == null)
        {
            // In this case nothing is read from videoMetadata.
            result = 1;
        }
        else
        {
            // Enum fields are cast straight from the stored int, so a value with no named member
            // still comes across unchanged.
            managedVideoMetadata.decompressorType = (global::Obratia.Soa.CodeBook.DecompressorType)(*(int*)videoMetadata);
            managedVideoMetadata.bufferType = (global::Obratia.Soa.CodeBook.BufferType)(*(int*)((nint)videoMetadata + 4));
            // Unsigned fields reinterpret the int bits with no range check, so a stored -1 arrives
            // as 4294967295.
            managedVideoMetadata.subType = (global::System.UInt32)(*(int*)((nint)videoMetadata + 8));
            managedVideoMetadata.bitRate = (global::System.UInt32)(*(int*)((nint)videoMetadata + 12));
            managedVideoMetadata.bitDepth = (global::System.UInt32)(*(int*)((nint)videoMetadata + 16));
            managedVideoMetadata.frameFieldMode = (global::Obratia.Soa.CodeBook.FrameFieldMode)(*(int*)((nint)videoMetadata + 20));
            // The frame rate is the only floating-point field and fills the 8 bytes at 24, which
            // is why width starts at 32.
            managedVideoMetadata.frameRate = *(double*)((nint)videoMetadata + 24);
            managedVideoMetadata.width = (global::System.UInt32)(*(int*)((nint)videoMetadata + 32));
            managedVideoMetadata.height = (global::System.UInt32)(*(int*)((nint)videoMetadata + 36));
            managedVideoMetadata.displayWidth = (global::System.UInt32)(*(int*)((nint)videoMetadata + 40));
            managedVideoMetadata.displayHeight = (global::System.UInt32)(*(int*)((nint)videoMetadata + 44));
            managedVideoMetadata.stride = (global::System.UInt32)(*(int*)((nint)videoMetadata + 48));
            result = 0;
        }

        return result;
    }

    /// <summary>
    /// Inverse of CopyToManagedVideoMetadata: writes the twelve managed fields to the same offsets.
    /// It leaves the fields at 56 and 64 as they were, so a block first prepared by
    /// ConstructVideoMetadata keeps zero there.
    /// </summary>
    internal static unsafe global::System.Int32 CopyFromManagedVideoMetadata(global::Obratia.Soa.CodeBook.ManagedVideoMetadata managedVideoMetadata, VideoMetadata* videoMetadata)
    {
        global::System.Int32 result;
        // A null source returns 1 and leaves the native block untouched.
        if (managedVideoMetadata == null)
        {
            result = 1;
        }
        else
        {
            *(int*)videoMetadata = (global::System.Int32)managedVideoMetadata.decompressorType;
            *(int*)((nint)videoMetadata + 4) = (global::System.Int32)managedVideoMetadata.bufferType;
            *(int*)((nint)videoMetadata + 8) = (global::System.Int32)managedVideoMetadata.subType;
            *(int*)((nint)videoMetadata + 12) = (global::System.Int32)managedVideoMetadata.bitRate;
            *(int*)((nint)videoMetadata + 16) = (global::System.Int32)managedVideoMetadata.bitDepth;
            *(int*)((nint)videoMetadata + 20) = (global::System.Int32)managedVideoMetadata.frameFieldMode;
            *(double*)((nint)videoMetadata + 24) = managedVideoMetadata.frameRate;
            *(int*)((nint)videoMetadata + 32) = (global::System.Int32)managedVideoMetadata.width;
            *(int*)((nint)videoMetadata + 36) = (global::System.Int32)managedVideoMetadata.height;
            *(int*)((nint)videoMetadata + 40) = (global::System.Int32)managedVideoMetadata.displayWidth;
            *(int*)((nint)videoMetadata + 44) = (global::System.Int32)managedVideoMetadata.displayHeight;
            *(int*)((nint)videoMetadata + 48) = (global::System.Int32)managedVideoMetadata.stride;
            // In the default unchecked context, unsigned values above Int32.MaxValue wrap when
            // cast to int. A bitRate of 3000000000 is stored as -1294967296 and reads back as
            // 3000000000 through CopyToManagedVideoMetadata.
            result = 0;
        }

        return result;
    }

    /// <summary>
    /// This double overload routes to msvcrt fabs, so abs on a double gives its magnitude instead
    /// of binding to the imported int abs.
    /// </summary>
    internal static global::System.Double abs(global::System.Double _X)
    {
        global::System.Double result = fabs(_X);
        return result;
    }

    /// <summary>
    /// Turns a channel's running totals into a mean square by dividing the double at 8 by the
    /// double at 16.
    /// </summary>
    internal static unsafe global::System.Int32 Bs1770ChannelGetMeanSquare(global::CBS1770Channel* channel, double* output)
    {
        global::System.Int32 result;
        // Bs1770ChannelInitialize sets the byte at 176 to 1. A channel that was never initialised
        // reports 0 and still returns success.
        if (*(byte*)((nint)channel + 176) == (sbyte)0)
        {
            *output = 0.00000000000000;
            result = 0;
        }
        else
        {
            // When the double at 16 is below 1, as it is right after Bs1770ChannelReset zeroes it,
            // the output is forced to 0 and -1 is returned. This lets an empty measurement be told
            // apart from a silent one.
            if (*(double*)((nint)channel + 16) < 1.00000000000000)
            {
                *output = 0.00000000000000;
                result = -1;
            }
            else
            {
                *output = *(double*)((nint)channel + 8) / *(double*)((nint)channel + 16);
                // Example: 2.5 at offset 8 divided by 5.0 at offset 16 gives 0.5.
                result = 0;
            }
        }

        return result;
    }

    /// <summary>
    /// Reports the peak in decibels relative to the reference at 168, as 20*log10(peak/reference).
    /// With a 16-bit depth the reference is 32768, so a peak of 16384 gives about -6.02, and a peak
    /// equal to the reference gives 0.
    /// </summary>
    internal static unsafe global::System.Int32 Bs1770ChannelGetPeakLevel(global::CBS1770Channel* channel, double* output)
    {
        *output = 20.00000000000000 * log10(*(double*)((nint)channel + 184) / *(double*)((nint)channel + 168));
        // The method returns 0 in every case. A peak of 0, as left by a hard reset, makes log10
        // return negative infinity, and that value is written to the output.
        global::System.Int32 result = 0;
        return result;
    }

    /// <summary>
    /// Prepares one channel. It sets the reference at 168 to half of 2 to the bit depth (16 bits
    /// gives 32768, 24 bits gives 8388608), loads both filter stages and sets the initialised flag
    /// at 176. It does not clear the sum, count or peak; Bs1770ChannelReset does that.
    /// </summary>
    internal static unsafe global::System.Int32 Bs1770ChannelInitialize(global::CBS1770Channel* channel, global::System.Byte BitDepth, double* PreFilterCoeffs, double* RLBFilterCoeffs)
    {
        *(double*)((nint)channel + 168) = 0.50000000000000 * pow(2.00000000000000, BitDepth);
        // The two filter stages start 72 bytes apart, at 24 and 96, which puts the reference right
        // after them at 168.
        Bs1770FilterInitialize((global::CBS1770Filter*)((nint)channel + 24), PreFilterCoeffs);
        // Each stage gets its own five-coefficient array. The values are copied into the filter,
        // so the arrays do not need to outlive this call.
        Bs1770FilterInitialize((global::CBS1770Filter*)((nint)channel + 96), RLBFilterCoeffs);
        *(sbyte*)((nint)channel + 176) = (sbyte)1;
        *(int*)((nint)channel + 180) = BitDepth / 8;
        // The bytes-per-sample value stored at 180 just above is BitDepth/8 with integer division:
        // 16 gives 2, 24 gives 3, and 20 gives 2.
        global::System.Int32 result = 0;
        return result;
    }

    /// <summary>
    /// A soft reset (bHardRest false) zeroes only the sum at 8 and the count at 16, keeping the
    /// filter history and the peak. A hard reset also clears both filter states and the peak at
    /// 184. The U1 marshalling gives the flag a one-byte native form.
    /// </summary>
    internal static unsafe global::System.Int32 Bs1770ChannelReset(global::CBS1770Channel* channel, [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)] global::System.Boolean bHardRest)
    {
        if (bHardRest)
        {
            // Only filter state is cleared here; the coefficients loaded by Bs1770FilterInitialize
            // stay.
            Bs1770FilterReset((global::CBS1770Filter*)((nint)channel + 24));
            Bs1770FilterReset((global::CBS1770Filter*)((nint)channel + 96));
            *(double*)((nint)channel + 184) = 0.00000000000000;
        }

        *(double*)((nint)channel + 8) = 0.00000000000000;
        *(double*)((nint)channel + 16) = 0.00000000000000;
        global::System.Int32 result = 0;
        return result;
    }

    /// <summary>
    /// Loads a biquad. coeffs[0] and coeffs[1] go to offsets 8 and 16 and act as the feedback terms
    /// in Bs1770FilterProcess; coeffs[2] to coeffs[4] go to 24, 32 and 40 as the feedforward terms.
    /// The three state values at 48, 56 and 64 are zeroed. The array must hold at least five
    /// doubles.
    /// </summary>
    internal static unsafe global::System.Int32 Bs1770FilterInitialize(global::CBS1770Filter* filter, double* coeffs)
    {
        *(double*)((nint)filter + 8) = *coeffs;
        *(double*)((nint)filter + 16) = *(double*)((nint)coeffs + 8);
        *(double*)((nint)filter + 24) = *(double*)((nint)coeffs + 16);
        *(double*)((nint)filter + 32) = *(double*)((nint)coeffs + 24);
        *(double*)((nint)filter + 40) = *(double*)((nint)coeffs + 32);
        *(double*)((nint)filter + 48) = 0.00000000000000;
        *(double*)((nint)filter + 56) = 0.00000000000000;
        *(double*)((nint)filter + 64) = 0.00000000000000;
        global::System.Int32 result = 0;
        return result;
    }

    /// <summary>
    /// Zeroes the three state values and keeps the coefficients, so the next sample is processed as
    /// if the input before it had been silence.
    /// </summary>
    internal static unsafe global::System.Int32 Bs1770FilterReset(global::CBS1770Filter* filter)
    {
        *(double*)((nint)filter + 48) = 0.00000000000000;
        *(double*)((nint)filter + 56) = 0.00000000000000;
        *(double*)((nint)filter + 64) = 0.00000000000000;
        global::System.Int32 result = 0;
        return result;
    }

    /// <summary>
    /// Runs one sample through a direct form II biquad: w = x - c0*w1 - c1*w2 is stored at 48, and
    /// the output is w*c2 + w1*c3 + w2*c4. Example with c0 = -0.5, c2 = 1, the other coefficients
    /// 0, and starting from rest: input 1 gives w = 1 and output 1; a following input 0 gives w =
    /// 0.5 and output 0.5.
    /// </summary>
    internal static unsafe global::System.Int32 Bs1770FilterProcess(global::CBS1770Filter* filter, global::System.Double InputSample, double* pOutputSample)
    {
        *(double*)((nint)filter + 48) = InputSample - *(double*)((nint)filter + 8) * *(double*)((nint)filter + 56) - *(double*)((nint)filter + 16) * *(double*)((nint)filter + 64);
        global::System.Int32 result;
        // The output is formed before the history shift that follows, so w1 and w2 here are still
        // the previous two values. The shift must copy 56 into 64 before overwriting 56, or the
        // older value would be lost.
        global::System.Double output = *(double*)((nint)filter + 48) * *(double*)((nint)filter + 24) + *(double*)((nint)filter + 56) * *(double*)((nint)filter + 32) + *(double*)((nint)filter + 64) * *(double*)((nint)filter + 40);
        *(double*)((nint)filter + 64) = *(double*)((nint)filter + 56);
        *(double*)((nint)filter + 56) = *(double*)((nint)filter + 48);
        *pOutputSample = output;
        result = 0;
        return result;
    }

    /// <summary>
    /// Sets up a meter with five channel slots. ChannelMap holds five one-based positions within
    /// each interleaved frame. A slot whose entry is 0 or greater than nChannels is disabled.
    /// </summary>
    internal static unsafe global::System.Int32 Bs1770MeterInitialize(global::CBS1770Meter* meter, global::System.Byte* ChannelMap, global::System.UInt16 nChannels, global::System.UInt32 frequency, global::System.Byte BitDepth)
    {
        // Example: with nChannels 2, the map {1, 2, 3, 0, 0} is stored as {1, 2, 0, 0, 0}, leaving
        // two active slots.
        for (global::System.Int32 channel = 0; channel < 5; channel = channel + 1)
        {
            if (*(byte*)((nint)ChannelMap + channel) > nChannels)
            {
                *(sbyte*)((nint)meter + 8 + channel) = (sbyte)0;
            }
            else
            {
                *(byte*)((nint)meter + 8 + channel) = *(byte*)((nint)ChannelMap + channel);
            }
        }

        // Only enabled slots are initialised. Each slot is a 192-byte channel block starting at
        // 24, so the five slots occupy bytes 24 to 983. The two shared five-double coefficient
        // arrays follow at 984 and 1024.
        for (global::System.Int32 channel = 0; channel < 5; channel = channel + 1)
        {
            if (*(byte*)((nint)meter + 8 + channel) != (sbyte)0)
            {
                // Every enabled channel reads the same pre-filter and RLB arrays held in the
                // meter, so those arrays must already hold their values when this runs.
                Bs1770ChannelInitialize((global::CBS1770Channel*)((nint)meter + 24 + channel * 192), BitDepth, (double*)((nint)meter + 984), (double*)((nint)meter + 1024));
            }
        }

        *(int*)((nint)meter + 1068) = BitDepth / 8;
        // Bs1770MeterProcess multiplies the one-based map entry by the bytes-per-sample value just
        // stored at 1068.
        global::System.Int32 result = 0;
        return result;
    }

    /// <summary>
    /// Resets every enabled slot with the same hard or soft choice; disabled slot blocks are not
    /// touched.
    /// </summary>
    internal static unsafe global::System.Int32 Bs1770MeterReset(global::CBS1770Meter* meter, [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)] global::System.Boolean bHardRest)
    {
        for (global::System.Int32 channel = 0; channel < 5; channel = channel + 1)
        {
            if (*(byte*)((nint)meter + 8 + channel) != (sbyte)0)
            {
                Bs1770ChannelReset((global::CBS1770Channel*)((nint)meter + 24 + channel * 192), bHardRest);
            }
        }

        global::System.Int32 result = 0;
        return result;
    }

    /// <summary>
    /// Takes one interleaved frame. For each enabled slot it locates that channel's sample inside
    /// pAudio and passes the channel block and the sample pointer to px.
    /// </summary>
    internal static unsafe global::System.Int32 Bs1770MeterProcess(global::CBS1770Meter* meter, global::System.Byte* pAudio)
    {
        for (global::System.Int32 channel = 0; channel < 5; channel = channel + 1)
        {
            if (*(byte*)((nint)meter + 8 + channel) != (sbyte)0)
            {
                // The byte offset is (map entry - 1) * bytes per sample. With 24-bit audio and a
                // map entry of 2, the sample starts 3 bytes into the frame.
                px((global::CBS1770Channel*)((nint)meter + 24 + channel * 192), (byte*)((nint)pAudio + (*(byte*)((nint)meter + 8 + channel) - 1) * *(int*)((nint)meter + 1068)));
            }
        }

        *(int*)((nint)meter + 1064) = *(int*)((nint)meter + 1064) + 1;
        // The int at 1064, incremented just above, grows by one per call no matter how many slots
        // are enabled.
        global::System.Int32 result = 0;
        return result;
    }

    /// <summary>
    /// Float wrapper over the double fabs. The argument is widened and the result narrowed back,
    /// which is exact for an absolute value.
    /// </summary>
    internal static global::System.Single fabsf(global::System.Single _X)
    {
        global::System.Single result = (global::System.Single)fabs(_X);
        return result;
    }

    /// <summary>
    /// Computes in double and rounds the result to float.
    /// </summary>
    internal static global::System.Single log10f(global::System.Single _X)
    {
        global::System.Single result = (global::System.Single)log10((global::System.Double)_X);
        return result;
    }

    /// <summary>
    /// With this overload, abs on a float stays float instead of binding to the int import.
    /// </summary>
    internal static global::System.Single abs(global::System.Single _X)
    {
        global::System.Single result = fabsf(_X);
        return result;
    }

    /// <summary>
    /// EbuR128MeterGetLoudness reaches this overload when it passes float values to log10.
    /// </summary>
    internal static global::System.Single log10(global::System.Single _X)
    {
        global::System.Single result = log10f(_X);
        return result;
    }

    /// <summary>
    /// Records the stream format, then hard-resets and initialises the channel meter embedded at
    /// offset 8. The block length at 922700 is sampleRate/10 (48000 gives 4800 frames, 44100 gives
    /// 4410). The frame size at 922704 is nChannels times bytes per sample, kept in one byte:
    /// stereo 16-bit gives 4 and six channels of 24-bit give 18, while products above 255 keep only
    /// their low 8 bits.
    /// </summary>
    internal static unsafe global::System.Int32 EbuR128MeterInitialize(global::CEBUR128Meter* meter, global::System.Byte* ChannelMap, global::System.UInt16 nChannels, global::System.UInt32 sampleRate, global::System.Byte BitDepth, global::System.Single relativeGate)
    {
        *(int*)((nint)meter + 1088) = (global::System.Int32)sampleRate;
        *(int*)((nint)meter + 1092) = BitDepth / 8;
        *(float*)((nint)meter + 2650712) = relativeGate;
        *(int*)((nint)meter + 922700) = (global::System.Int32)((global::System.UInt32)(*(int*)((nint)meter + 1088)) / 10u);
        *(sbyte*)((nint)meter + 922704) = (sbyte)(nChannels * *(int*)((nint)meter + 1092));
        // The hard reset acts on the slots enabled by the map already stored in the meter, before
        // Bs1770MeterInitialize writes the new map. It clears sums, counts, peaks and filter
        // history.
        Bs1770MeterReset((global::CBS1770Meter*)((nint)meter + 8), true);
        // Initialisation then loads the coefficients, which also zeroes filter state for each slot
        // the new map enables.
        Bs1770MeterInitialize((global::CBS1770Meter*)((nint)meter + 8), ChannelMap, nChannels, sampleRate, BitDepth);
        global::System.Int32 result = 0;
        return result;
    }

    /// <summary>
    /// Collects interleaved audio into fixed-length blocks. Each time the waiting frames plus the
    /// new ones reach the block length, the buffer at 1096 is topped up, resampled if the rate is
    /// not 48000, and passed to qx. Frames that do not complete a block wait for the next call.
    /// </summary>
    internal static unsafe global::System.Int32 EbuR128MeterWrite(global::CEBUR128Meter* meter, global::System.Byte* pAudio, global::System.UInt32 bufferSize)
    {
        global::System.UInt32 frameCount;
        global::System.Byte* source = pAudio;
        // Trailing bytes that do not make a whole frame are ignored: 1001 bytes with 4-byte frames
        // gives 250 frames. A stored frame size of 0 would make this integer division throw, so
        // EbuR128MeterInitialize has to run first.
        frameCount = bufferSize / *(byte*)((nint)meter + 922704);
        global::System.Int32 result;
        // The int at 922696 counts the frames already waiting in the block buffer. Example with
        // 4800-frame blocks, 1000 frames waiting and 10000 arriving: the first pass copies 3800,
        // the second copies a full 4800, and 1400 are left over.
        while (frameCount + (global::System.UInt32)(*(int*)((nint)meter + 922696)) >= (global::System.UInt32)(*(int*)((nint)meter + 922700)))
        {
            // Byte offset of the first free frame in the block buffer.
            global::System.UInt32 offset = (global::System.UInt32)(*(int*)((nint)meter + 922696) * *(byte*)((nint)meter + 922704));
            // Frames still needed to fill the block; the loop condition ensures that frameCount
            // covers them.
            global::System.UInt32 copyFrames = (global::System.UInt32)(*(int*)((nint)meter + 922700) - *(int*)((nint)meter + 922696));
            memcpy((void*)((nint)meter + 1096 + (global::System.Int32)offset), (void*)source, copyFrames * *(byte*)((nint)meter + 922704));
            frameCount = frameCount - copyFrames;
            source = (byte*)((nint)source + (global::System.Int32)(copyFrames * *(byte*)((nint)meter + 922704)));
            // Only 48000 Hz input skips resampling; every other rate goes through the fixed
            // stretch in EbuR128MeterResample.
            if (*(int*)((nint)meter + 1088) != 48000)
            {
                EbuR128MeterResample(meter);
            }

            // qx receives the block buffer with a length of block frames times frame size, where
            // block frames is rate/10.
            qx(meter, (byte*)((nint)meter + 1096), (global::System.UInt32)(*(int*)((nint)meter + 922700) * *(byte*)((nint)meter + 922704)));
            *(int*)((nint)meter + 922696) = 0;
        }

        // The leftover frames are appended after those already waiting, and the waiting count
        // grows by the same amount, so the next call continues the partial block. A bufferSize of
        // 0 copies nothing.
        memcpy((void*)((nint)meter + 1096 + *(int*)((nint)meter + 922696) * *(byte*)((nint)meter + 922704)), (void*)source, frameCount * *(byte*)((nint)meter + 922704));
        *(int*)((nint)meter + 922696) = *(int*)((nint)meter + 922696) + (global::System.Int32)frameCount;
        result = 0;
        return result;
    }

    /// <summary>
    /// Stretches the block buffer through the scratch area at 461896. Each step copies 11 frames
    /// and then copies the 11th of them once more, so the source advances 11 frames and the
    /// destination 12.
    /// </summary>
    internal static unsafe global::System.Int32 EbuR128MeterResample(global::CEBUR128Meter* meter)
    {
        global::System.Byte* destination, source;
        global::System.UInt32 step = 0u;
        source = (byte*)((nint)meter + 1096);
        destination = (byte*)((nint)meter + 461896);
        // The step count is fixed at 390, so every call reads 4290 frames and writes 4680,
        // whatever the stored sample rate.
        while (step < 390u)
        {
            memcpy((void*)destination, (void*)source, *(byte*)((nint)meter + 922704) * 11u);
            destination = (byte*)((nint)destination + *(byte*)((nint)meter + 922704) * 11);
            source = (byte*)((nint)source + *(byte*)((nint)meter + 922704) * 10);
            memcpy((void*)destination, (void*)source, *(byte*)((nint)meter + 922704));
            destination = (byte*)((nint)destination + *(byte*)((nint)meter + 922704));
            source = (byte*)((nint)source + *(byte*)((nint)meter + 922704));
            step = step + 1u;
        }

        // 4800 frames are copied back to the block buffer, one tenth of a second at 48000 Hz,
        // which is the length the Write loop uses when no resampling is needed. The scratch area
        // starts 460800 bytes after the block buffer.
        memcpy((void*)((nint)meter + 1096), (void*)((nint)meter + 461896), *(byte*)((nint)meter + 922704) * 4800u);
        global::System.Int32 result = 0;
        return result;
    }

    /// <summary>
    /// Computes a loudness from the float block powers at 922712, using the entry count at 922708.
    /// Each window averages four consecutive entries, windows advance by one entry, and each
    /// window's loudness is 10*log10(power) - 0.691.
    /// </summary>
    internal static unsafe global::System.Int32 EbuR128MeterGetLoudness(global::CEBUR128Meter* meter, global::System.Single gate, float* MeasuredLoudness)
    {
        global::System.Single blockPower;
        global::System.Int32 blockCount;
        global::System.Double powerSum = 0.00000000000000;
        global::System.Single blockLoudness;
        global::System.Int32 result;
        blockCount = 0;
        // The test block + 3 < count yields count - 3 windows: with 6 entries, windows start at 0,
        // 1 and 2, and fewer than four entries give none.
        for (global::System.UInt32 block = 0u; block + 3u < (global::System.UInt32)(*(int*)((nint)meter + 922708)); block = block + 1u)
        {
            blockPower = 0.00000000000000f;
            for (global::System.UInt32 part = 0u; part < 4u; part = part + 1u)
            {
                // Entries are floats 4 bytes apart. Each one is added in double and the running
                // sum is narrowed back to float.
                blockPower = (global::System.Single)((global::System.Double)blockPower + (*(float*)((nint)meter + 922712 + (global::System.Int32)((block + part) * 4u))));
            }

            blockPower = (global::System.Single)(blockPower / 4.00000000000000);
            // Because blockPower is a float, this calls the float log10 overload. A window with
            // power 1.0 measures -0.691, and one with power 0.1 measures -10.691.
            blockLoudness = (global::System.Single)(10.00000000000000 * log10(blockPower) - 0.6909999847412109);
            // A gate of zero or above admits every window. A negative gate admits only windows
            // strictly louder than it: a gate of -70 drops a window at -75 and keeps one at -20.
            if (gate >= 0.00000000000000 || (global::System.Double)blockLoudness > (global::System.Double)gate)
            {
                // Admitted windows contribute raw power rather than loudness, so the result is the
                // loudness of the mean power, not the mean of loudness values.
                powerSum = powerSum + blockPower;
                blockCount = blockCount + 1;
            }
        }

        *MeasuredLoudness = (global::System.Single)(10.00000000000000 * log10((global::System.Single)((global::System.Double)(global::System.Single)powerSum / (global::System.Double)(global::System.Single)blockCount)) - 0.6909999847412109);
        // The final figure applies the same formula to the average of the admitted powers. Two
        // admitted windows with powers 1.0 and 0.1 average 0.55, which gives about -3.29 after the
        // offset. The method returns 0 in every case.
        result = 0;
        return result;
    }
}

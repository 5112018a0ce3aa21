/*
 * Holds the managed side of a video codec layer: frame metadata, data buffers, wrappers around
 * native codec handles, and the integer enums for types and options. Frame data travels in either
 * ManagedDataBuffer (managed byte arrays) or NativeDataBuffer (native pointers plus sizes). Both
 * share BaseDataBuffer's fields, and both constructors set flags to ColorSpace709. Decompressor,
 * Compressor, Filter and Analyzer each keep one IntPtr and release it by passing it to the
 * matching Module1 destroy call.
 */
using System;


namespace Obratia.Soa.CodeBook
{
    public class ManagedVideoMetadata
    {
        public DecompressorType decompressorType;
        public BufferType       bufferType;
        public UInt32			subType;
        public UInt32			bitRate;
        public UInt32			bitDepth;
        public FrameFieldMode	frameFieldMode;
        public double			frameRate;
        public UInt32			width;
        public UInt32			height;
        public UInt32			displayWidth;
        public UInt32			displayHeight;
        public UInt32			stride;
    }
    /// <summary>
    /// Shared by both buffer kinds; strides, widths, heighths and operationResults are left null by
    /// every constructor shown.
    /// </summary>
    public class BaseDataBuffer
    {
        public IntPtr context;
        public BufferType type;
        public BufferFlags flags;
        public UInt32[] strides;
        public UInt32[] widths;
        public UInt32[] heighths;
        public double[] operationResults;
    }

    public class ManagedDataBuffer : BaseDataBuffer
    {

        /// <summary>
        /// Stored as the caller's array reference, so later changes by the caller are seen through
        /// this buffer.
        /// </summary>
        public byte[][] buffers;

        /// <summary>
        /// Starts with ColorSpace709 rather than DefaultBufferFlags (0); callers wanting other bits
        /// must set flags afterwards.
        /// </summary>
        public ManagedDataBuffer(BufferType type, byte[][] buffers)
        {
            this.type = type;
            this.buffers = buffers;
            flags = BufferFlags.ColorSpace709;
        }
    }

    public class NativeDataBuffer : BaseDataBuffer
    {

        /// <summary>
        /// Kept beside bufferSizes with no length check, so matching entries by index is up to the
        /// caller.
        /// </summary>
        public IntPtr[] buffers;
        public UInt32[] bufferSizes;

        public NativeDataBuffer(BufferType type, IntPtr[] buffers, UInt32[] bufferSizes)
        {
            this.type = type;
            this.buffers = buffers;
            this.bufferSizes = bufferSizes;
            flags = BufferFlags.ColorSpace709;
        }

        /// <summary>
        /// Leaves both arrays null for the caller to fill in later.
        /// </summary>
        public NativeDataBuffer(BufferType type)
        {
            this.type = type;
            flags = BufferFlags.ColorSpace709;
            buffers = null;
            bufferSizes = null;
        }
    }

    public class Decompressor
    {
        private IntPtr decompressor;
        /// <summary>
        /// Private, so code outside the class cannot build one from a raw pointer through this
        /// constructor.
        /// </summary>
        private Decompressor(IntPtr decompressor)
        {
            this.decompressor = decompressor;
        }

        /// <summary>
        /// Casts the stored pointer to void* for the native call and returns that call's result as
        /// an int; the field is left unchanged.
        /// </summary>
        public unsafe int Destroy()
        {
            int ret = (int)Module1.DestroyDecompressor((void*)decompressor);
            return ret;
        }
    }

    public class Compressor
    {
        private IntPtr compressor;

        private Compressor(IntPtr compressor)
        {
            this.compressor = compressor;
        }

        public unsafe int Destroy()
        {
            int ret = (int)Module1.DestroyCompressor((void*)compressor);
            return ret;
        }
    }

    public class Filter
    {
        private IntPtr filter;

        private Filter(IntPtr filter)
        {
            this.filter = filter;
        }

        public unsafe int Destroy()
        {
            int ret = (int)Module1.DestroyFilter((void*)filter);
            return ret;
        }
    }

    public class Analyzer
    {
        private IntPtr analyzer;

        private Analyzer(IntPtr analyzer)
        {
            this.analyzer = analyzer;
        }

        public unsafe int Destroy()
        {
            int ret = (int)Module1.DestroyAnalyzer((void*)analyzer);
            return ret;
        }
    }

    public enum AnalyzerOptions : int
    {
        DefaultOptions = 0
    };

    public enum AnalyzerType : int
    {
        AnalyzerFilter = 0
    };

    /// <summary>
    /// Values are separate bits and can be combined, for example ColorSpace709 | TenBit gives 5;
    /// DefaultBufferFlags is the empty set.
    /// </summary>
    public enum BufferFlags : int
    {
        TenBit = 0x00000004,
        BottomUp = 0x00000002,
        ColorSpace709 = 0x00000001,
        DefaultBufferFlags = 0x00000000
    };

    /// <summary>
    /// Each member carries a fixed 32-bit code instead of a running index, so values must match
    /// those used on the native side.
    /// </summary>
    public enum BufferType : int
    {
        Raw420PlanarYpCbCr8	= 0x59563132,
        Raw411PlanarYpCbCr8	= 0x79763132,
        Raw422PlanarYpCbCr16	= 0x59563332,
        Raw422PlanarYpCbCr8		= 0x59563136,
        Raw422YpCbCr10			= 0x76323130,
        Raw422CbYpCr8			= 0x32767579,
        Raw422YpCbCr8			= 0x79757632,
        Raw420YpCrCb8			= 0x79343230,
        Raw444BGRA				= 0x42475241,
        Raw444BGR				= 0x62677220,
        Raw444RGBA				= 0x72676261,
        Raw444RGB				= 0x72617720,
        Coefficient411PlanarYpCbCr	= 0x34313138,
        Coefficient420PlanarYpCbCr	= 0x34323038,
        Coefficient422PlanarYpCbCr	= 0x34323238,
        UncompressedData			= 0x75636D70,
        CompressedData				= 0x636D7072,
        FlipFactoryAncillaryData	= 0x6666616E,
        CodeBookAncillaryData		= 0x6362616E,
        cbRaw444Normalized			= 0x6E6F726D
    };

    public enum CompressorOptions : int
    {
        DefaultOptions = 0,
        SecondFrameInPair = 1
    };

    public enum CompressorType : int
    {
        Mpeg2LongGop = 6,
        Jpeg2000 = 5,
        DvcSD = 4,
        Jpeg = 3,
        ProRes = 2,
        DvcProHD = 1,
        DnxHD = 0
    };

    public enum DataBufferOptions : int
    {
        MemoryMapped = 0x00000001,
        DefaultDataBufferOptions = 0
    };

    /// <summary>
    /// Option values are single bits apart from DefaultOptions, so HalfSize | SingleField gives 3
    /// and TimeOperation | QuarterSize gives 0x14.
    /// </summary>
    public enum DecompressorOptions : int
    {
        DefaultOptions = 0,
        DisplayNonFatalDecodingOperations = 0x00000020,
        TimeOperation = 0x00000010,
        QuarterSize = 0x00000004,
        HalfSize = 0x00000002,
        SingleField = 0x00000001
    };

    /// <summary>
    /// Shares names with CompressorType but not numbers, for example Jpeg is 6 here and 3 there, so
    /// values cannot be cast between the two enums.
    /// </summary>
    public enum DecompressorType : int
    {
        Null = 7,
        Jpeg = 6,
        DvcSD = 5,
        Mpeg2LongGop = 4,
        Mpeg2IFrame = 3,
        ProRes = 2,
        DvcProHD = 1,
        DnxHD = 0
    };

    public enum FilterOptions : int
    {
        DefaultOptions = 0,
        LuminanceOnly = 1
    };

    public enum FilterType : int
    {
        DeinterlaceFilter = 0
    };

    public enum FrameFieldMode : int
    {
        LowerFieldFirstFrame = 2,
        UpperFieldFirstFrame = 1,
        ProgressiveFrame = 0
    };

    /// <summary>
    /// Returns the base type, so a handler may supply either a managed or a native buffer.
    /// </summary>
    public delegate BaseDataBuffer RequestBufferDelegate();
}

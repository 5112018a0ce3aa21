using System;
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace Obratia.Episode.QuickTime
{
    /// <summary>
    /// OSStatus, typically used as a function status return value. Positive values represent errors. 
    /// Negative values represent warnings or informational results. 
    /// A result of 0 or noErr indicates success.
    /// </summary>
    public enum OSStatus : int
    {
        noErr = 0
    }

    /// <summary>
    /// A signed 16-bit integer type used internally 
    /// by some older API's as a function return value.
    /// Use the OSStatus return value instead for most functions. 
    /// A value of 0 (noErr) indicates a successful result. 
    /// A non-zero value indicates an error.
    /// </summary>
    public enum OSErr : short
    {
        noErr = 0
    }

    ///<summary>
    /// This represents an unsigned 32-bit.
    /// A four-character sequence that you can use as an application file type.
    /// You apply four-character sequences for four-character codes (4CCs), creator codes, and other areas.
    ///</summary>
    public enum OSType : uint
    {
        /// <summary>
        /// Zero marks no type.
        /// </summary>
        Zero = 0,
        appl = 0x6170706c,
        TVOD = 0x54564f44,
        alis = 0x616c6973,

        /// <summary>
        /// VideoMediaType, SoundMediaType and TimeCodeMediaType share their values with vide, soun
        /// and tmcd, so ToString on either name may give back the other.
        /// </summary>
        vide = 0x76696465,
        VideoMediaType = 0x76696465,
        soun = 0x736f756e,
        SoundMediaType = 0x736f756e,
        tmcd = 0x746d6364,
        TimeCodeMediaType = 0x746D6364,
        imdc = 0x696D6463,

        TELE = 0x54454C45,

        /// <summary>
        /// Each value packs four ASCII characters big-endian into a uint, with the first character
        /// in the high byte.
        /// </summary>
        BGRA = 0x42475241, // kCVVideoImageType_RGB32 = 0x42475241,

        /// <summary>
        /// Its low byte is 0x20, a space, which counts as one of the four characters.
        /// </summary>
        MovieImportType = 0x65617420,
        StandardCompressionType = (uint)StandardCompression.Type,
        StandardCompressionSubType_Video = (uint)StandardCompression.SubType,
        StandardCompressionSubType_Audio = (uint)StandardCompression.SubTypeAudio,
        SettingInfo_Flags = 0x70726566, // 'pref'
        TIFO = 0x5449464F
    }

    #region QTTime

    /// <summary>
    /// Pack = 1 puts TimeBase straight after the 12 bytes of Value and TimeScale, with no padding
    /// before the pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TimeRecord
    {
        public Int64 Value; //Specifies the value of the time.
        public int TimeScale; //Specifies the time scale.
        public nint TimeBase;
    }

    //Timecode definition flags.
    [Flags]
    public enum TimeCodeFlags : int
    {
        DropFrame = (1 << 0),
        Midnight = (1 << 1),
        Negative = (1 << 2),
        Counter = (1 << 3)
    }

    //Timecode frame definition record.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TimeCodeDef
    {
        public TimeCodeFlags Flags; //Flags further specifying the timecode characteristics.
        public int TimeScale; //Time base(s) at which the timecode advances.
        public int FrameDuration; // Length in timecode ticks of one frame.
        /// <summary>
        /// At 30 frames per second with drop-frame in Flags, this still holds 30, as the nominal
        /// count, not the true rate.
        /// </summary>
        public byte NumberOfFrames; //Frame count for the nominal framing convention in use.
        public byte Padding; //255 space indicating no padding
    }

    //Timecode sample data.
    [StructLayout(LayoutKind.Explicit)]
    public struct TimeCodeRecord
    {
        /// <summary>
        /// Counter and the four byte fields share the same four bytes, so writing one view
        /// overwrites the other.
        /// </summary>
        [FieldOffset(0)]
        public int Counter; //found zero time when it's not valid structure.

        /// <summary>
        /// Hours is the lowest byte of Counter on a little-endian machine, so Counter is 0 exactly
        /// when all four fields are 0.
        /// </summary>
        [FieldOffset(0)]
        public byte Hours; // Hours
        [FieldOffset(1)]
        public byte Minutes; // Minutes within the hour
        [FieldOffset(2)]
        public byte Seconds; // Seconds within the minute
        [FieldOffset(3)]
        public byte Frames; // Frames within the second
    }


    //Media sample timecode media description extension
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TimeCodeDescription
    {
        /// <summary>
        /// Size counts the whole description as the framework sees it, so it must be set by the
        /// caller; Marshal.SizeOf does not fill it in.
        /// </summary>
        public int Size; /* total size of ImageDescription, including extra data, ie. size = sizeof(ImageDescription) + idSize + extra data size */
        public OSType Format; /* (formerly CodecType) what kind of codec compressed this data */
        public int Reserved1; /* reserved for apple use */
        public short Reserved2; /* reserved for 8byte alignment */
        public short DataRefIndex; /* reserved for apple use */
        public int Flags; /* what is the type of information in sampledata */
        /// <summary>
        /// The definition is embedded inline, and with Pack = 1 it adds 14 bytes (three 4-byte
        /// fields and two bytes).
        /// </summary>
        public TimeCodeDef Definition;
        public int SourceReference;
    }

    /// <summary>
    /// Movie sample reference record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SampleReference64Record 
    {
        /// <summary>
        /// With Pack = 1 the record is 22 bytes (8 + 4 + 4 + 4 + 2), and arrays of it are read at
        /// that stride.
        /// </summary>
        public Int64 Offset;			   	// 64-bit offset to the sample's data
        public UInt32 Size;						// size of the sample's data
        public Int32 DurationPerSample;		// duration of each sample
        public UInt32 NumberOfSamples;			// number of samples with the animation specified above
        public Int16 SampleFlags;				// decode flags (if any)
    }

    /// <summary>
    /// Pixel aspect ratio image description extension
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PixelAspectRatioImageDescriptionExtension
    {
        public Int32 HorizontalSpacing;/* relative width of a pixel*/
        public Int32 VerticalSpacing; /* relative height of a pixel*/
    };

    /// <summary>
    /// Media sample ImageDescription.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SampleDescription
    {
        /// <summary>
        /// These five fields are the shared header that opens every sample description;
        /// SoundDescription and TimeCodeDescription repeat them field for field, so a pointer to
        /// either can be read as this struct.
        /// </summary>
        public int Size; // total size of ImageDescription, including extra data, ie. size = sizeof(ImageDescription) + idSize + extra data size
        public OSType Format; // (formerly CodecType) what kind of codec compressed this data
        public int Reserved1; // reserved for apple use
        public short Reserved2; // reserved for 8byte alignment
        public short DataRefIndex; // reserved for apple use
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SoundDescription
    {
        public int Size;
        public OSType Format;
        public int Reserved1;
        public short Reserved2;
        public short DataRefIndex;

        public short Version; /* SoundDescription version */
        public short RevisionLevel; /* Changes depending upon compression method */
        public OSType Vendor; /* Sound Compresssor Vender or 'appl' */
        public short Channels; /* Number of channels: 1 = mono, 2 = stereo */
        public short SampleSize; /* Bits per sample: 8 or 16 bits */
        public short CompressionID; /* cmpNone for no compression */
        public short PacketSize; /* pad to 4 byte alignment*/
        /// <summary>
        /// UnsignedFixed is 16.16 fixed point, so 48000 Hz is stored as 48000 &lt;&lt; 16.
        /// </summary>
        public UnsignedFixed SampleRate; /* The sample rate of the original Sound: FixedType */

        /* sound description extensions that we added */
        public int SamplePerPacket; /* Samples per packet */
        public int BytesPerPacket; /* Bytes per packet */
        public int BytesPerFrame; /* Bytes per frame */
        public int BytesPerSample; /* Bytes per sample */
    }




    #endregion

    #region QTNewMovieProperty

    /// <summary>
    /// The fields are private and never set here, so an element only carries what the runtime
    /// places in it, such as its default of all zeros.
    /// </summary>
    public struct QTNewMoviePropertyElement
    {
        private QTPropertyClass property;
        private QTPropertyIdentifier identifier;
        private uint size;
        private nint value; 
        private OSStatus status;
    }

    public enum QTPropertyClass : uint
    {
        Visual = 0x76697375, //kQTPropertyClass_Visual
        MetadataItem = 0x6D646974, //kQTPropertyClass_MetaDataItem
        SCAudio = 0x73636461 //kQTPropertyClass_SCAudio
    }

    public enum QTPropertyIdentifier : uint
    {
        Value = 0x76616C75, //kQTPropertyClass_value
        Locale = 0x6C6F6320, //kQTPropertyClass_Locale
        ApertureMode = 0x61706D64, //kQTPropertyClass_ApertureMode
        SCAudioFormatFlags = (uint)SCAudioPropertyIdentifier.BasicDescription,
        SCAudioCompressionMagicCookie = (uint)SCAudioPropertyIdentifier.MagicCookie,
        SCAudioAllowableCodecTypes = (uint)SCAudioPropertyIdentifier.ClientRestrictedCompressionFormatList
    }

    public enum QTPropertyValueType : uint
    {
        CFTypeRef = 0x63667479,  //kQTPropertyValueType_CFTypeRef   = "cfty",
        QDPicture = 0x70696374, //kQTPropertyValueType_QDPicture  = "pict",
        TextHandle = 0x74657874,//kQTPropertyValueType_TEXTHandle = "text",
        Handle = 0x686E646C, //kQTPropertyValueType_Handle     = "hndl",
        QTAtomContainer = 0x71746174,//kQTPropertyValueType_QTAtomContainer = "qtat",
        UserData = 0x75646174 //kQTPropertyValueType_UserData   = "udat",
    }

	public enum QTMetaDataKeyFormat : uint
	{
		Wildcard = 0x00000000,
		Common = 0x636F6D6E,
		QuickTime = 0x6D647461,
		UserData = 0x75647461
	}

	public enum QTMetaDataStorageFormat : uint
	{
		Wildcard = 0x00000000,
		QuickTime = 0x6d647461,
		UserData = 0x75647461,
	}

	public enum QTMetaDataType : uint
	{
		Binary = 0x00000000,
		UTF8 = 0x00000001,
		UTF16BE = 0x00000002
	}

	public enum QTPathStyle : int
	{
		NativeDefault = -1,
		POSIX = 0,
		HFS = 1,
		Windows = 2,
	}
	#endregion

	#region QTAudioProperties

	/// <summary>
	/// 64 floats are laid out flat, channel by channel, so Channels * Bands must not exceed 64, for
	/// example 2 channels of 32 bands.
	/// </summary>
	public unsafe struct QTAudioFrequencyLevels
	{
		public UInt32 Channels;
		public UInt32 Bands;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
		public float[] Levels;	// [channel][frequency band];
	}

	public enum QTAudioMeter : uint
	{
		MonoMix = 0x6D6F6D78, // kQTAudioMeter_MonoMix     = 'momx',
		StereoMix = 0x73746D78, //kQTAudioMeter_StereoMix   = 'stmx',
		DeviceMix = 0x64636C79, //kQTAudioMeter_DeviceMix   = 'dcly'
	}

	/// <summary>
	/// QTAudioVolumeLevels is defined in QuickTimeMLE.h.  It holds an array of floats.
	/// It is used by the callback that obtains the volumes.
	/// </summary>
	public struct QTAudioVolumeLevels
	{
		public UInt32 Channels;
		/// <summary>
		/// The array is always marshalled as exactly 8 floats, and only the first Channels of them
		/// hold levels.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public float[] Levels; //[kQTMaxChannels];

	}
	#endregion
}

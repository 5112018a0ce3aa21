using System;
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace Obratia.Episode.QuickTime
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Wide
    {
        /// <summary>
        /// Lo comes first so the 64-bit value is laid out little-endian, as Hi * 2^32 + Lo.
        /// </summary>
        public UInt32 Lo;
        public Int32 Hi; 
    }

	[Flags]
    public enum SCSettingPropertyIdentifier : long
    {
        /// <summary>
        /// Bit 0 is never used; the flags start at bit 1.
        /// </summary>
        scListEveryCodec = (1L << 1),	   // use every codec
        scAllowZeroFrameRate = (1L << 2),	   // allow a user frame rate of zero
        scAllowZeroKeyFrameRate = (1L << 3),	   // allow a user key frame rate of zero
        scShowBestDepth = (1L << 4),	   // show the depth popup
        scUseMovableModal = (1L << 5),	   // use the new movable modal compression dialog
        scDisableFrameRateItem = (1L << 6),	   // for internal use only
        scShowDataRateAsKilobits = (1L << 7),	   // for internal use only
        scAllowEncodingWithCompressionSession = (1L << 8),	   // for internal use only
        scDisableFrameReorderingItem = (1L << 9),	   // for internal use only
        scDisableMultiPassEncodingItem = (1L << 10)   // for internal use only
    }

    public enum StandardCompression : uint
    {
        // 'scdi'
        Type = 0x73636469,
        // 'imag'
        SubType = 0x696D6167, 
        // 'subt', 'soun'
        SubTypeSound = 0x736f756e,
        // 'subt', 'audi'
        SubTypeAudio = 0x61756469
    }

    public enum SCAudioPropertyIdentifier : uint
    {
        AvailableCompressionFormatList = 0x61636623, // 'acf#'
        ClientRestrictedCompressionFormatList = 0x63726623, // 'crf#'
        ClientRestrictedChannelLayoutTagList = 0x63726C23, // 'crl#'
        BasicDescription = 0x6F736264, // 'osbd'
        MagicCookie = 0x6B756B69 // 'kuki'
    }

    [Flags]
    public enum QTSampleTableAttribute : uint
    {
        /// <summary>
        /// This is 0, so a HasFlag test on it is always true; compare the value for equality
        /// instead.
        /// </summary>
        AnyAttributeChange = 0, //kQTSampleTableChanged_AnyAttributeChange
        DiscontiguousData = (1 << 0), //kQTSampleTableChanged_DiscontiguousData
        DataSizePerSampleChange = (1 << 1), //kQTSampleTableChanged_DataSizePerSample
        DecodeDurationChange = (1 << 2), //kQTSampleTableChanged_DecodeDuration
        DisplayOffsetChange = (1 << 3), //kQTSampleTableChanged_DisplayOffset
        SampleDescriptionIDChange = (1 << 4), //kQTSampleTableChanged_SampleDescriptionID
        SampleFlagsChange = (1 << 5) //kQTSampleTableChanged_SampleFlagsChange
    }

	[Flags]
    public enum MovieTrackFlags
    {
        None = 0,
        MediaType = (1 << 0),
        Characteristic = (1 << 1), //kQTMediaCharacteristic_Audio
        EnabledOnly = (1 << 2)
    }

    public enum Volume : short
    {
        Silent, //kQTVolumeParameter_Silent
        /// <summary>
        /// 0x0100 is 1.0 in 8.8 fixed point, and Silent is 0.
        /// </summary>
        Full = 0x0100 //kQTVolumeParameter_Full
    }


    public enum QTApertureMode : uint
    {
        Classic = 0x636C6173, //kQTApertureMode_Classic...DON'T SUPPORT THIS.
        Clean = 0x636C6561, //kQTApertureMode_Clean
        Production = 0x70726F64, //kQTApertureMode_Production
        Encoded = 0x656E636F //kQTApertureMode_Encoded
    }


	[Flags]
	public enum NewMovieControllerFlags : uint
	{
		None = 0U,
		TopLeftMovie = 1U << 0,
		ScaleMovieToFit = 1U << 1,
		WithBadge = 1U << 2,
		NotVisible = 1U << 3,
		WithFrame = 1U << 4,
	}

	[Flags]
	public enum NewMovieFlags : short
	{
		Active = 1 << 0,
		DontResolveDataRefs = 1 << 1,
		DontAskUnresolvedDataRefs = 1 << 2
	}

	[Flags]
	public enum PlaybackHints : int
	{
		None = 0,
		/// <summary>
		/// These are single bits far apart, so they can be ORed with other hint bits and not
		/// collide.
		/// </summary>
		HighQuality = 1 << 8,
		SingleField = 1 << 20
	}

	[Flags]
	public enum PreloadFlags : int
	{
		None = 0,
		Always = 1 << 0,
		OnlyIfEnabled = 1 << 1
	}

	public enum QTFrameFields : byte
	{
		Progressive = 1,
		Interlaced = 2
	}

	public enum QTFieldDetail : byte
	{
		Unknown = 0,
		TemporalUpperFirst = 1,
		/// <summary>
		/// These codes are not contiguous, so do not test them as a range.
		/// </summary>
		TemporalLowerFirst = 6,
		SpatialUpperFirst = 9,
		SpatialLowerFirst = 14
	}
}

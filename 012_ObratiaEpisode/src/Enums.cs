namespace Obratia.Episode
{

    /// <summary>
    ///   Current state of the EpisodeEngine object
    /// </summary>
    public enum EngineState
    {
        /// <summary>
        ///   The instance is idle (not ready to preview or encode)
        /// </summary>
        Idle = 0,
        /// <summary>
        ///   The instance is active (ready to preview or encode)
        /// </summary>        
        Active = 1,
        /// <summary>
        ///   The instance is paused (not currently encoding)
        /// </summary>        
        Paused = 2,
        /// <summary>
        ///   The instance encoding failed
        /// </summary>
        Failed = 3,
        /// <summary>
        ///   The instance encoding completed
        /// </summary>
        Complete = 4
    }

    /// <summary>
    ///   Current state of the product license
    /// </summary>
    public enum EngineProductLicense
    {
        /// <summary>
        ///   Standard license without mobile profiles
        /// </summary>
        Standard = 14,
        /// <summary>
        ///   Standard license with mobile profiles
        /// </summary>
        StandardWithMobilePackage = 14+128,
        /// <summary>
        ///   Standard license without HE-AAC audio codec
        /// </summary>
        StandardWithoutHEAAC = 15+112,
        /// <summary>
        ///   Pro license without mobile profiles
        /// </summary>
        Pro = 31+32,
        /// <summary>
        ///   Pro license with mobile profiles
        /// </summary>
        ProWithMobilePackage = 31+32+128
    }
    
    /// <summary>
    /// The representation of the state of Episode Pro for preview. 
    /// For the most detailed information, use the State property.
    /// </summary>
    public enum PreviewMode
    {
        /// <summary>
        /// Normal operation before applying audio or video filters. The player is rendering the source without processing.
        /// </summary>
        Import = 0,
        /// <summary>
        /// All audio and video filtering is applied. The player is rendering the final product.
        /// </summary>
        Filter = 1,
        /// <summary>
        /// The player is rendering the video filter output on the left and the source video on the right. There is no effect on the audio.
        /// </summary>
        FilterLeft = 2,
        /// <summary>
        /// The player is rendering the source video on the left and the processed video on the right.There is no effect on the audio.
        /// </summary>
        FilterRight = 3,
        /// <summary>
        /// Only the audio filters are applied.
        /// </summary>
        FilterOff = 4,
        /// <summary>
        /// The player is render ing the encoded output in real time. This is only enabled while encoding.
        /// </summary>
        Encode = 5
    }
}

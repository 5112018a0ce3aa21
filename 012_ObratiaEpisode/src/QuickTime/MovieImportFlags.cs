using System;
using System.Linq;

namespace Obratia.Episode.QuickTime
{
    /// <summary>
    /// Some of these bits are set by the callee as output, such as UsedMultipleTracks and
    /// NeedsIdles; read them back after the call instead of treating them only as input.
    /// </summary>
    [Flags]
    public enum MovieImportFlags : int
    {
        None = 0,
        CreateTrack = 1 << 0, /* if importing to new movie, create hint/video/sound track*/
        InParallel = 1 << 1, /* add track to destination in parallel, not serially*/
        MustUseTrack = 1 << 2, /* user wants to use track param, even if material is fragmented */
        UsedMultipleTracks = 1 << 3, /* Output parameter, if imported data must use multiple tracks */
        WithIdle = 1 << 4, /* client will call MovieImportIdle from his own idle loop*/
        NeedsIdles = 1 << 5, /* Some data (such as Burst SDP) requires idles for transmission. Value is output parameter. */
        Complete = 1 << 6, /* added import flag to tell callers the import is complete now*/
    }
}

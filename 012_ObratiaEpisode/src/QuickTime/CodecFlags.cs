/*
 * Combinable bit flags in a 16-bit field.
 */
using System;

namespace Obratia.Episode.QuickTime
{
    [Flags]
    public enum CodecFlags : ushort
    {
        None = 0,
        NoScreenUpdate = 1 << 3,
        DontOffscreen = 1 << 5,
        OnlyScreenUpdate = 1 << 8,
        DontUseNewImageBuffer = 1 << 10,
        InterlaceUpdate = 1 << 11,
        CatchUpDiff = 1 << 12,
        UsedNewImageBuffer = 1 << 14,
        /// <summary>
        /// 1 &lt;&lt; 15 is 0x8000, the top bit, which still fits the ushort backing type.
        /// </summary>
        UsedImageBuffer = 1 << 15,
    };
}

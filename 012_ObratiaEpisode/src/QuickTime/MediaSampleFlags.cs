/*
 * Per-sample flags in an unsigned 32-bit value; None, zero, sets no bit.
 */
using System;

namespace Obratia.Episode.QuickTime
{
    [Flags]
    public enum MediaSampleFlags : uint // unsigned long
    {
        None = 0,
        NotSync = 1 << 0
    }
}

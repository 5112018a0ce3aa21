/*
 * Bit flags on an unsigned 32-bit field; None, zero, sets neither bit.
 */
using System;

namespace Obratia.Episode.QuickTime
{
    [Flags]
    public enum DataRefAttributes : UInt32
    {
        None = 0,
        SelfReference = 1 << 0,
        WasNotResolved = 1 << 1
    }
}

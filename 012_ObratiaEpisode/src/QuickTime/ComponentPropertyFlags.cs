/*
 * Two combinable 32-bit flag bits, 0x20 and 0x40; no zero-valued member is defined.
 */
using System;

namespace Obratia.Episode.QuickTime
{
    [Flags]
    public enum ComponentPropertyFlags : UInt32
    {
        ValueMustBeReleased = 1 << 5,
        ValueIsCFTypeRef = 1 << 6,
    }
}

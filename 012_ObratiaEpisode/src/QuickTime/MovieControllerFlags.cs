/*
 * Combinable 32-bit flags using the six lowest bits, 0x01 to 0x20; with no zero member, no flags
 * is 0 cast to the type.
 */
using System;

namespace Obratia.Episode.QuickTime
{
    [Flags]
    public enum MovieControllerFlags : UInt32
    {
        SuppressMovieFrame = (1 << 0),
        SuppressStepButtons = (1 << 1),
        SuppressSpeakerButton = (1 << 2),
        UseWindowPalette = (1 << 3),
        DontInvalidate = (1 << 4),
        UseCustomButton = (1 << 5),
    }
}

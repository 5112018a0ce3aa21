/*
 * Holds a clean-aperture rectangle as four rationals: width, height, horizontal offset and
 * vertical offset. Each is a numerator and denominator pair of 32-bit integers, packed with no
 * padding into 32 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Obratia.Episode.QuickTime
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CleanApertureImageDescriptionExtension
    {
        public Int32 WidthNumerator;
        public Int32 WidthDenominator;
        public Int32 HeightNumerator;
        public Int32 HeightDenominator;
        public Int32 HorizontalOffsetNumerator;
        public Int32 HorizontalOffsetDenominator;
        public Int32 VerticalOffsetNumerator;
        public Int32 VerticalOffsetDenominator;
    }
}

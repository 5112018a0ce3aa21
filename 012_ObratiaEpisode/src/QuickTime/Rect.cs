using System;
using System.Runtime.InteropServices;

namespace Obratia.Episode.QuickTime
{
    /// <summary>
    /// QuickDraw rectangle: four shorts in the order top, left, bottom, right.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Rect
    {
        public Int16 Top;
        public Int16 Left;
        public Int16 Bottom;
        public Int16 Right;

        public Rect(short top, short left, short bottom, short right)
        {
            this.Top = top;
            this.Left = left;
            this.Bottom = bottom;
            this.Right = right;
        }
    }

    /// <summary>
    /// QuickDraw point: vertical first, then horizontal (4 bytes, as EventRecord lays it out).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Point
    {
        public Int16 V;
        public Int16 H;
    }
}

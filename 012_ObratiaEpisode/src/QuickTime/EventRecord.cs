/*
 * Lays out an event record at fixed byte offsets, so every field sits where the unmanaged side
 * expects it.
 */
using System;
using System.Runtime.InteropServices;

namespace Obratia.Episode.QuickTime
{
    [StructLayout(LayoutKind.Explicit)]
    public struct EventRecord
    {
        [FieldOffset(0)]
        public UInt16 Kind;
        [FieldOffset(2)]
        public UInt32 Message;
        [FieldOffset(6)]
        public UInt32 When;
        [FieldOffset(10)]
        public Point Where;

        /// <summary>
        /// Type starts at the same byte as Where, so both overlay one memory range, and writing
        /// either changes the other.
        /// </summary>
        [FieldOffset(10)]
        public OSType Type;
        [FieldOffset(14)]
        public UInt16 Modifiers;
    }
}

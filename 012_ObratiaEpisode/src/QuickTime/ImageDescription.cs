/*
 * Mirrors an unmanaged image description record field by field with no padding. Field order and
 * widths must stay as declared for the unmanaged side to read it correctly.
 */
using System;
using System.Runtime.InteropServices;

namespace Obratia.Episode.QuickTime
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct ImageDescription
    {
        public Int32 Size;
        public OSType CodecType;
        public Int32 Reserved1;
        public Int16 Reserved2;
        public Int16 DataRefIndex;
        public Int16 Version;
        public Int16 RevisionLevel;
        public OSType Vendor;
        /// <summary>
        /// CodecQuality is backed by int, so each quality field takes four bytes in the layout.
        /// </summary>
        public CodecQuality TemporalQuality;
        public CodecQuality SpatialQuality;
        public Int16 Width;
        public Int16 Heigth;
        public Fixed HorizontalResolution;
        public Fixed VerticalResolution;
        public Int32 DataSize;
        public Int16 FrameCount;

        /// <summary>
        /// Marshaled inline as 32 bytes; the marshaler rejects an array of any other length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] Name;

        public Int16 Depth;
        public Int16 LutIdentifier;
    }
}

/*
 * Mirrors an unmanaged audio format record: a double sample rate followed by eight 32-bit fields,
 * laid out in order with no padding, 40 bytes in all.
 */
using System;
using System.Runtime.InteropServices;

namespace Obratia.Episode.QuickTime
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AudioStreamBasicDescription
    {
        public double SampleRate;
        public UInt32 Format;
        public UInt32 Flags;
        public UInt32 BytesPerPacket;
        public UInt32 FramesPerPacket;
        public UInt32 BytesPerFrame;
        public UInt32 ChannelsPerFrame;
        public UInt32 BitsPerChannel;
        public UInt32 Reserved;
    }
}

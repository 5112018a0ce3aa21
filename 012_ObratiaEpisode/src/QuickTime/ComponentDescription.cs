/*
 * Identifies a component by three OSType codes plus a flags word and a mask word, stored in order
 * with no padding.
 */
using System;
using System.Runtime.InteropServices;

namespace Obratia.Episode.QuickTime
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ComponentDescription
    {
        public OSType Type;
        public OSType SubType;
        public OSType Manufacturer;
        public UInt32 Flags;
        public UInt32 FlagsMask;
    }
}

using System;
using System.Runtime.InteropServices;

namespace Obratia.Episode.QuickTime
{
    /// <summary>
    /// QuickTime Fixed: a signed 16.16 fixed point number, so One is 0x00010000.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Fixed
    {
        public Int32 Value;

        public static readonly Fixed Zero = new Fixed();
        public static readonly Fixed One = new Fixed { Value = 0x00010000 };

        public double DoubleValue
        {
            get { return this.Value / 65536.0; }
        }
    }

    /// <summary>
    /// QuickTime UnsignedFixed: an unsigned 16.16 fixed point number.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct UnsignedFixed
    {
        public UInt32 Value;
    }
}

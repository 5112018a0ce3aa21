using System;
using System.Runtime.InteropServices;

namespace Obratia.Episode.QuickTime.License
{
    /// <summary>
    /// Asks QuickTime for a licensed codec technology (QTRequestLicensedTechnology). QuickTime alone
    /// decides: no licensee name or password is passed, and a refused request gives IntPtr.Zero.
    /// A granted token holds the technology key and must be handed back through Release.
    /// </summary>
    public static class LicensedTechnology
    {
        [DllImport("QTMLClient.dll")]
        private static extern OSErr QTRequestLicensedTechnology(IntPtr licenseeName, IntPtr password, IntPtr technologyKey, int technologyKeySize, int flags);

        [DllImport("QTMLClient.dll")]
        private static extern OSErr QTDoneWithLicensedTechnology(IntPtr licenseeName, IntPtr password, IntPtr technologyKey, int technologyKeySize, int flags);

        // 'aac '
        private const int AAC = 0x61616320;
        // 'samr'
        private const int AMR = 0x73616D72;

        public static IntPtr RequestAAC()
        {
            return Request(AAC);
        }

        public static IntPtr RequestAMR()
        {
            return Request(AMR);
        }

        public static void Release(IntPtr token)
        {
            if (token == IntPtr.Zero)
                return;

            QTDoneWithLicensedTechnology(IntPtr.Zero, IntPtr.Zero, token, 4, 0);
            Marshal.FreeHGlobal(token);
        }

        private static IntPtr Request(int technology)
        {
            IntPtr key = Marshal.AllocHGlobal(4);
            Marshal.WriteInt32(key, technology);

            if (QTRequestLicensedTechnology(IntPtr.Zero, IntPtr.Zero, key, 4, 0) == OSErr.noErr)
                return key;

            Marshal.FreeHGlobal(key);
            return IntPtr.Zero;
        }
    }
}

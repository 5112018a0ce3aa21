using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Obratia.Commerce.EmbeddedWebStoreDotNet35
{
    public class WebStore : IDisposable
    {
        private List<IntPtr> pool = new List<IntPtr>();

        public static ActivateLicenseKeysDelegate staticFP;

        public delegate int ActivateLicenseKeysDelegate(ref List<string> licenseKeysToActivate);

        private void ReleaseManagedResources()
        {
            ReleasePool(pool);
        }

        private static unsafe sbyte* StringToPtr(String @string, List<IntPtr> pool)
        {
            // Null and empty input both yield a null pointer and allocate nothing.
            if (string.IsNullOrEmpty(@string))
                return null;

            unsafe
            {
                byte[] byteArray = null;
                byteArray = Encoding.UTF8.GetBytes(@string);
                // One extra byte holds the null terminator; "héllo" encodes to 6 UTF-8 bytes, so 7
                // are allocated.
                IntPtr stringPtr = Marshal.AllocHGlobal(byteArray.Length +  1);
                // The buffer stays valid until the pool is released, so returned pointers must not
                // be used after Dispose.
                pool.Add(stringPtr);
                Marshal.Copy(byteArray, 0, stringPtr, byteArray.Length); // Copy managed string of type UTF-8 string to the unmanaged pointer
                Marshal.WriteByte(stringPtr, byteArray.Length, 0); // Add null terminator
                return (sbyte*)stringPtr.ToPointer();
            }
        }

        private unsafe sbyte* StringToPtr(String @string)
        {

            // Serializes access to the shared pool list.
            Monitor.Enter(this);

            sbyte* r = StringToPtr(@string, pool);
            Monitor.Exit(this);

            return r;

        }

        private static unsafe String PtrToString(sbyte* value)
        {
            byte[] byteArray = null;

            int length = 0;
            // Reads up to the first zero byte, so value must be non-null and null-terminated.
            while (value[length] != 0)
                length++;

            byteArray = new byte[length];

            Marshal.Copy((IntPtr)value, byteArray, 0, byteArray.Length);

            var result = Encoding.UTF8.GetString(byteArray);

            return result;
        }

        private static void ReleasePool(List<IntPtr> pool)
        {
            if (pool == null)
                return;

            for (int i = 0; i < pool.Count; i++)
            {
                IntPtr pointerToFree = (IntPtr)pool[i];
                Marshal.FreeHGlobal(pointerToFree);
            }

            // Clearing prevents a later release from freeing the same pointers twice.
            pool.Clear();

        }

        private void ReleasePool()
        {
            Monitor.Enter(this);

            ReleasePool(pool);

            Monitor.Exit(this);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool t)
        {
            if (t)
            {
                ReleaseManagedResources();
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }

}

/*
 * Wraps a native store's purchase call by turning managed strings into null-terminated UTF-8
 * buffers in unmanaged memory, calling the native function, and then freeing those buffers. Every
 * buffer is recorded in the instance's pool, which is guarded by locking on the instance and
 * emptied after the native call returns or on Dispose. The native side calls back through a static
 * method that splits its semicolon-separated key string into a list. That method forwards the list
 * to the delegate in the static field staticFP, which PurchaseWithActivation sets before each
 * call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Obratia.Soa.License.eSellerate")]

namespace Obratia.Commerce.EmbeddedWebStoreDotNet35
{
    public class WebStore : IDisposable
    {
        /// <summary>
        /// Holds every unmanaged buffer StringToPtr allocated for this instance until ReleasePool
        /// frees them.
        /// </summary>
        private List<IntPtr> pool = new List<IntPtr>();

        /// <summary>
        /// The static callback receives only a pointer, so it reaches the caller's delegate through
        /// this field; any instance's call overwrites it.
        /// </summary>
        public static ActivateLicenseKeysDelegate staticFP;

        public delegate int ActivateLicenseKeysDelegate(ref List<string> licenseKeysToActivate);

        private void ReleaseManagedResources()
        {
            ReleasePool(pool);
        }

        private static unsafe sbyte* StringToPtr(String @string, List<IntPtr> pool)
        {
            // Null or empty input gives a null pointer and no allocation, so an empty key list,
            // joined to "", reaches the native call as null.
            if (string.IsNullOrEmpty(@string))
                return null;

            unsafe
            {
                byte[] byteArray = null;
                byteArray = Encoding.UTF8.GetBytes(@string);
                // One extra byte holds the terminator; for example, "é" encodes to 2 bytes, so 3
                // are allocated.
                IntPtr stringPtr = Marshal.AllocHGlobal(byteArray.Length +  1);
                pool.Add(stringPtr);
                Marshal.Copy(byteArray, 0, stringPtr, byteArray.Length); // Copy managed string of type UTF-8 string to the unmanaged pointer
                Marshal.WriteByte(stringPtr, byteArray.Length, 0); // Add null terminator
                return (sbyte*)stringPtr.ToPointer();
            }
        }

        private unsafe sbyte* StringToPtr(String @string)
        {

            Monitor.Enter(this);

            sbyte* r = StringToPtr(@string, pool);
            Monitor.Exit(this);

            return r;

        }

        internal static unsafe String PtrToString(sbyte* value)
        {
            byte[] byteArray = null;

            int length = 0;
            // Counts bytes up to the first zero byte, so the buffer must be null-terminated.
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

            // Clearing after freeing keeps a later release from freeing the same pointers again.
            pool.Clear();

        }

        private void ReleasePool()
        {
            Monitor.Enter(this);

            ReleasePool(pool);

            Monitor.Exit(this);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate int NativeActivateLicenseKeysDelegate(sbyte* licenseKeys);

        [DllImport("EmbeddedWebStore", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int EmbeddedWebStore_PurchaseWithActivation(sbyte* product, sbyte* licenseKeys, sbyte* version, sbyte* source, NativeActivateLicenseKeysDelegate activateLicenseKeys);

        /// <summary>
        /// Opens the store for product with the keys already held, the program version and the
        /// calling source. The store hands the keys bought to activateLicenseKeys and returns how
        /// many it sold.
        /// </summary>
        public unsafe int PurchaseWithActivation(String product, List<string> licenseKeys, String version, String source, ActivateLicenseKeysDelegate activateLicenseKeys)
        {
            staticFP = activateLicenseKeys;
            // Keys travel as one string, "A;B".
            int bought = EmbeddedWebStore_PurchaseWithActivation(StringToPtr(product), StringToPtr(String.Join(";", licenseKeys)), StringToPtr(version), StringToPtr(source), ActivateLicenseKeys);
            // The argument buffers are freed only after the native call returns, because it reads
            // them until then.
            ReleasePool();
            return bought;
        }

        private static unsafe int ActivateLicenseKeys(sbyte* licenseKeys)
        {
            // For example, "A;B" gives ["A","B"], while an empty string gives one empty key.
            List<string> keys = new List<string>(PtrToString(licenseKeys).Split(';'));
            return staticFP(ref keys);
        }

        /// <summary>
        /// Only the pooled unmanaged buffers are released, and only when the argument is true.
        /// </summary>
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

/*
 * Turns a file path into a QuickTime data reference through a CFString that lives only for the
 * length of the call. The constructor is private, so GetDataReferenceForPath is the only way to
 * build one.
 */
using System;
using System.Runtime.InteropServices;

namespace Obratia.Episode.QuickTime
{
    /// <summary>
    /// A QuickTime data reference (handle and type) for a file path. Dispose releases the handle.
    /// </summary>
    public class DataReference : IDisposable
    {
        /// <summary>
        /// LPUTF8Str marshals the path as UTF-8, which matches the UTF8 encoding argument passed
        /// with it.
        /// </summary>
        [DllImport("QTMLClient.dll")]
        private static extern IntPtr CFStringCreateWithCString(IntPtr allocator, [MarshalAs(UnmanagedType.LPUTF8Str)] string text, CFStringEncoding encoding);

        [DllImport("QTMLClient.dll")]
        private static extern void CFRelease(IntPtr value);

        private IntPtr handle;
        private OSType type;

        private DataReference(IntPtr handle, OSType type)
        {
            this.handle = handle;
            this.type = type;
        }

        public IntPtr Handle
        {
            get { return this.handle; }
        }

        public OSType Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// Returns null when QuickTime cannot make a reference for the path.
        /// </summary>
        public static DataReference GetDataReferenceForPath(string path, QTPathStyle style)
        {
            IntPtr text = CFStringCreateWithCString(IntPtr.Zero, path, CFStringEncoding.UTF8);
            IntPtr handle;
            OSType type;
            OSErr result = Movies.QTNewDataReferenceFromFullPathCFString(text, style, 0, out handle, out type);
            // The CFString is released whether or not the call succeeded, so it never outlives
            // this method.
            CFRelease(text);

            if (result != OSErr.noErr)
                return null;

            return new DataReference(handle, type);
        }

        public void Dispose()
        {
            if (this.handle != IntPtr.Zero)
            {
                Memory.DisposeHandle(this.handle);
                // Zeroing the handle makes a second Dispose do nothing.
                this.handle = IntPtr.Zero;
            }
        }
    }
}

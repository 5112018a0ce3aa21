using System;
using System.Runtime.InteropServices;

namespace Obratia.Episode.QuickTime
{
    /// <summary>
    /// Component Manager entry points in QTMLClient.dll.
    /// </summary>
    public class Components
    {
        [DllImport("QTMLClient.dll")]
        public static extern OSErr OpenADefaultComponent(OSType type, OSType subType, out IntPtr component);

        [DllImport("QTMLClient.dll")]
        public static extern OSErr CloseComponent(IntPtr component);
    }

    /// <summary>
    /// Component property calls (ImageCompression.h) in QTMLClient.dll.
    /// </summary>
    public class ImageCompression
    {
        [DllImport("QTMLClient.dll")]
        public static extern OSStatus QTSetComponentProperty(IntPtr component, QTPropertyClass propertyClass, QTPropertyIdentifier identifier, int size, IntPtr value);

        [DllImport("QTMLClient.dll")]
        public static extern OSStatus QTGetComponentProperty(IntPtr component, QTPropertyClass propertyClass, QTPropertyIdentifier identifier, int size, IntPtr value, out int outputSize);

        [DllImport("QTMLClient.dll")]
        public static extern OSStatus QTGetComponentPropertyInfo(IntPtr component, QTPropertyClass propertyClass, QTPropertyIdentifier identifier, out QTPropertyValueType type, out int size, out ComponentPropertyFlags flags);
    }

    /// <summary>
    /// Memory Manager handle calls in QTMLClient.dll. A handle points to a master pointer to the data.
    /// </summary>
    public class Memory
    {
        [DllImport("QTMLClient.dll")]
        public static extern IntPtr NewHandleClear(int size);

        [DllImport("QTMLClient.dll")]
        public static extern void DisposeHandle(IntPtr handle);

        [DllImport("QTMLClient.dll")]
        public static extern int GetHandleSize(IntPtr handle);
    }
}

/*
 * Declares entry points in QTMLClient.dll and groups them into three classes. QTML covers library
 * start-up and shutdown, window-to-port association, native event translation and Gestalt.
 * Quickdraw covers ports and rectangles. QuickTimeComponents covers movie import,
 * standard-compression settings and timecode lookup. Initialize and Terminate are thin wrappers
 * over externs whose managed names differ from the exported names, which are set through
 * EntryPoint.
 */
using System;
using System.Runtime.InteropServices;

namespace Obratia.Episode.QuickTime
{
    public class QTML
	{
		/// <summary>
		/// Exported as InitializeQTML. Callers go through Initialize, which returns this OSErr
		/// unchanged.
		/// </summary>
		[DllImport("QTMLClient.dll", EntryPoint = "InitializeQTML")]
		public static extern OSErr InitializeQT(Options options);

		[DllImport("QTMLClient.dll", EntryPoint = "TerminateQTML")]
		public static extern void TerminateQT();

		/// <summary>
		/// The Player code passes a window handle with storage Zero and flags 0.
		/// </summary>
		[DllImport("QTMLClient.dll", EntryPoint = "CreatePortAssociation")]
		public static extern IntPtr CreatePortAssociation(IntPtr window, IntPtr storage, long flags);

		/// <summary>
		/// The message is passed by reference together with the event record it fills.
		/// </summary>
		[DllImport("QTMLClient.dll", EntryPoint = "NativeEventToMacEvent")]
		public static extern void NativeEventToMacEvent(ref int mesage, ref EventRecord record);

		[DllImport("QTMLClient.dll", EntryPoint = "DestroyPortAssociation")]
		public static extern void DestroyPortAssociation(IntPtr port);

		[DllImport("QTMLClient.dll", EntryPoint = "Gestalt")]
		public static extern OSErr Gestalt(GestaltSelector selector, out int response);

		public static OSErr Initialize(Options options)
		{
			return InitializeQT(options);
		}

		public static void Terminate()
		{
			TerminateQT();
		}

        /// <summary>
        /// Flag values that can be combined bitwise. Default and None are both zero, which means no
        /// options.
        /// </summary>
        [Flags]
		public enum Options
		{
			Default = 0x00000000,
			None = Default,
			NoSound	= 0x00000001,
			UseGDI = 0x00000002,
			DisableDirectSound = 0x00000004,
			UseExclusiveFullScreenMode = 0x00000008,
			DisableDDClippers = 0x00000010,
			EnableDoubleBufferedSurface = 0x00000040
        };
	}

	public class Quickdraw
	{
		[DllImport("QTMLClient.dll", EntryPoint = "GetPortHDC")]
		public static extern IntPtr GetPortHDC(IntPtr port);

		[DllImport("QTMLClient.dll", EntryPoint = "GetPortHBITMAP")]
		public static extern IntPtr GetPortHBITMAP(IntPtr port);

		[DllImport("QTMLClient.dll", EntryPoint = "DisposeGWorld")]
		public static extern void DisposeGWorld(IntPtr port);

		[DllImport("QTMLClient.dll", EntryPoint = "GetNativeWindowPort")]
		public static extern IntPtr GetNativeWindowPort(IntPtr window);

		/// <summary>
		/// Shifts the rectangle by dh horizontally and dv vertically. Player uses it to move a
		/// movie box to the origin.
		/// </summary>
		[DllImport("QTMLClient.dll", EntryPoint = "MacOffsetRect")]
		public static extern void MacOffsetRect(ref Rect rect, short dh, short dv);

		[DllImport("QTMLClient.dll", EntryPoint = "SetGWorld")]
		public static extern void SetGWorld(IntPtr port, IntPtr device);
	}

	public class QuickTimeComponents
	{
		/// <summary>
		/// Imports data into an existing movie. It reports the created track, the duration and the
		/// resulting flags through out parameters.
		/// </summary>
		[DllImport("QTMLClient.dll", EntryPoint = "MovieImportDataRef")]
		public static extern ComponentResult MovieImportDataRef(IntPtr component, IntPtr reference, OSType type, IntPtr movie, IntPtr track, out IntPtr outTrack, int time, out int duration, MovieImportFlags flags, out MovieImportFlags outFlags);

		/// <summary>
		/// Registers a progress callback with an import component, along with an integer context
		/// value.
		/// </summary>
		[DllImport("QTMLClient.dll", EntryPoint = "MovieImportSetProgressProc")]
		public static extern ComponentResult MovieImportSetProgressProc(IntPtr component, MovieProgressProcedure procedure, int context);

		/// <summary>
		/// The two settings calls exchange a component's settings as an atom container handle, one
		/// in each direction.
		/// </summary>
		[DllImport("QTMLClient.dll", EntryPoint = "SCSetSettingsFromAtomContainer")]
		public static extern ComponentResult SCSetSettingsFromAtomContainer(IntPtr component, IntPtr container);

		[DllImport("QTMLClient.dll", EntryPoint = "SCGetSettingsAsAtomContainer")]
		public static extern ComponentResult SCGetSettingsAsAtomContainer(IntPtr component, out IntPtr container);

		[DllImport("QTMLClient.dll", EntryPoint = "SCRequestImageSettings")]
		public static extern ComponentResult SCRequestImageSettings(IntPtr component);

		[DllImport("QTMLClient.dll", EntryPoint = "SCRequestSequenceSettings")]
		public static extern ComponentResult SCRequestSequenceSettings(IntPtr component);

		[DllImport("QTMLClient.dll", EntryPoint = "SCSetInfo")]
		public static extern ComponentResult SCSetInfo(IntPtr component, OSType infoType, IntPtr info);

		/// <summary>
		/// Looks up the timecode at a media time, returning the frame number, timecode definition
		/// and timecode record through out parameters.
		/// </summary>
		[DllImport("QTMLClient.dll", EntryPoint = "TCGetTimeCodeAtTime")]
		public static extern ComponentResult TCGetTimeCodeAtTime(IntPtr handler, int time, out int frame, out TimeCodeDef definition, out TimeCodeRecord record, IntPtr source);
	}
}

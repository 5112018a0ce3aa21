/*
 * Opens one standard compression component, for either audio or video, and exposes its dialogs,
 * audio properties and settings. Settings can be saved and restored as Base64 text. The
 * constructor initializes the library. OpenAudio or OpenVideo must then be called once, because a
 * second open throws. After that, the dialog, property and settings methods act on that component.
 * GetSettings serializes the component's atom container to Base64, and SetSettings(string) sends a
 * fixed set of info flags before decoding and applying such a string. Dispose closes the component
 * and shuts the library down once, guarded by hasBeenDisposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Obratia.Episode.QuickTime;

namespace Obratia.Episode.QuickTime
{
    public class SCComponent : IDisposable
    {
        /// <summary>
        /// Guards the teardown so a second Dispose, or the finalizer after a Dispose, does nothing.
        /// </summary>
        private bool hasBeenDisposed = false;
        private IntPtr component = IntPtr.Zero;

        // Methods
        public SCComponent()
        {
            QTML.Initialize(QTML.Options.Default);
            Movies.EnterMovies();
        }

        ~SCComponent()
        {
            // An instance that was not disposed is released when it is collected.
            this.Dispose();
        }

        public void Dispose()
        {
            if (!this.hasBeenDisposed)
            {
                if (this.component != IntPtr.Zero)
                {
                    Components.CloseComponent(this.component);
                    this.component = IntPtr.Zero;
                }

                Movies.ExitMovies();
                QTML.Terminate();

                this.hasBeenDisposed = true;
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// The component handle is written straight into the field through the out argument.
        /// </summary>
        public void OpenAudio()
        {
            if (this.component != IntPtr.Zero)
                throw new InvalidOperationException("Component has already been opened");

            OSErr result = Components.OpenADefaultComponent(OSType.StandardCompressionType, OSType.StandardCompressionSubType_Audio, out this.component);
            if (result != OSErr.noErr)
                throw new QuickTimeException("Error opening standard compression component", result);
        }

        public void OpenVideo()
        {
            if (this.component != IntPtr.Zero)
                throw new InvalidOperationException("Component has already been opened");

            OSErr result = Components.OpenADefaultComponent(OSType.StandardCompressionType, OSType.StandardCompressionSubType_Video, out this.component);
            if (result != OSErr.noErr)
                throw new QuickTimeException("Error opening standard compression component", result);
        }

        /// <summary>
        /// Maps NoError to OK and every other result to Cancel, so a failure cannot be told apart
        /// from the user cancelling.
        /// </summary>
        public DialogResult ShowSettingsDialog()
        {
            if (this.component == IntPtr.Zero)
                throw new InvalidOperationException();

            ComponentResult result = QuickTimeComponents.SCRequestImageSettings(this.component);
            if (result == ComponentResult.NoError)
                return DialogResult.OK;

            return DialogResult.Cancel;
        }

        public DialogResult ShowSequenceSettingsDialog()
        {
            if (this.component == IntPtr.Zero)
                throw new InvalidOperationException();

            ComponentResult result = QuickTimeComponents.SCRequestSequenceSettings(this.component);
            if (result == ComponentResult.NoError)
                return DialogResult.OK;

            return DialogResult.Cancel;
        }

        /// <summary>
        /// Each code takes 4 bytes, so three codes give a 12-byte unmanaged buffer, and the byte
        /// count is passed with it.
        /// </summary>
        public void RestrictAvailableAudioCodecs(List<int> formatList)
        {
            IntPtr buffer = Marshal.AllocHGlobal(4 * formatList.Count);
            Marshal.Copy(formatList.ToArray(), 0, buffer, formatList.Count);

            // This property lets you control which codecs appear in the SCAudioDialog codec pop-up menu.
            // pData must be a pointer to an array of QTAtomTypes describing each codec that the user should be able to select.
            ImageCompression.QTSetComponentProperty(this.component, QTPropertyClass.SCAudio, QTPropertyIdentifier.SCAudioAllowableCodecTypes,
                formatList.Count * 4, buffer);
            try { Marshal.FreeHGlobal(buffer); }
            catch {}
        }

        /// <summary>
        /// Allocates unmanaged memory the size of the managed structure, lets the component fill
        /// it, and marshals it back. The finally block frees the buffer even when the call throws.
        /// </summary>
        public AudioStreamBasicDescription GetAudioStreamBasicDescription()
        {
            int size = Marshal.SizeOf(typeof(AudioStreamBasicDescription));
            IntPtr buffer = Marshal.AllocHGlobal(size);

            try
            {
                int outputSize;

                OSStatus result = ImageCompression.QTGetComponentProperty(this.component, QTPropertyClass.SCAudio, QTPropertyIdentifier.SCAudioFormatFlags,
                    size, buffer, out outputSize);

                if (result != OSStatus.noErr)
                    throw new QuickTimeException("Error getting component property", result);

                return (AudioStreamBasicDescription) Marshal.PtrToStructure(buffer, typeof(AudioStreamBasicDescription));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Returns the same bytes as GetAudioStreamBasicDescription, but as Base64 text. It always
        /// encodes the full structure size regardless of outputSize, so a 40-byte structure gives
        /// 56 characters.
        /// </summary>
        public string GetAudioBasicDescription()
        {
            int size = Marshal.SizeOf(typeof(AudioStreamBasicDescription));
            IntPtr buffer = Marshal.AllocHGlobal(size);

            try
            {
                int outputSize;

                OSStatus result = ImageCompression.QTGetComponentProperty(this.component, QTPropertyClass.SCAudio, QTPropertyIdentifier.SCAudioFormatFlags,
                    size, buffer, out outputSize);

                if (result != OSStatus.noErr)
                    throw new QuickTimeException("Error getting component property", result);

                byte[] bytes = new byte[size];
                Marshal.Copy(buffer, bytes, 0, bytes.Length);

                return Convert.ToBase64String(bytes);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Asks for the cookie size first and returns an empty string when it is zero. Otherwise it
        /// allocates that many bytes, fetches the cookie and encodes it as Base64.
        /// </summary>
        public string GetAudioMagicCookie()
        {
            int size = 0;
            QTPropertyValueType outputType;
            ComponentPropertyFlags outputFlags;

            OSStatus result = ImageCompression.QTGetComponentPropertyInfo(this.component, QTPropertyClass.SCAudio, QTPropertyIdentifier.SCAudioCompressionMagicCookie, out outputType, out size, out outputFlags);
            if (result != OSStatus.noErr)
                throw new QuickTimeException("Error getting component property info", result);

            if (size == 0)
                return string.Empty;

            // Starts at Zero so the finally block is harmless if allocation fails, because
            // FreeHGlobal does nothing with IntPtr.Zero.
            IntPtr buffer = IntPtr.Zero;
            int outputSize;

            try
            {
                buffer = Marshal.AllocHGlobal(size);
                result = ImageCompression.QTGetComponentProperty(this.component, QTPropertyClass.SCAudio, QTPropertyIdentifier.SCAudioCompressionMagicCookie,
                    size, buffer, out outputSize);

                if (result != OSStatus.noErr)
                    throw new QuickTimeException("Error getting component property", result);

                byte[] bytes = new byte[size];
                Marshal.Copy(buffer, bytes, 0, bytes.Length);

                return Convert.ToBase64String(bytes);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// The flag word is sent to the component before the empty check, so it applies even when
        /// settings is null or empty. Text that is not valid Base64 makes Convert.FromBase64String
        /// throw a FormatException.
        /// </summary>
        public void SetSettings(string settings)
        {
            SCSettingPropertyIdentifier flags = SCSettingPropertyIdentifier.scAllowZeroFrameRate | SCSettingPropertyIdentifier.scAllowZeroKeyFrameRate | SCSettingPropertyIdentifier.scShowBestDepth | SCSettingPropertyIdentifier.scShowDataRateAsKilobits | SCSettingPropertyIdentifier.scAllowEncodingWithCompressionSession | SCSettingPropertyIdentifier.scDisableMultiPassEncodingItem;
            OSType infoType = OSType.SettingInfo_Flags;
            IntPtr info = Marshal.AllocHGlobal(8);
            Marshal.WriteInt32(info, (int) flags);
            QuickTimeComponents.SCSetInfo(this.component, infoType, info);

            Marshal.FreeHGlobal(info);
            info = IntPtr.Zero;

            if (string.IsNullOrEmpty(settings))
                return;

            this.SetSettings(Convert.FromBase64String(settings));
        }

        /// <summary>
        /// Null settings return quietly, but a missing component throws.
        /// </summary>
        public void SetSettings(byte[] settings)
        {
            if (settings == null)
                return;

            if (this.component == IntPtr.Zero)
                throw new InvalidOperationException();

            // NewHandleClear returns a handle. Reading through it gives the pointer to the zeroed
            // data block, which receives the settings bytes.
            IntPtr container = Memory.NewHandleClear(settings.Length);
            IntPtr pointer = System.Runtime.InteropServices.Marshal.ReadIntPtr(container);

            System.Runtime.InteropServices.Marshal.Copy(settings, 0, pointer, settings.Length);

            ComponentResult result = QuickTimeComponents.SCSetSettingsFromAtomContainer(this.component, container);
            // The handle is released before the result is checked, so it is freed on failure as
            // well.
            Memory.DisposeHandle(container);

            if (result != ComponentResult.NoError)
                throw new QuickTimeException("Error initializing the component settings", result);
        }

        /// <summary>
        /// The component allocates the container. Its size and data pointer are read through the
        /// handle, the bytes are copied out, and the handle is released. The Base64 result is the
        /// format that SetSettings(string) reads back.
        /// </summary>
        public string GetSettings()
        {
            if (this.component == IntPtr.Zero)
                throw new InvalidOperationException();

            IntPtr container = IntPtr.Zero;
            ComponentResult result = QuickTimeComponents.SCGetSettingsAsAtomContainer(this.component, out container);

            if (result != ComponentResult.NoError)
                throw new QuickTimeException("Error getting the component settings", result);

            byte[] settings = new byte[Memory.GetHandleSize(container)];
            IntPtr pointer = System.Runtime.InteropServices.Marshal.ReadIntPtr(container);

            System.Runtime.InteropServices.Marshal.Copy(pointer, settings, 0, settings.Length);
            Memory.DisposeHandle(container);

            return Convert.ToBase64String(settings);
        }
    }
}

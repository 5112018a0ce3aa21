/*
 * Declares static P/Invoke bindings into QTMLClient.dll so that managed code can drive the
 * QuickTime Movie Toolbox. Through these bindings it can open and save movie storage, create and
 * dispose movies, control time, rate and volume, edit media through sample tables, read and write
 * metadata, and run a movie controller. The class keeps no state. Every native object crosses the
 * boundary as an IntPtr: a handle returned by one call goes into the others and, where a dispose
 * or release call is declared here, back to it. EnterMovies comes before any other call, and
 * ExitMovies comes after everything is disposed.
 */
using System;
using System.Runtime.InteropServices;

namespace Obratia.Episode.QuickTime
{
	/// <summary>
	/// Every member is static extern with no EntryPoint set, so each native function is looked up
	/// by the managed method name; overloads sharing a name differ only in how one argument is
	/// marshaled.
	/// </summary>
	public class Movies
	{
		// movie initialization and destruction

		[DllImport("QTMLClient.dll")]
		public static extern OSErr EnterMovies();
	
		/// <summary>
		/// Call last, after movies and controllers have gone through DisposeMovie and
		/// DisposeMovieController.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern void ExitMovies();

		/// <summary>
		/// Check the returned OSErr before using handler; an open handler stays in use until the
		/// same pointer reaches CloseMovieStorage.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSErr OpenMovieStorage(IntPtr reference, OSType type, int flags, out IntPtr handler);
	
		/// <summary>
		/// Creates the storage and an empty movie in one call; the caller owns both outputs,
		/// releasing the movie with DisposeMovie and the handler with CloseMovieStorage.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSErr CreateMovieStorage(IntPtr reference, OSType type, OSType creator, short script, CreateMovieFileFlags flags, out IntPtr handler, out IntPtr movie);
		/// <summary>
		/// The handler must still be open here, so these writes have to run before
		/// CloseMovieStorage.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSErr AddMovieToStorage(IntPtr movie, IntPtr handler);
		/// <summary>
		/// offset is a 64-bit ref value, so the position is both sent and can be written back by
		/// the callee.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSErr PutMovieIntoStorage(IntPtr movie, IntPtr handler, ref long offset, int size);
		/// <summary>
		/// handle is a caller-supplied memory handle that receives the serialized movie.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSErr PutMovieIntoHandle(IntPtr movie, IntPtr handle);
		[DllImport("QTMLClient.dll")]
		public static extern OSErr PutMovieForDataRefIntoHandle(IntPtr movie, IntPtr reference, OSType type, IntPtr handle);
		/// <summary>
		/// After this the handler pointer must not be passed to any other call.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSErr CloseMovieStorage(IntPtr handler);

		// data handlers and storage access

		[DllImport("QTMLClient.dll")]
		public static extern OSErr OpenADataHandler(IntPtr reference, OSType type, IntPtr anchorReference, OSType anchorType, IntPtr timebase, int flags, out IntPtr handler);

		// movie creation and destruction

		[DllImport("QTMLClient.dll")]
		public static extern IntPtr NewMovie(NewMovieFlags flags);
		/// <summary>
		/// reference and type are taken as the pair produced together by
		/// QTNewDataReferenceFromFullPathCFString; the movie handed back is released with
		/// DisposeMovie.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSErr NewMovieFromDataRef(out IntPtr movie, NewMovieFlags flags, out short identifier, IntPtr reference, OSType type);

		/// <summary>
		/// input is marshaled as a bare C array, so count must equal input.Length; pass 0 and
		/// IntPtr.Zero for outputCount and output when no results are wanted.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSErr NewMovieFromProperties(uint count, QTNewMoviePropertyElement[] input, uint outputCount, IntPtr output, out IntPtr movie);

		/// <summary>
		/// Takes the same reference and type pair as NewMovieFromDataRef.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSErr GetGraphicsImporterForDataRef(IntPtr reference, OSType type, out IntPtr component);

		/// <summary>
		/// Accepts movies from NewMovie, NewMovieFromDataRef, NewMovieFromProperties or
		/// CreateMovieStorage; a controller built on the movie is released separately below.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern void DisposeMovie(IntPtr movie);
		[DllImport("QTMLClient.dll")]
		public static extern void DisposeMovieController(IntPtr controller);

		/// <summary>
		/// Only bits set in mask change: flags A with mask A|B turns A on and B off, and leaves
		/// every other hint as it was.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern void SetMoviePlayHints(IntPtr movie, PlaybackHints flags, PlaybackHints mask);

		// movie access

		[DllImport("QTMLClient.dll")]
		public static extern void GetMovieBox(IntPtr movie, [In, Out]ref Rect rect);
		/// <summary>
		/// GetMovieBox fills rect and is therefore declared In, Out; SetMovieBox only reads it.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern void SetMovieBox(IntPtr movie, ref Rect rect);
		/// <summary>
		/// Returns the port and device pair that SetMovieGWorld accepts, so it can be saved and
		/// restored around a redirect.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern void GetMovieGWorld(IntPtr movie, out IntPtr port, out IntPtr device);

		// movie timing
		[DllImport("QTMLClient.dll")]
		public static extern void SetMovieRate(IntPtr movie, Fixed rate);
		/// <summary>
		/// A TimeRecord carries its own scale, whereas SetMovieTimeValue takes a bare value in the
		/// movie's time scale.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern void SetMovieTime(IntPtr movie, ref TimeRecord time);
		/// <summary>
		/// With a time scale of 600, a value of 1800 seeks three seconds into the movie.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern void SetMovieTimeValue(IntPtr movie, int time);
		[DllImport("QTMLClient.dll")]
		public static extern int GetMovieTime(IntPtr movie, [In, Out]ref TimeRecord time);
		/// <summary>
		/// This raw-pointer overload lets IntPtr.Zero be passed when only the returned int time is
		/// wanted.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern int GetMovieTime(IntPtr movie, IntPtr time);
		/// <summary>
		/// Fixed is 16.16, so 0x00010000 means normal forward play and 0 means stopped.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern Fixed GetMovieRate(IntPtr movie);
		[DllImport("QTMLClient.dll")]
		public static extern int GetMovieTimeScale(IntPtr movie);
		[DllImport("QTMLClient.dll")]
		public static extern IntPtr GetMovieTimeBase(IntPtr movie);
		/// <summary>
		/// Duration is in units of GetMovieTimeScale: a duration of 1200 at scale 600 lasts two
		/// seconds.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern int GetMovieDuration(IntPtr movie);
		[DllImport("QTMLClient.dll")]
		public static extern void StartMovie(IntPtr movie);
		[DllImport("QTMLClient.dll")]
		public static extern void StopMovie(IntPtr movie);
		[DllImport("QTMLClient.dll")]
		public static extern void GoToBeginningOfMovie(IntPtr movie);
		[DllImport("QTMLClient.dll")]
		public static extern void GoToEndOfMovie(IntPtr movie);

		// audio
		[DllImport("QTMLClient.dll")]
		public static extern void SetMovieVolume(IntPtr movie, short volume);
		/// <summary>
		/// Volume is 8.8 fixed point: 256 is full volume, 128 is half, and a negative value is
		/// muted.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern short GetMovieVolume(IntPtr movie);

		// media access calls
		[DllImport("QTMLClient.dll")]
		public static extern IntPtr GetMediaHandler(IntPtr media);
		/// <summary>
		/// A media's time scale can differ from its movie's, and GetMediaDuration and the sample
		/// calls use this media scale.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern int GetMediaTimeScale(IntPtr media);
		/// <summary>
		/// Leads from a track to its media, which the media edit and sample calls below take.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern IntPtr GetTrackMedia(IntPtr track);

		[DllImport("QTMLClient.dll")]
		public static extern void SetMovieGWorld(IntPtr movie, IntPtr port, IntPtr device);
		/// <summary>
		/// width and height are Fixed, so 640 pixels is passed as 640 &lt;&lt; 16.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern IntPtr NewMovieTrack(IntPtr movie, Fixed width, Fixed height, Volume volume);
		/// <summary>
		/// The track index counts from 1.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern IntPtr GetMovieIndTrackType(IntPtr movie, int index, OSType type, MovieTrackFlags flags);

		/// <summary>
		/// Both outputs are Fixed; shift right by 16 to get whole pixels.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern void GetTrackDimensions(IntPtr track, out Fixed width, out Fixed height);
		/// <summary>
		/// enabled is a byte, so pass 1 or 0.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern void SetTrackEnabled(IntPtr track, byte enabled);
		[DllImport("QTMLClient.dll")]
		public static extern void SetTrackLoadSettings(IntPtr track, int time, int duration, PreloadFlags flags, PlaybackHints hints);
		/// <summary>
		/// bands goes in as the requested count and may come back changed; use the returned value
		/// to size the QTAudioFrequencyLevels read by GetMovieAudioFrequencyLevels.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSStatus SetMovieAudioFrequencyMeteringNumBands(IntPtr movie, QTAudioMeter mix, [In, Out]ref UInt32 bands);
		[DllImport("QTMLClient.dll")]
		public static extern OSStatus GetMovieAudioFrequencyLevels(IntPtr movie, QTAudioMeter mix, [In, Out]ref QTAudioFrequencyLevels levels);
		[DllImport("QTMLClient.dll")]
		public static extern OSStatus GetMovieAudioVolumeMeteringEnabled(IntPtr movie, QTAudioMeter mix, out Byte enabled);
		/// <summary>
		/// Volume metering has to be on for the mix before GetMovieAudioVolumeLevels is read.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSStatus SetMovieAudioVolumeMeteringEnabled(IntPtr movie, QTAudioMeter mix, Byte enabled);
		[DllImport("QTMLClient.dll")]
		public static extern OSStatus GetMovieAudioVolumeLevels(IntPtr movie, QTAudioMeter mix, [In, Out]ref QTAudioVolumeLevels average, [In, Out]ref QTAudioVolumeLevels peak);

		/// <summary>
		/// scale becomes the media's own time scale, which later sample durations are measured in.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern IntPtr NewTrackMedia(IntPtr track, OSType media, int scale, IntPtr reference, OSType type);
		[DllImport("QTMLClient.dll")]
		public static extern int GetMediaDuration(IntPtr media);

		[DllImport("QTMLClient.dll")]
		public static extern int GetMediaSampleDescriptionCount(IntPtr media);
		/// <summary>
		/// handle must be an allocated handle for the callee to fill; index counts from 1 up to
		/// GetMediaSampleDescriptionCount.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern void GetMediaSampleDescription(IntPtr media, int index, IntPtr handle);
		
		[DllImport("QTMLClient.dll")]
		public static extern OSErr AddMediaDataRef(IntPtr media, out short index, IntPtr handle, OSType type);
		[DllImport("QTMLClient.dll")]
		public static extern OSErr GetMediaDataRefCount(IntPtr media, out short count);
		[DllImport("QTMLClient.dll")]
		public static extern OSErr GetMediaDataRef(IntPtr media, short index, out IntPtr reference, out OSType type, out DataRefAttributes attributes);

		/// <summary>
		/// Takes an int index, while the other data reference calls use short.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern IntPtr GetMediaDataHandler(IntPtr media, int index);

		// media sample adding & getting
		[DllImport("QTMLClient.dll")]
		public static extern OSErr BeginMediaEdits(IntPtr media);
		/// <summary>
		/// Must run between BeginMediaEdits and EndMediaEdits. size is the byte total of data, and
		/// decode receives the decode time of the first sample added. For example, 30 samples of
		/// duration 20 at scale 600 span one second.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSErr AddMediaSample2(IntPtr media, IntPtr data, int size, long duration, long display, IntPtr description, int samples, MediaSampleFlags flags, out long decode);
		/// <summary>
		/// data is a caller buffer of length bytes; size reports the bytes used and samples the
		/// count read, capped by maximum.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSErr GetMediaSample2(IntPtr media, IntPtr data, int length, out int size, long time, out long decode, out long duration, out long display, IntPtr description, out int index, int maximum, out int samples, out MediaSampleFlags flags);
		/// <summary>
		/// After EndMediaEdits, InsertMediaIntoTrack places the edited media span into the track's
		/// timeline.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSErr EndMediaEdits(IntPtr media);

		// "high-level" edit calls
		[DllImport("QTMLClient.dll")]
		public static extern OSErr InsertMediaIntoTrack(IntPtr track, int trackStart, int mediaStart, int mediaDuration, Fixed rate);
		[DllImport("QTMLClient.dll")]
		public static extern OSErr AddSampleTableToMedia(IntPtr media, IntPtr table, long start, long count, out long decode);
		/// <summary>
		/// The table handed back is owned by the caller and must end with QTSampleTableRelease.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSErr CopyMediaMutableSampleTable(IntPtr media, long start, out long actual, long sample, long duration, out IntPtr table);

	    // data reference and sample table support calls

		[DllImport("QTMLClient.dll")]
		public static extern OSErr QTNewDataReferenceFromFullPathCFString(IntPtr path, QTPathStyle style, int flags, out IntPtr reference, out OSType type);

		/// <summary>
		/// table starts empty with the given time scale and must end with QTSampleTableRelease.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSStatus QTSampleTableCreateMutable(IntPtr allocator, int scale, IntPtr hints, out IntPtr table);
		/// <summary>
		/// The identifier returned here is what QTSampleTableAddSampleReferences takes to tie
		/// samples to this description.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSStatus QTSampleTableAddSampleDescription(IntPtr table, IntPtr description, int index, out int identifier);
	    /// <summary>
	    /// offset and size locate the sample bytes in the media's data, and number receives the
	    /// sample number assigned to the first added sample.
	    /// </summary>
	    [DllImport("QTMLClient.dll")]
	    public static extern OSStatus QTSampleTableAddSampleReferences(IntPtr table, long offset, int size, long duration, long display, long samples, MediaSampleFlags flags, int identifier, out long number);

		[DllImport("QTMLClient.dll")]
		public static extern int QTSampleTableGetTimeScale(IntPtr table);
		[DllImport("QTMLClient.dll")]
		public static extern OSStatus QTSampleTableSetTimeScale(IntPtr table, int scale);
		[DllImport("QTMLClient.dll")]
		public static extern OSStatus QTSampleTableGetNextAttributeChange(IntPtr table, long start, QTSampleTableAttribute attributes, out long sample);
		/// <summary>
		/// The per-sample getters below are indexed by sample number, from 1 to this count.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern long QTSampleTableGetNumberOfSamples(IntPtr table);
		[DllImport("QTMLClient.dll")]
		public static extern long QTSampleTableGetDataOffset(IntPtr table, long sample);
		[DllImport("QTMLClient.dll")]
		public static extern int QTSampleTableGetDataSizePerSample(IntPtr table, long sample);
		[DllImport("QTMLClient.dll")]
		public static extern long QTSampleTableGetDecodeDuration(IntPtr table, long sample);
		[DllImport("QTMLClient.dll")]
		public static extern long QTSampleTableGetDisplayOffset(IntPtr table, long sample);
		[DllImport("QTMLClient.dll")]
		public static extern int QTSampleTableGetSampleDescriptionID(IntPtr table, long sample);
		[DllImport("QTMLClient.dll")]
		public static extern MediaSampleFlags QTSampleTableGetSampleFlags(IntPtr table, long sample);
		[DllImport("QTMLClient.dll")]
		public static extern OSStatus QTSampleTableCopySampleDescription(IntPtr table, int identifier, out int index, out IntPtr handle);
		/// <summary>
		/// This overload takes a plain pointer so IntPtr.Zero can be passed when only index is
		/// wanted.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSStatus QTSampleTableCopySampleDescription(IntPtr table, int identifier, out int index, IntPtr handle);
		[DllImport("QTMLClient.dll")]
		public static extern void QTSampleTableRelease(IntPtr table);

		[DllImport("QTMLClient.dll")]
		public static extern OSErr AddMediaSampleReferences64(IntPtr media, IntPtr description, int samples, ref SampleReference64Record reference, out int time);
		
		// metadata API
		[DllImport("QTMLClient.dll")]
		public static extern OSErr QTCopyMovieMetaData(IntPtr movie, out IntPtr metadata);

		/// <summary>
		/// key and value are raw buffers measured in bytes, and item receives the identifier used
		/// by the item property calls.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSStatus QTMetaDataAddItem(IntPtr metadata, QTMetaDataStorageFormat storage, QTMetaDataKeyFormat index, IntPtr key, int keySize, IntPtr value, int valueSize, QTMetaDataType type, out ulong item);
		/// <summary>
		/// Pass 0 as current to start a search, then feed each returned item back in to continue.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSStatus QTMetaDataGetNextItem(IntPtr metadata, QTMetaDataStorageFormat storage, ulong current, QTMetaDataKeyFormat index, IntPtr key, int keySize, out ulong item);

		[DllImport("QTMLClient.dll")]
		public static extern OSStatus QTMetaDataSetItemProperty(IntPtr metadata, ulong item, QTPropertyClass kind, QTPropertyIdentifier identifier, int size, IntPtr value);
		/// <summary>
		/// Read size here first, then allocate a buffer of that size for QTMetaDataGetItemProperty,
		/// whose used output reports the bytes written.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSStatus QTMetaDataGetItemPropertyInfo(IntPtr metadata, ulong item, QTPropertyClass kind, QTPropertyIdentifier identifier, out QTPropertyValueType type, out int size, out ComponentPropertyFlags flags);
		[DllImport("QTMLClient.dll")]
		public static extern OSStatus QTMetaDataGetItemProperty(IntPtr metadata, ulong item, QTPropertyClass kind, QTPropertyIdentifier identifier, int size, IntPtr value, out int used);

		/// <summary>
		/// Releases metadata obtained from QTCopyMovieMetaData.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSStatus QTMetaDataRelease(IntPtr metadata);
		

		[DllImport("QTMLClient.dll")]
		public static extern OSErr QTSetMovieProperty(IntPtr movie, QTPropertyClass property, QTPropertyIdentifier identifier, int size, IntPtr value);
		/// <summary>
		/// Use this overload for four-byte code values, with size 4.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern OSErr QTSetMovieProperty(IntPtr movie, QTPropertyClass property, QTPropertyIdentifier identifier, int size, ref OSType value);

		// movie controller components
		[DllImport("QTMLClient.dll")]
		public static extern IntPtr NewMovieController(IntPtr movie, ref Rect movieRect, NewMovieControllerFlags flags);
		/// <summary>
		/// bounds is In, Out because the callee overwrites it.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern ComponentResult MCGetControllerBoundsRect(IntPtr controller, [In, Out]ref Rect bounds);
		[DllImport("QTMLClient.dll")]
		public static extern ComponentResult MCSetControllerBoundsRect(IntPtr controller, ref Rect bounds);
		[DllImport("QTMLClient.dll")]
		public static extern IntPtr MCGetControllerPort(IntPtr controller);
		/// <summary>
		/// A nonzero result means the controller consumed the event.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern ComponentResult MCIsPlayerEvent(IntPtr controller, ref EventRecord record);

		/// <summary>
		/// bool is marshaled by default as a four-byte value.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern ComponentResult MCEnableEditing(IntPtr controller, bool enabled);

		/// <summary>
		/// Pick the MCDoAction overload that matches the argument the chosen action expects: a
		/// flags value by ref or by value, a rectangle, or a raw pointer.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern ComponentResult MCDoAction(IntPtr controller, MovieControllerAction action, ref MovieControllerFlags flags);
		[DllImport("QTMLClient.dll")]
		public static extern ComponentResult MCDoAction(IntPtr controller, MovieControllerAction action, MovieControllerFlags flags);
		[DllImport("QTMLClient.dll")]
		public static extern ComponentResult MCDoAction(IntPtr controller, MovieControllerAction action, ref Rect bounds);
		[DllImport("QTMLClient.dll")]
		public static extern ComponentResult MCDoAction(IntPtr controller, MovieControllerAction action, IntPtr value);

		/// <summary>
		/// The delegate is marshaled to a native function pointer, so the caller must keep a
		/// reference to it for as long as it stays registered.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern ComponentResult MCSetActionFilter(IntPtr controller, MovieControllerActionFilterCallback callback);
		/// <summary>
		/// reference is an int handed back to the callback alongside each action.
		/// </summary>
		[DllImport("QTMLClient.dll")]
		public static extern ComponentResult MCSetActionFilterWithRefCon(IntPtr controller, MovieControllerActionFilterWithRefConCallback callback, int reference);
	}
}

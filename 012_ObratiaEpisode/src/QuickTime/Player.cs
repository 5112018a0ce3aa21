/*
 * Drives movie playback inside a native window through the QuickTime interop classes. The
 * constructor initializes the library and binds the window to a drawing port. Open or OpenTifo
 * then builds a movie, and OpenController wraps it in a hidden controller sized to the stored
 * width and height. The host has to feed window messages through MessageHook, so that the
 * controller sees native events and the port association follows the window's create, close and
 * destroy messages. Close releases the controller, the movie and the data reference in that order,
 * and Dispose also removes the port association and shuts the library down. The transport and
 * metering methods act on whatever movie handle is current.
 */
using System;

using Obratia.Outrun.Utilities.Logging;

namespace Obratia.Episode.QuickTime
{
	public class Player : IDisposable
	{
		/// <summary>
		/// These values are the Win32 codes for WM_CREATE, WM_DESTROY and WM_CLOSE, and MessageHook
		/// compares incoming messages against them.
		/// </summary>
		private const int WM_CREATE = 1;
		private const int WM_DESTROY = 2;
		private const int WM_CLOSE = 16;

		public delegate void ImportProgressChangedEventHandler(double percent);

		// Fields
		private ImportProgressChangedEventHandler importProgressChanged = null;
		/// <summary>
		/// Native window handle: set by the constructor and on WM_CREATE, and reset to Zero on
		/// WM_CLOSE, on WM_DESTROY and in Dispose.
		/// </summary>
		private IntPtr window = IntPtr.Zero;
		private IntPtr movie = IntPtr.Zero;
		private IntPtr controller = IntPtr.Zero;
		/// <summary>
		/// Media of the movie's first timecode track, set by OpenController. It stays unchanged
		/// when the movie has no such track.
		/// </summary>
		private IntPtr timecode = IntPtr.Zero;
		private int width = 0;
		private int height = 0;
		/// <summary>
		/// Data reference for the open movie, held until Close disposes it.
		/// </summary>
		private DataReference reference = null;
		/// <summary>
		/// Both callback delegates live in fields so they stay reachable by the garbage collector
		/// while native code holds pointers to them.
		/// </summary>
		private MovieProgressProcedure progress = null;
		private MovieControllerActionFilterCallback action = null;

		/// <summary>
		/// The explicit accessors fold every handler into one multicast delegate, which
		/// MovieProgress invokes.
		/// </summary>
		public event ImportProgressChangedEventHandler ImportProgressChanged
		{
			add { this.importProgressChanged = (ImportProgressChangedEventHandler)Delegate.Combine(this.importProgressChanged, value); }
			remove { this.importProgressChanged = (ImportProgressChangedEventHandler)Delegate.Remove(this.importProgressChanged, value); }
		}

		/// <summary>
		/// The library is initialized and EnterMovies runs before the port association is created.
		/// Width and height are only stored here and used later by OpenController.
		/// </summary>
		public Player(IntPtr window, int width, int height)
		{
			QTML.Initialize(QTML.Options.Default);
			Movies.EnterMovies();
			this.window = window;
			QTML.CreatePortAssociation(this.window, IntPtr.Zero, 0L);
			this.width = width;
			this.height = height;
		}

		~Player()
		{
			this.Dispose();
		}

		/// <summary>
		/// Close runs first so the controller and movie are released while the library is still
		/// active. Teardown then goes in the reverse order of the constructor.
		/// </summary>
		public void Dispose()
		{
			this.Close();
			IntPtr port = Quickdraw.GetNativeWindowPort(this.window);
			QTML.DestroyPortAssociation(port);
			this.window = IntPtr.Zero;

			Movies.ExitMovies();
			QTML.Terminate();

			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The movie box is shifted to the origin. For example, Left 20, Top 10, Right 340, Bottom
		/// 250 becomes 0, 0, 320, 240. The controller rectangle keeps that zero origin but takes
		/// its right and bottom edges from the stored size, and the casts to short wrap any value
		/// above 32767.
		/// </summary>
		private void OpenController()
		{
			Rect bounds = new Rect();
			Movies.GetMovieBox(this.movie, ref bounds);
			Quickdraw.MacOffsetRect(ref bounds, (short)(-bounds.Left), (short)(-bounds.Top));
			Movies.SetMovieBox(this.movie, ref bounds);

			bounds.Bottom = (short)this.height;
			bounds.Right = (short)this.width;

			// NotVisible hides the controller bar, and ScaleMovieToFit stretches the movie to the
			// rectangle.
			this.controller = Movies.NewMovieController(this.movie, ref bounds, NewMovieControllerFlags.ScaleMovieToFit | NewMovieControllerFlags.NotVisible);
			if (this.controller == IntPtr.Zero)
				throw new NullReferenceException("Cant create a movie controller");

			this.action = new MovieControllerActionFilterCallback(this.ActionFilter);
			Movies.MCSetActionFilter(this.controller, this.action);

			// The current flags are read before being written, so only UseWindowPalette is added
			// and the existing flags are kept.
			MovieControllerFlags flags = 0;
			Movies.MCDoAction(this.controller, MovieControllerAction.GetFlags, ref flags);
			flags |= MovieControllerFlags.UseWindowPalette;
			Movies.MCDoAction(this.controller, MovieControllerAction.SetFlags, flags);

			// Playback begins as soon as a movie is opened.
			Movies.StartMovie(this.movie);

			// The track index is 1-based, so index 1 asks for the first track of media type tmcd.
			int index = 1;
			IntPtr track = Movies.GetMovieIndTrackType(this.movie, index, OSType.tmcd, MovieTrackFlags.MediaType);
			if (track == IntPtr.Zero)
				return;

			this.timecode = Movies.GetTrackMedia(track);
		}

		/// <summary>
		/// Any previous movie is closed first. The window's port is then made the current graphics
		/// world before the movie is created from a data reference for the path.
		/// </summary>
		public void Open(string path)
		{
			this.Close();

			IntPtr port = Quickdraw.GetNativeWindowPort(this.window);
			Quickdraw.SetGWorld(port, IntPtr.Zero);

			this.reference = DataReference.GetDataReferenceForPath(path, QTPathStyle.Windows);
			if (this.reference == null)
				throw new ApplicationException("Error creating data reference");

			short resourceId = 0;
			// On a non-noErr result this throws, and the reference stays assigned until the next
			// Close.
			OSErr result = Movies.NewMovieFromDataRef(out this.movie, NewMovieFlags.Active, out resourceId, this.reference.Handle, this.reference.Type);
			if (result != OSErr.noErr)
				throw new QuickTimeException("Cant open the movie", result);

			this.OpenController();
		}

		/// <summary>
		/// Creates an empty movie and runs the default TIFO movie importer on the path, creating a
		/// new track at time 0. Progress arrives at MovieProgress and is passed on as
		/// ImportProgressChanged.
		/// </summary>
		public void OpenTifo(string path)
		{
			this.Close();

			IntPtr port = Quickdraw.GetNativeWindowPort(this.window);
			Quickdraw.SetGWorld(port, IntPtr.Zero);

			this.reference = DataReference.GetDataReferenceForPath(path, QTPathStyle.Windows);
			if (this.reference == null)
				throw new ApplicationException("Error creating data reference");

			this.movie = Movies.NewMovie(NewMovieFlags.Active);
			if (this.movie == IntPtr.Zero)
				throw new NullReferenceException("Cant create a movie controller");

			IntPtr importer;
			OSErr error = Components.OpenADefaultComponent(OSType.MovieImportType, OSType.TIFO, out importer);
			if (error != OSErr.noErr)
				throw new QuickTimeException("Unable to open TIFO importer", error);

			this.progress = new MovieProgressProcedure(this.MovieProgress);
			ComponentResult result = QuickTimeComponents.MovieImportSetProgressProc(importer, this.progress, 0);
			if (result != ComponentResult.NoError)
				throw new QuickTimeException("Error assigning progress function", result);

			IntPtr track;
			int duration;
			MovieImportFlags flags = MovieImportFlags.CreateTrack;
			// The returned track, duration and output flags are not used after the call.
			result = QuickTimeComponents.MovieImportDataRef(importer, this.reference.Handle, this.reference.Type, this.movie, IntPtr.Zero, out track, 0, out duration, flags, out flags);
			if (result != ComponentResult.NoError)
				throw new QuickTimeException("Unable to import movie", result);

			this.OpenController();
		}

		/// <summary>
		/// Each handle is checked and then reset, so calling this again does nothing further. The
		/// controller goes before the movie it was built on.
		/// </summary>
		public void Close()
		{
			if (this.controller != IntPtr.Zero)
			{
				Movies.DisposeMovieController(this.controller);
				this.controller = IntPtr.Zero;
			}

			if (this.movie != IntPtr.Zero)
			{
				Movies.DisposeMovie(this.movie);
				this.movie = IntPtr.Zero;
			}

			if (this.reference != null)
			{
				this.reference.Dispose();
				this.reference = null;
			}
		}

		/// <summary>
		/// Returns 0 for every action, so the controller keeps its default handling and this filter
		/// only logs size and movie changes. Idle actions return first, before any checks.
		/// </summary>
		private byte ActionFilter(IntPtr controller, ref MovieControllerAction action, IntPtr parameters)
		{
			if (action == MovieControllerAction.Idle)
				return 0;

			if (action == MovieControllerAction.ControllerSizeChanged)
			{
				Rect bounds = new Rect();
				ComponentResult result = Movies.MCGetControllerBoundsRect(this.controller, ref bounds);
				if (result == ComponentResult.NoError)
					Logger.DebugLog(string.Format("Player.ActionFilter: controller size changed {0},{1}", bounds.Right, bounds.Bottom));
			}

			if (action == MovieControllerAction.MovieChanged)
				Logger.DebugLog("Player.ActionFilter: movie changed");

			return 0;
		}

		/// <summary>
		/// Hands the Fixed progress value to the handlers as a double and returns noErr in every
		/// case. The handler reference is copied to a local before it is tested and invoked.
		/// </summary>
		private OSErr MovieProgress(IntPtr movie, MovieProgressMessage message, MovieProgressOperation operation, Fixed progress, int context)
		{
			ImportProgressChangedEventHandler handler = this.importProgressChanged;
			if (handler != null)
				handler(progress.DoubleValue);

			return OSErr.noErr;
		}

		/// <summary>
		/// Its parameters match a window-message hook. The message is first converted to an event
		/// record and offered to the controller when one exists. It returns Zero and never sets
		/// handled.
		/// </summary>
		public IntPtr MessageHook(IntPtr window, int message, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			IntPtr port = Quickdraw.GetNativeWindowPort(window);
			if (port != IntPtr.Zero)
			{
				EventRecord record = new EventRecord();
				QTML.NativeEventToMacEvent(ref message, ref record);
				if (this.controller != IntPtr.Zero)
					Movies.MCIsPlayerEvent(this.controller, ref record);
			}

			switch (message)
			{
				case WM_CREATE:
					Logger.DebugLog("Player.OnWindowEvent: WM_CREATE message received");
					QTML.CreatePortAssociation(window, IntPtr.Zero, 0L);
					this.window = window;
					break;

				// Uses the port looked up at the top. The window is then cleared, so a later
				// WM_DESTROY skips a second teardown.
				case WM_CLOSE:
					Logger.DebugLog("Player.OnWindowEvent: WM_CLOSE message received");
					this.Close();
					QTML.DestroyPortAssociation(port);
					this.window = IntPtr.Zero;
					break;

				case WM_DESTROY:
					Logger.DebugLog("Player.OnWindowEvent: WM_DESTROY message received");
					if (this.window != IntPtr.Zero)
					{
						this.Close();
						QTML.DestroyPortAssociation(port);
					}
					this.window = IntPtr.Zero;
					break;
			}

			return IntPtr.Zero;
		}

		/// <summary>
		/// The size is stored even without a controller, so the next OpenController uses it.
		/// </summary>
		public void Resize(int width, int height)
		{
			this.width = width;
			this.height = height;

			if (this.controller == IntPtr.Zero)
				return;

			Rect bounds = new Rect(0, 0, (short)height, (short)width);
			Movies.MCSetControllerBoundsRect(this.controller, ref bounds);
		}

		/// <summary>
		/// Rate One plays at normal speed, and Pause sets rate zero, which stops the movie at its
		/// current time.
		/// </summary>
		public void Play()
		{
			Movies.SetMovieRate(this.movie, Fixed.One);
		}

		public void Pause()
		{
			Movies.SetMovieRate(this.movie, Fixed.Zero);
		}

		public Fixed GetPlayRate()
		{
			return Movies.GetMovieRate(this.movie);
		}

		public void SetPlayRate(Fixed rate)
		{
			Movies.SetMovieRate(this.movie, rate);
		}

		/// <summary>
		/// Divides the duration in time units by the time scale. For example, 1800 units at scale
		/// 600 gives 3.0 seconds.
		/// </summary>
		public double GetDuration()
		{
			return (double)Movies.GetMovieDuration(this.movie) / (double)Movies.GetMovieTimeScale(this.movie);
		}

		public double GetPosition()
		{
			int time = Movies.GetMovieTime(this.movie, IntPtr.Zero);
			return (double)time / (double)Movies.GetMovieTimeScale(this.movie);
		}

		/// <summary>
		/// The cast truncates toward zero. For example, 1.2345 s at scale 600 gives 740.7, which
		/// becomes time value 740.
		/// </summary>
		public void SetPosition(double position)
		{
			int time = (int)(position * Movies.GetMovieTimeScale(this.movie));
			Movies.SetMovieTimeValue(this.movie, time);
		}

		public void SetVolume(short volume)
		{
			Movies.SetMovieVolume(this.movie, volume);
		}

		public short GetVolume()
		{
			return Movies.GetMovieVolume(this.movie);
		}

		/// <summary>
		/// Metering is switched on for the device mix on each call. Both records request two
		/// channels, and only the levels come back, not the peaks.
		/// </summary>
		public float[] GetAudioLevels()
		{
			Movies.SetMovieAudioVolumeMeteringEnabled(this.movie, QTAudioMeter.DeviceMix, 1);

			QTAudioVolumeLevels levels = new QTAudioVolumeLevels();
			levels.Channels = 2;

			QTAudioVolumeLevels peaks = new QTAudioVolumeLevels();
			peaks.Channels = 2;

			Movies.GetMovieAudioVolumeLevels(this.movie, QTAudioMeter.DeviceMix, ref levels, ref peaks);
			return levels.Levels;
		}
	}
}

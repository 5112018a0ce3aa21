/*
 * Drives a video preview over a native engine library: an import graph decodes the source file on
 * its own thread into a time-indexed cache, an optional second import graph does the same for an
 * encoded file, and a synchronous filter graph turns imported frames into filtered frames. Decoded
 * frames come back through callbacks into OnFrameImported, OnFrameEncoded and OnFrameFiltered,
 * which cache the latest frame of each kind, optionally draw a watermark, compose the frame for
 * the current PreviewMode and raise FramePreview. SetTime is the single seek entry and fans out to
 * whichever graphs the mode uses. Play starts a Player thread that steps time frame by frame,
 * paced against the frame rate and waiting on playLock for each new frame. Filters must be added
 * before StartFiltering, and Stop blocks until StopPlayback releases it through playbackStopLock.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using Obratia.Outrun.Utilities.Logging;

namespace Obratia.Episode
{
  public class Preview : IDisposable
  {
    #region entry points

    /// <summary>
    /// Copies a native frame buffer into the buffer a DataFrame owns; the size argument is a byte
    /// count.
    /// </summary>
    [DllImport("msvcrt.dll")]
    static extern IntPtr memcpy(IntPtr destination, IntPtr source, int size);

    /// <summary>
    /// Returns the engine handle that every graph and filter here is created from; the Shared
    /// property calls it once and keeps the result.
    /// </summary>
    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="engine_get_shared")]
    static extern IntPtr engine_get_shared([MarshalAs(UnmanagedType.LPStr)]string path);

    [DllImport("live_c_api.dll", CharSet=CharSet.Unicode, EntryPoint="engine_new_import_graph")]
    static extern IntPtr engine_new_import_graph(IntPtr engine, [MarshalAs(UnmanagedType.LPWStr)]string path, bool allow_image);

    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="engine_new_filter_graph")]
    static extern IntPtr engine_new_filter_graph(IntPtr engine, int width, int height, int datasize);

    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="graph_get_duration")]
    static extern float graph_get_duration(IntPtr graph);

    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="graph_get_rate")]
    static extern float graph_get_rate(IntPtr graph);

    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="graph_get_width")]
    static extern int graph_get_width(IntPtr graph);

    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="graph_get_height")]
    static extern int graph_get_height(IntPtr graph);

    /// <summary>
    /// Gives the native graph the callback it reports frames through; every caller here turns a
    /// false result into an exception.
    /// </summary>
    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="graph_setup")]
    static extern bool graph_setup(IntPtr graph, FrameProducedHandler callback);

    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="graph_set_time")]
    static extern void graph_set_time(IntPtr graph, float time);

    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="graph_set_frame")]
    static extern void graph_set_frame(IntPtr graph, float time, float duration, IntPtr data);

    /// <summary>
    /// A false result from graph_pull is how ImportGraph.Run learns that the source has no more
    /// frames.
    /// </summary>
    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="graph_pull")]
    static extern bool graph_pull(IntPtr graph);

    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="graph_destroy")]
    static extern void graph_destroy(IntPtr graph);

    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="engine_new_filter")]
    static extern IntPtr engine_new_filter(IntPtr engine, int id);

    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="graph_add_filter")]
    static extern void graph_add_filter(IntPtr graph, IntPtr filter);

    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="graph_add_watermark_filter")]
    static extern IntPtr graph_add_watermark_filter(IntPtr graph, IntPtr filter, [MarshalAs(UnmanagedType.LPStr)]string path);

    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="filter_config_set_int")]
    static extern void filter_config_set_int(IntPtr filter, [MarshalAs(UnmanagedType.LPStr)]string name, Int32 value);

    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="filter_config_set_float")]
    static extern void filter_config_set_float(IntPtr filter, [MarshalAs(UnmanagedType.LPStr)]string name, float value);

    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="filter_config_set_string")]
    static extern void filter_config_set_string(IntPtr filter, [MarshalAs(UnmanagedType.LPStr)]string name, [MarshalAs(UnmanagedType.LPStr)]string value);

    /// <summary>
    /// These two calls take a frame as raw dimensions, timing and a buffer, and they deliver their
    /// output through the callback argument rather than a return value; the bool result is not read
    /// here.
    /// </summary>
    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="apply_watermark_frame_to_frame")]
    static extern bool apply_watermark_frame_to_frame(IntPtr engine, int watermark_width, int watermark_height, float watermark_duration, int watermark_size, IntPtr watermark_data, int frame_width, int frame_height, float frame_duration, int frame_size, IntPtr frame_data, IntPtr watermark_filter, IntPtr watermark_resize, FrameProducedHandler callback);

    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="apply_resize_frame_to_frame")]
    static extern bool apply_resize_frame_to_frame(IntPtr engine, int frame_width, int frame_height, float time, float frame_duration, int frame_size, IntPtr frame_data, IntPtr resize_filter, FrameProducedHandler callback);

    [DllImport("live_c_api.dll", CharSet=CharSet.Ansi, EntryPoint="set_enging_debug_level")]
    static extern void set_enging_debug_level(int level);

    /// <summary>
    /// Fills MemoryStatus with the Win32 physical, page file and virtual memory counts;
    /// SetCacheSize reads only AvailablePhysical from it.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint="GlobalMemoryStatus")]
    public static extern void GlobalMemoryStatus(out MemoryStatus stat);
    #endregion //entry points
    #region Memory Status
    /// <summary>
    /// Field order and widths follow the Win32 MEMORYSTATUS layout, which sequential layout keeps
    /// for marshalling; all eight fields are 32-bit, so byte counts are capped at the UInt32 range.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MemoryStatus
   {
      public UInt32 Length;
      public UInt32 MemoryLoad;
      public UInt32 TotalPhysical;
      public UInt32 AvailablePhysical;
      public UInt32 TotalPageFile;
      public UInt32 AvailablePageFile;
      public UInt32 TotalVirtual;
      public UInt32 AvailableVirtual;
   };
    #endregion

    #region Public events
    /// <summary>
    /// Raised with the frame to show. While playing in Import or Encode mode it is the cached frame
    /// itself; in every other case it is the copy held in previewFrame.
    /// </summary>
    public delegate void FrameAvailableHandler(Frame frame);
    public event FrameAvailableHandler FramePreview;
    public delegate void EndOfPlaybackHandler();
    /// <summary>
    /// Raised by StopPlayback, on the thread that ended playback, before playing is cleared.
    /// </summary>
    public event EndOfPlaybackHandler EndOfPlayback;
    public delegate void WatermarkTooBigHAndler();
    /// <summary>
    /// Raised from ApplyWartermarkFrame when the watermark image is wider or taller than the
    /// resized import frame; the watermark is switched off at the same time.
    /// </summary>
    public event WatermarkTooBigHAndler WatermarkTooBig;
    #endregion

    #region Private events
    protected delegate void DataFrameAvailableHandler(DataFrame frame);
    protected delegate void EndOfImport();
    /// <summary>
    /// Signature of the native frame callback: frame size in pixels, time and duration in seconds,
    /// a timecode string, a byte count and a pointer to the pixel data. DataFrame copies the
    /// buffer, so later use does not depend on the native pointer.
    /// </summary>
    protected delegate void FrameProducedHandler(int width, int height, float time, float duration, [MarshalAs(UnmanagedType.LPStr)]string timecode, Int32 size, IntPtr data, int sequence);
    /// <summary>
    /// Only AddWatermarkFilter adds to this and only RemoveFilters clears it. Whether it is null
    /// also tells CacheFilteredFrame whether the watermark still has to be drawn.
    /// </summary>
    event DataFrameAvailableHandler FrameFilteredForWatermark;
    /// <summary>
    /// Holds OnFrameImportedResize while a size filter is in the graph; ResizeActive checks it to
    /// choose between resizing the raw frame and caching it unchanged.
    /// </summary>
    event DataFrameAvailableHandler FrameImportedForResize;
    public delegate void CacheStatusHandler(float start, float end);
    /// <summary>
    /// Static, so a single subscriber hears cache span updates from every import graph of every
    /// Preview. UpdateCache raises it on the import thread with start and end in seconds.
    /// </summary>
    public static event CacheStatusHandler CacheStatusChanged=null;
    #endregion

    #region Private events
    public delegate void PlaybackSlowHandler(float interval);
    /// <summary>
    /// Raised with play speed as a percentage of real time: 100 is on pace and lower values are
    /// slower. StopPlayback sends 100 to reset listeners.
    /// </summary>
    public event PlaybackSlowHandler PlaybackSlow;
    #endregion

    #region watermark members
    /// <summary>
    /// Corner index as read by ApplyWartermarkFrame: 0 top-left, 1 top-right, 2 bottom-right, 3
    /// bottom-left, with watermark_x and watermark_y as distances from those edges. Any other value
    /// leaves the watermark at 0,0 before clamping.
    /// </summary>
    int watermark_corner = 1;
    /// <summary>
    /// A percentage: 100 draws the watermark unchanged, and lower values scale its alpha.
    /// </summary>
    int watermark_opacity = 100;
    /// <summary>
    /// Time bounds in whole seconds for showing the watermark; -1 leaves that side unbounded.
    /// </summary>
    int watermark_start = -1;
    int watermark_end = -1;
    #endregion //watermark members

    #region Private members

    /// <summary>
    /// import decodes the source. encode, when a second path is given, decodes the file shown in
    /// Encode mode. filter is created lazily at the import frame size.
    /// </summary>
    private ImportGraph import;
    private FilterGraph filter;
    private ImportGraph encode;
    /// <summary>
    /// Decoded watermark image, filled by WatermarkFrameProduced when CreateWatermarkFrame pulls
    /// the watermark graph. While it is null, ApplyWartermarkFrame tries to create it again.
    /// </summary>
    private DataFrame watermarkFrame;
    private String watermarkFile;
    private Boolean watermarkUse;
    private Filter watermarkResizeFilter;
    /// <summary>
    /// The delegate handed to native code is kept in a field so it is not collected while the
    /// engine may still call it; resizeFrameProduced below works the same way.
    /// </summary>
    private FrameProducedHandler watermarkFrameProduced;
    private int watermark_x;
    private int watermark_y;
    /// <summary>
    /// Latest output of the import resize. ResizeFrameProduced sets it during
    /// apply_resize_frame_to_frame, and OnFrameImportedResize then caches it.
    /// </summary>
    private DataFrame resizeFrame;
    private Filter resizeFilter;
    private FrameProducedHandler resizeFrameProduced;

    /// <summary>
    /// previewLock guards previewFrame. playLock carries the Player handshake and is pulsed
    /// whenever a frame arrives or playback must stop. playbackStopLock lets Stop wait until
    /// StopPlayback has run.
    /// </summary>
    private object previewLock = new object();
    private object playLock = new object();
    private object playbackStopLock = new object();

    /// <summary>
    /// Latest frame of each kind: raw import, filtered, import passed through the size filter (or
    /// the raw frame when no resize runs), and encoded. Each is replaced, never changed in place,
    /// and readers lock the frame object they copy.
    /// </summary>
    private DataFrame cachedFrameImported;
    private DataFrame cachedFrameFiltered;
    private DataFrame cachedFrameImportedResize;
    private DataFrame cachedFrameEncoded;
    /// <summary>
    /// The composed frame for the current mode. UpdatePreviewFrame rebuilds it, and
    /// SubmitPreviewFrame sends it outside playback.
    /// </summary>
    private Frame previewFrame;
    private PreviewMode previewMode = PreviewMode.Filter;
    private float splitterPosition = 0.5f;
    private int splitterWidth = 3;

    /// <summary>
    /// Last accepted seek position in seconds; only SetTime assigns it, and only values in [0,
    /// import duration).
    /// </summary>
    private float time;

    /// <summary>
    /// ImportGraph.Run reads playing on the import thread, and ResizeActive reads it too.
    /// playStopping ends the Player loop. playHitEnd makes StopPlayback park near the end instead
    /// of on the current frame.
    /// </summary>
    private bool playing = false;
    private float playStartTime;
    Stopwatch playStopwatch;
    bool playStopping;
    bool playHitEnd;

    /// <summary>
    /// Frame period in milliseconds, computed by Play; a rate of 25 gives 40. Player uses it as its
    /// target interval.
    /// </summary>
    private int gInterval;

    /// <summary>
    /// Engine handle shared by every Preview, graph and filter in the process; it is created on the
    /// first use of Shared.
    /// </summary>
    private static IntPtr shared = IntPtr.Zero;
    private static bool trace = false;
    private static bool trace2 = false;
    #endregion //Private members

    #region Constructors

    /// <summary>
    /// A path that does not exist makes ImportGraph throw FileNotFoundException; Encode mode works
    /// only when the second constructor receives an encode path.
    /// </summary>
    public Preview(string importPath)
    {
      Init(importPath, null);
    }

    public Preview(string importPath, string encodePath)
    {
      Init(importPath, encodePath);
    }

    /// <summary>
    /// The finalizer reuses Dispose, which releases the graphs and suppresses further finalization.
    /// </summary>
    ~Preview()
    {
      Dispose();
    }

    /// <summary>
    /// Disposing an import graph stops and joins its decode thread before the native graph is
    /// destroyed. Each field is nulled, so a second call does nothing.
    /// </summary>
    public void Dispose()
    {
      if (import != null)
      {
        import.Dispose();
        import = null;
      }

      if (encode != null)
      {
        encode.Dispose();
        encode = null;
      }

      if (filter != null)
      {
        filter.Dispose();
        filter = null;
      }

      GC.SuppressFinalize(this);
    }

    #endregion //Constructors

    #region Properties

    /// <summary>
    /// Creates the engine once, rooted at the folder above the application's startup folder, and
    /// returns the cached handle after that.
    /// </summary>
    static private IntPtr Shared
    {
      get
      {
        if (shared != IntPtr.Zero)
        {
          return shared;
        }

        string path = Application.StartupPath + "/..";

        if (path == null)
        {
          throw (new InvalidOperationException("Engine.Path has not been set."));
        }
        
        shared = engine_get_shared(path);
        return shared;
      }
    }

    static public bool Trace
    {
      get
      {
        return trace;
      }
      set
      {
        trace = value;
      }
    }

    static public bool Trace2
    {
      get
      {
        return trace2;
      }
      set
      {
        trace2 = value;
      }
    }

    /// <summary>
    /// gets and sets the Preview mode, either filters or import
    /// </summary>
    public PreviewMode PreviewMode
    {
      get
      {
        return previewMode;
      }
      // Both import graphs are unpaused first. The switch then pauses whichever graph the new mode
      // does not use and re-seeks to time so the right cache fills. For example, Filter to Encode
      // pauses import and seeks encode, and Encode to Filter pauses encode and seeks import.
      // Moving between the filter modes only rebuilds the preview from the caches.
      set
      {
        // stop playback when switching modes
        if (playing == true && previewMode != value)
        {
          Stop();
        }

        // resume the import graphs
        if (encode != null)
        {
          encode.Pause = false;
        }
        import.Pause = false;

        PreviewMode oldMode = previewMode;
        previewMode = value;
        switch (oldMode)
        {
          case PreviewMode.Import:
            {
              if (PreviewMode.Encode == value)
              {
                import.Pause = true;
              }

              // re-cache when leaving import preview
              if (PreviewMode.Import != value)
              {
                SetTime(time);
              }
            }
            break;
          case PreviewMode.Encode:
            {
              if (PreviewMode.Encode != value)
              {
                // pause encode
                encode.Pause = true;
                SetTime(time);
              }
            }
            break;
          default:
            {
              if (PreviewMode.Encode == value)
              {
                import.Pause = true;
                SetTime(time);
              }
            }
            break;
        }
        // Rebuilding and submitting here shows the new mode at once from frames already cached,
        // even when no seek was made.
        UpdatePreviewFrame();
        SubmitPreviewFrame();
      }
    }

    /// <summary>
    /// gets and sets the width of the splitter in the dual-screen preview mode
    /// </summary>
    public int SplitterWidth
    {
      get
      {
        return splitterWidth;
      }
      // Takes effect on the next composed frame; setting it does not redraw.
      set
      {
        splitterWidth = value;
      }
    }

    /// <summary>
    /// gets and sets the dual-screen preview splitter axis position in frame fraction (0 = left extreme, 1 = right extreme)
    /// </summary>
    public float SplitterPosition
    {
      get
      {
        return splitterPosition;
      }
      // For example, 1.3 is stored as 1.0. CombineFrames then still keeps the splitter 10 pixels
      // from the edge.
      set
      {
        // clamp position to 0.0=1.0
        float newPosition = value;
        if (0.0f > newPosition) newPosition = 0.0f;
        if (1.0f < newPosition) newPosition = 1.0f;
        splitterPosition = newPosition;
        UpdatePreviewFrame();
        SubmitPreviewFrame();
      }
    }
    #endregion //Properties

    #region Public methods
    /// <summary>
    /// initializes
    /// </summary>
    void Init(string importPath, string encodePath)
    {
      // Sets the engine debug level before any graph exists.
      set_enging_debug_level(4);

      import = new ImportGraph(this, importPath);
      import.FrameImported += new DataFrameAvailableHandler(OnFrameImported);
      import.ImportEnd += new EndOfImport(OnImportEnded);

      // The encode graph exists only when a second path is given, and MultipleImports is true
      // exactly in that case.
      if (encodePath != null)
      {
        encode = new ImportGraph(this, encodePath);
        encode.FrameImported += new DataFrameAvailableHandler(OnFrameEncoded);
        encode.ImportEnd += new EndOfImport(OnImportEndedEncode);
      }

      InitFilterIgnore();
    }

    /// <summary>
    /// Filter types that AddFilter accepts but drops, returning null instead of adding them to the
    /// graph.
    /// </summary>
    List<String> filterIgnore;
    void InitFilterIgnore()
    {
      filterIgnore = new List<String>();
      filterIgnore.Add("frmr");
      filterIgnore.Add("ftim");
      filterIgnore.Add("inte");
      filterIgnore.Add("slmo");
      filterIgnore.Add("fiel");
      filterIgnore.Add("fade");
      filterIgnore.Add("vtro");
      filterIgnore.Add("scen");
      filterIgnore.Add("wate");
    }

    /// <summary>
    /// In Encode mode duration, start and rate come from the encode graph; in every other mode they
    /// come from the import graph.
    /// </summary>
    public float GetDuration()
    {
      if (PreviewMode.Encode == PreviewMode)
      {
        return encode.GetDuration();
      }
      else
      {
        return import.GetDuration();
      }
    }

    public float GetStart()
    {
      if (PreviewMode.Encode == PreviewMode)
      {
        return encode.GetStart();
      }
      else
      {
        return import.GetStart();
      }
    }

    public float GetRate()
    {
      if (PreviewMode.Encode == PreviewMode)
      {
        return encode.GetRate();
      }
      else
      {
        return import.GetRate();
      }
    }

    /// <summary>
    /// Starts the decode thread at time 0, and a repeat call while it is alive does nothing. The
    /// thread then waits in CheckWait until SetTime delivers a position.
    /// </summary>
    public void StartImporting()
    {
      if (import.IsActive)
      {
        return;
      }

      import.Start(0.0f);
    }

    /// <summary>
    /// All filters must be added before this call, because AddFilter throws once the graph is
    /// active. After starting, the import graphs switch to TimeOverride so every SetTime request
    /// reaches them.
    /// </summary>
    public void StartFiltering()
    {
      if (filter == null)
      {
        filter = new FilterGraph(this, import.GetWidth(), import.GetHeight());
      }

      if (filter.IsActive)
      {
        return;
      }

      filter.Start(0.0f);

      if (import != null)
      {
        import.TimeOverride();
      }

      if (encode != null)
      {
        encode.TimeOverride();
      }
    }

    public void StartEncoding()
    {
      if (encode != null)
      {
        if (encode.IsActive)
        {
          return;
        }

        encode.Start(0.0f);
      }
    }

    /// <summary>
    /// Takes the same lock as OnFrameImported, so no imported frame is pushed into the filter graph
    /// while it is torn down. AddFilter afterwards builds a fresh, inactive graph.
    /// </summary>
    public void RemoveFilters()
    {
      lock (this)
      {
        FrameFilteredForWatermark = null;

        watermarkFrame = null;
        watermarkUse = false;
        watermarkResizeFilter = null;
        watermark_opacity = 100;
        watermark_start = -1;
        watermark_end = -1;

        if (filter != null)
        {
          filter.Dispose();
          filter = null;
        }

        RemoveImportResizeFilter();

        // Requests a collection so that dropped frames, whose native buffers are freed only by
        // their finalizers, can be reclaimed.
        GC.Collect();
      }
    }

    /// <summary>
    /// Adds a filter by its four-character type, creating the filter graph on first use. Returns
    /// null for types in filterIgnore and when the engine rejects the type.
    /// </summary>
    public Filter AddFilter(String type)
    {
      if (filter == null)
      {
        filter = new FilterGraph(this, import.GetWidth(), import.GetHeight());
      }

      if (filter.IsActive)
      {
        throw (new InvalidOperationException("Filter graph is active, RemoveFilters() then AddFilter()."));
      }

      if (filterIgnore.Contains(type))
      {
        return null;
      }

      Filter newFilter = filter.AddFilter(type);

      if (type == "tmcd")
      {
        newFilter.SetParameter("preview", 1);
      }

      // A size filter is also attached to the raw import path. cachedFrameImportedResize then
      // matches the filtered frame size, which split views and watermark placement compare
      // against.
      if (type == "size")
      {
        AddImportResizeFilter(newFilter);
      }

      return newFilter;
    }

    /// <summary>
    /// Only records the request. CreateWatermarkFrame decodes the image lazily on the first
    /// filtered frame, and the handler added here draws it onto every filtered frame.
    /// </summary>
    public void AddWatermarkFilter(String path)
    {
      // create watermark frame
      watermarkUse = true;
      watermarkFrameProduced=new FrameProducedHandler(WatermarkFrameProduced);
      watermarkFile = path;
      FrameFilteredForWatermark += new DataFrameAvailableHandler(OnFrameFilteredForWatermark);
    }

    /// <summary>
    /// The caller configures the returned filter. CreateWatermarkFrame adds it to the watermark
    /// graph when it builds that graph, so its parameters must be set before the first filtered
    /// frame.
    /// </summary>
    public Filter AddWatermarkResizeFilter()
    {
      Filter resizeFilter=Filter.NewFilter("size");
      watermarkResizeFilter = resizeFilter;
      return resizeFilter;
    }

    public void SetParameter(Filter pFilter,String name, String value)
    {
      if (pFilter.Type == "size" && name == "width")
      {
        // Adding 1 and clearing the lowest bit rounds an odd width up: 641 becomes 642 and 640
        // stays 640. A non-numeric value throws from int.Parse.
        int ow = (int.Parse(value) + 1) & -2; // we only want even numbers, round up
        pFilter.SetParameter(name, ow);
        return;
      }
      
      pFilter.SetParameter(name, value);
    }

    /// <summary>
    /// Unknown parameter names are ignored. Values are parsed as integers, so a non-numeric value
    /// throws FormatException.
    /// </summary>
    public void SetWatermarkParameter(string parameter, string value)
    {
      switch(parameter)
      {
        case "corner": 
          watermark_corner=int.Parse(value);
          break;
        case "watermark_x": 
          watermark_x=int.Parse(value);
          break;
        case "watermark_y": 
          watermark_y=int.Parse(value);
          break;
        case "opacity": 
          watermark_opacity=int.Parse(value);
          break;
        case "start-time": 
          watermark_start=int.Parse(value);
          break;
        case "end-time": 
          watermark_end=int.Parse(value);
          break;
      }
    }

    /// <summary>
    /// Times below 0 or at or past the import duration are ignored, even in Encode mode, so the
    /// stored time stays within range for both graphs.
    /// </summary>
    public void SetTime(float time)
    {
      if (import == null)
      {
        return;
      }

      if (time < 0.0f)
      {
        return;
      }

      if (time >= import.GetDuration())
      {
        return;
      }

      this.time = time;

      SetImportTime(this.time);
      SetEncodeTime(this.time);
    }

    public bool IsPlaying()
    {
      return playing;
    }

    /// <summary>
    /// Returns right after starting the Player thread, which begins at the middle of the frame
    /// currently cached for the mode.
    /// </summary>
    public void Play()
    {
      playing = true;
      playStopping = false;
      playStartTime = time;

      float rate = (PreviewMode.Encode == PreviewMode) ? (float)encode.GetRate() : import.GetRate();
      // Rate is in frames per second: at 25 the interval is (1/25)*1000 = 40 ms.
      gInterval = (int)((1.0f / rate) * 1000.0);

      Thread playerThread = new Thread(Player);
      playerThread.Start();
    }

    /// <summary>
    /// Blocks the caller until StopPlayback has run on the Player thread. The pulse under playLock
    /// wakes Player if it is waiting for a frame.
    /// </summary>
    public void Stop()
    {
      lock (playLock)
      {
        playStopping = true;
        Monitor.PulseAll(playLock);
      }

      // Player plays back only in Import and Encode modes; in any other mode it returns without
      // StopPlayback, so no pulse comes.
      if (PreviewMode.Import != PreviewMode && PreviewMode.Encode != PreviewMode)
      {
        return;
      }

      lock (playbackStopLock)
      {
        Monitor.Wait(playbackStopLock);
      }
    }
    #endregion

    #region Protected methods
    protected void SetImportTime(float time)
    {
      // single import graph, don't update while any of the preview modes are being done from the encode graph
      if (!MultipleImports || PreviewMode.Encode != PreviewMode)
      {
        import.SetTime(time);
      }
    }

    /// <summary>
    /// The frame is set before the time because FilterGraph.Run reads the stored frame when the
    /// time is applied.
    /// </summary>
    protected void SetFilterTime(float time, DataFrame frame)
    {
      if (filter == null)
      {
        return;
      }

      filter.SetFrame(frame);
      filter.SetTime(time);
    }

    protected void SetEncodeTime(float time)
    {
      // dual import graph, only update encoder when encode preview is actually being done
      if (encode != null && MultipleImports && PreviewMode.Encode == PreviewMode)
      {
        encode.SetTime(time);
      }
    }

    /// <summary>
    /// Runs on whatever thread ended playback, normally Player, and expects a cached frame for the
    /// current mode. After reaching the end it parks 1% of a frame before the duration; otherwise
    /// it parks 1% into the current frame, so a frame at 2.00..2.04 gives 2.0004.
    /// </summary>
    protected void StopPlayback()
    {
      if (EndOfPlayback != null)
      {
        EndOfPlayback();
      }

      if (PlaybackSlow!=null)
      {
        PlaybackSlow(100);
      }
      
      playing = false;

      DataFrame cache = (PreviewMode.Encode == PreviewMode) ? cachedFrameEncoded : cachedFrameImported;
      if (playHitEnd)
      {
        SetTime(GetDuration() - cache.Duration * 0.01f);
      }
      else
      {
        SetTime(cache.Start + cache.Duration * 0.01f);
      }

      playHitEnd = false;

      // Releases the caller waiting in Stop; a Pulse sent with no waiter is lost.
      lock (playbackStopLock)
      {
        Monitor.Pulse(playbackStopLock);
      }
    }

    /// <summary>
    /// Each call seeks to the start time plus the stopwatch's elapsed seconds. At the import
    /// duration it seeks 1.01 frames before the end and sets the stop flag, and the next call runs
    /// StopPlayback.
    /// </summary>
    protected void PlayCallback(object sender)
    {
      if (playStopping == true)
      {
        StopPlayback();
        return;
      }

      float playTime = playStartTime + (playStopwatch.ElapsedMilliseconds / 1000.0f);
      if (playTime >= import.GetDuration())
      {
        float duration = (PreviewMode.Encode == PreviewMode) ? cachedFrameEncoded.Duration : cachedFrameImported.Duration;
        SetTime(GetDuration() - duration * 1.01f);
        playStopping = true;
        playHitEnd = true;
        return;
      }

      SetTime(playTime);
    }

    /// <summary>
    /// holds a newly available frame from the import graph
    /// </summary>
    /// <param name="frame"></param>
    protected void OnFrameImported(DataFrame frame)
    {
      // Runs on the import thread. Under the Preview lock the frame goes to the resize path when
      // ResizeActive, and is otherwise cached unchanged as the resize copy. In the filter modes it
      // is also pushed through the filter graph at its midpoint, for example 1.00 + 0.04*0.5 =
      // 1.02, so the time lands inside the frame.
      if (frame != null)
      {
        lock (this)
        {
          if (true == ResizeActive)
          {
            FrameImportedForResize(frame);
          }
          else // still need to cache it for later:
          {
            CacheImportedFrameResize(frame);
          }
          
          CacheImportedFrame(frame);

          if (filter != null && filter.IsActive && PreviewMode.Import != PreviewMode && PreviewMode.Encode != PreviewMode)
          {
            SetFilterTime(frame.Start + (frame.Duration * 0.5f), frame);
          }

          UpdatePreviewFrame();
        }

        // Submitting happens outside the lock, so FramePreview handlers do not run while holding
        // it.
        SubmitPreviewFrame();
      }

      // Runs even for a null frame, and wakes Player when it is waiting for its next frame.
      lock (playLock)
      {
        Monitor.PulseAll(playLock);
      }
    }

    protected void OnFrameImportedResize(DataFrame frame)
    {
      if (frame != null)
      {
        // The native resize delivers its result through resizeFrameProduced, which sets
        // resizeFrame; whatever value is found afterwards is cached. It stays null only until the
        // first output arrives.
        apply_resize_frame_to_frame(Shared, frame.Image.Width, frame.Image.Height, frame.Start, frame.Duration, frame.Size, frame.Data, resizeFilter.Handle, resizeFrameProduced);
        if (resizeFrame != null)
        {
          CacheImportedFrameResize(resizeFrame);
        }
      }
    }

    /// <summary>
    /// holds a newly available frame from the filter graph
    /// </summary>
    /// <param name="frame"></param>
    protected void OnFrameFiltered(DataFrame frame)
    {
      // The watermark handler runs first because it draws into the frame's own bitmap, so the
      // frame that is cached already carries the watermark.
      if (FrameFilteredForWatermark != null)
      {
        FrameFilteredForWatermark(frame);
      }
      
      if (frame != null)
      {
        CacheFilteredFrame(frame);
      }
    }

    /// <summary>
    /// holds a newly available frame from the encode import graph
    /// </summary>
    /// <param name="frame"></param>
    protected void OnFrameEncoded(DataFrame frame)
    {
      // Unlike OnFrameImported, a null frame still rebuilds and submits the preview from the
      // existing cache.
      if (frame != null)
      {
        CacheEncodedFrame(frame);
      }
      UpdatePreviewFrame();

      SubmitPreviewFrame();

      lock (playLock)
      {
        Monitor.PulseAll(playLock);
      }
    }

    /// <summary>
    /// If the source ends while playing, Player stops with the end flag set, so StopPlayback parks
    /// just before the duration. Outside playback the event is ignored.
    /// </summary>
    protected void OnImportEnded()
    {
      if (true == playing)
      {
        lock (playLock)
        {
          playStopping = true;
          playHitEnd = true;
          Monitor.PulseAll(playLock);
        }

      }
    }

    /// <summary>
    /// Same handling as OnImportEnded, for the encode graph.
    /// </summary>
    protected void OnImportEndedEncode()
    {
      if (true == playing)
      {
        lock (playLock)
        {
          playStopping = true;
          playHitEnd = true;
          Monitor.PulseAll(playLock);
        }
      }
    }
    #endregion

    /// <summary>
    /// Playback loop on its own thread; it plays only in Import and Encode modes. It waits for a
    /// first cached frame. Each step then seeks, waits on playLock for the frame that seek
    /// produces, and moves playTime 10% of a frame past that frame's end, so the next seek lands in
    /// the next frame: a frame at 1.00..1.04 gives 1.044.
    /// </summary>
    void Player()
    {
      int startInterval = gInterval;
      int currentInterval = startInterval;
      
      MeanFilter filterPlaybackTime = new MeanFilter(100, 0.0f);
      // The leftover filter is constructed with 100 and 0. The speed filter is constructed with
      // 1000/currentInterval, which is 25 at 40 ms, and with 150.
      MeanFilter filterPlaySpeed = new MeanFilter(1000 / currentInterval, 150f);

      float playTime;
      long start_time_1 = Environment.TickCount;

      if (PreviewMode.Import == PreviewMode)
      {
        lock (playLock)
        {
          // Waits once for the first frame to be cached; OnFrameImported pulses playLock after
          // each frame.
          if (cachedFrameImported == null)
          {
            Monitor.Wait(playLock);
          }
          playTime = cachedFrameImported.Start + (cachedFrameImported.Duration * 0.5f);
        }
      }
      else if (PreviewMode.Encode == PreviewMode)
      {
        lock (playLock)
        {
          if (cachedFrameEncoded == null)
          {
            Monitor.Wait(playLock);
          }
          playTime = cachedFrameEncoded.Start + (cachedFrameEncoded.Duration * 0.5f);
        }
      }
      else
      {
        playing = false;
        return;
      }

      while (playStopping == false)
      {
        // time 1 measurement start
        long time_1 = Environment.TickCount - start_time_1;

        lock (playLock)
        {
          // Checked again under the lock, so a Stop that pulsed before Player got here is not
          // followed by a wait that nothing would end.
          if (playStopping == false)
          {
            SetTime(playTime);
            Monitor.Wait(playLock);
          }
        }
        playTime = (PreviewMode.Import == PreviewMode) ? cachedFrameImported.End + cachedFrameImported.Duration * 0.1f : cachedFrameEncoded.End + cachedFrameEncoded.Duration * 0.1f;

        // diffMilli is the time spent seeking and waiting for one frame. leftTime is what remains
        // of the target interval, and it is negative when decoding ran late.
        long time_2 = Environment.TickCount - start_time_1;
        int diffMilli = (int)(time_2 - time_1);
        int leftTime = currentInterval - diffMilli;

        UpdateCurrentInterval(filterPlaybackTime, leftTime, ref currentInterval, startInterval, playTime);

        ReportPlaySlow(filterPlaySpeed, diffMilli, startInterval);

        // Compared with the import duration in every mode, as SetTime does.
        if (playTime >= import.GetDuration())
        {
          float duration = (PreviewMode.Encode == PreviewMode) ? cachedFrameEncoded.Duration : cachedFrameImported.Duration;
          SetTime(GetDuration() - duration * 0.01f);
          playStopping = true;
          playHitEnd = true;
        }

        // Same measurement as diffMilli. Player sleeps only for the positive rest of
        // currentInterval, so after a late frame it continues at once.
        int usedInterval=(int)(time_2-time_1);
        int leftInterval = currentInterval - usedInterval;

        if (leftInterval > 0)
        {
          Thread.Sleep(leftInterval);
        }
      }

      // Reached after every kind of stop: Stop, end of import, or playTime reaching the duration.
      StopPlayback();
    }

    /// <summary>
    /// Speed as a percentage: an interval of 40 ms and a step of 50 ms give 40*100/50 = 80. A zero
    /// step counts as 200 instead of dividing by zero.
    /// </summary>
    private void ReportPlaySlow(MeanFilter filterPlaySpeed, int diffMilli, int interval)
    {
      if (0 == diffMilli) // diff is zero:
      {
        filterPlaySpeed.Add(200.0f);
      }
      else // diff is non-zero, play speed in percent
      {
        filterPlaySpeed.Add( (interval*100.0f) / diffMilli);
      }

      if (PlaybackSlow != null)
      {
        PlaybackSlow(filterPlaySpeed.Value);
      }
    }

    /// <summary>
    /// Adapts the frame interval. When playTime comes within two intervals of the import cache end,
    /// a negative leftover stretches it: interval 40, current 40 and a filtered leftover of -10
    /// give 50. Later, positive leftovers shrink it back but never below interval: 50 with a
    /// leftover of 5 gives 45.
    /// </summary>
    private void UpdateCurrentInterval(MeanFilter filter, int leftTime, ref int currentInterval, int interval, float playTime)
    {
      filter.Add(leftTime);
      Int32 filteredLeftTime = (Int32)filter.Value;

      // Compared in milliseconds: with a cache ending at 10.0 s and an interval of 40, any
      // playTime above 9.92 s sets b.
      Boolean b = (import.Cache.End * 1000.0f - 2 * interval) < (playTime * 1000.0f);
      if (b)
      {
       if (filteredLeftTime < interval - currentInterval)
        {
          currentInterval = currentInterval - filteredLeftTime;
        }
      }

      if (currentInterval > interval)
      {
        if (filteredLeftTime > 0)
        {
          currentInterval = currentInterval - filteredLeftTime;
          if (currentInterval < interval)
          {
            currentInterval = interval;
          }
        }
      }
    }

    private Boolean MultipleImports
    {
      get
      {
        return encode != null;
      }
    }

    /// <summary>
    /// Resizing runs only outside playback; during playback the raw frame is cached as the resize
    /// copy instead.
    /// </summary>
    private Boolean ResizeActive
    {
      get
      {
        return FrameImportedForResize != null && playing==false;
      }
    }

    private void OnFrameFilteredForWatermark(DataFrame frame)
    {
      ApplyWartermarkFrame(frame);
    }

    /// <summary>
    /// Called back by the native resize, and copies the output into a new DataFrame.
    /// </summary>
    private void ResizeFrameProduced(int width, int height, float time, float duration, [MarshalAs(UnmanagedType.LPStr)]string timecode, Int32 size, IntPtr data, int sequence)
    {
      // create the resize frame
      resizeFrame = new DataFrame(width, height, time, duration, size, data);
    }

    /// <summary>
    /// Called back when the watermark graph is pulled, and copies the decoded image into a new
    /// DataFrame.
    /// </summary>
    private void WatermarkFrameProduced(int width, int height, float time, float duration, [MarshalAs(UnmanagedType.LPStr)]string timecode, Int32 size, IntPtr data, int sequence)
    {
      // create the watermark frame
      watermarkFrame = new DataFrame(width, height, time, duration, size, data);
    }

    /// <summary>
    /// Returns true while either frame is still missing, so nothing is rejected before both sizes
    /// are known. A watermark that is too large also clears watermarkUse, so later frames skip
    /// drawing until AddWatermarkFilter is called again.
    /// </summary>
    private bool VerifyWatermarkSettings()
    {
      if (watermarkFrame == null || cachedFrameImportedResize==null)
      {
        return true;
      }
      bool result=true;
      if (watermarkFrame.Image.Width > cachedFrameImportedResize.Image.Width)
      {
        result=false;
      }
      if (watermarkFrame.Image.Height > cachedFrameImportedResize.Image.Height)
      {
        result=false;
      }
      if (result==false)
      {
        watermarkUse = false;
      }
      return result;
    }

    /// <summary>
    /// Builds a separate import graph for the watermark file that allows image input, adds the
    /// optional resize filter, and pulls once at time 0. The frame arrives through
    /// WatermarkFrameProduced into watermarkFrame. If the file is missing the method returns
    /// quietly, and the next frame tries again.
    /// </summary>
    private void CreateWatermarkFrame()
    {
      if (watermarkUse && watermarkFile!=null)
      {
        if (File.Exists(watermarkFile) == false)
        {
          return;
        }
        
        IntPtr watermarkGraphHandle = engine_new_import_graph(Shared, watermarkFile, true);

        if (watermarkGraphHandle == IntPtr.Zero)
        {
          throw(new NullReferenceException("Unable to create watermark graph."));
        }

        if (watermarkResizeFilter != null)
        {
          graph_add_filter(watermarkGraphHandle, watermarkResizeFilter.Handle);
        }
        if (false == graph_setup(watermarkGraphHandle, watermarkFrameProduced))
        {
          throw(new ApplicationException("Unable to setup watermark graph."));
        }

        graph_set_time(watermarkGraphHandle, 0.0f);
        graph_pull(watermarkGraphHandle);
      }
    }

    /// <summary>
    /// Decodes the watermark on first use and rejects one larger than the resized import frame. It
    /// then skips frames outside the start and end seconds, places the watermark by corner, and
    /// draws it in place.
    /// </summary>
    void ApplyWartermarkFrame(Frame frame)
    {
      if (watermarkUse && watermarkFrame == null)
      {
        CreateWatermarkFrame();
      }

      if (watermarkUse && watermarkFrame != null)
      {
        if (watermarkUse && VerifyWatermarkSettings() == false)
        {
          if (WatermarkTooBig != null)
          {
            WatermarkTooBig();
          }

          return;
        }

        // check start and end times
        if (watermark_start!=-1 && frame.End < watermark_start)
        {
          return;
        }
        if (watermark_end!=-1 && frame.Start > watermark_end)
        {
          return;
        }

        System.Drawing.Point point=new System.Drawing.Point(0, 0);

        int fw = frame.Image.Width;
        int fh = frame.Image.Height;
        int ww = watermarkFrame.Image.Width;
        int wh = watermarkFrame.Image.Height;

        // For corner 1 with a 640-wide frame, a 100-wide watermark and watermark_x of 10: X = 640
        // - 100 - 10 = 530.
        switch (watermark_corner)
        {
        case 0:
          point.X = watermark_x;
          point.Y = watermark_y;
          break;
        case 1:
          point.X = fw - ww - watermark_x;
          point.Y = watermark_y;
          break;
        case 2:
          point.X = fw - ww - watermark_x;
          point.Y = fh - wh - watermark_y;
          break;
        case 3:
          point.X = watermark_x;
          point.Y = fh - wh - watermark_y;
          break;
        }

        if (point.X < 0)
        {
          point.X = 0;
        }

        if (point.Y < 0)
        {
          point.Y = 0;
        }

        // The right and bottom limits use the resized import frame, not the frame being drawn on.
        // VerifyWatermarkSettings has already ensured the watermark fits inside it, so these
        // results stay at or above 0.
        if (point.X + ww > cachedFrameImportedResize.Image.Width)
        {
          point.X = cachedFrameImportedResize.Image.Width - ww;
        }

        if (point.Y + wh > cachedFrameImportedResize.Image.Height)
        {
          point.Y = cachedFrameImportedResize.Image.Height - wh;
        }

        // At full opacity the image is drawn directly, without a colour matrix.
        if (watermark_opacity==100)
        {
          // default drawing
          Graphics fg = Graphics.FromImage(frame.Image);
          fg.DrawImage(watermarkFrame.Image, point);
          return;
        }

        // process opacity for watermark image
        System.Drawing.Imaging.ColorMatrix cm = new System.Drawing.Imaging.ColorMatrix();
        // Identity on red, green, blue and the homogeneous term, with alpha scaled by opacity: 40
        // gives 0.4, so every pixel's alpha is multiplied by 0.4.
        cm.Matrix00 = cm.Matrix11 = cm.Matrix22 = cm.Matrix44 = 1.0f;
        cm.Matrix33 = (float)watermark_opacity/(float)100.0f;
        ImageAttributes ia = new ImageAttributes();
        ia.SetColorMatrix(cm);
        Graphics g= Graphics.FromImage(frame.Image);
        g.DrawImage(watermarkFrame.Image, new Rectangle(point.X, point.Y, watermarkFrame.Image.Width, watermarkFrame.Image.Height), 0, 0, watermarkFrame.Image.Width, watermarkFrame.Image.Height, GraphicsUnit.Pixel, ia);
      }
    }

    /// <summary>
    /// Hooks the size filter into the raw import path. The callback delegate is stored so native
    /// code keeps a live reference.
    /// </summary>
    void AddImportResizeFilter(Filter filter)
    {
      resizeFilter = filter;
      resizeFrameProduced = new FrameProducedHandler(ResizeFrameProduced);
      FrameImportedForResize += new DataFrameAvailableHandler(OnFrameImportedResize);
    }

    void RemoveImportResizeFilter()
    {
      resizeFrameProduced = null;
      FrameImportedForResize = null;
    }

    /// <summary>
    /// Each Cache method locks the outgoing frame while it swaps the reference, so a reader in
    /// UpdatePreviewFrame that holds that frame's lock finishes first. The first assignment has
    /// nothing to lock on.
    /// </summary>
    void CacheImportedFrameResize(DataFrame frameImportResize)
    {
      if (cachedFrameImportedResize != null)
      {
        lock (cachedFrameImportedResize)
        {
          cachedFrameImportedResize = frameImportResize;
        }
      }
      else
      {
        cachedFrameImportedResize = frameImportResize;
      }
    }

    void CacheFilteredFrame(DataFrame frameFiltered)
    {
      // The watermark is drawn into the bitmap, which wraps this frame's buffer, so the frame data
      // itself changes before it is cached. With a watermark handler attached it is already drawn.
      if (FrameFilteredForWatermark == null)
      {
        ApplyWartermarkFrame(frameFiltered);
      }

      if (cachedFrameFiltered != null)
      {
        lock (cachedFrameFiltered)
        {
          cachedFrameFiltered = frameFiltered;
        }
      }
      else
      {
        cachedFrameFiltered = frameFiltered;
      }
    }

    void CacheImportedFrame(DataFrame frameImported)
    {
      if (cachedFrameImported != null)
      {
        lock (cachedFrameImported)
        {
          cachedFrameImported = frameImported;
        }
      }
      else
      {
        cachedFrameImported = frameImported;
      }
    }

    void CacheEncodedFrame(DataFrame frameEncoded)
    {
      if (cachedFrameEncoded != null)
      {
        lock (cachedFrameEncoded)
        {
          cachedFrameEncoded = frameEncoded;
        }
      }
      else
      {
        cachedFrameEncoded = frameEncoded;
      }
    }

    /// <summary>
    /// During playback only Import and Encode send frames, and they send the cached DataFrame
    /// itself rather than a copy; previewFrame only has to be non-null. Outside playback the
    /// composed previewFrame is sent under previewLock.
    /// </summary>
    void SubmitPreviewFrame()
    {
      if (playing)
      {
        if (FramePreview != null && previewFrame != null)
        {
          if (PreviewMode.Import == PreviewMode)
          {
            FramePreview(cachedFrameImported);
          }
          else
          {
            if (PreviewMode.Encode == PreviewMode)
            {
              FramePreview(cachedFrameEncoded);
            }
          }
        }
      }
      else
      {
        lock (previewLock)
        {
          if (FramePreview != null && previewFrame != null)
          {
            FramePreview(previewFrame);
          }
        }
      }
    }

    /// <summary>
    /// produces the preview frame for the current preview mode from the cached frames
    /// </summary>
    void UpdatePreviewFrame()
    {
      // Locks are always taken in the order filtered frame, then resized or raw import frame, then
      // previewLock.
      switch (PreviewMode)
      {
        case PreviewMode.Filter:
          {
            if (cachedFrameFiltered != null)
            {
              lock (cachedFrameFiltered)
              {
                lock (previewLock)
                {
                  previewFrame = new Frame(cachedFrameFiltered);
                }
              }
            }
          } break;
        // FilterRight puts the unfiltered resized frame left of the splitter and the filtered
        // frame right of it; FilterLeft swaps them. CombineFrames returns null for unequal sizes,
        // which leaves previewFrame null and stops SubmitPreviewFrame from sending.
        case PreviewMode.FilterRight:
          {
            if (cachedFrameFiltered != null && cachedFrameImportedResize!=null)
            {
              lock (cachedFrameFiltered)
              {
                lock (cachedFrameImportedResize)
                {
                  lock (previewLock)
                  {
                    previewFrame = Frame.CombineFrames(cachedFrameImportedResize, cachedFrameFiltered, SplitterPosition, splitterWidth,cachedFrameFiltered.Start, cachedFrameFiltered.End);
                  }
                }
              }
            }
          } break;
        case PreviewMode.FilterLeft:
          {
            if (cachedFrameFiltered != null && cachedFrameImportedResize!=null)
            {
              lock (cachedFrameFiltered)
              {
                lock (cachedFrameImportedResize)
                {
                  lock (previewLock)
                  {
                    previewFrame = Frame.CombineFrames(cachedFrameFiltered, cachedFrameImportedResize, SplitterPosition, splitterWidth, cachedFrameFiltered.Start, cachedFrameFiltered.End);
                  }
                }
              }
            }
          } break;
        // Falls back to the raw frame until a resize copy exists.
        case PreviewMode.FilterOff:
          {
            if (cachedFrameImportedResize != null)
            {
              lock (cachedFrameImportedResize)
              {
                lock (previewLock)
                {
                  previewFrame = new Frame(cachedFrameImportedResize);
                }
              }
            }
            else if (cachedFrameImported != null)
            {
              lock (cachedFrameImported)
              {
                lock (previewLock)
                {
                  previewFrame = new Frame(cachedFrameImported);
                }
              }
            }
          } break;
        // While playing, these two modes leave previewFrame unchanged, because SubmitPreviewFrame
        // sends the cached frame directly.
        case PreviewMode.Import:
          {
            if (playing == false && cachedFrameImported != null)
            {
              lock (cachedFrameImported)
              {
                lock (previewLock)
                {
                  previewFrame = new Frame(cachedFrameImported);
                }
              }
            }
          } break;
        case PreviewMode.Encode:
          {
            if (playing == false && cachedFrameEncoded != null)
            {
              lock (previewLock)
              {
                previewFrame = new Frame(cachedFrameEncoded);
              }
            }
          } break;
      }
    }

    /// <summary>
    /// represents an engine filter and its parameters
    /// </summary>
    public class Filter : IDisposable
    {
      #region Public methods
      /// <summary>
      /// Packs the first four ASCII characters into an int with the first character in the high
      /// byte. The bytes are reversed and then read in little-endian order, so "size" gives
      /// 's'&lt;&lt;24 | 'i'&lt;&lt;16 | 'z'&lt;&lt;8 | 'e'. A type shorter than four characters
      /// throws IndexOutOfRangeException.
      /// </summary>
      public static Filter NewFilter(String type)
      {
#pragma warning disable 0675
        byte[] bytes = Encoding.ASCII.GetBytes(type);
        byte swap = bytes[0];
        bytes[0] = bytes[3];
        bytes[3] = swap;
        swap = bytes[1];
        bytes[1] = bytes[2];
        bytes[2] = swap;
        int id = BitConverter.ToInt32(bytes, 0);
#pragma warning restore 0675

        // Null when the engine rejects the id; FilterGraph.AddFilter and Preview.AddFilter pass
        // that null on.
        IntPtr filterHandle = Preview.engine_new_filter(Shared, id);
        if (filterHandle == IntPtr.Zero)
        {
          return null;
        }

        return new Filter(type, filterHandle);
      }
      #endregion
      #region private members

      private String type;
      private IntPtr handle = IntPtr.Zero;

      #endregion

      #region Constructors

      public Filter(String type, IntPtr handle)
      {
        this.type = type;
        this.handle = handle;
      }

      ~Filter()
      {
        Dispose();
      }

      public void Dispose()
      {
        GC.SuppressFinalize(this);
      }

      #endregion //constructors

      #region properties

      public String Type
      {
        get
        {
          return type;
        }
      }

      public IntPtr Handle
      {
        get
        {
          return handle;
        }
      }

      #endregion //properties

      #region Public methods

      /// <summary>
      /// Each overload forwards to the engine's typed config call for this filter's handle.
      /// </summary>
      public void SetParameter(String name, int value)
      {
        filter_config_set_int(handle, name, value);
      }

      public void SetParameter(String name, float value)
      {
        filter_config_set_float(handle, name, value);
      }

      public void SetParameter(String name, String value)
      {
        filter_config_set_string(handle, name, value);
      }

      #endregion
    }

    /// <summary>
    /// class for container of filters, used inside filter graph
    /// </summary>
    protected class FilterList : List<Filter>
    {
      #region Constructors

      public FilterList()
      {
      }

      #endregion //Constructors

      #region Public methods

      /// <summary>
      /// returns the first filter of the given type, or null
      /// </summary>
      public Filter GetFilter(String type)
      {
        foreach (Filter filter in this)
          if (filter.Type.Equals(type))
            return filter;

        return null;
      }

      #endregion
    }

    /// <summary>
    /// A bitmap with a time span in seconds. The base form is used for preview and composed frames,
    /// and DataFrame adds an unmanaged buffer behind the bitmap.
    /// </summary>
    public class Frame
    {
      #region Public methods

      /// <summary>
      /// Draws the columns left of the splitter from frameLeft and the rest from frameRight, at the
      /// same pixel positions, then paints a white bar over the splitter. With width 640, position
      /// 0.5 and splitterWidth 3: splitter 320, halfWidth 1, and a bar from 319 to 321, two pixels
      /// wide.
      /// </summary>
      public static Frame CombineFrames(Frame frameLeft, Frame frameRight, float splitterPosition, int splitterWidth, float start, float end)
      {
        // frame sizes must be equal
        if (frameLeft.Image.Width != frameRight.Image.Width || frameLeft.Image.Height != frameRight.Image.Height)
        {
          return null;
        }

        Frame cfframe = new Frame();
        cfframe.start = start;
        cfframe.end = end;

        int displayWidth = frameLeft.Image.Width;
        int displayHeight = frameLeft.Image.Height;
        int halfWidth = splitterWidth / 2;
        int splitter = (int)(splitterPosition * displayWidth);
        // Keeps the splitter at least 10 pixels from each edge: position 0.01 on 640 pixels gives
        // 6, which is raised to 10. Frames narrower than 20 pixels get a centred splitter instead.
        const int MIN_SPLITTER = 10;

        if (displayWidth < MIN_SPLITTER * 2)
        {
          // frame is too small for our controls, center the splitter
          splitter = displayWidth / 2;
        }
        else if (splitter < MIN_SPLITTER)
        {
          // clamp to visible range
          splitter = MIN_SPLITTER;
        }
        else if (splitter > (displayWidth - MIN_SPLITTER))
        {
          splitter = displayWidth - MIN_SPLITTER;
        }

        int splitterLeft = splitter - halfWidth;
        int splitterRight = splitter + halfWidth;
        if (0 > splitterLeft) splitterLeft = 0;
        // Keeps the bar inside the image: left is at least 0 and right is at most width - 1.
        if (displayWidth <= splitterRight) splitterRight = displayWidth - 1;

        // left frame data:
        int leftStart = 0;
        int leftEnd = splitter;
        int leftWidth = leftEnd - leftStart;
        // right frame data:
        int rightStart = leftEnd;
        int rightEnd = displayWidth;
        int rightWidth = rightEnd - rightStart;

        cfframe.image = new Bitmap(displayWidth, displayHeight);

        Graphics canvas = Graphics.FromImage(cfframe.image);

        Rectangle rectLeft = new Rectangle(leftStart, 0, leftWidth, displayHeight);
        canvas.DrawImage(frameLeft.Image, rectLeft, rectLeft, GraphicsUnit.Pixel);

        Rectangle rectRight = new Rectangle(rightStart, 0, rightWidth, displayHeight);
        canvas.DrawImage(frameRight.Image, rectRight, rectRight, GraphicsUnit.Pixel);

        Rectangle rectVertical = new Rectangle(splitterLeft, 0, splitterRight - splitterLeft, displayHeight);
        canvas.FillRectangle(new SolidBrush(Color.FromArgb(255, 255, 255)), rectVertical);

        return cfframe;
      }
      #endregion
      #region Members

      protected float start;
      protected float end;
      protected Bitmap image;
      #endregion //Members
      #region Constructors

      protected Frame()
      {
      }

      /// <summary>
      /// new Bitmap(Image) copies the pixels, so the copy no longer depends on the source frame's
      /// native buffer.
      /// </summary>
      public Frame(Frame frame)
      {
        image = new System.Drawing.Bitmap(frame.Image);
        start = frame.Start;
        end = frame.End;
      }
      #endregion //Constructors
      #region Properties

      public float Start
      {
        get
        {
          return start;
        }
      }

      public float End
      {
        get
        {
          return end;
        }
        // End can be set so that FrameCache.AddFrame can stretch a frame over a skipped gap.
        set
        {
          end = value;
        }
      }

      public float Duration
      {
        get
        {
          return end - start;
        }
      }
      #endregion //Properties
      #region Public methods

      /// <summary>
      /// Half-open span: start is inside and end is not, so adjacent frames never both claim the
      /// same time.
      /// </summary>
      public bool ContainsTime(float time)
      {
        return time >= start && time < end;
      }
      #endregion

      public Bitmap Image
      {
        get
        {
          return image;
        }
      }
    }

    public class DataFrame : Frame
    {
      #region Public methods

      public static bool ContainsTime(Frame frame, float time)
      {
        if (frame == null)
        {
          return false;
        }

        return frame.ContainsTime(time);
      }
      #endregion
      #region Private members

      private Int32 size;
      private IntPtr data;
      #endregion //Private members
      #region Constructors

      /// <summary>
      /// Copies size bytes from the native pointer into an unmanaged buffer it owns, and wraps that
      /// buffer in a 32-bit RGB bitmap with a row stride of width*4. For example, 640x480 gives
      /// 2560-byte rows over 1,228,800 bytes, and size must cover that. Drawing on Image therefore
      /// changes Data as well.
      /// </summary>
      public DataFrame(int width, int height, float time, float duration, Int32 size, IntPtr data)
      {
        start = time;
        end = time + duration;
        this.size = size;
        this.data = Marshal.AllocHGlobal(this.size);
        memcpy(this.data, data, this.size);

        // A zero width or height gets a 1x1 placeholder bitmap that is not tied to the copied
        // buffer.
        if (width == 0 || height == 0)
        {
          // make an empty image
          image = new Bitmap(1, 1, 4, System.Drawing.Imaging.PixelFormat.Format32bppRgb, new IntPtr(0));
        }
        else
        {
          image = new Bitmap(width, height, width * 4, System.Drawing.Imaging.PixelFormat.Format32bppRgb, this.data);
        }

        // Tag points back to this frame, so holding only the Bitmap keeps the DataFrame reachable,
        // and with it the unmanaged buffer the Bitmap reads.
        image.Tag = this;
      }

      /// <summary>
      /// The unmanaged buffer is released only by this finalizer.
      /// </summary>
      ~DataFrame()
      {
        Clear();
        GC.SuppressFinalize(this);
      }
      #endregion //Constructors
      #region Private methods

      private void Clear()
      {
        if (data != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(data);
          data = IntPtr.Zero;
        }
      }
      #endregion //Private methods
      #region Properties

      public Int32 Size
      {
        get
        {
          return size;
        }
      }

      public IntPtr Data
      {
        get
        {
          return data;
        }
      }
      #endregion //Properties
    }

    /// <summary>
    /// Ordered list of decoded frames that form one continuous time span. Start and End are the
    /// first frame's start and the last frame's end, and both are 0 when the list is empty.
    /// </summary>
    public class FrameCache : List<DataFrame>
    {
      #region Constructors

      public FrameCache()
      {
      }
      #endregion //Constructors
      #region Properties

      public float Start
      {
        get
        {
          if (Count == 0)
          {
            return 0.0f;
          }

          return this[0].Start;
        }
      }

      public float End
      {
        get
        {
          if (Count == 0)
          {
            return 0.0f;
          }

          return this[Count - 1].End;
        }
      }
      #endregion //Properties
      #region Public methods

      /// <summary>
      /// returns true if time is in the time span the graph has been cached
      /// </summary>
      /// <param name="time"></param>
      /// <returns></returns>
      public bool ContainsTime(float time)
      {
        if (Count == 0)
        {
          return false;
        }

        if (time < Start)
        {
          return false;
        }

        if (time >= End)
        {
          return false;
        }

        return true;
      }

      /// <summary>
      /// returns true if range is fully contained in the time span the graph has been cached
      /// </summary>
      public bool ContainsRange(float start, float end)
      {
        // With an empty cache Start and End are both 0, so only a range at 0 counts as contained.
        return start >= Start && end <= End;
      }

      /// <summary>
      /// inserts a frame in the cache, cache is adjusted so that the frame start time and duration are a continuous span
      /// </summary>
      /// <param name="frame"></param>
      public void AddFrame(DataFrame frame, bool caching)
      {
        // did we get the same frame again?
        if (ContainsTime(frame.Start + (frame.Duration / 2.0f)) == true)
        {
          return;
        }

        // While caching contiguously, a gap is closed by stretching the last frame to the new
        // start. For a cache at 0.00..0.04 and a frame of length 0.04 at 0.08, the check at 0.06
        // misses and the last end becomes 0.08. After a seek (caching false), a frame that does
        // not follow the cached span clears the cache first.
        if (caching)
        {
          // did we skip a frame? 
          if (Count > 0 && ContainsTime(frame.Start - (frame.Duration / 2.0f)) == false)
          {
            this[Count - 1].End = frame.Start;
          }
        }
        else
        {
          if (ContainsTime(frame.Start - (frame.Duration / 2.0f)) == false)
          {
            Clear();
            GC.Collect();
          }
        }

        Add(frame);
      }

      /// <summary>
      /// returns a frame for a specified time, or null if the frame is not cached
      /// </summary>
      /// <param name="time"></param>
      /// <returns></returns>
      public DataFrame GetFrame(float time)
      {
        if (Count == 0)
        {
          return null;
        }

        for (int i = 0; i < Count; i++)
        {
          if (this[i].ContainsTime(time))
          {
            return this[i];
          }
        }

        return null;
      }

      /// <summary>
      /// removes old unusable frames
      /// </summary>
      public void RestrictRange(float start, float end)
      {
        // end is not used, so this works like RestrictStart: it walks from the front removing
        // frames that end at or before start, and stops at the first frame it checks that ends
        // later.
        for (int i = 0; i < Count; i++)
        {
          if (this[i].End <= start)
          {
            RemoveAt(i);
            GC.Collect();
          }
          else
          {
            break;
          }
        }
      }

      public void RestrictStart(float start)
      {
        for (int i = 0; i < Count; i++)
        {
          if (this[i].End <= start)
          {
            RemoveAt(i);
            GC.Collect();
          }
          else
          {
            break;
          }
          }
      }

      public void RestrictEnd(float end)
      {
        // Walks from the back, dropping frames that start after end, and stops at the first that
        // does not. Removing from the back leaves lower indexes in place.
        for (int i = Count - 1; i >= 0; i--)
        {
          if (this[i].Start > end)
          {
            RemoveAt(i);
            GC.Collect();
          }
          else
          {
            break;
          }
        }
      }
      #endregion
    }

    /// <summary>
    /// graph class 
    /// abstract, used for base functionality for graph work, sync or async event handling
    /// </summary>
    protected abstract class Graph : IDisposable
    {
      #region Public methods

      abstract public void SetTime(float time);
      #endregion
      #region Members

      /// <summary>
      /// handle is the native graph and is destroyed by Dispose. time is the last requested
      /// position in seconds. active is the run flag; clearing it stops the decode loop.
      /// </summary>
      protected IntPtr handle = IntPtr.Zero;
      protected Preview preview;
      protected FrameProducedHandler produced;
      protected float time;
      protected bool active;
      #endregion //Members
      #region Constructors

      public Graph(Preview preview)
      {
        this.preview = preview;
        // Created once and stored, so the callback passed to graph_setup stays alive as long as
        // the graph.
        produced = new FrameProducedHandler(FrameProduced);
      }
      ~Graph()
      {
        Dispose();
      }

      /// <summary>
      /// The handle is zeroed after it is destroyed, so repeated Dispose calls, including one from
      /// the finalizer, destroy it only once.
      /// </summary>
      public virtual void Dispose()
      {
        if (handle != IntPtr.Zero)
        {
          graph_destroy(handle);
          handle = IntPtr.Zero;
        }

        GC.SuppressFinalize(this);
      }

      #endregion //Constructors
      #region Properties

      abstract public bool IsActive
      {
        get;
      }
      #endregion //Properties
      #region Event methods

      abstract protected void FrameProduced(int width, int height, float time, float duration, [MarshalAs(UnmanagedType.LPStr)]string timecode, Int32 size, IntPtr data, int sequence);
      #endregion
      #region Public methods

      abstract public void Start(float time);
      #endregion
      #region Protected methods

      abstract protected void Run();
      #endregion
    }

    /// <summary>
    /// runs a synchronously updated, uri-loading graph. it computes when asked to, then informs the frame produced delegate
    /// </summary>
    protected abstract class GraphSync : Graph
    {
      public GraphSync(Preview preview)
        : base(preview)
      {
      }
      #region Properties Graph member implementation

      /// <summary>
      /// Runs the graph on the caller's thread straight away.
      /// </summary>
      public override void SetTime(float time)
      {
        this.time = time;
        Run();
      }

      override public bool IsActive
      {
        get
        {
          return active;
        }
      }
      #endregion //Properties
      #region Public methods

      /// <summary>
      /// No thread is started; active only records that the native graph has its callback and can
      /// be run by SetTime.
      /// </summary>
      override public void Start(float time)
      {
        if (false == graph_setup(handle, produced))
        {
          throw (new ApplicationException("Unable to setup graph."));
        }

        this.time = time;
        active = true;
      }
      #endregion
    }

    /// <summary>
    /// graph class 
    /// runs an asynchronously updated, uri-loading graph. it works through a separate thread
    /// </summary>
    protected abstract class GraphAsync : Graph
    {
      #region Members

      protected Thread thread;
      #endregion //Members

      public GraphAsync(Preview preview)
        : base(preview)
      {
      }
      #region Public methods

      /// <summary>
      /// Clearing active under the lock and pulsing wakes a loop that is waiting in CheckWait, so
      /// it sees Quiting and returns. Joining before base.Dispose keeps the thread from using the
      /// native handle after it is destroyed.
      /// </summary>
      public override void Dispose()
      {
        if (thread != null)
        {
          lock (this)
          {
            active = false;
            Monitor.PulseAll(this);
          }

          thread.Join();
          thread = null;
        }

        base.Dispose();
        GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Callers must hold the lock on this object, because Monitor.PulseAll throws
      /// SynchronizationLockException otherwise; ImportGraph.SetTime calls it inside lock (this).
      /// </summary>
      override public void SetTime(float time)
      {
        this.time = time;
        Monitor.PulseAll(this);
      }
      #endregion
      #region Properties Graph member implementation

      override public bool IsActive
      {
        get
        {
          if (thread == null)
          {
            return false;
          }
          return thread.IsAlive;
        }
      }
      #endregion
      #region Public methods

      /// <summary>
      /// active is set before the thread starts, so Run does not see Quiting on its first check.
      /// </summary>
      override public void Start(float time)
      {
        if (false == graph_setup(handle, produced))
        {
          throw (new ApplicationException("Unable to setup graph."));
        }

        this.time = time;
        thread = new Thread(Run);
        active = true;
        thread.Start();
      }
      #endregion
    }

    /// <summary>
    /// runs the import graph (uri-loading) on its own thread
    /// </summary>
    protected class ImportGraph : GraphAsync
    {
      #region Private members

      /// <summary>
      /// EpsFloatComp is the tolerance for treating two times as equal. cacheMemUse is the share of
      /// free physical memory the cache may plan for. cacheTimeSpanMin is the smallest cache span
      /// in seconds.
      /// </summary>
      const float EpsFloatComp = 0.0001f;
      FrameCache cache = new FrameCache();
      bool firstFrame = true;
      float cacheMemUse = 0.5f;
      float cacheTimeSpanMin = 0.5f;
      #endregion //Private members
      #region Events

      public event DataFrameAvailableHandler FrameImported;
      public event EndOfImport ImportEnd;
      #endregion //Events
      #region Constructors

      public ImportGraph(Preview preview, string path)
        : base(preview)
      {
        if (File.Exists(path) == false)
        {
          throw (new FileNotFoundException("Media file does not exist.", path));
        }

        // The engine receives the path as a file:/ URI; the existence check above turns a bad path
        // into FileNotFoundException first.
        handle = engine_new_import_graph(Shared, "file:/" + path, false);

        if (handle == IntPtr.Zero)
        {
          throw (new NullReferenceException("Unable to create import graph."));
        }

        cacheTimeSpan = cacheTimeSpanMin;
      }

      /// <summary>
      /// After this call every SetTime request is applied; StartFiltering turns it on.
      /// </summary>
      public void TimeOverride()
      {
        timeOverride = true;
      }
      #endregion //Constructors
      #region Public methods

      public int GetWidth()
      {
        if (handle == IntPtr.Zero)
        {
          throw (new InvalidOperationException());
        }

        return graph_get_width(handle);
      }

      public int GetHeight()
      {
        if (handle == IntPtr.Zero)
        {
          throw (new InvalidOperationException());
        }

        return graph_get_height(handle);
      }

      public float GetDuration()
      {
        if (handle == IntPtr.Zero)
        {
          throw (new InvalidOperationException());
        }

        return graph_get_duration(handle);
      }

      public float GetStart()
      {
        // Time of the first decoded frame, and 0 until that frame arrives.
        return startTime;
      }

      public float GetRate()
      {
        if (handle == IntPtr.Zero)
        {
          throw (new InvalidOperationException());
        }

        return graph_get_rate(handle);
      }
      #endregion
      #region Properties

      /// <summary>
      /// True while the decode thread is blocked in CheckWait.
      /// </summary>
      public bool Waiting
      {
        get
        {
          return waiting;
        }
      }

      /// <summary>
      /// While set, Run stops pulling frames and waits; the PreviewMode setter pauses whichever
      /// graph the mode does not show.
      /// </summary>
      public bool Pause
      {
        get
        {
          return pause;
        }
        set
        {
          pause = value;
        }
      }

      public FrameCache Cache
      {
        get
        {
          return cache;
        }
      }
      #endregion //Properties
      #region Public methods

      /// <summary>
      /// Until TimeOverride is on, a request is dropped when it is within EpsFloatComp of the
      /// current time or above EpsFloatComp, so only a move back to about 0 gets through. An
      /// accepted request sets timeUpdated and, under the lock, pulses the decode thread.
      /// </summary>
      public override void SetTime(float time)
      {
        if (timeOverride == false)
        {
          if (Math.Abs(time - this.time) < EpsFloatComp || time > EpsFloatComp)
          {
            return;
          }
        }

        lock (this)
        {
          timeUpdated = true;
          base.SetTime(time);
        }
      }
      #endregion
      #region Private members

      /// <summary>
      /// timeUpdated is a pending seek raised by SetTime. timeUpdatedFrame marks the loop pass that
      /// handles it, which makes FrameProduced add to the cache in seek mode. timeChanged records
      /// whether the requested time differs from curTime. cacheEndOfVideo is set when graph_pull
      /// reports no more frames.
      /// </summary>
      bool timeUpdated;
      bool timeUpdatedFrame;
      bool timeChanged;
      bool waiting;
      bool playing;
      float cacheTimeSpan;
      bool pause;
      float startTime;
      bool cacheEndOfVideo;

      bool timeOverride;
      #endregion //Private members
      #region Private methods

      /// <summary>
      /// returns the frame at the time
      /// </summary>
      private DataFrame GetFrame(float time)
      {
        DataFrame frame;
        lock (this)
        {
          // Looks up the frame covering the graph's current time, under the lock.
          frame = cache.GetFrame(this.time);
        }
        return frame;
      }
      #endregion //Private methods
      #region Event methods

      /// <summary>
      /// The first frame sizes the cache and fixes startTime. Every frame is copied, added to the
      /// cache, and passed on when it covers the current time.
      /// </summary>
      protected override void FrameProduced(int width, int height, float time, float duration, [MarshalAs(UnmanagedType.LPStr)]string timecode, Int32 size, IntPtr data, Int32 sequence)
      {
        if (time < 0.0f)
        {
          time = 0.0f;
        }

        // set up cache size on first frame
        if (firstFrame)
        {
          SetCacheSize(size, duration);
          startTime = time;
        }

        // create cached frame first
        DataFrame frame = new DataFrame(width, height, time, duration, size, data);

        // cache size is inadequate, or user has skipped in filters controls - restart cache
        float cacheEnd;
        lock (this)
        {
          cacheEnd = cache.End;
          // After a seek, frames are added in reset mode, so a frame that does not follow the
          // cached span clears the cache. If the end moved back, the end-of-video flag is dropped
          // so pulling resumes.
          cache.AddFrame(frame, !timeUpdatedFrame);
          if (cache.End < cacheEnd)
          {
            cacheEndOfVideo = false;
          }
        }

        // is this the frame currently selected? if so, pass it to preview engine
        if (frame.ContainsTime(this.time) || firstFrame)
        {
          // The first frame is passed on even when it does not cover the current time.
          MakeFrameAvailable(frame);
        }

        if (firstFrame)
        {
          firstFrame = false;
        }
      }

      /// <summary>
      /// Decode loop. It waits for a first seek, then on each pass takes the pending time and
      /// serves or seeks it. It then either pulls the next frame or sleeps in CheckWait, when the
      /// cache already covers cacheTimeSpan ahead, the graph is paused or the source has ended.
      /// </summary>
      protected override void Run()
      {
        CheckWait();

        float curTime = float.NaN;

        while (true)
        {
          if (Quiting == true)
          {
            return;
          }

          playing = preview.playing;
          try
          {
            UpdateTime(ref curTime);
          }
          catch (Exception e)
          {
            // Errors are logged and the loop continues, so one failed seek or pull does not end
            // the decode thread.
            Logger.Log(Logger.LogLevel.CRITICAL, this, "Error update time: " + e);
          }

          if (UpdateCache(curTime) == true || pause == true || cacheEndOfVideo == true)
          {
            CheckWait();
          }
          else
          {
            try
            {
              // A false pull means there are no more frames; the flag makes the next pass wait
              // instead of pulling again.
              cacheEndOfVideo = graph_pull(handle) == false ? true : false;
            }
            catch (Exception e)
            {
              Logger.Log(Logger.LogLevel.CRITICAL, this, "Error importing next frame: " + e);
            }
          }
        }
      }

      /// <summary>
      /// if the time has not changed, do a wait on the current time, time updates will call
      /// SetTime. if time changes, then re-pull the graph.
      /// </summary>
      private void CheckWait()
      {
        // Returns at once when quitting, or when a seek is pending and the graph is not paused;
        // otherwise it sleeps until SetTime or Dispose pulses. Clearing cacheEndOfVideo after
        // waking lets pulling resume after a seek back from the end.
        lock (this)
        {
          if (Quiting || (timeUpdated && pause == false))
          {
            return;
          }

          waiting = true;
          Monitor.Wait(this);
          waiting = false;
          cacheEndOfVideo = false;
        }
      }

      /// <summary>
      /// the import-graph is told to stop computing frames
      /// </summary>
      bool Quiting
      {
        // Inverted view of active; Dispose clears active to make Run return.
        set
        {
          active = !value;
        }
        get
        {
          return !active;
        }
      }

      /// <summary>
      /// Under the lock it clamps time to startTime and moves any pending seek into curTime. A seek
      /// inside the cached span is answered from the cache; otherwise the native graph is moved
      /// there. When the source has ended and curTime is at or past the last frame's start, the
      /// last frame is shown and ImportEnd fires.
      /// </summary>
      void UpdateTime(ref float curTime)
      {
        timeUpdatedFrame = false;
        DataFrame frame;

        lock (this)
        {
          if (time < startTime)
          {
            time = startTime;
            curTime = time;
          }

          timeChanged = (curTime == time) ? false : true;

          if (timeUpdated == true)
          {
            timeUpdated = false;
            timeUpdatedFrame = true;
            curTime = time;
          }
        }

        if (timeUpdatedFrame == true)
        {
          if (cache.ContainsTime(curTime) == true)
          {
            frame = GetFrame(curTime);
            if (frame != null)
            {
              MakeFrameAvailable(frame);
            }
          }
          else
          {
            graph_set_time(handle, curTime);
          }
        }

        if (cacheEndOfVideo == true && cache.Count > 0 && curTime >= cache[cache.Count - 1].Start)
        {
          MakeFrameAvailable(cache[cache.Count - 1]);
          ImportEnd();
        }
      }
      
      /// <summary>
      /// update cache, return true if cache updated and looks good
      /// </summary>
      bool UpdateCache(float curTime)
      {
        // remove cache prematurely
        cache.RestrictStart(curTime - cacheTimeSpan);
        // The target span is cacheTimeSpan on either side of curTime: a span of 2 s at 10 s keeps
        // frames from 8 s on and wants them up to 12 s. Near the end the target stops half a frame
        // before the duration, or at curTime when nothing is cached.
        float cacheEnd = curTime + cacheTimeSpan;
        if (cacheEnd > GetDuration())
        {
          if (cache.Count > 0)
          {
            cacheEnd = GetDuration() - (cache[0].Duration / 2.0f);
          }
          else
          {
            cacheEnd = curTime;
          }
        }

        if (CacheStatusChanged != null)
        {
          CacheStatusChanged(cache.Start,cache.End);
        }

        // True tells Run that the cache is full enough to wait; false makes it pull another frame.
        bool containsRange = cache.ContainsRange(curTime, cacheEnd);

        return containsRange;
      }

      /// <summary>
      /// set cache timer size dependant on available memory and data rate
      /// </summary>
      void SetCacheSize(int size, float duration)
      {
        // Sizes the span so that three times its data fits in half of free physical memory. Frames
        // of 1,228,800 bytes every 0.04 s make 30,720,000 bytes a second; with 1,000,000,000 bytes
        // free, 500,000,000 / 92,160,000 gives about 5.4 s. The minimum is 0.5 s.
        MemoryStatus memStatus = new MemoryStatus();
        GlobalMemoryStatus(out memStatus);
        uint available = memStatus.AvailablePhysical;

        float sizePerSec = size / duration;
        float availableForCache = ((float)available) * cacheMemUse;
        cacheTimeSpan = availableForCache / (sizePerSec * 3.0f);

        if (cacheTimeSpan < cacheTimeSpanMin)
        {
          cacheTimeSpan = cacheTimeSpanMin;
        }
      }
      #endregion
      #region Event methods

      /// <summary>
      /// calls the frame available handler with a decoded frame
      /// </summary>
      void MakeFrameAvailable(DataFrame frame)
      {
        if (FrameImported != null)
        {
          FrameImported(frame);
        }
      }
      #endregion
    }

    /// <summary>
    /// runs a synchronous filter graph. frames are set explicitly
    /// </summary>
    protected class FilterGraph : GraphSync
    {
      #region Members

      DataFrame decode;
      DataFrame encode;
      FilterList filters = new FilterList();
      #endregion //Members
      #region Constructors

      public FilterGraph(Preview preview, int width, int height)
        : base(preview)
      {
        // The buffer size argument allows three bytes per pixel, so 640x480 gives 921,600.
        handle = engine_new_filter_graph(Shared, width, height, width * height * 3);
        if (handle == IntPtr.Zero)
        {
          throw (new NullReferenceException("Unable to create filter graph."));
        }
      }
      #endregion //Properties
      #region Public methods

      /// <summary>
      /// adds a new filter to the filter graph by its fourcc type
      /// </summary>
      public Filter AddFilter(String type)
      {
        Filter filter = Filter.NewFilter(type);
        if (filter == null)
        {
          return null;
        }

        filters.Add(filter);

        graph_add_filter(handle, filter.Handle);
        return filter;
      }

      public override void SetTime(float time)
      {
        base.SetTime(time);
      }
      #endregion
      #region Event methods

      /// <summary>
      /// sets the input frame for the filter graph, typically called before setting the time stamp
      /// </summary>
      public void SetFrame(DataFrame frame)
      {
        decode = frame;
      }

      /// <summary>
      /// gets the output frame for filter graph
      /// </summary>
      public DataFrame GetFrame()
      {
        return encode;
      }
      #endregion
      #region Event methods

      /// <summary>
      /// Copies the output into a new DataFrame, keeps it as the last output, and passes it to the
      /// owner, which watermarks and caches it.
      /// </summary>
      protected override void FrameProduced(int width, int height, float time, float duration, [MarshalAs(UnmanagedType.LPStr)]string timecode, Int32 size, IntPtr data, int sequence)
      {
        if (time < 0.0f)
        {
          time = 0.0f;
        }

        DataFrame frame = new DataFrame(width, height, time, duration, size, data);

        encode = frame;
        preview.OnFrameFiltered(encode);
      }
      #endregion
      #region Protected methods

      /// <summary>
      /// Does nothing when the graph has not been started or when the last output already covers
      /// the requested time. Otherwise it hands the frame from SetFrame to the native graph at that
      /// frame's own start and pulls, so the output arrives through FrameProduced.
      /// </summary>
      protected override void Run()
      {
        float lastTime = float.NaN;

        lock (this)
        {
          if (active == false)
          {
            return;
          }

          if (lastTime != time)
          {
            lastTime = time;
          }

          if (DataFrame.ContainsTime(encode, lastTime) == true)
          {
            return;
          }
        }

        DataFrame frame;

        lock (this)
        {
          frame = decode;
        }

        // With no input frame yet there is nothing to filter.
        if (frame == null)
        {
          return;
        }

        graph_set_frame(handle, frame.Start, frame.Duration, frame.Data);
        graph_set_time(handle, frame.Start);
        graph_pull(handle);
      }
      #endregion
    }
  }
}

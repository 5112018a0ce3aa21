/*
 * Defines the 16-bit action codes a movie controller exchanges, and two unmanaged callback shapes
 * that receive those codes. The codes skip numbers, so every value is set explicitly and none can
 * be derived from its position. Both delegates use the Cdecl convention so unmanaged code can call
 * a marshaled instance. The managed delegate must stay referenced for as long as the unmanaged
 * side holds its function pointer, or the garbage collector may reclaim it.
 */
using System;
using System.Runtime.InteropServices;

namespace Obratia.Episode.QuickTime
{
    public enum MovieControllerAction : short
    {
        Idle = 1,
        // Window and activation postEvents
        Draw = 2,
        Activate = 3,
        Deactivate = 4,
        // Mouse/Key postEvents
        MouseDown = 5,
        Key = 6,

        // Playback postEvents
        Play = 8,
        GoToTime = 12,

        // Audio postEvents
        SetVolume = 14,
        GetVolume = 15,

        // Stepping postEvents
        Step = 18,

        // Looping postEvents
        SetLooping = 21,
        GetLooping = 22,
        SetLoopIsPalindrome = 23,
        GetLoopIsPalindrome = 24,

        /// <summary>
        /// ControllerSizeChanged (26) is declared before SetGrowBoxBounds (25), and SetFlags and
        /// GetFlags (38, 39) come before 32 to 37, so declaration order does not follow value
        /// order; Enum.GetValues still returns the members sorted by value.
        /// </summary>
        ControllerSizeChanged = 26,
        // Selection postEvents
        SetGrowBoxBounds = 25,
        SetSelectionBegin = 29,
        SetSelectionDuration = 30,

        SetFlags = 38,
        GetFlags = 39,
        SetKeysEnabled = 32,
        GetKeysEnabled = 33,
        SetPlaySelection = 34,
        GetPlaySelection = 35,
        SetUseBadge = 36,
        GetUseBadge = 37,
        SetPlayEveryFrame = 40,
        GetPlayEveryFrame = 41,
        GetPlayRate = 42,
        ShowBalloon = 43,
        BadgeClick = 44,
        MovieClick = 45,
        Suspend = 46,
        Resume = 47,
        SetControllerKeysEnabled = 48,
        GetTimeSliderRect = 49,
        MovieEdited = 50,
        GetDragEnabled = 51,
        SetDragEnabled = 52,
        GetSelectionBegin = 53,
        GetSelectionDuration = 54,
        PrerollAndPlay = 55,
        GetCursorSettingEnabled = 56,
        SetCursorSettingEnabled = 57,
        SetColorTable = 58,
        LinkToURL = 59,
        CustomButtonClick = 60,
        ForceTimeTableUpdate = 61,
        SetControllerTimeLimits = 62,
        ExecuteAllActionsForQTEvent = 63,
        ExecuteOneActionForQTEvent = 64,
        AdjustCursor = 65,
        UseTrackForTimeTable = 66,
        ClickAndHoldPoint = 67,
        ShowMessageString = 68,
        ShowStatusString = 69,
        GetExternalMovie = 70,
        GetChapterTime = 71,
        PerformActionList = 72,
        EvaluateExpression = 73,
        FetchParameterAs = 74,
        GetCursorByID = 75,
        GetNextURL = 76,
        MovieChanged = 77,
        DoScript = 78,
        RestartAtTime = 79,
        GetIndChapter = 80,
        LinkToURLExtended = 81,
        SetVolumeStep = 82,
        AutoPlay = 83,
        PauseToBuffer = 84,
        AppMessageReceived = 85,
        MovieFinished = 86,
        /// <summary>
        /// Values 87 and 88 have no member, so casting either gives an unnamed value, and
        /// Enum.IsDefined returns false for them.
        /// </summary>
        EvaluateExpressionWithType = 89,
        GetMovieName = 90,
        GetMovieID = 91,
        GetMovieActive = 92,
        GetKeyboardFocus = 93,
        SetKeyboardFocus = 94,
        AddActionNotification = 95,
        RemoveActionNotification = 96,
        KeyUp = 97,
        GetConnectionStatus = 98,

        // new for QuickTime 7.1
        ChapterListChanged = 99,
        MovieLoadStateChanged = 100,

        /// <summary>
        /// EditStateChanged has its own value, distinct from Idle.
        /// </summary>
        EditStateChanged = 101,
    }

    /// <summary>
    /// Receives the action by reference, so the callee can overwrite the code and the caller sees
    /// the new value after return.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate byte MovieControllerActionFilterCallback(IntPtr controller, ref MovieControllerAction action,
        IntPtr parameters);

    /// <summary>
    /// Unlike the callback above, this one takes the action by value, so changes to it stay local,
    /// and it adds an int argument supplied by the unmanaged caller.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate byte MovieControllerActionFilterWithRefConCallback(IntPtr controller,
        MovieControllerAction action, IntPtr parameters, int reference);
}

/*
 * Draws a horizontal timeline ruler for a movie. A linear time-to-pixel mapping spreads
 * MovieDuration across the control's full Width. DrawRulter paints a cached-range band, hour,
 * minute, second and frame ticks, non-overlapping timecode labels, in/out markers and the playhead
 * into an off-screen bitmap, and OnPaint copies that bitmap to the screen. Setting CurrentTime
 * invalidates only the old and new playhead areas, while DisplayScale widens the control relative
 * to its parent so the ruler can be zoomed. RulerPanel hosts the ruler together with an HScrollBar
 * and scrolls by moving the ruler to a negative x; the ruler's centering and visibility calls cast
 * Parent to RulerPanel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Globalization;
using Obratia.Ico.Properties;


namespace Obratia.Episode
{
    public class RulerControl : UserControl {
        private const double MAX_SCALE = 32.768;

        /// <summary>
        /// When true, DrawRulter fills the span between CacheStart and CacheEnd, given in seconds,
        /// with cacheStatusBrush before any tick is drawn, so ticks and the playhead paint over it.
        /// </summary>
        private bool drawCacheStatus = true;
        private Brush cacheStatusBrush = new SolidBrush(Color.FromArgb(100, 100, 100));
        private float cacheStart = 0;
        private float cacheEnd = 0;

        /// <summary>
        /// Setting CacheStart or CacheEnd does not repaint; a new range appears on the next paint.
        /// </summary>
        public float CacheStart {
            get { return cacheStart; }
            set { cacheStart = value; }
        }

        public float CacheEnd {
            get { return cacheEnd; }
            set { cacheEnd = value; }
        }

        //RulerBar API

        // Properties
        // ---------------------------------------
        public double CurrentTime { //same as playhead.value
            get {
                return mCurrentTime;
            }
            set {
                double currentTime = value;
                // Times outside 0..MovieDuration throw ArgumentException before any state changes.
                if(currentTime < 0)
                    throw new ArgumentException("CurrentTime cannot be less than zero");
                if(currentTime > MovieDuration)
                    throw new ArgumentException("CurrentTime cannot be a value larger than MovieDuration");

                // Repainting happens only when the playhead moves into a different whole pixel
                // column. mCurrentArrowPos still holds the x of the last paint, because only
                // DrawRulter, DisplayScale and windowDidResize update it. Example: Width 900,
                // MovieDuration 30 and MovieFrameRate 30 give FramePixelWidth 1, so xPosAtTime(10)
                // = 300.
                double nextPos = this.xPosAtTime(currentTime);
                if(Math.Floor(nextPos) != Math.Floor(mCurrentArrowPos) && currentTime >= 0) {
                    //set og time - repaint arrow
                    Rectangle arrowRectangle = new Rectangle((int)(mCurrentArrowPos - (mPlayHeadOn.Size.Width/2)),
                                                             0, mPlayHeadOn.Size.Width, mPlayHeadOn.Size.Height);
                    arrowRectangle.Inflate(5, 5);
                    this.Invalidate(arrowRectangle);

                    //set og time - repaint shadow
                    double ogTimeFrameWidth = shadowWidthForFrameDuration(this.CurrentFrameDuration);
                    // The one-frame shadow exists only when a frame is at least 3 px wide, the
                    // same threshold DrawRulter uses; the two checks have to stay in step or
                    // shadows are left stale or unpainted.
                    if ((ogTimeFrameWidth >= 3) && arrowRectangle.IntersectsWith(this.DisplayRectangle)) {
                        Rectangle ogShadowRectangle = new Rectangle((int)mCurrentArrowPos, 0, (int)ogTimeFrameWidth, this.Size.Height);
                        this.Invalidate(ogShadowRectangle);
                    }

                    //new time - repaint arrow and shadow
                    Rectangle newArrowRectangle = new Rectangle((int)(nextPos - (mPlayHeadOn.Size.Width/2)),
                                                                0, mPlayHeadOn.Size.Width, mPlayHeadOn.Size.Height);
                    newArrowRectangle.Inflate(5, 5);
                    this.Invalidate(newArrowRectangle);
                    if (ogTimeFrameWidth >= 3)
                        this.Invalidate(new Rectangle((int)nextPos, 0, (int)ogTimeFrameWidth, this.Size.Height));
                }
                mCurrentTime = currentTime;

                // Asks the parent RulerPanel to recenter if the new x is outside the visible
                // window; FramePixelWidth is zero when the control has no width.
                if(this.FramePixelWidth > 0) {
                    int x1 = (int)nextPos;
                    scrollPointVisible(new Point(x1, 0));
                }
            }
        }

        private double mCurrentFrameDuration = 0;

        public double CurrentFrameDuration { //time length of the frame that the mov.currentTime is inside
            // While the backing field is zero, which is its value after resetMembers, the getter
            // returns MovieFrameRate; in this class the result only goes to
            // shadowWidthForFrameDuration, which ignores it.
            get {
                //return the movie frame rate in case mCurrentFrameDuration hasn't been set
                if (mCurrentFrameDuration == 0)
                    return MovieFrameRate;
                return mCurrentFrameDuration;
            }
            set {
                mCurrentFrameDuration = value;
            }
        }

        /// <summary>
        /// Holds a MovieTypeMode value as an int; only PREVIEW_WINDOW makes DrawRulter draw the
        /// in/out markers.
        /// </summary>
        public int mMovieTypeModeCurrent = (int)MovieTypeMode.PREVIEW_WINDOW;

        public int MovieTypeModeCurrent{
            get { return mMovieTypeModeCurrent; }
            set {
                // The bounds are those of the array returned by Enum.GetValues, 0 and 2 for the
                // three members, which match the enum's values 0..2; values outside that range are
                // silently ignored.
                if (value >= Enum.GetValues(typeof(MovieTypeMode)).GetLowerBound(0) && value <= Enum.GetValues(typeof(MovieTypeMode)).GetUpperBound(0))
                    mMovieTypeModeCurrent = value;
            }
        }

        /// <summary>
        /// Location, Size and Font shadow the base members: each keeps a copy in a field and
        /// forwards it to the base control. DrawRulter reads the ruler's height through this Size.
        /// </summary>
        public new Point Location {
            get { return mLocation; }
            set {
                mLocation = value;
                base.Location = mLocation;
            }
        }

        public new Size Size {
            get { return mSize; }
            set {
                mSize = value;
                base.Size = mSize;
            }
        }

        public override Font Font {
            get { return mFont; }
            set {
                mFont = value;
                base.Font = mFont;
            }
        }

        // ---------------------------------------
        public double DisplayScale {
            get { return mDisplayScale; }
            set {
                // Scales outside 0..MAX_SCALE are ignored. Order matters: adjustViewWidth changes
                // Width, which changes FramePixelWidth, so the arrow x is recomputed only
                // afterwards and then centered in the parent panel.
                if (value >= 0 && value <= MAX_SCALE) {
                    mDisplayScale = value;
                    adjustViewWidth();
                    mCurrentArrowPos = xPosAtTime(mCurrentTime);
                    this.Invalidate();
                    this.scrollPointCenter(new Point((int)mCurrentArrowPos, 0));
                }
            }
        }

        // ---------------------------------------
        public double MovieDuration {
            get { return mMovieDuration; }
            set {
                // Zero or negative durations throw, so the divisions by MovieDuration in
                // FramePixelWidth stay defined.
                if(value > 0)   mMovieDuration = value;
                else    throw new ArgumentException("MovieDuration must be greater than zero");
            }
        }

        // ---------------------------------------
        public double MovieStart {
            get { return mMovieStart; }
            set {
                // Zero is allowed; timeAtPos clamps its results to no less than this start.
                if(value >= 0)  mMovieStart = value;
                else    throw new ArgumentException("MovieStart must be greater than zero");
            }
        }

        // ---------------------------------------
        public double MovieFrameRate {
            // No validation here: a non-positive rate makes FramePixelWidth fall back to 0.000001
            // px per frame.
            get { return mMovieFrameRate; }
            set { mMovieFrameRate = value; }
        }

        // Implementation
        // ---------------------------------------
        protected override void OnPaint(PaintEventArgs e){
            // Every paint redraws the whole ruler through Draw, whatever region was invalidated.
            base.OnPaint(e);
            Draw(e.Graphics);
        }

        protected override void WndProc(ref Message message){
            int msg = message.Msg;
            if(msg == 0x14)
                return;
            base.WndProc(ref message);
        }

        // Public Methods
        // ---------------------------------------
        protected override bool IsInputKey(Keys keyData) {
            // Arrow keys are reported as input keys, so the control receives them in its key
            // events instead of WinForms using them for focus navigation.
            if(keyData == Keys.Right || keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Left) {
                return true;
            }
            return base.IsInputKey(keyData);
        }

        // Implementation
        // ---------------------------------------
        private void DisposeInternal() {
            // The Graphics is disposed before the Bitmap it was created from. The fields are not
            // cleared, so UpdateDoubleBuffer reassigns both right after calling this.
            if(internalGraphics != null){
                internalGraphics.Dispose();
            }
            if(internalBitmap != null){
                internalBitmap.Dispose();
            }
        }

        //C#   Initializer, mine
        public void resetMembers() {
            // The defaults of a 1 s duration and 30 fps keep the divisions in FramePixelWidth
            // valid before a movie is set.
            mCurrentTime = 0d;
            mMovieDuration = 1d;
            mMovieFrameRate = 30d;

            mCurrentArrowPos = 0d;
            mCurrentFrameDuration = 0d;

            // A scale of zero makes adjustViewWidth fall back to the parent's width, because it
            // takes the larger of the parent width and the scaled width.
            mDisplayScale = 0;

            // -1 marks an in or out point as unset; DrawRulter skips markers with negative times.
            mInMarkTime = -1;
            mOutMarkTime = -1;
        }

        //C#    Initializer
        public void initWithFrame() {
            // Loads the playhead and marker images from resources; DrawRulter uses them
            // unconditionally, so this has to run before the first paint.
            resetMembers();
            mPlayHeadOff = Resources.PlayHeadOff;
            mPlayHeadOn = Resources.PlayHeadOn;
            mInMarker = Resources.MarkIn;
            mOutMarker = Resources.MarkOut;
        }

        public int frameIndexAtTime(double time) {
            // Clamping to MovieDuration caps the index at the end of the movie. The frame rate is
            // rounded, so 29.97 fps counts as 30. The +0.001 absorbs floating-point error:
            // timeOfFrameIndex(7) times 30 still lands on frame 7 even if the division left it a
            // hair under 7.
            time = Math.Min(this.MovieDuration, time);
            return (int)Math.Floor(time * Math.Round(this.MovieFrameRate) + 0.001);
        }

        /// <summary>
        /// Linear map from seconds to pixels: FramePixelWidth × MovieFrameRate equals Width /
        /// MovieDuration, so time MovieDuration lands on the right edge. Example: Width 900 and a
        /// duration of 30 s give 30 px per second.
        /// </summary>
        public double xPosAtTime(double time) {
            return (time * (this.FramePixelWidth * this.MovieFrameRate));
        }

        /// <summary>
        /// Inverse of xPosAtTime, clamped to MovieStart..MovieDuration. With the same numbers, x =
        /// 450 gives 15 s and x = 2000 clamps to 30 s.
        /// </summary>
        public double timeAtPos(double x) {
            double time = (x / (this.FramePixelWidth * this.MovieFrameRate));
            if(time < mMovieStart)
                time = mMovieStart;
            if(time > mMovieDuration)
                time = mMovieDuration;
            
            return time;
        }

        /// <summary>
        /// Returns one frame's width in pixels, whatever duration is passed.
        /// </summary>
        public double shadowWidthForFrameDuration(double frameDuration) {
            return this.FramePixelWidth;
        }

        /// <summary>
        /// Inverse of frameIndexAtTime, using the same rounded rate: frame 45 at 29.97 fps gives
        /// 45/30 = 1.5 s.
        /// </summary>
        public double timeOfFrameIndex(int frameIndex){
            return (double)frameIndex / Math.Round(this.MovieFrameRate);
        }

        public string ComputeTimeStringFromSeconds(double seconds, bool padWithHourZeros, bool padWithMinuteZeros, bool displayFrameIndex, bool onlySecond) {
            // Splits the time into hours, minutes and whole seconds. Example: 3725.5 s gives hours
            // 1, minutes (3725 − 3600)/60 = 2 and seconds 3725 − 3600 − 120 = 5.
            int hours = (int)Math.Floor(Math.Truncate(seconds / 3600.0));
            int minutes = ((int)Math.Floor(seconds) - (hours * 3600)) / 60;
            int wholeSeconds = (int)Math.Floor(seconds) - (hours * 3600) - (minutes * 60);

            //Get only seconds
            if (onlySecond) {
                // With onlySecond set, only the two-digit seconds field is returned, and a zero
                // seconds field yields null: 3725 s gives "05", 3660 s gives null.
                if (wholeSeconds == 0)
                    return null;
                return string.Format("{0:D2}", wholeSeconds);
            }

            //Get hour, minutes and seconds
            StringBuilder timeText = new StringBuilder();
            // Padding the hours forces padded minutes too, giving a fixed "hh:mm:ss". Unpadded
            // hours and minutes appear only when they are non-zero, so 65 s without padding
            // becomes "1:05".
            if (padWithHourZeros) {
                timeText.AppendFormat("{0:D2}:", hours);
            } else if (hours > 0) {
                timeText.AppendFormat("{0:N0}:", hours);
            }
            if (padWithMinuteZeros || padWithHourZeros) {
                timeText.AppendFormat("{0:D2}:", minutes);
            } else if (minutes > 0) {
                timeText.AppendFormat("{0:N0}:", minutes);
            }

            timeText.AppendFormat("{0:D2}", wholeSeconds);

            //Get frames
            if (displayFrameIndex) {
                // Frame field: seconds times the unrounded rate, taken modulo the rate and
                // truncated to an int.
                int leftOver = (int)((seconds / (1.0 / MovieFrameRate)) % MovieFrameRate);
                timeText.AppendFormat(":{0:D2}", leftOver);
            }

            return timeText.ToString();
        }

        public double ComputeSecondsFromTimeString(string time){
            double seconds = 0;
            TimeSpan ts = new TimeSpan();
            // The number of colons picks the format. Two colons are handed to
            // Conversion.TimeStringToDouble, three mean a trailing frame field, and any other
            // count returns 0.
            switch(SearchStringCount(time, ":"))
            {
            case 2:
                seconds = Conversion.TimeStringToDouble(time);
                break;
            case 3:
                //convert frame index to seconds
                int fld = time.LastIndexOf(":");
                // A frame field that is not an integer counts as frame 0.
                int frame = 0;
                if(!int.TryParse(time.Substring(fld+1), out frame))
                    frame = 0;
    
                // The frame becomes a decimal fraction of a second that replaces ":ff", so
                // TimeSpan can parse the string. Example at 30 fps: "00:01:02:15" gives 15/30 =
                // 0.5; "0.5" loses "0." and becomes "5"; "00:01:02.5" then parses to 62.5 s. A
                // string TimeSpan rejects returns 0.
                double frameDec = Math.Round(frame / MovieFrameRate, 6);
                string b = frameDec.ToString(CultureInfo.InvariantCulture).Replace("0.", "");
                time = time.Remove(fld) + "." + b;
    
                //parse time into seconds
                if(TimeSpan.TryParse(time, out ts))
                    seconds = ts.TotalSeconds;
                else
                    seconds = 0;
                break;
            }
            return seconds;
        }

        public double inMarkTime{
            get { return mInMarkTime; }
            set {
                mInMarkTime = value;
                // Negative means unset. Moving the in point past a set out point drags the out
                // point along, so a set pair always keeps in ≤ out; the whole control then
                // repaints.
                if(mInMarkTime >=0  && mOutMarkTime >=0 && mInMarkTime > mOutMarkTime) {
                    mOutMarkTime = mInMarkTime;
                }
                setNeedsDisplay(true);
            }
        }

        public double outMarkTime {
            get { return mOutMarkTime; }
            set { 
                mOutMarkTime = value;
                // Mirror rule: an out point before a set in point pulls the in point back. For
                // example, in 5 followed by out 3 leaves both at 3.
                if(mInMarkTime >= 0 && mOutMarkTime >=0 && mInMarkTime > mOutMarkTime) {
                    mInMarkTime = mOutMarkTime;
                }
                setNeedsDisplay(true);
            }
        }

        public double outMarkFrameStartTime {
            get {
                // Gives the start time of the frame that ends at the out mark; stepping back 1 ms
                // keeps an out mark that sits on a boundary from selecting the next frame. At 30
                // fps an out mark of 1.0 s gives frame floor(29.971) = 29, which starts at about
                // 0.967 s.
                int frame = frameIndexAtTime(mOutMarkTime - 0.001);
                return timeOfFrameIndex(frame);
            }
        }

        public Rectangle visibleRect {
            get {
                Rectangle r = this.DisplayRectangle;
                if(this.Parent != null) {
                    // Parent is cast to ScrollableControl, which throws for any other kind of
                    // parent. When its horizontal scroll bar shows, the rectangle starts at this
                    // control's x plus the parent's scroll offset and takes the parent's size;
                    // AutoScrollPosition is negative while scrolled, hence the sign flip.
                    ScrollableControl p = (ScrollableControl)this.Parent;
                    if(p.HorizontalScroll.Visible) {
                        Point autoScrollPoint = p.AutoScrollPosition;
                        int scrollPointX = autoScrollPoint.X * -1;
                        r.Location = new Point(this.Location.X + scrollPointX, 0);
                        r.Size = p.Size;
                    }
                }
                return r;
            }
        }

        public void adjustViewWidth() {
            Rectangle r = this.DisplayRectangle;
            int parentWidth = 806;
            if (this.Parent != null) {
                parentWidth = this.Parent.Width;
            } else {
                parentWidth = 806;
            }
            // The view is never narrower than its parent: scale 4 with an 800 px parent gives 3200
            // px, while scale 0.5 still gives 800 px. Any result above 32768 is capped.
            int displayWidth = Convert.ToInt32(parentWidth * this.DisplayScale);
            int adjustedWidth = Convert.ToInt32(Math.Max(parentWidth, displayWidth));
            if (adjustedWidth > 32768)  //max display diameter for .NET GDI
                adjustedWidth = 32768;
            r.Size = new Size(adjustedWidth, r.Size.Height);
            // Only the size is applied; setFrame ignores the rectangle's location.
            setFrame(r);
        }

        public void windowDidResize(){
            // Recomputes the cached playhead x from the current time for the current Width, then
            // repaints the whole ruler.
            if(mMovieDuration > 0 && mMovieFrameRate > 0) {
                this.mCurrentArrowPos = xPosAtTime(mCurrentTime);
            }
            setNeedsDisplay(true);
       }

        public void parentWindowDidResize() {
            // Reassigning the same scale reruns the DisplayScale setter: the width is recomputed
            // against the parent's new width, the playhead x is refreshed and the view is
            // recentered on it.
            this.DisplayScale = this.DisplayScale;
        }

        public double nextMarkerTimeAfterTime(double time){
            throw new Exception("The method or operation is not implemented.");
        }

        public double previousMarkerTimeBeforeTime(double time){
            throw new Exception("The method or operation is not implemented.");
        }

        public void zoomTimelineIn(){
            throw new Exception("The method or operation is not implemented.");
        }

        public void zoomTimelineOut(){
            throw new Exception("The method or operation is not implemented.");
        }

        public void mouseAtPoint(Point p){
            double pointTime = this.timeAtPos(p.X);
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Kinds of window the ruler can be shown in; their numeric values are what
        /// MovieTypeModeCurrent stores and range-checks.
        /// </summary>
        public enum MovieTypeMode {
            SOURCE_WINDOW = 0,
            PREVIEW_WINDOW = 1,
            ENCODED_WINDOW = 2
        }

        // NSView Methods ----------------------------------
        // ---------------------------------------

        public void scrollPointCenter(Point point) { 
            // Requires the parent to be a RulerPanel, since the cast throws for any other parent.
            // UpdateCenter scrolls so that this x sits in the middle of the panel.
            if  (this.Parent != null) {
                RulerPanel panel = (RulerPanel)this.Parent;
                panel.UpdateCenter(point.X);
            }
        }

        /// <summary>
        /// The panel recenters only when this x is outside its visible part.
        /// </summary>
        public void scrollPointVisible(Point point) {
            if  (this.Parent != null) {
                RulerPanel panel = (RulerPanel)this.Parent;
                panel.UpdateVisible(point.X);
            }
        }

        public bool canBecomeKeyView {
            get { return true; }
        }

        public bool acceptsFirstResponder {
            get { return true; }
        }

        public bool becomeFirstResponder() { 
            // Turning the focus ring on or off repaints the ruler; while the flag is set,
            // DrawRulter outlines the playhead with a polygon.
            mDrawFocusRing = true;
            this.setNeedsDisplay(true);
            return true;
        }

        public bool resignFirstResponder() { 
            mDrawFocusRing = false;
            this.setNeedsDisplay(true);
            return true;
        }

        //Winform needed methods --------------------
        private void InitializeUser() {
            // The tick pen is white with width 1. DrawRulter widens it to 3 for hour ticks and 2
            // for minute ticks and sets it back to 1 after each line.
            penGray = new Pen(Color.White);
            penGray.Width = 1f; //intial thickness of the line
        }

        private double FramePixelWidth {
            get {
                // Pixels per frame, which is Width divided by the number of frames in the movie;
                // 900 px for 30 s at 30 fps gives 1. The tiny fallback for a non-positive duration
                // or rate keeps divisions by this value finite.
                if(MovieDuration > 0 && MovieFrameRate > 0) {
                    return (this.Width / MovieDuration) / MovieFrameRate;
                }else{
                    return 0.000001;
                }            
            }
        }

        private void UpdateDoubleBuffer(Rectangle r) {
            // The bitmap is reallocated only when the ruler's size changes; otherwise the same
            // buffer is cleared to the background colour and reused on every paint.
            if (this.internalBitmap == null || this.internalBitmap.Width != r.Width || this.internalBitmap.Height != r.Height) {
                this.DisposeInternal();

                this.internalBitmap = new Bitmap(r.Width, r.Height);
                this.internalGraphics = Graphics.FromImage(this.internalBitmap);
            }

            this.internalGraphics.Clear(Color.FromArgb(67, 67, 67));
        }

         private void Draw(Graphics graphics) {
            // The whole ruler is rendered into the off-screen bitmap and copied in one call, so
            // the screen never shows a partly drawn ruler.
            Rectangle r = this.DisplayRectangle;
            UpdateDoubleBuffer(r);
            DrawRulter(r, ref internalGraphics);
            graphics.DrawImage(this.internalBitmap, 0, 0);           
        }

        public void DrawRulter(Rectangle rect, ref Graphics graphics) {
            // At zero pixels per frame, as with a zero-width control, nothing is drawn, which also
            // keeps the divisions below from producing infinities.
            if (FramePixelWidth <= 0) return;

            double framePixelWidth = FramePixelWidth;
            // framesPerSecond, framesPerMinute and framesPerHour hold the pixels spanned by one
            // second, one minute and one hour; at 1 px per frame and 30 fps they are 30, 1800 and
            // 108000.
            double framesPerSecond = framePixelWidth * MovieFrameRate;
            double framesPerMinute = framesPerSecond * 60.0;
            double framesPerHour = framesPerMinute * 60.0;

            int height = Size.Height;
            int bottom = height - 1;
            int half = 5;
            // Ticks run from 5 px above the bottom row down to the bottom row.
            int y1 = bottom - half + 0;
            int y2 = bottom;

            int x = 0;

            Image arrow = null;

            // This choice only sets the rectangle size used for visibility tests; the rectangle's
            // x is centred using mPlayHeadOn's width.
            if (this.mDraggingPlayHead)
            {
                arrow = mPlayHeadOn;
            }
            else
            {
                arrow = mPlayHeadOff;
            }

            // The cached playhead x is refreshed on every paint, and the CurrentTime setter relies
            // on it to compare old and new positions.
            mCurrentArrowPos = xPosAtTime(mCurrentTime);
            Rectangle arrowRectangle = new Rectangle( (int)(this.mCurrentArrowPos - (mPlayHeadOn.Size.Width/2)),
				        0, arrow.Size.Width, arrow.Size.Height );

            //computed shadow of the current playhead
            if (drawCacheStatus) {
                // Example: at 30 px per second, a cached range of 2–5 s fills x 60 to 150.
                double x1 = xPosAtTime(this.cacheStart);
                double xWidth = xPosAtTime(this.cacheEnd) - x1;
                Rectangle f = new Rectangle((int)x1, x, (int)xWidth, height);
                graphics.FillRectangle(cacheStatusBrush, f);
            }

            double shadowWidth = shadowWidthForFrameDuration(CurrentFrameDuration);
            //paint the current playhead shadow and playhead image
            if (shadowWidth >= 3 && arrowRectangle.IntersectsWith(rect))
            {
                // A one-frame-wide gray band to the right of the playhead marks the frame it is
                // in; it is drawn only when frames are at least 3 px wide and the playhead is in
                // view.
                Rectangle shadowRectangle = new Rectangle((int)mCurrentArrowPos, x, (int)shadowWidth, height);
                graphics.FillRectangle(Brushes.Gray, shadowRectangle);
            }

			// draw hour, min, sec, & frame timecode

			int minColumn = (int)Math.Floor(rect.Location.X / framesPerHour);
			// These are the index ranges in hours, minutes, seconds and frames that overlap the
			// drawing rectangle. Example: a rect of 0..900 at 30 px per second gives hours 0..1,
			// minutes 0..1, seconds 0..30 and frames 0..900.
			int maxColumn = (int)Math.Ceiling((rect.Location.X + rect.Size.Width) / framesPerHour);

			int minMarkInc = (int)Math.Floor(rect.Location.X / framesPerMinute);
			int maxMarkInc = (int)Math.Ceiling((rect.Location.X + rect.Size.Width) / framesPerMinute);

			int minSecMarkInc = (int)Math.Floor(rect.Location.X / framesPerSecond);
			int maxSecMarkInc = (int)Math.Ceiling((rect.Location.X + rect.Size.Width) / framesPerSecond);

			int minFrameMarkInc = (int)Math.Floor(rect.Location.X / framePixelWidth);
			int maxFrameMarkInc = (int)Math.Ceiling((rect.Location.X + rect.Size.Width) / framePixelWidth);
			int frameRateRounded = Convert.ToInt32(Math.Round(MovieFrameRate));

			int minFrameMindMarkInc = minFrameMarkInc;
			// The first frame window ends on the last frame of the first visible second; with
			// minSecMarkInc 0 at 30 fps that is frame 29.
			int maxFrameMindMarkInc = Math.Min(maxFrameMarkInc, ((minSecMarkInc + 1) * frameRateRounded) - 1);

			int subminSecMarkInc = 0;
			// Step in minutes between minute ticks, coarser as minutes get narrower. 40 px or more
			// per minute gives every minute and 20 px every 2, down to every 30 minutes at 1.5 px.
			// Below that the step stays 0, and neither minute nor second ticks are drawn.
			if (framesPerMinute >= 40)
				subminSecMarkInc = 1;
			else if (framesPerMinute >= 20)
				subminSecMarkInc = 2;
			else if (framesPerMinute >= 10)
				subminSecMarkInc = 5;
			else if (framesPerMinute >= 5)
				subminSecMarkInc = 10;
			else if (framesPerMinute >= 3)
				subminSecMarkInc = 15;
			else if (framesPerMinute >= 1.5)
				subminSecMarkInc = 30;

			int minSubMinSecMarkInc = minMarkInc;
			// Minute window for the first hour, from the first visible minute to the last step
			// before the next hour; minColumn 0 with step 1 gives 59, capped by maxMarkInc.
			int maxSubMinSecMarkInc = Math.Min(maxMarkInc, ((minColumn + 1) * 60) - subminSecMarkInc);

			int subminSecFrameMarkInc = 0;
			// Same scheme for seconds: 30 px or more per second ticks every second, down to every
			// 30 seconds at 1 px; below 1 px there are no second ticks.
			if (framesPerSecond >= 30)
				subminSecFrameMarkInc = 1;
			else if (framesPerSecond >= 15)
				subminSecFrameMarkInc = 2;
			else if (framesPerSecond >= 7.5)
				subminSecFrameMarkInc = 5;
			else if (framesPerSecond >= 3)
				subminSecFrameMarkInc = 10;
			else if (framesPerSecond >= 1.5)
				subminSecFrameMarkInc = 15;
			else if (framesPerSecond >= 1)
				subminSecFrameMarkInc = 30;

			// The first second tick is the first visible second plus one step, rounded down to a
			// multiple of the step; minSecMarkInc 7 with step 5 gives 12 − 2 = 10.
			int keyFrameIncrement = minSecMarkInc + subminSecFrameMarkInc;
			if (subminSecFrameMarkInc > 0)
				keyFrameIncrement -= keyFrameIncrement % subminSecFrameMarkInc;

			// The last second tick before the next minute, also rounded down to the step;
			// maxSecMarkInc 30, minMarkInc 0 and step 1 give min(30, 59) = 30.
			int maxKeyFrameIncrement = Math.Min(maxSecMarkInc, ((minMarkInc + 1) * 60) - subminSecFrameMarkInc);
			if (subminSecFrameMarkInc > 0)
				maxKeyFrameIncrement -= maxKeyFrameIncrement % subminSecFrameMarkInc;

			// The width of one "0" is the minimum gap kept between labels.
			int maxNonOverlappingStringPos = (int)graphics.MeasureString("0", Font).Width; // Space between strings

			//Start time string
			string leftString = ComputeTimeStringFromSeconds(mMovieStart, true, true, true, false);
			Font font1 = new Font(Font, FontStyle.Regular);
			SizeF rect1 = graphics.MeasureString(leftString, font1);
			Brush brush1 = Brushes.DarkGray;
			Point point1 = new Point(0, 0);
			graphics.DrawString(leftString, font1, brush1, point1);
			// leftStringRight is the boundary that later labels must clear. It starts at half the
			// start label's width, and each drawn label moves it to that label's x plus half its
			// width.
			int leftStringRight = point1.X + (int)rect1.Width / 2;

			//End time string
			string rightString = ComputeTimeStringFromSeconds(mMovieDuration, true, true, true, false);
			Font font2 = new Font(Font, FontStyle.Regular);
			SizeF rect2 = graphics.MeasureString(rightString, font2);
			Brush brush2 = Brushes.DarkGray;
			// The end label is right-aligned to Width, and other labels must stay left of
			// rightStringLeft minus the gap.
			Point point2 = new Point(this.Width - (int)rect2.Width, 0);
			graphics.DrawString(rightString, font2, brush2, point2);
			int rightStringLeft = point2.X - (int)rect2.Width / 2;

			//// Mark hours string
			for (int c = minColumn; c <= maxColumn; c++) {
				// Tick x is seconds × rounded rate × pixels per frame; at 1 px per frame and 30
				// fps, hour 1 lands at x 108000.
				double x1 = c * 3600 * frameRateRounded * FramePixelWidth;
				if (x1 >= rect.Location.X && x1 <= rect.Location.X + rect.Size.Width) {
					//Draw hour mark
					penGray.Width = 3;
					graphics.DrawLine(penGray, new Point((int)x1, y1), new Point((int)x1, y2));
					penGray.Width = 1;
					//If framesPerHour < 30, don't draw the hour string at the header
					if (framesPerHour >= 30) {
						string markString = ComputeTimeStringFromSeconds(c * 60 * 60, true, true, true, false);
						Font font = new Font(Font, FontStyle.Regular);
						SizeF rect3 = graphics.MeasureString(markString, font);
						Brush brush3 = Brushes.White;
						// The label is centred on the tick and clamped so it never starts left of
						// x 0.
						Point point3 = new Point(Math.Max(Convert.ToInt32(Math.Floor(c * framesPerHour - rect3.Width / 2)), 0), 0);

						//Check if the centered hour label is within the window
						if (point3.X - (int)rect3.Width/2 > leftStringRight+maxNonOverlappingStringPos && point3.X < this.Width && point3.X + (int)rect3.Width / 2 < rightStringLeft - maxNonOverlappingStringPos) {
							// A label is drawn only if it clears the previous label and the end
							// label by the gap and starts inside Width. Labels are thus placed
							// greedily from left to right, and crowded ones are dropped rather
							// than overlapped.
							graphics.DrawString(markString, font, brush3, point3);
							leftStringRight = point3.X + (int)rect3.Width/2;
						}
					}
				}

				//Sub mark
				//Mark mins+sec string
				if (subminSecMarkInc > 0) {
					for (int i = minSubMinSecMarkInc; i <= maxSubMinSecMarkInc; i += subminSecMarkInc) {
						// Multiples of 60 minutes fall on hour ticks, which are already drawn.
						if (i % 60 != 0) {
							// Example: minute 1 at 1 px per frame and 30 fps lies at x = 1 × 60 ×
							// 30 = 1800.
							int minuteX = Convert.ToInt32(i * 60 * frameRateRounded * FramePixelWidth);
							penGray.Width = 2;
							graphics.DrawLine(penGray, new Point(minuteX, y1), new Point(minuteX, y2));
							penGray.Width = 1;

							//if framesPerMinute < 0, don't draw the minute string at the header
							if (framesPerMinute >= 0) {
								string markString = ComputeTimeStringFromSeconds(i * 60, true, true, true, false);
								Font font = new Font(Font, FontStyle.Regular);
								SizeF rect3 = graphics.MeasureString(markString, font);
								Brush brush3 = Brushes.White;
								Point point3 = new Point(Math.Max(Convert.ToInt32(Math.Floor(i * framesPerMinute - rect3.Width / 2f)), 0), 0);

								//Check if the centered sec label is within the window
								if (point3.X - (int)rect3.Width/2 > leftStringRight+maxNonOverlappingStringPos && point3.X < this.Width && point3.X + (int)rect3.Width / 2 < rightStringLeft - maxNonOverlappingStringPos) {
									graphics.DrawString(markString, font, brush3, point3);
									leftStringRight = point3.X + (int)rect3.Width/2;
								}
							}
						}

						//Mark frames string
						if (subminSecFrameMarkInc > 0) {
							// Second ticks within the current minute window, drawn with the pen at
							// its default width of 1.
							for (int j = keyFrameIncrement; j <= maxKeyFrameIncrement; j += subminSecFrameMarkInc) {
								int frameX = Convert.ToInt32(j * frameRateRounded * FramePixelWidth);
								// Seconds that are multiples of 60 coincide with minute ticks and
								// get no line or label.
								if (j % 60 != 0) {
									graphics.DrawLine(penGray, new Point(frameX, y1), new Point(frameX, y2));

									//Check for showing hierarchical smaller granularity yes/no
									if (subminSecFrameMarkInc * framesPerSecond >= 30 && subminSecFrameMarkInc < 30) {
										// Second labels appear only when labelled ticks are at
										// least 30 px apart and the step is below 30 s. For
										// example, step 1 at 30 px per second labels every second
										// with a full hh:mm:ss:ff string.
										string markString = ComputeTimeStringFromSeconds(j, true, true, true, false);
										if(markString != null) {
											Font font = new Font(Font, FontStyle.Regular);
											SizeF rect3 = graphics.MeasureString(markString, font);
											Brush brush3 = Brushes.White;
											Point point3 = new Point(Math.Max(Convert.ToInt32(j * framesPerSecond - rect3.Width / 2f), 0), 0);

											//Check if the centered sec label is within the window
											if (point3.X - (int)rect3.Width/2 > leftStringRight+maxNonOverlappingStringPos && point3.X < this.Width && point3.X + (int)rect3.Width / 2 < rightStringLeft - maxNonOverlappingStringPos) {
												graphics.DrawString(markString, font, brush3, point3);
												leftStringRight = point3.X + (int)rect3.Width/2;
											}
										}
									}
								}

								// Individual frame ticks appear only when a frame is at least 3 px
								// wide.
								if (framePixelWidth >= 3) {

									int showedFrameIndex = frameIndexAtTime(j);
									for (int k = minFrameMindMarkInc; k <= maxFrameMindMarkInc; k++) {
										// Frames that are multiples of the rounded rate sit on
										// second boundaries, which have their own ticks.
										if (k % frameRateRounded == 0) continue; //already drew

										//The frames between current tick and the next tick
										int shiftx = frameX;
										// Frame x is measured from the current second tick: frame
										// k lies (k − frame index of second j) frames away, so
										// frames of an earlier second get a negative offset.
										shiftx += Convert.ToInt32(Math.Floor((k - showedFrameIndex) * FramePixelWidth));
										graphics.DrawLine(penGray, new Point(shiftx, y1), new Point(shiftx, y2));
									}//end for(Draw sub grid between the time ticks)
									//Update the sub grid start and end frame indices
									minFrameMindMarkInc = maxFrameMindMarkInc + 2;
									// The next frame window starts two past the previous end;
									// after 29 at 30 fps it starts at 31, frame 30 being a second
									// tick. Its end is at least the last visible frame.
									maxFrameMindMarkInc = Math.Max(maxFrameMarkInc, maxFrameMindMarkInc + frameRateRounded);
								}
							}//end for(Mark frames string)

							//Update the subminSecFrameMarkInc start and end frame indices
							keyFrameIncrement = maxKeyFrameIncrement + subminSecFrameMarkInc;
							// After each minute's second ticks, the second window moves past the
							// last tick drawn, rounded down to the step, and its end grows by at
							// most 60 s, capped at the last visible second.
							keyFrameIncrement -= keyFrameIncrement % subminSecFrameMarkInc;
							maxKeyFrameIncrement = Math.Min(maxSecMarkInc, maxKeyFrameIncrement + 60);
							maxKeyFrameIncrement -= maxKeyFrameIncrement % subminSecFrameMarkInc;
						}//Mark frames string

					}//end for(Mark mins+sec string)

					//Update the subminSecMarkInc start and end time indices
					minSubMinSecMarkInc = maxSubMinSecMarkInc + subminSecMarkInc;
					// The minute window likewise moves on by up to one hour's worth of minutes for
					// the next hour column, capped at the last visible minute.
					minSubMinSecMarkInc -= minSubMinSecMarkInc % subminSecMarkInc;
					maxSubMinSecMarkInc = Math.Min(maxMarkInc, maxSubMinSecMarkInc + 60);
					maxSubMinSecMarkInc -= maxSubMinSecMarkInc % subminSecMarkInc;
				}//Mark mins+sec string

			}//end for(Mark hours)

			int inPosAdjustment = 0; //To avoid the offset from zero
			// In and out markers are drawn only in PREVIEW_WINDOW mode, and only when their time
			// is set, that is, not negative.
			if (MovieTypeModeCurrent == (int)MovieTypeMode.PREVIEW_WINDOW) {
				if (mInMarkTime >= 0) {
					inPosAdjustment = Convert.ToInt32(Math.Floor(xPosAtTime(mInMarkTime)));
					// The in marker ends at the in time, so its right edge touches that x; at 30
					// px per second, an in point of 2 s with a marker w px wide starts at 60 − w.
					inPosAdjustment -= mInMarker.Size.Width;
					Rectangle inMarkerRectangle = new Rectangle(inPosAdjustment, 0, mInMarker.Size.Width, mInMarker.Size.Height);
					graphics.DrawImageUnscaled(mInMarker, inMarkerRectangle);
				}

				if (mOutMarkTime >= 0)
				{
					int outAdjustment = Convert.ToInt32(xPosAtTime(mOutMarkTime));
					// The out marker starts one pixel after the out time's x and is drawn only if
					// it overlaps the drawing rectangle.
					Rectangle outMarkerRectangle = new Rectangle(outAdjustment + 1, 0, mOutMarker.Size.Width, mOutMarker.Size.Height);
					if (rect.IntersectsWith(outMarkerRectangle))
					{
	                    graphics.DrawImageUnscaled(mOutMarker, outMarkerRectangle);
					}
				}
			}

            //If the current playhead visible in the current rect, draw it
            if (arrowRectangle.IntersectsWith(rect))
            {
                // From here on only the size of arrowRectangle is used; the playhead position is
                // recomputed from mCurrentArrowPos.
                arrowRectangle.Location = new Point(0, arrowRectangle.Location.Y);

                Rectangle currentArrowRectangle = new Rectangle(
                    (int)(this.mCurrentArrowPos - (this.mPlayHeadOn.Size.Width / 2)),
                    0, arrowRectangle.Size.Width, arrowRectangle.Size.Height);

                //Draging the playhead
                if (mDrawFocusRing)
                {
                    Size off = mPlayHeadOff.Size;

                    // The outline is a pentagon the size of mPlayHeadOff: a top edge, straight
                    // sides down to half its height and a point at the bottom centre. Its path is
                    // disposed right after drawing.
                    GraphicsPath flipedPlayheadPath = new System.Drawing.Drawing2D.GraphicsPath();
                    int pathX = (int)(this.mCurrentArrowPos - (this.mPlayHeadOn.Size.Width/2));
                    int pathY = currentArrowRectangle.Location.Y;
                    Point[] points = {
                        new Point(pathX, pathY),
                        new Point(pathX + off.Width, pathY),
                        new Point(pathX + off.Width, pathY + (off.Height / 2)),
                        new Point(pathX + (off.Width / 2), pathY + off.Height),
                        new Point(pathX, pathY + (off.Height  / 2)),
                        new Point(pathX, pathY)
                    };

                    flipedPlayheadPath.AddPolygon(points);

                    graphics.DrawPath(penGray, flipedPlayheadPath);

                    flipedPlayheadPath.Dispose();
                }// end of if (this.mDrawFocusRing)

                //draw the current playhead
                graphics.DrawImage(this.mPlayHeadOn, (int) this.mCurrentArrowPos - this.mPlayHeadOn.Width/2, 0);

            }//end of If the current playhead visible in the current rect, draw it

        } //end of DrawRulter

        /// <summary>
        /// Passing false does nothing; true invalidates the whole control.
        /// </summary>
        private void setNeedsDisplay(Boolean p) { //convert Mac SetNeedsDisplay to .NET Invalidate() method
            if (p) {
                this.Invalidate();
            }
        }

        /// <summary>
        /// Assigning Size goes through the shadowing Size property, so both mSize and the base size
        /// change.
        /// </summary>
        private void setFrame(Rectangle f) {
            this.Size = f.Size;
        }

        /// <summary>
        /// Counts occurrences, restarting one character after each match, so overlapping matches
        /// count: "aaa" contains "aa" twice. ComputeSecondsFromTimeString uses this to count
        /// colons.
        /// </summary>
        public static int SearchStringCount(String SourceString, String SearchString)
        {
            int count = 0;
            int SearchKey = -1;

            do
            {
                SearchKey = SourceString.IndexOf(SearchString, SearchKey + 1);

                if (SearchKey > -1)
                    count += 1;

            } while (SearchKey > -1);

            return count;
        }//end for SearchStringCount

        //END of RulerBar API

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The defaults of 1 s and 30 fps match resetMembers.
        /// </summary>
        private double mMovieDuration = 1;
        private double mMovieFrameRate = 30;
        private Point mLocation;
        private Size mSize;
        private Font mFont;
        private double mDisplayScale;
        /// <summary>
        /// A negative value means the marker is unset.
        /// </summary>
        private double mInMarkTime = -1;
        private double mOutMarkTime = -1;
        private Image mPlayHeadOff;
        private Image mPlayHeadOn;
        private Image mInMarker;
        private Image mOutMarker;
        private double mMovieStart;// converted start string time to seconds from given timecode string
        private double mCurrentTime; // playHead's time
        /// <summary>
        /// This is the cached x of the playhead from the last paint or zoom; the CurrentTime setter
        /// compares it with the new x to decide what to invalidate.
        /// </summary>
        private double mCurrentArrowPos; // position of the playhead on the timeline, initialized to zero
        private bool mDraggingPlayHead;
        /// <summary>
        /// Stays true from construction until resignFirstResponder clears it.
        /// </summary>
        private bool mDrawFocusRing = true;

        /// <summary>
        /// Off-screen buffer owned by this control; UpdateDoubleBuffer recreates it when the size
        /// changes, and DisposeInternal releases it.
        /// </summary>
        Bitmap internalBitmap;  //LayerBitmap
        Graphics internalGraphics;  //LayerGraphics
        Pen penGray;

        public RulerControl() {
            // Order matters: InitializeComponent sets Size and Font through the shadowing
            // properties, InitializeUser creates the tick pen, and initWithFrame loads the images
            // DrawRulter needs.
            InitializeComponent();
            InitializeUser();
            this.initWithFrame();
        }

        protected override void Dispose(bool disposing) {
            // When disposing with components set, components is released together with the
            // off-screen bitmap and graphics before the base control is disposed.
            if(disposing && components != null){
                components.Dispose();
                this.DisposeInternal();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent(){
            this.SuspendLayout();
            // 
            // RulerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7.0F, 14.0F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Font = new System.Drawing.Font("Lucida Sans", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "RulerControl";
            this.Size = new System.Drawing.Size(300, 25);
            this.ResumeLayout(false);
        }

        #endregion
    }

    /// <summary>
    /// Panel that scrolls a wider RulerControl with its own HScrollBar by shifting the ruler to a
    /// negative x.
    /// </summary>
    class RulerPanel : Panel {
        /// <summary>
        /// Both references are captured in OnControlAdded; until each has been added, UpdateVisible
        /// and UpdateCenter do nothing.
        /// </summary>
        private RulerControl ruler;
        private HScrollBar scroll;

        public RulerPanel() : base(){
            this.AutoScroll = false;
        }


        public void UpdateVisible(int pos) {
            if (ruler == null || scroll == null)
                return;

            // The visible span of the ruler runs from -ruler.Location.X to that value plus the
            // panel width; a point outside it triggers recentering.
            if (pos < -ruler.Location.X || pos > -ruler.Location.X + Width) {
                UpdateCenter(pos);
            }
        }

        public void UpdateCenter(int pos) {
            if (ruler == null || scroll == null)
                return;

            scroll.Minimum = 0;
            // The small step is 1% of the panel width and the large step ten times that. Maximum
            // adds LargeChange because a scroll bar's user-reachable value is Maximum −
            // LargeChange + 1, which leaves the reachable range at about ruler.Width − Width.
            scroll.SmallChange = this.Width / 100;
            scroll.LargeChange = scroll.SmallChange * 10;
            scroll.Maximum = ruler.Width - Width + scroll.LargeChange;
            
            int larger = ruler.Width - Width;
            if (larger > 0) {
                // Centering subtracts half the panel width and clamps to 0..ruler.Width − Width.
                // Example: with a panel of 800, a ruler of 3200 and x 2000 the value is 1600.
                // Setting Value then moves the ruler to −1600 through scroll_ValueChanged, so x
                // 2000 shows at the panel's middle.
                pos -= this.Width / 2;
                if (pos < 0)
                    pos = 0;
                if (pos > ruler.Width-Width)
                    pos = ruler.Width-Width;
                scroll.Value = pos;
                scroll.Enabled = true;
            } else {
                // A ruler no wider than the panel needs no scrolling, so it is pinned at x 0.
                scroll.Enabled = false;
                ruler.Location = new Point(0, ruler.Location.Y);
            }
        }

        protected override void OnControlAdded(ControlEventArgs e) {
            base.OnControlAdded(e);

            // A later control of the same kind replaces the earlier reference; only the scroll bar
            // gets a handler.
            if (e.Control is RulerControl)
                ruler = (RulerControl)e.Control;
            else if (e.Control is HScrollBar) {
                scroll = (HScrollBar)e.Control;
                scroll.ValueChanged += new EventHandler(scroll_ValueChanged);
            }
        }

        void scroll_ValueChanged(object sender, EventArgs e)
        {
            // A factor of 1 maps the scroll value straight to pixels. The clamp keeps the ruler's
            // right edge from moving inside the panel's right edge.
            float visDimen = 1;
            int scrollVal = (int)(scroll.Value * visDimen);
            if (scrollVal < 0)
                scrollVal = 0;
            if (scrollVal > ruler.Width - Width)
                scrollVal = ruler.Width - Width;
            ruler.Location = new Point(-scrollVal, ruler.Location.Y);
        }
    }
}

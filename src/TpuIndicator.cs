/*
 * A status strip control that draws a message text with an icon at its bottom-right: an animated
 * waiting icon, an information icon or a warning icon. Setting IndicatorType picks the background
 * colour and, for information and warning, restarts a countdown that the timer decrements and that
 * ends in a TpuHideMessage call on the owning application. For waiting messages with a Progress of
 * 0 or more, DoDrawGraphics also draws a percentage bar at the right, and each tick advances the
 * animation frame. The timer runs only while Text is non-empty, and ticks do nothing while the
 * control or its parent is hidden.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.Drawing;
using DRAVEVIO.Robotics.Paint.TPU.Controls;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    using Log = DRAVEVIO.Robotics.Paint.Logging.Log;

    /// <summary>
    /// Summary description for TpuIndicator.
    /// </summary>
    internal class TpuIndicator : TpuControlBase
    {
        #region member variables
        const int _ProgressWidth = 50;
        const int _Spacing = 2;
        /// <summary>
        /// Counted in timer ticks; at the 50 ms interval set in the constructor, 60 ticks is about
        /// three seconds of visible display.
        /// </summary>
        const int DismissDelay = 60;

        /// <summary>
        /// Optional; when null the countdown still runs to zero, but no hide request is sent.
        /// </summary>
        internal ITpuApplication m_iTpuApplication;

        int m_DismissCount;
        StringFormat m_StringFormat;
        StringFormat m_StringFormatCenter;
        System.Windows.Forms.Timer m_Timer;
        Bitmap m_BitmapWaiting;
        Bitmap m_BitmapInformation;
        Bitmap m_BitmapWarning;

        /// <summary>
        /// The waiting bitmap is a horizontal strip of square frames, and m_Frame selects the
        /// current square.
        /// </summary>
        int m_Frames;
        int m_Frame;

        int m_Progress;

        /// <summary>
        /// Read by both the tick handler and the drawing code to choose behaviour and icon.
        /// </summary>
        volatile enumIndicatorType m_IndicatorType;

        Brush m_BackBrush;
        #endregion

        #region properties
        public int Progress
        {
            get
            {
                return m_Progress;
            }
            set
            {
                // -1 means no progress bar, and out-of-range values are clamped rather than
                // rejected: -5 becomes -1 and 150 becomes 100.
                if (value < -1)
                    m_Progress = -1;
                else if (value > 100)
                    m_Progress = 100;
                else
                    m_Progress = value;

                TpuInvalidate();
            }
        }


        internal enumIndicatorType IndicatorType
        {
            get { return m_IndicatorType; }
            set
            {
                m_IndicatorType = value;
                // Only information and warning restart the dismiss countdown, so switching to
                // Waiting leaves the remaining count unchanged.
                switch (m_IndicatorType)
                {
                    case enumIndicatorType.Information:
                        BackColor = System.Drawing.Color.LightYellow;
                        m_DismissCount = DismissDelay;
                        break;
                    case enumIndicatorType.Warning:
                        BackColor = System.Drawing.Color.FromArgb(255, 235, 235);
                        m_DismissCount = DismissDelay;
                        break;
                    case enumIndicatorType.Waiting:
                        BackColor = System.Drawing.Color.LemonChiffon;
                        break;
                }
            }
        }
        #endregion

        #region constructor
        public TpuIndicator()
        {
            m_Progress = -1;
            m_StringFormat = new StringFormat();
            m_StringFormat.Alignment = StringAlignment.Center;
            m_StringFormat.LineAlignment = StringAlignment.Center;
            m_StringFormatCenter = new StringFormat();
            m_StringFormatCenter.Alignment = StringAlignment.Center;
            m_StringFormatCenter.LineAlignment = StringAlignment.Center;
            m_BackBrush = new SolidBrush(this.BackColor);

            m_DismissCount = DismissDelay;
            m_Timer = new System.Windows.Forms.Timer();
            // The interval reuses the 50 value of _ProgressWidth, giving one tick every 50 ms.
            m_Timer.Interval = _ProgressWidth;
            m_Timer.Tick += new EventHandler(this.m_Timer_Tick);
            // If any bitmap fails to load, the error is logged and the timer stays off until a
            // non-empty Text enables it; drawing then shows text only.
            try
            {
                m_BitmapWarning = new Bitmap(ResourceFolder + "Warning24.gif");
                m_BitmapWaiting = new Bitmap(ResourceFolder + "Waiting.gif");
                m_BitmapInformation = new Bitmap(ResourceFolder + "Information24.gif");
                // The frame count assumes square frames, e.g. a 240x24 strip gives 10 frames; the
                // integer division drops any partial frame.
                m_Frames = m_BitmapWaiting.Width / m_BitmapWaiting.Height;
                m_Frame = 0;
                m_Timer.Enabled = true;
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }
        #endregion

        #region private methods
        private void m_Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (Text == null || Text.Length == 0)
                    return;

                if (!Visible)
                    return;

                // The countdown and animation pause while nothing is on screen, so a message is
                // never dismissed unseen.
                if (Parent != null && !Parent.Visible)
                    return;


                switch (IndicatorType)
                {
                    case enumIndicatorType.Information:
                    case enumIndicatorType.Warning:
                        // The count stops at zero, so TpuHideMessage is requested once per
                        // countdown until IndicatorType is set again.
                        if (m_DismissCount > 0)
                        {
                            m_DismissCount--;
                            if (m_DismissCount == 0 && m_iTpuApplication != null)
                                m_iTpuApplication.TpuHideMessage();
                        }
                        break;
                    case enumIndicatorType.Waiting:
                        m_Frame++;
                        // Wraps the frame index; when m_Frames is 0 the index resets to 0 on every
                        // tick.
                        if (m_Frame >= m_Frames)
                            m_Frame = 0;
                        Invalidate();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }


        #endregion
        #region public virtuals
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
                // A new brush is made for every colour change so that DoDrawGraphics always fills
                // with the current BackColor; the brush it replaces is disposed.
                if (null != m_BackBrush)
                {
                    m_BackBrush.Dispose();
                }
                m_BackBrush = new SolidBrush(value);
            }
        }
        #endregion

        #region private virtuals
        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            base.DoDrawGraphics(e, rcClient);

            Graphics gfx = e.Graphics;

            gfx.FillRectangle(m_BackBrush, rcClient);
            gfx.DrawLine(GdiProxy.BlackPen, rcClient.Left, rcClient.Top, rcClient.Right, rcClient.Top);

            // Taller strips can hold several text lines, so text starts at the top-left; one-line
            // strips centre it.
            if (Height > 24)
            {
                m_StringFormat.Alignment = StringAlignment.Near;
                m_StringFormat.LineAlignment = StringAlignment.Near;
            }
            else
            {
                m_StringFormat.Alignment = StringAlignment.Center;
                m_StringFormat.LineAlignment = StringAlignment.Center;
            }

            Rectangle rc = rcClient;
            rc.X += _Spacing;
            rc.Y += _Spacing;
            rc.Height -= _Spacing * 2;
            // Reserves the right-hand area for the icon, which is up to 20 pixels wide with its
            // margins.
            rc.Width -= 28; // Extra spacing (4+24)

            Rectangle rcProgress;
            string s;

            if (IndicatorType == enumIndicatorType.Waiting && m_Progress >= 0)
            {
                rcProgress = rc;
                // The bar sits flush against the right edge of the text area, 2 pixels in from it.
                rcProgress.X = rcProgress.Right - _ProgressWidth - _Spacing;
                rcProgress.Width = _ProgressWidth;
                rcProgress.Y += 1;
                rcProgress.Height -= _Spacing + 1;
                // The frame is split into two stacked gradients that meet in the middle; with
                // rc.Height 20 the top half is 17 >> 1 = 8 pixels and the bottom half is 20 - 3 -
                // 8 = 9 pixels.
                rcProgress.Height = rcProgress.Height >> 1;
                Drawing.Drawing.GradientFill(gfx, rcProgress, Color.LightGray, Color.DarkGray, FillDirection.LeftToRight);
                rcProgress.Y += rcProgress.Height;
                rcProgress.Height = rc.Height - 3 - rcProgress.Height;
                Drawing.Drawing.GradientFill(gfx, rcProgress, Color.DarkGray, Color.LightGray, FillDirection.LeftToRight);
                rcProgress.Y = rc.Y + 1;
                rcProgress.Height = rc.Height - 3;
                gfx.DrawRectangle(GdiProxy.BlackPen, rcProgress);


                // Fill width is proportional to the percentage, e.g. 40% gives 50 * 40 / 100 = 20
                // pixels; 0% gives an empty fill.
                rcProgress.Width = Math.Min(_ProgressWidth, _ProgressWidth * m_Progress / 100);
                rcProgress.Height = rcProgress.Height >> 1;
                Drawing.Drawing.GradientFill(gfx, rcProgress, Color.DarkGreen, Color.LightGreen, FillDirection.LeftToRight);
                rcProgress.Y += rcProgress.Height;
                rcProgress.Height = rc.Height - 3 - rcProgress.Height;
                Drawing.Drawing.GradientFill(gfx, rcProgress, Color.LightGreen, Color.DarkGreen, FillDirection.LeftToRight);
                rcProgress.Y = rc.Y + 1;
                rcProgress.Height = rc.Height - 3;
                gfx.DrawRectangle(GdiProxy.BlackPen, rcProgress);

                // The main text is drawn left-aligned from here on whenever a progress bar is
                // shown.
                m_StringFormat.Alignment = StringAlignment.Near;
                rcProgress = rc;
                rcProgress.X = rcProgress.Right - _ProgressWidth - _Spacing;
                rcProgress.Width = _ProgressWidth;
                rcProgress.Y += 1;
                rcProgress.Height -= _Spacing + 1;
                s = m_Progress.ToString() + "%";
                gfx.DrawString(s, Font, GdiProxy.BlackBrush, rcProgress, m_StringFormatCenter);
                // Shrinks the text area by 54 pixels so the message does not run under the bar.
                rc.Width -= _ProgressWidth + _Spacing * 2;
            }
            gfx.DrawString(Text, Font, GdiProxy.BlackBrush, rc, m_StringFormat);

            // Without all three bitmaps only the text is drawn.
            if (m_BitmapWaiting == null || m_BitmapInformation == null || m_BitmapWarning == null)
            {
                return;
            }
            int right = rcClient.Right;
            int bottom = rcClient.Bottom;
            // The icon is a square of at most 20 pixels, placed 2 pixels from the bottom-right
            // corner; a 300x30 client area puts it at x 278, y 8 relative to the client origin.
            rcClient.Width = Math.Min(rcClient.Width, 20);
            rcClient.Height = rcClient.Width;
            rcClient.X = right - rcClient.Width - 2;
            rcClient.Y = bottom - rcClient.Height - 2;

            switch (IndicatorType)
            {
                case enumIndicatorType.Waiting:
                    // The source rectangle is the square frame at x = m_Frame * Height, so frame 3
                    // of a 24-pixel-high strip starts at x 72.
                    gfx.DrawImage(m_BitmapWaiting, rcClient, m_Frame * m_BitmapWaiting.Height, 0, m_BitmapWaiting.Height, m_BitmapWaiting.Height, GraphicsUnit.Pixel, m_ImageAttributes);
                    break;
                case enumIndicatorType.Information:
                    gfx.DrawImage(m_BitmapInformation, rcClient, 0, 0, m_BitmapInformation.Height, m_BitmapInformation.Height, GraphicsUnit.Pixel, m_ImageAttributes);
                    break;
                case enumIndicatorType.Warning:
                    gfx.DrawImage(m_BitmapWarning, rcClient, 0, 0, m_BitmapWarning.Height, m_BitmapWarning.Height, GraphicsUnit.Pixel, m_ImageAttributes);
                    break;
                default:
                    Log.Msg(Log.Severity.Error, GetType().ToString() + "::DoDrawGraphics(...): Unknown message type");
                    break;
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // Ties the timer to the text, so an empty indicator costs no ticks and showing a new
            // message starts the dismiss countdown and the animation again.
            if (Text == null || Text.Length == 0)
            {
                if (m_Timer.Enabled)
                {
                    m_Timer.Enabled = false;
                }
            }
            else if (!m_Timer.Enabled)
            {
                m_Timer.Enabled = true;
            }
        }

        #endregion
    }
}

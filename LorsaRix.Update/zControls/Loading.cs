using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace zControls
{
    /// <summary>
    /// A spinner: while TickStart is true a timer turns the mark drawn on the control.
    /// </summary>
    public class Loading : Control
    {
        private const int Spokes = 12;
        private readonly Timer timer = new Timer();
        private int position = 0;

        public Loading()
        {
            this.SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            this.timer.Interval = 80;
            this.timer.Tick += new EventHandler(this.timer_Tick);
        }

        public bool TickStart
        {
            get { return this.timer.Enabled; }
            set { this.timer.Enabled = value; }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            this.position = (this.position + 1) % Spokes;
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            float radius = Math.Min(this.Width, this.Height) / 2f;
            PointF centre = new PointF(this.Width / 2f, this.Height / 2f);
            for (int i = 0; i < Spokes; i++)
            {
                // The spoke at the current position is drawn darkest, the ones behind it fade out.
                int alpha = 255 * (Spokes - (this.position - i + Spokes) % Spokes) / Spokes;
                double angle = 2 * Math.PI * i / Spokes;
                using (Pen pen = new Pen(Color.FromArgb(alpha, this.ForeColor), Math.Max(2f, radius / 5f)))
                {
                    pen.StartCap = pen.EndCap = LineCap.Round;
                    e.Graphics.DrawLine(pen,
                        centre.X + (float)Math.Cos(angle) * radius * 0.45f, centre.Y + (float)Math.Sin(angle) * radius * 0.45f,
                        centre.X + (float)Math.Cos(angle) * radius * 0.85f, centre.Y + (float)Math.Sin(angle) * radius * 0.85f);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

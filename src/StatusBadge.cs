using System.Drawing;
using System.Windows.Forms;

namespace Welraro.PrintSpoolCleaner
{
    internal enum BadgeTone
    {
        Neutral,
        Success,
        Warning,
        Working,
        Danger
    }

    // A small rounded pill that shows a state in its tone's colours.
    internal sealed class StatusBadge : Control
    {
        private BadgeTone _tone;

        public StatusBadge()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            TabStop = false;
        }

        public void SetState(BadgeTone tone, string text)
        {
            _tone = tone;
            Text = text;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            float scale = Theme.Scale(this);
            Theme.Prepare(e.Graphics);
            Color ink;
            switch (_tone)
            {
                case BadgeTone.Success: ink = Theme.Success; break;
                case BadgeTone.Warning: ink = Theme.Warning; break;
                case BadgeTone.Working: ink = Theme.Teal; break;
                case BadgeTone.Danger: ink = Theme.Danger; break;
                default: ink = Theme.Muted; break;
            }
            // The pill is the tone's colour at low alpha, with the text in the full colour.
            RectangleF rect = new RectangleF(0.5f * scale, 0.5f * scale, Width - 1f * scale, Height - 1f * scale);
            Theme.FillRounded(e.Graphics, rect, rect.Height / 2f, Color.FromArgb(28, ink));
            Theme.DrawRounded(e.Graphics, rect, rect.Height / 2f, Color.FromArgb(60, ink), System.Math.Max(1f, scale));
            Theme.DrawText(e.Graphics, Text, Font, ink, rect, StringAlignment.Center, StringAlignment.Center);
        }
    }
}

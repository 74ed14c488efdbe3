/*
 * Draws a title-bar button whose Glyph field selects a minimize bar or a close cross. Mouse events
 * track hover and pressed state, and the button raises Click itself when the left button is
 * released inside its bounds. The hover background is red for Close and translucent white for
 * Minimize, and it darkens while the button is pressed.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Welraro.PrintSpoolCleaner
{
    internal enum ChromeGlyph
    {
        Minimize,
        Close
    }

    // The small window chrome controls in the title bar.
    internal sealed class ChromeButton : Control
    {
        private bool _hover;
        private bool _pressed;
        public ChromeGlyph Glyph;

        public ChromeButton()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // OnMouseUp fires the click itself, so the standard click is turned off; otherwise
            // every click would fire twice.
            SetStyle(ControlStyles.StandardClick, false);
            BackColor = Color.Transparent;
            Size = new Size(38, 30);
            TabStop = false;
            Cursor = Cursors.Hand;
            AccessibleRole = AccessibleRole.PushButton;
        }

        protected override void OnMouseEnter(System.EventArgs e) { base.OnMouseEnter(e); _hover = true; Invalidate(); }
        /// <summary>
        /// Leaving the control also clears the pressed flag, so a press that is dragged off and
        /// released elsewhere never fires a click.
        /// </summary>
        protected override void OnMouseLeave(System.EventArgs e) { base.OnMouseLeave(e); _hover = false; _pressed = false; Invalidate(); }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left) { _pressed = true; Invalidate(); }
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Left)
            {
                // A click needs both a left press that began on this control and a release point
                // inside ClientRectangle.
                bool fire = _pressed && ClientRectangle.Contains(e.Location);
                _pressed = false;
                Invalidate();
                if (fire) OnClick(System.EventArgs.Empty);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            float scale = Theme.Scale(this);
            Theme.Prepare(e.Graphics);
            if (_hover || _pressed)
            {
                Color fill = Glyph == ChromeGlyph.Close
                    ? (_pressed ? Color.FromArgb(174, 40, 43) : Color.FromArgb(202, 65, 68))
                    : Color.FromArgb(_pressed ? 38 : 24, 255, 255, 255);
                // The highlight is inset 3 scaled pixels on each side, so at scale 1 the default
                // 38x30 size gives a 32x24 rounded rectangle.
                RectangleF rect = new RectangleF(3f * scale, 3f * scale, Width - 6f * scale, Height - 6f * scale);
                Theme.FillRounded(e.Graphics, rect, 7f * scale, fill);
            }
            float cx = Width / 2f, cy = Height / 2f;
            using (Pen pen = new Pen(Color.White, 1.4f * scale))
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                if (Glyph == ChromeGlyph.Minimize)
                {
                    e.Graphics.DrawLine(pen, cx - 5f * scale, cy + 0.5f * scale, cx + 5f * scale, cy + 0.5f * scale);
                }
                else
                {
                    // k is half the size of the cross, so at scale 1 the two diagonals span from
                    // 4.5 pixels above and left of center to 4.5 below and right, a 9-pixel
                    // square.
                    float k = 4.5f * scale;
                    e.Graphics.DrawLine(pen, cx - k, cy - k, cx + k, cy + k);
                    e.Graphics.DrawLine(pen, cx + k, cy - k, cx - k, cy + k);
                }
            }
        }
    }
}

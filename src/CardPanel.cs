/*
 * Paints a rounded-rectangle fill on a transparent background, plus an optional outline, scaling
 * both the corner radius and the inset by the factor Theme.Scale returns for this control.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Welraro.PrintSpoolCleaner
{
    // A rounded white card used as the content surface of the window.
    internal sealed class CardPanel : Panel
    {
        public int Radius = 14;
        public Color FillColor = Theme.White;
        public Color BorderColor = Theme.Border;
        public bool ShowBorder = true;

        public CardPanel()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            float scale = Theme.Scale(this);
            Theme.Prepare(e.Graphics);
            // The inset of half a scaled pixel keeps a border stroke centered on the edge inside
            // the client area, and Math.Max holds width and height at least 1 on a tiny control.
            RectangleF rect = new RectangleF(0.5f * scale, 0.5f * scale, System.Math.Max(1f, Width - 1f * scale), System.Math.Max(1f, Height - 1f * scale));
            Theme.FillRounded(e.Graphics, rect, Radius * scale, FillColor);
            if (ShowBorder)
            {
                Theme.DrawRounded(e.Graphics, rect, Radius * scale, BorderColor, System.Math.Max(1f, scale));
            }
        }
    }
}

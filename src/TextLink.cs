using System.Drawing;
using System.Windows.Forms;

namespace Welraro.PrintSpoolCleaner
{
    // A text link: its colour deepens under the pointer and dims while disabled.
    internal sealed class TextLink : Control
    {
        private bool _hover;
        public Color LinkColor = Theme.Teal;
        public Color HoverColor = Theme.TealDark;

        public TextLink()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            Cursor = Cursors.Hand;
            AccessibleRole = AccessibleRole.Link;
        }

        protected override void OnMouseEnter(System.EventArgs e) { base.OnMouseEnter(e); _hover = true; Invalidate(); }
        protected override void OnMouseLeave(System.EventArgs e) { base.OnMouseLeave(e); _hover = false; Invalidate(); }
        protected override void OnEnabledChanged(System.EventArgs e) { base.OnEnabledChanged(e); Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Theme.Prepare(e.Graphics);
            Color color = !Enabled ? Theme.Faint : (_hover ? HoverColor : LinkColor);
            Theme.DrawText(e.Graphics, Text, Font, color, ClientRectangle, StringAlignment.Center, StringAlignment.Center);
        }
    }
}

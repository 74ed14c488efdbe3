using System.Drawing;
using System.Windows.Forms;

namespace Welraro.PrintSpoolCleaner
{
    // A rounded push button. The defaults are the primary look: teal fill, white text.
    internal sealed class RoundButton : Control
    {
        private bool _hover;
        private bool _pressed;
        public int Radius = 10;
        public Color NormalFill = Theme.Teal;
        public Color HoverFill = Color.FromArgb(12, 106, 100);
        public Color PressedFill = Theme.TealDark;
        public Color DisabledFill = Color.FromArgb(183, 206, 202);
        public Color BorderColor = Color.Empty;
        public Color TextColor = Color.White;
        public Color DisabledTextColor = Color.FromArgb(242, 248, 247);

        public RoundButton()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            Cursor = Cursors.Hand;
            AccessibleRole = AccessibleRole.PushButton;
            Font = Theme.Font(10.5f, FontStyle.Bold);
        }

        // Click itself is the control's standard click: one per press and release inside it.
        protected override void OnMouseEnter(System.EventArgs e) { base.OnMouseEnter(e); _hover = true; Invalidate(); }
        protected override void OnMouseLeave(System.EventArgs e) { base.OnMouseLeave(e); _hover = false; _pressed = false; Invalidate(); }
        // A button disabled under the pointer gets no leave event, so the hover look ends here.
        protected override void OnEnabledChanged(System.EventArgs e) { base.OnEnabledChanged(e); _hover = false; _pressed = false; Invalidate(); }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left) { _pressed = true; Invalidate(); }
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _pressed = false;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            float scale = Theme.Scale(this);
            Theme.Prepare(e.Graphics);
            Color fill = !Enabled ? DisabledFill : (_pressed ? PressedFill : (_hover ? HoverFill : NormalFill));
            RectangleF rect = new RectangleF(0.5f * scale, 0.5f * scale, System.Math.Max(1f, Width - 1f * scale), System.Math.Max(1f, Height - 1f * scale));
            Theme.FillRounded(e.Graphics, rect, Radius * scale, fill);
            if (!BorderColor.IsEmpty)
            {
                Theme.DrawRounded(e.Graphics, rect, Radius * scale, BorderColor, System.Math.Max(1f, scale));
            }
            Theme.DrawText(e.Graphics, Text, Font, Enabled ? TextColor : DisabledTextColor, rect, StringAlignment.Center, StringAlignment.Center);
        }
    }
}

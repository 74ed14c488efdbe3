/*
 * Shows the print spooler's state and lets the user clear the spool cache or restart the service
 * from a borderless, custom-painted window. The constructor builds the cards, and OnShown reads
 * the first SpoolSnapshot, which fills the state and result cards. A clean or restart runs
 * SpoolEngine on a background thread. Its log lines and its final SpoolResult return to the UI
 * thread through Post, and Finish redraws the cards from them. The _busy flag locks every action
 * while one operation runs, and _closing stops queued callbacks once the form starts to close.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;

namespace Welraro.PrintSpoolCleaner
{
    /// <summary>
    /// Main window: shows the current print-spooler state and cleans the cache.
    /// </summary>
    internal sealed class MainForm : Form
    {
        /// <summary>
        /// Layout size in 96-DPI units. The form is built at 900×550, and Dpi auto-scaling enlarges
        /// it on denser screens.
        /// </summary>
        private const int DesignWidth = 900;
        private const int DesignHeight = 550;
        /// <summary>
        /// Height of the painted header band in 96-DPI units. OnPaintBackground uses it to split
        /// the header gradient from the body, and OnMouseDown uses it to decide where a press drags
        /// the window.
        /// </summary>
        private const int HeaderHeight = 100;
        /// <summary>
        /// Sending the non-client button-down message with the caption hit-test makes Windows treat
        /// a press on the client area as a title-bar drag. The form needs this because it has no
        /// real title bar.
        /// </summary>
        private const int WmNclButtonDown = 0xA1;
        private const int HtCaption = 2;

        /// <summary>
        /// Both stay null when the embedded resource is missing or unreadable. The paint code and
        /// Dispose check for that.
        /// </summary>
        private Image _logo;
        private Icon _appIcon;
        private ToolTip _toolTip;

        private CardPanel _stateCard;
        private CardPanel _resultCard;
        private CardPanel _actionCard;
        private CardPanel _logCard;

        private StatusBadge _serviceBadge;
        private StatusBadge _resultBadge;
        private Label _serviceNameLabel;
        private Label _dirLabel;
        private Label _jobsLabel;
        private Label _printerLabel;
        private Label _deletedLabel;
        private Label _deletedUnitLabel;
        private Label _freedLabel;
        private Label _serviceStateLabel;
        private Label _lastRunLabel;
        private Label _progressLabel;
        private Label _warningLabel;
        private TextBox _logBox;

        private TextLink _refreshLink;
        private TextLink _clearLogLink;
        private TextLink _settingsLink;
        private TextLink _folderLink;
        private RoundButton _cleanButton;
        private RoundButton _restartButton;
        private ChromeButton _minimizeButton;
        private ChromeButton _closeButton;

        private Font _titleFont;
        private Font _subtitleFont;
        private Font _pillFont;
        private Font _cardTitleFont;
        private Font _cardSubFont;
        private Font _rowLabelFont;
        private Font _rowValueFont;
        private Font _bigNumberFont;
        private Font _unitFont;
        private Font _detailFont;
        private Font _tinyFont;
        private Font _warningFont;
        private Font _footerFont;
        private Font _footerBoldFont;

        /// <summary>
        /// True from BeginOperation until Finish. While it is set, the action buttons and links are
        /// disabled, and RefreshState, StartClean, StartRestart, F5 and Escape do nothing.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Records whether the running operation is a clean or a restart, so OnFormClosing can
        /// choose its warning text.
        /// </summary>
        private bool _cleaning;
        /// <summary>
        /// Set in OnFormClosing before the base call. After that, Post drops every callback from
        /// the worker thread, so none of them touch a closing window.
        /// </summary>
        private bool _closing;
        private bool _isAdmin;
        /// <summary>
        /// Counters from the last clean only. A restart leaves them as they were, so the result
        /// card keeps showing the last clean.
        /// </summary>
        private int _lastDeleted;
        private long _lastBytes;
        /// <summary>
        /// DateTime.MinValue means no operation has run yet. UpdateResultCard tests for it to show
        /// the "not yet run" text.
        /// </summary>
        private DateTime _lastRun = DateTime.MinValue;
        /// <summary>
        /// BeginOperation empties it and Finish sets it only when the result carries an error.
        /// While it is non-empty, it replaces the last-run time on the result card.
        /// </summary>
        private string _lastError = string.Empty;
        /// <summary>
        /// Latest spool reading. It stays as it was when a new read throws, and it is null until
        /// the first read succeeds.
        /// </summary>
        private SpoolSnapshot _snapshot;

        /// <summary>
        /// Together with SendMessage below, this starts a window drag from OnMouseDown.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        /// <summary>
        /// A borderless form has no system shadow. The drop-shadow class style is added here so the
        /// window still casts one.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                createParams.ClassStyle |= 0x00020000; // CS_DROPSHADOW
                return createParams;
            }
        }

        /// <summary>
        /// Order matters here. Elevation and the resources are read first, the form properties are
        /// set next, and then the fonts are created, because BuildInterface passes them to every
        /// label.
        /// </summary>
        public MainForm()
        {
            _isAdmin       = SpoolEngine.IsElevated();
            _logo          = LoadLogo();
            _appIcon       = LoadAppIcon();

            Text            = "打印机任务清除工具";
            // Layout coordinates in this class are 96-DPI values. With AutoScaleMode.Dpi, WinForms
            // scales the child controls, but the custom painting scales itself by Theme.Scale.
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode       = AutoScaleMode.Dpi;
            ClientSize      = new Size(DesignWidth, DesignHeight);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition   = FormStartPosition.CenterScreen;
            MaximizeBox     = false;
            MinimizeBox     = true;
            ShowIcon        = true;
            Icon            = _appIcon;
            BackColor       = Theme.BackgroundBottom;
            DoubleBuffered  = true;
            // Lets OnKeyDown see F5 and Escape even when a child control has focus.
            KeyPreview      = true;
            Font            = Theme.Font(9.0f);

            // With UserPaint and AllPaintingInWmPaint, the form paints its whole surface in
            // OnPaintBackground and OnPaint. Double buffering stops the gradients and halos from
            // flickering on resize.
            SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer,
                true);

            // Must run before BuildInterface. MakeLabel receives these fields directly, and a null
            // font would fall back to the default.
            CreateFonts();
            BuildInterface();
            UpdatePlaceholders();
        }

        /// <summary>
        /// Returns null on a missing resource or any decoding error. DrawHeaderContent then draws a
        /// text mark instead of the image.
        /// </summary>
        private static Image LoadLogo()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                using (Stream stream = assembly.GetManifestResourceStream("Welraro.PrintSpoolCleaner.logo.png"))
                {
                    if (stream == null)
                    {
                        return null;
                    }

                    // GDI+ needs the source stream for the life of an image made by
                    // Image.FromStream. Copying it into a new Bitmap frees the image from the
                    // stream, so both can be disposed here.
                    using (Image image = Image.FromStream(stream))
                    {
                        return new Bitmap(image);
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when the icon resource is missing or can't be read, so the form ends up
        /// with no icon.
        /// </summary>
        private static Icon LoadAppIcon()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                using (Stream stream = assembly.GetManifestResourceStream("Welraro.PrintSpoolCleaner.app.ico"))
                {
                    if (stream == null)
                    {
                        return null;
                    }

                    return new Icon(stream);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Each font is owned by the form and released in Dispose. The link and badge fonts created
        /// inline in the Build methods are not in this set.
        /// </summary>
        private void CreateFonts()
        {
            _titleFont       = Theme.Font(19.2f, FontStyle.Bold);
            _subtitleFont    = Theme.Font(8.8f, FontStyle.Regular);
            _pillFont        = Theme.Font(7.7f, FontStyle.Bold);
            _cardTitleFont   = Theme.Font(11.0f, FontStyle.Bold);
            _cardSubFont     = Theme.Font(8.1f, FontStyle.Regular);
            _rowLabelFont    = Theme.Font(8.2f, FontStyle.Regular);
            _rowValueFont    = Theme.Font(8.4f, FontStyle.Regular);
            _bigNumberFont   = Theme.Font(25.0f, FontStyle.Bold);
            _unitFont        = Theme.Font(8.4f, FontStyle.Bold);
            _detailFont      = Theme.Font(8.1f, FontStyle.Regular);
            _tinyFont        = Theme.Font(7.5f, FontStyle.Regular);
            _warningFont     = Theme.Font(8.0f, FontStyle.Regular);
            _footerFont      = Theme.Font(8.1f, FontStyle.Regular);
            _footerBoldFont  = Theme.Font(8.5f, FontStyle.Bold);
        }

        /// <summary>
        /// The four cards and the window buttons are added inside one layout suspension.
        /// ResumeLayout(false) skips an immediate layout pass because every control already has
        /// fixed bounds.
        /// </summary>
        private void BuildInterface()
        {
            SuspendLayout();

            _toolTip = new ToolTip();
            _toolTip.AutoPopDelay   = 15000;
            _toolTip.InitialDelay   = 450;
            _toolTip.ReshowDelay    = 100;
            _toolTip.ShowAlways     = true;

            BuildStateCard();
            BuildResultCard();
            BuildActionCard();
            BuildLogCard();
            BuildWindowButtons();

            // The tooltip created above is shared: UpdateStateCard puts the full directory on the
            // ellipsized label, and UpdateResultCard puts the error text on the last-run label.
            ResumeLayout(false);
        }

        /// <summary>
        /// Labels are fixed-size, because every caller sets exact bounds. Mnemonics are off so that
        /// an "&amp;" in a path or error shows as itself.
        /// </summary>
        private static Label MakeLabel(string text, Font font, Color fore, Color back, ContentAlignment align)
        {
            return new Label
            {
                Text      = text,
                Font      = font,
                ForeColor = fore,
                BackColor = back,
                TextAlign = align,
                AutoSize  = false,
                UseMnemonic = false
            };
        }

        /// <summary>
        /// A 1-pixel-high panel filled with the border color, used as a horizontal rule.
        /// </summary>
        private static Panel MakeDivider(int x, int y, int width)
        {
            Panel divider = new Panel();
            divider.BackColor = Theme.Border;
            divider.SetBounds(x, y, width, 1);
            return divider;
        }

        /// <summary>Layout: printer status card (left, large).</summary>
        private void BuildStateCard()
        {
            _stateCard = new CardPanel();
            // Card bounds are in form coordinates. Every control added to the card below is placed
            // relative to the card's top-left corner.
            _stateCard.SetBounds(22, 112, 596, 180);
            Controls.Add(_stateCard);

            Label title = MakeLabel("当前打印状态", _cardTitleFont, Theme.Ink, Theme.White, ContentAlignment.MiddleLeft);
            title.SetBounds(18, 10, 240, 24);
            _stateCard.Controls.Add(title);

            _stateCard.Controls.Add(MakeDivider(18, 44, 560));

            _refreshLink = new TextLink();
            _refreshLink.Text = "刷新";
            _refreshLink.Font = Theme.Font(8.5f, FontStyle.Regular);
            _refreshLink.LinkColor = Theme.Teal;
            _refreshLink.HoverColor = Theme.TealDark;
            _refreshLink.BackColor = Theme.White;
            _refreshLink.TabStop = false;
            _refreshLink.SetBounds(520, 11, 58, 22);
            // Logs the new state line as well as redrawing the cards. SetBusy disables this link
            // during an operation.
            _refreshLink.Click += delegate { RefreshState(true); };
            _stateCard.Controls.Add(_refreshLink);

            Label serviceLabel = MakeLabel("打印服务", _rowLabelFont, Theme.Muted, Theme.White, ContentAlignment.MiddleLeft);
            serviceLabel.SetBounds(18, 57, 80, 22);
            _stateCard.Controls.Add(serviceLabel);

            _serviceBadge = new StatusBadge();
            _serviceBadge.Font     = Theme.Font(8.0f, FontStyle.Bold);
            _serviceBadge.Size     = new Size(78, 24);
            _serviceBadge.Location = new Point(104, 56);
            _serviceBadge.SetState(BadgeTone.Neutral, "读取中");
            _stateCard.Controls.Add(_serviceBadge);

            // Fixed text, never updated. The badge to its left shows the live status.
            _serviceNameLabel = MakeLabel("Print Spooler (spooler)", _rowValueFont, Theme.Faint, Theme.White, ContentAlignment.MiddleLeft);
            _serviceNameLabel.SetBounds(192, 57, 386, 22);
            _stateCard.Controls.Add(_serviceNameLabel);

            Label dirLabel = MakeLabel("缓存目录", _rowLabelFont, Theme.Muted, Theme.White, ContentAlignment.MiddleLeft);
            dirLabel.SetBounds(18, 88, 80, 22);
            _stateCard.Controls.Add(dirLabel);

            _dirLabel = MakeLabel("读取中 ...", _rowValueFont, Theme.Ink, Theme.White, ContentAlignment.MiddleLeft);
            _dirLabel.SetBounds(104, 88, 474, 22);
            // Long spool paths are cut with an ellipsis. UpdateStateCard adds the full path as a
            // tooltip.
            _dirLabel.AutoEllipsis = true;
            _stateCard.Controls.Add(_dirLabel);

            Label jobsLabel = MakeLabel("待清除任务", _rowLabelFont, Theme.Muted, Theme.White, ContentAlignment.MiddleLeft);
            jobsLabel.SetBounds(18, 119, 80, 22);
            _stateCard.Controls.Add(jobsLabel);

            _jobsLabel = MakeLabel("读取中 ...", _rowValueFont, Theme.Ink, Theme.White, ContentAlignment.MiddleLeft);
            _jobsLabel.SetBounds(104, 119, 474, 22);
            _jobsLabel.AutoEllipsis = true;
            _stateCard.Controls.Add(_jobsLabel);

            Label printerLabel = MakeLabel("已装打印机", _rowLabelFont, Theme.Muted, Theme.White, ContentAlignment.MiddleLeft);
            printerLabel.SetBounds(18, 150, 80, 22);
            _stateCard.Controls.Add(printerLabel);

            _printerLabel = MakeLabel("读取中 ...", _rowValueFont, Theme.Ink, Theme.White, ContentAlignment.MiddleLeft);
            _printerLabel.SetBounds(104, 150, 474, 22);
            _stateCard.Controls.Add(_printerLabel);
        }

        /// <summary>Layout: last-cleanup result summary (right, small).</summary>
        private void BuildResultCard()
        {
            _resultCard = new CardPanel();
            _resultCard.SetBounds(630, 112, 248, 180);
            Controls.Add(_resultCard);

            Label title = MakeLabel("执行结果", _cardTitleFont, Theme.Ink, Theme.White, ContentAlignment.MiddleLeft);
            title.SetBounds(16, 10, 110, 24);
            _resultCard.Controls.Add(title);

            _resultBadge = new StatusBadge();
            _resultBadge.Font     = Theme.Font(8.0f, FontStyle.Bold);
            _resultBadge.Size     = new Size(84, 24);
            _resultBadge.Location = new Point(148, 9);
            _resultBadge.SetState(BadgeTone.Neutral, "就绪");
            _resultCard.Controls.Add(_resultBadge);

            _deletedLabel = MakeLabel("0", _bigNumberFont, Theme.TealDark, Theme.White, ContentAlignment.MiddleLeft);
            _deletedLabel.SetBounds(14, 32, 220, 48);
            _deletedLabel.AutoEllipsis = true;
            _resultCard.Controls.Add(_deletedLabel);

            _deletedUnitLabel = MakeLabel("个任务文件已清除", _unitFont, Theme.Muted, Theme.White, ContentAlignment.MiddleLeft);
            _deletedUnitLabel.SetBounds(16, 83, 216, 18);
            _resultCard.Controls.Add(_deletedUnitLabel);

            _freedLabel = MakeLabel("释放空间 0 B", _detailFont, Theme.Muted, Theme.White, ContentAlignment.MiddleLeft);
            _freedLabel.SetBounds(16, 106, 216, 18);
            _resultCard.Controls.Add(_freedLabel);

            _serviceStateLabel = MakeLabel("打印服务 读取中", _detailFont, Theme.Muted, Theme.White, ContentAlignment.MiddleLeft);
            _serviceStateLabel.SetBounds(16, 127, 216, 18);
            _serviceStateLabel.AutoEllipsis = true;
            _resultCard.Controls.Add(_serviceStateLabel);

            _lastRunLabel = MakeLabel("尚未执行", _tinyFont, Theme.Faint, Theme.White, ContentAlignment.MiddleLeft);
            _lastRunLabel.SetBounds(16, 148, 216, 18);
            _lastRunLabel.AutoEllipsis = true;
            _resultCard.Controls.Add(_lastRunLabel);
        }

        /// <summary>Layout: primary action buttons and warning (left, large).</summary>
        private void BuildActionCard()
        {
            _actionCard = new CardPanel();
            _actionCard.SetBounds(22, 304, 596, 190);
            Controls.Add(_actionCard);

            Label title = MakeLabel("清除打印任务", _cardTitleFont, Theme.Ink, Theme.White, ContentAlignment.MiddleLeft);
            title.SetBounds(18, 10, 260, 24);
            _actionCard.Controls.Add(title);

            Label subtitle = MakeLabel("停止打印服务 → 清空缓存文件 → 自动重启服务，全程自动，免去重启电脑", _cardSubFont, Theme.Muted, Theme.White, ContentAlignment.MiddleLeft);
            subtitle.SetBounds(18, 34, 560, 18);
            _actionCard.Controls.Add(subtitle);

            // A smaller rounded card nested inside the action card. The warning label fills its
            // full 42-pixel height so the text stays centred vertically.
            CardPanel warningHost = new CardPanel();
            warningHost.Radius      = 8;
            warningHost.FillColor   = Theme.WarningSoft;
            warningHost.BorderColor = Color.FromArgb(240, 221, 182);
            warningHost.SetBounds(18, 58, 560, 42);
            _actionCard.Controls.Add(warningHost);

            _warningLabel = MakeLabel("注意：清除会删除所有打印机的未完成打印任务，正在打印的文件会中断。", _warningFont, Theme.Warning, Theme.WarningSoft, ContentAlignment.MiddleLeft);
            _warningLabel.SetBounds(14, 0, 532, 42);
            _warningLabel.AutoEllipsis = true;
            warningHost.Controls.Add(_warningLabel);

            _cleanButton = new RoundButton();
            _cleanButton.Text   = "立即清除";
            _cleanButton.Radius = 10;
            _cleanButton.SetBounds(18, 114, 186, 46);
            // StartClean does its own checks for busy state, elevation and confirmation before any
            // work starts.
            _cleanButton.Click += delegate { StartClean(); };
            _actionCard.Controls.Add(_cleanButton);

            _restartButton = new RoundButton();
            _restartButton.Text         = "重启打印服务";
            _restartButton.Radius       = 10;
            _restartButton.NormalFill   = Color.White;
            _restartButton.HoverFill    = Theme.TealSoft;
            _restartButton.PressedFill  = Color.FromArgb(212, 234, 231);
            _restartButton.DisabledFill = Color.FromArgb(242, 246, 245);
            _restartButton.BorderColor  = Theme.BorderStrong;
            _restartButton.TextColor    = Theme.TealDark;
            _restartButton.DisabledTextColor = Color.FromArgb(163, 178, 175);
            _restartButton.SetBounds(212, 114, 166, 46);
            // StartRestart checks the same way but leaves the spool files in place.
            _restartButton.Click += delegate { StartRestart(); };
            _actionCard.Controls.Add(_restartButton);

            _settingsLink = new TextLink();
            _settingsLink.Text = "打印设置";
            _settingsLink.Font = Theme.Font(8.3f, FontStyle.Regular);
            _settingsLink.LinkColor = Theme.Muted;
            _settingsLink.HoverColor = Theme.TealDark;
            _settingsLink.BackColor = Theme.White;
            _settingsLink.TabStop = false;
            _settingsLink.SetBounds(396, 126, 76, 22);
            _settingsLink.Click += delegate
            {
                // As with the folder link below, a failure is only logged.
                if (!SpoolEngine.OpenPrinterSettings())
                {
                    AppendLog("无法打开打印设置窗口。");
                }
            };
            _actionCard.Controls.Add(_settingsLink);

            _folderLink = new TextLink();
            _folderLink.Text = "缓存目录";
            _folderLink.Font = Theme.Font(8.3f, FontStyle.Regular);
            _folderLink.LinkColor = Theme.Muted;
            _folderLink.HoverColor = Theme.TealDark;
            _folderLink.BackColor = Theme.White;
            _folderLink.TabStop = false;
            _folderLink.SetBounds(478, 126, 76, 22);
            _folderLink.Click += delegate
            {
                // The path is read when the link is clicked, so the log message names the exact
                // folder that failed to open.
                string path = SpoolEngine.SpoolDirectory();
                if (!SpoolEngine.OpenFolder(path))
                {
                    AppendLog("无法打开缓存目录：" + path);
                }
            };
            _actionCard.Controls.Add(_folderLink);

            _progressLabel = MakeLabel("正在读取打印状态 ...", _tinyFont, Theme.Faint, Theme.White, ContentAlignment.MiddleLeft);
            _progressLabel.SetBounds(18, 168, 560, 16);
            _progressLabel.AutoEllipsis = true;
            _actionCard.Controls.Add(_progressLabel);
        }

        /// <summary>Layout: running-log card (right, tall).</summary>
        private void BuildLogCard()
        {
            _logCard = new CardPanel();
            _logCard.SetBounds(630, 304, 248, 190);
            Controls.Add(_logCard);

            Label title = MakeLabel("运行日志", _cardTitleFont, Theme.Ink, Theme.White, ContentAlignment.MiddleLeft);
            title.SetBounds(16, 10, 110, 24);
            _logCard.Controls.Add(title);

            _clearLogLink = new TextLink();
            _clearLogLink.Text = "清空";
            _clearLogLink.Font = Theme.Font(8.5f, FontStyle.Regular);
            _clearLogLink.LinkColor = Theme.Muted;
            _clearLogLink.HoverColor = Theme.TealDark;
            _clearLogLink.BackColor = Theme.White;
            _clearLogLink.TabStop = false;
            _clearLogLink.SetBounds(178, 11, 54, 22);
            // The log box holds only what is on screen. Clearing it has no effect on what
            // AppendLog has already sent to Log.Write.
            _clearLogLink.Click += delegate { if (_logBox != null) { _logBox.Clear(); } };
            _logCard.Controls.Add(_clearLogLink);

            // The panel's color shows as a 1-pixel frame, because the text box inside is 2 pixels
            // smaller and sits at offset (1, 1).
            Panel borderLine = new Panel();
            borderLine.BackColor = Theme.Border;
            borderLine.SetBounds(12, 38, 224, 141);
            _logCard.Controls.Add(borderLine);

            _logBox = new TextBox();
            _logBox.SetBounds(1, 1, 222, 139);
            _logBox.Multiline = true;
            _logBox.ReadOnly = true;
            _logBox.WordWrap = true;
            _logBox.ScrollBars = ScrollBars.Vertical;
            _logBox.BorderStyle = BorderStyle.None;
            _logBox.BackColor = Theme.White;
            _logBox.ForeColor = Theme.Ink;
            _logBox.Font = Theme.Font(7.8f, FontStyle.Regular);
            _logBox.TabStop = false;
            borderLine.Controls.Add(_logBox);
        }

        /// <summary>
        /// On the 900-wide design, minimize spans x 800–838 and close spans 846–884. They sit to
        /// the right of the privilege pill drawn in the header.
        /// </summary>
        private void BuildWindowButtons()
        {
            _minimizeButton = new ChromeButton();
            _minimizeButton.Glyph  = ChromeGlyph.Minimize;
            _minimizeButton.SetBounds(800, 12, 38, 30);
            _minimizeButton.Click += delegate { WindowState = FormWindowState.Minimized; };
            Controls.Add(_minimizeButton);

            _closeButton = new ChromeButton();
            _closeButton.Glyph  = ChromeGlyph.Close;
            _closeButton.SetBounds(846, 12, 38, 30);
            _closeButton.Click += delegate { Close(); };
            Controls.Add(_closeButton);
        }

        /// <summary>
        /// Puts every state-card value back to its loading text until the first snapshot arrives in
        /// OnShown.
        /// </summary>
        private void UpdatePlaceholders()
        {
            _serviceBadge.SetState(BadgeTone.Neutral, "读取中");
            _dirLabel.Text    = "读取中 ...";
            _jobsLabel.Text   = "读取中 ...";
            _printerLabel.Text = "读取中 ...";
        }

        /// <summary>
        /// The first snapshot is read here rather than in the constructor, so the window is already
        /// visible while the spooler is queried.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            EnsureOnScreen();
            // Clears the focus so that no button shows a focus rectangle when the window first
            // opens.
            ActiveControl = null;
            AppendLog("程序已启动");
            AppendLog("版权：示例软件有限公司");
            RefreshState(true);
            // Queued with BeginInvoke, so it runs after OnShown returns. The privilege line
            // therefore appears after the state line that RefreshState has just logged.
            BeginInvoke((MethodInvoker)delegate
            {
                AppendLog(_isAdmin ? "就绪 · 管理员模式" : "警告：没有管理员权限");
            });
        }

        /// <summary>
        /// Moves the window fully inside the working area of its screen. Example: with a 1366-wide
        /// area and the 900-wide form at Left 600, Right is 1500, so left becomes 466. The left and
        /// top clamps run last, so a form larger than the screen keeps its top-left corner visible.
        /// </summary>
        private void EnsureOnScreen()
        {
            try
            {
                Rectangle area = Screen.FromControl(this).WorkingArea;
                int left = Left;
                int top = Top;

                if (Right > area.Right)
                {
                    left = area.Right - Width;
                }
                if (Bottom > area.Bottom)
                {
                    top = area.Bottom - Height;
                }
                if (left < area.Left)
                {
                    left = area.Left;
                }
                if (top < area.Top)
                {
                    top = area.Top;
                }

                Location = new Point(left, top);
            }
            catch
            {
                // ignore
            }
        }

        // --- State refresh ----------------------------------------------

        private void RefreshState(bool log)
        {
            // Skipped during an operation, so a refresh can't race the worker's spooler calls or
            // overwrite the progress text it shows.
            if (_busy)
            {
                return;
            }

            try
            {
                // If this throws, the previous snapshot and the cards stay as they were. Only the
                // log records the failure.
                _snapshot = SpoolEngine.Snapshot();
            }
            catch (Exception ex)
            {
                AppendLog("读取打印状态失败：" + ex.Message);
                return;
            }

            // The result card is redrawn as well, so the counters from the last operation and any
            // error stay up to date after each refresh.
            UpdateStateCard();
            UpdateResultCard();
            UpdateProgressFromSnapshot(_snapshot);

            if (log)
            {
                AppendLog(BuildStateLine(_snapshot));
            }
        }

        /// <summary>
        /// Sets the one-line hint under the action buttons. The three cases are tested in order: an
        /// unreadable directory, an empty cache, then a count with its size.
        /// </summary>
        private void UpdateProgressFromSnapshot(SpoolSnapshot snapshot)
        {
            if (_busy || snapshot == null)
            {
                return;
            }

            if (!snapshot.CanAccess)
            {
                _progressLabel.ForeColor = Theme.Warning;
                _progressLabel.Text = "无法读取打印缓存目录，请确认以管理员身份运行。";
                return;
            }

            if (snapshot.Files == 0)
            {
                _progressLabel.ForeColor = Theme.Faint;
                _progressLabel.Text = "没有卡住的任务文件，打印状态正常。";
                return;
            }

            _progressLabel.ForeColor = Theme.Teal;
            _progressLabel.Text = "发现 " + snapshot.Files + " 个卡住的任务文件（" +
                                  Theme.FormatSize(snapshot.Bytes) + "），建议立即清除。";
        }

        /// <summary>
        /// Builds the log line for a refresh, using the same order of checks as the progress hint.
        /// Example: a running service with 3 files gives the service status followed by "3 files
        /// waiting".
        /// </summary>
        private string BuildStateLine(SpoolSnapshot snapshot)
        {
            if (snapshot == null)
            {
                return "打印状态未知。";
            }

            if (!snapshot.CanAccess)
            {
                return "服务" + snapshot.StatusText + "，缓存目录无法读取";
            }

            if (snapshot.Files == 0)
            {
                return "服务" + snapshot.StatusText + "，缓存为空";
            }

            return "服务" + snapshot.StatusText + "，" + snapshot.Files + " 个任务文件待清除";
        }

        /// <summary>Update the left "current state" card from the snapshot.</summary>
        private void UpdateStateCard()
        {
            // Until the first snapshot succeeds, the loading text from UpdatePlaceholders stays in
            // place.
            if (_snapshot == null)
            {
                return;
            }

            // Service badge.
            if (!_snapshot.ServiceFound)
            {
                _serviceBadge.SetState(BadgeTone.Neutral, "未找到");
            }
            else if (_snapshot.Status == ServiceControllerStatus.Running)
            {
                _serviceBadge.SetState(BadgeTone.Success, "运行中");
            }
            else if (_snapshot.Status == ServiceControllerStatus.Stopped)
            {
                _serviceBadge.SetState(BadgeTone.Warning, "已停止");
            }
            else
            {
                _serviceBadge.SetState(BadgeTone.Working, _snapshot.StatusText);
            }

            // Directory row.
            string directory = _snapshot.Directory;
            // An empty path shows as "unknown". The tooltip always gets the raw value, so it holds
            // the full text when the label is cut short.
            _dirLabel.Text = string.IsNullOrEmpty(directory) ? "未知" : directory;
            _toolTip.SetToolTip(_dirLabel, directory);

            // Jobs row: size + file count, or "no stuck files" when 0.
            if (!_snapshot.CanAccess)
            {
                _jobsLabel.Text = "无法读取（需要管理员权限）";
                _jobsLabel.ForeColor = Theme.Warning;
            }
            else if (_snapshot.Files == 0)
            {
                _jobsLabel.Text = "没有卡住的任务文件";
                _jobsLabel.ForeColor = Theme.Success;
            }
            else
            {
                _jobsLabel.Text = _snapshot.Files + " 个文件 · " + Theme.FormatSize(_snapshot.Bytes);
                _jobsLabel.ForeColor = Theme.Ink;
            }

            // Printers row.
            _printerLabel.Text = _snapshot.Printers <= 0
                ? "未安装或未连接打印机"
                : _snapshot.Printers + " 台打印机";
            _printerLabel.ForeColor = Theme.Ink;

            // Right status card summary line.
            _serviceStateLabel.Text = "打印服务 " + (_snapshot.ServiceFound ? _snapshot.StatusText : "未知");
            // The summary line on the result card uses the same color rule as the badge: success
            // while running, warning when stopped, and muted for any other state or a missing
            // service.
            if (_snapshot.ServiceFound && _snapshot.Status == ServiceControllerStatus.Running)
            {
                _serviceStateLabel.ForeColor = Theme.Success;
            }
            else if (_snapshot.ServiceFound && _snapshot.Status == ServiceControllerStatus.Stopped)
            {
                _serviceStateLabel.ForeColor = Theme.Warning;
            }
            else
            {
                _serviceStateLabel.ForeColor = Theme.Muted;
            }
        }

        /// <summary>Update the right "execution result" card from the last cleanup.</summary>
        private void UpdateResultCard()
        {
            // Shows the counters from the last clean, which start at 0 and "0 B" before any run.
            _deletedLabel.Text = _lastDeleted.ToString();
            _freedLabel.Text = "释放空间 " + Theme.FormatSize(_lastBytes);

            if (_lastRun == DateTime.MinValue)
            {
                _lastRunLabel.Text = "尚未执行";
            }
            else
            {
                _lastRunLabel.Text = "上次执行 " + _lastRun.ToString("HH:mm:ss");
            }

            // Checked after the time is set, so an error from the last operation takes the place
            // of its timestamp.
            if (!string.IsNullOrEmpty(_lastError))
            {
                _lastRunLabel.Text = _lastError;
                _toolTip.SetToolTip(_lastRunLabel, _lastError);
            }
        }

        // --- Actions -----------------------------------------------------

        private void StartClean()
        {
            // The busy check comes before the elevation prompt, so clicks during a running
            // operation show nothing.
            if (_busy)
            {
                return;
            }

            if (!_isAdmin)
            {
                MessageBox.Show(this, "清除打印任务需要管理员权限。\r\n\r\n请右键点击程序图标，选择“以管理员身份运行”。",
                    "打印机任务清除工具", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // A fresh read makes the confirmation show the current file count. If the read throws,
            // the cached snapshot is used, and it may be null.
            SpoolSnapshot current;
            try
            {
                current = SpoolEngine.Snapshot();
            }
            catch
            {
                current = _snapshot;
            }

            _snapshot = current;
            UpdateStateCard();

            string confirm;
            // -1 stands for an unknown count, from a null snapshot, and selects the generic
            // confirmation. 0 warns that nothing will be deleted. A positive count shows the
            // number of files and their size.
            int count = current == null ? -1 : current.Files;
            if (count == 0)
            {
                confirm =
                    "当前打印缓存里没有卡住的任务文件。\r\n\r\n" +
                    "继续执行不会删除任何文件；如果打印任务显示卡住但打印机不动，可以点“重启打印服务”。\r\n\r\n" +
                    "仍要继续吗？";
            }
            else if (count > 0)
            {
                confirm =
                    "即将清除 " + count + " 个打印任务文件（共 " + Theme.FormatSize(current.Bytes) + "）。\r\n\r\n" +
                    "清除时会停止打印服务约 1~3 秒，所有打印机的未完成打印任务都会被删除，正在打印的文件会中断。\r\n\r\n" +
                    "确定继续吗？";
            }
            else
            {
                confirm =
                    "即将停止打印服务并清空打印缓存目录。\r\n\r\n" +
                    "所有打印机的未完成打印任务都会被删除，正在打印的文件会中断。\r\n\r\n确定继续吗？";
            }

            // The second button, No, is the default. Pressing Enter on the prompt cancels rather
            // than deleting.
            if (MessageBox.Show(this, confirm, "确认清除打印任务", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                return;
            }

            BeginOperation(true);
        }

        private void StartRestart()
        {
            if (_busy)
            {
                return;
            }

            if (!_isAdmin)
            {
                MessageBox.Show(this, "重启打印服务需要管理员权限。\r\n\r\n请右键点击程序图标，选择“以管理员身份运行”。",
                    "打印机任务清除工具", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (MessageBox.Show(this,
                    "即将重启 Print Spooler 打印服务。\r\n\r\n重启期间打印会暂停 1~3 秒，正在打印的文件可能需要重新打印。\r\n\r\n确定继续吗？",
                    "确认重启打印服务", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                return;
            }

            BeginOperation(false);
        }

        /// <summary>
        /// Runs on the UI thread. _busy is set and the controls are locked before the thread
        /// starts, so a second click can't start another operation before Finish clears the flag.
        /// </summary>
        private void BeginOperation(bool cleaning)
        {
            _busy = true;
            _cleaning = cleaning;
            _lastError = string.Empty;
            SetBusy(true);

            _resultBadge.SetState(BadgeTone.Working, cleaning ? "清除中" : "重启中");
            _progressLabel.ForeColor = Theme.Teal;
            _progressLabel.Text = cleaning ? "正在清除打印任务，请稍候 ..." : "正在重启打印服务，请稍候 ...";

            AppendLog(cleaning ? "----- 开始清除打印任务 -----" : "----- 开始重启打印服务 -----");

            // A background thread does not keep the process alive. If the window closes
            // mid-operation, the process can exit with the spooler left part-way through, which
            // OnFormClosing warns about.
            Thread worker = new Thread(delegate () { Work(cleaning); });
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Runs on the worker thread. It must not touch controls, so logging goes through SafeLog
        /// and the result goes back through Post.
        /// </summary>
        private void Work(bool cleaning)
        {
            SpoolResult result;
            try
            {
                result = cleaning
                    ? SpoolEngine.Clean(SafeLog)
                    : SpoolEngine.RestartService(SafeLog);
            }
            catch (Exception ex)
            {
                // An engine exception becomes a failed SpoolResult with Failed left at its
                // default. Finish then treats it as a full failure, not a partial one.
                Log.Write("engine failure: " + ex);
                result = new SpoolResult();
                result.Success = false;
                result.Error = "操作失败：" + ex.Message;
            }

            // The result is captured in the delegate. Finish runs later on the UI thread, unless
            // the form is closing, in which case Post drops it.
            Post(delegate { Finish(cleaning, result); });
        }

        /// <summary>
        /// Passed to SpoolEngine as its log callback. It can be called from the worker thread, so
        /// each message is queued to the UI thread before it reaches the log box.
        /// </summary>
        private void SafeLog(string message)
        {
            Post(delegate { AppendLog(message); });
        }

        /// <summary>
        /// Runs on the UI thread after Work. Posted log messages were queued before this call, so
        /// they reach the log ahead of the summary lines.
        /// </summary>
        private void Finish(bool cleaning, SpoolResult result)
        {
            // The flag is cleared before RefreshState runs below. Without this, the refresh would
            // see _busy and return, and the cards would keep the old state.
            _busy = false;
            _cleaning = false;
            SetBusy(false);

            _lastRun = DateTime.Now;
            // Only a clean updates the counters, so a restart leaves the figures from the last
            // clean in place.
            if (cleaning)
            {
                _lastDeleted = result.Deleted;
                _lastBytes   = result.Bytes;
            }

            if (!string.IsNullOrEmpty(result.Error))
            {
                _lastError = result.Error;
            }

            if (cleaning)
            {
                AppendLog(result.Summary());
            }
            else
            {
                AppendLog(result.Success ? "打印服务已重启，没有删除任何文件。" : "重启失败：" + result.Error);
            }

            AppendLog("用时 " + result.Elapsed.TotalSeconds.ToString("0.0") + " 秒。");

            // Rereads the spooler without logging a state line. Its progress hint is replaced by
            // the outcome text set below.
            RefreshState(false);

            // Failed > 0 means some files could not be deleted, shown as a warning-toned partial
            // result. Otherwise the badge shows a danger-toned failure. The summary dialog is
            // shown in both cases.
            if (!result.Success)
            {
                _resultBadge.SetState(result.Failed > 0 ? BadgeTone.Warning : BadgeTone.Danger,
                                      result.Failed > 0 ? "部分完成" : "失败");
                _progressLabel.ForeColor = Theme.Danger;
                _progressLabel.Text = "操作未完成，请查看运行日志。";
                UpdateResultCard();
                MessageBox.Show(this, result.Summary(), "打印机任务清除工具",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The cache was empty, so the service was not touched. Only a clean explains this in a
            // dialog, and a restart returns quietly.
            if (result.Skipped)
            {
                _resultBadge.SetState(BadgeTone.Neutral, "无需清除");
                _progressLabel.ForeColor = Theme.Faint;
                _progressLabel.Text = "缓存目录为空，打印服务未受影响。";
                UpdateResultCard();
                if (cleaning)
                {
                    MessageBox.Show(this,
                        "没有检测到卡住的打印任务文件，无需清除。\r\n\r\n如果打印任务显示卡住但打印机不动，可以点“重启打印服务”，或检查打印机电源、USB / 网络连接。",
                        "打印机任务清除工具", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                return;
            }

            _resultBadge.SetState(BadgeTone.Success, "已完成");
            _progressLabel.ForeColor = Theme.Success;
            _progressLabel.Text = cleaning
                ? "清除完成，已释放 " + Theme.FormatSize(result.Bytes) + "。"
                : "打印服务已重启。";
            UpdateResultCard();

            string done = cleaning
                ? "清除完成。\r\n\r\n已删除 " + result.Deleted + " 个打印任务文件，释放 " + Theme.FormatSize(result.Bytes) +
                  "。\r\n打印服务已自动重启，现在可以直接重新打印。"
                : "打印服务已重启，可以重新尝试打印。";

            MessageBox.Show(this, done, "打印机任务清除工具", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Locks every action and link during an operation and shows the busy arrow cursor. Finish
        /// reverses this with busy set to false.
        /// </summary>
        private void SetBusy(bool busy)
        {
            _cleanButton.Enabled   = !busy;
            _restartButton.Enabled = !busy;
            _refreshLink.Enabled   = !busy;
            _clearLogLink.Enabled   = !busy;
            _settingsLink.Enabled   = !busy;
            _folderLink.Enabled     = !busy;
            Cursor = busy ? Cursors.AppStarting : Cursors.Default;
        }

        // --- Log ---------------------------------------------------------

        private void AppendLog(string message)
        {
            // Guards calls that are still queued after the box is gone.
            if (_logBox == null || _logBox.IsDisposed)
            {
                return;
            }

            // Once the box passes 24000 characters, it is emptied before the next line is added,
            // rather than trimmed line by line. Log.Write still receives every message.
            if (_logBox.TextLength > 24000)
            {
                _logBox.Clear();
            }

            string stamp = DateTime.Now.ToString("HH:mm:ss");
            string text = stamp + "  " + message + Environment.NewLine;
            _logBox.AppendText(text);
            Log.Write(message);
        }

        // --- Helpers -----------------------------------------------------

        private void Post(MethodInvoker action)
        {
            // Drops the callback when the form is closing, disposed or has no handle yet, because
            // BeginInvoke needs a live handle.
            if (_closing || IsDisposed || Disposing || !IsHandleCreated)
            {
                return;
            }

            try
            {
                BeginInvoke(action);
            }
            catch (ObjectDisposedException)
            {
                // The window was closed between the handle check and the post.
            }
            catch (InvalidOperationException)
            {
                // The handle was destroyed between the handle check and the post.
            }
        }

        /// <summary>
        /// The window region is set here because it needs a handle. Calls from OnResize before this
        /// point return early.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            try
            {
                // Runs only when the OS reports major version 10 or later and build 22000 or
                // later. On older systems the window relies on the clipped region alone.
                if (Environment.OSVersion.Version.Major >= 10 && Environment.OSVersion.Version.Build >= 22000)
                {
                    int round = 2;
                    DwmSetWindowAttribute(Handle, 33, ref round, 4);
                }
            }
            catch
            {
                // Window corners are a visual enhancement only.
            }

            UpdateWindowRegion();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateWindowRegion();
        }

        /// <summary>
        /// Clips the window to a rounded rectangle whose radius is 12 units times the DPI scale.
        /// The region is rebuilt on each resize so it follows the new size.
        /// </summary>
        private void UpdateWindowRegion()
        {
            if (!IsHandleCreated || Width <= 0 || Height <= 0)
            {
                return;
            }

            float scale = Theme.Scale(this);
            using (GraphicsPath path = Theme.RoundedRect(new RectangleF(0f, 0f, Width, Height), 12.0f * scale))
            {
                // The form takes ownership of the new Region. The replaced one is disposed only
                // after the swap, so the form never holds a disposed region.
                Region oldRegion = Region;
                Region = new Region(path);
                if (oldRegion != null)
                {
                    oldRegion.Dispose();
                }
            }
        }

        /// <summary>
        /// The form has no caption, so this gives a press on the header the same effect as a
        /// title-bar press.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            float scale = Theme.Scale(this);
            // e.Y is in device pixels, so the header height is scaled. If Theme.Scale returns 1.5,
            // presses with Y up to 150 start a drag.
            if (e.Button == MouseButtons.Left && e.Y <= HeaderHeight * scale)
            {
                ReleaseCapture();
                SendMessage(Handle, WmNclButtonDown, HtCaption, 0);
            }
        }

        /// <summary>
        /// Both shortcuts are ignored while busy. Escape then can't reach the close prompt in
        /// OnFormClosing.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.KeyCode == Keys.F5 && !_busy)
            {
                e.Handled = true;
                RefreshState(true);
            }
            else if (e.KeyCode == Keys.Escape && !_busy)
            {
                e.Handled = true;
                Close();
            }
        }

        /// <summary>
        /// A user close during an operation asks first, with No as the default. Closes for other
        /// reasons, such as shutdown, proceed without asking.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (_busy && e.CloseReason == CloseReason.UserClosing)
            {
                string text = _cleaning
                    ? "正在清除打印任务，确定要退出吗？\r\n\r\n退出后清理会被中断，打印服务可能停留在停止状态。"
                    : "正在重启打印服务，确定要退出吗？";
                if (MessageBox.Show(this, text, "打印机任务清除工具", MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Set only once the close is accepted. A cancelled close leaves Post working, so the
            // running operation can still report through Finish.
            _closing = true;
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Replaces the default background fill. The body gradient, header band, decorative rings
        /// and card shadows are all drawn before the child cards paint on top.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            float scale = Theme.Scale(this);
            Theme.Prepare(graphics);

            Rectangle client = ClientRectangle;

            // The gradient runs from the header's bottom edge, and the whole client is filled with
            // it. Math.Max keeps the brush rectangle non-empty, because LinearGradientBrush
            // rejects a zero width or height.
            using (LinearGradientBrush bg = new LinearGradientBrush(
                new Rectangle(0, (int)Math.Round(HeaderHeight * scale), Math.Max(1, client.Width), Math.Max(1, client.Height - (int)Math.Round(HeaderHeight * scale))),
                Theme.BackgroundTop,
                Theme.BackgroundBottom,
                LinearGradientMode.Vertical))
            {
                graphics.FillRectangle(bg, client);
            }

            // Painted over the top of the body fill, so the header band covers that region.
            using (LinearGradientBrush header = new LinearGradientBrush(
                new Rectangle(0, 0, Math.Max(1, client.Width), Math.Max(1, (int)Math.Round(HeaderHeight * scale))),
                Color.FromArgb(4, 61, 60),
                Color.FromArgb(12, 99, 96),
                LinearGradientMode.Horizontal))
            {
                graphics.FillRectangle(header, 0, 0, client.Width, (int)Math.Round(HeaderHeight * scale));
            }

            using (Pen haloPen = new Pen(Color.FromArgb(14, 255, 255, 255), 1.1f * scale))
            {
                graphics.DrawEllipse(haloPen, 690f * scale, -105f * scale, 285f * scale, 285f * scale);
                graphics.DrawEllipse(haloPen, 780f * scale, 42f * scale, 116f * scale, 116f * scale);
                graphics.DrawEllipse(haloPen, 620f * scale, 74f * scale, 46f * scale, 46f * scale);
            }

            using (Pen tealHalo = new Pen(Color.FromArgb(15, Theme.Teal), 1.0f * scale))
            {
                graphics.DrawEllipse(tealHalo, 24f * scale, 452f * scale, 220f * scale, 220f * scale);
                graphics.DrawEllipse(tealHalo, 112f * scale, 516f * scale, 116f * scale, 116f * scale);
                graphics.DrawEllipse(tealHalo, 764f * scale, 430f * scale, 168f * scale, 168f * scale);
            }

            using (SolidBrush accent = new SolidBrush(Color.FromArgb(30, 117, 112)))
            {
                graphics.FillRectangle(accent, 0, (int)Math.Round(HeaderHeight * scale) - 1, client.Width, 1);
            }

            // Shadows go on the form surface, offset below and to the right. Only the part outside
            // each card's bounds stays visible after the card paints.
            DrawCardShadow(graphics, _stateCard,  scale);
            DrawCardShadow(graphics, _resultCard, scale);
            DrawCardShadow(graphics, _actionCard, scale);
            DrawCardShadow(graphics, _logCard,    scale);
        }

        /// <summary>
        /// Three stacked rounded fills, each offset a little further and fainter. At scale 1, layer
        /// 0 sits at (+2, +4) with alpha 7, layer 1 at (+3, +5) with alpha 5, and layer 2 at (+4,
        /// +6) with alpha 3.
        /// </summary>
        private void DrawCardShadow(Graphics graphics, Control card, float scale)
        {
            if (card == null)
            {
                return;
            }

            for (int layer = 0; layer < 3; layer++)
            {
                float offsetX = (2f + layer) * scale;
                RectangleF shadowRect = new RectangleF(card.Left + offsetX, card.Top + (4f + layer) * scale, card.Width, card.Height);
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(7 - layer * 2, 12, 48, 45)))
                using (GraphicsPath path = Theme.RoundedRect(shadowRect, 14.0f * scale))
                {
                    graphics.FillPath(brush, path);
                }
            }
        }

        /// <summary>
        /// The header text, logo and footer are painted on the form itself, not as controls. Every
        /// coordinate is a 96-DPI value times the scale.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics graphics = e.Graphics;
            float scale = Theme.Scale(this);
            Theme.Prepare(graphics);
            DrawHeaderContent(graphics, scale);
            DrawFooter(graphics, scale);
        }

        /// <summary>
        /// Draws the logo tile with a soft shadow, the title and subtitle, and a pill showing the
        /// privilege mode. The pill's dot color and text both follow _isAdmin.
        /// </summary>
        private void DrawHeaderContent(Graphics graphics, float scale)
        {
            RectangleF logoRect = new RectangleF(22f * scale, 23f * scale, 54f * scale, 54f * scale);
            RectangleF shadow   = new RectangleF(logoRect.X + 2f * scale, logoRect.Y + 3f * scale, logoRect.Width, logoRect.Height);
            Theme.FillRounded(graphics, shadow, 11.0f * scale, Color.FromArgb(36, 0, 0, 0));
            Theme.FillRounded(graphics, logoRect, 11.0f * scale, Color.White);
            Theme.DrawRounded(graphics, logoRect, 11.0f * scale, Color.FromArgb(55, 255, 255, 255), Math.Max(1f, scale));

            // Without the logo resource, a text mark is centred in the tile instead.
            if (_logo != null)
            {
                graphics.DrawImage(_logo, new RectangleF(logoRect.X + 6f * scale, logoRect.Y + 6f * scale, logoRect.Width - 12f * scale, logoRect.Height - 12f * scale));
            }
            else
            {
                Theme.DrawText(graphics, "示例", _cardTitleFont, Theme.Teal, logoRect,
                    StringAlignment.Center, StringAlignment.Center);
            }

            Theme.DrawText(graphics, "打印机任务清除工具", _titleFont, Color.White,
                new RectangleF(90f * scale, 18f * scale, 460f * scale, 34f * scale), StringAlignment.Near, StringAlignment.Center);
            Theme.DrawText(graphics, "清除卡住的打印任务 · 免重启电脑 · 支持 Windows 7 / 10 / 11", _subtitleFont, Color.FromArgb(230, 247, 243),
                new RectangleF(91f * scale, 54f * scale, 560f * scale, 18f * scale), StringAlignment.Near, StringAlignment.Center);

            // The pill is anchored to the right edge. On the 900-wide form at scale 1, it spans x
            // 682–790, just left of the minimize button at 800.
            float pillWidth = 108f * scale;
            RectangleF pill = new RectangleF(Width - 110f * scale - pillWidth, 15f * scale, pillWidth, 26f * scale);
            Theme.FillRounded(graphics, pill, 13.0f * scale, Color.FromArgb(28, 255, 255, 255));
            Theme.DrawRounded(graphics, pill, 13.0f * scale, Color.FromArgb(46, 255, 255, 255), Math.Max(1f, scale));

            using (SolidBrush dot = new SolidBrush(_isAdmin ? Color.FromArgb(126, 231, 216) : Color.FromArgb(255, 176, 168)))
            {
                graphics.FillEllipse(dot, pill.X + 11f * scale, pill.Y + 10.5f * scale, 5f * scale, 5f * scale);
            }
            Theme.DrawText(graphics, _isAdmin ? "管理员模式" : "普通权限", _pillFont,
                Color.FromArgb(239, 252, 249), new RectangleF(pill.X + 21f * scale, pill.Y, pill.Width - 26f * scale, pill.Height),
                StringAlignment.Near, StringAlignment.Center);
        }

        private void DrawFooter(Graphics graphics, float scale)
        {
            // The divider sits at 504 design units, between the card bottoms at 494 and the footer
            // text rows at 510 and 528.
            float divider = 504f * scale;
            using (Pen pen = new Pen(Color.FromArgb(216, 231, 228), Math.Max(1f, scale)))
            {
                graphics.DrawLine(pen, 22f * scale, divider, Width - 22f * scale, divider);
            }

            Theme.DrawText(graphics, "版权：示例软件有限公司", _footerBoldFont, Theme.Ink,
                new RectangleF(22f * scale, 510f * scale, 380f * scale, 18f * scale), StringAlignment.Near, StringAlignment.Center);
            Theme.DrawText(graphics, "打印机任务清除工具  " + Program.VersionText, _footerBoldFont, Theme.TealDark,
                new RectangleF(Width - 402f * scale, 510f * scale, 380f * scale, 18f * scale), StringAlignment.Far, StringAlignment.Center);
            Theme.DrawText(graphics, Theme.WindowsName() + "  ·  " + (_isAdmin ? "管理员模式" : "普通权限") + "  ·  本地运行  ·  不联网", _footerFont, Theme.Muted,
                new RectangleF(22f * scale, 528f * scale, 560f * scale, 17f * scale), StringAlignment.Near, StringAlignment.Center);
            Theme.DrawText(graphics, "只清理打印缓存 · 不删除个人文件", _footerFont, Theme.Muted,
                new RectangleF(Width - 402f * scale, 528f * scale, 380f * scale, 17f * scale), StringAlignment.Far, StringAlignment.Center);
        }

        /// <summary>
        /// Releases the objects this form created itself. Child controls are disposed by the base
        /// call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_toolTip != null)
                {
                    _toolTip.Dispose();
                }
                if (_logo != null)
                {
                    _logo.Dispose();
                }
                if (_appIcon != null)
                {
                    // The icon is detached from the form before it is disposed, so the form never
                    // holds a disposed icon.
                    if (object.ReferenceEquals(Icon, _appIcon))
                    {
                        Icon = null;
                    }
                    _appIcon.Dispose();
                }

                // Each font that CreateFonts made is disposed. A null entry, from a constructor
                // that stopped early, is skipped.
                Font[] fonts = new Font[]
                {
                    _titleFont, _subtitleFont, _pillFont, _cardTitleFont, _cardSubFont,
                    _rowLabelFont, _rowValueFont, _bigNumberFont, _unitFont, _detailFont,
                    _tinyFont, _warningFont, _footerFont, _footerBoldFont
                };
                for (int i = 0; i < fonts.Length; i++)
                {
                    if (fonts[i] != null)
                    {
                        fonts[i].Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }
    }
}

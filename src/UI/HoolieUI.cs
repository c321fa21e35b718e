using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Speech.Recognition;

namespace MS.Internal.Hoolie.UI
{
    internal partial class HoolieUI : Form
    {
        #region Constants
        private const int animationInterval = 200;
        private const int cNumIcons = 6;
        internal const string CorrectionButtonFontName = "Trebuchet MS";
        internal const int CorrectionButtonFontSize = 8;
        /// <summary>
        /// Spinner tick in milliseconds; each tick turns the arc 45 degrees, so a full turn of
        /// eight ticks takes 1000 ms.
        /// </summary>
        private const int cProcessingSpinnerTick = 125;
        /// <summary>
        /// Delay in milliseconds between WakeUpUI showing the wake-up text and WakeUpAsynchronously
        /// switching the mode to On.
        /// </summary>
        private const int cSleepToOnTimerDelay = 500;
        /// <summary>
        /// Angle the arc starts from and the only angle at which a queued stop takes effect; it
        /// must stay below 360, because ProcessingTimerTick steps modulo 360 and returns to exactly
        /// this value after eight 45-degree steps only when it is already in range.
        /// </summary>
        private const int cSpinnerStartAngle = 315;
        /// <summary>
        /// Smallest size DrawText shrinks to before it switches to the ellipsis format once the
        /// text fills two or more lines.
        /// </summary>
        internal const int MinimumTextFontSize = 8;
        internal const int ModeMenuBoldFontSize = 8;
        internal const int ModeMenuFontSize = 8;
        private const double opacityDelta = 0.2;
        private const double opacityDrag = 0.2;
        private const double opacityFull = 1.0;
        internal const string TextFontName = "Trebuchet MS";
        /// <summary>
        /// Starting size for DrawText, which then tries 12, 11 and so on until the text fits its
        /// rectangle.
        /// </summary>
        internal const int TextFontSize = 13;
        #endregion
        #region Variables
        /// <summary>
        /// Set once Cleanup has run, so a second call, from Dispose after OnClosing, does nothing.
        /// </summary>
        internal bool bCleanedUpBeforeClose;
        /// <summary>
        /// Set only by ShutdownUI just before Close; while false, a close message only hides the
        /// bar.
        /// </summary>
        internal bool bCloseRequestedByUI;
        /// <summary>
        /// When true, MouseHook_HandleCreated skips installing the mouse hook.
        /// </summary>
        internal bool bDisableMouseHook;
        /// <summary>
        /// Whether the mode menu is open; static so the nested mouse code and the paint code read
        /// the same flag, the former through IsModeSwitchMenuActive.
        /// </summary>
        private static bool bModeSwitchMenuActive;
        /// <summary>
        /// Set when a left press lands on a UI element; while set, mouse moves neither start a drag
        /// nor change the hovered element.
        /// </summary>
        private bool bMouseDownOnUIElement;
        /// <summary>
        /// Set by ScrapeStateChanged; while true, DrawText appends " [...]" to whatever text it
        /// draws.
        /// </summary>
        internal static bool bScrapingActive;
        internal SolidBrush ButtonHighlightBrush;
        internal Color ButtonHighlightColor;
        /// <summary>
        /// Set on each left press and cleared by the first drag move or by the release; still set
        /// at release means the press counts as a click.
        /// </summary>
        private bool bWaitingForMouseMove;
        private HoolieUI.HoolieIPTracker caretTracker;
        private IContainer components;
        private ContextMenu contextMenuNotify;
        internal SolidBrush CorrectDeleteTextBrush;
        internal Color CorrectDeleteTextColor;
        internal Font CorrectionButtonFont;
        internal StringFormat CorrectionButtonStrFmt;
        /// <summary>
        /// Stage within the current utterance; outside the static constructor it is written only by
        /// UpdateUIStage, so images, spinner and repaint always follow a change.
        /// </summary>
        internal static HoolieUI.RecoStage currentRecoStage;
        /// <summary>
        /// True from the first mouse move after a press off every element until the release.
        /// </summary>
        private bool draggingForm;
        internal Pen ElementOutlinePen;
        /// <summary>
        /// ShutdownUI saves this point as the bar's location when the bar is hidden at exit.
        /// </summary>
        internal static Point fadeInPoint;
        internal static Point fadeOutPoint;
        internal SolidBrush HypothesisTextBrush;
        /// <summary>
        /// The single bar; created by the static constructor and used by every nested class, so
        /// none of them works before it is assigned.
        /// </summary>
        internal static HoolieUI Instance;
        /// <summary>
        /// Posted with BeginInvoke by ScrapeStateChanged; it stays null until OnLoad and again
        /// after ShutdownUI, and while it is null a scrape change only sets the flag.
        /// </summary>
        private static MethodInvoker invalidateMethodInvoker;
        /// <summary>
        /// Whether OnPaint draws the spinner arc; set by StartProcessingSpinner and cleared by the
        /// UISpeech constructor or by ProcessingTimerTick when a queued stop reaches the start
        /// angle.
        /// </summary>
        private static bool isSpinnerActive;
        /// <summary>
        /// Requests a stop that ProcessingTimerTick honours only at the start angle, so the arc
        /// finishes its turn first.
        /// </summary>
        private static bool isSpinnerStopQueued;
        private MenuItem menuItemExit;
        private MenuItem menuItemOpen;
        private MenuItem menuItemSeparator;
        private MenuItem menuItemSpeechOff;
        private MenuItem menuItemSpeechOn;
        private MenuItem menuItemSpeechSleeping;
        internal Font ModeMenuBoldFont;
        internal Color ModeMenuColor;
        internal Font ModeMenuFont;
        internal SolidBrush ModeMenuHighlightBrush;
        internal Color ModeMenuHighlightColor;
        internal SolidBrush ModeMenuTextBrush;
        internal StringFormat ModeSwitchStrFmt;
        private double opacityNormal;
        /// <summary>
        /// Chooses which sawtooth line OnPaintBackground draws; SetCaretPosition updates it after
        /// moving the bar.
        /// </summary>
        private HoolieUI.ArrowOrientation orientationCurrent;
        internal LinearGradientBrush ProcessingBrush;
        internal Pen ProcessingPen;
        /// <summary>
        /// Created in InitializeUI; StartProcessingSpinner does nothing while it is still null.
        /// </summary>
        private static Timer processingTimer;
        /// <summary>
        /// Client point the drag is measured from; set at the press and kept at the grab point by
        /// Dragging_Move.
        /// </summary>
        private Point ptDragReference;
        /// <summary>
        /// Created in OnLoad and set to null by DestroyRecoPopout; every popout helper checks for
        /// null first.
        /// </summary>
        internal UIPopout recoPopout;
        internal Color SawtoothColor;
        internal Pen SawtoothPen;
        /// <summary>
        /// Created in OnLoad, so WakeUpUI must not run before the form has loaded.
        /// </summary>
        private static Timer sleepToOnTimer;
        internal HoolieUI.UISpeech speech;
        /// <summary>
        /// Start of the 270-degree spinner arc in degrees, stepped by 45 on each tick.
        /// </summary>
        private static int spinnerAngle;
        internal SolidBrush TextBrush;
        internal Color TextColor;
        internal StringFormat TextStrFmt;
        internal StringFormat TextWithEllipseStrFmt;
        private Timer timer;
        /// <summary>
        /// Created by the HoolieUIResources static constructor, shown by InitializeUI and disposed
        /// by ShutdownUI.
        /// </summary>
        private static NotifyIcon trayIcon;
        #endregion
        #region DLL Imports
        /// <summary>
        /// Mouse hook entry points in STSInproc.dll: the hook is installed when the handle is
        /// created, capture is set on a left press and released on the release, the earlier
        /// foreground window is restored after a tray double-click, and the hook is removed in
        /// Cleanup.
        /// </summary>
        [DllImport("STSInproc.dll", EntryPoint = "InstallMouseHook")]
        internal static extern bool MouseHook_InstallMouseHook(IntPtr hwnd);

        [DllImport("STSInproc.dll", EntryPoint = "ReleaseMouseHookCapture")]
        internal static extern bool MouseHook_ReleaseMouseHookCapture();

        [DllImport("STSInproc.dll", EntryPoint = "RemoveMouseHook")]
        internal static extern bool MouseHook_RemoveMouseHook();

        [DllImport("STSInproc.dll", EntryPoint = "RestoreForegroundWindowBeforeClick")]
        internal static extern bool MouseHook_RestoreForegroundWindowBeforeClick();

        [DllImport("STSInproc.dll", EntryPoint = "SetMouseHookCapture")]
        internal static extern bool MouseHook_SetMouseHookCapture();

        [DllImport("STSInproc.dll", EntryPoint = "StartMouseHook")]
        internal static extern bool MouseHook_StartMouseHook();

        [DllImport("STSInproc.dll", EntryPoint = "StopMouseHook")]
        internal static extern bool MouseHook_StopMouseHook();

        [DllImport("user32.dll", EntryPoint = "SetFocus", CharSet = CharSet.Auto)]
        internal static extern IntPtr SetFocus(IntPtr hwnd);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow", CharSet = CharSet.Auto)]
        internal static extern bool SetForegroundWindow(IntPtr hwnd);
        #endregion
        // Methods
        static HoolieUI()
        {
            invalidateMethodInvoker = null;
            // Runs the whole instance constructor inside the static one, so the first touch of any
            // HoolieUI static member builds the form; currentRecoStage and the flags below are
            // assigned only after it returns.
            Instance = new HoolieUI();
            currentRecoStage = HoolieUI.RecoStage.WaitingForCommand;
            bScrapingActive = false;
            bModeSwitchMenuActive = false;
            spinnerAngle = cSpinnerStartAngle;
        }

        /// <summary>
        /// Order matters: InitializeComponent creates the components container and CreateTrayMenu
        /// the context menu that HoolieUIResources later attaches to the tray icon, and
        /// InitGraphicsObjects must run before anything measures mode menu text with
        /// ModeMenuBoldFont.
        /// </summary>
        public HoolieUI()
        {
            UIHub.Initialize();
            this.bDisableMouseHook = false;
            this.opacityNormal = 1.0;
            this.timer = new Timer();
            this.InitializeComponent();
            this.CustomInitializeComponent();
            this.InitGraphicsObjects();
            this.orientationCurrent = HoolieUI.ArrowOrientation.TopLeft;
            this.SetStartupPosition();
        }

        /// <summary>
        /// Target of invalidateMethodInvoker, run on the form's thread through BeginInvoke.
        /// </summary>
        private void InvalidateInstance()
        {
            Instance.Invalidate();
        }

        /// <summary>
        /// Shows recognition results in the popout only while the mode is On and the bar is
        /// visible; with no popout it does nothing.
        /// </summary>
        internal void CheckForEnableRecoPopout()
        {
            if (this.recoPopout != null)
            {
                if ((CurRecoState == HoolieUI.RecoState.On) && base.Visible)
                {
                    Instance.recoPopout.ShowRecognitionResults = true;
                }
                else
                {
                    Instance.recoPopout.ShowRecognitionResults = false;
                }
            }
        }

        /// <summary>
        /// Removes the mouse hook, stops caret tracking, frees the fonts, formats, brushes and pens
        /// and closes the popout, once only; both OnClosing and Dispose(true) reach it.
        /// </summary>
        private void Cleanup()
        {
            if (!this.bCleanedUpBeforeClose)
            {
                MouseHook_RemoveMouseHook();
                this.caretTracker.StopCaretTracking();
                this.CleanupGraphicsObjects();
                this.DestroyRecoPopout();
                this.bCleanedUpBeforeClose = true;
            }
        }

        /// <summary>
        /// ModeMenuFont stands for the whole set: all these objects are created together in
        /// InitGraphicsObjects and freed together here, so a null font means they are already gone.
        /// </summary>
        private void CleanupGraphicsObjects()
        {
            if (this.ModeMenuFont != null)
            {
                this.ModeMenuFont.Dispose();
                this.ModeMenuFont = null;
                this.ModeMenuBoldFont.Dispose();
                this.ModeMenuBoldFont = null;
                this.CorrectionButtonFont.Dispose();
                this.CorrectionButtonFont = null;
                this.TextStrFmt.Dispose();
                this.TextStrFmt = null;
                this.TextWithEllipseStrFmt.Dispose();
                this.TextWithEllipseStrFmt = null;
                this.ModeSwitchStrFmt.Dispose();
                this.ModeSwitchStrFmt = null;
                this.CorrectionButtonStrFmt.Dispose();
                this.CorrectionButtonStrFmt = null;
                this.TextBrush.Dispose();
                this.TextBrush = null;
                this.HypothesisTextBrush.Dispose();
                this.HypothesisTextBrush = null;
                this.CorrectDeleteTextBrush.Dispose();
                this.CorrectDeleteTextBrush = null;
                this.ModeMenuHighlightBrush.Dispose();
                this.ModeMenuHighlightBrush = null;
                this.ModeMenuTextBrush.Dispose();
                this.ModeMenuTextBrush = null;
                this.ButtonHighlightBrush.Dispose();
                this.ButtonHighlightBrush = null;
                this.SawtoothPen.Dispose();
                this.SawtoothPen = null;
                this.ElementOutlinePen.Dispose();
                this.ElementOutlinePen = null;
            }
        }

        /// <summary>
        /// Repaints only when the menu was open, so repeated calls cost nothing.
        /// </summary>
        internal void CloseModeSwitchMenu()
        {
            if (bModeSwitchMenuActive)
            {
                bModeSwitchMenuActive = false;
                Instance.Invalidate();
            }
        }

        /// <summary>
        /// Builds the tray context menu in the order Open, Exit, separator and the three microphone
        /// modes; each time it opens, the Popup handler ticks the mode item that matches
        /// ModeSwitch.CurrentMode.
        /// </summary>
        private void CreateTrayMenu()
        {
            this.menuItemExit = new MenuItem();
            this.menuItemOpen = new MenuItem();
            this.menuItemSeparator = new MenuItem();
            this.menuItemSpeechOn = new MenuItem();
            this.menuItemSpeechOff = new MenuItem();
            this.menuItemSpeechSleeping = new MenuItem();
            this.menuItemOpen.Index = 0;
            this.menuItemOpen.Text = "Open";
            this.menuItemOpen.Click += new EventHandler(this.menuItemOpen_Click);
            this.menuItemExit.Index = 1;
            this.menuItemExit.Text = "Exit";
            this.menuItemExit.Click += new EventHandler(this.menuItemExit_Click);
            this.menuItemSeparator.Index = 2;
            // A text of "-" makes Windows Forms draw this item as a separator line.
            this.menuItemSeparator.Text = "-";
            this.menuItemSpeechOn.Index = 3;
            this.menuItemSpeechOn.Text = "Microphone On";
            this.menuItemSpeechOn.Click += new EventHandler(this.menuItemMicOn_Click);
            this.menuItemSpeechOff.Index = 4;
            this.menuItemSpeechOff.Text = "Microphone Off";
            this.menuItemSpeechOff.Click += new EventHandler(this.menuItemMicOff_Click);
            this.menuItemSpeechSleeping.Index = 5;
            this.menuItemSpeechSleeping.Text = "Microphone Sleeping";
            this.menuItemSpeechSleeping.Click += new EventHandler(this.menuItemMicSleeping_Click);
            this.contextMenuNotify = new ContextMenu();
            MenuItem[] items = new MenuItem[] { this.menuItemOpen, this.menuItemExit, this.menuItemSeparator, this.menuItemSpeechOn, this.menuItemSpeechOff, this.menuItemSpeechSleeping };
            this.contextMenuNotify.MenuItems.AddRange(items);
            this.contextMenuNotify.Popup += new EventHandler(this.MenuPopupEventHandler);
        }

        /// <summary>
        /// The form starts hidden, fully transparent, topmost and out of the taskbar, and stays
        /// that way until something shows it, such as the ShowMicrophoneBar call at the end of
        /// OnLoad.
        /// </summary>
        private void CustomInitializeComponent()
        {
            this.CreateTrayMenu();
            base.Opacity = 0.0;
            base.TopMost = true;
            base.ShowInTaskbar = false;
            base.Visible = false;
            base.SetStyle(ControlStyles.DoubleBuffer, true);
            base.SetStyle(ControlStyles.UserPaint, false);
        }

        /// <summary>
        /// Hides the popout at once, closes it and drops the reference, so later popout calls see
        /// null and do nothing.
        /// </summary>
        internal void DestroyRecoPopout()
        {
            if (this.recoPopout != null)
            {
                this.recoPopout.FastHidePopout();
                this.recoPopout.Close();
                this.recoPopout = null;
            }
        }

        /// <summary>
        /// Cleanup is guarded, so after OnClosing has already run it this call does nothing a
        /// second time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Cleanup();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// pt is in client coordinates. The form moves by the offset from the grab point, then the
        /// same screen point is turned back into client coordinates of the moved form, which gives
        /// the grab point again: a grab at (10,10) and a pointer at (15,12) move the form by (5,2),
        /// and the new reference is (10,10).
        /// </summary>
        private void Dragging_Move(Point pt)
        {
            Point point = base.PointToScreen(pt);
            this.MoveForm(pt.X - this.ptDragReference.X, pt.Y - this.ptDragReference.Y);
            this.ptDragReference = base.PointToClient(point);
        }

        /// <summary>
        /// Draws the hover or pressed look over the background: the mic button swaps in the pressed
        /// or hover image of the current set, the mode button its side or down hover image, and any
        /// other element gets a translucent fill and an outline, except inside the mode menu, whose
        /// items are highlighted by DrawModeMenuItem.
        /// </summary>
        private void DrawElementHighlights(Graphics grfx)
        {
            if (HoolieUI.HoolieMousePosition.MouseOn != HoolieUI.HoolieMousePosition.MousePosition.None)
            {
                if (HoolieUI.HoolieMousePosition.MouseOn == HoolieUI.HoolieMousePosition.MousePosition.OnMicButton)
                {
                    if (HoolieUI.HoolieMousePosition.MicButtonPressed)
                    {
                        grfx.DrawImage(HoolieUI.HoolieUIResources.PressedButtonBitmap, HoolieUI.HoolieUIShape.ptMicButton);
                        return;
                    }
                    grfx.DrawImage(HoolieUI.HoolieUIResources.HoverButtonBitmap, HoolieUI.HoolieUIShape.ptMicButton);
                }
                else if (HoolieUI.HoolieMousePosition.MouseOn == HoolieUI.HoolieMousePosition.MousePosition.OnModeSwitchButton)
                {
                    if (bModeSwitchMenuActive)
                    {
                        grfx.DrawImage(HoolieUI.HoolieUIResources.ModeSideHoverBitmap, HoolieUI.HoolieUIShape.RectModeButton);
                        return;
                    }
                    grfx.DrawImage(HoolieUI.HoolieUIResources.ModeDownHoverBitmap, HoolieUI.HoolieUIShape.RectModeButton);
                }
                else if (!HoolieUI.HoolieMousePosition.MouseOverModeMenu)
                {
                    grfx.FillRectangle(Instance.ButtonHighlightBrush, HoolieUI.HoolieMousePosition.RectMouseOn);
                    grfx.DrawRectangle(Instance.ElementOutlinePen, HoolieUI.HoolieMousePosition.RectMouseOn);
                }
            }
        }

        /// <summary>
        /// Draws at a fixed 10-point size with the ellipsis format, trimming at a word instead of
        /// shrinking like DrawText; null or empty text draws nothing.
        /// </summary>
        private void DrawHypothesisText(Graphics grfx, string stringToDraw)
        {
            Rectangle rectText = HoolieUI.HoolieUIShape.RectText;
            if ((stringToDraw != null) && (stringToDraw.Length > 0))
            {
                int fontSize = 10;
                Font font = new Font(TextFontName, fontSize, FontStyle.Regular);
                StringFormat drawFormat = Instance.TextWithEllipseStrFmt;
                grfx.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                grfx.DrawString(stringToDraw, font, Instance.HypothesisTextBrush, rectText, drawFormat);
                font.Dispose();
            }
        }

        /// <summary>
        /// The item under the mouse is drawn in CornflowerBlue; RectMouseOn is an empty rectangle
        /// when nothing is hovered, so then no measured item matches.
        /// </summary>
        private void DrawModeMenuItem(Graphics g, string str, Brush brush, Rectangle rect, StringFormat strFmt)
        {
            if (rect.Equals(HoolieUI.HoolieMousePosition.RectMouseOn))
            {
                SolidBrush highlightBrush = new SolidBrush(Color.CornflowerBlue);
                g.DrawString(str, Instance.ModeMenuBoldFont, highlightBrush, rect, strFmt);
                highlightBrush.Dispose();
            }
            else
            {
                g.DrawString(str, Instance.ModeMenuBoldFont, brush, rect, strFmt);
            }
        }

        /// <summary>
        /// Uses the yellow highlight brush for the whole menu while the mouse is over it. When
        /// open, it shows the side-arrow button and all three modes with separators in the order
        /// set by RepositionModeMenuRectangles; when closed, the down-arrow button and the current
        /// mode's text.
        /// </summary>
        private void DrawModeSwitchMenu(Graphics grfx)
        {
            Brush brush;
            StringFormat strFmt = Instance.ModeSwitchStrFmt;
            if (HoolieUI.HoolieMousePosition.MouseOverModeMenu)
            {
                brush = Instance.ModeMenuHighlightBrush;
            }
            else
            {
                brush = Instance.ModeMenuTextBrush;
            }
            if (bModeSwitchMenuActive)
            {
                grfx.DrawImage(HoolieUI.HoolieUIResources.ModeSideBitmap, HoolieUI.HoolieUIShape.RectModeButton);
                this.DrawModeMenuItem(grfx, Common.Strings.strModeSwitchOn, brush, HoolieUI.HoolieUIShape.RectModeMenuOn, strFmt);
                this.DrawModeMenuItem(grfx, Common.Strings.strModeSwitchOff, brush, HoolieUI.HoolieUIShape.RectModeMenuOff, strFmt);
                this.DrawModeMenuItem(grfx, Common.Strings.strModeSwitchSleep, brush, HoolieUI.HoolieUIShape.RectModeMenuSleep, strFmt);
                grfx.DrawString(Common.Strings.strModeSwitchSeparator, Instance.ModeMenuFont, brush, HoolieUI.HoolieUIShape.RectModeMenuSeparatorLeft, strFmt);
                grfx.DrawString(Common.Strings.strModeSwitchSeparator, Instance.ModeMenuFont, brush, HoolieUI.HoolieUIShape.RectModeMenuSeparatorRight, strFmt);
            }
            else
            {
                grfx.DrawImage(HoolieUI.HoolieUIResources.ModeDownBitmap, HoolieUI.HoolieUIShape.RectModeButton);
                grfx.DrawString(HoolieUI.HoolieUIRecoState.CurUIRecoState.ModeSwitchText, Instance.ModeMenuBoldFont, brush, HoolieUI.HoolieUIShape.RectModeSwitchMenuClosed, strFmt);
            }
        }

        /// <summary>
        /// Action feedback, when set, replaces the mode wording.
        /// </summary>
        private void DrawOffState(Graphics grfx)
        {
            if (TextFeedback.ActionFeedback != null)
            {
                this.DrawText(grfx, TextFeedback.ActionFeedback);
            }
            else
            {
                this.DrawText(grfx, TextFeedback.ModeWording);
            }
        }

        /// <summary>
        /// MidUtterance and Processing show only the audio meter; WaitingForCommand shows the mode
        /// wording with any training nag, plus the meter. In Recognition, action feedback wins,
        /// then the recognized text after a failed recognition, else the mode wording.
        /// </summary>
        private void DrawOnState(Graphics grfx)
        {
            switch (CurRecoStage)
            {
                case HoolieUI.RecoStage.MidUtterance:
                    AudioMeter.PaintMeter(grfx);
                    return;

                case HoolieUI.RecoStage.Processing:
                    AudioMeter.PaintMeter(grfx);
                    return;

                case HoolieUI.RecoStage.Recognition:
                    if (TextFeedback.ActionFeedback != null)
                    {
                        this.DrawText(grfx, TextFeedback.ActionFeedback);
                    }
                    else if (!TextFeedback.LastRecognitionSucceeded)
                    {
                        this.DrawText(grfx, TextFeedback.RecognizedText);
                    }
                    else
                    {
                        this.DrawText(grfx, TextFeedback.ModeWording);
                    }
                    return;

                case HoolieUI.RecoStage.WaitingForCommand:
                    {
                        string str = TextFeedback.ModeWording + TextFeedback.TrainingNag;
                        this.DrawText(grfx, str);
                        AudioMeter.PaintMeter(grfx);
                        return;
                    }
            }
        }

        /// <summary>
        /// The sleep lights are drawn first and the text over them; unlike the On state, recognized
        /// text is shown only when it is not null and the last recognition failed.
        /// </summary>
        private void DrawSleepingState(Graphics grfx)
        {
            AudioMeter.SleepBars.Draw(grfx);
            if (TextFeedback.ActionFeedback != null)
            {
                this.DrawText(grfx, TextFeedback.ActionFeedback);
            }
            else if ((TextFeedback.RecognizedText != null) && !TextFeedback.LastRecognitionSucceeded)
            {
                this.DrawText(grfx, TextFeedback.RecognizedText);
            }
            else
            {
                this.DrawText(grfx, TextFeedback.ModeWording);
            }
        }

        /// <summary>
        /// Shrinks the font one point at a time from 13 until the whole text fits RectText. At 8
        /// points or less it stops as soon as the text fills two lines, keeps that size and
        /// switches to the ellipsis format so the overflow is trimmed; below 8 it keeps shrinking
        /// only while fewer than two lines are filled.
        /// </summary>
        private void DrawText(Graphics grfx, string str)
        {
            string str2;
            Rectangle stringRectangle = HoolieUI.HoolieUIShape.RectText;
            // A null str still becomes " [...]" here, because C# treats null as empty in string
            // concatenation.
            if (IsScraping())
            {
                str2 = str + " [...]";
            }
            else
            {
                str2 = str;
            }
            if ((str2 != null) && (str2.Length > 0))
            {
                int fontSize = TextFontSize;
                Font font = null;
                StringFormat drawFormat = Instance.TextStrFmt;
                int charactersFitted = 0;
                int linesFilled = 0;
                grfx.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                // charactersFitted counts how much of str2 fits; the loop ends when all of it
                // does, keeping the font that fitted.
                while (charactersFitted < str2.Length)
                {
                    font = new Font(TextFontName, fontSize, FontStyle.Regular);
                    grfx.MeasureString(str2, font, stringRectangle.Size, drawFormat, out charactersFitted, out linesFilled);
                    // Example: a long string that still overflows at 8 points across two lines
                    // leaves the loop here, drawn at 8 points with the ellipsis format.
                    if ((fontSize <= MinimumTextFontSize) && (linesFilled >= 2))
                    {
                        drawFormat = Instance.TextWithEllipseStrFmt;
                        break;
                    }
                    // The size goes down on each pass; the font object, not fontSize, carries the
                    // size that is drawn.
                    fontSize--;
                    // A font that fails is freed and a new one is made on the next pass; the one
                    // that fits is kept for DrawString.
                    if (charactersFitted < str2.Length)
                    {
                        font.Dispose();
                        font = null;
                    }
                }
                grfx.DrawString(str2, font, Instance.TextBrush, stringRectangle, drawFormat);
                if (font != null)
                {
                    font.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets result display directly, unlike CheckForEnableRecoPopout, which derives it from the
        /// mode and visibility.
        /// </summary>
        internal void EnableRecoPopout(bool enable)
        {
            if (this.recoPopout != null)
            {
                this.recoPopout.ShowRecognitionResults = enable;
            }
        }

        /// <summary>
        /// Finishes a show or hide: showing resumes caret following unless pinned, hiding pauses
        /// it, and either way the popout is moved to the bar's location and the bar repaints.
        /// </summary>
        private void FadeComplete(bool isFormVisible)
        {
            if (isFormVisible)
            {
                base.Visible = true;
                if (!this.caretTracker.IsPinned)
                {
                    this.caretTracker.ResumeTrackingIP();
                }
            }
            else
            {
                base.Visible = false;
                this.caretTracker.PauseTrackingIP();
            }
            this.MoveRecoPopout(base.Location);
            Instance.Invalidate();
        }

        /// <summary>
        /// Uses FastHidePopout; does nothing without a popout.
        /// </summary>
        internal void FastHideRecoPopout()
        {
            if (this.recoPopout != null)
            {
                this.recoPopout.FastHidePopout();
            }
        }

        ~HoolieUI()
        {
            Instance = null;
        }

        internal void HideRecoPopout()
        {
            if (this.recoPopout != null)
            {
                this.recoPopout.HidePopout();
            }
        }

        /// <summary>
        /// Creates every drawing object that the paint code and Cleanup share. TextStrFmt draws
        /// without clipping and trims at words, TextWithEllipseStrFmt clips and ends with an
        /// ellipsis, and the mode and correction formats differ only in flags and alignment.
        /// ProcessingBrush spans RectSpinner at 45 degrees so the spinner pen shades across the
        /// ring.
        /// </summary>
        private void InitGraphicsObjects()
        {
            this.ModeMenuFont = new Font(TextFontName, ModeMenuFontSize, FontStyle.Regular);
            this.ModeMenuBoldFont = new Font(TextFontName, ModeMenuBoldFontSize, FontStyle.Bold);
            this.CorrectionButtonFont = new Font(CorrectionButtonFontName, CorrectionButtonFontSize, FontStyle.Regular);
            this.TextStrFmt = new StringFormat(StringFormatFlags.FitBlackBox | StringFormatFlags.LineLimit | StringFormatFlags.NoClip);
            this.TextStrFmt.Alignment = StringAlignment.Near;
            this.TextStrFmt.LineAlignment = StringAlignment.Center;
            this.TextStrFmt.Trimming = StringTrimming.Word;
            this.TextWithEllipseStrFmt = new StringFormat(StringFormatFlags.FitBlackBox | StringFormatFlags.LineLimit);
            this.TextWithEllipseStrFmt.Alignment = StringAlignment.Near;
            this.TextWithEllipseStrFmt.LineAlignment = StringAlignment.Center;
            this.TextWithEllipseStrFmt.Trimming = StringTrimming.EllipsisWord;
            this.ModeSwitchStrFmt = new StringFormat(StringFormatFlags.NoClip);
            this.ModeSwitchStrFmt.Alignment = StringAlignment.Near;
            this.ModeSwitchStrFmt.LineAlignment = StringAlignment.Center;
            this.CorrectionButtonStrFmt = new StringFormat(StringFormatFlags.NoClip);
            this.CorrectionButtonStrFmt.Alignment = StringAlignment.Center;
            this.CorrectionButtonStrFmt.LineAlignment = StringAlignment.Near;
            this.TextColor = Color.FromArgb(0xdd, 0xdd, 0xdd);
            this.SawtoothColor = Color.FromArgb(0x66, 0xcc, 0x66);
            this.ModeMenuColor = Color.FromArgb(0x72, 0x7b, 0x84);
            this.ModeMenuHighlightColor = Color.Yellow;
            // Alpha 130 of 255 makes the hover fill translucent over the bitmap beneath.
            this.ButtonHighlightColor = Color.FromArgb(130, Color.AliceBlue);
            this.CorrectDeleteTextColor = Color.White;
            this.TextBrush = new SolidBrush(this.TextColor);
            this.HypothesisTextBrush = new SolidBrush(this.TextColor);
            this.ModeMenuTextBrush = new SolidBrush(this.ModeMenuColor);
            this.ModeMenuHighlightBrush = new SolidBrush(this.ModeMenuHighlightColor);
            this.CorrectDeleteTextBrush = new SolidBrush(this.CorrectDeleteTextColor);
            this.ButtonHighlightBrush = new SolidBrush(this.ButtonHighlightColor);
            this.ElementOutlinePen = new Pen(Color.CornflowerBlue, 1f);
            this.SawtoothPen = new Pen(this.SawtoothColor, 6f);
            Color color = Color.FromArgb(0x33, 0x99, 0xcc);
            Color color2 = Color.FromArgb(0, 0x33, 0x99);
            this.ProcessingBrush = new LinearGradientBrush(HoolieUI.HoolieUIShape.RectSpinner, color, color2, 45f, false);
            this.ProcessingPen = new Pen(this.ProcessingBrush, 2f);
            // Round caps on both ends of the spinner arc.
            this.ProcessingPen.SetLineCap(LineCap.Round, LineCap.Round, DashCap.Round);
        }

        /// <summary>
        /// Red is both the back colour and the transparency key, so anything painted red shows
        /// through; the mouse hook is installed once the window handle exists.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            base.AccessibleDescription = "This bar controls the state of the speech microphone and gives user feedback.";
            base.AccessibleName = "Speech Microphone Bar";
            base.AccessibleRole = AccessibleRole.Application;
            base.AutoScaleBaseSize = new Size(5, 13);
            this.BackColor = Color.Red;
            base.ClientSize = new Size(270, 64);
            base.ControlBox = false;
            base.FormBorderStyle = FormBorderStyle.None;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "Speech Microphone Bar";
            this.Text = "Speech Microphone Bar";
            base.TransparencyKey = Color.Red;
            base.StartPosition = FormStartPosition.Manual;
            base.HandleCreated += new EventHandler(this.MouseHook_HandleCreated);
        }

        /// <summary>
        /// Runs from OnLoad once the handle exists: sets the window shape, creates the spinner
        /// timer, prepares bitmaps and state images, measures and lays out the mode menu for the On
        /// state, shows the tray icon, and subscribes so that any feedback text change repaints the
        /// bar.
        /// </summary>
        private void InitializeUI()
        {
            // SetWindowShape reads HoolieUIResources; whichever use of that class comes first runs
            // its static constructor, which reads Instance.components and contextMenuNotify, so
            // CreateTrayMenu must already have run.
            HoolieUI.HoolieUIShape.SetWindowShape();
            processingTimer = new Timer();
            processingTimer.Interval = cProcessingSpinnerTick;
            processingTimer.Tick += new EventHandler(HoolieUI.ProcessingTimerTick);
            HoolieUI.HoolieUIResources.MakeBitmapsTransparent();
            HoolieUI.HoolieUIRecoState.SetStateImages();
            // Measuring needs ModeMenuBoldFont and a handle for CreateGraphics, and must come
            // before the layout call below, which places rectangles by their measured widths.
            MeasureModeMenuRectangles();
            RepositionModeMenuRectangles(HoolieUI.RecoState.On);
            trayIcon.Visible = true;
            base.Invalidate();
            TextFeedback.ActionFeedbackChanged += new TextFeedback.ChangedHandler(this.TextFeedbackChanged);
            TextFeedback.InputScopeChanged += new TextFeedback.ChangedHandler(this.TextFeedbackChanged);
            TextFeedback.ModeWordingChanged += new TextFeedback.ChangedHandler(this.TextFeedbackChanged);
            TextFeedback.TrainingNagChanged += new TextFeedback.ChangedHandler(this.TextFeedbackChanged);
        }

        internal static bool IsScraping()
        {
            return bScrapingActive;
        }

        internal void MakeTopMost()
        {
            base.TopMost = true;
        }

        /// <summary>
        /// Sizes each mode menu rectangle to its text in the bold menu font; the closed rectangle
        /// is sized for the sleep text here and resized for the current mode by
        /// RepositionModeMenuRectangles.
        /// </summary>
        private static void MeasureModeMenuRectangles()
        {
            Graphics grfx = Instance.CreateGraphics();
            SizeRectangleToFitText(grfx, ref HoolieUI.HoolieUIShape.RectModeMenuOff, Common.Strings.strModeSwitchOff);
            SizeRectangleToFitText(grfx, ref HoolieUI.HoolieUIShape.RectModeMenuOn, Common.Strings.strModeSwitchOn);
            SizeRectangleToFitText(grfx, ref HoolieUI.HoolieUIShape.RectModeMenuSleep, Common.Strings.strModeSwitchSleep);
            SizeRectangleToFitText(grfx, ref HoolieUI.HoolieUIShape.RectModeMenuSeparatorLeft, Common.Strings.strModeSwitchSeparator);
            SizeRectangleToFitText(grfx, ref HoolieUI.HoolieUIShape.RectModeMenuSeparatorRight, Common.Strings.strModeSwitchSeparator);
            SizeRectangleToFitText(grfx, ref HoolieUI.HoolieUIShape.RectModeSwitchMenuClosed, Common.Strings.strModeSwitchSleep);
            grfx.Dispose();
        }

        private void menuItemExit_Click(object sender, EventArgs e)
        {
            this.ShutdownUI();
        }

        private void menuItemMicOff_Click(object sender, EventArgs e)
        {
            ModeSwitch.SwitchModes(ModeSwitch.Modes.Off, true);
        }

        /// <summary>
        /// Microphone On goes through WakeUpUI, which delays the switch by the sleep-to-on timer;
        /// Off and Sleeping switch at once.
        /// </summary>
        private void menuItemMicOn_Click(object sender, EventArgs e)
        {
            Instance.WakeUpUI();
        }

        private void menuItemMicSleeping_Click(object sender, EventArgs e)
        {
            ModeSwitch.SwitchModes(ModeSwitch.Modes.Sleep, true);
        }

        private void menuItemOpen_Click(object sender, EventArgs e)
        {
            this.ShowMicrophoneBar(true, true);
        }

        /// <summary>
        /// Ticks exactly one mode item; any mode other than On or Off ticks Sleeping.
        /// </summary>
        protected void MenuPopupEventHandler(object sender, EventArgs e)
        {
            MenuItem item = (ModeSwitch.CurrentMode == ModeSwitch.Modes.On) ? this.menuItemSpeechOn : ((ModeSwitch.CurrentMode == ModeSwitch.Modes.Off) ? this.menuItemSpeechOff : this.menuItemSpeechSleeping);
            this.menuItemSpeechOn.Checked = item == this.menuItemSpeechOn;
            this.menuItemSpeechOff.Checked = item == this.menuItemSpeechOff;
            this.menuItemSpeechSleeping.Checked = item == this.menuItemSpeechSleeping;
        }

        /// <summary>
        /// Installs the hook for the new handle unless the form is minimized or hooks are disabled.
        /// </summary>
        private void MouseHook_HandleCreated(object sender, EventArgs e)
        {
            if ((base.WindowState != FormWindowState.Minimized) && !this.bDisableMouseHook)
            {
                MouseHook_InstallMouseHook(base.Handle);
            }
        }

        /// <summary>
        /// Moves by an offset without animation, so a drag follows the pointer directly.
        /// </summary>
        private void MoveForm(int cx, int cy)
        {
            Point ptNewLocation = new Point(base.Left + cx, base.Top + cy);
            this.MoveWindow(ptNewLocation, false);
        }

        internal void MoveRecoPopout(Point ptNewLocation)
        {
            if (this.recoPopout != null)
            {
                this.recoPopout.MovePopout(ptNewLocation);
            }
        }

        /// <summary>
        /// Without animation the bar and popout jump to the new point; with it, FormAnimation calls
        /// back on each step and at the end, and each callback moves both.
        /// </summary>
        internal void MoveWindow(Point ptNewLocation, bool bAnimateForm)
        {
            if (!bAnimateForm)
            {
                this.RepositionUI(ptNewLocation);
            }
            else
            {
                new FormAnimation(Instance, Instance.Location, ptNewLocation, new FormAnimation.AnimationProgress(this.MoveWindowAnimationProgress), new FormAnimation.AnimationComplete(this.MoveWindowAnimationComplete));
            }
        }

        internal void MoveWindowAnimationComplete(Point ptFinal)
        {
            this.RepositionUI(ptFinal);
        }

        internal void MoveWindowAnimationProgress(Point ptCurrent, int currentStep, int totalSteps)
        {
            this.RepositionUI(ptCurrent);
        }

        /// <summary>
        /// True when the bar is off for a reason other than None or Normal; this swaps the Off
        /// images for Warning and keeps the spinner turning in UpdateUIState.
        /// </summary>
        internal static bool OffWithProblem()
        {
            return ((Hub.Reason4Off != Hub.Reason4OffMode.None) && (Hub.Reason4Off != Hub.Reason4OffMode.Normal));
        }

        /// <summary>
        /// Hides at once and frees resources before the base close goes ahead; the close is not
        /// cancelled here.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.Visible = false;
            Instance.FastHideRecoPopout();
            this.Cleanup();
            e.Cancel = false;
            base.OnClosing(e);
        }

        /// <summary>
        /// Remembers the foreground window first so focus can be handed back after the bar's own
        /// setup. Caret tracking starts but is paused straight away when the saved pinned setting
        /// is on. The popout is made only after InitializeUI and the base load, and
        /// invalidateMethodInvoker is set only now, so scrape changes before this point just set
        /// the flag.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            IntPtr foregroundWindow = NativeMethods.GetForegroundWindow();
            this.speech = new HoolieUI.UISpeech();
            this.caretTracker = new HoolieUI.HoolieIPTracker();
            this.caretTracker.EnableCaretTracking(base.Handle.ToInt32());
            if (this.caretTracker.IsPinned)
            {
                this.caretTracker.PauseTrackingIP();
            }
            ModeSwitch.Initialize();
            this.InitializeUI();
            base.OnLoad(e);
            this.recoPopout = new UIPopout(this);
            NativeMethods.SetMainWindowStyle(base.Handle);
            // Gives focus back to the window that had it before the bar loaded.
            NativeMethods.SetForegroundWindow(foregroundWindow.ToInt32());
            invalidateMethodInvoker = new MethodInvoker(this.InvalidateInstance);
            sleepToOnTimer = new Timer();
            sleepToOnTimer.Interval = cSleepToOnTimerDelay;
            sleepToOnTimer.Tick += new EventHandler(HoolieUI.WakeUpAsynchronously);
            // Mono sends no WM_SIZE when the form is first shown, so the bar fades in from here.
            this.ShowMicrophoneBar(true, true);
        }

        /// <summary>
        /// A left press sets hook capture, records which element is under the pointer and the grab
        /// point, and then waits for either a move (drag) or the release (click). A press on the
        /// mic button shows its pressed image at once.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs mea)
        {
            if (mea.Button == MouseButtons.Left)
            {
                MouseHook_SetMouseHookCapture();
                Point pt = new Point(mea.X, mea.Y);
                HoolieUI.HoolieMousePosition.MapMouseToUIElement(pt);
                if (HoolieUI.HoolieMousePosition.IsOnElement)
                {
                    this.bMouseDownOnUIElement = true;
                }
                else
                {
                    this.bMouseDownOnUIElement = false;
                }
                if (HoolieUI.HoolieMousePosition.MouseOverMicButton)
                {
                    HoolieUI.HoolieMousePosition.MicButtonPressed = true;
                    base.Invalidate();
                }
                else
                {
                    HoolieUI.HoolieMousePosition.MicButtonPressed = false;
                }
                this.ptDragReference = pt;
                this.bWaitingForMouseMove = true;
            }
        }

        /// <summary>
        /// Clears hover and any press-on-element state when the pointer leaves, repainting only if
        /// something was hovered.
        /// </summary>
        protected override void OnMouseLeave(EventArgs ea)
        {
            if (HoolieUI.HoolieMousePosition.MouseOn != HoolieUI.HoolieMousePosition.MousePosition.None)
            {
                HoolieUI.HoolieMousePosition.Reset();
                base.Invalidate();
            }
            this.bMouseDownOnUIElement = false;
        }

        /// <summary>
        /// The first move after a press off every element starts a drag from the press point, and
        /// later moves drag the form. With no press, moves update hover and repaint only when the
        /// hovered element changes. A press on an element blocks both until release.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs mea)
        {
            Point point = new Point(mea.X, mea.Y);
            if (!this.bMouseDownOnUIElement)
            {
                if (this.bWaitingForMouseMove)
                {
                    this.bWaitingForMouseMove = false;
                    this.StartDragging(this.ptDragReference);
                }
                if (this.draggingForm)
                {
                    this.Dragging_Move(point);
                }
                else if (HoolieUI.HoolieMousePosition.MapMouseToUIElement(point))
                {
                    base.Invalidate();
                }
            }
        }

        /// <summary>
        /// Release ends capture and the pressed look. A click with no move, or the end of a drag,
        /// goes to HandleMouseClick, which acts on the element under the release point. A press on
        /// an element that then moved still counts as a click, because those moves were ignored and
        /// bWaitingForMouseMove is still set.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs mea)
        {
            if (mea.Button == MouseButtons.Left)
            {
                Point pt = new Point(mea.X, mea.Y);
                MouseHook_ReleaseMouseHookCapture();
                if (HoolieUI.HoolieMousePosition.MicButtonPressed)
                {
                    HoolieUI.HoolieMousePosition.MicButtonPressed = false;
                    base.Invalidate();
                }
                if (this.draggingForm || this.bWaitingForMouseMove)
                {
                    HoolieUI.HoolieMousePosition.HandleMouseClick(pt);
                    this.StopDragging(pt);
                }
                this.bMouseDownOnUIElement = false;
                this.bWaitingForMouseMove = false;
            }
        }

        /// <summary>
        /// Draws the state content over what OnPaintBackground painted, then the spinner arc: 270
        /// degrees around the mic button starting at spinnerAngle.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pea)
        {
            if (pea != null)
            {
                pea.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                base.OnPaint(pea);
                switch (HoolieUI.HoolieUIRecoState.UIRecoState)
                {
                    case HoolieUI.RecoState.On:
                        this.DrawOnState(pea.Graphics);
                        break;

                    case HoolieUI.RecoState.Off:
                        this.DrawOffState(pea.Graphics);
                        break;

                    case HoolieUI.RecoState.Sleeping:
                        this.DrawSleepingState(pea.Graphics);
                        break;
                }
                if (isSpinnerActive)
                {
                    pea.Graphics.DrawArc(this.ProcessingPen, HoolieUI.HoolieUIShape.RectSpinner, spinnerAngle, 270f);
                }
            }
        }

        /// <summary>
        /// Paints everything that does not depend on the utterance stage, in this order: the mic
        /// button image, the correct and delete labels, the sawtooth for the current orientation,
        /// the pin image, the mode menu and last the hover highlights on top.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pea)
        {
            if ((pea != null) && (pea.Graphics != null))
            {
                Graphics grfx = pea.Graphics;
                pea.Graphics.SmoothingMode = SmoothingMode.HighQuality;
                grfx.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                base.OnPaintBackground(pea);
                if (HoolieUI.HoolieUIResources.ButtonBitmap != null)
                {
                    grfx.DrawImage(HoolieUI.HoolieUIResources.ButtonBitmap, HoolieUI.HoolieUIShape.ptMicButton);
                }
                grfx.DrawString(Common.Strings.strCorrectItButton, Instance.CorrectionButtonFont, Instance.CorrectDeleteTextBrush, HoolieUI.HoolieUIShape.RectCorrectButton, Instance.CorrectionButtonStrFmt);
                grfx.DrawString(Common.Strings.strDeleteItButton, Instance.CorrectionButtonFont, Instance.CorrectDeleteTextBrush, HoolieUI.HoolieUIShape.RectDeleteButton, Instance.CorrectionButtonStrFmt);
                grfx.DrawLine(this.SawtoothPen, HoolieUI.HoolieUIShape.SawtoothStartPoints[(int)this.orientationCurrent], HoolieUI.HoolieUIShape.SawtoothEndPoints[(int)this.orientationCurrent]);
                if (!this.caretTracker.IsPinned)
                {
                    grfx.DrawImage(HoolieUI.HoolieUIResources.PinOffBitmap, HoolieUI.HoolieUIShape.RectPinButton);
                }
                else
                {
                    grfx.DrawImage(HoolieUI.HoolieUIResources.PinOnBitmap, HoolieUI.HoolieUIShape.RectPinButton);
                }
                this.DrawModeSwitchMenu(grfx);
                this.DrawElementHighlights(grfx);
            }
        }

        /// <summary>
        /// A close that ShutdownUI did not ask for only hides the bar; ShutdownUI sets
        /// bCloseRequestedByUI so that its own Close reaches the base handler.
        /// </summary>
        private void ProcessCloseRequest(ref Message msg)
        {
            if (this.bCloseRequestedByUI)
            {
                base.WndProc(ref msg);
            }
            else
            {
                this.ShowMicrophoneBar(false, true);
            }
        }

        /// <summary>
        /// Each tick adds 45 degrees: 315, 0, 45 and so on, back to 315 after eight ticks. A queued
        /// stop waits for 315 so the arc always ends where it started; otherwise the timer is
        /// stopped and started again, and the bar repaints either way.
        /// </summary>
        internal static void ProcessingTimerTick(object obj, EventArgs ea)
        {
            spinnerAngle = (spinnerAngle + 45) % 360;
            if (isSpinnerStopQueued && (spinnerAngle == cSpinnerStartAngle))
            {
                isSpinnerStopQueued = false;
                isSpinnerActive = false;
                processingTimer.Stop();
            }
            else
            {
                processingTimer.Stop();
                processingTimer.Start();
            }
            Instance.Invalidate();
        }

        /// <summary>
        /// Lays the five menu rectangles side by side from the open menu's left edge, with the
        /// current mode first; for On the order is On, separator, Off, separator, Sleep. Each X is
        /// the running sum of widths: widths 20, 8, 22, 8, 30 starting at X 200 give 200, 220, 228,
        /// 250, 258. The copies go back into HoolieUIShape, and the closed rectangle is resized to
        /// the current mode's text.
        /// </summary>
        private static void RepositionModeMenuRectangles(HoolieUI.RecoState recoState)
        {
            Rectangle[] rects = new Rectangle[5];
            Graphics g = Instance.CreateGraphics();
            int top = HoolieUI.HoolieUIShape.RectModeSwitchMenuOpen.Top;
            int left = HoolieUI.HoolieUIShape.RectModeSwitchMenuOpen.Left;
            switch (recoState)
            {
                case HoolieUI.RecoState.On:
                    rects[0] = HoolieUI.HoolieUIShape.RectModeMenuOn;
                    rects[2] = HoolieUI.HoolieUIShape.RectModeMenuOff;
                    rects[4] = HoolieUI.HoolieUIShape.RectModeMenuSleep;
                    break;

                case HoolieUI.RecoState.Off:
                    rects[0] = HoolieUI.HoolieUIShape.RectModeMenuOff;
                    rects[2] = HoolieUI.HoolieUIShape.RectModeMenuOn;
                    rects[4] = HoolieUI.HoolieUIShape.RectModeMenuSleep;
                    break;

                case HoolieUI.RecoState.Sleeping:
                    rects[0] = HoolieUI.HoolieUIShape.RectModeMenuSleep;
                    rects[2] = HoolieUI.HoolieUIShape.RectModeMenuOn;
                    rects[4] = HoolieUI.HoolieUIShape.RectModeMenuOff;
                    break;
            }
            rects[1] = HoolieUI.HoolieUIShape.RectModeMenuSeparatorLeft;
            rects[3] = HoolieUI.HoolieUIShape.RectModeMenuSeparatorRight;
            for (int i = 0; i < 5; i++)
            {
                // All items share the open menu's top; only X advances.
                rects[i].X = left;
                rects[i].Y = top;
                left += rects[i].Width;
            }
            HoolieUI.HoolieUIShape.RectModeMenuSeparatorLeft = rects[1];
            HoolieUI.HoolieUIShape.RectModeMenuSeparatorRight = rects[3];
            switch (recoState)
            {
                case HoolieUI.RecoState.On:
                    HoolieUI.HoolieUIShape.RectModeMenuOn = rects[0];
                    HoolieUI.HoolieUIShape.RectModeMenuOff = rects[2];
                    HoolieUI.HoolieUIShape.RectModeMenuSleep = rects[4];
                    SizeRectangleToFitText(g, ref HoolieUI.HoolieUIShape.RectModeSwitchMenuClosed, Common.Strings.strModeSwitchOn);
                    break;

                case HoolieUI.RecoState.Off:
                    HoolieUI.HoolieUIShape.RectModeMenuOff = rects[0];
                    HoolieUI.HoolieUIShape.RectModeMenuOn = rects[2];
                    HoolieUI.HoolieUIShape.RectModeMenuSleep = rects[4];
                    SizeRectangleToFitText(g, ref HoolieUI.HoolieUIShape.RectModeSwitchMenuClosed, Common.Strings.strModeSwitchOff);
                    break;

                case HoolieUI.RecoState.Sleeping:
                    HoolieUI.HoolieUIShape.RectModeMenuSleep = rects[0];
                    HoolieUI.HoolieUIShape.RectModeMenuOn = rects[2];
                    HoolieUI.HoolieUIShape.RectModeMenuOff = rects[4];
                    SizeRectangleToFitText(g, ref HoolieUI.HoolieUIShape.RectModeSwitchMenuClosed, Common.Strings.strModeSwitchSleep);
                    break;
            }
            g.Dispose();
        }

        /// <summary>
        /// Every move of the bar through here also moves the popout to the same point.
        /// </summary>
        private void RepositionUI(Point ptNewLocation)
        {
            Instance.Location = ptNewLocation;
            this.MoveRecoPopout(ptNewLocation);
        }

        /// <summary>
        /// The repaint is posted with BeginInvoke, which runs it on the form's thread whichever
        /// thread calls this.
        /// </summary>
        internal static void ScrapeStateChanged(bool scrapeOn)
        {
            bScrapingActive = scrapeOn;
            if (invalidateMethodInvoker != null)
            {
                Instance.BeginInvoke(invalidateMethodInvoker);
            }
        }

        /// <summary>
        /// Shows the popout only while the bar is visible, then sets the bar topmost again.
        /// </summary>
        internal void ShowRecoPopout(UIPopout.PopoutMode mode)
        {
            if ((this.recoPopout != null) && base.Visible)
            {
                this.recoPopout.ShowPopout(mode);
                this.MakeTopMost();
            }
        }

        /// <summary>
        /// Saves the pinned state and location (the live location if visible, else fadeInPoint),
        /// hides the bar, removes the tray icon and stamps the exit time; only then does it set
        /// bCloseRequestedByUI, so that Close is not turned into a hide.
        /// </summary>
        internal void ShutdownUI()
        {
            this.caretTracker.PersistPinnedState();
            // Cleared first so that from here on scrape changes no longer post repaints to the
            // closing form.
            invalidateMethodInvoker = null;
            if (base.Visible)
            {
                Settings.MicUILocation = base.Location;
            }
            else
            {
                Settings.MicUILocation = fadeInPoint;
            }
            this.ShowMicrophoneBar(false, false);
            trayIcon.Visible = false;
            trayIcon.Dispose();
            Settings.LastExited = DateTime.Now;
            this.bCloseRequestedByUI = true;
            base.Close();
        }

        /// <summary>
        /// Sizes rect to the text in the bold menu font with a 150-pixel layout width, adding 4
        /// pixels to the width and 2 to the height and rounding: 23.6 by 14.2 gives 28 by 16. Only
        /// width and height change; X and Y stay.
        /// </summary>
        private static void SizeRectangleToFitText(Graphics g, ref Rectangle rect, string text)
        {
            SizeF textSize = g.MeasureString(text, Instance.ModeMenuBoldFont, 150, Instance.ModeSwitchStrFmt);
            rect.Width = (int)Math.Round(textSize.Width + 4f);
            rect.Height = (int)Math.Round(textSize.Height + 2f);
        }

        private void StartDragging(Point pt)
        {
            this.draggingForm = true;
            this.ptDragReference = pt;
        }

        /// <summary>
        /// A spinner already running keeps turning and drops a queued stop; nothing starts before
        /// the timer exists. Restarting at 315 keeps the stop point in line with the start.
        /// </summary>
        internal static void StartProcessingSpinner()
        {
            isSpinnerStopQueued = false;
            if (!isSpinnerActive && (processingTimer != null))
            {
                isSpinnerActive = true;
                isSpinnerStopQueued = false;
                processingTimer.Stop();
                spinnerAngle = cSpinnerStartAngle;
                processingTimer.Start();
            }
        }

        /// <summary>
        /// Applies the last pointer position before ending the drag; a release with no drag does
        /// nothing here.
        /// </summary>
        private void StopDragging(Point pt)
        {
            if (this.draggingForm)
            {
                this.Dragging_Move(pt);
                this.draggingForm = false;
            }
        }

        /// <summary>
        /// Only queues the stop; ProcessingTimerTick ends the spin when the arc gets back to its
        /// start angle.
        /// </summary>
        internal static void StopProcessingSpinner()
        {
            if (isSpinnerActive)
            {
                isSpinnerStopQueued = true;
            }
        }

        /// <summary>
        /// Any feedback text change only repaints; the draw methods read TextFeedback themselves.
        /// </summary>
        private void TextFeedbackChanged(object sender, TextFeedback.FeedbackEventArgs e)
        {
            Instance.Invalidate();
        }

        /// <summary>
        /// Opens or closes the mode menu; MapMouseToUIElement and the paint code read the flag on
        /// their next pass.
        /// </summary>
        internal void ToggleModeButtonState()
        {
            bModeSwitchMenuActive = !bModeSwitchMenuActive;
            Instance.Invalidate();
        }

        /// <summary>
        /// Recognition keeps the current button and tray images, so the success or failure image
        /// set by the recognition handlers is not replaced by the plain state image; every other
        /// stage restores it. Processing and Recognition start the spinner, and the other stages
        /// queue its stop.
        /// </summary>
        internal static void UpdateUIStage(HoolieUI.RecoStage newStage)
        {
            currentRecoStage = newStage;
            if (newStage != RecoStage.Recognition)
            {
                HoolieUI.HoolieUIRecoState.SetStateImages();
            }
            if ((newStage == RecoStage.Processing) || (newStage == RecoStage.Recognition))
            {
                StartProcessingSpinner();
            }
            else
            {
                StopProcessingSpinner();
            }
            Instance.Invalidate();
        }

        /// <summary>
        /// Applies a new mode: the tray tooltip, sounds and meter through UpdateUIRecoState, a
        /// stage reset to WaitingForCommand (which queues a spinner stop), the popout hidden and
        /// re-enabled by mode, and the menu laid out for the mode and closed. For Off with a
        /// problem, StartProcessingSpinner runs after that stop was queued and clears it, so the
        /// spinner keeps turning.
        /// </summary>
        internal static void UpdateUIState(HoolieUI.RecoState recoState)
        {
            // recoState.ToString() gives the enum member name, so renaming a RecoState member
            // changes this tooltip text.
            HoolieUIResources.SetTrayIconText(Common.Strings.strSpeechIs + recoState.ToString());
            HoolieUIRecoState.UpdateUIRecoState(recoState);
            UpdateUIStage(HoolieUI.RecoStage.WaitingForCommand);
            Instance.FastHideRecoPopout();
            Instance.CheckForEnableRecoPopout();
            if ((recoState == RecoState.Off) && OffWithProblem())
            {
                StartProcessingSpinner();
            }
            RepositionModeMenuRectangles(recoState);
            Instance.CloseModeSwitchMenu();
        }

        /// <summary>
        /// The timer is stopped first so the tick runs only once per wake; then the mode switches
        /// to On and the wake-up text is cleared.
        /// </summary>
        private static void WakeUpAsynchronously(object obj, EventArgs ea)
        {
            sleepToOnTimer.Stop();
            ModeSwitch.SwitchModes(ModeSwitch.Modes.On, true);
            TextFeedback.ActionFeedback = null;
        }

        /// <summary>
        /// Does nothing when the mode is already On. Otherwise shows the wake-up text and spinner
        /// at once and leaves the switch to the timer 500 ms later.
        /// </summary>
        internal void WakeUpUI()
        {
            if (ModeSwitch.CurrentMode != ModeSwitch.Modes.On)
            {
                TextFeedback.ActionFeedback = TextFeedback.WakeUpString;
                StartProcessingSpinner();
                Instance.Invalidate();
                sleepToOnTimer.Start();
            }
        }

        /// <summary>
        /// Handles a few standard Windows messages itself; any other message goes to the caret
        /// tracker first and reaches the base handler only when the tracker returns 0.
        /// </summary>
        protected override void WndProc(ref Message msg)
        {
            bool passToBase = false;
            switch (msg.Msg)
            {
                // WM_CLOSE goes to ProcessCloseRequest, which hides the bar unless ShutdownUI
                // asked for the close.
                case 0x10:
                    this.ProcessCloseRequest(ref msg);
                    return;

                // WM_SIZE: restored (0) and maximized (2) show the bar, minimized (1) hides it;
                // other size kinds pass on.
                case 5:
                    switch ((int)msg.WParam)
                    {
                        case 0:
                            this.ShowMicrophoneBar(true, true);
                            return;

                        case 1:
                            this.ShowMicrophoneBar(false, true);
                            return;

                        case 2:
                            this.ShowMicrophoneBar(true, true);
                            return;

                        default:
                            passToBase = true;
                            break;
                    }
                    break;

                // WM_MOUSEACTIVATE is answered with 3 (MA_NOACTIVATE), so clicking the bar does
                // not activate it.
                case 0x21:
                    msg.Result = (IntPtr)3;
                    return;

                // WM_ACTIVATE and WM_SETFOCUS are answered here with 0 and not passed on.
                case 6:
                    msg.Result = (IntPtr)0;
                    return;

                case 7:
                    msg.Result = (IntPtr)0;
                    return;

                // WM_GETOBJECT returns without reaching the base handler or the caret tracker.
                case 0x3d:
                    return;

                // WM_SYSCOMMAND: minimize hides the bar, maximize and restore show it; other
                // commands pass on.
                case 0x112:
                    switch ((int)msg.WParam)
                    {
                        case 0xf020:
                            this.ShowMicrophoneBar(false, true);
                            return;

                        case 0xf030:
                        case 0xf120:
                            this.ShowMicrophoneBar(true, true);
                            return;
                    }
                    passToBase = true;
                    break;

                default:
                    passToBase = true;
                    break;
            }
            // The tracker sees a message only when it was not handled above.
            if (passToBase && ((this.caretTracker == null) || (this.caretTracker.IPTrackerWindowProc(msg) == 0)))
            {
                base.WndProc(ref msg);
            }
        }

        // Properties
        internal HoolieUI.HoolieIPTracker CaretTracker
        {
            get
            {
                return this.caretTracker;
            }
        }

        /// <summary>
        /// Setting the stage goes through UpdateUIStage, so images, spinner and repaint follow.
        /// </summary>
        internal static HoolieUI.RecoStage CurRecoStage
        {
            get
            {
                return currentRecoStage;
            }
            set
            {
                UpdateUIStage(value);
            }
        }

        internal static HoolieUI.RecoState CurRecoState
        {
            get
            {
                return HoolieUI.HoolieUIRecoState.UIRecoState;
            }
        }

        internal bool IsModeSwitchMenuActive
        {
            get
            {
                return bModeSwitchMenuActive;
            }
        }

        internal bool IsPopoutEnabled
        {
            get
            {
                return ((this.recoPopout != null) && this.recoPopout.ShowRecognitionResults);
            }
        }

        /// <summary>
        /// Reads UISpeech, which exists only after OnLoad.
        /// </summary>
        internal bool IsSpeechIdle
        {
            get
            {
                return this.speech.IsIdle;
            }
        }

        /// <summary>
        /// Hidden when there is no popout, so callers such as HandleMouseClick need no null test.
        /// </summary>
        internal UIPopout.PopoutMode PopoutMode
        {
            get
            {
                if (this.recoPopout == null)
                {
                    return UIPopout.PopoutMode.Hidden;
                }
                return this.recoPopout.Mode;
            }
        }

        // Nested Types
        internal class HoolieIPTracker
        {
            /// <summary>
            /// Gap in pixels kept between the caret and the bar on each axis.
            /// </summary>
            private const int caretXCushion = 25;
            private const int caretYCushion = 25;
            private bool bDisableCaretTracking;
            /// <summary>
            /// Field copy of the pin state; IsPinned reads Settings.MicPinned instead, and its
            /// setter writes both.
            /// </summary>
            private bool isPinned;
            /// <summary>
            /// True from EnableCaretTracking until StopCaretTracking; Pause, Resume and Toggle do
            /// nothing outside that span.
            /// </summary>
            private bool isTrackingIP;
            private bool isTrackingPaused;
            private IPTracker ipTracker;

            /// <summary>
            /// Starts from the pinned state saved by PersistPinnedState.
            /// </summary>
            internal HoolieIPTracker()
            {
                this.isPinned = Settings.MicPinned;
            }

            /// <summary>
            /// A popout that opens downward (Direction Below) adds its height to the bottom edge used
            /// for the screen-edge test.
            /// </summary>
            private void AdjustBottomEdgeForOrientation(ref int bottomEdge)
            {
                if ((HoolieUI.Instance.recoPopout != null) && HoolieUI.Instance.recoPopout.Visible && (HoolieUI.Instance.recoPopout.Direction == UIPopout.PopoutDirection.Below))
                {
                    int popoutHeight = HoolieUI.Instance.recoPopout.Height;
                    bottomEdge += popoutHeight;
                }
            }

            /// <summary>
            /// Moves the bar so the visible popout stays inside the working area. It shifts up if
            /// the popout would hang below the bottom, and down if the popout would start above the
            /// top.
            /// </summary>
            private void AdjustUIPositionForPopout(ref Point pt)
            {
                if ((HoolieUI.Instance.recoPopout != null) && HoolieUI.Instance.recoPopout.Visible)
                {
                    Rectangle workingArea = SystemInformation.WorkingArea;
                    if (HoolieUI.Instance.recoPopout.Direction == UIPopout.PopoutDirection.Below)
                    {
                        // Example: a bar at Y 900 with height 76 and a popout 120 high gives a
                        // bottom of 1096; against a working area ending at 1040 the bar moves up
                        // 56, to 844.
                        int bottom = pt.Y + HoolieUI.Instance.Height + HoolieUI.Instance.recoPopout.Height;
                        if (bottom > workingArea.Bottom)
                        {
                            pt.Y -= bottom - workingArea.Bottom;
                        }
                    }
                    else
                    {
                        int popoutTop = pt.Y - HoolieUI.Instance.recoPopout.Height;
                        if (popoutTop < workingArea.Top)
                        {
                            pt.Y += workingArea.Top - popoutTop;
                        }
                    }
                }
            }

            /// <summary>
            /// Goes by the bar's far corner including the 25 px cushion. Running past the right
            /// edge gives TopRight, running past the bottom gives BottomLeft, and both give
            /// BottomRight.
            /// </summary>
            private HoolieUI.ArrowOrientation CalculateOrientation(Point pt)
            {
                int rightEdge = pt.X + HoolieUI.Instance.Width + caretXCushion;
                int bottomEdge = pt.Y + HoolieUI.Instance.Height + caretYCushion;
                this.AdjustBottomEdgeForOrientation(ref bottomEdge);
                HoolieUI.ArrowOrientation orientation = HoolieUI.ArrowOrientation.TopLeft;
                Rectangle workingArea = SystemInformation.WorkingArea;
                // Example with a 1920-wide working area at X 0 and a 334-wide bar: a caret at X
                // 1700 gives 1700 + 334 + 25 = 2059, past 1920, so the orientation becomes
                // TopRight.
                if (rightEdge > workingArea.Location.X + workingArea.Width)
                {
                    orientation = HoolieUI.ArrowOrientation.TopRight;
                }
                if (bottomEdge > workingArea.Location.Y + workingArea.Height)
                {
                    orientation = (orientation == HoolieUI.ArrowOrientation.TopRight) ? HoolieUI.ArrowOrientation.BottomRight : HoolieUI.ArrowOrientation.BottomLeft;
                }
                return orientation;
            }

            /// <summary>
            /// Does nothing when tracking is disabled. Each caret move calls SetCaretPosition with
            /// the new location.
            /// </summary>
            internal void EnableCaretTracking(int hwnd)
            {
                if (!this.bDisableCaretTracking)
                {
                    this.ipTracker = new IPTracker(hwnd);
                    IPTracker.CaretMoved += delegate(object sender, IPTracker.CaretChangedEventArgs e) { this.SetCaretPosition(e.Location); };
                    this.ipTracker.StartTracking();
                    this.isTrackingIP = true;
                    this.isTrackingPaused = false;
                }
            }

            /// <summary>
            /// Reasserts the bar's topmost place after each caret move: -1 is HWND_TOPMOST for
            /// SetWindowPos, and flags 27 (no size, no move, no redraw, no activate) make the zero
            /// position and size ignored.
            /// </summary>
            private void EnforceTopMostStyle()
            {
                Win32.SetWindowPos(HoolieUI.Instance.Handle, -1, 0, 0, 0, 0, 27u);
                NativeMethods.SetMainWindowStyle(HoolieUI.Instance.Handle);
            }

            /// <summary>
            /// Pauses only a running, unpaused tracker, so repeated calls change nothing.
            /// </summary>
            internal void PauseTrackingIP()
            {
                if (this.isTrackingIP && !this.isTrackingPaused)
                {
                    this.isTrackingPaused = true;
                    this.ipTracker.PauseTracking();
                }
            }

            internal void PersistPinnedState()
            {
                Settings.MicPinned = this.isPinned;
            }

            /// <summary>
            /// Resumes only a paused tracker, and resuming also clears the pin field.
            /// </summary>
            internal void ResumeTrackingIP()
            {
                if (this.isTrackingIP && this.isTrackingPaused)
                {
                    this.isTrackingPaused = false;
                    this.isPinned = false;
                    this.ipTracker.ResumeTracking();
                }
            }

            /// <summary>
            /// Hands a window message to the caret tracker; nonzero when it handled it.
            /// </summary>
            internal int IPTrackerWindowProc(Message m)
            {
                return (this.ipTracker != null) ? this.ipTracker.IPTrackerWindowProc(m) : 0;
            }

            /// <summary>
            /// Clamps the raw caret point to between 0 and the virtual screen's right and bottom,
            /// picks an orientation, then offsets the bar by the cushion to the side that stays on
            /// screen: TopLeft puts it 25 px right of and below the caret, and TopRight puts its
            /// right edge 25 px left of the caret. The result is nudged for a visible popout and
            /// animated into place.
            /// </summary>
            internal void SetCaretPosition(Point pointRaw)
            {
                Rectangle virtualScreen = SystemInformation.VirtualScreen;
                Point pt = new Point();
                pt.X = Math.Max(pointRaw.X, 0);
                pt.Y = Math.Max(pointRaw.Y, 0);
                pt.X = Math.Min(pt.X, virtualScreen.Right);
                pt.Y = Math.Min(pt.Y, virtualScreen.Bottom);
                HoolieUI.ArrowOrientation orientation = this.CalculateOrientation(pt);
                switch (orientation)
                {
                    case HoolieUI.ArrowOrientation.TopLeft:
                        pt.X += caretXCushion;
                        pt.Y += caretYCushion;
                        break;

                    case HoolieUI.ArrowOrientation.TopRight:
                        pt.X -= HoolieUI.Instance.Width + caretXCushion;
                        pt.Y += caretYCushion;
                        break;

                    case HoolieUI.ArrowOrientation.BottomLeft:
                        pt.X += caretXCushion;
                        pt.Y -= HoolieUI.Instance.Height + caretYCushion;
                        break;

                    case HoolieUI.ArrowOrientation.BottomRight:
                        pt.X -= HoolieUI.Instance.Width + caretXCushion;
                        pt.Y -= HoolieUI.Instance.Height + caretYCushion;
                        break;
                }
                this.AdjustUIPositionForPopout(ref pt);
                HoolieUI.Instance.MoveWindow(pt, true);
                // The sawtooth is repainted only when the orientation actually changes.
                if (orientation != HoolieUI.Instance.orientationCurrent)
                {
                    HoolieUI.Instance.Invalidate();
                    HoolieUI.Instance.orientationCurrent = orientation;
                }
                this.EnforceTopMostStyle();
            }

            /// <summary>
            /// isTrackingIP is cleared first, so Pause, Resume and Toggle do nothing afterwards.
            /// </summary>
            internal void StopCaretTracking()
            {
                this.isTrackingIP = false;
                if (this.ipTracker != null)
                {
                    this.ipTracker.EndTracking();
                }
            }

            /// <summary>
            /// While tracking, paused means pinned, so this resumes and unpins, or else pauses and
            /// pins. Without tracking, only the repaint happens.
            /// </summary>
            internal void TogglePinnedState()
            {
                if (this.isTrackingIP)
                {
                    if (this.isTrackingPaused)
                    {
                        this.ResumeTrackingIP();
                        this.IsPinned = false;
                    }
                    else
                    {
                        this.PauseTrackingIP();
                        this.IsPinned = true;
                    }
                }
                HoolieUI.Instance.Invalidate();
            }

            internal bool IsPinned
            {
                get
                {
                    return Settings.MicPinned;
                }
                set
                {
                    this.isPinned = value;
                    Settings.MicPinned = value;
                }
            }

            internal bool IsTrackingIP
            {
                get
                {
                    return this.isTrackingIP;
                }
            }

            internal bool IsTrackingPaused
            {
                get
                {
                    return this.isTrackingPaused;
                }
            }
        }

        /// <summary>
        /// Static hover and press state for the bar, shared by the mouse handlers and the paint
        /// code; it holds one element at a time together with its rectangle.
        /// </summary>
        private class HoolieMousePosition
        {
            /// <summary>
            /// Set by a left press on the mic button and cleared at release; it selects the pressed
            /// image.
            /// </summary>
            internal static bool MicButtonPressed;
            private static MousePosition mouseOnElement;
            private static Rectangle mouseOnRect;
            internal static bool MouseOverMicButton;
            internal static bool MouseOverModeMenu;

            static HoolieMousePosition()
            {
                mouseOnElement = MousePosition.None;
                MouseOverMicButton = false;
                MicButtonPressed = false;
                MouseOverModeMenu = false;
            }

            /// <summary>
            /// Maps the release point again, then acts on that element. Correct and Delete toggle
            /// their popout mode, so a second click on the same one hides it. A click on the closed
            /// mode text cycles On to Sleep, Sleep to Off and Off to a wake-up.
            /// </summary>
            internal static void HandleMouseClick(Point pt)
            {
                MapMouseToUIElement(pt);
                switch (MouseOn)
                {
                    case MousePosition.OnMinButton:
                        HoolieUI.Instance.ShowMicrophoneBar(false, true);
                        break;

                    case MousePosition.OnPinButton:
                        HoolieUI.Instance.CaretTracker.TogglePinnedState();
                        break;

                    // Close hides the bar and also turns the microphone off, unlike minimize,
                    // which only hides it.
                    case MousePosition.OnCloseButton:
                        HoolieUI.Instance.ShowMicrophoneBar(false, true);
                        ModeSwitch.SwitchModes(ModeSwitch.Modes.Off, true);
                        break;

                    case MousePosition.OnMicButton:
                    case MousePosition.OnMicButtonRight:
                    case MousePosition.OnMicButtonLeft:
                        HoolieUI.HoolieUIRecoState.ToggleMicButtonRecoState();
                        break;

                    case MousePosition.OnCorrectButton:
                        if (HoolieUI.Instance.PopoutMode == UIPopout.PopoutMode.Alternates)
                        {
                            HoolieUI.Instance.HideRecoPopout();
                        }
                        else
                        {
                            HoolieUI.Instance.ShowRecoPopout(UIPopout.PopoutMode.Alternates);
                        }
                        break;

                    case MousePosition.OnDeleteButton:
                        if (HoolieUI.Instance.PopoutMode == UIPopout.PopoutMode.Spelling)
                        {
                            HoolieUI.Instance.HideRecoPopout();
                        }
                        else
                        {
                            HoolieUI.Instance.ShowRecoPopout(UIPopout.PopoutMode.Spelling);
                        }
                        break;

                    case MousePosition.OnModeSwitchButton:
                        HoolieUI.Instance.ToggleModeButtonState();
                        break;

                    case MousePosition.OnModeSwitchMenu:
                        if (!HoolieUI.Instance.IsModeSwitchMenuActive)
                        {
                            HoolieUI.HoolieUIRecoState.ToggleRecoMode();
                        }
                        break;

                    case MousePosition.OnModeSwitchOn:
                        HoolieUI.Instance.WakeUpUI();
                        break;

                    case MousePosition.OnModeSwitchOff:
                        ModeSwitch.SwitchModes(ModeSwitch.Modes.Off, true);
                        break;

                    case MousePosition.OnModeSwitchSleep:
                        ModeSwitch.SwitchModes(ModeSwitch.Modes.Sleep, true);
                        break;
                }
            }

            /// <summary>
            /// Tests the rectangles in this order, so the first hit wins. Inside the open-menu area
            /// with the menu open, the pointer is over one of the three items or else the menu as a
            /// whole; with the menu closed, only the closed text counts. Returns true when the
            /// element differs from the last call, which OnMouseMove uses to repaint only on a
            /// change.
            /// </summary>
            internal static bool MapMouseToUIElement(Point pt)
            {
                MousePosition previousElement = mouseOnElement;
                // Reset only clears the element; mouseOnRect keeps its old value, which
                // RectMouseOn hides while the element is None.
                Reset();
                MouseOverMicButton = false;
                MouseOverModeMenu = false;
                if (HoolieUI.HoolieUIShape.RectMicButton.Contains(pt))
                {
                    mouseOnElement = MousePosition.OnMicButton;
                    mouseOnRect = HoolieUI.HoolieUIShape.RectMicButton;
                    MouseOverMicButton = true;
                }
                else if (HoolieUI.HoolieUIShape.RectMinButton.Contains(pt))
                {
                    mouseOnElement = MousePosition.OnMinButton;
                    mouseOnRect = HoolieUI.HoolieUIShape.RectMinButton;
                }
                else if (HoolieUI.HoolieUIShape.RectPinButton.Contains(pt))
                {
                    mouseOnElement = MousePosition.OnPinButton;
                    mouseOnRect = HoolieUI.HoolieUIShape.RectPinButton;
                }
                else if (HoolieUI.HoolieUIShape.RectCloseButton.Contains(pt))
                {
                    mouseOnElement = MousePosition.OnCloseButton;
                    mouseOnRect = HoolieUI.HoolieUIShape.RectCloseButton;
                }
                else if (HoolieUI.HoolieUIShape.RectCorrectButton.Contains(pt))
                {
                    mouseOnElement = MousePosition.OnCorrectButton;
                    mouseOnRect = HoolieUI.HoolieUIShape.RectCorrectButton;
                }
                else if (HoolieUI.HoolieUIShape.RectDeleteButton.Contains(pt))
                {
                    mouseOnElement = MousePosition.OnDeleteButton;
                    mouseOnRect = HoolieUI.HoolieUIShape.RectDeleteButton;
                }
                else if (HoolieUI.HoolieUIShape.RectModeButton.Contains(pt))
                {
                    mouseOnElement = MousePosition.OnModeSwitchButton;
                    mouseOnRect = HoolieUI.HoolieUIShape.RectModeButton;
                }
                else if (HoolieUI.HoolieUIShape.RectModeSwitchMenuOpen.Contains(pt))
                {
                    if (HoolieUI.Instance.IsModeSwitchMenuActive)
                    {
                        MouseOverModeMenu = true;
                        if (HoolieUI.HoolieUIShape.RectModeMenuOn.Contains(pt))
                        {
                            mouseOnElement = MousePosition.OnModeSwitchOn;
                            mouseOnRect = HoolieUI.HoolieUIShape.RectModeMenuOn;
                        }
                        else if (HoolieUI.HoolieUIShape.RectModeMenuOff.Contains(pt))
                        {
                            mouseOnElement = MousePosition.OnModeSwitchOff;
                            mouseOnRect = HoolieUI.HoolieUIShape.RectModeMenuOff;
                        }
                        else if (HoolieUI.HoolieUIShape.RectModeMenuSleep.Contains(pt))
                        {
                            mouseOnElement = MousePosition.OnModeSwitchSleep;
                            mouseOnRect = HoolieUI.HoolieUIShape.RectModeMenuSleep;
                        }
                        else
                        {
                            mouseOnElement = MousePosition.OnModeSwitchMenu;
                            mouseOnRect = HoolieUI.HoolieUIShape.RectModeSwitchMenuOpen;
                        }
                    }
                    else if (HoolieUI.HoolieUIShape.RectModeSwitchMenuClosed.Contains(pt))
                    {
                        MouseOverModeMenu = true;
                        mouseOnElement = MousePosition.OnModeSwitchMenu;
                        mouseOnRect = HoolieUI.HoolieUIShape.RectModeSwitchMenuClosed;
                    }
                }
                return previousElement != mouseOnElement;
            }

            internal static void Reset()
            {
                mouseOnElement = MousePosition.None;
            }

            internal static bool IsOnElement
            {
                get
                {
                    return mouseOnElement != MousePosition.None;
                }
            }

            internal static MousePosition MouseOn
            {
                get
                {
                    return mouseOnElement;
                }
            }

            internal static Rectangle RectMouseOn
            {
                get
                {
                    if (mouseOnElement != MousePosition.None)
                    {
                        return mouseOnRect;
                    }
                    return new Rectangle(0, 0, 0, 0);
                }
            }

            internal enum MousePosition
            {
                None = 0,
                OnMinButton = 1,
                OnPinButton = 2,
                OnCloseButton = 3,
                OnMicButton = 4,
                OnMicButtonRight = 5,
                OnMicButtonLeft = 6,
                OnCorrectButton = 7,
                OnDeleteButton = 8,
                OnModeSwitchButton = 9,
                OnModeSwitchMenu = 10,
                OnModeSwitchOn = 11,
                OnModeSwitchOff = 12,
                OnModeSwitchSleep = 13
            }
        }

        /// <summary>
        /// Holds the current mode and one fixed instance per mode that carries that mode's switch
        /// and menu texts.
        /// </summary>
        private class HoolieUIRecoState
        {
            private static HoolieUI.RecoState curRecoState;
            internal readonly string ModeMenuText;
            internal readonly string ModeSwitchText;
            private static HoolieUIRecoState uiRecoStateOff;
            private static HoolieUIRecoState uiRecoStateOn;
            private static HoolieUIRecoState uiRecoStateSleep;

            /// <summary>
            /// The UI starts in On, matching the On button image that LoadBitmaps selects.
            /// </summary>
            static HoolieUIRecoState()
            {
                curRecoState = HoolieUI.RecoState.On;
                uiRecoStateOn = new HoolieUIRecoState(HoolieUI.RecoState.On);
                uiRecoStateOff = new HoolieUIRecoState(HoolieUI.RecoState.Off);
                uiRecoStateSleep = new HoolieUIRecoState(HoolieUI.RecoState.Sleeping);
            }

            private HoolieUIRecoState(HoolieUI.RecoState recoState)
            {
                switch (recoState)
                {
                    case HoolieUI.RecoState.On:
                        this.ModeSwitchText = Common.Strings.strModeSwitchOn;
                        this.ModeMenuText = Common.Strings.strOnModeMenuText;
                        break;

                    case HoolieUI.RecoState.Off:
                        this.ModeSwitchText = Common.Strings.strModeSwitchOff;
                        this.ModeMenuText = Common.Strings.strOffModeMenuText;
                        break;

                    case HoolieUI.RecoState.Sleeping:
                        this.ModeSwitchText = Common.Strings.strModeSwitchSleep;
                        this.ModeMenuText = Common.Strings.strSleepModeMenuText;
                        break;
                }
            }

            /// <summary>
            /// Sets the tray icon and button image from the mode; inside both setters Off turns
            /// into Warning when OffWithProblem is true.
            /// </summary>
            internal static void SetStateImages()
            {
                switch (HoolieUI.CurRecoState)
                {
                    case HoolieUI.RecoState.On:
                        HoolieUI.HoolieUIResources.SetTrayIcon(HoolieUI.HoolieUIResources.Images.On);
                        HoolieUI.HoolieUIResources.SetButtonImage(HoolieUI.HoolieUIResources.Images.On);
                        break;

                    case HoolieUI.RecoState.Off:
                        HoolieUI.HoolieUIResources.SetTrayIcon(HoolieUI.HoolieUIResources.Images.Off);
                        HoolieUI.HoolieUIResources.SetButtonImage(HoolieUI.HoolieUIResources.Images.Off);
                        break;

                    case HoolieUI.RecoState.Sleeping:
                        HoolieUI.HoolieUIResources.SetTrayIcon(HoolieUI.HoolieUIResources.Images.Sleeping);
                        HoolieUI.HoolieUIResources.SetButtonImage(HoolieUI.HoolieUIResources.Images.Sleeping);
                        break;
                }
            }

            /// <summary>
            /// Starts the spinner before asking for the change; On goes to Sleep, while Off and
            /// Sleeping go through the delayed WakeUpUI.
            /// </summary>
            internal static void ToggleMicButtonRecoState()
            {
                HoolieUI.StartProcessingSpinner();
                switch (curRecoState)
                {
                    case HoolieUI.RecoState.On:
                        ModeSwitch.SwitchModes(ModeSwitch.Modes.Sleep, true);
                        break;

                    case HoolieUI.RecoState.Off:
                    case HoolieUI.RecoState.Sleeping:
                        HoolieUI.Instance.WakeUpUI();
                        break;
                }
            }

            /// <summary>
            /// Cycles On to Sleep, Sleep to Off and Off to On, the last one delayed through
            /// WakeUpUI.
            /// </summary>
            internal static void ToggleRecoMode()
            {
                HoolieUI.StartProcessingSpinner();
                switch (curRecoState)
                {
                    case HoolieUI.RecoState.On:
                        ModeSwitch.SwitchModes(ModeSwitch.Modes.Sleep, true);
                        break;

                    case HoolieUI.RecoState.Off:
                        HoolieUI.Instance.WakeUpUI();
                        break;

                    case HoolieUI.RecoState.Sleeping:
                        ModeSwitch.SwitchModes(ModeSwitch.Modes.Off, true);
                        break;
                }
            }

            /// <summary>
            /// Wakes or sleeps the meter and plays the mode's sound (Sleeping has none), then
            /// records the mode, resets the stage and images and repaints.
            /// </summary>
            internal static void UpdateUIRecoState(HoolieUI.RecoState newRecoState)
            {
                switch (newRecoState)
                {
                    case HoolieUI.RecoState.On:
                        AudioMeter.WakeUp();
                        AudioFeedback.PlaySoundEvent(AudioFeedback.SoundType.MicOn);
                        break;

                    case HoolieUI.RecoState.Off:
                        AudioMeter.GoToSleep();
                        AudioFeedback.PlaySoundEvent(AudioFeedback.SoundType.MicOff);
                        break;

                    case HoolieUI.RecoState.Sleeping:
                        AudioMeter.GoToSleep();
                        break;
                }
                curRecoState = newRecoState;
                HoolieUI.CurRecoStage = HoolieUI.RecoStage.WaitingForCommand;
                SetStateImages();
                HoolieUI.Instance.Invalidate();
            }

            /// <summary>
            /// Returns null for a value outside the three modes.
            /// </summary>
            internal static HoolieUIRecoState CurUIRecoState
            {
                get
                {
                    switch (curRecoState)
                    {
                        case HoolieUI.RecoState.On:
                            return uiRecoStateOn;

                        case HoolieUI.RecoState.Off:
                            return uiRecoStateOff;

                        case HoolieUI.RecoState.Sleeping:
                            return uiRecoStateSleep;

                        default:
                            return null;
                    }
                }
            }

            internal static HoolieUI.RecoState UIRecoState
            {
                get
                {
                    return curRecoState;
                }
            }
        }

        /// <summary>
        /// Loads the button bitmaps and tray icons from embedded resources and tracks which image
        /// set is current; array positions follow the Images enum values.
        /// </summary>
        internal class HoolieUIResources
        {
            private const int cNumButtonBitmaps = 6;
            internal static Bitmap CigarBitmap;
            /// <summary>
            /// A single index into all three button arrays, so the normal, hover and pressed images
            /// always come from the same set.
            /// </summary>
            private static HoolieUI.HoolieUIResources.Images currentButtonIndex;
            private static Bitmap[] micButtons;
            private static Bitmap[] micButtonsHover;
            private static Bitmap[] micButtonsPressed;
            internal static Bitmap ModeDownBitmap;
            internal static Bitmap ModeDownHoverBitmap;
            internal static Bitmap ModeSideBitmap;
            internal static Bitmap ModeSideHoverBitmap;
            internal static Bitmap PinOffBitmap;
            internal static Bitmap PinOnBitmap;
            private static Icon[] trayIcons;

            /// <summary>
            /// Runs on first use of the class and reads HoolieUI.Instance, so it must not run
            /// before the form exists.
            /// </summary>
            static HoolieUIResources()
            {
                LoadBitmaps();
                LoadIcons();
                CreateTrayIcon();
            }

            /// <summary>
            /// The icon is added to Instance.components, the form's container; it starts hidden,
            /// with the On icon and On tooltip, until InitializeUI shows it.
            /// </summary>
            private static void CreateTrayIcon()
            {
                HoolieUI.trayIcon = new NotifyIcon(HoolieUI.Instance.components);
                HoolieUI.trayIcon.Icon = trayIcons[1];
                HoolieUI.trayIcon.ContextMenu = HoolieUI.Instance.contextMenuNotify;
                HoolieUI.trayIcon.Text = Common.Strings.strSpeechIsOn;
                HoolieUI.trayIcon.Visible = false;
                HoolieUI.trayIcon.DoubleClick += new EventHandler(NotifyIconDoubleClick);
            }

            /// <summary>
            /// Looks up a manifest resource by name in Common.ThisAssembly; the names must match
            /// the embedded resource names exactly.
            /// </summary>
            private static Bitmap GetBitmapFromResource(string bitmapName)
            {
                Stream stream = Common.ThisAssembly.GetManifestResourceStream(bitmapName);
                return new Bitmap(stream);
            }

            private static Icon GetIconFromResource(string iconName)
            {
                Stream stream = Common.ThisAssembly.GetManifestResourceStream(iconName);
                return new Icon(stream);
            }

            /// <summary>
            /// Each array holds six images in Images order: Off, On, Sleeping, Success, Failure,
            /// Warning.
            /// </summary>
            private static void LoadBitmaps()
            {
                CigarBitmap = GetBitmapFromResource("EmptyBackground.bmp");
                PinOffBitmap = GetBitmapFromResource("PinOff.bmp");
                PinOnBitmap = GetBitmapFromResource("PinOn.bmp");
                ModeDownBitmap = GetBitmapFromResource("ModeButtonDown.bmp");
                ModeSideBitmap = GetBitmapFromResource("ModeButtonSide.bmp");
                ModeDownHoverBitmap = GetBitmapFromResource("ModeButtonDown_Hover_EQ.bmp");
                ModeSideHoverBitmap = GetBitmapFromResource("ModeButtonSide_Hover_EQ.bmp");
                micButtons = new Bitmap[cNumButtonBitmaps];
                micButtonsHover = new Bitmap[cNumButtonBitmaps];
                micButtonsPressed = new Bitmap[cNumButtonBitmaps];
                micButtons[0] = GetBitmapFromResource("Off_Normal.png");
                micButtons[1] = GetBitmapFromResource("On_Normal.png");
                micButtons[2] = GetBitmapFromResource("Sleep_Normal.png");
                micButtons[3] = GetBitmapFromResource("Success_Normal.png");
                micButtons[4] = GetBitmapFromResource("Failure_Normal.png");
                micButtons[5] = GetBitmapFromResource("Warning_Normal.png");
                micButtonsHover[0] = GetBitmapFromResource("Off_Hover.png");
                micButtonsHover[1] = GetBitmapFromResource("On_Hover.png");
                micButtonsHover[2] = GetBitmapFromResource("Sleep_Hover.png");
                micButtonsHover[3] = GetBitmapFromResource("Success_Hover.png");
                micButtonsHover[4] = GetBitmapFromResource("Failure_Hover.png");
                micButtonsHover[5] = GetBitmapFromResource("Warning_Hover.png");
                micButtonsPressed[0] = GetBitmapFromResource("Off_Pressed.png");
                micButtonsPressed[1] = GetBitmapFromResource("On_Pressed.png");
                micButtonsPressed[2] = GetBitmapFromResource("Sleep_Pressed.png");
                micButtonsPressed[3] = GetBitmapFromResource("Success_Pressed.png");
                micButtonsPressed[4] = GetBitmapFromResource("Failure_Pressed.png");
                micButtonsPressed[5] = GetBitmapFromResource("Warning_Pressed.png");
                currentButtonIndex = HoolieUI.HoolieUIResources.Images.On;
            }

            private static void LoadIcons()
            {
                Icon[] icons = new Icon[cNumIcons];
                icons[0] = GetIconFromResource("Speech_Off.ico");
                icons[1] = GetIconFromResource("Speech_On.ico");
                icons[2] = GetIconFromResource("Speech_Sleep.ico");
                icons[3] = GetIconFromResource("Speech_Success.ico");
                icons[4] = GetIconFromResource("Speech_Failure.ico");
                icons[5] = GetIconFromResource("Speech_Warning.ico");
                trayIcons = icons;
            }

            /// <summary>
            /// Black pixels in every button image become transparent; InitializeUI runs this once.
            /// </summary>
            internal static void MakeBitmapsTransparent()
            {
                for (int i = 0; i < cNumButtonBitmaps; i++)
                {
                    micButtons[i].MakeTransparent(Color.Black);
                    micButtonsHover[i].MakeTransparent(Color.Black);
                    micButtonsPressed[i].MakeTransparent(Color.Black);
                }
            }

            /// <summary>
            /// Shows the bar and hands the foreground back to the window that had it before the
            /// click.
            /// </summary>
            private static void NotifyIconDoubleClick(object Sender, EventArgs e)
            {
                HoolieUI.Instance.ShowMicrophoneBar(true, true);
                HoolieUI.MouseHook_RestoreForegroundWindowBeforeClick();
            }

            /// <summary>
            /// Only records the index; the next paint draws the new image.
            /// </summary>
            internal static void SetButtonImage(HoolieUI.HoolieUIResources.Images buttonImage)
            {
                if ((buttonImage == Images.Off) && HoolieUI.OffWithProblem())
                {
                    buttonImage = Images.Warning;
                }
                currentButtonIndex = buttonImage;
            }

            /// <summary>
            /// Icons share the Images order, so the enum value indexes trayIcons directly.
            /// </summary>
            internal static void SetTrayIcon(HoolieUI.HoolieUIResources.Images iconImage)
            {
                if ((iconImage == Images.Off) && HoolieUI.OffWithProblem())
                {
                    iconImage = Images.Warning;
                }
                if (HoolieUI.trayIcon != null)
                {
                    HoolieUI.trayIcon.Icon = trayIcons[(int)iconImage];
                }
            }

            internal static void SetTrayIconText(string text)
            {
                HoolieUI.trayIcon.Text = text;
            }

            internal static Bitmap ButtonBitmap
            {
                get
                {
                    return micButtons[(int)currentButtonIndex];
                }
            }

            internal static Bitmap HoverButtonBitmap
            {
                get
                {
                    return micButtonsHover[(int)currentButtonIndex];
                }
            }

            internal static Bitmap PressedButtonBitmap
            {
                get
                {
                    return micButtonsPressed[(int)currentButtonIndex];
                }
            }

            /// <summary>
            /// The values are indexes into micButtons, micButtonsHover, micButtonsPressed and
            /// trayIcons; keep them in step with LoadBitmaps and LoadIcons.
            /// </summary>
            internal enum Images
            {
                Off = 0,
                On = 1,
                Sleeping = 2,
                Success = 3,
                Failure = 4,
                Warning = 5
            }
        }

        /// <summary>
        /// Fixed pixel layout of the bar in client coordinates, shared by painting and hit testing;
        /// after start, only the mode menu rectangles and the sawtooth arrays are writable.
        /// </summary>
        internal class HoolieUIShape
        {
            internal static readonly int BarsLeftBoundary;
            internal static readonly int BorderButtonHeight;
            internal static readonly int BorderButtonWidth;
            internal static readonly int BorderButtonY;
            internal static readonly int CloseButtonX;
            internal static readonly int LightWidth;
            internal static readonly int MeterDrawingWidth;
            internal static readonly int MeterHeight;
            internal static readonly int MeterLeftBoundary;
            internal static readonly int MeterTopBoundary;
            internal static readonly int MicButtonHeight;
            internal static readonly int MicButtonWidth;
            internal static readonly int MicButtonX;
            internal static readonly int MicButtonY;
            internal static readonly int MinButtonX;
            internal static readonly int NumAudioBarsInList;
            internal static readonly int NumSleepLights;
            internal static readonly int PinButtonX;
            internal static readonly Point ptMicButton;
            internal static readonly Rectangle RectCloseButton;
            internal static readonly Rectangle RectCorrectButton;
            internal static readonly Rectangle RectDeleteButton;
            internal static readonly Rectangle RectMeter;
            internal static readonly Rectangle RectMicButton;
            internal static readonly Rectangle RectMinButton;
            internal static readonly Rectangle RectModeButton;
            /// <summary>
            /// Writable because MeasureModeMenuRectangles sizes these and
            /// RepositionModeMenuRectangles moves them.
            /// </summary>
            internal static Rectangle RectModeMenuOff;
            internal static Rectangle RectModeMenuOn;
            internal static Rectangle RectModeMenuSeparatorLeft;
            internal static Rectangle RectModeMenuSeparatorRight;
            internal static Rectangle RectModeMenuSleep;
            internal static Rectangle RectModeSwitchMenuClosed;
            internal static Rectangle RectModeSwitchMenuOpen;
            internal static readonly Rectangle RectPinButton;
            internal static readonly Rectangle RectSleepBars;
            internal static readonly Rectangle RectSpinner;
            internal static readonly Rectangle RectText;
            internal static Point[] SawtoothEndPoints;
            internal static Point[] SawtoothStartPoints;
            internal static readonly int SleepBarsDrawingWidth;
            internal static readonly int SleepBarsLeftBoundary;
            internal static readonly int SleepBarsRectHeight;
            internal static readonly int SleepBarsTopY;
            internal static readonly int TextHeight;
            internal static readonly int VolumeBarHeight;

            /// <summary>
            /// The layout of the 334 x 76 bar: the mic button in the left round end with the spinner
            /// ring around it; the text with "Correct it" and "Delete it" under it in the middle;
            /// pin, min and close along the top right, the mode text and mode button under them, and
            /// the meter or the sleep lights under those. The mode menu rectangles get their sizes
            /// from MeasureModeMenuRectangles.
            /// </summary>
            static HoolieUIShape()
            {
                MicButtonX = 7;
                MicButtonY = 8;
                MicButtonWidth = 60;
                MicButtonHeight = 60;
                ptMicButton = new Point(MicButtonX, MicButtonY);
                RectMicButton = new Rectangle(MicButtonX, MicButtonY, MicButtonWidth, MicButtonHeight);
                // Three pixels larger than the mic button on each side, so the spinner ring
                // circles it.
                RectSpinner = new Rectangle(MicButtonX - 3, MicButtonY - 3, MicButtonWidth + 6, MicButtonHeight + 6);
                TextHeight = 42;
                RectText = new Rectangle(76, 6, 120, TextHeight);
                RectCorrectButton = new Rectangle(76, 52, 58, 16);
                RectDeleteButton = new Rectangle(138, 52, 58, 16);
                BorderButtonY = 10;
                BorderButtonWidth = 16;
                BorderButtonHeight = 14;
                PinButtonX = 250;
                MinButtonX = 272;
                CloseButtonX = 294;
                RectPinButton = new Rectangle(PinButtonX, BorderButtonY, BorderButtonWidth, BorderButtonHeight);
                RectMinButton = new Rectangle(MinButtonX, BorderButtonY, BorderButtonWidth, BorderButtonHeight);
                RectCloseButton = new Rectangle(CloseButtonX, BorderButtonY, BorderButtonWidth, BorderButtonHeight);
                RectModeSwitchMenuOpen = new Rectangle(200, 28, 102, 18);
                RectModeSwitchMenuClosed = new Rectangle(262, 28, 40, 18);
                // Zero widths until MeasureModeMenuRectangles sizes them.
                RectModeMenuOn = RectModeMenuOff = RectModeMenuSleep = new Rectangle(200, 28, 0, 18);
                RectModeMenuSeparatorLeft = RectModeMenuSeparatorRight = new Rectangle(200, 28, 0, 18);
                RectModeButton = new Rectangle(304, 30, 14, 14);
                NumAudioBarsInList = 16;
                MeterLeftBoundary = 206;
                MeterTopBoundary = 50;
                MeterHeight = 18;
                // 16 × 5 − 1 = 79 pixels.
                MeterDrawingWidth = (NumAudioBarsInList * 5) - 1;
                VolumeBarHeight = MeterHeight;
                BarsLeftBoundary = MeterLeftBoundary;
                RectMeter = new Rectangle(MeterLeftBoundary, MeterTopBoundary, MeterDrawingWidth, MeterHeight);
                NumSleepLights = 5;
                LightWidth = 12;
                SleepBarsLeftBoundary = MeterLeftBoundary;
                SleepBarsTopY = 54;
                SleepBarsDrawingWidth = 80;
                SleepBarsRectHeight = 10;
                RectSleepBars = new Rectangle(SleepBarsLeftBoundary, SleepBarsTopY, SleepBarsDrawingWidth, SleepBarsRectHeight);
                // One line for each ArrowOrientation: TopLeft, TopRight, BottomLeft, BottomRight,
                // CenterLeft, CenterRight.
                SawtoothStartPoints = new Point[] { new Point(40, 4), new Point(294, 4), new Point(40, 72), new Point(294, 72), new Point(3, 28), new Point(331, 28) };
                SawtoothEndPoints = new Point[] { new Point(60, 4), new Point(274, 4), new Point(60, 72), new Point(274, 72), new Point(3, 48), new Point(331, 48) };
            }

            /// <summary>
            /// Sizes the form to the background bitmap and clips the window to a region made of the
            /// body rectangle and two ellipses for the round ends; Winding fill keeps the overlaps
            /// inside. Nothing outside the region is drawn or receives clicks.
            /// </summary>
            internal static void SetWindowShape()
            {
                HoolieUI.Instance.BackgroundImage = HoolieUI.HoolieUIResources.CigarBitmap;
                HoolieUI.Instance.Size = new Size(HoolieUI.Instance.BackgroundImage.Width, HoolieUI.Instance.BackgroundImage.Height);
                Rectangle rectBody = new Rectangle(36, 1, 266, 75);
                Rectangle rectLeftEnd = new Rectangle(0, 0, 74, 75);
                Rectangle rectRightEnd = new Rectangle(260, 1, 74, 74);
                GraphicsPath path = new GraphicsPath(FillMode.Winding);
                path.StartFigure();
                path.AddRectangle(rectBody);
                path.CloseFigure();
                path.StartFigure();
                path.AddArc(rectLeftEnd, 0f, 360f);
                path.CloseFigure();
                path.StartFigure();
                path.AddArc(rectRightEnd, 0f, 360f);
                path.CloseFigure();
                HoolieUI.Instance.Region = new Region(path);
            }
        }

        /// <summary>
        /// Listens to the system recognizer and drives the UI stage: audio content changes move it
        /// between WaitingForCommand, MidUtterance and Processing, results move it to Recognition,
        /// and two timers bring it back to WaitingForCommand.
        /// </summary>
        internal class UISpeech
        {
            /// <summary>
            /// How long a recognition result stays on screen, in milliseconds, before the stage
            /// returns to waiting.
            /// </summary>
            private const int cRecoTimerInterval = 1500;
            /// <summary>
            /// Silence in milliseconds before a mid-utterance or processing stage returns to
            /// waiting.
            /// </summary>
            private const int cSilenceTimerInterval = 1000;
            private const AudioContent cContentStopped = AudioContent.Stopped;
            private const AudioContent cContentSilence = AudioContent.Silence;
            private const AudioContent cContentNoise = AudioContent.Noise;
            private const AudioContent cContentSpeech = AudioContent.Speech;
            private const ResultType cResultRecognized = ResultType.Recognized;
            private const ResultType cResultFalseRecognition = ResultType.FalseRecognition;
            private const ResultType cResultRejected = ResultType.Rejected;
            private const ResultType cResultRecognizedOther = ResultType.RecognizedOther;
            /// <summary>
            /// Set by speech and cleared when audio stops; only silence after real speech, not
            /// after noise, moves MidUtterance to Processing.
            /// </summary>
            private bool bReceivedSpeech;
            private bool isIdle;
            private AudioContent lastAudioState;
            private Timer recoTimer;
            /// <summary>
            /// Checked by RecoTimerComplete, so a tick with the flag cleared changes nothing.
            /// </summary>
            private bool recoTimerIsActive;
            private Timer silenceTimer;
            private bool silenceTimerIsActive;
            private SystemRecognizer sysReco;

            /// <summary>
            /// When Common.GetRecognizer returns null, no handlers are attached and nothing here
            /// moves the stage.
            /// </summary>
            internal UISpeech()
            {
                this.isIdle = true;
                HoolieUI.isSpinnerActive = false;
                this.recoTimer = new Timer();
                this.recoTimer.Interval = cRecoTimerInterval;
                this.recoTimer.Tick += new EventHandler(this.RecoTimerComplete);
                this.silenceTimer = new Timer();
                this.silenceTimer.Interval = cSilenceTimerInterval;
                this.silenceTimer.Tick += new EventHandler(this.SilenceTimerComplete);
                this.sysReco = Common.GetRecognizer();
                this.SetupRecognizerEventHandlers();
                AudioMeter.Initialize();
            }

            /// <summary>
            /// Ignores a repeat of the last content. Silence and stop mark idle and hide the meter,
            /// noise shows the meter but stays idle, and speech marks busy and starts the meter
            /// from its first bar.
            /// </summary>
            internal void AudioContentChanged(object sender, AudioContentChangedEventArgs e)
            {
                if (this.lastAudioState == e.Content)
                {
                    return;
                }
                switch (e.Content)
                {
                    case cContentStopped:
                    case cContentSilence:
                        this.isIdle = true;
                        AudioMeter.Show(false);
                        break;

                    case cContentNoise:
                        this.isIdle = true;
                        AudioMeter.Show(true);
                        break;

                    case cContentSpeech:
                        this.isIdle = false;
                        AudioMeter.SetFirstBar();
                        AudioMeter.Show(true);
                        break;
                }
                this.UpdateDisplayStage(e.Content);
                this.lastAudioState = e.Content;
            }

            /// <summary>
            /// Shared start of both result paths: stops the silence timer, shows Recognition,
            /// resets the meter and starts the 1.5-second display timer.
            /// </summary>
            private void HandleRecognitionCase()
            {
                this.StopSilenceTimer();
                HoolieUI.CurRecoStage = HoolieUI.RecoStage.Recognition;
                this.isIdle = true;
                AudioMeter.Reset();
                this.StartPostRecoTimer();
            }

            /// <summary>
            /// Shows the rejected text as a failure, with the Failure images and sound.
            /// </summary>
            internal void NoRecognitionHandler(object sender, RecognitionEventArgs e)
            {
                this.HandleRecognitionCase();
                TextFeedback.WakeUpRecognition(e.Result.Text, TextFeedback.RecognitionType.Failure);
                HoolieUI.HoolieUIResources.SetTrayIcon(HoolieUI.HoolieUIResources.Images.Failure);
                HoolieUI.HoolieUIResources.SetButtonImage(HoolieUI.HoolieUIResources.Images.Failure);
                AudioFeedback.PlaySoundEvent(AudioFeedback.SoundType.NoRecognition);
            }

            internal void RecognitionHandler(object sender, RecognitionEventArgs e)
            {
                this.HandleRecognitionCase();
                TextFeedback.WakeUpRecognition(e.Result.Text, TextFeedback.RecognitionType.Success);
                HoolieUI.HoolieUIResources.SetTrayIcon(HoolieUI.HoolieUIResources.Images.Success);
                HoolieUI.HoolieUIResources.SetButtonImage(HoolieUI.HoolieUIResources.Images.Success);
                AudioFeedback.PlaySoundEvent(AudioFeedback.SoundType.Recognition);
            }

            internal void RecognizeProgressChanged(object sender, RecognizeProgressChangedEventArgs e)
            {
                if (HoolieUI.CurRecoState == HoolieUI.RecoState.On)
                {
                    AudioMeter.UpdateAudioLevel(e.AudioLevel);
                }
            }

            /// <summary>
            /// After 1.5 s, returns a Recognition or Processing stage to waiting and restores the
            /// plain state images over Success or Failure.
            /// </summary>
            private void RecoTimerComplete(object obj, EventArgs ea)
            {
                this.recoTimer.Stop();
                if (this.recoTimerIsActive)
                {
                    this.recoTimerIsActive = false;
                    if ((HoolieUI.CurRecoStage == HoolieUI.RecoStage.Recognition) || (HoolieUI.CurRecoStage == HoolieUI.RecoStage.Processing))
                    {
                        HoolieUI.CurRecoStage = HoolieUI.RecoStage.WaitingForCommand;
                    }
                    HoolieUI.HoolieUIRecoState.SetStateImages();
                }
            }

            private void SetupRecognizerEventHandlers()
            {
                if (this.sysReco != null)
                {
                    this.sysReco.RecognitionAll += new RecognitionEventHandler(this.SystemwideRecognition);
                    this.sysReco.AudioContentChanged += new AudioContentChangedEventHandler(this.AudioContentChanged);
                    this.sysReco.RecognizeProgressChanged += new RecognizeProgressChangedEventHandler(this.RecognizeProgressChanged);
                }
            }

            private void SilenceTimerComplete(object obj, EventArgs ea)
            {
                if (this.silenceTimerIsActive)
                {
                    this.silenceTimerIsActive = false;
                    this.silenceTimer.Stop();
                    if ((HoolieUI.CurRecoStage == HoolieUI.RecoStage.MidUtterance) || (HoolieUI.CurRecoStage == HoolieUI.RecoStage.Processing))
                    {
                        HoolieUI.CurRecoStage = HoolieUI.RecoStage.WaitingForCommand;
                    }
                }
            }

            /// <summary>
            /// Restarting means a new result gets the full 1.5 s even when an earlier one was still
            /// showing.
            /// </summary>
            private void StartPostRecoTimer()
            {
                if (this.recoTimerIsActive)
                {
                    this.recoTimer.Stop();
                }
                this.recoTimerIsActive = true;
                this.recoTimer.Start();
            }

            /// <summary>
            /// Restarts the 1-second countdown from zero.
            /// </summary>
            private void StartSilenceTimer()
            {
                this.StopSilenceTimer();
                this.silenceTimer.Start();
                this.silenceTimerIsActive = true;
            }

            /// <summary>
            /// Stopping an active silence timer also queues a spinner stop.
            /// </summary>
            private void StopSilenceTimer()
            {
                if (this.silenceTimerIsActive)
                {
                    this.silenceTimerIsActive = false;
                    this.silenceTimer.Stop();
                    HoolieUI.StopProcessingSpinner();
                }
            }

            /// <summary>
            /// Recognized and RecognizedOther count as success, Rejected and FalseRecognition as
            /// failure; other result types change nothing.
            /// </summary>
            internal void SystemwideRecognition(object sender, RecognitionEventArgs e)
            {
                if ((e.ResultType == cResultRecognized) || (e.ResultType == cResultRecognizedOther))
                {
                    this.RecognitionHandler(sender, e);
                }
                else if ((e.ResultType == cResultRejected) || (e.ResultType == cResultFalseRecognition))
                {
                    this.NoRecognitionHandler(sender, e);
                }
            }

            /// <summary>
            /// Skipped while the meter sleeps. Every change stops the silence timer first; silence
            /// restarts it and, after real speech, moves MidUtterance to Processing, which starts
            /// the spinner.
            /// </summary>
            private void UpdateDisplayStage(AudioContent content)
            {
                if (AudioMeter.IsSleeping)
                {
                    return;
                }
                this.StopSilenceTimer();
                switch (content)
                {
                    case cContentStopped:
                        this.bReceivedSpeech = false;
                        HoolieUI.CurRecoStage = HoolieUI.RecoStage.WaitingForCommand;
                        break;

                    case cContentSilence:
                        this.StartSilenceTimer();
                        if (this.bReceivedSpeech && (HoolieUI.CurRecoStage == HoolieUI.RecoStage.MidUtterance))
                        {
                            HoolieUI.CurRecoStage = HoolieUI.RecoStage.Processing;
                        }
                        break;

                    case cContentNoise:
                        HoolieUI.CurRecoStage = HoolieUI.RecoStage.MidUtterance;
                        break;

                    case cContentSpeech:
                        this.bReceivedSpeech = true;
                        HoolieUI.CurRecoStage = HoolieUI.RecoStage.MidUtterance;
                        break;
                }
            }

            internal bool IsIdle
            {
                get
                {
                    return this.isIdle;
                }
            }
        }

        /// <summary>
        /// OnPaintBackground casts the value to an index into the sawtooth arrays, so each member
        /// needs a matching point in both.
        /// </summary>
        private enum ArrowOrientation
        {
            TopLeft = 0,
            TopRight = 1,
            BottomLeft = 2,
            BottomRight = 3,
            CenterLeft = 4,
            CenterRight = 5
        }

        /// <summary>
        /// The order of one utterance: WaitingForCommand, MidUtterance while audio comes in,
        /// Processing after silence, Recognition once a result arrives.
        /// </summary>
        internal enum RecoStage
        {
            WaitingForCommand = 0,
            MidUtterance = 1,
            Processing = 2,
            Recognition = 3
        }

        /// <summary>
        /// Member names appear in the tray tooltip through ToString in UpdateUIState.
        /// </summary>
        internal enum RecoState
        {
            On = 0,
            Off = 1,
            Sleeping = 2
        }
    }
}

/*
 * Shows one comment on a WPF canvas and removes it when its time is up. Bullet first checks the
 * comment against the NG filter rules and returns a negative code if it is rejected. Otherwise it
 * stacks a text label, a contrasting shadow label and an optional border label in a container
 * canvas, then either scrolls the container right to left with a storyboard or places it at a
 * fixed spot with a tick timer. The labels, container, mode and fontScale built by Bullet are
 * shared with the resize, pause, click and timer handlers. Cleanup runs when the scroll or the
 * timer ends; it detaches the handlers and reports the comment's id for NG if it was clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Markup;

namespace Cometan2
{
    /// <summary>
    /// Each instance is set up by one Bullet call, which attaches the handlers that Cleanup later
    /// detaches.
    /// </summary>
    public class Bulletin
    {
        private MainWindow main;
        private CommentData commentData;
        private DispatcherTimer fixedTimer;
        private DoubleAnimation scrollAnimation;
        private Storyboard scrollStoryboard;
        private Grid backGrid;
        private Label textLabel;
        private Label shadowLabel;
        private Label borderLabel;
        private Canvas container;
        private SolidColorBrush foreBrush;
        private Canvas commentCanvas;
        private CheckBox pauseCheck;
        /// <summary>
        /// 0 means the comment scrolls with scrollStoryboard, 1 means it stays fixed and fixedTimer
        /// runs; set in Bullet from its blt argument.
        /// </summary>
        private int mode;
        /// <summary>
        /// Counts only the timer ticks that arrive while the pause box is unchecked.
        /// </summary>
        private int tickCount;
        /// <summary>
        /// In scroll mode a value above 0 shifts the row down by half a lane; in fixed mode 1 to 8
        /// pick a stacking offset and other values keep the base spot.
        /// </summary>
        private int position;
        /// <summary>
        /// Toggled by clicks; read only in Cleanup, so the NG entry is added when the comment
        /// leaves the screen, not when it is clicked.
        /// </summary>
        private bool markedNG;

        /// <summary>
        /// Copies content and font settings from textLabel, so textLabel must be fully set up
        /// first; foreground and margin are left for the caller.
        /// </summary>
        private void CopyLabelStyle(Label label)
        {
            label.Content = this.textLabel.Content;
            label.FontFamily = this.textLabel.FontFamily;
            label.FontSize = this.textLabel.FontSize;
            label.FontStyle = this.textLabel.FontStyle;
            label.FontWeight = this.textLabel.FontWeight;
        }

        /// <summary>
        /// Uses the shadow's contrasting colour and shifts one unit up and left, opposite to the
        /// shadow's down-right offset, so together they outline the text.
        /// </summary>
        private void CreateBorderLabel()
        {
            this.borderLabel = new Label();
            this.borderLabel.Foreground = this.shadowLabel.Foreground;
            this.CopyLabelStyle(this.borderLabel);
            this.borderLabel.Margin = new Thickness(-1.0, -1.0, 0.0, 0.0);
        }

        /// <summary>
        /// Font size is always canvas height / 1000 * fontScale; Bullet sets it, fixed mode may
        /// shrink it, and resizes reuse it.
        /// </summary>
        private double fontScale = 100.0;
        /// <summary>
        /// Only stores references; nothing is drawn until Bullet runs.
        /// </summary>
        public Bulletin(MainWindow m, CommentData refcd, Canvas refcan, CheckBox refchk)
        {
            this.main = m;
            pauseCheck = refchk;
            this.commentData = refcd;
            this.commentCanvas = refcan;
        }

        /// <summary>
        /// Only scrolling comments react here; fixed comments pause by having their ticks skipped
        /// in FixedTimer_Tick.
        /// </summary>
        private void PauseCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.mode == 0 && this.scrollStoryboard != null)
            {
                this.scrollStoryboard.Resume();
            }
        }

        private void PauseCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (this.mode == 0 && this.scrollStoryboard != null)
            {
                this.scrollStoryboard.Pause();
            }
        }

        /// <summary>
        /// Ticks that arrive while paused are not counted, so pausing lengthens a fixed comment's
        /// time on screen.
        /// </summary>
        private void FixedTimer_Tick(object sender, object e)
        {
            if (pauseCheck.IsChecked.Value)
            {
                return;
            }
            this.tickCount++;
            // Cleanup runs on the 10th counted tick, so the comment stays up for about ten
            // GetFixedInterval periods.
            if (this.tickCount <= 9)
            {
                return;
            }
            this.fixedTimer.Stop();
            this.Cleanup();
        }

        /// <summary>
        /// Nulling the fields makes the null checks in the resize and click handlers ignore any
        /// late events after removal.
        /// </summary>
        private void Cleanup()
        {
            if (this.container != null)
            {
                this.commentCanvas.Children.Remove(this.container);
            }
            this.commentCanvas.SizeChanged -= new SizeChangedEventHandler(this.CommentCanvas_SizeChanged);
            this.pauseCheck.Checked -= new RoutedEventHandler(this.PauseCheck_Checked);
            this.pauseCheck.Unchecked -= new RoutedEventHandler(this.PauseCheck_Unchecked);
            this.textLabel = null;
            this.shadowLabel = null;
            this.borderLabel = null;
            this.backGrid = null;
            this.container = null;
            this.foreBrush = null;
            this.scrollAnimation = null;
            this.scrollStoryboard = null;
            this.fixedTimer = null;
            // A comment that was clicked twice is unmarked again by then and is not reported.
            if (this.markedNG)
            {
                if (!string.IsNullOrWhiteSpace(this.commentData.id))
                {
                    this.main.AddNG(this.commentData.id);
                }
            }
        }

        /// <summary>
        /// Returns true if text has count or more equal characters in a row. For "aaab" and count
        /// 3, i=0 finds 'a' at j=1 (run 2) and j=2 (run 3), so it returns true. The length test is
        /// checked only after a second equal character, so a count of 1 or less behaves like 2.
        /// </summary>
        private static bool HasRepeatedRun(string text, int count)
        {
            if (text.Length < count)
            {
                return false;
            }
            int i = 0;
            while (i < text.Length - 1)
            {
                char chr = text[i];
                int runLength = 1;
                int j = i + 1;
                while (j < text.Length && chr == text[j])
                {
                    runLength++;
                    if (runLength >= count)
                    {
                        return true;
                    }
                    j++;
                }
                // Jumping to j skips the rest of the run just measured, so each character is
                // visited once.
                i = j;
            }
            return false;
        }

        /// <summary>
        /// Returns milliseconds. From speed 5 up it is (28 - speed) * 250, so speed 5 gives 5750.
        /// Below 5 it is (38 - 3 * speed) * 250, so speed 0 gives 9500 and speed 4 gives 6500.
        /// Higher speeds give shorter scrolls.
        /// </summary>
        private double GetScrollDuration()
        {
            double baseValue = 28.0;
            double speed = this.main.status.telop_speed;
            if (speed < 5.0)
            {
                baseValue = 38.0 - 2.0 * speed;
            }
            return (baseValue - speed) * 250.0;
        }

        /// <summary>
        /// Uses the same base as GetScrollDuration but scales it by 17 / speed_ratio. At speed 0
        /// and ratio 1 this is 38 * 17 = 646 ms per tick, or about 6.5 s over the ten ticks
        /// FixedTimer_Tick waits for.
        /// </summary>
        private double GetFixedInterval()
        {
            double baseValue = 28.0;
            double speed = this.main.status.telop_speed;
            if (speed < 5.0)
            {
                baseValue = 38.0 - 2.0 * speed;
            }
            return (baseValue - speed) * (17.0 / this.main.speed_ratio);
        }

        /// <summary>
        /// Returns 1 once the comment is shown. It returns a negative code for the first filter
        /// that rejects it: -2 length, -3 repeated characters, -4 shared NG count, -5 NG id, -8
        /// score, -9 comment NG count, -6 NG word, -7 NG command. row and max_row pick the lane for
        /// scrolling, and blt picks scrolling over fixed.
        /// </summary>
        public int Bullet(int row, int max_row, int Pos, bool Post, bool blt)
        {
            bool forceSmall = false;
            bool disable = this.main.status.NG_disable;
            // When Post is true or NG_disable is set, all filters are skipped, and so is the
            // forced small size.
            if (!Post && !disable)
            {
                // NG_length is an inclusive limit, so a value of 0 would reject every filtered
                // comment.
                if (this.commentData.comment.Length >= this.main.status.NG_length)
                {
                    return -2;
                }
                if (Bulletin.HasRepeatedRun(this.commentData.comment, this.main.status.NG_same))
                {
                    return -3;
                }
                if (!string.IsNullOrWhiteSpace(this.commentData.id))
                {
                    // A shareNG count is checked only when NG_share is positive; 0 turns the check
                    // off.
                    if (this.main.status.NG_share > 0 && this.main.shareNG != null && this.main.shareNG.ContainsKey(this.commentData.id) && this.main.shareNG[this.commentData.id] >= this.main.status.NG_share)
                    {
                        return -4;
                    }
                    if (this.main.ngid.Contains(this.commentData.id))
                    {
                        return -5;
                    }
                }
                // The score filter is active only for a negative NG_nicoScore, and it drops scores
                // at or below that value.
                if (this.commentData.score <= this.main.status.NG_nicoScore && this.main.status.NG_nicoScore < 0)
                {
                    return -8;
                }
                // NG_shareComm of 0 turns this check off.
                if (this.commentData.ng >= this.main.status.NG_shareComm && this.main.status.NG_shareComm > 0)
                {
                    return -9;
                }
                if (NGWord.IsNG(this.commentData.comment, this.main.ngword.words, this.main.ngword.regexs))
                {
                    return -6;
                }
                // A blank command skips the command check entirely.
                if (!string.IsNullOrWhiteSpace(this.commentData.command) && NGCommand.IsNG(this.commentData.command, this.main.ngopt.command, this.main.ngopt.regexs))
                {
                    return -7;
                }
                // Long comments below NG_length are not dropped but are drawn at the small size
                // ratio.
                forceSmall = this.commentData.comment.Length >= this.main.status.NG_mini;
            }
            this.position = Pos;
            if (blt)
            {
                this.mode = 0;
            }
            else
            {
                this.mode = 1;
            }

            // The canvas's current render size sets the starting geometry; later size changes are
            // handled by CommentCanvas_SizeChanged.
            double canvasWidth = this.commentCanvas.RenderSize.Width;
            double height = this.commentCanvas.RenderSize.Height;
            double sizeRatio = 0.0;
            // Size 1 uses the big ratio, size 2 the small ratio, and any other value 1.0.
            if (this.commentData.size == 1)
            {
                sizeRatio = this.main.status.telop_ratio_big;
            }
            else if (this.commentData.size != 2)
            {
                sizeRatio = 1.0;
            }
            else
            {
                sizeRatio = this.main.status.telop_ratio_small;
            }
            if (forceSmall)
            {
                sizeRatio = this.main.status.telop_ratio_small;
            }
            // With telop_size 8 and ratio 1.0, fontScale is 5 * 10 = 50, and on a 720-high canvas
            // the font size is 720 / 1000 * 50 = 36, clamped to at least 1.
            this.fontScale = 5.0 * ((this.main.status.telop_size + 2.0) * sizeRatio);
            this.textLabel = new Label();
            // A Label treats the first underscore as an access-key marker; this leading one takes
            // that role, so underscores inside the comment show as typed.
            this.textLabel.Content = "_\u0008" + this.commentData.comment;
            this.textLabel.FontFamily = new FontFamily(Bulletin.GetFontName(this.main.status.FontName));
            this.textLabel.FontWeight = (this.main.status.telop_Bold ? FontWeights.Bold : FontWeights.Normal);
            this.textLabel.FontStyle = (this.main.status.IsItalic ? FontStyles.Italic : FontStyles.Normal);
            double fontSize = height / 1000.0 * this.fontScale;
            fontSize = (fontSize < 1 ? 1 : fontSize);
            this.textLabel.FontSize = fontSize;
            this.shadowLabel = new Label();
            this.CopyLabelStyle(this.shadowLabel);
            Color color = new Color();
            // The comment's own RGB is used if present; otherwise the palette entry chosen by
            // telop_Color gives R, G and B from its first three bytes.
            if (this.commentData.IsColor)
            {
                color.A = 255;
                color.R = this.commentData.r;
                color.G = this.commentData.g;
                color.B = this.commentData.b;
            }
            else
            {
                byte[] fGC = this.main.brsh.ForeColors[this.main.status.telop_Color];
                color.A = 255;
                color.R = fGC[0];
                color.G = fGC[1];
                color.B = fGC[2];
            }
            this.foreBrush = new SolidColorBrush(color);
            this.textLabel.Foreground = this.foreBrush;
            Color color1 = new Color();
            // Dark text (all three channels below 96) gets a white shadow, anything else a black
            // one. For example (80,80,200) gets black because blue is 200.
            if (color.R < 96 && color.G < 96 && color.B < 96)
            {
                color1.A = 255;
                color1.R = 255;
                color1.G = 255;
                color1.B = 255;
            }
            else
            {
                color1.A = 255;
                color1.R = 0;
                color1.G = 0;
                color1.B = 0;
            }
            this.shadowLabel.Foreground = new SolidColorBrush(color1);
            // The shadow offset grows with font size; see GetShadowOffset.
            int shadowOffset = this.GetShadowOffset(this.textLabel.FontSize);
            this.shadowLabel.Margin = new Thickness(shadowOffset, shadowOffset, 0.0, 0.0);
            this.container = new Canvas();
            // telop_opacity is a percentage, so 80 gives an opacity of 0.8.
            this.container.Opacity = this.main.status.telop_opacity / 100.0;
            // The user's own posts always get a grid with a faint red background (alpha 60),
            // whatever IsBackGround says.
            if (Post)
            {
                this.backGrid = new Grid();
                Color color2 = new Color();
                color2.A = 60;
                color2.R = 255;
                color2.G = 0;
                color2.B = 0;
                this.backGrid.Background = new SolidColorBrush(color2);
                this.backGrid.Children.Add(this.textLabel);
                this.backGrid.Children.Add(this.shadowLabel);
                if (this.main.status.IsFontBorder)
                {
                    this.CreateBorderLabel();
                    this.backGrid.Children.Add(this.borderLabel);
                }
                this.container.Children.Add(this.backGrid);
            }
            else if (!this.main.status.IsBackGround)
            {
                this.container.Children.Add(this.textLabel);
                this.container.Children.Add(this.shadowLabel);
                if (this.main.status.IsFontBorder)
                {
                    this.CreateBorderLabel();
                    this.container.Children.Add(this.borderLabel);
                }
            }
            else
            {
                // In background mode the fill is a faint (alpha 45) colour that contrasts with the
                // text, chosen by the same dark test as the shadow.
                this.backGrid = new Grid();
                Color color3 = new Color();
                if (color.R < 96 && color.G < 96 && color.B < 96)
                {
                    color3.A = 45;
                    color3.R = 255;
                    color3.G = 255;
                    color3.B = 255;
                }
                else
                {
                    color3.A = 45;
                    color3.R = 0;
                    color3.G = 0;
                    color3.B = 0;
                }
                this.backGrid.Background = new SolidColorBrush(color3);
                this.backGrid.Children.Add(this.textLabel);
                this.backGrid.Children.Add(this.shadowLabel);
                if (this.main.status.IsFontBorder)
                {
                    this.CreateBorderLabel();
                    this.backGrid.Children.Add(this.borderLabel);
                }
                this.container.Children.Add(this.backGrid);
            }
            // The shadow and border are added after the text and would otherwise draw over it;
            // z-index 2 keeps the text on top within its panel.
            Panel.SetZIndex(this.textLabel, 2);
            this.commentCanvas.Children.Add(this.container);
            // Forces a layout pass so ActualWidth and ActualHeight are measured now; the scroll
            // end point and the fixed placement below depend on them.
            this.container.UpdateLayout();
            double actualWidth = this.textLabel.ActualWidth;
            double actualHeight = this.textLabel.ActualHeight;
            // These handlers are detached in Cleanup.
            this.commentCanvas.SizeChanged += new SizeChangedEventHandler(this.CommentCanvas_SizeChanged);
            this.container.MouseLeftButtonDown += new MouseButtonEventHandler(this.Container_MouseLeftButtonDown);
            this.pauseCheck.Checked += new RoutedEventHandler(this.PauseCheck_Checked);
            this.pauseCheck.Unchecked += new RoutedEventHandler(this.PauseCheck_Unchecked);
            if (this.mode == 0)
            {
                // Starts at the right edge, or at 90% of the width for the user's own posts, and
                // ends at minus the text width so the text fully leaves the left side.
                double startLeft = (Post ? canvasWidth * 0.9 : canvasWidth);
                this.scrollAnimation = new DoubleAnimation();
                this.scrollAnimation.From = new double?(startLeft);
                this.scrollAnimation.To = new double?(-actualWidth);
                this.scrollAnimation.Duration = new TimeSpan(0, 0, 0, 0, (int)this.GetScrollDuration());
                // The height is split into max_row + 0.5 lanes. With height 720, max_row 11 and
                // row 3, the top is 720 * 3 / 11.5 ≈ 187.8, plus a half lane of about 31.3 when
                // position is above 0.
                double rowTop = height * ((double)row / ((double)max_row + 0.5));
                double halfRow = height * (0.5 / ((double)max_row + 0.5));
                halfRow = (this.position <= 0 ? 0 : halfRow);
                Canvas.SetTop(this.container, rowTop + halfRow);
                this.scrollStoryboard = new Storyboard();
                this.scrollStoryboard.Completed += new EventHandler(this.ScrollStoryboard_Completed);
                Storyboard.SetTarget(this.scrollAnimation, this.container);
                Storyboard.SetTargetProperty(this.scrollAnimation, new PropertyPath(Canvas.LeftProperty));
                this.scrollStoryboard.Children.Add(this.scrollAnimation);
                // If the pause box is already checked, the new comment is started and then paused
                // at once.
                this.scrollStoryboard.Begin();
                if (pauseCheck.IsChecked.Value)
                {
                    this.scrollStoryboard.Pause();
                }
                return 1;
            }
            // Z-index 1 puts fixed comments above scrolling ones, which keep the default 0.
            Panel.SetZIndex(this.container, 1);
            // The timer is created here but started only after the comment is placed, at the end.
            this.fixedTimer = new DispatcherTimer();
            this.fixedTimer.Interval = new TimeSpan(0, 0, 0, 0, (int)this.GetFixedInterval());
            this.tickCount = 0;
            this.fixedTimer.Tick += new EventHandler(this.FixedTimer_Tick);
            double single5 = 0.0;
            // Fixed text wider than the canvas is shrunk in proportion. For example, width 1600 on
            // a 1280 canvas multiplies fontScale by 0.8. The new fontScale is kept, so later
            // resizes use the reduced size.
            if (actualWidth > canvasWidth)
            {
                this.fontScale = this.fontScale * (canvasWidth / actualWidth);
                fontSize = height / 1000.0 * this.fontScale;
                fontSize = (fontSize < 1 ? 1 : fontSize);
                this.textLabel.FontSize = fontSize;
                this.shadowLabel.FontSize = fontSize;
                if (this.borderLabel != null)
                {
                    this.borderLabel.FontSize = fontSize;
                }
                shadowOffset = this.GetShadowOffset(this.textLabel.FontSize);
                this.shadowLabel.Margin = new Thickness(shadowOffset, shadowOffset, 0.0, 0.0);
                this.container.UpdateLayout();
                actualWidth = this.textLabel.ActualWidth;
                actualHeight = this.textLabel.ActualHeight;
            }
            // yoko_pos 1 puts the comment at the left, 2 at the right, and anything else in the
            // centre.
            if (this.commentData.yoko_pos == 1)
            {
                single5 = 0.0;
            }
            else if (this.commentData.yoko_pos != 2)
            {
                single5 = (canvasWidth - actualWidth) * 0.5;
            }
            else
            {
                single5 = canvasWidth - actualWidth;
            }
            Canvas.SetLeft(this.container, single5);
            // Top placement starts 0.7 text heights down. Position 1 moves it to the very top, and
            // positions 2 to 8 move it down by growing multiples from 0.7 to 3.7.
            if (this.commentData.tate_pos == 1)
            {
                single5 = actualHeight * 0.7;
                switch (this.position)
                {
                    case 1:
                        {
                            single5 = single5 - actualHeight * 0.7;
                            break;
                        }
                    case 2:
                        {
                            single5 = single5 + actualHeight * 0.7;
                            break;
                        }
                    case 3:
                        {
                            single5 = single5 + actualHeight * 1.2;
                            break;
                        }
                    case 4:
                        {
                            single5 = single5 + actualHeight * 1.7;
                            break;
                        }
                    case 5:
                        {
                            single5 = single5 + actualHeight * 2.2;
                            break;
                        }
                    case 6:
                        {
                            single5 = single5 + actualHeight * 2.7;
                            break;
                        }
                    case 7:
                        {
                            single5 = single5 + actualHeight * 3.2;
                            break;
                        }
                    case 8:
                        {
                            single5 = single5 + actualHeight * 3.7;
                            break;
                        }
                }
            }
            else if (this.commentData.tate_pos != 2)
            {
                // Centre placement: odd positions move below the centred line and even ones above
                // it, with offsets growing 0.7, 1.2, 1.7 and 2.2 heights.
                single5 = (height - actualHeight) * 0.5;
                switch (this.position)
                {
                    case 1:
                        {
                            single5 = single5 + actualHeight * 0.7;
                            break;
                        }
                    case 2:
                        {
                            single5 = single5 - actualHeight * 0.7;
                            break;
                        }
                    case 3:
                        {
                            single5 = single5 + actualHeight * 1.2;
                            break;
                        }
                    case 4:
                        {
                            single5 = single5 - actualHeight * 1.2;
                            break;
                        }
                    case 5:
                        {
                            single5 = single5 + actualHeight * 1.7;
                            break;
                        }
                    case 6:
                        {
                            single5 = single5 - actualHeight * 1.7;
                            break;
                        }
                    case 7:
                        {
                            single5 = single5 + actualHeight * 2.2;
                            break;
                        }
                    case 8:
                        {
                            single5 = single5 - actualHeight * 2.2;
                            break;
                        }
                }
            }
            else
            {
                // Bottom placement starts 1.7 text heights above the bottom edge. Position 1 moves
                // it down 0.7, and 2 to 8 move it up. With height 720, text height 40 and position
                // 3, this gives 720 - 68 - 48 = 604.
                single5 = height - actualHeight * 1.7;
                switch (this.position)
                {
                    case 1:
                        {
                            single5 = single5 + actualHeight * 0.7;
                            break;
                        }
                    case 2:
                        {
                            single5 = single5 - actualHeight * 0.7;
                            break;
                        }
                    case 3:
                        {
                            single5 = single5 - actualHeight * 1.2;
                            break;
                        }
                    case 4:
                        {
                            single5 = single5 - actualHeight * 1.7;
                            break;
                        }
                    case 5:
                        {
                            single5 = single5 - actualHeight * 2.2;
                            break;
                        }
                    case 6:
                        {
                            single5 = single5 - actualHeight * 2.7;
                            break;
                        }
                    case 7:
                        {
                            single5 = single5 - actualHeight * 3.2;
                            break;
                        }
                    case 8:
                        {
                            single5 = single5 - actualHeight * 3.7;
                            break;
                        }
                }
            }
            Canvas.SetTop(this.container, single5);
            // Counting starts only now that the comment is placed.
            this.fixedTimer.Start();
            return 1;
        }

        /// <summary>
        /// A null or empty name falls back to Meiryo; a name made only of spaces is passed through
        /// unchanged.
        /// </summary>
        private static string GetFontName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "Meiryo";
            }
            return name;
        }

        /// <summary>
        /// Works only while NG_click is on and the comment is still shown. Each click flips the
        /// mark; gray text shows it is marked, and a second click restores the original brush.
        /// </summary>
        private void Container_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.container != null)
            {
                if (this.main.status.NG_click)
                {
                    this.markedNG = !this.markedNG;
                    if (this.markedNG)
                    {
                        this.textLabel.Foreground = new SolidColorBrush(Colors.Gray);
                    }
                    else
                    {
                        this.textLabel.Foreground = this.foreBrush;
                    }
                }
            }
        }

        /// <summary>
        /// Completion means the text has scrolled fully off the left edge.
        /// </summary>
        private void ScrollStoryboard_Completed(object sender, object e)
        {
            this.Cleanup();
        }

        /// <summary>
        /// Up to 16 the offset is 1; above 16 it is 2, above 33 it is 3, above 73 it is 4 and above
        /// 120 it is 5. Bold text subtracts 1 except at the smallest step. A non-bold 36 gives 2, a
        /// bold one 3.
        /// </summary>
        private int GetShadowOffset(double fontSize)
        {
            int num = 1;
            if (this.main.status.telop_Bold)
            {
                num = 0;
            }
            if (fontSize <= 120.0)
            {
                if (fontSize > 73.0)
                {
                    return 4 - num;
                }
                if (fontSize > 33.0)
                {
                    return 3 - num;
                }
                if (fontSize > 16.0)
                {
                    return 2 - num;
                }
                return 1;
            }
            return 5 - num;
        }

        private void CommentCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only a comment still on this canvas reacts, so removed instances ignore resizes.
            if (this.container != null && this.commentCanvas.Children.Contains(this.container))
            {
                double width = e.NewSize.Width;
                double height = e.NewSize.Height;
                double textWidth = 0.0;
                // The font is rebuilt from fontScale and the new height, so text keeps its share
                // of the canvas height.
                double fontSize = height / 1000.0 * this.fontScale;
                fontSize = (fontSize < 1 ? 1 : fontSize);
                this.textLabel.FontSize = fontSize;
                this.shadowLabel.FontSize = fontSize;
                if (this.borderLabel != null)
                {
                    this.borderLabel.FontSize = fontSize;
                }
                int shadowOffset = this.GetShadowOffset(this.textLabel.FontSize);
                this.shadowLabel.Margin = new Thickness(shadowOffset, shadowOffset, 0.0, 0.0);
                this.container.UpdateLayout();
                // If reading the width fails, textWidth stays 0 and the scroll ends at 0.
                try
                {
                    textWidth = this.textLabel.ActualWidth;
                }
                catch
                {
                }
                if (this.mode != 1)
                {
                    if (this.scrollStoryboard != null)
                    {
                        double top = Canvas.GetTop(this.container);
                        double left = Canvas.GetLeft(this.container);
                        // The position is scaled by the change in size, and the animation restarts
                        // from the scaled left with the time left kept in proportion. With a full
                        // duration of 9500, width 1000, text 200 and newLeft 400, the new duration
                        // is 9500 * 600 / 1200 = 4750 ms, clamped to at least 1.
                        double scale = height / e.PreviousSize.Height;
                        Canvas.SetTop(this.container, scale * top);
                        scale = width / e.PreviousSize.Width;
                        double newLeft = scale * left;
                        double duration = this.GetScrollDuration() * ((newLeft + textWidth) / (width + textWidth));
                        duration = (duration <= 1 ? 1 : duration);
                        this.scrollAnimation.From = new double?(newLeft);
                        this.scrollAnimation.To = new double?(-textWidth);
                        this.scrollAnimation.BeginTime = new TimeSpan?(new TimeSpan(0, 0, 0));
                        this.scrollAnimation.Duration = new TimeSpan(0, 0, 0, 0, (int)duration);
                        this.scrollStoryboard.Begin();
                        // Restarting would undo a pause, so the pause is applied again.
                        if (pauseCheck.IsChecked.Value)
                        {
                            this.scrollStoryboard.Pause();
                        }
                    }
                }
                else if (this.fixedTimer != null)
                {
                    // Fixed comments are only scaled in place; their timer keeps its count and
                    // they are not re-centred.
                    double top = Canvas.GetTop(this.container);
                    double left = Canvas.GetLeft(this.container);
                    double scale = height / e.PreviousSize.Height;
                    Canvas.SetTop(this.container, scale * top);
                    scale = width / e.PreviousSize.Width;
                    Canvas.SetLeft(this.container, scale * left);
                }
            }
        }
    }
}

/*
 * Part of the main window that runs the player's periodic work and restores its saved layout.
 * Several timer handlers fade out the info panel, spin the loading ring, advance the clock used in
 * IsAfter mode, time the scrolling comments and refresh the comment list. SendComment places one
 * typed comment on the canvas, using slot counters in bulletStatus that persist between calls.
 * SetupCommentCanvas chooses either the window's own canvas or a separate CanvasWindow, and later
 * drawing and status text go through the activeCanvas and label fields it sets. ApplySavedLayout
 * applies the saved window size, volume and canvas, then rebuilds the comment grid through
 * CommPanelViewLoad.
 */
namespace Cometan2
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.Remoting;
    using System.Security.Principal;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    using Microsoft.VisualBasic;
    using Microsoft.VisualBasic.CompilerServices;
    using Microsoft.Win32;
    using static System.Windows.Forms.Screen;

    public partial class MainWindow : Window, IComponentConnector
    {
        // Infomation control event
        private void InfoTimer_Tick(object sender, EventArgs e)
        {
            // The panel stays fully opaque until infoTickCount reaches 30. Only after that does
            // each tick start fading it.
            infoTickCount += 1;
            if (infoTickCount < 30)
            {
                return;
            }

            // Each tick lowers the opacity by 0.07. Starting from 1.0, the 13th fading tick gives
            // about 0.09, which is below 0.1, so the panel is hidden then.
            nicocomInfo.Opacity -= 0.07;
            if (nicocomInfo.Opacity >= 0.1)
            {
                return;
            }

            timer_info.Stop();
            nicocomInfo.Visibility = ToVisibility(false);
            // Opacity goes back to 1 so the panel is fully opaque the next time it is made
            // visible.
            nicocomInfo.Opacity = 1d;
        }

        private void InfoClose_Click(object sender, RoutedEventArgs e)
        {
            // The timer stops first so no later tick touches the panel. Closing removes the panel
            // from grid_skin entirely, while the fade only hides it.
            timer_info.Stop();
            grid_skin.Children.Remove(nicocomInfo);
        }

        private void LoadNGSettings()
        {
            // Each of the three NG lists loads on its own. Any exception, such as a missing or
            // unreadable file, leaves that list empty without affecting the other two.
            try
            {
                ngword = FileEdit.LoadNGWord(ngWordPath);
            }
            catch
            {
                ngword = new NGWord();
            }

            try
            {
                ngopt = FileEdit.LoadNGCommand(ngCommandPath);
            }
            catch
            {
                ngopt = new NGCommand();
            }

            try
            {
                ngid = FileEdit.LoadNGID(ngIdPath);
            }
            catch
            {
                ngid = new List<string>();
            }
        }

        private void LoadingRingTimer_Tick(object sender, EventArgs e)
        {
            if (ring_Comm.Visibility == Visibility.Visible)
            {
                // The ring turns 20 degrees per tick. The same angle is copied to the search
                // window's ring while that window is visible, so both rings spin together.
                ringAngle += 20;
                ring_Comm.RenderTransform = new RotateTransform() {Angle = ringAngle};
                if (dgw != null)
                {
                    if (dgw.IsVisible)
                    {
                        var searchWindow = dgw;
                        var rotate = new RotateTransform() {Angle = ringAngle};
                        searchWindow.ring_Comm.RenderTransform = rotate;
                    }
                }

                // The reset happens after the angle is applied, so 360 is drawn once and the next
                // tick shows 20. Since 360 and 0 look the same, the spin shows no jump.
                ringAngle = ringAngle >= 360 ? 0 : ringAngle;
            }
            else
            {
                // Once the ring is hidden, the timer stops itself and the angle resets, so the
                // next spin starts from 0.
                timer_loadingRing.Stop();
                ringAngle = 0;
            }
        }

        private void AfterTimer_Tick(object sender, EventArgs e)
        {
            if (IsAfter)
            {
                // In IsAfter mode Ts_after is the playback clock. It advances by one timer
                // interval per unpaused tick instead of following the player.
                if (!(bool) chk_IsPause.IsChecked)
                    Ts_after += timer_after.Interval;
            }
            else
            {
                // The timer stops itself as soon as IsAfter is false, so it must be restarted when
                // that mode is entered again.
                timer_after.Stop();
            }
        }

        private void BulletTimer_Tick(object sender, object e)
        {
            // pre_comm is set to -1 only on the tick where currentAdvShift differs from the value
            // saved on the previous tick. Copying the value into preAdvShift makes the reset
            // happen once per change.
            if (preAdvShift != currentAdvShift)
            {
                bulletStatus.pre_comm = -1;
            }

            preAdvShift = currentAdvShift;

            UpdateBulletTime((bool) chk_IsPause.IsChecked);
        }

        private void UpdateBulletTime(bool isPaused)
        {
            // Every guard must pass before the comment time is recomputed: not paused, media open,
            // comments loaded, and bullet display on. Otherwise Ts_media_bullet keeps its last
            // value.
            if (isPaused)
                return;
            if (!IsMediaOpend)
                return;
            if (cd == null)
                return;
            if (!(cd.Count >= 1 && status.IsBullet))
                return;

            if (IsAfter)
            {
                // The shift is subtracted when TotalShift is positive and added otherwise. For
                // example, with the player at 10 s, ts_TotalShift at 2 s and TotalShift at 5, the
                // comment time is 8 s.
                Ts_media_bullet = TotalShift > 0 ? Ts_after - ts_TotalShift : Ts_after + ts_TotalShift;
            }
            else
            {
                Ts_media_bullet = TotalShift > 0
                    ? player.Position - ts_TotalShift
                    : player.Position + ts_TotalShift;
            }

            // next_com is clamped to the last index. With 100 comments, a value of 100 becomes 99,
            // so it still names an existing entry.
            if (bulletStatus.next_com >= cd.Count)
                bulletStatus.next_com = cd.Count - 1;

            comment_invoke();
        }

        public void SendComment(string comment, string command)
        {
            // This local cd hides the field of the same name, so the loaded comment list is not
            // touched.
            var cd = new CommentData() {comment = comment};
            CommentTools.ConvertMail(cd, command);
            bulletin = new Bulletin(this, cd, activeCanvas, chk_IsPause);
            bool isScrolling;
            // A comment with no vertical or horizontal position scrolls. A fixed top (1), bottom
            // (2) or middle (3) comment also scrolls when the matching telop option turns that
            // position into scrolling.
            if (cd.tate_pos == 0 && cd.yoko_pos == 0)
            {
                isScrolling = true;
            }
            else if (status.telop_opUe && cd.tate_pos == 1 ||
                     status.telop_opNaka && cd.tate_pos == 3 ||
                     status.telop_opShita && cd.tate_pos == 2)
            {
                isScrolling = true;
            }
            else
            {
                isScrolling = false;
            }

            int position;
            if (isScrolling)
            {
                position = bulletStatus.bullet_pos;
            }
            else
            {
                // Fixed comments each keep their own slot counter. Any tate_pos other than 1 or 2,
                // including 3, uses the middle counter.
                switch (cd.tate_pos)
                {
                    case 1:
                        position = bulletStatus.ue_pos;
                        break;
                    case 2:
                        position = bulletStatus.sita_pos;
                        break;
                    default:
                        position = bulletStatus.naka_pos;
                        break;
                }
            }

            z_index = bulletin.Bullet(bulletStatus.text_row, bulletStatus.max_row, position, true, isScrolling);
            // Slot counters advance only when Bullet returns a positive z-index. Otherwise the
            // next comment reuses the same row or slot.
            if (z_index > 0)
            {
                if (isScrolling)
                {
                    // Integer division sets how many rows a comment takes. A comment with enter =
                    // 3 advances text_row by 3/2 + 1 = 2 rows.
                    bulletStatus.text_row += (byte) (cd.enter / 2) + 1;
                    int rowLimit;
                    // telop_row limits the rows only when it lies between 1 and max_row - 1. Zero,
                    // or any value at or above max_row, falls back to max_row.
                    if (status.telop_row > 0 && status.telop_row < bulletStatus.max_row)
                    {
                        rowLimit = status.telop_row;
                    }
                    else
                    {
                        rowLimit = bulletStatus.max_row;
                    }

                    if (bulletStatus.text_row >= rowLimit)
                    {
                        bulletStatus.text_row = 0;
                        // When the rows run out, text_row goes back to 0 and bullet_pos toggles
                        // between 0 and 1.
                        bulletStatus.bullet_pos = (byte) (1 - bulletStatus.bullet_pos);
                    }
                }
                else
                {
                    switch (cd.tate_pos)
                    {
                        case 1:
                            // The top and bottom slots cycle through 0 to 5. A value of 4 becomes
                            // 5, and 5 wraps to 0, giving six slots.
                            bulletStatus.ue_pos = bulletStatus.ue_pos > 4 ? (byte) 0 : (byte) (bulletStatus.ue_pos + 1);
                            bulletStatus.init_tatepos = 0;
                            break;
                        case 2:
                            bulletStatus.sita_pos = bulletStatus.sita_pos > 4 ? (byte) 0 : (byte) (bulletStatus.sita_pos + 1);
                            bulletStatus.init_tatepos = 0;
                            break;
                        default:
                            // The middle slots cycle through 0 to 8 (8 wraps to 0), giving nine
                            // slots instead of six.
                            bulletStatus.naka_pos = bulletStatus.naka_pos > 7 ? (byte) 0 : (byte) (bulletStatus.naka_pos + 1);
                            bulletStatus.init_tatepos = 0;
                            break;
                    }
                }
            }
        }

        private void ShowFilterReason(string text, int reason)
        {
            string label = "";
            // Only the filter codes -2 to -9 have labels. Any other reason leaves the label empty,
            // and nothing is logged.
            switch (reason)
            {
                case -2:
                    label = "[最大文字数]";
                    break;
                case -3:
                    label = "[同一文字数]";
                    break;
                case -4:
                    label = "[共有NGID]";
                    break;
                case -5:
                    label = "[NGID]";
                    break;
                case -6:
                    label = "[NGワード]";
                    break;
                case -7:
                    label = "[NGコマンド]";
                    break;
                case -8:
                    label = "[NGスコア]";
                    break;
                case -9:
                    label = "[共有NGコメント]";
                    break;
            }

            if (string.IsNullOrEmpty(label))
            {
                return;
            }

            label = text + " " + label;
            debugs(label);
        }

        public void debugs(object obj)
        {
            // Output appears only while the dbg window exists. With no window open the call does
            // nothing.
            if (dbg != null)
            {
                dbg.show(obj.ToString());
            }
        }

        private void AutoScrollTimer_Tick(object sender, EventArgs e)
        {
            if (!status.IsAutoScroll)
                return;
            if (DataContext == null)
                return;
            if (!IsMediaOpend)
                return;
            if (cd == null)
                return;
            if (cd.Count < 1)
                return;

            // The reload is skipped only when the search window is absent or hidden and the side
            // panel is also collapsed, since then no comment list is shown.
            if (dgw == null || !dgw.IsVisible)
            {
                if (dockPanel_side.Visibility == Visibility.Collapsed)
                    return;
            }

            comment_reload();
        }

        private Task<int> FindCurrentIndexAsync()
        {
            // The index search runs on a thread-pool thread through Task.Run, and it reads cd,
            // scrollIndex and Ts_media_cp directly.
            return Task.Run(new Func<int>(FindCurrentIndex));
        }

        private int FindCurrentIndex()
        {
            int index = 0;
            // Scan from the cached index scrollIndex toward the current time. If that entry is already
            // later than Ts_media_cp, walk backwards; otherwise walk forwards. Each tick then
            // costs only the distance moved since the last one.
            if (cd[scrollIndex].time > Ts_media_cp)
            {
                for (index = scrollIndex; index > 0; index--)
                {
                    if (cd[index - 1].time <= Ts_media_cp)
                    {
                        break;
                    }
                }
            }
            else
            {
                for (index = scrollIndex; index < cd.Count; index++)
                {
                    if (cd[index].time > Ts_media_cp)
                    {
                        break;
                    }
                }
            }

            // Assuming cd is ordered by time, the result is the last comment at or before
            // Ts_media_cp, or 0 if none. For times [1,3,5,7] at 4 s, starting from 0, the forward
            // scan stops at index 2 (time 5) and returns 1. Starting from 3, the backward scan
            // also returns 1.
            return index >= 1 ? index - 1 : index;
        }

        private void SetupCommentCanvas()
        {
            // IsBullet is cleared while the canvas is switched and set back to its saved value at
            // the end, so bullet timing stays off for the whole switch.
            bool isBullet = status.IsBullet;
            // Telop mode 4 and above, together with IsWindowReady, draws comments in a separate
            // CanvasWindow. That window is created only when none is open and visible.
            if (status.telop_mode >= 4 && IsWindowReady)
            {
                status.IsBullet = false;
                // Comments already drawn on the built-in canvas are removed, because drawing moves
                // to the separate window.
                canvas_comment.Children.Clear();
                if (canVw == null || !canVw.IsVisible)
                {
                    canVw = new CanvasWindow(mainWindow);
                    canVw.Show();
                }

                // activeCanvas, activeStatusLabel and activeDownStatusLabel always point at the active canvas and labels. The rest of the
                // code draws through them, never through the fields directly.
                activeCanvas = canVw.canvas_comment;
                activeStatusLabel = canVw.lbl_status;
                activeDownStatusLabel = canVw.lbl_downstatus;
            }
            else
            {
                activeCanvas = canvas_comment;
                activeStatusLabel = lbl_status;
                activeDownStatusLabel = lbl_downstatus;
                if (canVw != null)
                {
                    if (canVw.IsVisible)
                    {
                        // Returning to the built-in canvas closes any separate canvas window that
                        // is still visible.
                        canVw.Close();
                    }
                }

                if (status.telop_mode == 1)
                {
                    // In telop mode 1 the canvas stretches to the height of bind_mediaElement.
                    // Other modes follow the player's alignment and bind_wmp.
                    activeCanvas.VerticalAlignment = VerticalAlignment.Stretch;
                    activeCanvas.SetBinding(HeightProperty, bind_mediaElement);
                }
                else
                {
                    activeCanvas.VerticalAlignment = player.VerticalAlignment;
                    activeCanvas.SetBinding(HeightProperty, bind_wmp);
                }
            }

            // The canvas receives mouse clicks only when the NG_click setting is on. Otherwise
            // clicks pass through to what lies beneath it.
            activeCanvas.IsHitTestVisible = status.NG_click;

            status.IsBullet = isBullet;
        }

        private void KeepWindowOnScreen()
        {
            var screens = AllScreens;
            // The do/while(false) serves only as a block that break can leave when no screens are
            // reported.
            do
            {
                int count = screens.Length;
                if (count <= 0)
                {
                    break;
                }

                // The bounds start from the first screen placed at the origin. They then grow to
                // cover the union of all screens, including monitors at negative coordinates.
                double left = 0d;
                double right = screens[0].Bounds.Width;
                double top = 0d;
                double bottom = screens[0].Bounds.Height;

                foreach (var screen in screens)
                {
                    if (screen.Bounds.Left < left)
                    {
                        left = screen.Bounds.Left;
                    }
                    if (screen.Bounds.Left + screen.Bounds.Width > right)
                    {
                        right = screen.Bounds.Left + screen.Bounds.Width;
                    }

                    if (screen.Bounds.Top < top)
                    {
                        top = screen.Bounds.Top;
                    }
                    if (screen.Bounds.Top + screen.Bounds.Height > bottom)
                    {
                        bottom = screen.Bounds.Top + screen.Bounds.Height;
                    }
                }

                // A side is corrected only when the window lies wholly past it. With screens
                // spanning 0 to 1920 and Width 800, a Left of -900 becomes 0 and a Left of 2000
                // becomes 1120. A window that is only partly off-screen stays where it is.
                if (Left <= left - Width)
                {
                    Left = left;
                }

                if (Left >= right)
                {
                    Left = right - Width;
                }

                if (Top <= top - Height)
                {
                    Top = top;
                }

                if (Top >= bottom)
                {
                    Top = bottom - Height;
                }
            } while (false);
        }

        private void ApplySavedLayout()
        {
            if (!status.IsTitleBar)
            {
                WindowStyle = WindowStyle.None;
            }

            Width = status.def_w;
            Height = status.def_h;
            Left = status.def_x;
            Top = status.def_y;
            // The on-screen check runs after the saved size and position are applied, so it tests
            // the restored geometry.
            KeepWindowOnScreen();
            ViewControlChange(status.ViewControl);
            var vol = (int) (status.volume * 100d);
            // The volume is truncated to an even percentage. For example, 0.57 becomes 57, then
            // 56, then 0.56, and both the slider and the player use that value.
            vol = vol - vol % 2;
            slider_Volume.Value = vol / 100d;
            player.Volume = slider_Volume.Value;
            IsMute = status.IsMute;
            SetupCommentCanvas(); //canvasの設定
            if (status.IsBullet)
            {
                btn_telop.Content = "N";
            }
            else
            {
                btn_telop.Content = "";
            }

            UpdateMediaPos();

            double panelWidth = status.comm_panelWidth;
            // The side panel may not take half the window or more. With Width 1000, a saved width
            // of 600 is cut to 500.
            if (panelWidth >= Width / 2d)
            {
                panelWidth = Width * 0.5d;
            }

            grid_bottom_col2.Width = new GridLength(panelWidth, GridUnitType.Pixel);
            CommPanelViewLoad();
        }

        public void CommPanelViewLoad()
        {
            // comm_cols[ii] is the saved display position of column ii + 1. Positions are filled
            // in ascending order, each taking the first column saved there. For example, with
            // {2,0,1}, column 2 goes to 0, column 3 to 1 and column 1 to 2.
            for (int i = 0; i <= status.comm_cols.Length - 1; i++)
            {
                for (int ii = 0; ii <= status.comm_cols.Length - 1; ii++)
                {
                    var targetColumn = status.comm_cols[ii];
                    if (i == targetColumn)
                    {
                        int x;
                        switch (ii)
                        {
                            case 0:
                                x = dataGrid.Columns.IndexOf(dataGridColumn1);
                                dataGrid.Columns.Move(x, i);
                                break;
                            case 1:
                                x = dataGrid.Columns.IndexOf(dataGridColumn2);
                                dataGrid.Columns.Move(x, i);
                                break;
                            case 2:
                                x = dataGrid.Columns.IndexOf(dataGridColumn3);
                                dataGrid.Columns.Move(x, i);
                                break;
                            case 3:
                                x = dataGrid.Columns.IndexOf(dataGridColumn4);
                                dataGrid.Columns.Move(x, i);
                                break;
                            case 4:
                                x = dataGrid.Columns.IndexOf(dataGridColumn5);
                                dataGrid.Columns.Move(x, i);
                                break;
                            case 5:
                                x = dataGrid.Columns.IndexOf(dataGridColumn6);
                                dataGrid.Columns.Move(x, i);
                                break;
                            case 6:
                                x = dataGrid.Columns.IndexOf(dataGridColumn7);
                                dataGrid.Columns.Move(x, i);
                                break;
                        }

                        // Only the first column matching a position is moved. Duplicate entries,
                        // or positions no column names, leave columns where the earlier moves put
                        // them.
                        break;
                    }
                }
            }

            if (status.comm_HideHeader)
            {
                dataGrid.HeadersVisibility = DataGridHeadersVisibility.None;
            }
            else
            {
                dataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
            }

            dataGridColumn1.Visibility = ToVisibility(status.comm_visible[0]);
            dataGridColumn3.Visibility = ToVisibility(status.comm_visible[2]);
            dataGridColumn4.Visibility = ToVisibility(status.comm_visible[3]);
            dataGridColumn5.Visibility = ToVisibility(status.comm_visible[4]);
            dataGridColumn6.Visibility = ToVisibility(status.comm_visible[5]);
            dataGridColumn7.Visibility = ToVisibility(status.comm_visible[6]);

            if (status.vposRight)
            {
                dataGridColumn1.ElementStyle = colRight;
            }
            else
            {
                dataGridColumn1.ElementStyle = colLeft;
            }

            if (status.dateRight)
            {
                dataGridColumn6.ElementStyle = colRight;
            }
            else
            {
                dataGridColumn6.ElementStyle = colLeft;
            }

            dock_sort.Visibility = ToVisibility(status.viewSort);
            radio_sortComm.IsChecked = true;

            // A saved width of 0 or less means no width was stored, so the column keeps its
            // current width.
            if (status.comm_width[0] > 0d)
            {
                dataGridColumn1.Width = status.comm_width[0];
            }

            if (status.comm_width[2] > 0d)
            {
                dataGridColumn3.Width = status.comm_width[2];
            }

            if (status.comm_width[3] > 0d)
            {
                dataGridColumn4.Width = status.comm_width[3];
            }

            if (status.comm_width[4] > 0d)
            {
                dataGridColumn5.Width = status.comm_width[4];
            }

            if (status.comm_width[5] > 0d)
            {
                dataGridColumn6.Width = status.comm_width[5];
            }

            if (status.comm_width[6] > 0d)
            {
                dataGridColumn7.Width = status.comm_width[6];
            }
        }

        private void UpdateButtonToolTips()
        {
            do
            {
                // The back and forward buttons show the step setting. The slow and fast buttons
                // show the speed setting. Entries in key_type are picked per setting, with index 8 used
                // for every value outside 0 to 3.
                int backStep = status.btn_step;
                do
                {
                    switch (backStep)
                    {
                        case 0:
                            // The back and slow buttons use entries 0, 4, 6 and 2, while fast and
                            // forward use the entries just after them (1, 5, 7 and 3). Slow and
                            // fast both follow btn_speed, and back and forward both follow
                            // btn_step.
                            btn_back.ToolTip = key_type[0];
                            break;
                        case 1:
                            btn_back.ToolTip = key_type[4];
                            break;
                        case 2:
                            btn_back.ToolTip = key_type[6];
                            break;
                        case 3:
                            btn_back.ToolTip = key_type[2];
                            break;
                        default:
                            btn_back.ToolTip = key_type[8];
                            break;
                    }

                    int slowSpeed = status.btn_speed;
                    do
                    {
                        switch (slowSpeed)
                        {
                            case 0:
                                btn_slow.ToolTip = key_type[0];
                                break;
                            case 1:
                                btn_slow.ToolTip = key_type[4];
                                break;
                            case 2:
                                btn_slow.ToolTip = key_type[6];
                                break;
                            case 3:
                                btn_slow.ToolTip = key_type[2];
                                break;
                            default:
                                btn_slow.ToolTip = key_type[8];
                                break;
                        }

                        int fastSpeed = status.btn_speed;
                        do
                        {
                            switch (fastSpeed)
                            {
                                case 0:
                                    btn_fast.ToolTip = key_type[1];
                                    break;
                                case 1:
                                    btn_fast.ToolTip = key_type[5];
                                    break;
                                case 2:
                                    btn_fast.ToolTip = key_type[7];
                                    break;
                                case 3:
                                    btn_fast.ToolTip = key_type[3];
                                    break;
                                default:
                                    btn_fast.ToolTip = key_type[8];
                                    break;
                            }

                            int forwardStep = status.btn_step;
                            do
                            {
                                switch (forwardStep)
                                {
                                    case 0:
                                        btn_foward.ToolTip = key_type[1];
                                        break;
                                    case 1:
                                        btn_foward.ToolTip = key_type[5];
                                        break;
                                    case 2:
                                        btn_foward.ToolTip = key_type[7];
                                        break;
                                    case 3:
                                        btn_foward.ToolTip = key_type[3];
                                        break;
                                    default:
                                        btn_foward.ToolTip = key_type[8];
                                        break;
                                }
                            } while (false);
                        } while (false);
                    } while (false);
                } while (false);
            } while (false);
        }

        public void OpenFilePicker()
        {
            var ofd = new OpenFileDialog();
            ofd.Title = "ファイルを開く";
            ofd.FileName = "";
            ofd.Multiselect = true;
            // ShowDialog returns a nullable bool, so only an explicit true counts as confirmed.
            // With Multiselect on, every chosen path is passed in a single call.
            if (ofd.ShowDialog() == true)
            {
                OpenFiles(ofd.FileNames);
            }

            // RefreshSortList runs whether the dialog was confirmed or cancelled.
            RefreshSortList();
        }

        public bool IsPosting
        {
            get
            {
                return _isPosting;
            }
            set
            {
                // The text goes to whichever label SetupCommentCanvas last made active, so it
                // appears in the separate canvas window when that window is in use.
                _isPosting = value;
                if (value)
                {
                    activeDownStatusLabel.Content = "Sending...";
                    activeDownStatusLabel.Visibility = ToVisibility(true);
                }
                else
                {
                    activeDownStatusLabel.Visibility = ToVisibility(false);
                }
            }
        }
    }
}

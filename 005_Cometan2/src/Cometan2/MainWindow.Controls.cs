/*
 * Event handlers for a media player window cover volume and mute, which seekbar panel is shown, a
 * start/end range marked from the seekbar context menu, mouse gestures, cursor hiding, opening
 * playlists, and editing shift and bookmark entries. ViewControlChange points the shared seekbar
 * and label_current fields at the active panel, and Window_MouseMove then shows or hides that
 * panel as the pointer nears the bottom of grid_media. When the seekbar menu opens, it records the
 * clicked time in p_range_start, which EventRangeStart and EventRangeEnd later read. setRange and
 * setRangEnd store range_start and range_end, set start_flag and range_flag, and size the range
 * overlays. Every edit to advShifts, bookMarks or shift_time calls AutoSave only when
 * status.saveShift is set.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using AxAXVLC;
using AxWMPLib;
namespace Cometan2
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        private void audioText_LostFocus(object b, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when no row is selected, so index becomes 0 then; otherwise it
            // is the one-based row number.
            int index = dataGrid.SelectedIndex + 1;

            // Losing focus commits with false, while the Enter path in audioText_KeyDown commits
            // the same index with true.
            updateAudioText(index, false);

        }

        private void audioText_KeyDown(object b, KeyEventArgs e)
        {
            // Only Enter commits; every other key leaves the text as typed until focus is lost.
            if (e.Key != Key.Enter) return;

            int index = dataGrid.SelectedIndex + 1;

            updateAudioText(index, true);

        }

        private void chkStartPause_Click(object b, RoutedEventArgs e)
        {
            status.StartPause = !status.StartPause; // 開始時再生状態の一時変更
        }


        private void slider_Volume_ValueChanged(object b, RoutedPropertyChangedEventArgs<double> e)
        {
            // Changes raised while IsWindowReady is false are ignored, so the player and the
            // message display are not touched before the window is ready.
            if (!IsWindowReady)
                return;
            else
            {
                // Any volume change unmutes through the IsMute setter, which also clears
                // player.IsMuted and restores the mute label colour.
                IsMute = false;
                player.Volume = e.NewValue; // プレイヤースライダーと音量スライダーの同期
                // The value is shown with two decimals, e.g. 0.5 is displayed as "0.50".
                ShowMessage(e.NewValue.ToString("F2"), false);
            }
        }

        /// <summary>
        /// Rounds half away from zero to digit decimal places: Round(1.25, 1) gives floor(12.5 +
        /// 0.5) / 10 = 1.3, and Round(-1.25, 1) gives ceiling(-12.5 - 0.5) / 10 = -1.3; zero takes
        /// the second branch and stays 0.
        /// </summary>
        private static double Round(double src, int digit)   //有効桁数で丸め込み
        {
            double magnitude = Math.Pow(10, digit);
            if (src > 0)
            {
                return Math.Floor(src * magnitude + 0.5) / magnitude;
            }
            else
            {
                return Math.Ceiling(src * magnitude - 0.5) / magnitude;
            }
        }

        /// <summary>
        /// Modes 0, 1 and 2 select border_Ctrl with seekbar1, stack_seekbar3 with seekbar3, or
        /// stack_seekbar2 with seekbar2, and retarget seekbar and label_current so later updates
        /// reach the visible panel. A panel stays shown when status.ViewChange is above zero; when
        /// it is zero the panel starts hidden and Window_MouseMove reveals it near the bottom edge.
        /// Mode 3 hides every panel but leaves seekbar, label_current and preViewMode as they were.
        /// </summary>
        public void ViewControlChange(int mode)
        {
            switch (mode)
            {
                case 0:
                    stack_seekbar2.Visibility = ToVisibility(false);
                    stack_seekbar3.Visibility = ToVisibility(false);
                    seekbar = seekbar1;
                    label_current = label_current1;
                    if (status.ViewChange > 0)
                    {
                        border_Ctrl.Visibility = ToVisibility(true);
                    }
                    else
                    {
                        border_Ctrl.Visibility = ToVisibility(false);
                    }
                    // preViewMode remembers the last panel layout, 0 to 2, and the title binding
                    // below reads it, so after mode 3 the title still follows the previous panel.
                    preViewMode = 0;
                    break;
                case 1:
                    border_Ctrl.Visibility = ToVisibility(false);
                    stack_seekbar2.Visibility = ToVisibility(false);
                    seekbar = seekbar3;
                    label_current = label_current3;
                    if (status.ViewChange > 0)
                        stack_seekbar3.Visibility = ToVisibility(true);
                    else
                        stack_seekbar3.Visibility = ToVisibility(false);
                    preViewMode = 1;
                    break;
                case 2:
                    border_Ctrl.Visibility = ToVisibility(false);
                    stack_seekbar3.Visibility = ToVisibility(false);
                    seekbar = seekbar2;
                    label_current = label_current2;
                    if (status.ViewChange > 0)
                        stack_seekbar2.Visibility = ToVisibility(true);
                    else
                        stack_seekbar2.Visibility = ToVisibility(false);
                    preViewMode = 2;
                    break;
                case 3:
                    border_Ctrl.Visibility = ToVisibility(false);
                    stack_seekbar2.Visibility = ToVisibility(false);
                    stack_seekbar3.Visibility = ToVisibility(false);
                    break;
            }

            // With MovieTitleView on, dock_Title's Visibility is bound to the chosen panel's
            // Visibility, so the title appears and disappears together with the controls as the
            // mouse moves.
            if (status.MovieTitleView)
            {
                Binding binding = new Binding();
                switch (preViewMode)
                {
                    case 0:
                        binding.Source = border_Ctrl;
                        binding.Path = new PropertyPath(VisibilityProperty);
                        break;
                    case 1:
                        binding.Source = stack_seekbar3;
                        binding.Path = new PropertyPath(VisibilityProperty);
                        break;
                    case 2:
                        binding.Source = stack_seekbar2;
                        binding.Path = new PropertyPath(VisibilityProperty);
                        break;
                }
                // SetBinding replaces whatever binding an earlier call left on dock_Title.
                dock_Title.SetBinding(DockPanel.VisibilityProperty, binding);
            }
            else
            {
                // Assigning a local value here replaces the Visibility binding set by an earlier
                // call, so the title stays hidden until MovieTitleView is on again.
                dock_Title.Visibility = ToVisibility(false);
            }
        }


        private void menu_seekbar_Opened(object b, RoutedEventArgs e)
        {
            // The pointer position over the seekbar is turned into a time as a fraction of its
            // width times Maximum, truncated to whole seconds. For example, a click at 150 px on a
            // 600 px bar with Maximum 3600 gives 0.25 * 3600 = 900 s, or 00:15:00.
            Mouse.OverrideCursor = mouseCursor;
            // シークバーからクリックした位置を割り出す
            Point pos = Mouse.GetPosition(this.seekbar); 
            double w = this.seekbar.ActualWidth;
            double magnif = pos.X / w;
            double value = this.seekbar.Maximum * magnif;
            p_range_start = new TimeSpan(0, 0, (int)value);

            // The enable checks compare against NaturalDuration, so they run only when the media
            // reports a length.
            if (player.NaturalDuration.HasTimeSpan)
            {
                // A start point is refused within 3 s of the media end, or when an end is already
                // set and the point is not at least 3 s before it. With range_end at 300 s, a
                // click at 298 s gives 301 > 300, so the item is disabled.
                if (p_range_start.TotalSeconds + 3 > this.player.NaturalDuration.TimeSpan.TotalSeconds
                    || (range_flag && (p_range_start.TotalSeconds + 3 > range_end.TotalSeconds)))
                {
                    menu_setRangeStart.IsEnabled = false;
                }
                else
                {
                    menu_setRangeStart.IsEnabled = true;
                }

                // The second start item applies the same test to the playback position CurrentTS
                // instead of the clicked point.
                if (CurrentTS.TotalSeconds + 3 > this.player.NaturalDuration.TimeSpan.TotalSeconds
                    || (range_flag && (CurrentTS.TotalSeconds + 3 > range_end.TotalSeconds)))
                {
                    menu_setRangeStart2.IsEnabled = false;
                }
                else
                {
                    menu_setRangeStart2.IsEnabled = true;
                }

                // An end point needs at least 3 s from the beginning and, when a start is set, at
                // least 3 s after range_start.
                if (p_range_start.TotalSeconds < 3 || (start_flag && (p_range_start.TotalSeconds < range_start.TotalSeconds + 3)))
                {
                    menu_setRangeEnd.IsEnabled = false;
                }
                else
                {
                    menu_setRangeEnd.IsEnabled = true;
                }

                if (CurrentTS.TotalSeconds < 3 || (start_flag && (CurrentTS.TotalSeconds < range_start.TotalSeconds + 3)))
                {
                    menu_setRangeEnd2.IsEnabled = false;
                }
                else
                {
                    menu_setRangeEnd2.IsEnabled = true;
                }
            }
            else
            {
                // Without a known length no range can be placed, and the EventRange handlers
                // divide by that length, so all four items are disabled.
                menu_setRangeStart.IsEnabled = false;
                menu_setRangeStart2.IsEnabled = false;
                menu_setRangeEnd.IsEnabled = false;
                menu_setRangeEnd2.IsEnabled = false;
            }
            // Disabled items are painted light gray and enabled ones take menu_open's colour, so
            // the look matches IsEnabled.
            menu_setRangeStart.Foreground = MenuColor(menu_setRangeStart.IsEnabled);
            menu_setRangeStart2.Foreground = MenuColor(menu_setRangeStart2.IsEnabled);
            menu_setRangeEnd.Foreground = MenuColor(menu_setRangeEnd.IsEnabled);
            menu_setRangeEnd2.Foreground = MenuColor(menu_setRangeEnd2.IsEnabled);
            // Reset and the current-position lines are offered only when a start or an end exists;
            // shifting needs a start, because menu_RangeShift_Click copies range_start.
            if (start_flag || range_flag)
            {
                menu_resetRange.IsEnabled = true;
                menu_currentSep.Visibility = ToVisibility(true);

                if (start_flag)
                    menu_RangeShift.IsEnabled = true;
                else
                    menu_RangeShift.IsEnabled = false;

                // Headers are rewritten only for the flags that are set, and the lines for unset
                // flags are collapsed just below.
                if (start_flag)
                    menu_currentStart.Header = "開始位置:" + range_start.ToString(@"hh\:mm\:ss");
                if (range_flag)
                    menu_currentRange.Header = "終了位置:" + range_end.ToString(@"hh\:mm\:ss");
                menu_currentStart.Visibility = ToVisibility(start_flag);
                menu_currentRange.Visibility = ToVisibility(range_flag);
            }
            else
            {
                menu_resetRange.IsEnabled = false;
                menu_RangeShift.IsEnabled = false;
                menu_currentSep.Visibility = ToVisibility(false);
                menu_currentStart.Visibility = ToVisibility(start_flag);
                menu_currentRange.Visibility = ToVisibility(range_flag);
            }
            menu_resetRange.Foreground = MenuColor(menu_resetRange.IsEnabled);
            menu_RangeShift.Foreground = MenuColor(menu_RangeShift.IsEnabled);

            //範囲操作メニュー
            menu_setRangeStart.Header = p_range_start.ToString(@"hh\:mm\:ss") + "を開始位置に設定";
            menu_setRangeEnd.Header = p_range_start.ToString(@"hh\:mm\:ss") + "を終了位置に設定";
        }

        /// <summary>
        /// With second set, returns white or dark gray; otherwise an enabled item reuses
        /// menu_open's Foreground brush and a disabled one gets light gray. Each gray or white
        /// result is a new brush.
        /// </summary>
        public Brush MenuColor(bool enable,bool second=false){
            if(second)
            {
                if (enable)
                {
                    return new SolidColorBrush(Colors.White);  
                }
                return new SolidColorBrush(Colors.DarkGray);
            }
            if (enable) return menu_open.Foreground;
            return new SolidColorBrush(Colors.LightGray);
        }

        /// <summary>
        /// Rejects the start when the length is unknown, when it is not before the media end, or
        /// when it is not before an existing end; a refused call changes nothing.
        /// </summary>
        private void setRange(double ratio,TimeSpan position)
        {
            if (!this.player.NaturalDuration.HasTimeSpan
                    || position >= this.player.NaturalDuration.TimeSpan 
                    || (range_flag && position >= range_end))
                return;
            range_start = position;
            // rangeConv1 is shared by all three bindings, so one ratio places the start marker on
            // whichever seekbar is showing.
            rangeConv1.ratio = ratio;
           
            // The bindings are created anew on each call, so they are evaluated again after ratio
            // has changed, and they keep following each seekbar's ActualWidth when it resizes.
            Binding widthBinding_1 = new Binding();
            Binding widthBinding_2 = new Binding();
            Binding widthBinding_3 = new Binding();

            widthBinding_1.Source = seekbar1;
            widthBinding_2.Source = seekbar2;
            widthBinding_3.Source = seekbar3;

            widthBinding_1.Path = new PropertyPath(ActualWidthProperty);
            widthBinding_2.Path = widthBinding_1.Path;
            widthBinding_3.Path = widthBinding_1.Path;

            widthBinding_1.Converter = rangeConv1;
            widthBinding_2.Converter = rangeConv1;
            widthBinding_3.Converter = rangeConv1;
            grid_margin1.SetBinding(FrameworkElement.WidthProperty, widthBinding_1);
            grid_margin2.SetBinding(FrameworkElement.WidthProperty, widthBinding_2);
            grid_margin3.SetBinding(FrameworkElement.WidthProperty, widthBinding_3);
            start_flag = true;
            // Only dock_range1's Visibility is switched on here; dock_range2 and dock_range3 keep
            // their current visibility.
            dock_range1.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Works like setRange for the end marker: it refuses positions at or after the media end,
        /// or at or before an existing start, then binds the dock_range widths through rangeConv2.
        /// </summary>
        private void setRangEnd(double ratio,TimeSpan position)
        {
            if (!this.player.NaturalDuration.HasTimeSpan 
                    || position >= this.player.NaturalDuration.TimeSpan
                    || (start_flag && position <= range_start))
                return;

            range_end = position;
                
            rangeConv2.ratio = ratio;


            Binding widthBinding_1 = new Binding();
            Binding widthBinding_2 = new Binding();
            Binding widthBinding_3 = new Binding();

            widthBinding_1.Source = seekbar1;
            widthBinding_2.Source = seekbar2;
            widthBinding_3.Source = seekbar3;

            widthBinding_1.Path = new PropertyPath(ActualWidthProperty);
            widthBinding_2.Path = widthBinding_1.Path;
            widthBinding_3.Path = widthBinding_1.Path;

            widthBinding_1.Converter = rangeConv2;
            widthBinding_2.Converter = rangeConv2;
            widthBinding_3.Converter = rangeConv2;
            dock_range1.SetBinding(FrameworkElement.WidthProperty, widthBinding_1);
            dock_range2.SetBinding(FrameworkElement.WidthProperty, widthBinding_2);
            dock_range3.SetBinding(FrameworkElement.WidthProperty, widthBinding_3);
            range_flag = true;
            dock_range1.Visibility = Visibility.Visible;

        }

        private void clearRanges()
        {
            // range_start and range_end keep their old values; from here on, start_flag and
            // range_flag being false means they are ignored.
            dock_range1.Visibility = Visibility.Collapsed;
            start_flag = false;
            range_flag = false;
            // Local zero widths replace the converter bindings on the margin grids, removing the
            // start offset.
            grid_margin1.Width = 0;
            grid_margin2.Width = 0;
            grid_margin3.Width = 0;
            Binding widthBinding_1 = new Binding();
            Binding widthBinding_2 = new Binding();
            Binding widthBinding_3 = new Binding();

            widthBinding_1.Source = seekbar1;
            widthBinding_2.Source = seekbar2;
            widthBinding_3.Source = seekbar3;

            widthBinding_1.Path = new PropertyPath(ActualWidthProperty);
            widthBinding_2.Path = widthBinding_1.Path;
            widthBinding_3.Path = widthBinding_1.Path;

            // The dock_range widths are bound straight to the seekbar widths with no converter, so
            // they span the full bar once more.
            dock_range1.SetBinding(FrameworkElement.WidthProperty, widthBinding_1);
            dock_range2.SetBinding(FrameworkElement.WidthProperty, widthBinding_2);
            dock_range3.SetBinding(FrameworkElement.WidthProperty, widthBinding_3);
        }

        private void EventRangeStart(object b, RoutedEventArgs e)
        {
            // Reading TimeSpan on a Duration without one throws, and menu_seekbar_Opened disables
            // this item in that case. For example, 900 s of a 3600 s file gives a ratio of 0.25.
            double ratio = p_range_start.TotalSeconds / player.NaturalDuration.TimeSpan.TotalSeconds;
            setRange(ratio, p_range_start);
        }

        private void EventRangeEnd(object b, RoutedEventArgs e)
        {
            // Uses the same clicked time as EventRangeStart, so one opening of the menu can set
            // either end at that point.
            double ratio = p_range_start.TotalSeconds / player.NaturalDuration.TimeSpan.TotalSeconds;
            setRangEnd(ratio, p_range_start);
        }


        private void EventRangeStart2(object b, RoutedEventArgs e)
        {
            // The second pair of items uses the playback position rather than the clicked point,
            // with the same ratio calculation.
            double ratio = CurrentTS.TotalSeconds / player.NaturalDuration.TimeSpan.TotalSeconds;
            setRange(ratio, CurrentTS);
        }

        private void EventRangeEnd2(object b, RoutedEventArgs e)
        {
            double ratio = CurrentTS.TotalSeconds / player.NaturalDuration.TimeSpan.TotalSeconds;
            setRangEnd(ratio, CurrentTS);
        }

        private void menu_resetRange_Click(object b, RoutedEventArgs e)
        {
            clearRanges();
        }

       

        /// <summary>
        /// Copies the range start into shift_time as whole seconds, e.g. 90.7 s becomes 90. With no
        /// start set, shift_time is unchanged, though AutoSave still runs when saveShift is on.
        /// </summary>
        private void menu_RangeShift_Click(object b, RoutedEventArgs e)
        {
            if(start_flag)
            {
                this.shift_time = (int)range_start.TotalSeconds;
            }
            if(status.saveShift)
            {
                AutoSave();
            }
        }

        private void mute_Down(object b, MouseButtonEventArgs e)
        {
            IsMute = !IsMute;
        }

        /// <summary>
        /// The setter keeps the player and the mute label in step: muted shows light gray, and
        /// unmuted copies label_total1's brush.
        /// </summary>
        public bool IsMute{
            get{return is_mute;}
            set{
                is_mute=value;
                player.IsMuted=is_mute;
                if(is_mute){label_mute.Foreground = new SolidColorBrush(Colors.LightGray);}
                 else{label_mute.Foreground = label_total1.Foreground;}
            }
        }

        private void MenuTitleView0(object b, RoutedEventArgs e)
        {
            // ViewControlChange and Window_MouseMove only compare ViewChange with zero: 0 gives
            // auto-hiding controls, and 1 or 2 keep them shown.
            status.ViewChange = 0;
            ViewControlChange(status.ViewControl);
        }

        private void MenuTitleView1(object b, RoutedEventArgs e)
        {
            status.ViewChange = 1;
            ViewControlChange(status.ViewControl);
        }

        private void MenuTitleView2(object b, RoutedEventArgs e)
        {
            status.ViewChange = 2;
            ViewControlChange(status.ViewControl);
        }

        private void Window_MouseMove(object sender, MouseEventArgs e) //ViewControl
        {
            // Movement thresholds are 1% of grid_left's size per axis, measured against grid_media
            // coordinates.
            Point pos_ = e.GetPosition(this.grid_media);
            // before_pos moves only when a gesture step fires, so small moves add up across events
            // until one axis passes the threshold.
            Vector difference = before_pos - pos_;
            double x = Math.Abs(difference.X);
            double y = Math.Abs(difference.Y);
            double thres_x = grid_left.ActualWidth / 100;
            double thres_y = grid_left.ActualHeight / 100;

            // While the cursor is hidden, a move of more than the threshold away from
            // cursorHidePoint brings it back and restarts hodeTi.
            if (Mouse.OverrideCursor == Cursors.None)
            {
                Vector distance_m = cursorHidePoint - pos_;
                double dist_x = Math.Abs(distance_m.X);
                double dist_y = Math.Abs(distance_m.Y);
                if (dist_x > thres_x || dist_y > thres_y)
                {
                    hodeTi.Stop();
                    Mouse.OverrideCursor = mouseCursor;
                    hodeTi.Start();
                }
            }

            //ジェスチャー
            if (IsGesture && !alt_mode)
            { 
                // Gestures work only in full screen or when maximized, at 2% of grid_left, or 6%
                // while doubleFlag is set. With a 1920 px wide grid_left that is 38.4 px, or 115.2
                // px. The first step fired clears doubleFlag.
                if (IsFullScreen || WindowState == WindowState.Maximized)
                {
                    if(doubleFlag)
                    {
                        thres_x = thres_x * 6;
                        thres_y = thres_y * 6;
                    }
                    else
                    { 
                        thres_x = thres_x * 2;
                        thres_y = thres_y * 2;
                    }
               
                    if (x > thres_x || y > thres_y)
                    {
                        doubleFlag = false;
                        before_pos = pos_;
                        bool dirct = false;
                        // Only the dominant axis fires. difference is old minus new, so a move to
                        // the right makes difference.X negative and dirct true, and reverseWheel
                        // inverts it. Horizontal steps pass status.ctrl_wheel to Hweel.
                        if (x > thres_x && x > y)
                        {
                            if (status.gesture_x)
                            { 
                                if (difference.X < 0)
                                    dirct = true;
                                else if (difference.X > 0)
                                    dirct = false;
                                if(status.reverseWheel)
                                {
                                    dirct = !dirct;
                                }

                                Hweel(status.ctrl_wheel, dirct);
                            }
                        }
                        else if (y > thres_y && y > x)
                        {
                            if (status.gesture_y)
                            {
                                // A move upward makes difference.Y positive and dirct true;
                                // vertical steps pass status.wheel to Hweel.
                                if (difference.Y > 0)
                                    dirct = true;
                                else if (difference.Y < 0)
                                    dirct = false;
                                if (status.reverseWheel)
                                {
                                    dirct = !dirct;
                                }
                                Hweel(status.wheel, dirct); 
                            }
                        }
                    }
                }
            }
           

            //スキン処理
            if (grid_skin.Children.Contains(nicocomInfo) && btn_settings.IsEnabled==false)
            {
                double skin_w = nicocomInfo.grid_root.Width;
                double skin_h = nicocomInfo.grid_root.Height;
                if (pos_.Y < skin_h && pos_.X < skin_w)
                {
                    nicocomInfo.Visibility = ToVisibility(true);
                }
                else
                {
                    nicocomInfo.Visibility = ToVisibility(false);
                }
            }




            // The rest auto-hides the controls, which applies only when ViewChange is 0.
            if (!IsWindowReady || status.ViewChange != 0)
                return;
            //ViewControl
            double mh = grid_media.ActualHeight ;


            switch (status.ViewControl)
            {
                case 0:
                    // Each layout has its own reveal band at the bottom: 1.2 times the control
                    // height for mode 0, the bar height for mode 1 and twice the bar height for
                    // mode 2. With mh 720 and a 60 px border_Ctrl, mode 0 shows when Y is above
                    // 648.
                    if (pos_.Y > mh - border_Ctrl.Height*1.2)
                    {
                        border_Ctrl.Visibility = ToVisibility(true);
                    }
                    else
                    {
                        border_Ctrl.Visibility = ToVisibility(false);
                    }
                    break;

                case 1:
                    if (pos_.Y > mh - stack_seekbar3.Height)
                    {
                        stack_seekbar3.Visibility = ToVisibility(true);
                    }
                    else
                    {
                        stack_seekbar3.Visibility = ToVisibility(false);
                    }
                    break;

                case 2:
                    if (pos_.Y > mh - stack_seekbar2.Height*2)
                    {
                        stack_seekbar2.Visibility = ToVisibility(true);
                    }
                    else
                    {
                        stack_seekbar2.Visibility = ToVisibility(false);
                    }
                    break;
            }
        }


        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the window stops hodeTi and restores the cursor, so it is not hidden while
            // the pointer is outside.
            hodeTi.Stop();
            Mouse.OverrideCursor = mouseCursor;
        }

        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering restores the cursor and restarts hodeTi; stopping first makes the timer
            // begin again rather than continue.
            hodeTi.Stop();
            Mouse.OverrideCursor = mouseCursor;
            hodeTi.Start();
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            hodeTi.Stop();
            Mouse.OverrideCursor = mouseCursor;
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            hodeTi.Stop();
            Mouse.OverrideCursor = mouseCursor;
            hodeTi.Start();
        }

        private void menu_reLoad_Click(object b, RoutedEventArgs e)
        {
            Reload();
        }

        //プレイリスト
        private void plylst_Top_Click(object b, RoutedEventArgs e)//プレイリスト表示1
        {
            // The first configured folder is opened; an error from the existence check is caught
            // and reported the same way as a missing folder.
            string folder = playlistFolder[0];
            try
            {
                if (!Directory.Exists(folder))
                {
                    MessageBox.Show("プレイリストフォルダがありません。\nplaylist.xmlを確認して下さい。");
                    return;
                }
            }
            catch
            {
                MessageBox.Show("プレイリストフォルダがありません。\nplaylist.xmlを確認して下さい。");
                return;
            }
            // At most one PlayListWindow is kept: a new one is made when none exists or the last
            // was hidden, a minimized one is restored, and any other is focused.
            if (plsw == null || !plsw.IsVisible)
            {
                plsw = new PlayListWindow(this, folder);
                plsw.Show();
            }
            else if (plsw.WindowState == WindowState.Minimized)
            {
                plsw.WindowState = WindowState.Normal;
            }
            else
            {
                plsw.Focus();
            }
        }


        private void plylst_Folders_Click(object b, RoutedEventArgs e)//プレイリスト2
        {
            // The clicked item's position among its siblings selects the folder in playlistFolder,
            // so the submenu must list folders in that order; an index out of range lands in the
            // catch.
            MenuItem one_item = (MenuItem)b;
            MenuItem parent = (MenuItem)one_item.Parent;
            int folder_num = parent.Items.IndexOf(one_item);
            string folder;
            try
            {
                folder = playlistFolder[folder_num];
                if (!Directory.Exists(folder))
                {
                    MessageBox.Show("プレイリストフォルダがありません。\nplaylist.xmlを確認して下さい。");
                    return;
                }
            }
            catch
            {
                MessageBox.Show("プレイリストフォルダがありません。\nplaylist.xmlを確認して下さい。");
                return;
            }
            if (plsw == null || !plsw.IsVisible)
            {
                plsw = new PlayListWindow(this, playlistFolder[folder_num]);
                currentPlayListFolder = folder_num;
                plsw.Show();
            }
            else if (plsw.WindowState == WindowState.Minimized)
            {
                // currentPlayListFolder records the folder shown, so ReOpenFolder runs only when a
                // different folder is picked.
                if (currentPlayListFolder != folder_num)
                {
                    plsw.ReOpenFolder(playlistFolder[folder_num]);
                    currentPlayListFolder = folder_num;
                }
                plsw.WindowState = WindowState.Normal;
            }
            else
            {
                if (currentPlayListFolder != folder_num)
                {
                    plsw.ReOpenFolder(playlistFolder[folder_num]);
                    currentPlayListFolder = folder_num;
                }
                plsw.Focus();
            }
        }

        private void menu_CancelShift_Click(object b, RoutedEventArgs e)
        {
            // When no shift is set the method returns before AutoSave, so nothing is saved.
            if (shift_time == 0)
                return;
            int time = 0;
            shift_time = time;

            if (status.saveShift)
            {
                AutoSave();

            }
        }



        private void menu_JumpID_Click(object b, RoutedEventArgs e)
        {
            // Restores the cursor and forces the JumpID item enabled, with a matching colour from
            // MenuColor.
            Mouse.OverrideCursor = mouseCursor;
            menu_JumpID.IsEnabled = true;
            menu_JumpID.Foreground = MenuColor(menu_JumpID.IsEnabled);
        }

        //***シフト編集メニュー****

        private void AdvShiftMenu_del(object b, RoutedEventArgs e)
        {
            // Each entry's submenu holds the clicked action, so its parent's position in the outer
            // menu is the advShifts index; the menu must be built in advShifts order.
            MenuItem two_item = (MenuItem)((MenuItem)b).Parent;
            MenuItem parent = (MenuItem)two_item.Parent;
            int delIndex = parent.Items.IndexOf(two_item);
            advShifts.RemoveAt(delIndex);
            if (status.saveShift)
            {
                AutoSave();

            }
        }

        private void TextRemove_Click(object b, RoutedEventArgs e)
        {
            // Same nesting as AdvShiftMenu_del, applied to bookMarks.
            MenuItem two_item = (MenuItem)((MenuItem)b).Parent;
            MenuItem parent = (MenuItem)two_item.Parent;
            int delIndex = parent.Items.IndexOf(two_item);
            // The menu position doubles as the bookMarks index; the menu must be built in the
            // same order.
            bookMarks.RemoveAt(delIndex);
            if (status.saveShift)
            {
                AutoSave();
            }

        }

        private void menu_aShiftEdit_Click(object b, RoutedEventArgs e)
        {
            // Plays the bookmark whose entry holds the clicked item, found by position in the same
            // way as the delete handlers.
            MenuItem one_item = ((MenuItem)((MenuItem)b).Parent);
            MenuItem parent = (MenuItem)one_item.Parent;
            PlayMark(bookMarks[parent.Items.IndexOf(one_item)]);
        }

        private void AdvShiftMenu_edit(object b, RoutedEventArgs e)
        {

            // The dialog starts with the entry's position and shift, and only the shift is updated
            // from getAdvResult after the dialog returns true; cancelling leaves the entry and
            // saved data unchanged.
            MenuItem three_item = (MenuItem)((MenuItem)b).Parent;
            MenuItem parent = three_item.Parent as MenuItem;
            int index = parent.Items.IndexOf(three_item);
            AdvShiftWindow advWindow = new AdvShiftWindow(this, advShifts[index].Position, advShifts[index].Shift);
            advWindow.ShowDialog();
            if (advWindow.DialogResult == true)
            {
                advShifts[index].Shift = getAdvResult;
                if (status.saveShift)
                {
                    AutoSave();
                }
            }
        }

        private void AdvShiftMenu_name(object b, RoutedEventArgs e)
        {
            MenuItem three_item = (MenuItem)((MenuItem)b).Parent;
            MenuItem parent = three_item.Parent as MenuItem;
            int index = parent.Items.IndexOf(three_item);
            // The current name is prefilled; after the dialog returns true, the new name is read
            // from temp.
            TextBoxWindow tbWindow =
                    new TextBoxWindow(this, bookMarks[index].name, status.IsOSK, "名前の変更",false);
            tbWindow.ShowDialog();
            if (tbWindow.DialogResult == true)
            {
                bookMarks[index].name = temp;
                if (status.saveShift)
                {
                    AutoSave();
                }
            }
        }
        //***シフト編集メニュー****

        private void AdvShift_Click(object b, RoutedEventArgs e)
        {
            // Nothing is added while the media length is unknown or IsAfter is set.
            Duration duration = player.NaturalDuration;
            if (!duration.HasTimeSpan || IsAfter)
            {
                return;
            }
            else
            {
                foreach (var item in advShifts)
                {
                    TimeSpan ts = item.Position;
                    // Positions are compared at whole-second precision via hh:mm:ss strings, so
                    // 00:01:05.2 and 00:01:05.9 count as the same point and no second shift is
                    // added there.
                    if (ts.ToString(@"hh\:mm\:ss")
                        == CurrentTS.ToString(@"hh\:mm\:ss"))
                    {
                        return;
                    }
                }

                AdvShiftWindow advWindow = new AdvShiftWindow(this, CurrentTS, 0);
                advWindow.ShowDialog();
                if (advWindow.DialogResult == true)
                {
                    AdvanceShift adv = new AdvanceShift ();
                    adv.Position = CurrentTS;
                    adv.Shift = getAdvResult;
                    advShifts.Add(adv);
                    // SortAdvShift reorders the list after each add; the edit and delete handlers
                    // index advShifts by menu position.
                    SortAdvShift();
                    if(status.addBookAuto)
                    {
                        // With addBookAuto on, a bookmark named "拡張シフト" is added at the same
                        // position.
                        addBookMark(CurrentTS, "拡張シフト");
                    }
                    if (status.saveShift)
                    {
                        AutoSave();
                    }
                }
            }

        }

    }
}

/*
 * Controls playback for the main window: play/pause toggling, stopping, seeking, speed and aspect
 * changes, the position timer tick, audio-track menus, and the open, fail and end events for the
 * player types (0, 1 and 2). The methods share a set of flags: IsPlaying with the chk_IsPause
 * checkbox, IsMediaOpend, IsAfter with Ts_after, and the range pair range_start/range_end gated by
 * start_flag/range_flag. They also share the timers timer_scr, timer_bullet, timer_position and
 * timer_after. OnMediaOpened must set IsMediaOpend before it starts timer_position and calls
 * PlayMedia, because PlayMedia opens a file instead of toggling while that flag is false. End of
 * file is handled either at once (MediaEnded, Vlc_EndReached) or through integer codes passed from
 * QueueEndAction along pendingStopAction, pendingEndAction and pendingNextStop, each consumed
 * once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Resources;


namespace Cometan2
{
    public partial class MainWindow
    {
        /// <summary>
        /// Toggles between playing and paused. IsPlaying true means playing. When no media is open, it
        /// instead opens the first playlist entry once, or, with resume on, the newest history
        /// entry.
        /// </summary>
        public void PlayMedia() {
            // Playback resumes only when IsPlaying is false and the pause checkbox is checked. Any
            // other combination, including not playing with the box unchecked, takes the pause
            // branch.
            if (IsMediaOpend) {
                if (!IsPlaying && chk_IsPause.IsChecked.Value) {
                    activeStatusLabel.Visibility = ToVisibility(false);
                    // While IsAfter is set the player is held at the end, so only the flags and
                    // timers resume and the player itself is not started.
                    if (!IsAfter) {
                        if (range_flag) {
                            // Resuming at or past the range end starts over. For example, with
                            // range_end at 00:01:00 and CurrentTS at 00:01:05, the comments are
                            // cleared and the position goes back to range_start when a start is
                            // set, or else to zero.
                            if (CurrentTS >= range_end) {
                                activeCanvas.Children.Clear();
                                bulletStatus.InitCommentPos(true);
                                if (start_flag) {
                                    player.Position = range_start;
                                } else {
                                    player.Position = new TimeSpan();
                                }
                            }
                        }

                        player.Play();
                        // Only player type 0 gets its mute reapplied on resume: it is unmuted
                        // unless IsMute is set. The other types keep their current mute state.
                        int playerType = player.playerType;
                        switch (playerType) {
                            case 0:
                                if (!IsMute) {
                                    player.IsMuted = false;
                                }
                                break;
                        }
                    }
                    chk_IsPause.IsChecked = false;
                    IsPlaying = true;
                    // These two timers run only while playing; the pause branch, StopMedia and the
                    // range-end handling in PositionTimer_Tick all stop them.
                    timer_scr.Start();
                    timer_bullet.Start();

                    // Topmost follows the status setting only while playing; pausing and stopping
                    // always clear it.
                    if (status.IsTopMost == true) {
                        Topmost = true;
                    }
                } else {
                    timer_scr.Stop();
                    chk_IsPause.IsChecked = true;
                    timer_bullet.Stop();
                    IsPlaying = false;
                    if (!IsAfter) {
                        player.Pause();
                    }
                    // Pausing shows the current position, so a position of 75 seconds is shown as
                    // "00:01:15".
                    string position = CurrentTS.ToString("hh\\:mm\\:ss");
                    ShowMessage(position, false);
                    Topmost = false;
                }
            } else if (IsFirstOpen) {
                // firstPlayList is cleared before opening, so only the first call opens
                // playlist[0]. Later calls with no media open go to the resume branch.
                if (firstPlayList && playlist.Count > 0) {
                    firstPlayList = false;
                    string[] files = { playlist[0] };
                    OpenFiles(files);
                } else if (status.resume) {
                    // With resume on but an empty history, nothing is opened and the call does
                    // nothing.
                    if (resume.Nodes.Count > 0) {
                        string[] files = resume.GetHistory(1);
                        OpenFiles(files);
                    }
                }
            }
        }

        /// <summary>
        /// Puts the player into a paused, rewound state with the comment canvas cleared. IsAfter is
        /// also cleared, so the position tick reads the real player position again.
        /// </summary>
        private void StopMedia()
        {
            IsPlaying = false;
            chk_IsPause.IsChecked = true;
            activeStatusLabel.Visibility = ToVisibility(false);
            timer_scr.Stop();
            timer_bullet.Stop();
            // With a start range set, the player is paused and moved to range_start instead of
            // stopped, so the next PlayMedia starts from the range start.
            if (start_flag) {
                player.Pause();
                player.Position = range_start;
            } else {
                player.Stop();
            }
            IsAfter = false;
            Topmost = false;
            activeCanvas.Children.Clear();
            bulletStatus.InitCommentPos(true);
            // The comment list is rescrolled only when auto-scroll is on, media is open and
            // comments exist, and when either the dgw window or the side panel is visible.
            if (status.IsAutoScroll && DataContext != null && IsMediaOpend && cd != null && cd.Count > 0) {
                if (dgw != null) {
                    if (dgw.IsVisible) {
                        comment_reload();
                    } else if (dockPanel_side.Visibility == Visibility.Visible) {
                        comment_reload();
                    }
                } else if (dockPanel_side.Visibility == Visibility.Visible) {
                    comment_reload();
                }
            }
        }

        private void OpenFile(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenFilePicker();
        }

        private void AspectDefault(object sender, RoutedEventArgs e)
        {
            // A height ratio of 0 selects the default uniform stretch; the width value is stored
            // but has no effect on that branch.
            SetAspect(0, 16);
        }

        /// <summary>
        /// A height ratio of 0 means the default: uniform stretch with NaN width and height, so
        /// layout sizes the player. Any other value fills, and FitPlayerToAspect applies the sizing.
        /// </summary>
        private void SetAspect(double heightRatio, double widthRatio)
        {
            aspectHeight = heightRatio;
            aspectWidth = widthRatio;
            if (aspectHeight == 0d) {
                player.Stretch = Stretch.Uniform;
                player.Height = double.NaN;
                player.Width = double.NaN;
            } else {
                player.Stretch = Stretch.Fill;
                FitPlayerToAspect();
            }
        }

        private void asTo4_3(object sender, System.Windows.RoutedEventArgs e)
        {
            // 12 to 16 height to width is the 4:3 shape. Each handler below passes height first,
            // then width.
            SetAspect(12, 16);
        }

        private void asTo16_9(object sender, System.Windows.RoutedEventArgs e)
        {
            SetAspect(9, 16);
        }

        private void asTo185_100(object sender, System.Windows.RoutedEventArgs e)
        {
            // 10 to 18.5 gives the 1.85:1 width-to-height shape.
            SetAspect(10, 18.5);
        }

        private void asTo235_100(object sender, System.Windows.RoutedEventArgs e)
        {
            // 10 to 23.5 gives the 2.35:1 width-to-height shape.
            SetAspect(10, 23.5);
        }

        private void asSpeedChange(double ratio)
        {
            // Without a known duration the call is ignored entirely and speed_ratio keeps its old
            // value.
            if (player.NaturalDuration.HasTimeSpan) {
                speed_ratio = ratio;
                player.SpeedRatio = speed_ratio;
                string speedText = "";
                switch (player.playerType) {
                    case 0:
                        // The percent is SpeedRatio rounded to two places, times 100, then
                        // truncated to an int, so a ratio of 1.5 shows "150%".
                        speedText = ((int)(System.Math.Round(player.SpeedRatio, 2) * 100)).ToString();
                        break;
                    case 1:
                        // For player type 1 no percent is shown. Comments on screen follow the new
                        // speed through speed_ratio, so nothing is reissued.
                        break;
                    case 2:
                        speedText = ((int)(System.Math.Round(player.SpeedRatio, 2) * 100)).ToString();
                        break;
                }
                // An empty text (type 1, or any type not listed) shows no message.
                if (!(speedText.Equals(""))) {
                    ShowMessage(speedText + "%", false);
                }
            }
        }

        private void asSpeedChangeReset(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            string header = item.Header.ToString();
            // The header's first and last characters are dropped and the rest is parsed as an
            // integer percent. For example, a header "[150]" gives "150" and a ratio of 1.5.
            // int.Parse throws if the inner text is not a whole number.
            string percentText = header.Substring(1, header.Length - 2);
            int percent = int.Parse(percentText);
            double ratio = (double)(percent / 100d);
            asSpeedChange(ratio);
        }

        private void SpeedDown()
        {
            double ratio = player.SpeedRatio;
            // Steps by 0.1 and stops at 0.1 (10%), so the speed never reaches zero.
            asSpeedChange(System.Math.Max(ratio - 0.1, 0.1));
        }

        private void SpeedUp()
        {
            double ratio = player.SpeedRatio;
            // No upper bound is applied here; each call adds 0.1 to the player's current ratio.
            asSpeedChange(ratio + 0.1);
        }

        private void SeekBar_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (player.NaturalDuration.HasTimeSpan) {
                Point point = System.Windows.Input.Mouse.GetPosition(seekbar);
                // The time under the pointer is its fraction of the bar width times the duration,
                // truncated to whole seconds. For example, with a 600 s file and the pointer at
                // 150 of 300 px, this gives 300 s and the tooltip "00:05:00".
                double seconds = player.NaturalDuration.TimeSpan.TotalSeconds * (point.X / seekbar.ActualWidth);
                TimeSpan time = new TimeSpan(0, 0, (int)seconds);
                seekbar.ToolTip = time.ToString();
            }
        }

        public void JumpPos(TimeSpan ts)
        {
            // A target at or before range_start, at or after range_end, or beyond the duration is
            // dropped without any change. A jump exactly to range_start is therefore refused too.
            if (start_flag) {
                if (ts <= range_start) {
                    return;
                }
            }
            if (range_flag) {
                if (ts >= range_end) {
                    return;
                }
            }
            if (ts > player.NaturalDuration) {
                return;
            }
            // A jump always leaves the after-end hold, so the tick reads the player position
            // again.
            IsAfter = false;
            bool resetComments = false;
            int currentSeconds = (int)player.Position.TotalSeconds;
            int targetSeconds = (int)ts.TotalSeconds;
            // Comment positions are fully reset only on a long backward jump, where the target is
            // below the current time minus the target. For example, from 100 s a jump to 40 s
            // resets (40 < 60), while a jump to 60 s does not (60 < 40 is false). Forward jumps
            // never reset.
            if (targetSeconds < currentSeconds - targetSeconds) {
                resetComments = true;
            }
            int playerType = player.playerType;
            switch (playerType) {
                case 2:
                    // For player type 2 the pause checkbox state is stored in
                    // axAxVLC.tempPauseState before the position is set.
                    axAxVLC.tempPauseState = chk_IsPause.IsChecked.Value;
                    break;
            }
            player.Position = ts;
            activeCanvas.Children.Clear();
            bulletStatus.InitCommentPos(resetComments);
            // The seek keeps the pause state: a paused player is paused again and the comment list
            // is rescrolled under the same conditions as in StopMedia, otherwise play continues.
            if ((chk_IsPause.IsChecked.Value)) {
                player.Pause();
                if (((status.IsAutoScroll && DataContext != null) && IsMediaOpend)) {
                    if (cd != null) {
                        if (cd.Count > 0) {
                            if (dgw != null) {
                                if (dgw.IsVisible) {
                                    comment_reload();
                                } else if (dockPanel_side.Visibility == Visibility.Visible) {
                                    comment_reload();
                                }
                            } else if (dockPanel_side.Visibility == Visibility.Visible) {
                                comment_reload();
                            }
                        }
                    }
                }
            } else {
                player.Play();
            }
        }

        private void SeekBar_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (player.NaturalDuration.HasTimeSpan) {
                Point point = e.GetPosition(seekbar);
                double width = seekbar.ActualWidth;
                double seconds = seekbar.Maximum * (point.X / width);
                TimeSpan time = new TimeSpan(0, 0, (int)seconds);
                JumpPos(time);
            }
        }
        public bool infoMode {
            // Setting this to true draws the info at once, and PositionTimer_Tick redraws it on
            // each tick while it stays true. Setting it to false hides both labels.
            get {
                return _infoMode;
            } set {
                _infoMode = value;
                if (_infoMode) {
                    ShowInfo();
                    return;
                }
                activeStatusLabel.Visibility = ToVisibility(false);
                activeDownStatusLabel.Visibility = ToVisibility(false);
            }
        }
        private void ShowInfo()
        {
            // The time label is always refreshed. The lower label is rebuilt only when IsLoading
            // is false, so during loading it keeps its previous text.
            activeStatusLabel.Visibility = ToVisibility(true);
            activeDownStatusLabel.Visibility = ToVisibility(true);
            activeStatusLabel.Content = CurrentTS.ToString("hh\\:mm\\:ss");
            int commentCount = 0;
            if ((cd != null)) {
                commentCount = cd.Count;
            }
            if ((IsLoading == false)) {
                string info = "server:";
                string serverName = "";
                int server = current_server;
                // Server 0 is shown by a fixed name. Any other value n uses plugins[n - 1], so
                // server 1 is the first plugin.
                switch (server) {
                    case 0:
                        serverName = "hima\n";
                        break;
                    default:
                        CommentPlugin.CommentIPlugin plugin = plugins[current_server - 1];
                        serverName = plugin.viewName + "\n";
                        break;
                }
                info += serverName;
                info = info + "id:" + current_id + "\n";
                info = info + "shift:" + shift_time.ToString();
                // TotalShift already includes shift_time. For example, shift_time 3 with an
                // advanced shift of 2 gives "shift:3 + 5", and the added part is left out when
                // TotalShift is 0.
                if ((TotalShift != 0)) {
                    info = info + " + " + TotalShift.ToString() + "\n";
                } else {
                    info = info + "\n";
                }
                info = info + "comment:" + commentCount.ToString();
                activeDownStatusLabel.Content = info;
            }
        }

        /// <summary>
        /// Sums Shift over advShifts[0] through advShifts[index] inclusive. For example, shifts 2,
        /// -1 and 4 with index 1 give 1. index must lie within advShifts.
        /// </summary>
        public int GetTotalAdvShift(int index)
        {
            int total = 0;
            for (int i = 0; i <= index; i++) {
                total = total + advShifts[i].Shift;
            }
            return total;
        }

        private void PositionTimer_Tick(object sender, EventArgs e)
        {
            // While IsAfter is set the player is not read; the clock shows the frozen Ts_after
            // instead, and neither the shift, the range nor the seek bar is updated.
            if (!IsAfter) {
                CurrentTS = player.Position;
                if ((advShifts != null)) {
                    if ((advShifts.Count > 0)) {
                        // The scan runs from the last entry back and takes the first one whose
                        // Position is at or before CurrentTS, then sums all shifts up to it. For
                        // example, with entries at 10 s (+2) and 60 s (+3): at 30 s the result is
                        // 2, at 90 s it is 5, and at 5 s no entry matches, index ends at -1 and
                        // the shift is 0.
                        int index = advShifts.Count - 1;
                        for (; index >= 0; index--) {
                            if ((CurrentTS >= advShifts[index].Position)) {
                                currentAdvShift = GetTotalAdvShift(index);
                                break;
                            }
                        }
                        if ((index < 0)) {
                            currentAdvShift = 0;
                        }
                    } else {
                        currentAdvShift = 0;
                    }
                } else {
                    currentAdvShift = 0;
                }
                TotalShift = shift_time + currentAdvShift;
                // Math.Abs drops the sign, so a TotalShift of -7 and of +7 both give a 7-second
                // span; the sign survives only in TotalShift.
                ts_TotalShift = new TimeSpan(0, 0, System.Math.Abs(TotalShift));
                // Playback that falls before range_start is pulled forward to it on this tick.
                if (start_flag) {
                    if (CurrentTS < range_start) {
                        player.Position = range_start;
                        CurrentTS = range_start;
                    }
                }
                if (range_flag) {
                    // Passing range_end pauses everything as the pause branch of PlayMedia does,
                    // then applies the end mode in the order repeat, stop at end, or hold at the
                    // end.
                    if (CurrentTS > range_end) {
                        timer_scr.Stop();
                        chk_IsPause.IsChecked = true;
                        timer_bullet.Stop();
                        IsPlaying = false;
                        player.Pause();
                        IsAfter = false;
                        Topmost = false;
                        if (status.IsRepeat == true) {
                            activeCanvas.Children.Clear();
                            bulletStatus.InitCommentPos(true);
                            if (start_flag) {
                                player.Position = range_start;
                                CurrentTS = range_start;
                            } else {
                                player.Position = new TimeSpan();
                                CurrentTS = new TimeSpan();
                            }
                            // After the pause above, IsPlaying is false and the checkbox is
                            // checked, so PlayMedia takes its resume branch and repeat playback
                            // continues from the rewound position.
                            PlayMedia();
                        } else if (status.IsStopEnd == true) {
                            activeCanvas.Children.Clear();
                            bulletStatus.InitCommentPos(true);
                            if (start_flag) {
                                player.Position = range_start;
                                CurrentTS = range_start;
                            } else {
                                player.Position = new TimeSpan();
                                CurrentTS = new TimeSpan();
                            }
                            if (status.IsAutoScroll && DataContext != null && IsMediaOpend && cd != null && cd.Count > 0) {
                                if (dgw != null) {
                                    if (dgw.IsVisible) {
                                        comment_reload();
                                    } else if (dockPanel_side.Visibility == Visibility.Visible) {
                                        comment_reload();
                                    }
                                } else if (dockPanel_side.Visibility == Visibility.Visible) {
                                    comment_reload();
                                }
                            }
                        } else {
                            // With neither repeat nor stop-at-end, the player stays paused at
                            // range_end and shows that time.
                            player.Position = range_end;
                            CurrentTS = range_end;
                            string endText = range_end.ToString("hh\\:mm\\:ss");
                            ShowMessage(endText, false);
                        }
                    }
                }
                seekbar.Value = CurrentTS.TotalSeconds;
            } else {
                CurrentTS = Ts_after;
            }
            // The clock label and the info refresh run on every tick, in both the normal and the
            // after-end states.
            label_current.Content = CurrentTS.ToString("hh\\:mm\\:ss");
            if (infoMode) {
                ShowInfo();
            }
        }

        private void Vlc_TimeChanged(object sender, AxAXVLC.DVLCEvents_MediaPlayerTimeChangedEvent e)
        {
            // The first play is cut short as soon as a duration is known: audio is muted,
            // FirstPause is set and the player is stopped. Vlc_FirstPause checks FirstPause. Until
            // a duration exists, each event returns and FirstPlay stays set.
            if ((player.FirstPlay)) {
                if (!player.NaturalDuration.HasTimeSpan) {
                    return;
                }
                player.FirstPlay = false;
                axAxVLC.axVLC2.audio.mute = true;
                player.FirstPause = true;
                player.Stop();
            }
        }

        private void Vlc_FirstPause(object sender, EventArgs e)
        {
            // Runs only once per open. It performs the shared open handling, then restores the
            // user's mute state (is_mute) and the volume from the slider that were overridden
            // during the muted first start.
            if ((player.FirstPause)) {
                player.FirstPause = false;
                OnMediaOpened();
                IsMute = is_mute;
                player.Volume = slider_Volume.Value;
            }
        }

        private void Vlc_EndReached(object sender, EventArgs e)
        {
            // The checks run in the same priority as QueueEndAction: repeat, auto-next, stop at
            // end, random, then hold. In the repeat case StopMedia leaves IsPlaying false with the
            // checkbox checked, so the following PlayMedia resumes from the start or from
            // range_start.
            axAxVLC.EndReached();
            if (status.IsRepeat) {
                StopMedia();
                PlayMedia();
            } else if (status.IsAutoNext) {
                StopMedia();
                NextMovie();
            } else if (status.IsStopEnd) {
                StopMedia();
            } else if (status.IsRandom) {
                StopMedia();
                RandomMovie();
            } else {
                // With no comments there is nothing to show after the end. Because IsPlaying is still
                // set while playing, PlayMedia takes its pause branch here.
                if ((cd == null || cd.Count == 0)) {
                    PlayMedia();
                    return;
                }
                // The hold keeps the last frame paused. IsAfter makes the tick show Ts_after, the
                // full duration, while timer_after runs.
                player.Pause();
                IsAfter = true;
                Ts_after = player.NaturalDuration.TimeSpan;
                timer_after.Start();
            }
        }

        /// <summary>
        /// Handles a deferred open request held in pendingOpen. It is cleared before acting so it runs
        /// once. Code 1 sets reloadFlag and reloads the current source, code 2 only toggles playback, and
        /// any other code is dropped.
        /// </summary>
        private void ProcessPendingOpen()
        {
            if (pendingOpen != 0) {
                int pending = pendingOpen;
                pendingOpen = 0;
                switch (pending) {
                    case 1:
                        reloadFlag = 1;
                        break;
                    case 2:
                        PlayMedia();
                        return;
                    default:
                        return;
                }
                // Only code 1 reaches this point: assigning current_source to Source again, after
                // reloadFlag is set, is what reloads the file.
                player.Source = current_source;
            }
        }

        /// <summary>
        /// Second stage of the deferred end-of-file chain: pendingEndAction is consumed once and cleared. Code 2
        /// also sets pendingNextStop so ProcessPendingNextStop stops the player afterwards. Code 3 sets pendingStopAction to
        /// 6, which comes back here as code 4.
        /// </summary>
        private void ProcessPendingEndAction()
        {
            if (pendingEndAction != 0) {
                int action = pendingEndAction;
                pendingEndAction = 0;
                switch (action) {
                    case 1:
                        PlayMedia();
                        break;
                    case 2:
                        NextMovie();
                        pendingNextStop = 1;
                        break;
                    case 3:
                        // Full trace for random mode: QueueEndAction sets stop code 4,
                        // ProcessPendingStopAction turns it into end code 3 and stops, this case
                        // picks a random file and sets stop code 6, that becomes end code 4, and
                        // case 4 stops and then plays unless StartPause is on.
                        RandomMovie();
                        pendingStopAction = 6;
                        break;
                    case 4:
                        StopMedia();
                        // With StartPause on, the newly opened file is left stopped instead of
                        // started.
                        if (!status.StartPause) {
                            PlayMedia();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// First stage of the chain: pendingStopAction codes from QueueEndAction map to pendingEndAction codes (1 to 1, 2 to
        /// 2, 4 to 3, 6 to 4). Mapped codes, and code 3 which maps to nothing, end with StopMedia.
        /// </summary>
        private void ProcessPendingStopAction()
        {
            if (pendingStopAction != 0) {
                int action = pendingStopAction;
                pendingStopAction = 0;
                // The value is cleared before the switch, so each queued code is acted on once
                // even if the called methods queue a new one.
                switch (action) {
                    case 1:
                        pendingEndAction = 1;
                        break;
                    case 2:
                        pendingEndAction = 2;
                        break;
                    case 3:
                        break;
                    case 4:
                        pendingEndAction = 3;
                        break;
                    case 6:
                        pendingEndAction = 4;
                        break;
                    // With no comments loaded the player just stops. Otherwise the position is
                    // held at the end with IsAfter set, so the clock reads Ts_after while timer_after
                    // runs.
                    case 5:
                        if ((cd == null || cd.Count == 0)) {
                            StopMedia();
                            return;
                        }
                        player.Position = player.NaturalDuration.TimeSpan;
                        IsAfter = true;
                        Ts_after = player.NaturalDuration.TimeSpan;
                        timer_after.Start();
                        return;
                    default:
                        return;
                }
                // Reached for codes 1, 2, 3, 4 and 6; codes 5 and unknown values return before it.
                StopMedia();
            }
        }

        private void ProcessPendingNextStop()
        {
            if (pendingNextStop != 0) {
                int step = pendingNextStop;
                pendingNextStop = 0;
                // Only step 1 stops the player; any other nonzero value is just cleared.
                if (step == 1) {
                    StopMedia();
                }
            }
        }

        /// <summary>
        /// Only AutoNext acts at once, by queuing pendingEndAction 2 and stopping. The other modes are queued in
        /// pendingStopAction for ProcessPendingStopAction. The checks run in priority order: repeat, next, stop,
        /// random, then hold at end.
        /// </summary>
        private void QueueEndAction()
        {
            // Trace for repeat: stop code 1 becomes end code 1 with a StopMedia, and then
            // ProcessPendingEndAction calls PlayMedia. AutoNext instead queues end code 2
            // directly, so NextMovie runs and then pendingNextStop 1 stops the player.
            if (status.IsRepeat == true) {
                pendingStopAction = 1;
            } else if (status.IsAutoNext == true) {
                pendingEndAction = 2;
                StopMedia();
            } else if (status.IsStopEnd == true) {
                pendingStopAction = 3;
            } else if (status.IsRandom == true) {
                pendingStopAction = 4;
            } else {
                pendingStopAction = 5;
            }
        }

        private void MediaOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            OnMediaOpened();
        }

        private void BuildAudioTrackMenu()
        {
            // Menu entries are numbered from 1 to match the track numbers passed to AudioTrack.
            // Each movie starts with an empty menu.
            menu_AudioTrack.Items.Clear();
            audioTrackCount = player.CountAudioTrack;
            if ((audioTrackCount != 0)) {
                int playerType = player.playerType;
                switch (playerType) {
                    case 1:
                        for (int track = 1; track <= audioTrackCount; track++) {
                            MenuItem item = new MenuItem();
                            // For type 1 the headers are numbered labels; type 2 uses the player's
                            // own track names. Other player types leave the menu empty.
                            item.Header = "オーディオ" + track.ToString();
                            item.IsCheckable = true;
                            item.Foreground = MenuColor(true, true);
                            menu_AudioTrack.Items.Add(item);
                            // The handler is attached after the item is added; checking an item
                            // does not uncheck the other items here.
                            item.Checked += new System.Windows.RoutedEventHandler(AudioTrackMenu_Checked);
                        }
                        break;
                    case 2:
                        for (int track = 1; track <= audioTrackCount; track++) {
                            MenuItem item = new MenuItem();
                            item.Header = player.TrackName(track);
                            item.IsCheckable = true;
                            item.Foreground = MenuColor(true, true);
                            menu_AudioTrack.Items.Add(item);
                            item.Checked += new System.Windows.RoutedEventHandler(AudioTrackMenu_Checked);
                        }
                        break;
                }
            }
        }

        private void AudioTrackMenu_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Ignored while isAudioTrackUpdating is set.
            if (!(isAudioTrackUpdating)) {
                MenuItem item = (MenuItem)sender;
                MenuItem parent = (MenuItem)item.Parent;
                // The item's place in its parent menu plus one gives the track number, so the
                // third item selects track 3.
                int index = parent.Items.IndexOf(item);
                ChangeAudioTrack(index + 1);
            }
        }

        private void ChangeAudioTrack(int track)
        {
            try {
                // Hit testing on the skin is turned off during the switch, and the finally block
                // restores it even if AudioTrack throws.
                grid_skin.IsHitTestVisible = false;
                player.AudioTrack(track);
                int playerType = player.playerType;
                switch (playerType) {
                    case 1:
                        ShowMessage("Audio" + track.ToString(), false);
                        break;
                    case 2:
                        ShowMessage(player.TrackName(track), false);
                        break;
                }
            } finally {
                grid_skin.IsHitTestVisible = true;
            }
        }

        private void OnMediaOpened()
        {
            // A successful open clears the MediaFailed retry count. IsMediaOpend stays false
            // during setup so PlayMedia cannot toggle a half-prepared player.
            reloadRetryCount = 0;
            IsMediaOpend = false;
            TimeSpan time;
            // -1 marks each resume value as absent; only values read from history replace them.
            int vpos = -1;
            int startRange = -1;
            int endRange = -1;
            int aspect = -1;
            double volume = -1;
            if (player.NaturalDuration.HasTimeSpan) {
                mediaDuration = player.NaturalDuration.TimeSpan;
                if (status.IsAjustSize) {
                    ChangeSpecSize(1);
                }
                resume.AddFileRenew(current_source);
                // Resume data is read only for a file already in history. Range values are fetched
                // only when a saved position exists (vpos above -1).
                if (resume.IsContainFile(current_source)) {
                    if (status.resume) {
                        vpos = resume.GetVpos(current_source);
                        if (vpos > -1) {
                            startRange = resume.GetStartRange(current_source);
                            endRange = resume.GetEndRange(current_source);
                        }
                    }
                    if (status.resumeAspect) {
                        aspect = resume.GetAspect(current_source);
                    }
                    if (status.resumeVolume) {
                        volume = resume.GetVolume(current_source);
                    }
                }
                switch (player.playerType) {
                    case 1:
                    case 2:
                        BuildAudioTrackMenu();
                        break;
                }
            } else {
                mediaDuration = new TimeSpan();
            }
            // Without a duration these get zero, so the seek bars have a maximum of 0 and the
            // totals read "00:00:00".
            seekbar1.Maximum = mediaDuration.TotalSeconds;
            seekbar2.Maximum = mediaDuration.TotalSeconds;
            seekbar3.Maximum = mediaDuration.TotalSeconds;
            label_total1.Content = mediaDuration.ToString("hh\\:mm\\:ss");
            label_total2.Content = mediaDuration.ToString("hh\\:mm\\:ss");
            label_total3.Content = mediaDuration.ToString("hh\\:mm\\:ss");
            if (status.resumeAspect) {
                // Aspect codes map 1 to 4:3, 2 to 16:9, 3 to 1.85:1 and 4 to 2.35:1. Any other
                // code, including -1 for a file not in history, selects the default sizing.
                switch (aspect) {
                    case 1:
                        SetAspect(12, 16);
                        break;
                    case 2:
                        SetAspect(9, 16);
                        break;
                    case 3:
                        SetAspect(10, 18.5);
                        break;
                    case 4:
                        SetAspect(10, 23.5);
                        break;
                    default:
                        SetAspect(0, 16);
                        break;
                }
            }
            // A saved volume of 0 is applied; only the -1 marker is skipped.
            if (volume >= 0) {
                // The slider is updated with IsWindowReady cleared, and IsWindowReady is restored afterwards, so the
                // mute state stays; the player gets the volume here.
                IsWindowReady = false;
                slider_Volume.Value = volume;
                IsWindowReady = true;
                player.Volume = volume;
            }
            // Set before timer_position starts and before PlayMedia, which would otherwise try to
            // open a file instead of toggling.
            IsMediaOpend = true;
            timer_position.Start();
            ShowActualSizeTitle();
            bool resumed = false;
            // Saved positions are in units of 10 ms, so limit is the duration in those units. A
            // position resumes only after 4 s (400) and more than 2 s (200) before the end. For
            // example, a 600 s file gives a limit of 60000, and vpos 12345 resumes at 123.45 s.
            var limit = (int)(mediaDuration.TotalMilliseconds / 10);
            if (vpos > 400 && vpos < limit - 200) {
                resumed = true;
                time = new TimeSpan(0, 0, 0, 0, (int)(vpos * 10));
                if (time < mediaDuration) {
                    // For types 0 and 1 the player is started and paused before the position is
                    // set; type 2 has the position set directly.
                    switch (player.playerType) {
                        case 0:
                        case 1:
                            player.Play();
                            player.Pause();
                            break;
                    }
                    player.Position = time;
                }
            }
            // The end is applied before the start. The end must lie strictly inside the duration,
            // while the start may equal it. The ratio is the fraction of the file: for example,
            // endRange 30000 is 300 s, and in a 600 s file that gives 0.5.
            if (endRange > -1) {
                time = new TimeSpan(0, 0, 0, 0, (int)(endRange * 10));
                if (time < mediaDuration) {
                    var endRatio = time.TotalSeconds / mediaDuration.TotalSeconds;
                    setRangEnd(endRatio, time);
                }
            }
            if (startRange > -1) {
                time = new TimeSpan(0, 0, 0, 0, (int)(startRange * 10));
                if (time <= mediaDuration) {
                    var startRatio = time.TotalSeconds / mediaDuration.TotalSeconds;
                    setRange(startRatio, time);
                }
            }
            if (!status.StartPause) {
                PlayMedia();
            } else {
                // With StartPause on, types 0 and 1 still get one Play and Pause, unless the
                // resume seek above already did this.
                if (!resumed) {
                    switch (player.playerType) {
                        case 0:
                        case 1:
                            player.Play();
                            player.Pause();
                            break;
                    }
                }
            }
            if ((dgw != null)) {
                if ((dgw.IsVisible)) {
                    // When the dgw window is showing but inactive, TransMode is called on it and
                    // then this window is activated.
                    if (!(dgw.IsActive)) {
                        dgw.TransMode();
                        Activate();
                    }
                }
            }
        }

        private void MediaFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
        {
            // Speed is reset to 1 on failure, so a retried file starts at normal speed.
            IsMediaOpend = false;
            speed_ratio = 1;
            player.SpeedRatio = 1;
            StopMedia();
            // Up to three retries reload the same source by clearing Source and assigning it
            // again. For example, counts 0, 1 and 2 retry, and the fourth failure resets the count
            // and stops. OnMediaOpened also resets the count.
            if ((reloadRetryCount < 3)) {
                reloadRetryCount++;
                var source = player.Source;
                player.Source = null;
                player.Source = source;
            } else {
                reloadRetryCount = 0;
                StopMedia();
            }
        }

        private void Wmp_MediaError(object sender, AxWMPLib._WMPOCXEvents_MediaErrorEvent e)
        {
            // A playback error clears a pending open request through pendingOpen. If media was open, it is
            // marked closed and code 1 is queued for ProcessPendingOpen.
            axWmp.close();
            speed_ratio = 1;
            player.SpeedRatio = 1;
            if (IsMediaOpend) {
                IsMediaOpend = false;
                pendingOpen = 1;
                StopMedia();
            }
        }

        private void MediaEnded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same priority order as Vlc_EndReached: repeat, auto-next, stop at end, random, then
            // hold or pause.
            if (status.IsRepeat) {
                StopMedia();
                PlayMedia();
            } else if (status.IsAutoNext) {
                StopMedia();
                NextMovie();
            } else if (status.IsStopEnd) {
                StopMedia();
            } else if (status.IsRandom) {
                StopMedia();
                RandomMovie();
            } else {
                // Same end-of-file rules as Vlc_EndReached, minus its axAxVLC.EndReached call.
                if ((cd == null || cd.Count == 0)) {
                    PlayMedia();
                    return;
                }
                player.Pause();
                IsAfter = true;
                Ts_after = player.NaturalDuration.TimeSpan;
                timer_after.Start();
            }
        }

        private void CommentListView_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Passes false to ChangeCommentListView.
            ChangeCommentListView(false);
        }
    }
}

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
            MainWindow self = this;
            if (self.IsMediaOpend) {
                if (!self.IsPlaying && self.chk_IsPause.IsChecked.Value) {
                    self.activeStatusLabel.Visibility = ToVisibility(false);
                    if (!self.IsAfter) {
                        if (self.range_flag) {
                            // If an end point is set and the clock is at or past it, comments are
                            // reset and the player rewinds to the start point, or to zero, before
                            // playing.
                            if (self.CurrentTS >= self.range_end) {
                                self.activeCanvas.Children.Clear();
                                self.bulletStatus.InitCommentPos(true);
                                if (self.start_flag) {
                                    self.player.Position = self.range_start;
                                } else {
                                    self.player.Position = new TimeSpan();
                                }
                            }
                        }

                        self.player.Play();
                        int playerType = self.player.playerType;
                        switch (playerType) {
                            case 0:
                                // For player type 0, sound is restored on play unless the user
                                // muted it.
                                if (!self.IsMute) {
                                    self.player.IsMuted = false;
                                }
                                break;
                        }
                    }
                    self.chk_IsPause.IsChecked = false;
                    self.IsPlaying = true;
                    self.timer_scr.Start();
                    self.timer_bullet.Start();

                    if (self.status.IsTopMost == true) {
                        self.Topmost = true;
                    }
                } else {
                    self.timer_scr.Stop();
                    self.chk_IsPause.IsChecked = true;
                    self.timer_bullet.Stop();
                    self.IsPlaying = false;
                    if (!self.IsAfter) {
                        self.player.Pause();
                    }
                    // Shows the paused time as hh:mm:ss.
                    string position = self.CurrentTS.ToString("hh\\:mm\\:ss");
                    self.ShowMessage(position, false);
                    self.Topmost = false;
                }
            } else if (self.IsFirstOpen) {
                if (self.firstPlayList && self.playlist.Count > 0) {
                    self.firstPlayList = false;
                    string[] files = { self.playlist[0] };
                    self.OpenFiles(files);
                } else if (self.status.resume) {
                    if (self.resume.Nodes.Count > 0) {
                        string[] files = self.resume.GetHistory(1);
                        self.OpenFiles(files);
                    }
                }
            }
        }

        /// <summary>
        /// With a start point set, stopping pauses and seeks to that point instead of a full Stop,
        /// so the range stays in effect.
        /// </summary>
        private void StopMedia()
        {
            MainWindow self = this;
            self.IsPlaying = false;
            self.chk_IsPause.IsChecked = true;
            self.activeStatusLabel.Visibility = ToVisibility(false);
            self.timer_scr.Stop();
            self.timer_bullet.Stop();
            if (self.start_flag) {
                self.player.Pause();
                self.player.Position = self.range_start;
            } else {
                self.player.Stop();
            }
            self.IsAfter = false;
            self.Topmost = false;
            self.activeCanvas.Children.Clear();
            self.bulletStatus.InitCommentPos(true);
            // The comment list is rescrolled only when auto-scroll is on, media is open and
            // comments exist, and when either the dgw window or the side panel is visible.
            if (self.status.IsAutoScroll && self.DataContext != null && self.IsMediaOpend && self.cd != null && self.cd.Count > 0) {
                if (self.dgw != null) {
                    if (self.dgw.IsVisible) {
                        self.comment_reload();
                    } else if (self.dockPanel_side.Visibility == Visibility.Visible) {
                        self.comment_reload();
                    }
                } else if (self.dockPanel_side.Visibility == Visibility.Visible) {
                    self.comment_reload();
                }
            }
        }

        private void OpenFile(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow self = this;
            self.OpenFilePicker();
        }

        private void AspectDefault(object sender, RoutedEventArgs e)
        {
            MainWindow self = this;
            self.SetAspect(0, 16);
        }

        /// <summary>
        /// A height ratio of 0 means the default: uniform stretch with NaN width and height, so
        /// layout sizes the player. Any other value fills, and FitPlayerToAspect applies the sizing.
        /// </summary>
        private void SetAspect(double heightRatio, double widthRatio)
        {
            MainWindow self = this;
            self.aspectHeight = heightRatio;
            self.aspectWidth = widthRatio;
            if (self.aspectHeight == 0d) {
                self.player.Stretch = Stretch.Uniform;
                self.player.Height = double.NaN;
                self.player.Width = double.NaN;
            } else {
                self.player.Stretch = Stretch.Fill;
                self.FitPlayerToAspect();
            }
        }

        private void asTo4_3(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow self = this;
            self.SetAspect(12, 16);
        }

        private void asTo16_9(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow self = this;
            self.SetAspect(9, 16);
        }

        private void asTo185_100(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow self = this;
            self.SetAspect(10, 18.5);
        }

        private void asTo235_100(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow self = this;
            self.SetAspect(10, 23.5);
        }

        private void asSpeedChange(double ratio)
        {
            MainWindow self = this;
            // Speed is changed only once the media duration is known.
            if (self.player.NaturalDuration.HasTimeSpan) {
                self.speed_ratio = ratio;
                self.player.SpeedRatio = self.speed_ratio;
                string speedText = "";
                switch (self.player.playerType) {
                    case 0:
                        // Shows speed as a whole percent: 1.25 becomes 125. Rounding to two places
                        // first keeps 1.1 from truncating to 109.
                        speedText = ((int)(System.Math.Round(self.player.SpeedRatio, 2) * 100)).ToString();
                        break;
                    case 1:
                        // For player type 1 no percent is shown. Comments on screen follow the new
                        // speed through speed_ratio, so nothing is reissued.
                        break;
                    case 2:
                        speedText = ((int)(System.Math.Round(self.player.SpeedRatio, 2) * 100)).ToString();
                        break;
                }
                if (!(speedText.Equals(""))) {
                    self.ShowMessage(speedText + "%", false);
                }
            }
        }

        private void asSpeedChangeReset(object sender, RoutedEventArgs e)
        {
            MainWindow self = this;
            MenuItem item = (MenuItem)sender;
            string header = item.Header.ToString();
            // Drops the first and last character of the menu header. The rest must parse as an
            // integer percent, or int.Parse throws.
            string percentText = header.Substring(1, header.Length - 2);
            int percent = int.Parse(percentText);
            double ratio = (double)(percent / 100d);
            self.asSpeedChange(ratio);
        }

        private void SpeedDown()
        {
            MainWindow self = this;
            double ratio = self.player.SpeedRatio;
            // Steps by 0.1 and stops at 0.1 (10%), so the speed never reaches zero.
            self.asSpeedChange(System.Math.Max(ratio - 0.1, 0.1));
        }

        private void SpeedUp()
        {
            MainWindow self = this;
            double ratio = self.player.SpeedRatio;
            self.asSpeedChange(ratio + 0.1);
        }

        private void SeekBar_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MainWindow self = this;
            if (self.player.NaturalDuration.HasTimeSpan) {
                Point point = System.Windows.Input.Mouse.GetPosition(self.seekbar);
                // Tooltip time is the fraction of the bar width times the duration, truncated to
                // whole seconds. At x = 250 on a 500-wide bar of a 600 s file, that gives 300 s.
                double seconds = self.player.NaturalDuration.TimeSpan.TotalSeconds * (point.X / self.seekbar.ActualWidth);
                TimeSpan time = new TimeSpan(0, 0, (int)seconds);
                self.seekbar.ToolTip = time.ToString();
            }
        }

        public void JumpPos(TimeSpan ts)
        {
            MainWindow self = this;
            // Jumps are rejected at or before the start point, at or after the end point, or past
            // the duration.
            if (self.start_flag) {
                if (ts <= self.range_start) {
                    return;
                }
            }
            if (self.range_flag) {
                if (ts >= self.range_end) {
                    return;
                }
            }
            if (ts > self.player.NaturalDuration) {
                return;
            }
            self.IsAfter = false;
            bool resetComments = false;
            int currentSeconds = (int)self.player.Position.TotalSeconds;
            int targetSeconds = (int)ts.TotalSeconds;
            // A jump counts as a long backward jump when the target is less than half the current
            // position, and only then is comment placement fully reset. At 100 s, a jump to 40 s
            // gives 40 < 60 (reset), while a jump to 60 s gives 60 < 40 (no reset).
            if (targetSeconds < currentSeconds - targetSeconds) {
                resetComments = true;
            }
            int playerType = self.player.playerType;
            switch (playerType) {
                case 2:
                    // For player type 2 the pause state is recorded before the position changes.
                    self.axAxVLC.tempPauseState = self.chk_IsPause.IsChecked.Value;
                    break;
            }
            self.player.Position = ts;
            self.activeCanvas.Children.Clear();
            self.bulletStatus.InitCommentPos(resetComments);
            // A paused player is kept paused after the jump, and the comment list is rescrolled
            // under the same conditions as in StopMedia.
            if ((self.chk_IsPause.IsChecked.Value)) {
                self.player.Pause();
                if (((self.status.IsAutoScroll && self.DataContext != null) && self.IsMediaOpend)) {
                    if (self.cd != null) {
                        if (self.cd.Count > 0) {
                            if (self.dgw != null) {
                                if (self.dgw.IsVisible) {
                                    self.comment_reload();
                                } else if (self.dockPanel_side.Visibility == Visibility.Visible) {
                                    self.comment_reload();
                                }
                            } else if (self.dockPanel_side.Visibility == Visibility.Visible) {
                                self.comment_reload();
                            }
                        }
                    }
                }
            } else {
                self.player.Play();
            }
        }

        private void SeekBar_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MainWindow self = this;
            if (self.player.NaturalDuration.HasTimeSpan) {
                Point point = e.GetPosition(self.seekbar);
                double width = self.seekbar.ActualWidth;
                // The click target scales the bar's Maximum instead of the duration, and is
                // truncated to whole seconds.
                double seconds = self.seekbar.Maximum * (point.X / width);
                TimeSpan time = new TimeSpan(0, 0, (int)seconds);
                self.JumpPos(time);
            }
        }
        public bool infoMode {
            get {
                return _infoMode;
            } set {
                MainWindow self = this; bool mode = value;
                self._infoMode = mode;
                if (self._infoMode) {
                    self.ShowInfo();
                    return;
                }
                self.activeStatusLabel.Visibility = ToVisibility(false);
                self.activeDownStatusLabel.Visibility = ToVisibility(false);
            }
        }
        private void ShowInfo()
        {
            MainWindow self = this;
            self.activeStatusLabel.Visibility = ToVisibility(true);
            self.activeDownStatusLabel.Visibility = ToVisibility(true);
            self.activeStatusLabel.Content = self.CurrentTS.ToString("hh\\:mm\\:ss");
            int commentCount = 0;
            if ((self.cd != null)) {
                commentCount = self.cd.Count;
            }
            if ((self.IsLoading == false)) {
                string info = "server:";
                string serverName = "";
                int server = self.current_server;
                switch (server) {
                    case 0:
                        serverName = "hima\n";
                        break;
                    default:
                        // Server 0 has a fixed name. Any other value is a 1-based index into
                        // plugins.
                        CommentPlugin.CommentIPlugin plugin = self.plugins[self.current_server - 1];
                        serverName = plugin.viewName + "\n";
                        break;
                }
                info += serverName;
                info = info + "id:" + self.current_id + "\n";
                info = info + "shift:" + self.shift_time.ToString();
                if ((self.TotalShift != 0)) {
                    info = info + " + " + self.TotalShift.ToString() + "\n";
                } else {
                    info = info + "\n";
                }
                info = info + "comment:" + commentCount.ToString();
                self.activeDownStatusLabel.Content = info;
            }
        }

        /// <summary>
        /// Sums the shifts of entries 0 through index inclusive, so index must be below
        /// advShifts.Count. Shifts of 2, -1 and 5 with index 1 give 1.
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
            MainWindow self = this;
            if (!self.IsAfter) {
                self.CurrentTS = self.player.Position;
                if ((self.advShifts != null)) {
                    if ((self.advShifts.Count > 0)) {
                        // Scans from the last entry back and takes the cumulative shift at the
                        // first entry whose position is not after the clock. If no entry is
                        // reached, index ends at -1 and the shift is zero.
                        int index = self.advShifts.Count - 1;
                        for (; index >= 0; index--) {
                            if ((self.CurrentTS >= self.advShifts[index].Position)) {
                                self.currentAdvShift = self.GetTotalAdvShift(index);
                                break;
                            }
                        }
                        if ((index < 0)) {
                            self.currentAdvShift = 0;
                        }
                    } else {
                        self.currentAdvShift = 0;
                    }
                } else {
                    self.currentAdvShift = 0;
                }
                self.TotalShift = self.shift_time + self.currentAdvShift;
                // The sign stays in TotalShift; this TimeSpan holds only its magnitude in seconds.
                self.ts_TotalShift = new TimeSpan(0, 0, System.Math.Abs(self.TotalShift));
                // Playback is never allowed to show a time before the start point.
                if (self.start_flag) {
                    if (self.CurrentTS < self.range_start) {
                        self.player.Position = self.range_start;
                        self.CurrentTS = self.range_start;
                    }
                }
                // Passing the end point pauses playback. Repeat rewinds and plays, stop-at-end
                // rewinds and rescrolls, and otherwise the clock is pinned at the end point.
                if (self.range_flag) {
                    if (self.CurrentTS > self.range_end) {
                        self.timer_scr.Stop();
                        self.chk_IsPause.IsChecked = true;
                        self.timer_bullet.Stop();
                        self.IsPlaying = false;
                        self.player.Pause();
                        self.IsAfter = false;
                        self.Topmost = false;
                        if (self.status.IsRepeat == true) {
                            self.activeCanvas.Children.Clear();
                            self.bulletStatus.InitCommentPos(true);
                            if (self.start_flag) {
                                self.player.Position = self.range_start;
                                self.CurrentTS = self.range_start;
                            } else {
                                self.player.Position = new TimeSpan();
                                self.CurrentTS = new TimeSpan();
                            }
                            self.PlayMedia();
                        } else if (self.status.IsStopEnd == true) {
                            self.activeCanvas.Children.Clear();
                            self.bulletStatus.InitCommentPos(true);
                            if (self.start_flag) {
                                self.player.Position = self.range_start;
                                self.CurrentTS = self.range_start;
                            } else {
                                self.player.Position = new TimeSpan();
                                self.CurrentTS = new TimeSpan();
                            }
                            if (self.status.IsAutoScroll && self.DataContext != null && self.IsMediaOpend && self.cd != null && self.cd.Count > 0) {
                                if (self.dgw != null) {
                                    if (self.dgw.IsVisible) {
                                        self.comment_reload();
                                    } else if (self.dockPanel_side.Visibility == Visibility.Visible) {
                                        self.comment_reload();
                                    }
                                } else if (self.dockPanel_side.Visibility == Visibility.Visible) {
                                    self.comment_reload();
                                }
                            }
                        } else {
                            self.player.Position = self.range_end;
                            self.CurrentTS = self.range_end;
                            string endText = self.range_end.ToString("hh\\:mm\\:ss");
                            self.ShowMessage(endText, false);
                        }
                    }
                }
                self.seekbar.Value = self.CurrentTS.TotalSeconds;
            } else {
                // After the end, the clock shows the held time rather than the player position.
                self.CurrentTS = self.Ts_after;
            }
            self.label_current.Content = self.CurrentTS.ToString("hh\\:mm\\:ss");
            if (self.infoMode) {
                self.ShowInfo();
            }
        }

        private void Vlc_TimeChanged(object sender, AxAXVLC.DVLCEvents_MediaPlayerTimeChangedEvent e)
        {
            MainWindow self = this;
            // VLC raises time changes before the duration may be known. The first change is
            // ignored until the duration exists. Then the audio is muted, FirstPause is flagged
            // and the player is stopped, so Vlc_FirstPause can finish opening.
            if ((self.player.FirstPlay)) {
                if (!self.player.NaturalDuration.HasTimeSpan) {
                    return;
                }
                self.player.FirstPlay = false;
                self.axAxVLC.axVLC2.audio.mute = true;
                self.player.FirstPause = true;
                self.player.Stop();
            }
        }

        private void Vlc_FirstPause(object sender, EventArgs e)
        {
            MainWindow self = this;
            // Runs only once per open. It performs the shared open handling, then restores the
            // user's mute state (is_mute) and the volume from the slider that were overridden
            // during the muted first start.
            if ((self.player.FirstPause)) {
                self.player.FirstPause = false;
                self.OnMediaOpened();
                self.IsMute = self.is_mute;
                self.player.Volume = self.slider_Volume.Value;
            }
        }

        private void Vlc_EndReached(object sender, EventArgs e)
        {
            MainWindow self = this;
            self.axAxVLC.EndReached();
            if (self.status.IsRepeat) {
                self.StopMedia();
                self.PlayMedia();
            } else if (self.status.IsAutoNext) {
                self.StopMedia();
                self.NextMovie();
            } else if (self.status.IsStopEnd) {
                self.StopMedia();
            } else if (self.status.IsRandom) {
                self.StopMedia();
                self.RandomMovie();
            } else {
                // With no comments there is nothing to show after the end. Because IsPlaying is still
                // set while playing, PlayMedia takes its pause branch here.
                if ((self.cd == null || self.cd.Count == 0)) {
                    self.PlayMedia();
                    return;
                }
                // Otherwise playback pauses but the clock is held at the full duration with
                // IsAfter set. PositionTimer_Tick then shows Ts_after instead of the player
                // position.
                self.player.Pause();
                self.IsAfter = true;
                self.Ts_after = self.player.NaturalDuration.TimeSpan;
                self.timer_after.Start();
            }
        }

        /// <summary>
        /// Handles a deferred open request held in pendingOpen. It is cleared before acting so it runs
        /// once. Code 1 sets reloadFlag and reloads the current source, code 2 only toggles playback, and
        /// any other code is dropped.
        /// </summary>
        private void ProcessPendingOpen()
        {
            MainWindow self = this;
            if (self.pendingOpen != 0) {
                int pending = self.pendingOpen;
                self.pendingOpen = 0;
                switch (pending) {
                    case 1:
                        self.reloadFlag = 1;
                        break;
                    case 2:
                        self.PlayMedia();
                        return;
                    default:
                        return;
                }
                self.player.Source = self.current_source;
            }
        }

        /// <summary>
        /// Second stage of the deferred end-of-file chain: pendingEndAction is consumed once and cleared. Code 2
        /// also sets pendingNextStop so ProcessPendingNextStop stops the player afterwards. Code 3 sets pendingStopAction to
        /// 6, which comes back here as code 4.
        /// </summary>
        private void ProcessPendingEndAction()
        {
            MainWindow self = this;
            if (self.pendingEndAction != 0) {
                int action = self.pendingEndAction;
                self.pendingEndAction = 0;
                switch (action) {
                    case 1:
                        self.PlayMedia();
                        break;
                    case 2:
                        self.NextMovie();
                        self.pendingNextStop = 1;
                        break;
                    case 3:
                        self.RandomMovie();
                        self.pendingStopAction = 6;
                        break;
                    // Stops and rewinds, then resumes playback unless the settings ask to start
                    // paused.
                    case 4:
                        self.StopMedia();
                        if (!self.status.StartPause) {
                            self.PlayMedia();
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
            MainWindow self = this;
            if (self.pendingStopAction != 0) {
                int action = self.pendingStopAction;
                self.pendingStopAction = 0;
                switch (action) {
                    case 1:
                        self.pendingEndAction = 1;
                        break;
                    case 2:
                        self.pendingEndAction = 2;
                        break;
                    case 3:
                        break;
                    case 4:
                        self.pendingEndAction = 3;
                        break;
                    case 6:
                        self.pendingEndAction = 4;
                        break;
                    // With no comments loaded the player just stops. Otherwise the position is
                    // held at the end with IsAfter set, so the clock reads Ts_after while timer_after
                    // runs.
                    case 5:
                        if ((self.cd == null || self.cd.Count == 0)) {
                            self.StopMedia();
                            return;
                        }
                        self.player.Position = self.player.NaturalDuration.TimeSpan;
                        self.IsAfter = true;
                        self.Ts_after = self.player.NaturalDuration.TimeSpan;
                        self.timer_after.Start();
                        return;
                    default:
                        return;
                }
                self.StopMedia();
            }
        }

        private void ProcessPendingNextStop()
        {
            MainWindow self = this;
            if (self.pendingNextStop != 0) {
                int step = self.pendingNextStop;
                self.pendingNextStop = 0;
                if (step == 1) {
                    self.StopMedia();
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
            MainWindow self = this;
            if (self.status.IsRepeat == true) {
                self.pendingStopAction = 1;
            } else if (self.status.IsAutoNext == true) {
                self.pendingEndAction = 2;
                self.StopMedia();
            } else if (self.status.IsStopEnd == true) {
                self.pendingStopAction = 3;
            } else if (self.status.IsRandom == true) {
                self.pendingStopAction = 4;
            } else {
                self.pendingStopAction = 5;
            }
        }

        private void MediaOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow self = this;
            self.OnMediaOpened();
        }

        private void BuildAudioTrackMenu()
        {
            MainWindow self = this;
            // Menu entries are numbered from 1 to match the track numbers passed to AudioTrack.
            // Each movie starts with an empty menu.
            self.menu_AudioTrack.Items.Clear();
            self.audioTrackCount = self.player.CountAudioTrack;
            if ((self.audioTrackCount != 0)) {
                int playerType = self.player.playerType;
                switch (playerType) {
                    case 1:
                        for (int track = 1; track <= self.audioTrackCount; track++) {
                            MenuItem item = new MenuItem();
                            item.Header = "オーディオ" + track.ToString();
                            item.IsCheckable = true;
                            item.Foreground = self.MenuColor(true, true);
                            self.menu_AudioTrack.Items.Add(item);
                            item.Checked += new System.Windows.RoutedEventHandler(self.AudioTrackMenu_Checked);
                        }
                        break;
                    case 2:
                        for (int track = 1; track <= self.audioTrackCount; track++) {
                            MenuItem item = new MenuItem();
                            item.Header = self.player.TrackName(track);
                            item.IsCheckable = true;
                            item.Foreground = self.MenuColor(true, true);
                            self.menu_AudioTrack.Items.Add(item);
                            item.Checked += new System.Windows.RoutedEventHandler(self.AudioTrackMenu_Checked);
                        }
                        break;
                }
            }
        }

        private void AudioTrackMenu_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow self = this;
            // Ignored while isAudioTrackUpdating is set.
            if (!(self.isAudioTrackUpdating)) {
                MenuItem item = (MenuItem)sender;
                MenuItem parent = (MenuItem)item.Parent;
                // Menu position plus one gives the track number, so the menu must hold only the
                // items built for tracks.
                int index = parent.Items.IndexOf(item);
                self.ChangeAudioTrack(index + 1);
            }
        }

        private void ChangeAudioTrack(int track)
        {
            MainWindow self = this;
            // Hit testing is turned back on even if switching tracks throws.
            try {
                self.grid_skin.IsHitTestVisible = false;
                self.player.AudioTrack(track);
                int playerType = self.player.playerType;
                switch (playerType) {
                    case 1:
                        self.ShowMessage("Audio" + track.ToString(), false);
                        break;
                    case 2:
                        self.ShowMessage(self.player.TrackName(track), false);
                        break;
                }
            } finally {
                self.grid_skin.IsHitTestVisible = true;
            }
        }

        private void OnMediaOpened()
        {
            MainWindow self = this;
            // Clears the reload retry counter that MediaFailed increments.
            self.reloadRetryCount = 0;
            // Kept false until setup finishes, so nothing treats the media as open while ranges,
            // aspect and volume are restored. It is set true again just before playback may start.
            self.IsMediaOpend = false;
            TimeSpan time;
            int vpos = -1;
            int startRange = -1;
            int endRange = -1;
            int aspect = -1;
            double volume = -1;
            if (self.player.NaturalDuration.HasTimeSpan) {
                self.mediaDuration = self.player.NaturalDuration.TimeSpan;
                if (self.status.IsAjustSize) {
                    self.ChangeSpecSize(1);
                }
                self.resume.AddFileRenew(self.current_source);
                if (self.resume.IsContainFile(self.current_source)) {
                    if (self.status.resume) {
                        vpos = self.resume.GetVpos(self.current_source);
                        if (vpos > -1) {
                            startRange = self.resume.GetStartRange(self.current_source);
                            endRange = self.resume.GetEndRange(self.current_source);
                        }
                    }
                    if (self.status.resumeAspect) {
                        aspect = self.resume.GetAspect(self.current_source);
                    }
                    if (self.status.resumeVolume) {
                        volume = self.resume.GetVolume(self.current_source);
                    }
                }
                switch (self.player.playerType) {
                    case 1:
                    case 2:
                        self.BuildAudioTrackMenu();
                        break;
                }
            } else {
                self.mediaDuration = new TimeSpan();
            }
            self.seekbar1.Maximum = self.mediaDuration.TotalSeconds;
            self.seekbar2.Maximum = self.mediaDuration.TotalSeconds;
            self.seekbar3.Maximum = self.mediaDuration.TotalSeconds;
            self.label_total1.Content = self.mediaDuration.ToString("hh\\:mm\\:ss");
            self.label_total2.Content = self.mediaDuration.ToString("hh\\:mm\\:ss");
            self.label_total3.Content = self.mediaDuration.ToString("hh\\:mm\\:ss");
            if (self.status.resumeAspect) {
                switch (aspect) {
                    case 1:
                        self.SetAspect(12, 16);
                        break;
                    case 2:
                        self.SetAspect(9, 16);
                        break;
                    case 3:
                        self.SetAspect(10, 18.5);
                        break;
                    case 4:
                        self.SetAspect(10, 23.5);
                        break;
                    default:
                        self.SetAspect(0, 16);
                        break;
                }
            }
            if (volume >= 0) {
                // The slider is updated with IsWindowReady cleared, and IsWindowReady is restored afterwards, so the
                // mute state stays; the player gets the volume here.
                self.IsWindowReady = false;
                self.slider_Volume.Value = volume;
                self.IsWindowReady = true;
                self.player.Volume = volume;
            }
            self.IsMediaOpend = true;
            self.timer_position.Start();
            self.ShowActualSizeTitle();
            bool resumed = false;
            // Stored positions are in 10 ms units, so the limit is the duration in the same units.
            // A 10-minute file (600000 ms) gives a limit of 60000.
            var limit = (int)(self.mediaDuration.TotalMilliseconds / 10);
            // Resume only when the saved position is past 4 s (400 units) and more than 2 s (200
            // units) before the end. Otherwise the file starts from the beginning.
            if (vpos > 400 && vpos < limit - 200) {
                resumed = true;
                // Converts 10 ms units to milliseconds. For example, 30000 units gives 300000 ms,
                // which is 5 minutes.
                time = new TimeSpan(0, 0, 0, 0, (int)(vpos * 10));
                if (time < self.mediaDuration) {
                    switch (self.player.playerType) {
                        case 0:
                        case 1:
                            // For player types 0 and 1 the position is set after a Play/Pause
                            // pair, so the seek happens on a started but paused player.
                            self.player.Play();
                            self.player.Pause();
                            break;
                    }
                    self.player.Position = time;
                }
            }
            if (endRange > -1) {
                time = new TimeSpan(0, 0, 0, 0, (int)(endRange * 10));
                if (time < self.mediaDuration) {
                    // The end point is passed both as a fraction of the duration and as a time. 90
                    // s into a 600 s file gives 0.15.
                    var endRatio = time.TotalSeconds / self.mediaDuration.TotalSeconds;
                    self.setRangEnd(endRatio, time);
                }
            }
            if (startRange > -1) {
                time = new TimeSpan(0, 0, 0, 0, (int)(startRange * 10));
                // Unlike the end point, a start point equal to the full duration is still
                // accepted.
                if (time <= self.mediaDuration) {
                    var startRatio = time.TotalSeconds / self.mediaDuration.TotalSeconds;
                    self.setRange(startRatio, time);
                }
            }
            if (!self.status.StartPause) {
                self.PlayMedia();
            } else {
                if (!resumed) {
                    switch (self.player.playerType) {
                        case 0:
                        case 1:
                            self.player.Play();
                            self.player.Pause();
                            break;
                    }
                }
            }
            if ((self.dgw != null)) {
                if ((self.dgw.IsVisible)) {
                    if (!(self.dgw.IsActive)) {
                        self.dgw.TransMode();
                        self.Activate();
                    }
                }
            }
        }

        private void MediaFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
        {
            MainWindow self = this;
            self.IsMediaOpend = false;
            self.speed_ratio = 1;
            self.player.SpeedRatio = 1;
            self.StopMedia();
            // Retries a failed open up to three times by clearing and reassigning the same source.
            // After the third failure the counter resets and playback stays stopped.
            if ((self.reloadRetryCount < 3)) {
                self.reloadRetryCount++;
                var source = self.player.Source;
                self.player.Source = null;
                self.player.Source = source;
            } else {
                self.reloadRetryCount = 0;
                self.StopMedia();
            }
        }

        private void Wmp_MediaError(object sender, AxWMPLib._WMPOCXEvents_MediaErrorEvent e)
        {
            MainWindow self = this;
            // A playback error clears a pending open request through pendingOpen. If media was open, it is
            // marked closed and code 1 is queued for ProcessPendingOpen.
            self.axWmp.close();
            self.speed_ratio = 1;
            self.player.SpeedRatio = 1;
            if (self.IsMediaOpend) {
                self.IsMediaOpend = false;
                self.pendingOpen = 1;
                self.StopMedia();
            }
        }

        private void MediaEnded(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow self = this;
            if (self.status.IsRepeat) {
                self.StopMedia();
                self.PlayMedia();
            } else if (self.status.IsAutoNext) {
                self.StopMedia();
                self.NextMovie();
            } else if (self.status.IsStopEnd) {
                self.StopMedia();
            } else if (self.status.IsRandom) {
                self.StopMedia();
                self.RandomMovie();
            } else {
                // Same end-of-file rules as Vlc_EndReached, minus its axAxVLC.EndReached call.
                if ((self.cd == null || self.cd.Count == 0)) {
                    self.PlayMedia();
                    return;
                }
                self.player.Pause();
                self.IsAfter = true;
                self.Ts_after = self.player.NaturalDuration.TimeSpan;
                self.timer_after.Start();
            }
        }

        private void CommentListView_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow self = this;
            self.ChangeCommentListView(false);
        }
    }
}

/*
 * Turns keyboard, mouse wheel, mouse button, toolbar and menu input on the main player window into
 * seeking, speed, volume, movie switching, panel toggling and window sizing. Handlers read integer
 * action codes from status, and ControlButton, Hweel and CenterButton dispatch them.
 * Window_KeyDown sets ctrl_mode and alt_mode while Ctrl or Shift is held, and Window_PreviewKeyUp
 * clears them. These flags choose the wheel action and can turn a seek into a bookmark jump. Every
 * seek goes through MediaControl or mediaFaster, which share the IsSeekRunning guard.
 * ChangeCommentListView shows the comment list either docked in the side panel or in a separate
 * DataGridWindow, saving and restoring its layout in status.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Interop;

namespace Cometan2 {
	public partial class MainWindow : Window {

		/// <summary>
		/// Toggles the comment list. When IsCommWindow is false the list is docked in
		/// dockPanel_side: closing saves the layout into status and collapses grid columns 1 and 2,
		/// while opening restores them. When IsCommWindow is true the docked panel is always hidden
		/// and the list is toggled as a DataGridWindow; first is only passed on to that window's
		/// constructor.
		/// </summary>
		public void ChangeCommentListView(bool first = false) {
			if (!status.IsCommWindow) {
				if (dockPanel_side.Visibility == Visibility.Visible) {
					// Column order and widths are saved only when IsWindowReady is set; visibility flags
					// below are saved on every close.
					if (IsWindowReady) {
						// Stores each known header's display index. For example, if the "comment"
						// column was dragged to the front, comm_cols[1] becomes 0. Headers not in
						// this list leave their entries unchanged.
						for (int i = 0; i < dataGrid.Columns.Count; ++i) {
							string header = (string)dataGrid.ColumnFromDisplayIndex(i).Header;
							switch (header) {
								case "time":
									status.comm_cols[0] = i;
									break;
								case "comment":
									status.comm_cols[1] = i;
									break;
								case "command":
									status.comm_cols[2] = i;
									break;
								case "ID":
									status.comm_cols[3] = i;
									break;
								case "NG":
									status.comm_cols[4] = i;
									break;
								case "date":
									status.comm_cols[5] = i;
									break;
								case "No":
									status.comm_cols[6] = i;
									break;
							}
						}

						// ActualWidth records the rendered size. Index 1 of comm_width is not
						// written here, and index 1 of comm_visible is not written below.
						status.comm_panelWidth = grid_bottom_col2.ActualWidth;
						status.comm_width[0] = dataGridColumn1.ActualWidth;
						status.comm_width[2] = dataGridColumn3.ActualWidth;
						status.comm_width[3] = dataGridColumn4.ActualWidth;
						status.comm_width[4] = dataGridColumn5.ActualWidth;
						status.comm_width[5] = dataGridColumn6.ActualWidth;
						status.comm_width[6] = dataGridColumn7.ActualWidth;
					}
					status.comm_visible[0] = IsBoolVisible(dataGridColumn1.Visibility);
					status.comm_visible[2] = IsBoolVisible(dataGridColumn3.Visibility);
					status.comm_visible[3] = IsBoolVisible(dataGridColumn4.Visibility);
					status.comm_visible[4] = IsBoolVisible(dataGridColumn5.Visibility);
					status.comm_visible[5] = IsBoolVisible(dataGridColumn6.Visibility);
					status.comm_visible[6] = IsBoolVisible(dataGridColumn7.Visibility);
					status.IsOpenComm = false;
					dockPanel_side.Visibility = ToVisibility(false);
					// Auto widths let the splitter and panel columns shrink to nothing while the
					// panel is collapsed.
					grid_bottom.ColumnDefinitions[1].Width = GridLength.Auto;
					grid_bottom.ColumnDefinitions[2].Width = GridLength.Auto;
				} else {
					status.IsOpenComm = true;

					// Keeps the restored width usable. A saved 900 in an 800-wide grid becomes
					// 400, and a width below 1, such as 0 when nothing was saved, becomes 20.
					if (status.comm_panelWidth >= grid_bottom.RenderSize.Width) {
						status.comm_panelWidth = grid_bottom.RenderSize.Width * 0.5;
					} else if (status.comm_panelWidth < 1) {
						status.comm_panelWidth = 20;
					}
					dockPanel_side.Visibility = ToVisibility(true);
					grid_bottom.ColumnDefinitions[1].Width = new GridLength(status.splitter_width);
					grid_bottom.ColumnDefinitions[2].Width = new GridLength(status.comm_panelWidth, GridUnitType.Pixel);
				}
			} else {
				dockPanel_side.Visibility = ToVisibility(false);
				grid_bottom.ColumnDefinitions[1].Width = GridLength.Auto;
				grid_bottom.ColumnDefinitions[2].Width = GridLength.Auto;
				// With IsFirstCommWindow set, only the docked panel is hidden; the separate window
				// and IsOpenComm are left alone.
				if (status.IsFirstCommWindow) return;
				if (!status.IsOpenComm) {
					// A hidden or never-created dgw is replaced by a new window. A visible one is
					// kept and only IsOpenComm is set.
					if (dgw == null || !dgw.IsVisible) {
						dgw = new DataGridWindow(this, first);
						dgw.Show();
					}
					status.IsOpenComm = true;
				} else {
					if (dgw != null) {
						dgw.Close();
					}
					status.IsOpenComm = false;
				}
			}
		}

		/// <summary>
		/// Each toolbar button passes its status action code to ControlButton. Slow and back pass
		/// minus, fast and forward pass plus.
		/// </summary>
		void btn_slow_Click(object b, RoutedEventArgs e) {
			ControlButton(status.btn_speed, false);
		}

		void btn_fast_Click(object b, RoutedEventArgs e) {
			ControlButton(status.btn_speed, true);
		}

		void btn_back_Click(object b, RoutedEventArgs e) {
			ControlButton(status.btn_step, false);
		}

		void btn_forward_Click(object b, RoutedEventArgs e) {
			ControlButton(status.btn_step, true);
		}

		/// <summary>
		/// param selects what the button pair does: 0 seek step or bookmark, 1 the same with the
		/// Ctrl meaning inverted, 2 previous or next movie, 3 SpeedDown or SpeedUp.
		/// </summary>
		public void ControlButton(int param, bool plus) {
			switch (param) {
				// Cases 0 and 1 always pass plus=true, so the second argument, not the live
				// ctrl_mode, decides whether a bookmark jump happens. Minus seeks back through
				// MediaControl and plus seeks forward through mediaFaster.
				case 0:
					if (plus) {
						mediaFaster(true, ctrl_mode);
					} else {
						MediaControl(true, ctrl_mode);
					}
					break;
				case 1:
					if (plus) {
						mediaFaster(true, !ctrl_mode);
					} else {
						MediaControl(true, !ctrl_mode);
					}
					break;
				case 2:
					if (plus) {
						NextMovie();
					} else {
						PreMovie();
					}
					break;
				case 3:
					if (plus) {
						SpeedUp();
					} else {
						SpeedDown();
					}
					break;
			}
		}

		/// <summary>
		/// IsSeekRunning guards against re-entry so one seek finishes before another starts, and the finally
		/// clears it even if the seek throws. Nothing happens until the media reports a duration.
		/// </summary>
		private void MediaControl(bool plus = false, bool onlyPause = false) {
			if (IsSeekRunning) return;
			// HasTimeSpan stays false until the media reports a length, so no seek happens before
			// the media has opened.
			if (player.NaturalDuration.HasTimeSpan == false) return;
			try {
				IsSeekRunning = true;
				ChangeMediaPos(plus, onlyPause);
			} finally {
				IsSeekRunning = false;
			}
		}

		/// <summary>
		/// Forward counterpart of MediaControl. Both use the same IsSeekRunning flag, so a back
		/// seek and a forward seek cannot overlap.
		/// </summary>
		private void mediaFaster(bool plus = false, bool onlyPause = false) {
			if (IsSeekRunning) return;
			if (player.NaturalDuration.HasTimeSpan == false) return;
			try {
				IsSeekRunning = true;
				mediaFastSlow(plus, onlyPause);
			} finally {
				IsSeekRunning = false;
			}
		}

		private void ChangeMediaPos(bool plus = false, bool onlyPause = false) {
			// When plus is true the caller's onlyPause chooses bookmark mode; otherwise the held
			// Ctrl state does. So Left (false, false) jumps to a bookmark only while Ctrl is down.
			bool IsKeyControl = plus ? onlyPause : ctrl_mode;
			if (IsKeyControl) {
				// 前のブックマークを探す
				for (int i = bookMarks.Count - 1; i >= 0; --i) {
					// Scanning from the last entry, takes the first bookmark more than 1.2 s
					// before CurrentTS. For example, at 10.5 s a mark at 10.0 s is passed over. If
					// no bookmark qualifies, nothing seeks.
					if (bookMarks[i].Position < CurrentTS - TimeSpan.FromMilliseconds(1200)) {
						PlayMark(bookMarks[i]);
						return;
					}
				} return;
			}
			int step = status.int_step;
			// Steps back by int_step seconds from the seekbar value. At 30 with step 10 the target
			// is 20; at 5 the target clamps to 0, or to range_start when start_flag is set.
			double sec = seekbar.Value - step;
			if (start_flag) {
				// With start_flag set, seeking back stops at range_start instead of at 0.
				sec = sec < range_start.TotalSeconds ? range_start.TotalSeconds : sec;
			} else {
				sec = sec < 0 ? 0 : sec;
			}
			// Clearing IsAfter makes the next forward step move player.Position again instead of
			// Ts_after.
			IsAfter = false;
			switch (player.playerType) {
				case 2:
					// For playerType 2 the pause checkbox state is handed to axAxVLC before the
					// position changes.
					axAxVLC.tempPauseState = (bool)chk_IsPause.IsChecked;
					break;
			}
			// The cast truncates fractional seconds, so 20.7 seeks to 20 s.
			player.Position = new TimeSpan(0, 0, (int)sec);
			// Clears drawn comments and resets their positions so they restart from the new point
			// in time.
			activeCanvas.Children.Clear();
			bulletStatus.InitCommentPos(false);
			// A paused player is paused again after the seek and, when auto-scroll applies and a
			// comment list is showing, the list is reloaded; otherwise playback resumes.
			if ((bool)chk_IsPause.IsChecked) {
				player.Pause();
				if (status.IsAutoScroll && this.DataContext != null && IsMediaOpend
				&& cd != null && cd.Count > 0 && (
				(dgw != null && dgw.IsVisible)
				|| dockPanel_side.Visibility == Visibility.Visible)) {
					comment_reload();
				}
			} else {
				player.Play();
			}
		}

		private void mediaFastSlow(bool plus = false, bool onlyPause = false) {
			bool IsKeyControl = plus ? onlyPause : ctrl_mode;
			if (IsKeyControl) {
				// 次のブックマークを探す
				for (int i = 0; i < bookMarks.Count; ++i) {
					// Takes the first bookmark more than 0.6 s after CurrentTS, scanning from the
					// first entry.
					if (bookMarks[i].Position > CurrentTS + TimeSpan.FromMilliseconds(600)) {
						PlayMark(bookMarks[i]);
						return;
					}
				} return;
			}
			int step = status.int_step;
			// While IsAfter is set, a forward step only advances Ts_after; for example 40 s with
			// step 10 becomes 50 s. Unlike the back seek, this path never calls Play or Pause.
			if (!IsAfter) {
				double sec = seekbar.Value + step;
				if (range_flag) {
					// With range_flag set, seeking forward stops at range_end; otherwise at the seekbar
					// maximum.
					sec = sec > range_end.TotalSeconds ? range_end.TotalSeconds : sec;
				} else {
					sec = sec > seekbar.Maximum ? seekbar.Maximum : sec;
				}
				player.Position = new TimeSpan(0, 0, (int)sec);
			} else {
				Ts_after = new TimeSpan(0, 0, (int)Ts_after.TotalSeconds + step);
			}
			activeCanvas.Children.Clear();
			bulletStatus.InitCommentPos(false);
			// Same reload condition as MovePanelRow, but it also requires the pause checkbox to be
			// checked.
			if ((bool)chk_IsPause.IsChecked && status.IsAutoScroll && this.DataContext != null && IsMediaOpend
			&& cd != null && cd.Count > 0 && (
			(dgw != null && dgw.IsVisible)
			|| dockPanel_side.Visibility == Visibility.Visible)) {
				comment_reload();
			}
		}

		/// <summary>
		/// Switches between borderless maximized mode and normal mode. Entering maximized mode
		/// records the normal size and position first; leaving it restores the title bar style
		/// according to IsTitleBar. IsFullScreen is flipped last, so each branch sees the state
		/// from before the call.
		/// </summary>
		public void Change_Screen() {
			if (IsFullScreen) {
				if (status.IsTitleBar) {
					WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
				} else {
					WindowStyle = System.Windows.WindowStyle.None;
				}
				WindowState = WindowState.Normal;
			} else {
				normalWidth = this.ActualWidth;
				normalHeight = this.ActualHeight;
				normalLeft = this.Left;
				normalTop = this.Top;
				WindowStyle = System.Windows.WindowStyle.None;
				WindowState = WindowState.Maximized;
			}
			IsFullScreen = !IsFullScreen;
		}

		private void Window_KeyDown(object b, KeyEventArgs e) {
			// Shortcuts are ignored while tb_sortList has keyboard focus, so typing into it does
			// not control playback.
			if (tb_sortList.IsKeyboardFocused) return;
			switch (e.Key) {
				// メディアコントロール
				case Key.MediaPlayPause:
					PlayMedia();
					break;
				case Key.Space:
					PlayMedia();
					break;
				case Key.Left:
					// Arrow keys pass plus=false, so the held Ctrl state decides between a step
					// seek and a bookmark jump.
					MediaControl(false, false);
					break;
				case Key.Right:
					mediaFaster(false, false);
					break;
				case Key.Up:
					SpeedUp();
					break;
				case Key.Down:
					SpeedDown();
					break;
				case Key.PageUp:
					// 音量 ＋
					if (slider_Volume.Value >= slider_Volume.Maximum) {
						double vol = slider_Volume.Value;
						ShowMessage(vol.ToString("F2"), false);
						return;
					}
					slider_Volume.Value += slider_Volume.TickFrequency;
					break;
				case Key.PageDown:
					// 音量 −
					if (slider_Volume.Value <= slider_Volume.Minimum) {
						double vol = slider_Volume.Value;
						ShowMessage(vol.ToString("F2"), false);
						return;
					}
					slider_Volume.Value -= slider_Volume.TickFrequency;
					break;
				case Key.End:
					// In random mode both End and Home pick a random movie.
					if (status.IsRandom) {
						RandomMovie();
					} else {
						NextMovie();
					}
					break;
				case Key.Home:
					if (status.IsRandom) {
						RandomMovie();
					} else {
						PreMovie();
					}
					break;
				// 音声チャンネル変更
				case Key.A:
					switch (player.playerType) {
						case 1:
							// A cycles through audio tracks 1..audioTrackCount and wraps from the last track
							// to 1. With no track nothing happens; with one track its name is only
							// shown.
							if (audioTrackCount == 0) {
								break;
							} else if (audioTrackCount == 1) {
								ShowMessage("Audio1", false);
							} else {
								// Cycles the track number with wrap-around. With 3 tracks, track 2
								// becomes 3 and track 3 becomes 1.
								int id = player.CurrentAudioTrack;
								if (id == audioTrackCount) {
									ChangeAudioTrack(1);
								} else {
									ChangeAudioTrack(id + 1);
								}
							}
							break;
						case 2:
							// Same cycle for playerType 2, but a single track's real name is shown
							// via TrackName(1).
							if (audioTrackCount == 0) {
								break;
							} else if (audioTrackCount == 1) {
								ShowMessage(player.TrackName(1), false);
							} else {
								int id = player.CurrentAudioTrack;
								if (id == audioTrackCount) {
									ChangeAudioTrack(1);
								} else {
									ChangeAudioTrack(id + 1);
								}
							}
							break;
					}
					break;

				// ブックマーク作成
				case Key.B:
					AddBookMarkNow();
					break;
				//	コメントコントロール切り替え
				case Key.C:
					ChangeComCtrlView();
					break;
				// コメントパネル切り替え
				case Key.P:
					ChangeCommentListView();
					break;
				// 画面モード切り替え
				case Key.M:
					Change_Screen();
					break;
				case Key.S:
					ChangeSpecSize(status.def_w, status.def_h);
					break;
				// テロップ切り替え
				case Key.T:
					TelopOnOff();
					break;
				// 保存
				case Key.E:
					SaveComment();
					break;
				// リロード
				case Key.D:
					Reload();
					break;
				case Key.I:
					infoMode = true;
					break;
				case Key.W:
					MinimizeWindow();
					break;
				// ファイル選択
				case Key.O:
					OpenFilePicker();
					break;
				// コメビュ切り替え
				case Key.V:
					OpenMovieInfoWindow();
					break;
				// コンテキストメニューを開く
				case Key.X:
					// X toggles the context menu here and again in Window_KeyUp, once per press
					// and once per release.
					context_movie.IsOpen = !context_movie.IsOpen;
					break;
				case Key.N:
					// In view modes 0 to 2, N toggles that mode's control panel. In mode 3 it
					// returns to preViewMode.
					switch (status.ViewControl) {
						case 0:
							border_Ctrl.Visibility = ChangeVisble(border_Ctrl.Visibility);
							break;
						case 1:
							stack_seekbar3.Visibility = ChangeVisble(stack_seekbar3.Visibility);
							break;
						case 2:
							stack_seekbar2.Visibility = ChangeVisble(stack_seekbar2.Visibility);
							break;
						case 3:
							status.ViewControl = preViewMode;
							ViewControlChange(status.ViewControl);
							break;
					}
					break;
				// Ctrlモードオンオフ
				case Key.LeftCtrl:
					// Held-modifier flags steer wheel routing and bookmark seeking until
					// Window_PreviewKeyUp resets them.
					ctrl_mode = true;
					break;
				case Key.RightCtrl:
					ctrl_mode = true;
					break;
				// altモードオンオフ
				case Key.LeftShift:
					alt_mode = true;
					break;
				case Key.RightShift:
					alt_mode = true;
					break;
			}
		}

		private void Window_KeyUp(object b, KeyEventArgs e) {
			if (tb_sortList.IsKeyboardFocused) return;
			switch (e.Key) {
				case Key.X:
					context_movie.IsOpen = !context_movie.IsOpen;
					break;
			}
		}

		/// <summary>
		/// Unlike the other key handlers, this one has no tb_sortList focus check, so modifier and
		/// info flags are reset even while typing there.
		/// </summary>
		private void Window_PreviewKeyUp(object b, KeyEventArgs e) {
			switch (e.Key) {
				// Ctrlモードオンオフ
				case Key.LeftCtrl:
					ctrl_mode = false;
					break;
				case Key.RightCtrl:
					ctrl_mode = false;
					break;
				// altモードオンオフ
				case Key.LeftShift:
					alt_mode = false;
					break;
				case Key.RightShift:
					alt_mode = false;
					break;
				case Key.I:
					infoMode = false;
					break;
			}
		}

		/// <summary>
		/// Reloads the comments (key D, the reload button and menu) through SearchPost.
		/// </summary>
		public void Reload() {
			SearchPost();
		}

		/// <summary>
		/// Clamps param to [min, max]; for example (15, 0, 10) gives 10. min is tested first, so if
		/// min &gt; max the result is min.
		/// </summary>
		private int changeNumInRange(int param, int min, int max) {
			int val;
			if (param < min) val = min;
			else if (param > max) val = max;
			else val = param;
			return val;
		}

		// 0 再生/停止
		// 1 リロード
		// 2 弾幕切り替え
		// 3 コメント欄切り替え
		// 4 ブックマーク作成
		public void CenterButton(int param) {
			switch (param) {
				case 0:
					PlayMedia();
					break;
				case 1:
					Reload();
					break;
				case 2:
					TelopOnOff();
					break;
				case 3:
					ChangeCommentListView();
					break;
				case 4:
					AddBookMarkNow();
					break;
			}
		}

		/// <summary>
		/// Shared action dispatch for the wheel and the extended mouse buttons. Case 0 passes
		/// plus=true with onlyPause false, so it never jumps to bookmarks. Case 1 uses the
		/// defaults, so the held Ctrl state decides.
		/// </summary>
		public async void Hweel(int param, bool plus) {
			// 早送り巻き戻し
			switch (param) {
				case 0:
					if (plus) {
						mediaFaster(true);
					} else {
						MediaControl(true);
					}
					break;
				case 1:
					if (plus) {
						mediaFaster();
					} else {
						MediaControl();
					}
					break;
				case 2:
					if (plus) {
						NextMovie();
					} else {
						PreMovie();
					}
					break;
				case 3:
					if (plus) {
						SpeedUp();
					} else {
						SpeedDown();
					}
					break;
				case 4:
					// The overlay shows the step (status_volume) and the volume before the change
					// as a percent, so a slider value of 0.5 gives "50%". The new volume is the
					// slider value plus or minus num_volume, set through ow.
					OwHwItem o = new OwHwItem();
					o.vol = true;
					if (plus) {
						o.left = "+" + status.status_volume.ToString() + "%";
					} else {
						o.left = "-" + status.status_volume.ToString() + "%";
					}
					o.right = "Volume : " + (slider_Volume.Value * 100).ToString("F0") + "%";
					ow.myChangeVolume((slider_Volume.Value + ((plus) ? status.num_volume : -status.num_volume)));
					if (status.IsOwHw && status.IsOverlay)
						OpenSucideOverlay(o);
					break;
			}
		}

		private void Window_MouseWheel(object b, MouseWheelEventArgs e) {
			// A positive delta means plus unless reverseWheel is set. Ctrl wins over Shift when
			// both are held.
			int delta = e.Delta;
			if (delta > 0) {
				bool plus = true;
				if (status.reverseWheel) {
					plus = !plus;
				}
				if (ctrl_mode) {
					Hweel(status.ctrl_wheel, plus);
				} else if (alt_mode) {
					Hweel(status.alt_wheel, plus);
				} else {
					Hweel(status.wheel, plus);
				}
			} else {
				bool plus = false;
				if (status.reverseWheel) {
					plus = !plus;
				}
				if (ctrl_mode) {
					Hweel(status.ctrl_wheel, plus);
				} else if (alt_mode) {
					Hweel(status.alt_wheel, plus);
				} else {
					Hweel(status.wheel, plus);
				}
			}
		}

		private void Window_MouseDown(object b, MouseButtonEventArgs e) {
			// Middle button is checked first. Both extended buttons use ms_extend_button, and
			// XButton1 and XButton2 get opposite directions, swapped by reverse_extend_button.
			if (e.MiddleButton == MouseButtonState.Pressed) {
				CenterButton(status.ms_center_button);
			} else if (e.XButton1 == MouseButtonState.Pressed) {
				bool plus = status.reverse_extend_button;
				Hweel(status.ms_extend_button, plus);
			} else if (e.XButton2 == MouseButtonState.Pressed) {
				bool plus = !status.reverse_extend_button;
				Hweel(status.ms_extend_button, plus);
			}
		}

		public void MovePanelRow() {
			// Reloads the comment list only when auto-scroll is on, media is open, comments exist,
			// and the list is shown either docked or in a visible DataGridWindow.
			if (status.IsAutoScroll && this.DataContext != null && IsMediaOpend
			&& cd != null && cd.Count > 0 && (
			(dgw != null && dgw.IsVisible)
			|| dockPanel_side.Visibility == Visibility.Visible)) {
				comment_reload();
			}
		}

		private void btn_full_Click(object b, RoutedEventArgs e) {
			Change_Screen();
		}

		/// <summary>
		/// 倍率変更
		/// </summary>
		private void MenuItem_Click(object b, RoutedEventArgs e) {
			MenuItem mi = (MenuItem)b;
			string str = mi.Header.ToString();
			// Drops the header's first and last characters and parses the rest as a percent. For
			// example, "(150)" gives 150 and a scale of 1.5. A header that does not parse throws.
			double d = double.Parse(str.Substring(1, str.Length - 2));
			double s = d / 100;
			ChangeSpecSize(s);
		}

		/// <summary>
		/// Returns the factor from device pixels to WPF units. At 150% scaling M11 is 1.5,
		/// dpiFactor is 144, and the result is about 0.667. Without a presentation source it
		/// returns 1.
		/// </summary>
		private static double CalcWPFDisplayRatio(Visual element) {
			var source = PresentationSource.FromVisual(element);
			double dpiFactor = 96.0;
			if (source != null) {
				dpiFactor = 96.0 * source.CompositionTarget.TransformToDevice.M11;
			}
			return 96.0 / dpiFactor;
		}

		private void ChangeSpecSize(double s) {
			if (IsFullScreen) {
				Change_Screen();
			}
			// ビデオ画面サイズ＋枠線＋コントロールパネルの大きさにしたい
			// 画面外に行かない
			int w = player.NaturalVideoWidth;
			int h = player.NaturalVideoHeight;
			// A video width of 0, as with no video or audio-only media, leaves the window
			// untouched.
			if (w > 0) {
				double height = h * s;
				double width;
				if (aspectHeight > 0) {
					// When aspectHeight is positive, the width comes from the height scaled by aspectWidth/aspectHeight; the
					// height already holds the scale s.
					width = height * (aspectWidth / aspectHeight);
				} else {
					width = w * s;
				}
				// Scales the video-pixel size by dpiRatio before it is used as a window size.
				width = width * dpiRatio;
				height = height * dpiRatio;
				Size size = grid_bottom.RenderSize;
				// fw and fh are the window area outside grid_bottom, and sw adds the splitter and
				// side panel. For example, a 1280x720 video at s=1 and dpiRatio=1 with fw=16,
				// fh=100 and sw=0 gives a 1296x820 window.
				double fw = (RenderSize.Width - size.Width);
				double fh = (RenderSize.Height - size.Height);
				double sw = splitter_player.RenderSize.Width + dockPanel_side.RenderSize.Width;
				double sh = 0;
				this.Width = width + fw + sw;
				this.Height = height + fh + sh;
				// A size that reaches the primary screen is cut to the work area and the window is
				// moved to the top-left corner.
				if (this.Width >= SystemParameters.PrimaryScreenWidth) {
					this.Width = SystemParameters.WorkArea.Width;
					Left = 0;
					Top = 0;
				}
				if (this.Height >= SystemParameters.PrimaryScreenHeight) {
					this.Height = SystemParameters.WorkArea.Height;
					Top = 0;
				}
			}
		}

		public void ChangeSpecSize(double w, double h) {
			if (IsFullScreen) {
				Change_Screen();
			}
			// Here w and h are the whole window size; no frame or panel sizes are added.
			this.Width = w * dpiRatio;
			this.Height = h * dpiRatio;
			if (this.Width >= SystemParameters.PrimaryScreenWidth) {
				this.Width = SystemParameters.WorkArea.Width;
				Left = 0;
				Top = 0;
			}
			if (this.Height >= SystemParameters.PrimaryScreenHeight) {
				this.Height = SystemParameters.WorkArea.Height;
				Top = 0;
			}
		}

		private void btn_mini_Click(object b, RoutedEventArgs e) {
			WindowState = WindowState.Minimized;
		}

		private void btn_exit_Click(object b, RoutedEventArgs e) {
			this.Close();
		}

		private void btn_default_Click(object b, RoutedEventArgs e) {
			ChangeSpecSize(status.def_w, status.def_h);
		}

		private void chk_Top_Checked(object b, RoutedEventArgs e) {
			// The checked state is flipped, not copied. Topmost follows it only while IsPlaying is set.
			status.IsTopMost = !status.IsTopMost;
			if (IsPlaying) {
				this.Topmost = status.IsTopMost;
			} else {
				this.Topmost = false;
			}
		}

		private void ViewC_Click(object b, RoutedEventArgs e) {
			// Menu items map to view codes; note that ViewC2 sets 2 and ViewC3 sets 1.
			status.ViewControl = 0;
			ViewControlChange(status.ViewControl);
		}

		private void ViewC2_Click(object b, RoutedEventArgs e) {
			status.ViewControl = 2;
			ViewControlChange(status.ViewControl);
		}

		private void ViewC3_Click(object b, RoutedEventArgs e) {
			status.ViewControl = 1;
			ViewControlChange(status.ViewControl);
		}

		private void ViewC4_Click(object b, RoutedEventArgs e) {
			status.ViewControl = 3;
			ViewControlChange(status.ViewControl);
		}

		private void Window_PreviewMouseDoubleClick(object b, MouseButtonEventArgs e) {
			// マウスがコントロールパネルの上にいないか
			switch (status.ViewControl) {
				case 0:
					if (e.GetPosition(splitter_player).X < 0 && !border_Ctrl.IsMouseOver) {
						Change_Screen();
					}
					break;
				case 1:
					if (e.GetPosition(splitter_player).X < 0 && !stack_seekbar3.IsMouseOver) {
						Change_Screen();
					}
					break;
				case 2:
					if (e.GetPosition(splitter_player).X < 0 && !stack_seekbar2.IsMouseOver) {
						Change_Screen();
					}
					break;
				case 3:
					if (e.GetPosition(splitter_player).X < 0) {
						Change_Screen();
					}
					break;
			}
		}

		/// 終了処理
		private void MainWdw_Close(object b, EventArgs e) {
			// Closes each child window that exists, then disposes the player control that matches
			// playerType.
			if (plsw != null) {
				plsw.Close();
			}
			if (dbg != null) {
				dbg.Close();
			}
			if (vdw != null) {
				vdw.Close();
			}
			if (selw != null) {
				selw.Close();
			}
			if (miw != null) {
				miw.Close();
			}
			if (dgw != null) {
				dgw.Close();
			}
			if (ow != null) {
				ow.Close();
			}
			switch (player.playerType) {
				case 1:
					axWmp.Dispose();
					break;
				case 2:
					axAxVLC.Dispose();
					break;
			}
		}

		/// NG ID追加
		public void AddNG(string id) {
			// Duplicates and blank or whitespace-only ids are not added.
			if (!ngid.Contains(id)) {
				if (!string.IsNullOrWhiteSpace(id)) {
					ngid.Add(id);
				}
			}
		}

		public static bool IsBoolVisible(System.Windows.Visibility vis) {
			// Only Visible maps to true; Hidden and Collapsed both give false.
			if (vis == Visibility.Visible) {
				return true;
			} else {
				return false;
			}
		}

		private void ShowHideComment_Click(object b, RoutedEventArgs e) {
			ChangeCommentListView();
		}
	}
}

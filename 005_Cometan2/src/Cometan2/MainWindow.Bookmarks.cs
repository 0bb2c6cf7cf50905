/*
 * Manages playback bookmarks and the comment list, and holds the Closing handler that saves
 * settings and resume data, along with assorted mouse, menu and deinterlace handlers of the main
 * window. Bookmarks live in bookMarks. AddBookMarkNow, addBookMark and GetFromChapter each skip or
 * merge an entry whose position matches an existing one to the second, then call SortBookMark.
 * AutoSave runs afterwards when status.saveShift is set, except in addBookMark. CommentViewClosing
 * copies column layout, volume, window bounds and a resume entry into status and resume, then
 * writes them out. Comment dragging is a flag-driven sequence: player_dragstart sets IsCommentDrag
 * in alt mode, player_drag moves transComment, and the other drag handlers clear it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;

namespace Cometan2
{
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>

	public partial class MainWindow : Window
	{
		/// <summary>
		/// Acts only once NaturalDuration has a time span, so nothing happens before media is
		/// opened. The message reads player.Position after the jump, with the bookmark name
		/// prefixed when it is not blank.
		/// </summary>
		private void PlayMark(BookMark b)
		{
			if (player.NaturalDuration.HasTimeSpan)//再生中
			{
				JumpPos(b.Position);
				if (string.IsNullOrWhiteSpace(b.name))
				{
					ShowMessage("[" + player.Position.ToString(@"hh\:mm\:ss") + "]", false);
				}
				else
				{
					ShowMessage(b.name + "[" + player.Position.ToString(@"hh\:mm\:ss") + "]", false);
				}
			}
		}
		private void AddBookMark(object b, RoutedEventArgs e)
		{
			AddBookMarkNow();
		}
		private void OpenMSinfo(object b, RoutedEventArgs e)
		{
			OpenMovieInfoWindow();
		}
		/// <summary>
		/// Reuses miw while it is visible: a minimized window is restored, and an inactive one is
		/// activated. Otherwise, including when miw is null or hidden, a new MovieInfoWindow
		/// replaces it.
		/// </summary>
		public void OpenMovieInfoWindow()
		{
			if (miw != null && miw.IsVisible)
			{
				if (miw.WindowState == WindowState.Minimized)
				{
					miw.WindowState = WindowState.Normal;
				}
				else if (!miw.IsActive)
				{
					miw.Activate();
				}
			}
			else
			{
				miw = new MovieInfoWindow(this);
				miw.Show();
			}
		}
		private void OpenComm(object b, RoutedEventArgs e)
		{
			// The view is refreshed both before and after the flags switch to the separate-window
			// state (IsCommWindow true, IsOpenComm false).
			ChangeCommentListView(false);
			status.IsCommWindow = true;
			status.IsOpenComm = false;
			ChangeCommentListView(false);
		}
		private void dg_cd_changed(object b, DependencyPropertyChangedEventArgs e)
		{
			// Keeps the detached window dgw showing the same DataContext as the main window, but
			// only while it is visible.
			if (dgw != null && dgw.IsVisible)
			{
				dgw.DataContext = DataContext;
			}
		}
		private void CommentViewClosing(object b, System.ComponentModel.CancelEventArgs e)
		{
			// IsFirstCommWindow ends up false exactly when dgw was showing at close.
			if (dgw != null && dgw.IsVisible)
			{
				status.IsFirstCommWindow = false;
			}
			else
			{
				status.IsFirstCommWindow = true;
			}

			// Column layout is captured only when the comment list is not in its separate window.
			if (!status.IsCommWindow)
			{
				//column
				for (int i = 0; i < dataGrid.Columns.Count; i++)
				{
					// ColumnFromDisplayIndex gives the column at display position i, so comm_cols
					// stores display positions. For example, if "comment" was dragged to the
					// front, comm_cols[1] becomes 0. Headers not in the switch are ignored.
					string name = (string)dataGrid.ColumnFromDisplayIndex(i).Header;
					switch (name)
					{
						case "time":
							status.comm_cols[0] = i; break;
						case "comment":
							status.comm_cols[1] = i; break;
						case "command":
							status.comm_cols[2] = i; break;
						case "ID":
							status.comm_cols[3] = i; break;
						case "NG":
							status.comm_cols[4] = i; break;
						case "date":
							status.comm_cols[5] = i; break;
						case "No":
							status.comm_cols[6] = i; break;
					}
				}
				// Index 1, the comment column, gets no visibility or width entry here.
				status.comm_visible[0] = IsBoolVisible(dataGridColumn1.Visibility);
				status.comm_visible[2] = IsBoolVisible(dataGridColumn3.Visibility);
				status.comm_visible[3] = IsBoolVisible(dataGridColumn4.Visibility);
				status.comm_visible[4] = IsBoolVisible(dataGridColumn5.Visibility);
				status.comm_visible[5] = IsBoolVisible(dataGridColumn6.Visibility);
				status.comm_visible[6] = IsBoolVisible(dataGridColumn7.Visibility);

				if (status.IsOpenComm)
				{
					//panel
					status.comm_panelWidth = grid_bottom_col2.ActualWidth;

					status.comm_width[0] = dataGridColumn1.ActualWidth;
					status.comm_width[2] = dataGridColumn3.ActualWidth;
					status.comm_width[3] = dataGridColumn4.ActualWidth;
					status.comm_width[4] = dataGridColumn5.ActualWidth;
					status.comm_width[5] = dataGridColumn6.ActualWidth;
					status.comm_width[6] = dataGridColumn7.ActualWidth;
				}
			}
			else
			{
				// In separate-window mode the panel is recorded as closed rather than measured.
				status.IsOpenComm = false;
			}
			status.volume = slider_Volume.Value;
			status.IsMute = IsMute;

			//save
			//size---------------------------------------------------------
			if (status.IsPreSize)
			{
				// When IsFullScreen is set, the stored bounds normalWidth..normalTop are saved instead of the live window
				// size. Every value is divided by dpiRatio before saving.
				if (IsFullScreen)
				{
					status.def_w = (int)(normalWidth / dpiRatio);
					status.def_h = (int)(normalHeight / dpiRatio);
					status.def_x = (int)(normalLeft / dpiRatio);
					status.def_y = (int)(normalTop / dpiRatio);
				}
				else
				{
					status.def_w = (int)(ActualWidth / dpiRatio);
					status.def_h = (int)(ActualHeight / dpiRatio);
					status.def_x = (int)(Left / dpiRatio);
					status.def_y = (int)(Top / dpiRatio);
				}

			}
			//--------------------------------------------------------------
			if (playlist.Count > 0)
			{
				// Runs only when the playlist has entries.
				playCtrl.ReLastXml(App_Dir,playCtrl.last_Xml);
			}
			FileEdit.WriteStatus(cfgPath, status);
			FileEdit.WriteNGID(ngIdPath, ngid);

			//resume
			int ts = 0;
			// -1 marks a trim point that is not set; the values are only filled in when start_flag or range_flag
			// is true.
			int trim_ts = -1;
			int trim_te = -1;
			
			// A resume entry is written only when a source is set and its duration is positive.
			if (!string.IsNullOrWhiteSpace(current_source) && mediaDuration.TotalMilliseconds > 0)
			{
				if (!IsAfter)
				{
					if (CurrentTS < mediaDuration)
					{
						// The resume position is stored in units of 10 ms, so 1 min 30 s (90,000
						// ms) is saved as 9000. It is kept only while the position is still before
						// mediaDuration; otherwise it stays 0 and playback restarts from the beginning.
						ts = (int)(CurrentTS.TotalMilliseconds / 10);
					}
				}
				if (start_flag)
				{
					// Trim points use the same 10 ms units as ts.
					trim_ts = (int)(range_start.TotalMilliseconds / 10);
				}
				if (range_flag)
				{
					trim_te = (int)(range_end.TotalMilliseconds / 10);
				}
				int r=-1;
				// These are fixed codes for the current aspectHeight/aspectWidth values: 1 and 2 come from aspectHeight, 3
				// and 4 from aspectWidth. aspectHeight is tested first, so it wins when both match. Any other
				// combination is saved as -1.
				if (aspectHeight == 12)
				{
					r = 1;
				}
				else if (aspectHeight == 9)
				{
					r = 2;
				}
				else if (aspectWidth == 18.5)
				{
					r = 3;
				}
				else if (aspectWidth == 23.5)
				{
					r = 4;
				}
				resume.AddFile(current_source, ts, trim_ts, trim_te,r, slider_Volume.Value);
			}
			// WriteXml runs even when no entry was added, with the limit taken from
			// ResumeMax.nums(status.maxResume).
			resume.WriteXml(App_Dir, ResumeMax.nums(status.maxResume));
		}
		public void CommWindowClose()
		{
			// Expects dgw to exist. It closes the window, then clears IsCommWindow before
			// reloading the docked panel and grid settings.
			dgw.Close();
			status.IsCommWindow = false;
			CommPanelViewLoad();
			DataGridInit_OrgSetting(false);
			ChangeCommentListView(false);
		}
		private void player_dragstart(object b, MouseButtonEventArgs e)
		{
			if (alt_mode)
			{
				IsCommentDrag = true;
				commentDragPoint = e.GetPosition(grid_media);
				// The drag also sets player.RenderTransform to transCanvas.
				player.RenderTransform = transCanvas;
			}
		}
		private void player_drag(object d, System.Windows.Input.MouseEventArgs e)
		{
			if (IsCommentDrag)
			{
				System.Windows.Point MPoint = e.GetPosition(grid_media);
				double x = MPoint.X;
				double y = MPoint.Y;
				// The offset is the delta since the last event. Moving from (100,50) to (110,45)
				// shifts transComment by (10,-5). Storing MPoint makes the next delta relative to
				// this point.
				double movex = x - commentDragPoint.X;
				double movey = y - commentDragPoint.Y;
				transComment.X += movex;
				transComment.Y += movey;

				commentDragPoint = MPoint;
			}
		}
		private void player_dragfin(object b, MouseEventArgs e)
		{
			if (IsCommentDrag)
			{
				IsCommentDrag = false;
			}
		}
		private void player__dragMoveCancel(object b, MouseEventArgs e)
		{
			IsCommentDrag = false;
		}
		private void player_dragdblclick(object b, MouseButtonEventArgs e)
		{
			IsCommentDrag = false;
		}
		private void playghost(object b, RoutedEventArgs e)
		{
			ghost();
		}
		private void ghost()
		{
			// Overwrites the comment file only if there are comments or bookmarks to save. It
			// reports "File not Found!" when the path no longer exists and stays silent when there
			// is nothing to write.
			if (!string.IsNullOrWhiteSpace(current_commPath))
			{
				if ((cd != null && cd.Count != 0) || bookMarks.Count != 0)
				{ 
					if (File.Exists(current_commPath))
					{
						FileEdit.WriteText(current_commPath, current_xml, shift_time, advShifts, bookMarks, status.saveShift);
						ShowMessage("Overwrote", false);
						return;
					}
					ShowMessage("File not Found!", false);
				}
			}
		}
		public void AddBookMarkNow()
		{
			// Runs only while IsAfter is false and media is loaded. Duplicates are compared as
			// hh:mm:ss strings, so 00:01:05.2 and 00:01:05.9 count as the same bookmark and the
			// second is dropped.
			if (!IsAfter)//再生中
			{
				if (player.NaturalDuration.HasTimeSpan)
				{
					TimeSpan ts = CurrentTS;
					foreach (var b in bookMarks)
					{
						if (b.Position.ToString(@"hh\:mm\:ss") == ts.ToString(@"hh\:mm\:ss"))
						{
							return;
						}
					}
					bookMarks.Add(new BookMark() { Position = ts });
					SortBookMark();

					if (status.saveShift)
					{
						AutoSave();
					}
					ShowMessage("Bookmarked", false);
				}
			}
		}
		/// <summary>
		/// Same duplicate rule as AddBookMarkNow, but it stores a name, needs no loaded media and
		/// does not call AutoSave.
		/// </summary>
		public void addBookMark(TimeSpan ts,string name)
		{
			foreach (var b in bookMarks)
			{
				if (b.Position.ToString(@"hh\:mm\:ss") == ts.ToString(@"hh\:mm\:ss"))
				{
					return;
				}
			}
			bookMarks.Add(new BookMark() { Position = ts,name=name });
			SortBookMark();
		}
		public void GetFromChapter(string filepath)
		{
			// Needs MediaInfo.dll in App_Dir. It checks that current_source exists but opens the
			// filepath argument.
			if (File.Exists(App_Dir + "MediaInfo.dll"))
			{
				if (File.Exists(current_source))
				{
					MediaInfo mi = new MediaInfo();
					mi.Open(filepath);
					List<TimeSpan> tslist = new List<TimeSpan>();
					List<string> timelist = new List<string>();
					// Matches two digits, a colon and two fields of 00–59 or 60. It is not
					// anchored, so the pattern may appear anywhere in the field name.
					Regex regex = new System.Text.RegularExpressions.Regex(@"(\d\d):(60|([0-5][0-9])):(60|([0-5][0-9]))+");

					int mc = mi.Count_Get(StreamKind.Menu);
					for (int c = 0; c < mc; c++)
					{
						int n = 0;
						string t = "b";
						// Reads field names at n = 0, 1, … until a blank name. Each name that
						// parses as a TimeSpan becomes a chapter time, and that field's value
						// becomes its title, or "" if the lookup throws.
						while (true)
						{
							t = mi.Get(StreamKind.Menu, c, n, InfoKind.Name);
							if (regex.IsMatch(t))
							{
								TimeSpan res = new TimeSpan();
								if (TimeSpan.TryParse(t, out res))
								{
									tslist.Add(res);
									try { timelist.Add(mi.Get(StreamKind.Menu, c, t)); } catch { timelist.Add(""); }
								}
							}
							if (string.IsNullOrWhiteSpace(t))
							{
								break;
							}
							n++;
						}


						// Stops after the first menu stream that yields any chapter.
						if (tslist.Count > 0)
						{
							break;
						}
					}

					// A chapter matching an existing bookmark to the second renames that bookmark.
					// Otherwise the chapter is added as a new bookmark.
					for (int b = 0; b < tslist.Count; b++)
					{
						bool IsAdd = false;
						foreach (BookMark bm in bookMarks)
						{
							if (tslist[b].ToString(@"hh\:mm\:ss") == bm.Position.ToString(@"hh\:mm\:ss"))
							{
								IsAdd = true;
								bm.name = timelist[b];
								break;
							}
						}
						if (!IsAdd)
						{
							bookMarks.Add(new BookMark() { Position = tslist[b], name = timelist[b] });
						}
					}
					SortBookMark();
					if (status.saveShift)
					{
						AutoSave();
					}
					mi.Close();
				}
			}
			else
			{
				MessageBox.Show("MediaInfo.dllがありません");
			}
		}
		private void GetChapter(object b, RoutedEventArgs e)
		{
			GetFromChapter(current_source);
		}
		private void Comm_Head_Changed(object b, RoutedEventArgs e)
		{
			// Toggles between no headers and column headers, recording the choice in
			// status.comm_HideHeader.
			if (!status.comm_HideHeader)
			{
				status.comm_HideHeader = true;
				dataGrid.HeadersVisibility = DataGridHeadersVisibility.None;
			}
			else
			{
				status.comm_HideHeader = false;
				dataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
			}
		}
		private void Comm_Head_MouseDblClick(object b, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Header and column widths are measured so that only clicks on rows inside the visible
			// columns jump.
			System.Windows.Point P = e.GetPosition(dataGrid);
			if (dataGrid.SelectedItem != null)
			{
				double w = 0;
				foreach (DataGridColumn D in dataGrid.Columns)
				{
					if (IsBoolVisible(D.Visibility))
					{
						w += D.ActualWidth;
					}
				}
				double h = 0;
				if (dataGrid.HeadersVisibility == DataGridHeadersVisibility.Column)
				{
					// This estimates the header row height with the font size capped at 13. For
					// example, size 12 gives 12 + 13 + 1 = 26, and size 13 gives 27.5. Clicks on
					// the header, or to the right of the visible columns, do not trigger
					// JumpToSelectedComment.
					double size = dataGrid.FontSize > 13 ? 13 : dataGrid.FontSize;
					h = size + 13 + (size - 10) * 0.5;
				}
				if (P.X < w && P.Y > h)
				{
					JumpToSelectedComment();
				}
			}
		}

		void onscreenkeyboard(object obj, KeyboardFocusChangedEventArgs e)
		{
			ShowTouchKeyboard();
		}

		/// <summary>
		/// タッチキーボード
		/// </summary>
		private void ShowTouchKeyboard()
		{
			// Starts the touch keyboard from a fixed path only when status.IsOSK is set. Any
			// exception from Process.Start is swallowed.
			if (status.IsOSK)
			{
				try
				{
					Process.Start(@"C:\Program Files\Common Files\microsoft shared\ink\TabTip.exe");
				}
				catch { }
			}
		}
		/// <summary>
		/// Shows VdCodeWindows modally, passing Num through, with -1 as the default.
		/// </summary>
		public void LoadVdWindow(int Num=-1)
		{
			vdw = new VdCodeWindows(this, Num);
			vdw.ShowDialog();
		}
		private void playmensemouserelease(object b, MouseButtonEventArgs e)
		{
			// Mouse release, move and leave clear IsGesture. Only playmensemousedblclick sets it.
			IsGesture = false;
		}
		private void playmensemousemove(object sender, MouseEventArgs e)
		{
			IsGesture = false;
		}
		private void set_Mense_off(object sender, MouseEventArgs e)
		{
			IsGesture = false;
		}
		private void playmensemousedblclick(object b, MouseButtonEventArgs e)
		{
			// Only takes effect while IsFullScreen is set or the window is maximized.
			if (IsFullScreen||WindowState == WindowState.Maximized)
			{
				IsGesture = true;
			}

		}
		private void P_seek2Visibility(object b, MouseButtonEventArgs e)
		{
			IsGesture = false;
		}
		private void P_Ctrl_Visibility(object sender, MouseEventArgs e)
		{
			// Skipped while either context menu is open or ViewChange is non-zero. ViewControl 0–2
			// selects which control bar to hide, and other values hide nothing.
			if (context_seekbar.IsVisible || context_Control.IsVisible)
			{
				return;
			}
			if (status.ViewChange != 0)
			{
				return;
			}
			switch (status.ViewControl)
			{
				case 0:
					border_Ctrl.Visibility = ToVisibility(false);
					break;
				case 1:
					stack_seekbar3.Visibility = ToVisibility(false);
					break;
				case 2:
					stack_seekbar2.Visibility = ToVisibility(false);
					break;
			}
		}
		private void set_deinterlace(object b, RoutedEventArgs e)
		{
			MenuItem mi = (MenuItem)b;
			// The menu item labelled "無効" maps to an empty mode string. Any other header text is
			// passed as the deinterlace mode name.
			if (mi.Header.ToString() == "無効")
			{
				status.deint = "";
			}
			else
			{
				status.deint = mi.Header.ToString();
			}
			axAxVLC.DelInterlaced(status.deint);
		}
		private void set_deinterlace_reset(object b, RoutedEventArgs e)
		{
			// Only records the choice in status.deint_reset.
			status.deint_reset = true;
		}
		private void set_deinterlace_noreset(object b, RoutedEventArgs e)
		{
			status.deint_reset = false;
		}
		private void open_in_ExplorerPlay(object b, RoutedEventArgs e)
		{
			if (!string.IsNullOrWhiteSpace(current_source))
			{
				if (File.Exists(current_source))
				{ 
					// Passes the containing folder of the playing file to Process.Start, only if
					// the file exists.
					string dicpath = Path.GetDirectoryName(current_source);
					Process.Start(dicpath);
				}
			}
		}

		private void open_in_ExplorerXml(object b, RoutedEventArgs e)
		{
			if (!string.IsNullOrWhiteSpace(current_commPath))
			{
				if (File.Exists(current_commPath))
				{
					// Same as open_in_ExplorerPlay, but for the folder of the comment file.
					string dicpath = Path.GetDirectoryName(current_commPath);
					Process.Start(dicpath);
				}
			}
		}
	}
}

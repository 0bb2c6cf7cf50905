/*
 * Shows the main window's comment list in a borderless DataGrid window and keeps the window's
 * layout in the settings object taken from the main window's status. The constructor restores
 * size, position, colors and column order from those settings, and SaveCommWindow writes them back
 * when the window closes. Both sides use the same slot numbers in comm_cols, comm_visible and
 * comm_width (0 time, 1 comment, 2 opt, 3 ID, 4 NG, 5 date, 6 no). Edge resizing is handed to
 * Windows through posted hit-test messages, and maximizing is done by hand against the screen's
 * working area, with isZooming remembering the earlier bounds. In trans mode, losing activation
 * strips the chrome and makes the backgrounds transparent, and activation restores them; search,
 * jump, bookmark, NG and key shortcuts call back into the main window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Input;
using System;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Cometan2;

namespace Cometan2
{
	public partial class DataGridWindow : Window
	{
		/// <summary>
		/// The main window that holds the comment list (cd), the player, the plugins and the
		/// status; nearly every action here is forwarded to it.
		/// </summary>
		MainWindow ms;
		/// <summary>
		/// Settings object taken from ms.status in the constructor; column order, visibility,
		/// widths, colors and mode flags are read from and written to it.
		/// </summary>
		SaveStatus mt;
		/// <summary>
		/// Captured right after InitializeComponent, before trans mode can change it, so that
		/// activation can restore border_main's original background.
		/// </summary>
		Brush brackUp;
		/// <summary>
		/// Fully transparent brush (alpha 0) that replaces border_main's background while trans
		/// mode is showing.
		/// </summary>
		SolidColorBrush transparent = new SolidColorBrush(new Color {R=0,G=0,B=0,A=0});
		/// <summary>
		/// When true, DataGrid_Loaded activates the main window instead of this one, so opening the
		/// list does not take focus from the main window.
		/// </summary>
		bool mainflag;
		/// <summary>
		/// Bounds from before the custom maximize; MaximizedToggle restores them, and
		/// SaveCommWindow stores them instead of the full-screen bounds.
		/// </summary>
		Size beforeSize;
		Point beforePos;
		/// <summary>
		/// True while the window fills the working area; it blocks DragMove, chooses which bounds
		/// are saved and decides the direction of MaximizedToggle.
		/// </summary>
		bool isZooming = false;

		/// <summary>
		/// Win32 PostMessage, used only to post resize hit-test messages to this window's own
		/// handle.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Posting WM_NCLBUTTONDOWN with a hit-test code makes Windows act as if that sizing border
		/// of a normal frame was pressed, and it runs its own resize loop for the borderless
		/// window. PostMessage only queues the message, so this handler returns before the loop
		/// starts. The seven handlers below differ only in the hit-test code.
		/// </summary>
		private void border_top_MouseDown(object b, MouseButtonEventArgs e)
		{
			// The handle is fetched on each press; by the time mouse input arrives the window has
			// been shown, so the handle exists.
			System.IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
			const uint WM_NCLBUTTONDOWN = 0xA1;
			const int HTTOP = 12;
			PostMessage(handle, WM_NCLBUTTONDOWN, (IntPtr)HTTOP, IntPtr.Zero);
		} //マウスドラッグでウインドウリサイズの対応処理

		/// <summary>
		/// HTBOTTOM makes the drag resize from the lower edge.
		/// </summary>
		private void border_bottom_MouseDown(object b, MouseButtonEventArgs e)
		{
			System.IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
			const uint WM_NCLBUTTONDOWN = 0xA1;
			const int HTBOTTOM = 15;
			PostMessage(handle, WM_NCLBUTTONDOWN, (IntPtr)HTBOTTOM, IntPtr.Zero);
		} //マウスドラッグでウインドウリサイズの対応処理

		/// <summary>
		/// HTLEFT makes the drag resize from the left edge; Windows moves Left as the width
		/// changes.
		/// </summary>
		private void border_left_MouseDown(object b, MouseButtonEventArgs e)
		{
			System.IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
			const uint WM_NCLBUTTONDOWN = 0xA1;
			const int HTLEFT = 10;
			PostMessage(handle, WM_NCLBUTTONDOWN, (IntPtr)HTLEFT, IntPtr.Zero);
		} //マウスドラッグでウインドウリサイズの対応処理

		/// <summary>
		/// HTRIGHT makes the drag resize from the right edge.
		/// </summary>
		private void border_right_MouseDown(object b, MouseButtonEventArgs e)
		{
			System.IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
			const uint WM_NCLBUTTONDOWN = 0xA1;
			const int HTRIGHT = 11;
			PostMessage(handle, WM_NCLBUTTONDOWN, (IntPtr)HTRIGHT, IntPtr.Zero);
		} //マウスドラッグでウインドウリサイズの対応処理

		/// <summary>
		/// HTTOPLEFT resizes from the upper-left corner, changing both position and size.
		/// </summary>
		private void border_NW_MouseDown(object b, MouseButtonEventArgs e)
		{
			System.IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
			const uint WM_NCLBUTTONDOWN = 0xA1;
			const int HTTOPLEFT = 13;
			PostMessage(handle, WM_NCLBUTTONDOWN, (IntPtr)HTTOPLEFT, IntPtr.Zero);
		} //マウスドラッグでウインドウリサイズの対応処理

		/// <summary>
		/// HTTOPRIGHT resizes from the upper-right corner.
		/// </summary>
		private void border_NE_MouseDown(object b, MouseButtonEventArgs e)
		{
			System.IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
			const uint WM_NCLBUTTONDOWN = 0xA1;
			const int HTTOPRIGHT = 14;
			PostMessage(handle, WM_NCLBUTTONDOWN, (IntPtr)HTTOPRIGHT, IntPtr.Zero);
		} //マウスドラッグでウインドウリサイズの対応処理

		/// <summary>
		/// HTBOTTOMRIGHT resizes from the lower-right corner.
		/// </summary>
		private void border_SE_MouseDown(object b, MouseButtonEventArgs e)
		{
			System.IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
			const uint WM_NCLBUTTONDOWN = 0xA1;
			const int HTBOTTOMRIGHT = 17;
			PostMessage(handle, WM_NCLBUTTONDOWN, (IntPtr)HTBOTTOMRIGHT, IntPtr.Zero);
		} //マウスドラッグでウインドウリサイズの対応処理

		/// <summary>
		/// HTBOTTOMLEFT resizes from the lower-left corner.
		/// </summary>
		private void border_SW_MouseDown(object b, MouseButtonEventArgs e)
		{
			System.IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
			const uint WM_NCLBUTTONDOWN = 0xA1;
			const int HTBOTTOMLEFT = 16;
			PostMessage(handle, WM_NCLBUTTONDOWN, (IntPtr)HTBOTTOMLEFT, IntPtr.Zero);
		} //マウスドラッグでウインドウリサイズの対応処理

		public DataGridWindow(MainWindow m, bool f = false)
		{
			// InitializeComponent must run first, because border_main, the columns and the docks
			// used below are created by it.
			InitializeComponent();
			ms = m;
			mt = ms.status;
			mainflag = f;
			brackUp = border_main.Background;

			// A zero saved width counts as no saved layout, so width and height both get the 420
			// by 620 default. A nonzero width keeps whatever height was saved.
			if (mt.dw_width == 0)
			{
				mt.dw_width = 420;
				mt.dw_height = 620;
			}
			Width = ms.status.dw_width;
			Height = ms.status.dw_height;
			Left = ms.status.dw_pos.X;
			Top = ms.status.dw_pos.Y;
			// Runs after Width, Height, Left and Top are set, because it tests the whole window
			// rectangle against the span of all screens.
			LocationCheck();
			// Colors and fonts are applied at full alpha first, then LoadColumnsView restores
			// column order, visibility and widths from the same settings.
			UISetting(false);
			LoadColumnsView();
			// The title dock and the search dock act as drag handles, because the window has no
			// system caption.
			dock_title.MouseLeftButtonDown += dataGridwindow_MouseLeftButtonDown;
			dock_sort.MouseLeftButtonDown += records_MouseLeftButtonDown;
		} //初期化

		/// <summary>
		/// Pulls a restored window back into view when it lies wholly outside the rectangle that
		/// spans all screens. Example: screens spanning X from -1920 to 1920 and a window 420 wide
		/// saved at Left -2400. Since -2400 &lt;= -1920 - 420 = -2340, Left becomes -1920. At Left
		/// 2000, which is &gt;= 1920, Left becomes 1920 - 420 = 1500.
		/// </summary>
		private void LocationCheck()
		{
			System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
			// With no screens reported the position is left as saved.
			if (screens.Length > 0)
			{
				{
					// The span starts at the origin with the size of the first listed screen; each
					// screen then pushes a side outward when it reaches beyond it. Left or top
					// values below zero come from screens placed left of or above the origin.
					double minX = 0;
					double maxX = screens[0].Bounds.Width;
					double minY = 0;
					double maxY = screens[0].Bounds.Height;
					foreach (System.Windows.Forms.Screen s in screens)
					{
						if (s.Bounds.Left < minX)
							minX = s.Bounds.Left; // マイナス値である
						else if (s.Bounds.Left + s.Bounds.Width > maxX)
							maxX = s.Bounds.Left + s.Bounds.Width;
						if (s.Bounds.Top < minY)
							minY = s.Bounds.Top;
						else if (s.Bounds.Top + s.Bounds.Height > maxY)
							maxY = s.Bounds.Top + s.Bounds.Height;
					}

					// The test only fires when the right or bottom edge is at or past the span's
					// near side, so a window that is partly visible is left where it is.
					if (Left <= minX - Width)
						Left = minX;
					if (Left >= maxX)
						Left = maxX - Width;
					if (Top <= minY - Height)
						Top = minY;
					if (Top >= maxY)
						Top = maxY - Height;
				}
			}
		}

		private void DataGrid_Loaded(object b, RoutedEventArgs e)
		{
			// Sharing the main window's DataContext binds the grid to the same comment collection
			// the main window shows.
			var dc = ms.DataContext;
			DataContext = dc;
			// With IsCommWindowTop, the window is made owned by ms.ow when that exists and by the
			// main window otherwise. An owned window is kept above its owner.
			if (mt.IsCommWindowTop)
			{
				if (ms.ow != null)
				{
					Owner = Window.GetWindow(ms.ow); // メイン画面をオーナーに
				}
				else
				{
					Owner = Window.GetWindow(ms); // メイン画面をオーナーに
				}
				
				// Topmost is toggled only when it is already on, so a main window that is not
				// topmost is left unchanged.
				if (ms.Topmost)
				{
					ms.Topmost = false;

					// main.Activateで必ず表に出てくるように。
					ms.Topmost = true;
				}
			}
			// Chooses which window ends up active after loading, following the constructor flag.
			if (mainflag)
			{
				ms.Activate();
			}
			else
			{
				Activate();
			}
		}

		/// <summary>
		/// Toggles the always-above-main setting. Clearing Owner lets the window fall behind the
		/// main window; setting it again uses the same owner choice and Topmost refresh as
		/// DataGrid_Loaded. The setting is kept in mt.
		/// </summary>
		private void menu_topMost_Click(object b, RoutedEventArgs e)
		{
			if (mt.IsCommWindowTop)
			{
				Owner = null;
				mt.IsCommWindowTop = false;
			}
			else
			{
				if (ms.ow != null)
				{
					Owner = Window.GetWindow(ms.ow); // メイン画面をオーナーに
				}
				else
				{
					Owner = Window.GetWindow(ms); // メイン画面をオーナーに
				}
				if (ms.Topmost)
				{
					ms.Topmost = false;
					ms.Topmost = true;
				}

				mt.IsCommWindowTop = true;
			}
		}
    
        /// <summary>
        /// For each display position i from 0 upward, this finds the slot n whose saved comm_cols
        /// value equals i and moves that slot's column to i. Filling positions in order means the
        /// column being moved always sits at i or later, so columns already placed stay put.
        /// Example: comm_cols {2,0,1,...} puts comment at 0, opt at 1 and time at 2. A position
        /// with no matching value is skipped, and with duplicate values the lowest slot wins.
        /// </summary>
        public void LoadColumnsView()
        {
            int i;
            for (i = 0; i < mt.comm_cols.Length; i++)
            {
                int n;
                for (n = 0; n < mt.comm_cols.Length;n++)
                {
                    int item = mt.comm_cols[n];
                    if (item == i)
                    {
                        // Slots map to columns as 0 time, 1 comment, 2 opt, 3 ID, 4 NG, 5 date, 6
                        // no; a slot above 6 matches no case and moves nothing.
                        switch (n)
                        {
                            case 0:
                                {
                                    int c = dataGrid.Columns.IndexOf(time);
                                    dataGrid.Columns.Move(c, i);
                                    break;
                                }

                            case 1:
                                {
                                    int c = dataGrid.Columns.IndexOf(comment);
                                    dataGrid.Columns.Move(c, i);
                                    break;
                                }

                            case 2:
                                {
                                    int c = dataGrid.Columns.IndexOf(opt);
                                    dataGrid.Columns.Move(c, i);
                                    break;
                                }

                            case 3:
                                {
                                    int c = dataGrid.Columns.IndexOf(ID);
                                    dataGrid.Columns.Move(c, i);
                                    break;
                                }

                            case 4:
                                {
                                    int c = dataGrid.Columns.IndexOf(NG);
                                    dataGrid.Columns.Move(c, i);
                                    break;
                                }

                            case 5:
                                {
                                    int c = dataGrid.Columns.IndexOf(date);
                                    dataGrid.Columns.Move(c, i);
                                    break;
                                }

                            case 6:
                                {
                                    int c = dataGrid.Columns.IndexOf(no);
                                    dataGrid.Columns.Move(c, i);
                                    break;
                                }
                        }
                        // Stops the inner search after the first slot found, so each position
                        // moves at most one column.
                        break;
                    }
                }
            }
            // モード設定
            dataGrid.HeadersVisibility = mt.comm_HideHeader ? DataGridHeadersVisibility.None : DataGridHeadersVisibility.Column;

            // Slot 1 (comment) is never read here, so the comment column keeps its markup
            // visibility and width.
            time.Visibility = BoolVisible(mt.comm_visible[0]);
            opt.Visibility = BoolVisible(mt.comm_visible[2]);
            ID.Visibility = BoolVisible(mt.comm_visible[3]);
            NG.Visibility = BoolVisible(mt.comm_visible[4]);
            date.Visibility = BoolVisible(mt.comm_visible[5]);
            no.Visibility = BoolVisible(mt.comm_visible[6]);
            // The dummy_vpos and dummy_date elements follow the saved left or right alignment
            // flags, the same ones the context menu changes.
            dummy_vpos.HorizontalAlignment = mt.vposRight ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            dummy_date.HorizontalAlignment = mt.dateRight ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            dock_sort.Visibility = BoolVisible(mt.viewSort);
            // Every load resets the search field selector to the comment text.
            radio_sortComm.IsChecked = true;
            // A width is applied only when it is positive, so a zero or unset width leaves the
            // markup width in place.
            if (mt.comm_width[0] > 0)
                this.time.Width = mt.comm_width[0];
            if (mt.comm_width[2] > 0)
                this.opt.Width = mt.comm_width[2];
            if (mt.comm_width[3] > 0)
                this.ID.Width = mt.comm_width[3];
            if (mt.comm_width[4] > 0)
                this.NG.Width = mt.comm_width[4];
            if (mt.comm_width[5] > 0)
                this.date.Width = mt.comm_width[5];
            if (mt.comm_width[6] > 0)
                this.no.Width = mt.comm_width[6];
        } //コメントウインドウの各列表示状態を反映

        private void menu_Opening(object b, RoutedEventArgs e)
		{
			// Every item that acts on a row is enabled only when a row is selected, and all of
			// them share one foreground brush from ms.MenuColor.
			menu_copyComm.IsEnabled = dataGrid.SelectedItem != null;
			menu_copyID.IsEnabled = menu_copyComm.IsEnabled;
			menu_copyOpt.IsEnabled = menu_copyComm.IsEnabled;
			menu_NGID.IsEnabled = menu_copyComm.IsEnabled;
			menu_JumpComm.IsEnabled = menu_copyComm.IsEnabled;
			menu_addBook.IsEnabled = menu_copyComm.IsEnabled;
			menu_addBookAll.IsEnabled = menu_copyComm.IsEnabled;
			menu_copyComm.Foreground = ms.MenuColor(menu_NGID.IsEnabled);
			menu_copyID.Foreground = menu_copyComm.Foreground;
			menu_copyOpt.Foreground = menu_copyComm.Foreground;
			menu_NGID.Foreground = menu_copyComm.Foreground;
			menu_JumpComm.Foreground = menu_copyComm.Foreground;
			menu_addBook.Foreground = menu_copyComm.Foreground;
			menu_addBookAll.Foreground = menu_copyComm.Foreground;
			// The check marks are refreshed from the current settings and the columns' live
			// Visibility each time the menu opens, so they match changes made elsewhere.
			menu_topMost.IsChecked = mt.IsCommWindowTop;
			menu_Search.IsChecked = MainWindow.IsBoolVisible(dock_sort.Visibility);
			menu_transMode.IsChecked = mt.dwTransMode;
			menu_vposLeft.IsChecked = !mt.vposRight;
			menu_vposRight.IsChecked = mt.vposRight;
			menu_dateLeft.IsChecked = !mt.dateRight;
			menu_dateRight.IsChecked = mt.dateRight;
			menu_AutoScroll.IsChecked = mt.IsAutoScroll;
			menu_vpos.IsChecked = MainWindow.IsBoolVisible(time.Visibility);
			menu_opt.IsChecked = MainWindow.IsBoolVisible(opt.Visibility);
			menu_id.IsChecked = MainWindow.IsBoolVisible(ID.Visibility);
			menu_NG.IsChecked = MainWindow.IsBoolVisible(NG.Visibility);
			menu_date.IsChecked = MainWindow.IsBoolVisible(date.Visibility);
			menu_no.IsChecked = MainWindow.IsBoolVisible(no.Visibility);
			menu_header.IsChecked = !mt.comm_HideHeader;
		} //ヘッダコンテキストメニュー開く時の状態設定

		private void window_title_ContextMenu_Opened(object b, RoutedEventArgs e)
		{
			// Exactly one of the restore and maximize items is enabled, chosen by isZooming.
			menu_stateNormal.IsEnabled = isZooming;
			menu_stateMax.IsEnabled = !isZooming;
			menu_stateNormal.Foreground = ms.MenuColor(menu_stateNormal.IsEnabled);
			menu_stateMax.Foreground = ms.MenuColor(menu_stateMax.IsEnabled);
		} //画面タイトルのバーのコンテキストメニュー開く直前

		// コメントウインドウの状態を反映
		public void UISetting(bool transMode = false)
        {
            // Builds every brush from the BrushColor palette tables, indexed by the saved color
            // numbers. The first three bytes of an entry are R, G and B. Text is always opaque.
            // With transMode true, the grid lines and both row backgrounds get alpha 0, so only
            // the text is drawn.
            var b = new BrushColor();
            {
                dataGrid.FontSize = mt.comm_size;
                // GetFontName swaps a null or empty saved name for a fixed fallback font.
                dataGrid.FontFamily = new FontFamily(GetFontName(mt.commFontName));
                if (mt.comm_Bold)
                    dataGrid.FontWeight = FontWeights.Bold;
                else
                    dataGrid.FontWeight = FontWeights.Normal;
                byte[] c = b.ForeColors[mt.comm_ForeColor];
                var frcolor = new Color { R = c[0], G = c[1], B = c[2], A = 255 };
                dataGrid.Foreground = new SolidColorBrush(frcolor);
                byte alpha, alpha2;
                // Both alphas are always set to the same value, 0 in trans mode and 255 otherwise.
                if (transMode)
                {
                    alpha = 0;
                    alpha2 = 0;
                }
                else
                {
                    alpha = 255;
                    alpha2 = 255;
                }
                c = b.ForeColors[mt.comm_LineColor];
                dataGrid.VerticalGridLinesBrush = new SolidColorBrush(new Color { R = c[0], G = c[1], B = c[2], A = alpha });
                dataGrid.HorizontalGridLinesBrush = new SolidColorBrush(new Color { R = c[0], G = c[1], B = c[2], A = alpha });
                c = b.BackColors[mt.comm_BackColor1];
                dataGrid.Background = new SolidColorBrush(new Color { R = c[0], G = c[1], B = c[2], A = alpha2 });
                // Normal rows reuse the grid background brush; alternating rows take their own
                // palette entry, comm_BackColor2.
                dataGrid.RowBackground = dataGrid.Background;
                c = b.BackColors[mt.comm_BackColor2];
                dataGrid.AlternatingRowBackground = new SolidColorBrush(new Color { R = c[0], G = c[1], B = c[2], A = alpha2 });
            }

            // モード設定
            dataGrid.HeadersVisibility = mt.comm_HideHeader ? DataGridHeadersVisibility.None : DataGridHeadersVisibility.Column;
            time.Visibility = BoolVisible(mt.comm_visible[0]);
            opt.Visibility = BoolVisible(mt.comm_visible[2]);
            ID.Visibility = BoolVisible(mt.comm_visible[3]);
            NG.Visibility = BoolVisible(mt.comm_visible[4]);
            date.Visibility = BoolVisible(mt.comm_visible[5]);
            no.Visibility = BoolVisible(mt.comm_visible[6]);
            // dummy_grid stays collapsed here; only TransMode shows it.
            dummy_grid.Visibility = BoolVisible(false);
            // Forces layout at once, so the new font and visibility settings show in ActualWidth
            // and on screen before the next input.
            dataGrid.UpdateLayout();
        }

        /// <summary>
        /// Returns white when all three channels are below 96 and opaque black otherwise. Example:
        /// (40, 40, 200) gives black, because blue is not below 96.
        /// </summary>
        private static Color VisibleColor(Color c)
        {
            Color dc;
            if (c.R < 96 && c.G < 96 && c.B < 96)
                dc = Colors.White;
            else
                dc = new Color() { A = 255, R = 0, G = 0, B = 0 };
            return dc;
        }

        private static string GetFontName(string b)
        {
            // Null and empty names both fall back to a fixed font name; any other string is passed
            // through unchecked.
            if (string.IsNullOrEmpty(b))
                return "Meiryo";
            else
                return b;
        }

        private void dataGridWindow_Closed(object b, EventArgs e)
        {
            // Layout is saved before IsOpenComm is cleared, so the settings hold this window's
            // final state once it is no longer marked open.
            SaveCommWindow();
            mt.IsOpenComm = false;
        } //コメントウインドウ閉じた

        private void dataGrid_Closing(object b, System.ComponentModel.CancelEventArgs e)
        {
        }

        public void SaveCommWindow()
        {
            // While zoomed, the bounds from before maximizing are stored, so the next open does
            // not start at full working-area size.
            if (isZooming)
            {
                ms.status.dw_width = beforeSize.Width;
                ms.status.dw_height = beforeSize.Height;
                ms.status.dw_pos = beforePos;
            }
            else
            {
                ms.status.dw_width = ActualWidth;
                ms.status.dw_height = ActualHeight;
                ms.status.dw_pos = new Point { X = Left, Y = Top };
            }
            // Column order is read by display position, and each header string is matched to its
            // slot. Example: if ID was dragged to the front, display index 0 has header "ID", so
            // comm_cols[3] = 0, which LoadColumnsView later uses to move ID back to position 0. A
            // header matching no case leaves its slot unchanged.
            for (int i = 0; i < dataGrid.Columns.Count; i++)
            {
                // The cast requires every column header to be a plain string.
                string cn = (string)dataGrid.ColumnFromDisplayIndex(i).Header;
                switch (cn)
                {
                    case "time":
                        {
                            mt.comm_cols[0] = i;
                            break;
                        }

                    case "comment":
                        {
                            mt.comm_cols[1] = i;
                            break;
                        }

                    // The opt column is found by the header text "command", not by its field name.
                    case "command":
                        {
                            mt.comm_cols[2] = i;
                            break;
                        }

                    case "ID":
                        {
                            mt.comm_cols[3] = i;
                            break;
                        }

                    case "NG":
                        {
                            mt.comm_cols[4] = i;
                            break;
                        }

                    case "date":
                        {
                            mt.comm_cols[5] = i;
                            break;
                        }

                    case "no":
                        {
                            mt.comm_cols[6] = i;
                            break;
                        }
                }
            }
            // Slot 1 is neither saved nor restored, matching LoadColumnsView.
            mt.comm_visible[0] = ToBool(time.Visibility);
            mt.comm_visible[2] = ToBool(opt.Visibility);
            mt.comm_visible[3] = ToBool(ID.Visibility);
            mt.comm_visible[4] = ToBool(NG.Visibility);
            mt.comm_visible[5] = ToBool(date.Visibility);
            mt.comm_visible[6] = ToBool(no.Visibility);
            // LoadColumnsView ignores a zero width here, so a zero saved width does not shrink the
            // column next time.
            mt.comm_width[0] = time.ActualWidth;
            mt.comm_width[2] = opt.ActualWidth;
            mt.comm_width[3] = ID.ActualWidth;
            mt.comm_width[4] = NG.ActualWidth;
            mt.comm_width[5] = date.ActualWidth;
            mt.comm_width[6] = no.ActualWidth;
        } //コメントビューの状態を設定ファイルへ保存

        private bool ToBool(Visibility b)
        {
            // Only Visible counts as shown; Hidden and Collapsed both give false.
            if (b == Visibility.Visible)
                return true;
            return false;
        }

        private void dataGrid_Close_Click(object b, RoutedEventArgs e)
        {
            // Closing goes through the main window's CommWindowClose, not this window's Close.
            ms.CommWindowClose();
        } //コメントウインドウ閉じるボタンクリック

        private static Visibility BoolVisible(bool b)
        {
            // False maps to Collapsed, not Hidden, so a turned-off column takes no space.
            if (b == true)
                return Visibility.Visible;
            return Visibility.Collapsed;
        }

        private void dataGrid_DataContextChanged(object b, DependencyPropertyChangedEventArgs e)
        {
            // 見出し部分の文字描写
            int sl = ms.current_server;
            // Server index 0 uses a fixed label; any other value is a 1-based index into plugins,
            // so current_server 2 reads plugins[1].
            string sname = sl == 0 ? "hima" : ms.plugins[ms.current_server - 1].viewName;
            // The header shows the server label, the current ID and the comment count from ms.cd,
            // and it is rebuilt on every DataContext change.
            lbl_commCount.Content = $"サーバー:{sname} / ID:{ms.current_id} / コメント数:{ms.cd.Count}";
            if (DataContext != null)
            {
                // The loading ring is hidden once a data source is attached; a null DataContext
                // leaves it as it is.
                ring_Comm.Visibility = Visibility.Collapsed;
            }
        } //ソースを差し替え

        // Enterキーで次のコメントを検索
        private void dataGrid_PreviewKeyDown(object b, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    {
                        // Searching starts at the row after the selection; with no selection,
                        // SelectedIndex -1 gives a start of 0. Passing second as true returns
                        // focus to the search box after a match, so Enter can be pressed again.
                        int start = dataGrid.SelectedIndex + 1;
                        ListSearch(start, true);
                        break;
                    }

                default:
                    {
                        break;
                    }
            }
        }

        private void sortF_Click(object b, RoutedEventArgs e)
        {
            // The button searches from the row after the selection but leaves focus on the grid
            // after a match.
            int start = dataGrid.SelectedIndex + 1;
            ListSearch(start);
        } //sort文字列検索

        /// <summary>
        /// Wrap-around substring search of the grid rows; it disables the search dock while it runs
        /// and re-enables it before returning. Empty search text or an empty comment list ends the
        /// search at once. A start outside 0 to cd.Count - 1 becomes 0. Example: 10 comments with
        /// row 9 selected gives start 10, which resets to 0.
        /// </summary>
        private void ListSearch(int start, bool second = false)
        {
            dock_sort.IsEnabled = false;
            string srcStr = tb_sortList.Text;
            if (string.IsNullOrEmpty(srcStr) || ms.cd == null || ms.cd.Count == 0)
            {
                dock_sort.IsEnabled = true;
                return;
            }
            if (start >= ms.cd.Count || start < 0)
                start = 0;

            DataGridCellInfo dgINfo;
            string listStr = "";
            bool wakaru = false;
            // The first pass scans from start to the last row and the second pass from 0 to start
            // - 1, so the row after the selection is found before earlier rows.
            for (int i = start; i < dataGrid.Items.Count; i++)
            {
                // The cell info is used only to reach the row's CommentData item; the column
                // passed has no effect on the match.
                dgINfo = new DataGridCellInfo(dataGrid.Items[i], dataGrid.Columns[0]);
                // The radio buttons choose which field is searched: comment text, then ID,
                // otherwise the command field. String.Contains is an ordinal, case-sensitive
                // match, and rows whose field is null are skipped.
                if (radio_sortComm.IsChecked.Value)
                    listStr = ((CommentData)dgINfo.Item).comment;
                else if (radio_sortID.IsChecked.Value)
                    listStr = ((CommentData)dgINfo.Item).id;
                else
                    listStr = ((CommentData)dgINfo.Item).command;
                if (listStr != null && listStr.Contains(srcStr))
                {
                    // The grid is focused before the row is selected and scrolled into view, so
                    // the match is visibly highlighted.
                    dataGrid.Focus();
                    dataGrid.SelectedIndex = i;
                    dataGrid.ScrollIntoView(dataGrid.Items[i]);
                    if (second)
                    {
                        dock_sort.IsEnabled = true;
                        System.Windows.Input.Keyboard.Focus(tb_sortList); // これもしないとボタンに操作が残る
                    }

                    wakaru = true;
                    break;
                }
            }

            // The second pass runs only when the first pass found nothing.
            if (!wakaru)
            {
                for (int i = 0, loopTo = start - 1; i <= loopTo; i++)
                {
                    dgINfo = new DataGridCellInfo(dataGrid.Items[i], dataGrid.Columns[0]);
                    if (radio_sortComm.IsChecked.Value)
                        listStr = ((CommentData)dgINfo.Item).comment;
                    else if (radio_sortID.IsChecked.Value)
                        listStr = ((CommentData)dgINfo.Item).id;
                    else
                        listStr = ((CommentData)dgINfo.Item).command;
                    if (listStr != null && listStr.Contains(srcStr))
                    {
                        dataGrid.Focus();
                        dataGrid.SelectedIndex = i;
                        dataGrid.ScrollIntoView(dataGrid.Items[i]);
                        if (second)
                        {
                            dock_sort.IsEnabled = true;
                            System.Windows.Input.Keyboard.Focus(tb_sortList); // これもしないとボタンに操作が残る
                        }

                        break;
                    }
                }
            }
            // The dock is re-enabled on every path, including when nothing matches.
            dock_sort.IsEnabled = true;
        }

        // キー操作追加
        private void CommentWindow_KeyDown(object b, KeyEventArgs e)
        {
            // Shortcut letters are ignored while the search box has keyboard focus, so typing into
            // it does not trigger playback, open, close or save.
            if (tb_sortList.IsKeyboardFocused)
                return;
            switch (e.Key)
            {
                case Key.Space:
                    {
                        ms.PlayMedia();
                        break;
                    }

                case Key.O:
                    {
                        ms.OpenFilePicker();
                        break;
                    }

                case Key.P:
                    {
                        // P closes only this window; the other keys act on the main window.
                        Close();
                        break;
                    }

                case Key.C:
                    {
                        ms.ChangeComCtrlView();
                        break;
                    }

                case Key.E:
                    {
                        ms.SaveComment();
                        break;
                    }
            }
        }

        private void CommentWindow_KeyUp(object b, KeyEventArgs e)
        {
        }

        // 選択とフォーカスを一旦解除する
        private void ResetGridFocus()
        {
            // Clearing the selection, making the search box unfocusable, hiding both controls and
            // focusing the window moves keyboard focus off the grid and the box. The layout passes
            // let those changes take effect before the controls are shown and made focusable
            // again.
            dataGrid.UnselectAllCells();
            tb_sortList.Focusable = false;
            tb_sortList.Visibility = Visibility.Collapsed;
            dataGrid.Visibility = Visibility.Collapsed;
            Focus();
            tb_sortList.UpdateLayout();
            dataGrid.UpdateLayout();
            tb_sortList.Focusable = true;
            tb_sortList.Visibility = Visibility.Visible;
            dataGrid.Visibility = Visibility.Visible;
        }

        private void dataGrid_MouseWheel(object b, MouseWheelEventArgs e)
        {
        }

        private void dataGrid_SelectedCellsChanged(object b, SelectedCellsChangedEventArgs e)
        {
        }

        private void menu_Search_Click(object b, RoutedEventArgs e)
        {
            // The search dock's visibility is kept in mt.viewSort, which TransMode and the
            // Activated handler also read.
            mt.viewSort = !mt.viewSort;
            dock_sort.Visibility = BoolVisible(mt.viewSort);
        }

        private void time_Visible_Click(object b, RoutedEventArgs e)
        {
            // Each column toggle flips the column's Visibility and writes the result into
            // comm_visible at once, so the saved state matches even before the window closes.
            time.Visibility = MainWindow.ChangeVisble(time.Visibility);
            mt.comm_visible[0] = ToBool(time.Visibility);
        }

        private void opt_Visible_Click(object b, RoutedEventArgs e)
        {
            opt.Visibility = MainWindow.ChangeVisble(opt.Visibility);
            mt.comm_visible[2] = ToBool(opt.Visibility);
        }

        private void ID_Visible_Click(object b, RoutedEventArgs e)
        {
            ID.Visibility = MainWindow.ChangeVisble(ID.Visibility);
            mt.comm_visible[3] = ToBool(ID.Visibility);
        }

        private void NG_Visible_Click(object b, RoutedEventArgs e)
        {
            NG.Visibility = MainWindow.ChangeVisble(NG.Visibility);
            mt.comm_visible[4] = ToBool(NG.Visibility);
        }

        private void date_Visible_Click(object b, RoutedEventArgs e)
        {
            date.Visibility = MainWindow.ChangeVisble(date.Visibility);
            mt.comm_visible[5] = ToBool(date.Visibility);
        }

        private void no_Visible_Click(object b, RoutedEventArgs e)
        {
            no.Visibility = MainWindow.ChangeVisble(no.Visibility);
            mt.comm_visible[6] = ToBool(no.Visibility);
        }

        private void menu_vposLeft_Click(object b, RoutedEventArgs e)
        {
            // The vpos and date alignment items set the flag and the dummy element together,
            // keeping menu_Opening's check marks consistent.
            mt.vposRight = false;
            dummy_vpos.HorizontalAlignment = HorizontalAlignment.Left;
        }

        private void menu_vposRight_Click(object b, RoutedEventArgs e)
        {
            mt.vposRight = true;
            dummy_vpos.HorizontalAlignment = HorizontalAlignment.Right;
        }

        private void menu_dateLeft_Click(object b, RoutedEventArgs e)
        {
            mt.dateRight = false;
            dummy_date.HorizontalAlignment = HorizontalAlignment.Left;
        }

        private void menu_dateRight_Click(object b, RoutedEventArgs e)
        {
            mt.dateRight = true;
            dummy_date.HorizontalAlignment = HorizontalAlignment.Right;
        }

        private void menu_AutoScroll_Click(object b, RoutedEventArgs e)
        {
            // Turning auto-scroll off re-enables user column sorting. Turning it on clears the
            // selection, disables sorting, and sets DataContext to null and back, so the grid
            // re-binds to the main window's data.
            if (mt.IsAutoScroll)
            {
                mt.IsAutoScroll = false;
                dataGrid.CanUserSortColumns = true;
            }
            else
            {
                {
                    dataGrid.SelectedIndex = -1;
                    dataGrid.CanUserSortColumns = false;
                }
                DataContext = null;
                DataContext = ms.DataContext;
                mt.IsAutoScroll = true;
            }
        }

        private void menu_saveComm_Click(object b, RoutedEventArgs e)
        {
            ms.SaveComment();
        }

        private void menu_copyComm_Click(object b, RoutedEventArgs e)
        {
            // The copy items read the selected row through getNowComment; menu_Opening enables
            // them only when a row is selected.
            string s = getNowComment().comment;
            Clipboard.SetText(s);
        }

        private void menu_copyID_Click(object b, RoutedEventArgs e)
        {
            string s = getNowComment().id;
            Clipboard.SetText(s);
        }

        private void menu_copyOpt_Click(object b, RoutedEventArgs e)
        {
            var s = getNowComment().command;
            Clipboard.SetText(s);
        }

        private CommentData getNowComment()
        {
            // Returns null when nothing is selected or the index is beyond ms.cd's count;
            // otherwise it returns the selected row's CommentData.
            int n = dataGrid.SelectedIndex;
            if (n == -1 || n > ms.cd.Count - 1)
            {
                return null;
            }
            var cic = new DataGridCellInfo(dataGrid.SelectedItem, time);
            var c = (CommentData)cic.Item;
            return c;
        }

        private void addNG_Click(object b, RoutedEventArgs e)
        {
            // Passes the selected comment's ID to the main window's NG handling.
            string s = getNowComment().id;
            ms.AddNG(s);
        }

        private void menu_transMode_Click(object b, RoutedEventArgs e)
        {
            // Only the flag changes here; the look changes at the next deactivation or activation.
            mt.dwTransMode = !mt.dwTransMode;
        }

        private void dock_sort_MouseLeftButtonDown(object b, MouseButtonEventArgs e)
        {
            ResetGridFocus();
        }

        private void dataGridwindow_MouseLeftButtonDown(object b, MouseButtonEventArgs e)
        {
            // Dragging is blocked while zoomed, so the window stays fixed on the working area.
            if (!isZooming)
                DragMove();
        }

        private void records_MouseLeftButtonDown(object b, MouseButtonEventArgs e)
        {
            if (!isZooming)
                DragMove();
        }

        private void DataGridWindow_Activated(object b, EventArgs e)
        {
            // When trans mode is on, activation puts back everything TransMode removed: full-alpha
            // colors, the saved border background, the scroll bar, the headers unless hidden by
            // setting, the title dock and the search dock according to viewSort.
            if (mt.dwTransMode)
            {
                UISetting(false);
                border_main.Background = brackUp;
                dataGrid.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                if (!mt.comm_HideHeader)
                    dataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
                dock_title.Visibility = BoolVisible(true);
                dummy_grid.Visibility = BoolVisible(false);
                dock_sort.Visibility = BoolVisible(mt.viewSort);
            }
        }

        private void DataGridWindow_Deactivated(object b, EventArgs e)
        {
            TransMode();
        }

        // コメントビューの透過モードを切り替える
        public void TransMode()
        {
            // Does nothing while context_comment is open, so the chrome is not stripped under an
            // open menu.
            if (context_comment.IsVisible)
                return;
            if (mt.dwTransMode)
            {
                // The transparent look is applied only while media is open and there is at least
                // one comment; otherwise the normal look stays.
                if (ms.IsMediaOpend && ms.cd != null && ms.cd.Count > 0)
                {
                    UISetting(true);
                    border_main.Background = transparent;
                    dataGrid.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    dataGrid.HeadersVisibility = DataGridHeadersVisibility.None;
                    // Hidden rather than Collapsed keeps the title and search docks' space, so the
                    // grid does not shift when the chrome disappears.
                    dock_title.Visibility = Visibility.Hidden;
                    dummy_grid.Visibility = BoolVisible(true);
                    dock_sort.Visibility = Visibility.Hidden;
                    // Clears the selection and moves focus away, so no highlighted row or focus
                    // mark stays drawn on the transparent grid.
                    ResetGridFocus();
                }
            }
        }

        private void menu_jumpComm(object b, RoutedEventArgs e)
        {
            jumpComm();
        }

        private void jumpComm()
        {
            // Jumping needs a known media length; before the player reports one, nothing happens.
            if (!ms.player.NaturalDuration.HasTimeSpan)
            {
                return;
            }
            int n = dataGrid.SelectedIndex;
            if (n == -1 || n > ms.cd.Count - 1)
            {
                return;
            }
            var cic = new DataGridCellInfo(dataGrid.SelectedItem, time);
            var c = (CommentData)cic.Item;
            // The row's time value is converted to a playback position by the main window, and
            // positions past the media length are ignored.
            var st = ms.GetTargetVpos(c.time);
            if (st > ms.player.NaturalDuration.TimeSpan)
            {
                return;
            }
            // Example: a target of 65.050 s gives 65050 - 100 = 64950 ms; a target of 50 ms gives
            // -50, which is clamped to 0.
            long t = (long)st.TotalMilliseconds - 100; // ※100ミリ秒前に戻す
            t =  t >= 0 ? t : 0;
            var aft = new TimeSpan(0,0,0,0,(int)t);
            ms.JumpPos(aft);
        }

        /// <summary>
        /// コメントをしおり登録
        /// </summary>
        private void menu_addBook_Click(object b, RoutedEventArgs e)
        {
            // Builds the bookmark label from the comment text. If the text is longer than
            // bookName2 characters, the label is an opening bracket, the first bookName2
            // characters and an ellipsis, with no closing bracket. Otherwise the whole text is
            // wrapped in brackets. Example: bookName2 10 and a 15-character comment keep the first
            // 10 characters.
            int n = dataGrid.SelectedIndex;
            if (n == -1 || n > ms.cd.Count - 1)
            {
                return;
            }
            var cic = new DataGridCellInfo(dataGrid.SelectedItem, time);
            var c = (CommentData)cic.Item;
            var st = ms.GetTargetVpos(c.time);
            string comsts = "";
            if (c.comment.Length > mt.bookName2)
            {
                comsts = "「" + c.comment.Substring(0, mt.bookName2) + "…";
            }
            else
            {
                comsts = "「" + c.comment + "」";
            }
            // しおりに保存するメソッドを呼び出す
            ms.addBookMark(st, comsts);
            // With saveShift on, the main window saves at once after each bookmark is added.
            if (mt.saveShift)
            {
                ms.AutoSave();
            }
        }

        /// <summary>
        /// コメント一括しおり登録
        /// </summary>
        private async void addBooks_click(object s, RoutedEventArgs e)
        {
            // Requires a selected row with a non-blank ID. The async handler awaits the main
            // window's bulk bookmarking of that ID's comments before any AutoSave, so the save
            // includes them.
            var dg = dataGrid;
            int n = dg.SelectedIndex;
            if (n == -1 || n > ms.cd.Count - 1)
            {
                return;
            }
            var cic = new DataGridCellInfo(dg.SelectedItem, time);
            var c = (CommentData)cic.Item;
            if (string.IsNullOrWhiteSpace(c.id))
            {
                return;
            }

            // しおり登録処理
            await ms.addBookUsersComments(c.id);
            if (mt.saveShift)
            {
                ms.AutoSave();
            }
            return;
        }

        private void menu_header_Click(object b, RoutedEventArgs e)
        {
            // Flips the saved flag, and the grid's headers follow it at once.
            mt.comm_HideHeader = !mt.comm_HideHeader;
            if (mt.comm_HideHeader)
            {
                dataGrid.HeadersVisibility = DataGridHeadersVisibility.None;
            }
            else
            {
                dataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
            }
        }

        private void stackPanel_funk_DragEnter(object b, DragEventArgs e)
        {
            // Any dragged data is accepted on enter; the Drop handler then filters it.
            e.Effects = DragDropEffects.All;
        }

        private void stackPanel_funk_Drop(object b, DragEventArgs e)
        {
            // Only file-drop data is handled; its paths go to the main window as a string array,
            // and other formats are ignored.
            bool d = e.Data.GetDataPresent(DataFormats.FileDrop);
            string[] f;
            if (d)
            {
                f = (string[])e.Data.GetData(DataFormats.FileDrop);
                ms.OpenFiles(f);
            }
        }

        private void dataGrid_MouseDoubleClick(object b, MouseButtonEventArgs e)
        {
            // A double-click jumps only when it lands horizontally inside the visible columns and
            // below the estimated header height, so clicks on empty space to the right or on the
            // header do not jump.
            Point gp = e.GetPosition(dataGrid);
            if (dataGrid.SelectedItem == null)
            {
                return;
            }

            // 表示中の列の範囲内のクリックでジャンプ
            double fs = 0;
            // 表示中の列の幅を足して右端までの幅
            foreach (DataGridColumn item in dataGrid.Columns)
            {
                // Only visible columns add their width, so fs is the right edge of the last shown
                // column.
                if (ToBool(item.Visibility))
                {
                    fs += item.ActualWidth;
                }
            }

            // ヘッダ部分のマージンと文字数から推定
            double headermax = 0;
            if (dataGrid.HeadersVisibility == DataGridHeadersVisibility.Column)
            {
                // The header height is estimated from the font size, capped at 13. Examples: font
                // 12 gives 12 + 13 + 1 = 26; font 20 gives 13 + 13 + 1.5 = 27.5; font 8 gives 8 +
                // 13 - 1 = 20. With headers hidden the limit stays 0.
                double h = dataGrid.FontSize;
                h = h > 13 ? 13 : h;
                headermax = h + 13 + (h - 10) * 0.5;
            }

            if (gp.X < fs)
            {
                if (gp.Y > headermax)
                {
                    jumpComm();
                }
            }
        }

        private void menu_maximized_Click(object b, RoutedEventArgs e)
        {
            MaximizedToggle();
        }

        private void MaximizedToggle()
        {
            // Restoring puts back the stored bounds and clears isZooming. Maximizing stores the
            // current bounds, then sizes the window to its screen's working area.
            if (isZooming)
            {
                Width = beforeSize.Width;
                Height = beforeSize.Height;
                Left = beforePos.X;
                Top = beforePos.Y;
                // The button content switches between two fixed strings to show which action comes
                // next.
                btn_max.Content = "1";
                isZooming = false;
            }
            else
            {
                beforeSize = new Size { Width = ActualWidth, Height = ActualHeight };
                beforePos = new Point { X = Left, Y = Top };

                // タスクバーを非表示にしないようにしたら、以下が必要になった
                // ウインドウの位置とサイズを取得
                // WPF works in device-independent units and the screen in pixels; the display's
                // scale converts between them.
                PresentationSource source = PresentationSource.FromVisual(this);
                // Without a presentation source the scale is taken as 1, so units and pixels are
                // treated as equal. Example: at 1.5 scale a 420-unit width becomes 630 pixels.
                double dx = source != null ? source.CompositionTarget.TransformToDevice.M11 : 1;
                double dy = source != null ? source.CompositionTarget.TransformToDevice.M22 : 1;
                // A transparent WinForms form is placed over the window's pixel rectangle so
                // GetWorkingArea can tell which screen the window is on. The form exists only for
                // that query and is closed and disposed straight after.
                System.Windows.Forms.Form fm = new System.Windows.Forms.Form();
                fm.Opacity = 0;
                fm.Show();
                fm.Left = (int)(this.Left * dx);
                fm.Top = (int)(this.Top * dy);
                fm.Width = (int)(this.ActualWidth * dx);
                fm.Height = (int)(this.ActualHeight * dy);

                // ウインドウが所属するスクリーンのワーキング領域（タスクバーを除いた領域）を取得
                System.Drawing.Rectangle wa = System.Windows.Forms.Screen.GetWorkingArea(fm);
                fm.Close();
                fm.Dispose();


                // ウインドウのサイズを変更
                int x = wa.X;
                int y = wa.Y;
                int Wid = wa.Width;
                int Hei = wa.Height;
                // The working area is converted back to WPF units. Example: 2880 by 1600 pixels at
                // scale 1.5 gives 1920 by about 1066.67 units.
                Left = x / dx;
                Top = y / dy;
                Width = Wid / dx;
                Height = Hei / dy;
                btn_max.Content = "2";
                isZooming = true;
            }

        }

        /// <summary>
        /// 最大化されたときは通常状態に戻して独自の最大化処理を行う
        /// </summary>
        private void MainWindow_StateChanged(object b, EventArgs e)
        {
            switch (this.WindowState)
            {
                // A system maximize is undone and replaced by the custom one. isZooming is forced
                // false first, so MaximizedToggle always takes its maximize branch and records the
                // current bounds.
                case WindowState.Maximized:
                    WindowState = WindowState.Normal;
                    isZooming = false;
                    MaximizedToggle();
                    break;
                default:
                    {
                        break;
                    }
            }
        }

        /// 各操作ボタン
        private void menu_close_Click(object b, RoutedEventArgs e)
        {
            Close();
        }

        private void button_min_Click(object b, RoutedEventArgs e)
        {
            // Minimizing uses the normal window state, which the StateChanged handler leaves
            // alone.
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// ハードキーボードを使わないユーザ向けのタッチキーボードの起動処理
        /// </summary>
        private void tbsearch_textbox_GotKeyboardFocus(object b, KeyboardFocusChangedEventArgs e)
        {
            // Every time the search box gets keyboard focus, the touch keyboard may be launched.
            openTouch();
        }

        private void openTouch()
        {
            // The touch keyboard starts only when the IsOSK setting is on.
            if (ms.status.IsOSK)
            {
                try
                {
                    // A fixed path is started, and any failure to start it is swallowed, so
                    // focusing the search box never throws here.
                    Process.Start(@"C:\Program Files\Common Files\microsoft shared\ink\TabTip.exe");
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// コメントビューのリスト選択のソートのハンドラ
        /// </summary>
        private void DG_SortingHandler(object b, DataGridSortingEventArgs e)
        {
            // 最初に選択されているものをクリアする
            // Clearing the selection before a sort stops the previously selected item from being
            // scrolled to or acted on at its new position.
            dataGrid.SelectedIndex = -1;
        } // end DG_SortingHandler
    }
}

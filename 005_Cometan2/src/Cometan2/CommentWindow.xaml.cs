/*
 * Runs a draggable, zoomable comment bar that reads and changes the main window's state. It copies
 * the source name, time shift and comment count from MainWindow, then lets the user search for
 * comments, post a comment with options and a timestamp, and edit the shift. Searching and posting
 * go to CommentTools when the server list is at index 0, and otherwise to the plug-in at that
 * index minus one. Context-menu items flip flags in mw.status and apply them to the controls at
 * once. The shared flag mw.IsPosting stops a second post from starting while one is in progress.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Diagnostics;

using CommentPlugin;


namespace Cometan2
{
    /// <summary>
    /// CommentWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class CommentWindow : Window
    {
        /// <summary>
        /// Owner window. Nearly every handler reads its status, player and ids, or writes its
        /// shift, server and posting flag.
        /// </summary>
        MainWindow mw;
        Brush brush_bg;
        SolidColorBrush brush_gray;

		/// <summary>
		/// Base window size at zoom 1. ReloadZoom multiplies both values by mw.status.comZoom.
		/// </summary>
		const double 
			w = 520d,
			h = 142d;

		/// <summary>
		/// Set by posting the text "debug_mode". After that, Sending appends a tab to every
		/// comment.
		/// </summary>
		bool debug_mode;
		/// <summary>
		/// True only while scrollBar_ValueChanged puts the bar back to 0, so the ValueChanged
		/// raised by that reset is ignored.
		/// </summary>
		bool internal_scroll;

        public CommentWindow(MainWindow m)
        {
            InitializeComponent();
            mw = m;
            brush_bg = border_main.Background;
            // Alpha 1 of 255 makes this background almost invisible. It is used for the
            // transparent mode instead of the brush from the XAML.
            brush_gray = new SolidColorBrush() { Color = Color.FromArgb(1, 0, 0, 0)};

            if (!string.IsNullOrWhiteSpace(mw.current_source))
            {
                tb_search.Text = System.IO.Path.GetFileNameWithoutExtension(mw.current_source);
            }

            tb_shift.Text = mw.shift_time.ToString();
            labelCount.Content = mw.label_commCount.Content;

            border_main.MouseLeftButtonDown += delegate { DragMove(); };
            scrollBar.ToolTip = "＋ コメントを遅らせる\n－ コメントを進ませる";

			ZoomPanel.Children.Add(ScaledZoom);

			border_main.RenderTransform = ZoomPanel;

			ReloadZoom();

			tb_comment.AcceptsReturn = mw.status.isReturn;

            if (mw.plugins != null)
            {
                // Plug-in names are added after the items the XAML already defines, so item 0
                // stays the built-in server and item n maps to plugins[n - 1].
                foreach (CommentIPlugin plugin in mw.plugins)
                {
                    if (plugin == null) continue;
                    comb_server.Items.Add(plugin.viewName);
                }
            }
            // Selected after the plug-ins are listed, so a plug-in server is not lost.
            comb_server.SelectedIndex = mw.current_server;
        }

        /// <summary>
        /// The scale transform is added to this group in the constructor, and the group becomes
        /// border_main's RenderTransform.
        /// </summary>
        TransformGroup ZoomPanel = new TransformGroup();
        TranslateTransform translateTransform = new TranslateTransform();
        ScaleTransform ScaledZoom = new ScaleTransform();

		/// <summary>
		/// Scales the window and its content together, with the scale origin at the top-left. For
		/// example, comZoom 1.25 gives a 650 x 177.5 window whose content is drawn 1.25 times
		/// larger.
		/// </summary>
		void ReloadZoom()
		{
			this.Width = w * mw.status.comZoom;
			this.Height = h * mw.status.comZoom;
			ScaledZoom.ScaleX = mw.status.comZoom;
			ScaledZoom.ScaleY = mw.status.comZoom;
			ScaledZoom.CenterX = 0;
			ScaledZoom.CenterY = 0;
		}

		/// <summary>
		/// Taken in Window_Loaded. The full size uses the border's laid-out width, and the small
		/// size keeps that width with a height of 76.
		/// </summary>
		Size windowSize_org;
		Size windowSize_mini;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The transparent mode is applied only once the window has loaded, after the XAML has
            // set the normal background.
            if (mw.status.comTransMode)
            {
                border_main.Background = brush_gray;
            }
            windowSize_org = new Size()
            {
                Width = border_main.ActualWidth,
                Height = h,
            };
            windowSize_mini = new Size()
            {
                Width = windowSize_org.Width,
                Height = 76d,
            };

            // Shows or hides the controls for the current mini-mode setting.
            UI_change();
        }

		//ターゲットの数量制限
		public static void InputOnlyNum(TextBox tb, bool minus, int limit = 12)
        {
            //文字列抜き出し
            string tbText = tb.Text;

            //出力用の変数を用意します
            string result = "";

            //ひとつずつ文字を取り出します
            for (int n = 0; n < tbText.Length; n++)
            {
                //数値に変換できたら、resultに追加します
                int i;
                // Each character is tested alone, so only a single character that parses as an
                // integer counts as a digit.
                bool success = Int32.TryParse(tbText.Substring(n, 1), out i);

                if (success)
                {
                    //追加します
                    result += tbText.Substring(n, 1);
                }
                //マイナスを許可していて、文字が-なら通してあげる
                else if (n == 0 && minus == true && tbText.Substring(n, 1) == "-")
                {
                    //追加します
                    result += tbText.Substring(n, 1);
                }
                else
                {
                    // Non-digits before the first kept character are skipped, and the first one
                    // after that ends the scan. With minus allowed, "x-12a3" gives "12" because
                    // the '-' is not at index 0, and "-12a3" gives "-12".
                    if (result.Length > 0)
                        break;
                }
                //数値が上限の文字数ならループを抜ける
                if (result.Length == limit)
                {
                    // The limit counts the minus sign as well. With a limit of 7, "-1234567"
                    // becomes "-123456".
                    break;
                }
            }

            // Writing the result back raises TextChanged again. A second pass over filtered text
            // returns the same string, so the filtering settles.
            tb.Text = result;
        }

        /// <summary>
        /// Makes the four text boxes unfocusable and collapsed, moves focus to the window, then
        /// lays them out and turns them back on. This drops their keyboard focus without clearing
        /// their text.
        /// </summary>
        void RefreshTextBoxes()
        {
            TextBox[] list = { tb_shift, tb_id, tb_opt, tb_comment };

            //isFocusable = false
            foreach (TextBox tb in list)
                tb.Focusable = false;

            //Window Visualble = false
            foreach (TextBox tb in list)
                tb.Visibility = Visibility.Collapsed;

            Focus();

            //UI Update
            foreach (TextBox tb in list)
                tb.UpdateLayout();
            
            //isFocusable = true
            foreach (TextBox tb in list)
                tb.Focusable = true;

            //Window Visualble = true
            foreach (TextBox tb in list)
                tb.Visibility = Visibility.Visible;
        }

        private void tb_id_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            InputOnlyNum(tb, false, 12);    //数値のみ全桁
		}

        private void tb_shift_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            // The shift may be negative, and the 7-character limit keeps any result within int
            // range for the later int.TryParse.
            InputOnlyNum(tb, true, 7);    //マイナス許可7桁制限
		}

        //検索
        private void btn_search_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            if (string.IsNullOrWhiteSpace(tb_search.Text))
                return;

            btn.IsEnabled = false;
            
            try
            {
                string url;
                // Index 0 runs the built-in keyword handling. Any other index builds a search URL
                // from the matching plug-in and opens it, ignoring any failure to start it.
                if (comb_server.SelectedIndex == 0)
                    CommentTools.SortKeyword(tb_search.Text);
                else if (mw.plugins != null && mw.plugins.Length > 0)
                {
                    url = mw.plugins[(comb_server.SelectedIndex - 1)].SearchURL(tb_search.Text);
                    try
                    {
                        Process.Start(url);
                    }
                    catch { }
                }
            }
            finally
            {
                btn.IsEnabled = true;
            }
        }

        //enter押して送信
        private void tb_comment_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter sends only while the box does not accept returns. Otherwise it inserts a line
            // break.
            if (e.Key == Key.Return)
                if (tb_comment.AcceptsReturn == false)
                    Sending();
        }

        //投稿
        private void btn_post_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            btn.IsEnabled = false;
            try
            {
                // Sending is async void and returns at its first await, so the button is enabled
                // again before the post finishes. mw.IsPosting is what blocks a second post.
                Sending();
            }
            finally
            {
                btn.IsEnabled = true;
            }
        }

		async void Sending()
        {
            string comment = tb_comment.Text;
            // The tab is appended before the check below, so once debug mode is on, typing
            // "debug_mode" again is posted as a comment.
            if (debug_mode) comment += "\t";

            if (comment == "debug_mode")
            {
                debug_mode = true;
                tb_comment.Text = "";
                return;
            }

            if (mw.IsPosting || mw.IsLoading)
                return;

            // Outside mini mode a loaded media duration is required. In mini mode a time typed
            // into tb_time can stand in for it, as checked at 277.
            if(!mw.status.comMiniMode)
                if (!mw.player.NaturalDuration.HasTimeSpan)
                    return;

			//テキストボックスから時間指定を読み込む
			TimeSpan timeSpan = new TimeSpan();
			bool isGetTime = false;
			if (mw.status.comMiniMode)
			{
				if (TimeSpan.TryParse(tb_time.Text, out timeSpan))
				{
					//時間設定あり且つパースができた場合
					isGetTime = true;
				}
				else if (!string.IsNullOrWhiteSpace(tb_time.Text))
				{
					//時間設定が不正な場合
					MessageBox.Show("指定時間の形式が不正です");
					return;
				}
			}

			if (!mw.player.NaturalDuration.HasTimeSpan && !isGetTime)
				return;

			// This checks the raw text box, so a comment of only whitespace is never posted, even
			// with the debug tab added.
			if (string.IsNullOrWhiteSpace(tb_comment.Text))
				return;
            if (string.IsNullOrWhiteSpace(mw.current_id) && string.IsNullOrWhiteSpace(tb_id.Text))
                return;

            //認証
            if (mw.current_server > 0)
            {
                // Uses the server stored in mw.current_server. If login is needed, the
                // verification window opens, and the post is dropped when the user is still not
                // logged in afterwards.
                var p = mw.plugins[mw.current_server - 1];

                if (p.needCaptcha && p.needCaptcha_Post && !p.isLogin)
                {
                    mw.LoadVdWindow(mw.current_server - 1);
                    if (!p.isLogin)
                        return;
                }
            }
            //投稿開始

            mw.IsPosting = true;

			//投稿用idの取得
			string id = "";

			// The id typed into tb_id takes priority, and mw.current_id is used only when it is
			// blank. The guard at 282 ensures that one of them has text.
			if (!string.IsNullOrWhiteSpace(tb_id.Text))
			{
				id = tb_id.Text;
			}

			if (string.IsNullOrWhiteSpace(id))
			{
				id = mw.current_id;
			}

			//追加オプション/コマンド + スペースをつけて連結
			string opt = "";

			// In mini mode, the option is built from the three combo boxes, where index 0 means no
			// choice. In full mode it is the free text in tb_opt.
			if (mw.status.comMiniMode)
			{
				if (comb_fontcolor.SelectedIndex > 0)
				{
					opt += ((ComboBoxItem)comb_fontcolor.SelectedItem).Content;
				}

				if (comb_fontsize.SelectedIndex > 0)
				{
					opt += " " + ((ComboBoxItem)comb_fontsize.SelectedItem).Content;
				}

				if (comb_fontpos.SelectedIndex > 0)
				{
					opt += " " + ((ComboBoxItem)comb_fontpos.SelectedItem).Content;
				}
			}
			else
			{
				opt = tb_opt.Text;
			}

            //投稿時間の計算
            tb_time.Text = "";

			TimeSpan ts;

			// An explicit time has the total shift for that time removed. Otherwise the time comes
			// from Ts_after or the player position, adjusted by ts_TotalShift in the direction set
			// by the sign of TotalShift.
			if (isGetTime)
			{
				//指定時間がある場合
				//総シフト反映
				ts = timeSpan - mw.GetTotalTs(timeSpan);
			}
			else if (mw.IsAfter)
			{
				//後ハイ逆読み
				var calcedTs = mw.TotalShift > 0
					//投稿されたts - シフト

					? mw.Ts_after - mw.ts_TotalShift
					//投稿されたts + シフト
					: mw.Ts_after + mw.ts_TotalShift;

				ts = calcedTs;
			}
			else
			{
				var calcedTs = mw.TotalShift > 0
						? mw.player.Position - mw.ts_TotalShift
						: mw.player.Position + mw.ts_TotalShift;

				ts = calcedTs;
			}

			// Negative times are clamped to 0, then converted to hundredths of a second and
			// rounded up. For example, 12.345 s is 12345 ms, divided by 10 gives 1234.5, and the
			// result is 1235.
			double ms = ts.TotalMilliseconds;
			ms = ms < 0 ? 0 : ms;
			long msl = (long)Math.Ceiling(ms / 10);

			try
			{
				// mw.SendComment runs only for a post taken from the playing media, not for one
				// with a typed time.
				if (mw.player.NaturalDuration.HasTimeSpan && !isGetTime)
					mw.SendComment(comment, opt);

				tb_comment.Text = "";

				if (mw.status.resetPostCommand)
				{
					tb_opt.Text = "";
					comb_fontcolor.SelectedIndex = 0;
					comb_fontsize.SelectedIndex = 0;
					comb_fontpos.SelectedIndex = 0;
					tb_time.Text = "";
				}

				if (!mw.IsAfter && mw.status.addBookPost)
				{
					TimeSpan addTime;

					if (isGetTime)
					{
						addTime = timeSpan;
					}
					else
					{
						// This undoes the shift applied at 364, so the bookmark lands at the
						// player position the post was computed from rather than at the posted
						// time.
						addTime = mw.TotalShift > 0
							? ts + mw.ts_TotalShift
							: ts - mw.ts_TotalShift;
					}

					string bookName;

					switch (mw.status.bookNameMode)
					{
						// Mode 1 names the bookmark after the comment. When the comment is longer
						// than bookName2 characters it is cut and ends with "…". For example, with
						// bookName2 = 3, "abcdef" becomes "「abc…".
						case 1:
							if (comment.Length > mw.status.bookName2)
								bookName = "「" + comment.Substring(0, mw.status.bookName2) + "…";
							else
								bookName = "「" + comment + "」";
							break;
						default:
							bookName = mw.status.bookName1;
							break;
					}

					mw.addBookMark(
						addTime,
						bookName
					);

					if (mw.status.saveShift)
					{
						mw.AutoSave();
					}
				}

				// The target server comes from the combo box here, while the login check above
				// used mw.current_server.
				if (comb_server.SelectedIndex == 0)
				{
					await CommentTools.SendCommentAsync(
					   id,
					   msl,
					   comment,
					   opt);
				}
				else
				{
					await mw.plugins[comb_server.SelectedIndex - 1].PostCommentAsync(
						id,
						comment,
						opt,
						msl);
				}
			}
			catch (Exception ex)
			{
				// A post that fails is told to the user, not taken for a success.
				MessageBox.Show(ex.Message);
			}
			finally
            {
                // IsPosting stays set until the awaited post completes.
                mw.IsPosting = false;
            }
        }

        //検索
        private void btn_id_Click(object sender, RoutedEventArgs e)
        {
            // StartSearch is async void, so this handler returns as soon as the search reaches its
            // first await.
            StartSearch();
        }

        //gid取得
        async void StartSearch()
        {
            // A null id from GroupComment_Get skips the search. An empty or non-empty id both go on to
            // search.
            if (comb_server.SelectedIndex == 0 && mw.status.down_selectGroup)
            {
                // Group selection applies only to the built-in server when down_selectGroup is
                // set, and then the ID search below does not run.
                string id = await mw.GroupComment_Get();
                if (!string.IsNullOrEmpty(id))
                {
                    await mw.RequestCData_OpenXML(id);
                    mw.MovePanelRow();
                }
                else if (id != null)
                {
                    await mw.RequestCData_OpenXML(id);
                    mw.MovePanelRow();
                }
                return;
            }

			//コメント検索をIDから行う
			string getId = string.Empty;

			// getId stays empty when tb_id has text, or when neither a plug-in server nor
			// alwaysIDSearch calls for the current id.
			if (string.IsNullOrEmpty(tb_id.Text))
			{
				if(mw.current_server > 0 || mw.status.alwaysIDSearch)
					getId = mw.current_id;
			}

			if (mw.current_server > 0)
            {
                var p = mw.plugins[mw.current_server - 1];

                // When the plug-in needs login to read comments, the login step is skipped if
                // mw.isCaptchaOmit returns true for this plug-in. Otherwise the search stops if
                // the verification window ends without a login.
                if (p.needCaptcha && p.needCaptcha_Get && !p.isLogin)
                {
					//認証省略時は認証を行わずコメント検索
					if (!mw.isCaptchaOmit(p.viewName))
					{
						mw.LoadVdWindow(mw.current_server - 1);
						if (!p.isLogin)
							return;
					}
                }
            }

            await mw.SearchComment(
                mw.current_source,
                false,
                "",
                false,
                getId,
                true);

            mw.MovePanelRow();
        }

		private void comb_server_DropDownClosed(object sender, EventArgs e)
		{
            // The choice is stored only when the drop-down closes. Sending and StartSearch read
            // mw.current_server for their login checks.
            mw.current_server = comb_server.SelectedIndex;
		}

		private void context_Control_Opened(object sender, RoutedEventArgs e)
		{
            // Every check state is rebuilt from mw.status each time the menu opens, so the menu
            // always shows the current settings.
            menu_JumpID.IsEnabled = true;
            menu_JumpID.Foreground = mw.MenuColor(menu_JumpID.IsEnabled, false);

            // These exact comparisons match the values that Menu_zoom_Click parses from the item
            // headers.
            menu_zoom100.IsChecked = mw.status.comZoom == 1d ? true : false;
            menu_zoom125.IsChecked = mw.status.comZoom == 1.25 ? true : false;
            menu_zoom150.IsChecked = mw.status.comZoom == 1.5 ? true : false;
            menu_zoom200.IsChecked = mw.status.comZoom == 2d ? true : false;

            menu_isReturn.IsChecked = mw.status.isReturn;
            menu_resetCommand.IsChecked = mw.status.resetPostCommand;
           
            menu_IsTrans.IsChecked = mw.status.comTransMode;
            menu_IsPostMode.IsChecked = mw.status.comMiniMode;
        }

        private void menu_resetShift_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when the shift is already 0, so no auto-save is triggered.
            if (mw.shift_time == 0)
                return;

            mw.shift_time = 0;
            if (mw.status.saveShift == true)
            {
                mw.AutoSave();
            }
        }

		private void menu_JumpID_Click(object sender, RoutedEventArgs e)
		{
            mw.OpenMovieInfoWindow();
		}

		private void menu_IsMiniMode_Click(object sender, RoutedEventArgs e)
		{
			// Toggles the setting in mw.status, then swaps the visible controls to match.
			mw.status.comMiniMode = !mw.status.comMiniMode;

			UI_change();
		}

		void UI_change()
        {
			// Mini mode shows the advanced panel (time and font combo boxes) and hides stack1 and
			// the free-text option box. Full mode does the opposite.
			if (mw.status.comMiniMode)
			{
                stack1.Visibility = Visibility.Collapsed;
                dock_advance.Visibility = Visibility.Visible;
                tb_opt.Visibility = Visibility.Collapsed;
            }
            else
            {
				stack1.Visibility = Visibility.Visible;
				dock_advance.Visibility = Visibility.Collapsed;
                tb_opt.Visibility = Visibility.Visible;
            }
        }

        private void menu_IsTrans_Click(object sender, RoutedEventArgs e)
        {
            mw.status.comTransMode = !mw.status.comTransMode;
            if (mw.status.comTransMode)
                border_main.Background = brush_gray;
            else
                border_main.Background = brush_bg;
        }

		private void border_main_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
		}

		private void border_main_KeyDown(object sender, KeyEventArgs e)
		{
		}

		private void Window_StateChanged(object sender, EventArgs e)
		{
			// Maximizing is undone at once, so the window keeps the size set by ReloadZoom.
			if (WindowState == WindowState.Maximized)
			{
				WindowState = WindowState.Normal;
			}
		}

		private void btn_shift_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            btn.IsEnabled = false;

            try
            {
                // A blank or unparseable value, such as a lone "-", sets the shift to 0. Otherwise
                // the parsed value is applied, then auto-saved if saveShift is on.
                string ts = tb_shift.Text;
                if (string.IsNullOrWhiteSpace(ts))
                {
                    mw.shift_time = 0;
                }
                else
                {
                    int i;
                    if (int.TryParse(ts, out i))
                        mw.shift_time = i;
                    else
                        mw.shift_time = 0;
                }

                if (mw.status.saveShift)
                {
                    mw.AutoSave();
                }
            }
            finally
            {
                btn.IsEnabled = true;
            }
        }

        /// <summary>
        /// The scroll bar works as a spin control. Its change is added to or taken from the number
        /// in tb_shift, and the bar is then reset to 0. The new shift only takes effect through
        /// btn_shift_Click or Enter in tb_shift.
        /// </summary>
        private void scrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
			//スクロールバー位置リセットによるイベントは無視
			if (internal_scroll) {
				return;
			}
            //コメント遅らせ
            string ts = tb_shift.Text;
            int i = 0;
            if (!int.TryParse(ts, out i))
            {
				i = 0;
			}

			double oldValue = e.OldValue;
			double newValue = e.NewValue;
			// For example, with tb_shift showing "10", a move from 0 to 1 gives "11" and a move
			// from 0 to -1 gives "9".
			if (newValue > oldValue) {
				//新しく値が大きかった　コメントを遅らせる
				tb_shift.Text = (i + (int)(newValue - oldValue)).ToString();
			}
			else
			{
				//新しく値が小さかった　コメントを進ませる
				tb_shift.Text = (i - (int)(oldValue - newValue)).ToString();
			}

			// Setting Value to 0 raises ValueChanged again, and the flag makes that call return at
			// once.
			internal_scroll = true;

			//スクロールバー位置リセット
			scrollBar.Value = 0;

			internal_scroll = false;
		}

		private void btn_close_Click(object sender, RoutedEventArgs e)
		{
			Button btn = (Button)sender;
			try
			{
				btn.IsEnabled = false;
                // The window is hidden rather than closed, so the same instance and its control
                // state can be shown again.
                Visibility = Visibility.Collapsed;
            }
			finally
			{
				btn.IsEnabled = true;
			}
		}

		void OSK()
        {
            // The on-screen keyboard starts only when IsOSK is set. Any failure to start it is
            // ignored.
            if (mw.status.IsOSK)
            {
                try
                {
                    Process.Start(@"C:\Program Files\Common Files\microsoft shared\ink\TabTip.exe");
                }
                catch { }
            }
        }
          
        private void tb_shift_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            OSK();
        }

        private void tb_id_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            OSK();
        }

        private void tb_opt_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            OSK();
        }

        private void tb_comment_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            OSK();
        }

        private void tb_id_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                btn_id_Click(btn_id, new RoutedEventArgs());    //検索発火
        }

        //シフト送信
        private void tb_shift_KeyDown(object sender, KeyEventArgs e)
        {
            // Same logic as btn_shift_Click, with the text box disabled during the update instead
            // of the button.
            if (e.Key != Key.Return)
                return;

            TextBox tb = (TextBox)sender;
            tb.IsEnabled = false;

            try
            {
                string ts = tb_shift.Text;
                if (string.IsNullOrWhiteSpace(ts))
                {
                    mw.shift_time = 0;
                }
                else
                {
                    int i;
                    if (int.TryParse(ts, out i))
                        mw.shift_time = i;
                    else
                        mw.shift_time = 0;
                }

                if (mw.status.saveShift)
                {
                    mw.AutoSave();
                }
            }
            finally
            {
                tb.IsEnabled = true;
            }
        }

        private void menu_resetCommand_Click(object sender, RoutedEventArgs e)
        {
            mw.status.resetPostCommand = !mw.status.resetPostCommand;
        }

		//濃淡切り替え
		private void tb_time_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox tb = (TextBox)sender;
			// An empty time box is dimmed so that it looks unset.
			if (tb.Text == "")
				tb.Opacity = 0.5;
			else
				tb.Opacity = 1;
		}

		private void Menu_zoom_Click(object sender, RoutedEventArgs e)
		{
			MenuItem mi = (MenuItem)sender;
            string zoomValue = mi.Header.ToString();
			// The header text has the form "x1.25". The leading "x" is skipped and the remainder
			// is parsed as the zoom, with a point as the decimal separator whatever the culture. The
			// checks in context_Control_Opened compare against exactly these values.
			double d = double.Parse(zoomValue.Substring(1), System.Globalization.CultureInfo.InvariantCulture);
			mw.status.comZoom = d;
            // ReloadZoom resizes the window and rescales its content at once.
            ReloadZoom();
        }

		private void menu_IsReturn_Click(object sender, RoutedEventArgs e)
		{
			mw.status.isReturn = !mw.status.isReturn;
			// The new setting takes effect immediately. tb_comment_KeyDown then sends on Enter
			// only while returns are off.
			tb_comment.AcceptsReturn = mw.status.isReturn;
		}
	}
}

/*
 * A modal settings dialog for the player that edits a private SaveStatus and writes it to disk
 * when OK is pressed. The constructor fills every combo box from the menu, colour, font and resume
 * tables, copies the incoming settings into `ss`, and calls setSaveData to push each value into a
 * control. Per-plugin account and download panels are then built from the plugin array. Until
 * `initfin` turns true at the end of the constructor, the change handlers ignore events raised by
 * this loading. btn_OK_Click reads every control back into `ss`, falling back to `oldSs` for blank
 * number boxes, then saves to `path` and closes.
 */
using CommentPlugin;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using WF = System.Windows.Forms;
using Point = System.Drawing.Point;
using Screen = System.Windows.Forms.Screen;


namespace Cometan2
{
	/// <summary>
	/// OptionWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class OptionWindow : Window
	{
		#region Field
		/// <summary>
		/// The settings being edited. It is a separate SaveStatus filled by Copy from the caller's
		/// object, and btn_OK_Click writes it to `path`.
		/// </summary>
		private SaveStatus ss;
		/// <summary>
		/// A newly constructed SaveStatus that is never loaded from the file. Blank or lone "-"
		/// number boxes fall back to whatever values a fresh SaveStatus starts with, not to the
		/// values the dialog opened with. btn_history_Click also restores from it.
		/// </summary>
		private SaveStatus oldSs = new SaveStatus();
		private string path;
		/// <summary>
		/// Stays false while the constructor loads controls, so handlers that fire during
		/// setSaveData do nothing. It becomes true only as the constructor's last step.
		/// </summary>
		private bool initfin = false;
		private bool IsSizePosChanged = false;
		private bool IsPlayerChanged = false;
		/// <summary>
		/// Set while a spinner scroll bar is reset to 0 in code, so the ValueChanged raised by that
		/// reset is ignored instead of being applied as another step.
		/// </summary>
		private bool selfscrolling = false;

		private CommentIPlugin[] plgs;
		private WheelMenu wMenu = new WheelMenu();
		private ControlButtonMenu ctrlMenu = new ControlButtonMenu();
		private CenterButtonMenu center = new CenterButtonMenu();
		private MoviePlayers players = new MoviePlayers();
		private System.Windows.Markup.XmlLanguage japanese = System.Windows.Markup.XmlLanguage.GetLanguage("ja-jp");
		/// <summary>
		/// One panel per plugin that needs a login, in plugin order. btn_OK_Click reads them back
		/// by their view-name text.
		/// </summary>
		private List<UserAccount> uaList = new List<UserAccount>();
		/// <summary>
		/// One panel per plugin that can append or limit downloads. btn_OK_Click stores its
		/// checkbox and slider under the plugin's view name.
		/// </summary>
		private List<UserAppend> appendList = new List<UserAppend>();

		private MainWindow mw;
		#endregion


		public OptionWindow(MainWindow mw, SaveStatus st, string path, CommentPlugin.CommentIPlugin[] plgs)
		{
			InitializeComponent();

			this.mw = mw;
			this.plgs = plgs;

			// Each combo lists its table's headers in table order. setSaveData maps a saved number
			// to a position with GetIndex, and btn_OK_Click maps the position back through
			// `items[...].number`.
			foreach (MoviePlayers.Item item in players.items)
			{
				this.comb_player.Items.Add(item.header);
			}
			foreach (WheelMenu.Item item in wMenu.items)
			{
				this.comb_extend_button.Items.Add(item.header);
				this.comb_wheel.Items.Add(item.header);
				this.comb_ctrl.Items.Add(item.header);
				this.comb_alt.Items.Add(item.header);
			}
			foreach (ControlButtonMenu.Item item in ctrlMenu.items)
			{
				this.comb_btnStep.Items.Add(item.header);
				this.comb_btnSpeed.Items.Add(item.header);
			}
			foreach (CenterButtonMenu.Item item in center.items)
			{
				this.comb_center_button.Items.Add(item.header);
			}
			// The colour lists show BrushColor's entries in order, so the saved index picks the same colour.
			BrushColor brsh = new BrushColor();
			foreach (byte[] c in brsh.ForeColors)
			{
				this.comb_telopColor.Items.Add(ColorItem(c));
				this.comb_commForeColor.Items.Add(ColorItem(c));
				this.comb_commLineColor.Items.Add(ColorItem(c));
			}
			foreach (byte[] c in brsh.BackColors)
			{
				this.comb_commBackColor1.Items.Add(ColorItem(c));
				this.comb_commBackColor2.Items.Add(ColorItem(c));
			}


			// Keeps only system font families that have a non-empty Japanese-language family name.
			// Both font combos share this one list.
			var fonts = new List<System.Windows.Media.FontFamily>();
			foreach (var item in Fonts.SystemFontFamilies)
			{
				var familyNames = item.FamilyNames;
				var font = new System.Windows.Media.FontFamily();
				var value = "";
				if (familyNames.ContainsKey(japanese))
				{
					value = familyNames[japanese];
					if (value != null && value.Length > 0)
					{
						font = item;
						fonts.Add(font);
					}
				}
			}
			this.comb_commFont.ItemsSource = fonts;
			this.comb_font.ItemsSource = fonts;

			FileVersionInfo ver = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			tb_version.Text = ver.FileVersion.ToString();
			tb_copyright.Text = ver.LegalCopyright.ToString();
			if (Environment.Is64BitProcess)
				tb_bit.Text = " - x64";
			else
				tb_bit.Text = " - x86";

			// The resume combo's position is stored as `maxResume` directly, so position 0 is the
			// first entry of ResumeMax.list.
			foreach (int val in ResumeMax.list)
			{
				this.comb_resume.Items.Add(val.ToString());
			}

			this.path = path;
			this.ss = new SaveStatus();
			this.ss.Copy(st);

			// Loads the controls before the number filters are attached, so the saved values are
			// written without being passed through limitNumber.
			setSaveData();

			// Each box gets a filter with its digit limit: 3 for ratios and NG counts, 5 for size,
			// signed 5 for position, and 2 for history.
			this.tb_ratio_big.TextChanged += tb_number3_TextChanged;
			this.tb_ratio_small.TextChanged += tb_number3_TextChanged;
			this.tb_defw.TextChanged += tb_number5_TextChanged;
			this.tb_defh.TextChanged += tb_number5_TextChanged;
			this.tb_defx.TextChanged += tb_minusnumber5_TextChanged;
			this.tb_defy.TextChanged += tb_minusnumber5_TextChanged;
			this.tb_history.TextChanged += tb_number2_TextChanged;
			this.tb_NGlength.TextChanged += tb_number3_TextChanged;
			this.tb_NGsame.TextChanged += tb_number3_TextChanged;
			this.tb_NGmini.TextChanged += tb_number3_TextChanged;

			if (plgs != null)
			{
				foreach (CommentPlugin.CommentIPlugin plg in plgs)
				{
					// A plugin can get both a login panel and a download panel, one from each of
					// the two independent checks.
					if (plg.needLogin)
					{
						var us = new UserAccount();
						us.grpBox.Header = plg.siteName;
						us.tb_viewName.Text = plg.viewName;
						us.tb_Account.Text = plg.account;
						us.pb_Password.Password = plg.password;
						us.tb_Account.GotKeyboardFocus += tb_KeyboardFocusChanged;
						us.pb_Password.GotKeyboardFocus += tb_KeyboardFocusChanged;

						// The captcha-omit checkbox is shown only for plugins that need a captcha.
						// For the others it stays hidden, and its checked value is still saved by
						// btn_OK_Click.
						if (plg.needCaptcha)
						{
							us.chk_isOmit.Visibility = System.Windows.Visibility.Visible;
							us.chk_isOmit.IsChecked = IsPluginCapcha(plg.viewName);
						}

						this.uaList.Add(us);
						// Adds the same panel just appended to `uaList`, so the list and the stack
						// panel keep the same order.
						this.stack_account.Children.Add(uaList[uaList.Count - 1]);
					}
					if (plg.canAppend || plg.canLimit)
					{
						var ua = new UserAppend();
						ua.grpBox.Header = plg.siteName;
						ua.tb_viewName.Text = plg.viewName;

						if (plg.canAppend)
						{
							ua.chk_allow.Visibility = System.Windows.Visibility.Visible;
							ua.chk_allow.IsChecked = plg.isAppend;
						}
						if (plg.canLimit)
						{
							ua.stack_limit.Visibility = System.Windows.Visibility.Visible;
							ua.slider_downMax.Value = plg.limit;
						}

						this.appendList.Add(ua);
						this.stack_dl.Children.Add(appendList[appendList.Count - 1]);
					}
				}
			}
			this.initfin = true;
		}


		/// <summary>
		/// Launches the on-screen keyboard executable when the saved `IsOSK` setting is on. It
		/// checks `ss`, so unticking the checkbox has no effect until OK is pressed. Any launch
		/// failure is swallowed.
		/// </summary>
		private void setShowOSK()
		{
			if (this.ss.IsOSK)
			{
				try
				{
					Process.Start("C:\\Program Files\\Common Files\\microsoft shared\\ink\\TabTip.exe");
				}
				catch
				{
				}
			}
		}

		private void setSaveData()
		{
			// Combo boxes whose entries are stored as plain positions, such as the player, resume
			// and colour combos, take the saved integer directly as SelectedIndex.
			comb_player.SelectedIndex = ss.movie_player;
			tb_defw.Text = ss.def_w.ToString();
			tb_defh.Text = ss.def_h.ToString();
			tb_defx.Text = ss.def_x.ToString();
			tb_defy.Text = ss.def_y.ToString();
			chk_sizePos.IsChecked = ss.IsPreSize;
			comb_step.Text = ss.int_step.ToString();
			comb_center_button.SelectedIndex = center.GetIndex(ss.ms_center_button);
			comb_extend_button.SelectedIndex = wMenu.GetIndex(ss.ms_extend_button);
			comb_wheel.SelectedIndex = wMenu.GetIndex(ss.wheel);
			comb_ctrl.SelectedIndex = wMenu.GetIndex(ss.ctrl_wheel);
			comb_alt.SelectedIndex = wMenu.GetIndex(ss.alt_wheel);
			comb_btnStep.SelectedIndex = ctrlMenu.GetIndex(ss.btn_step);
			comb_btnSpeed.SelectedIndex = ctrlMenu.GetIndex(ss.btn_speed);
			chk_pause.IsChecked = ss.IsPause;
			chk_manyBoot.IsChecked = ss.IsManyBoot;
			chk_chkNew.IsChecked = ss.IsChkNew;
			chk_resume.IsChecked = ss.resume;
			comb_resume.SelectedIndex = ss.maxResume;
			int history = ss.history_count;
			// A stored history count below 1 is shown as 10. For example, 0 becomes "10", and
			// pressing OK then saves 10.
			history = history < 1 ? 10 : history;
			tb_history.Text = history.ToString();
			chk_ajustSize.IsChecked = ss.IsAjustSize;
			chk_title.IsChecked = ss.MovieTitleView;
			chk_lastlist.IsChecked = ss.loadPlaylist;
			chk_lastVolume.IsChecked = ss.resumeVolume;
			chk_lastAspect.IsChecked = ss.resumeAspect;
			chk_reverseWheel.IsChecked = ss.reverseWheel;
			chk_reverseExtend.IsChecked = ss.reverse_extend_button;
			chk_gesutre_y.IsChecked = ss.gesture_y;
			chk_gesutre_x.IsChecked = ss.gesture_x;
			chk_isOSK.IsChecked = ss.IsOSK;
			slider_telopSize.Value = ss.telop_size;
			slider_telopSpeed.Value = ss.telop_speed;
			// The row slider works in half steps of the stored row. A stored 3 shows as 6, and
			// btn_OK_Click halves it back.
			slider_telopRow.Value = ss.telop_row * 2;
			slider_telopOpacity.Value = ss.telop_opacity;
			slider_telopMaxView.Value = ss.telop_viewMax;
			comb_telopColor.SelectedIndex = ss.telop_Color;
			chk_telopBold.IsChecked = ss.telop_Bold;
			chk_telopUe.IsChecked = ss.telop_opUe;
			chk_telopNaka.IsChecked = ss.telop_opNaka;
			chk_telopShita.IsChecked = ss.telop_opShita;
			// Ratios are stored as fractions and shown as whole percents. 0.75 shows as 75, and
			// btn_OK_Click turns 75 back into 0.75.
			scroll_big.Value = (int)(ss.telop_ratio_big * 100);
			scroll_small.Value = (int)(ss.telop_ratio_small * 100);
			chk_clipboard.IsChecked = ss.IsClipBoard;
			chk_telop_back.IsChecked = ss.IsBackGround;
			comb_font.Text = getFontname(ss.FontName);
			chk_telopItalic.IsChecked = ss.IsItalic;
			chk_telopBorder.IsChecked = ss.IsFontBorder;
			slider_commSize.Value = ss.comm_size;
			comb_commForeColor.SelectedIndex = ss.comm_ForeColor;
			comb_commLineColor.SelectedIndex = ss.comm_LineColor;
			comb_commBackColor1.SelectedIndex = ss.comm_BackColor1;
			comb_commBackColor2.SelectedIndex = ss.comm_BackColor2;
			chk_commBold.IsChecked = ss.comm_Bold;
			comb_commFont.Text = getFontname(ss.commFontName);
			scroll_splitter_width.Value = ss.splitter_width;
			// The header checkbox means "show", while the setting means "hide", so the value is
			// inverted both here and on save.
			chk_commViewHeader.IsChecked = !ss.comm_HideHeader;
			// Only the visibility indexes 0 and 2 to 6 have checkboxes. Index 1 is neither shown
			// nor changed, so it keeps whatever value `ss` carried in.
			chk_commViewTime.IsChecked = ss.comm_visible[0];
			chk_commViewOpt.IsChecked = ss.comm_visible[2];
			chk_commViewID.IsChecked = ss.comm_visible[3];
			chk_commViewNG.IsChecked = ss.comm_visible[4];
			chk_commViewDate.IsChecked = ss.comm_visible[5];
			chk_commViewNum.IsChecked = ss.comm_visible[6];
			chk_FileLoad.IsChecked = ss.auto_fileLoad;
			chk_selectFile.IsChecked = ss.selectFile;
			chk_saveShfit.IsChecked = ss.saveShift;
			chk_AutoSave.IsChecked = ss.auto_Save;
			// Any save mode other than 1 is shown as the first option, and the same holds for
			// bookNameMode below.
			if (ss.save_mode == 1)
			{
				radio_Save2.IsChecked = true;
			}
			else
			{
				radio_Save1.IsChecked = true;
			}
			tb_SaveFolder.Text = ss.save_Folder;
			chk_addBookAuto.IsChecked = ss.addBookAuto;
			chk_addBookPost.IsChecked = ss.addBookPost;
			if (ss.bookNameMode == 1)
			{
				radio_post2.IsChecked = true;
			}
			else
			{
				radio_post1.IsChecked = true;
			}
			tb_post1.Text = ss.bookName1;
			scroll_post2.Value = ss.bookName2;
			chk_clearID.IsChecked = ss.IsClearID;
			chk_clearShift.IsChecked = ss.IsClearShift;
			slider_downMax.Value = ss.down_Max;
			comb_downMode.SelectedIndex = ss.down_mode;
			chk_IsAutoDL.IsChecked = ss.IsAutoDL;
			chk_SelectGroup.IsChecked = ss.down_selectGroup;
			chk_alwaysID.IsChecked = ss.alwaysIDSearch;
			chk_20141205.IsChecked = ss.is20141205;
			radio_name_none.IsChecked = !ss.isReplace;
			radio_name_replace.IsChecked = ss.isReplace;
			// Group modes outside 0 to 3 leave every group radio unchecked. btn_OK_Click then
			// saves 3, because that is its last else branch.
			switch (ss.group_Mode)
			{
				case 0:
					radio_group0.IsChecked = true;
					break;
				case 1:
					radio_group1.IsChecked = true;
					break;
				case 2:
					radio_group2.IsChecked = true;
					break;
				case 3:
					radio_group3.IsChecked = true;
					break;
			}
			tb_convertRate.Text = ss.NGConvertRate.ToString();
			// The rate group is editable only in download mode 0. comb_downMode_SelectionChanged
			// applies the same rule when the mode changes.
			group_NGrate.IsEnabled = (ss.down_mode != 0) ? false : true;
			chk_disableNG.IsChecked = ss.NG_disable;
			slider_NGshare.Value = ss.NG_share;
			slider_NGshareComm.Value = ss.NG_shareComm;
			tb_NGlength.Text = ss.NG_length.ToString();
			tb_NGsame.Text = ss.NG_same.ToString();
			tb_NGmini.Text = ss.NG_mini.ToString();
			chk_ClickNG.IsChecked = ss.NG_click;
			tb_ngScore.Text = ss.NG_nicoScore.ToString();
		}


		#region EventHandler

		/// <summary>
		/// Reads every control back into `ss`, field by field and in the same grouping as
		/// setSaveData, clamps a few values, rebuilds the plugin dictionaries, writes the file and
		/// closes with DialogResult true. The two flags set first are saved as true each time OK is
		/// pressed.
		/// </summary>
		private void btn_OK_Click(object sender, RoutedEventArgs e)
		{
			ss.IsEditControl = true;
			ss.IsConvertNicoXml = true;

			// Blank boxes keep the `oldSs` value. Any other text was already cut down by
			// limitNumber to digits only, so int.Parse sees at most 5 digits here.
			ss.def_w = string.IsNullOrWhiteSpace(tb_defw.Text) ? oldSs.def_w : int.Parse(tb_defw.Text);
			ss.def_h = string.IsNullOrWhiteSpace(tb_defh.Text) ? oldSs.def_h : int.Parse(tb_defh.Text);
			// The minus-allowing boxes may hold a lone "-", which counts as blank.
			ss.def_x = (string.IsNullOrWhiteSpace(tb_defx.Text) || tb_defx.Text == "-") ? oldSs.def_x : int.Parse(tb_defx.Text);
			ss.def_y = (string.IsNullOrWhiteSpace(tb_defy.Text) || tb_defy.Text == "-") ? oldSs.def_y : int.Parse(tb_defy.Text);
			ss.IsPreSize = chk_sizePos.IsChecked.Value;
			ss.movie_player = comb_player.SelectedIndex;
			// The step box is editable and unfiltered; text that is not a number counts as blank.
			int step;
			ss.int_step = int.TryParse(comb_step.Text, out step) ? step : oldSs.int_step;
			ss.IsPause = chk_pause.IsChecked.Value;
			ss.resume = chk_resume.IsChecked.Value;
			ss.maxResume = comb_resume.SelectedIndex;
			// Each combo position is turned back into the table entry's number, which reverses the
			// GetIndex lookup in setSaveData.
			ss.ms_center_button = center.items[comb_center_button.SelectedIndex].number;
			ss.ms_extend_button = wMenu.items[comb_extend_button.SelectedIndex].number;
			ss.wheel = wMenu.items[comb_wheel.SelectedIndex].number;
			ss.ctrl_wheel = wMenu.items[comb_ctrl.SelectedIndex].number;
			ss.alt_wheel = wMenu.items[comb_alt.SelectedIndex].number;
			ss.btn_step = ctrlMenu.items[comb_btnStep.SelectedIndex].number;
			ss.btn_speed = ctrlMenu.items[comb_btnSpeed.SelectedIndex].number;
			// Compares the checkbox with the value still held in `ss`, so this must run before
			// the assignment below overwrites it. The message appears only when the option was actually
			// toggled.
			if ((this.chk_manyBoot.IsChecked.Value == true && ss.IsManyBoot == false)
				|| this.chk_manyBoot.IsChecked.Value == false && ss.IsManyBoot == true)
			{
				MessageBox.Show("アプリケーションを再起動してください");
			}
			ss.IsManyBoot = this.chk_manyBoot.IsChecked.Value;
			ss.IsChkNew = this.chk_chkNew.IsChecked.Value;
			ss.history_count = string.IsNullOrWhiteSpace(tb_history.Text) ? oldSs.history_count : int.Parse(tb_history.Text);
			ss.IsAjustSize = this.chk_ajustSize.IsChecked.Value;
			ss.MovieTitleView = chk_title.IsChecked.Value;
			ss.loadPlaylist = this.chk_lastlist.IsChecked.Value;
			ss.resumeVolume = this.chk_lastVolume.IsChecked.Value;
			ss.resumeAspect = this.chk_lastAspect.IsChecked.Value;
			ss.gesture_y = this.chk_gesutre_y.IsChecked.Value;
			ss.gesture_x = this.chk_gesutre_x.IsChecked.Value;
			ss.reverseWheel = this.chk_reverseWheel.IsChecked.Value;
			ss.reverse_extend_button = this.chk_reverseExtend.IsChecked.Value;
			ss.IsOSK = this.chk_isOSK.IsChecked.Value;
			ss.telop_size = (int)slider_telopSize.Value;
			ss.telop_speed = (int)slider_telopSpeed.Value;
			// The cast binds before the division, so this is integer halving of the slider value.
			// For example, 7 becomes 3 and 6 becomes 3.
			ss.telop_row = (int)slider_telopRow.Value / 2;
			ss.telop_opacity = (int)slider_telopOpacity.Value;
			ss.telop_viewMax = (int)slider_telopMaxView.Value;
			ss.telop_Color = comb_telopColor.SelectedIndex;
			ss.telop_Bold = chk_telopBold.IsChecked.Value;
			ss.telop_opUe = chk_telopUe.IsChecked.Value;
			ss.telop_opNaka = chk_telopNaka.IsChecked.Value;
			ss.telop_opShita = chk_telopShita.IsChecked.Value;
			// The percent is turned back into a fraction: 75 becomes 0.75. A stored 0.755 was
			// shown as 75, so it is saved as 0.75.
			ss.telop_ratio_big = (double)(scroll_big.Value * 0.01);
			ss.telop_ratio_small = (double)(scroll_small.Value * 0.01);
			ss.IsClipBoard = chk_clipboard.IsChecked.Value;
			ss.IsBackGround = chk_telop_back.IsChecked.Value;
			ss.FontName = comb_font.Text;
			ss.IsItalic = chk_telopItalic.IsChecked.Value;
			ss.IsFontBorder = chk_telopBorder.IsChecked.Value;
			ss.comm_size = (int)slider_commSize.Value;
			ss.comm_ForeColor = comb_commForeColor.SelectedIndex;
			ss.comm_LineColor = comb_commLineColor.SelectedIndex;
			ss.comm_BackColor1 = comb_commBackColor1.SelectedIndex;
			ss.comm_BackColor2 = comb_commBackColor2.SelectedIndex;
			ss.comm_Bold = chk_commBold.IsChecked.Value;
			ss.commFontName = comb_commFont.Text;
			ss.splitter_width = (int)scroll_splitter_width.Value;
			ss.comm_HideHeader = !chk_commViewHeader.IsChecked.Value;
			ss.comm_visible[0] = chk_commViewTime.IsChecked.Value;
			ss.comm_visible[2] = chk_commViewOpt.IsChecked.Value;
			ss.comm_visible[3] = chk_commViewID.IsChecked.Value;
			ss.comm_visible[4] = chk_commViewNG.IsChecked.Value;
			ss.comm_visible[5] = chk_commViewDate.IsChecked.Value;
			ss.comm_visible[6] = chk_commViewNum.IsChecked.Value;
			ss.auto_fileLoad = this.chk_FileLoad.IsChecked.Value;
			ss.selectFile = this.chk_selectFile.IsChecked.Value;
			ss.saveShift = this.chk_saveShfit.IsChecked.Value;
			ss.auto_Save = this.chk_AutoSave.IsChecked.Value;
			if (this.radio_Save2.IsChecked.Value)
			{
				ss.save_mode = 1;
			}
			else
			{
				ss.save_mode = 0;
			}
			ss.save_Folder = tb_SaveFolder.Text;
			ss.addBookAuto = this.chk_addBookAuto.IsChecked.Value;
			ss.addBookPost = this.chk_addBookPost.IsChecked.Value;
			if (this.radio_post2.IsChecked.Value)
			{
				ss.bookNameMode = 1;
			}
			else
			{
				ss.bookNameMode = 0;
			}
			ss.bookName1 = tb_post1.Text;
			ss.bookName2 = ((int)this.scroll_post2.Value);
			ss.IsClearID = this.chk_clearID.IsChecked.Value;
			ss.IsClearShift = this.chk_clearShift.IsChecked.Value;
			ss.down_Max = ((int)this.slider_downMax.Value);
			ss.IsAutoDL = chk_IsAutoDL.IsChecked.Value;
			ss.down_mode = comb_downMode.SelectedIndex;
			ss.down_selectGroup = chk_SelectGroup.IsChecked.Value;
			ss.alwaysIDSearch = chk_alwaysID.IsChecked.Value;
			ss.is20141205 = chk_20141205.IsChecked.Value;
			if (this.radio_group1.IsChecked.Value)
			{
				ss.group_Mode = 1;
			}
			else if (this.radio_group0.IsChecked.Value)
			{
				ss.group_Mode = 0;
			}
			else if (this.radio_group2.IsChecked.Value)
			{
				ss.group_Mode = 2;
			}
			else
			{
				ss.group_Mode = 3;
			}
			ss.isReplace = this.radio_name_replace.IsChecked.Value;
			// Blank or a lone "-" keeps the old rate. The next line clamps positive values to 0,
			// so the saved rate is never above 0. For example, "12" is saved as 0.
			ss.NGConvertRate = (string.IsNullOrWhiteSpace(tb_convertRate.Text) || tb_convertRate.Text == "-") ? oldSs.NGConvertRate : int.Parse(tb_convertRate.Text);
			if (ss.NGConvertRate > 0)
				ss.NGConvertRate = 0;
			ss.NG_disable = chk_disableNG.IsChecked.Value;
			ss.NG_share = ((int)this.slider_NGshare.Value);
			ss.NG_shareComm = ((int)this.slider_NGshareComm.Value);
			// The three NG lengths have lower bounds. Length is raised to at least 3, and "same"
			// and "mini" to at least 2. For example, "1" in the length box is saved as 3.
			ss.NG_length = string.IsNullOrWhiteSpace(tb_NGlength.Text) ? oldSs.NG_length : int.Parse(tb_NGlength.Text);
			if (ss.NG_length < 3)
				ss.NG_length = 3;
			ss.NG_same = string.IsNullOrWhiteSpace(tb_NGsame.Text) ? oldSs.NG_same : int.Parse(tb_NGsame.Text);
			if (ss.NG_same < 2)
				ss.NG_same = 2;
			ss.NG_mini = string.IsNullOrWhiteSpace(tb_NGmini.Text) ? oldSs.NG_mini : int.Parse(tb_NGmini.Text);
			if (ss.NG_mini < 2)
				ss.NG_mini = 2;
			ss.NG_click = chk_ClickNG.IsChecked.Value;
			ss.NG_nicoScore = (string.IsNullOrWhiteSpace(tb_ngScore.Text) || tb_ngScore.Text == "-") ? oldSs.NG_nicoScore : int.Parse(tb_ngScore.Text);

			// The account dictionary is replaced only when login panels exist. Otherwise the
			// copied value in `ss` is kept. Two panels with the same view name would make
			// Dictionary.Add throw.
			if (uaList.Count > 0)
			{
				ss.pluginsAccount = new Dictionary<string, KeyValuePair<string, byte[]>>();
				KeyValuePair<string, byte[]> pair;
				foreach (UserAccount us in this.uaList)
				{
					// The password is stored as the byte array returned by SaveStatus.Protect, not
					// as the text typed in.
					pair = new KeyValuePair<string, byte[]>(us.tb_Account.Text, SaveStatus.Protect(us.pb_Password.Password));
					ss.pluginsAccount.Add(us.tb_viewName.Text, pair);
					// Records the captcha-omit choice per plugin in `ss.pluginCapcha`, adding the
					// key if it is new.
					setPluginCapcha(us.tb_viewName.Text, us.chk_isOmit.IsChecked.Value);
				}
			}
			if (appendList.Count > 0)
			{
				// Both download dictionaries are replaced together. Every panel writes an entry to
				// both, even when its plugin supports only one of append or limit.
				ss.pluginAdd = new Dictionary<string, bool>();
				ss.pluginLimit = new Dictionary<string, int>();
				foreach (UserAppend ua in this.appendList)
				{
					ss.pluginAdd.Add(ua.tb_viewName.Text, ua.chk_allow.IsChecked.Value);
					ss.pluginLimit.Add(ua.tb_viewName.Text, (int)ua.slider_downMax.Value);
				}
			}
			// The file is written before DialogResult is set, so the caller sees true only after
			// the save has run.
			FileEdit.WriteStatus(this.path, this.ss);
			DialogResult = true;
			Close();
		}


		/// <summary>
		/// A plugin missing from the dictionary counts as "not omitted", so the result is false
		/// rather than an exception.
		/// </summary>
		private bool IsPluginCapcha(string name)
		{
			return ss.pluginCapcha.ContainsKey(name) && ss.pluginCapcha[name];
		}
		/// <summary>
		/// Overwrites an existing entry or adds a new one, so calling it twice for the same name
		/// never throws.
		/// </summary>
		private void setPluginCapcha(string name, bool value = false)
		{
			if (ss.pluginCapcha.ContainsKey(name))
			{
				this.ss.pluginCapcha[name] = value;
			}
			else
			{
				this.ss.pluginCapcha.Add(name, value);
			}
		}

		/// <summary>
		/// Builds a 40 by 12 swatch from the first three bytes of a colour entry, read as red,
		/// green and blue. Longer arrays ignore the rest.
		/// </summary>
		private static System.Windows.Shapes.Rectangle ColorItem(byte[] c)
		{
			return new System.Windows.Shapes.Rectangle { Width = 40, Height = 12, Stroke = System.Windows.Media.Brushes.Gray, Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(c[0], c[1], c[2])) };
		}

		/// <summary>
		/// A null or empty saved font name is shown as a fixed default family. Any other name is
		/// passed through, even if it is not in the filtered list.
		/// </summary>
		private static string getFontname(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return "Meiryo";
			}
			return name;
		}

		/// <summary>
		/// Rewrites the box to a leading number. Non-digits before the first digit are skipped, and
		/// the first non-digit after a digit ends the scan. A "-" is kept only as the very first
		/// character, and only when IsMinus is set. The sign counts toward maxlength. For example,
		/// with max 5, "ab12c3" becomes "12", "-123456" with IsMinus becomes "-1234", and "-" alone
		/// stays "-".
		/// </summary>
		private static void limitNumber(TextBox tb, bool IsMinus, int maxlength = 11)
		{
			string text = tb.Text, result = "";
			for (int i = 0; i < text.Length; ++i)
			{
				int j;
				if (int.TryParse(text.Substring(i, 1), out j))
				{
					result += text.Substring(i, 1);
					// Stops once the kept text reaches the limit. For example, 3 digits cap the
					// ratio boxes at 999.
					if (result.Length == maxlength)
					{
						break;
					}
				}
				else
				{
					if (i == 0 && IsMinus != false && text.Substring(i, 1) == "-")
					{
						result += text.Substring(i, 1);
					}
					else
					{
						if (result.Length > 0)
							break;
					}
				}
			}
			tb.Text = result;
		}

		private static void tb_number2_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox tb = (TextBox)sender;
			limitNumber(tb, false, 2);
		}
		private static void tb_number5_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox tb = (TextBox)sender;
			limitNumber(tb, false, 5);
		}
		private static void tb_number3_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox tb = (TextBox)sender;
			limitNumber(tb, false, 3);
		}
		private static void tb_minusnumber5_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox tb = (TextBox)sender;
			limitNumber(tb, true, 5);
		}

		private void btn_SaveFolder_Checked(object sender, RoutedEventArgs e)
		{
			stack_SaveFolder.IsEnabled = true;
		}
		private void btn_SaveFolder_Unchecked(object sender, RoutedEventArgs e)
		{
			stack_SaveFolder.IsEnabled = false;
		}
		private void btn_SaveFodler_Click(object sender, RoutedEventArgs e)
		{
			SelectFolder(this.tb_SaveFolder);
		}
		/// <summary>
		/// Shows the folder picker with a hidden WinForms form as its owner. The form is closed
		/// after the dialog is disposed.
		/// </summary>
		private void SelectFolder(TextBox tb)
		{
			System.Windows.Forms.Form form = new System.Windows.Forms.Form();
			using (WF.FolderBrowserDialog dialog = new WF.FolderBrowserDialog())
			{
				// The dialog starts in the current text's parent directory only if the text has
				// none of the characters testFolder rejects and that directory exists. For
				// example, "D:\save\" opens at "D:\save".
				if (tb.Text.Length > 0 && !testFolder(tb.Text))
				{
					string text = System.IO.Path.GetDirectoryName(tb.Text);
					if (Directory.Exists(text))
						dialog.SelectedPath = text;
				}
				dialog.RootFolder = Environment.SpecialFolder.Desktop;
				dialog.Description = "フォルダを指定してください。";
				dialog.ShowNewFolderButton = true;
				if (dialog.ShowDialog(form) == WF.DialogResult.OK)
				{
					tb.Text = dialog.SelectedPath;
					// Adds a trailing backslash to every chosen path except a drive root of three
					// characters such as "C:\", which already ends with one.
					if (tb.Text.Length > 3)
						tb.Text += "\\";
				}
			}
			form.Close();
		}

		/// <summary>
		/// Returns true when the text contains any of / * ? " &lt; &gt; |. Colons and backslashes
		/// are not checked, so a normal drive path returns false.
		/// </summary>
		private bool testFolder(string text)
		{
			int pos = text.IndexOf("/", 0);
			if (pos != -1)
				return true;

			int pos2 = text.IndexOf("*", 0);
			if (pos2 != -1)
				return true;

			int pos3 = text.IndexOf("?", 0);
			if (pos3 != -1)
				return true;

			if (text.IndexOf("\"", 0) != -1)
				return true;
			if (text.IndexOf("<", 0) != -1)
				return true;
			if (text.IndexOf(">", 0) != -1)
				return true;
			if (text.IndexOf("|", 0) != -1)
				return true;
			return false;
		}


		/// <summary>
		/// Returns the ratio of device pixels to WPF units, inverted: 96 / (96 × M11) = 1 / M11. At
		/// 150% scaling M11 is 1.5, so the result is 0.667. Without a presentation source it
		/// returns 1.
		/// </summary>
		private static double wpfPixel(Visual win)
		{
			PresentationSource source = PresentationSource.FromVisual(win);
			double wpfPixel = 96;

			if (source != null)
			{
				wpfPixel = 96 * source.CompositionTarget.TransformToDevice.M11;
			}

			return 96 / wpfPixel;
		}
		/// <summary>
		/// Divides by the inverted scale to get device pixels. For example, an ActualWidth of 800
		/// at 150% scaling becomes 1200. The texts then pass through the size and position filters.
		/// </summary>
		private void btn_sizePos_Click(object sender, RoutedEventArgs e)
		{
			var pixel = wpfPixel(mw);
			tb_defw.Text = ((int)(mw.ActualWidth / pixel)).ToString();
			tb_defh.Text = ((int)(mw.ActualHeight / pixel)).ToString();
			tb_defx.Text = ((int)(mw.Left / pixel)).ToString();
			tb_defy.Text = ((int)(mw.Top / pixel)).ToString();
		}

		private void chk_sizePos_Checked(object sender, RoutedEventArgs e)
		{
			if (this.initfin == true)
				this.IsSizePosChanged = true;
		}

		private void link_Click(object sender, RoutedEventArgs e)
		{
			Process.Start("http://homepage.example/");
		}

		private void tb_number6_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox temp = (TextBox)sender;
			limitNumber(temp, true, 6);
		}
		/// <summary>
		/// Uses the scroll bar as a spinner. Its signed movement is added to the number in the box,
		/// with 0 used when the box does not parse, and the bar is then reset to 0. For example,
		/// "5" moved up by 1 becomes "6".
		/// </summary>
		private void slider_ngScore_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!this.selfscrolling)
			{
				string strText = this.tb_ngScore.Text;
				int value;
				if (int.TryParse(strText, out value))
				{
					if (e.NewValue > e.OldValue)
						this.tb_ngScore.Text = (value + (int)(e.NewValue - e.OldValue)).ToString();
					else
						this.tb_ngScore.Text = (value - (int)(e.OldValue - e.NewValue)).ToString();
				}
				else
				{
					value = 0;
					if (e.NewValue > e.OldValue)
						this.tb_ngScore.Text = (value + (int)(e.NewValue - e.OldValue)).ToString();
					else
						this.tb_ngScore.Text = (value - (int)(e.OldValue - e.NewValue)).ToString();
				}
				// The reset raises ValueChanged again, and the flag makes that nested call skip
				// its body.
				this.selfscrolling = true;
				this.scroll_ngScore.Value = 0;
				this.selfscrolling = false;
			}
		}

		/// <summary>
		/// Puts the position boxes back to `oldSs` and copies two position fields into `ss` at
		/// once. Those two fields are saved only if OK is pressed.
		/// </summary>
		private void btn_history_Click(object sender, RoutedEventArgs e)
		{
			this.tb_defx.Text = this.oldSs.def_x.ToString();
			this.tb_defy.Text = this.oldSs.def_y.ToString();
			this.ss.dw_pos = this.oldSs.dw_pos;
			this.ss.playPos = this.oldSs.playPos;
		}

		private void tb_convertRate_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox temp = (TextBox)sender;
			tb_number6_TextChanged(temp, e);
		}
		/// <summary>
		/// Works like the NG score spinner, except that upward steps are capped at 0. For example,
		/// "-1" moved up by 3 becomes "0", while downward steps are not limited.
		/// </summary>
		private void scroll_convertRate_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!this.selfscrolling)
			{
				string strText = this.tb_convertRate.Text;
				int value;
				if (int.TryParse(strText, out value))
				{
					if (e.NewValue > e.OldValue)
					{
						int temp = value + (int)(e.NewValue - e.OldValue);
						temp = (temp > 0) ? 0 : temp;
						this.tb_convertRate.Text = temp.ToString();
					}
					else
						this.tb_convertRate.Text = (value - (int)(e.OldValue - e.NewValue)).ToString();
				}
				else
				{
					value = 0;
					if (e.NewValue > e.OldValue)
					{
						int temp = value + (int)(e.NewValue - e.OldValue);
						temp = (temp > 0) ? 0 : temp;
						this.tb_convertRate.Text = temp.ToString();
					}
					else
						this.tb_convertRate.Text = (value - (int)(e.OldValue - e.NewValue)).ToString();
				}
				this.selfscrolling = true;
				this.scroll_convertRate.Value = 0;
				this.selfscrolling = false;
			}
		}
		/// <summary>
		/// Ignored during loading, because setSaveData sets the rate group's enabled state itself.
		/// Afterwards only mode 0 enables the group.
		/// </summary>
		private void comb_downMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!initfin)
				return;
			int i = ((ComboBox)sender).SelectedIndex;
			group_NGrate.IsEnabled = (i != 0) ? false : true;
		}

		private void tb_KeyboardFocusChanged(object sender, KeyboardFocusChangedEventArgs e)
		{
			this.setShowOSK();
		}
		private void comb_KeyboardFocusChanged(object sender, KeyboardFocusChangedEventArgs e)
		{
			this.setShowOSK();
		}
		private void comb_player_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!this.initfin)
				return;
			this.IsPlayerChanged = true;
		}
		/// <summary>
		/// The restart notice appears once per closed drop-down, and only if the player selection
		/// changed after loading. The flag is cleared so the next close stays silent.
		/// </summary>
		private void comb_player_DropDownClosed(object sender, EventArgs e)
		{
			if (!this.initfin)
				return;
			if (this.IsPlayerChanged)
			{
				this.IsPlayerChanged = false;
				MessageBox.Show("プレイヤー変更はアプリ再起動後に有効になります");
			}
		}
		#endregion
	}
}

/*
 * Holds the main window's state and sets it up before any movie is opened. The constructor builds
 * the comment canvas transforms, loads the saved settings file from the application directory (or
 * writes a default one), gives each timer its interval and tick handler, loads the comment plugins
 * and, unless several instances are allowed, listens for files sent by a second instance.
 * getPlayerMode later hosts the player chosen in the settings. OpenFiles resets the state that
 * belongs to one movie, then hands the movie and any comment file to SearchComment. The properties
 * at the end clamp the play speed and copy the shift, server, source and play state into labels
 * and the comment window.
 */
namespace Cometan2
{
	using AxAXVLC;
	using AxWMPLib;
	using CommentPlugin;
	using Microsoft.VisualBasic;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using System.Security.Permissions;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Data;
	using System.Windows.Forms.Integration;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Shapes;
	using System.Windows.Threading;

	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class MainWindow : Window, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// Title prefix; the constructor appends " ver " and the assembly's file version.
		/// </summary>
		private const string PrgName = "こめたんぷれいや";
		private const string Message = "Loading....";

		private bool IsHalfMove;
		private bool IsDrag;
		private double MinDragMove_X;
		private double MinDragMove_Y;
		private double thumb_min;
		private double thumb_max;
		private Point MouseDefaultPoint;
		private Point MouseMovePoint;
		public VdCodeWindows vdw;
		public SelectWindow selw;
		public MovieInfoWindow miw;
		private Infomation nicocomInfo;
		private DataGridWindow dgw;
		private Resume resume;
		private OptionWindow optw;
		public CommentWindow com;
		private debugWindow dbg;
		private PlayListWindow plsw;
		private CanvasWindow canVw;
		private GroupWindow gw;
		public AdvShiftPreset advPres;
		private Cursor mouseCursor;
		public PlayListController playCtrl;
		public SaveStatus status;
		private Canvas ShadowCanvas;
		private Label MessageLabel;
		private Label toolMessage;
		private ProgressBar progressBar_load;
		private Binding bind_grid_media;
		private Binding bind_grid_skin;
		private Binding bind_axvlc;
		private Binding bind_grid_left;
		private Binding bind_rangeStart;
		private Binding bind_rangeEnd;
		private Label label_status2;
		private Bulletin bulletin;
		public NGWord ngword;
		public NGCommand ngopt;
		public List<string> ngid;
		public IReadOnlyDictionary<string, int> shareNG;
		/// <summary>
		/// Backing value of shift_time; set it through the property so both shift displays stay in
		/// step.
		/// </summary>
		private int _offset;
		private int _advShift_ms;
		private int _server;
		public List<CommentData> cd;
		public bool _IsPlaying;
		public bool IsAfter;
		private double prePlaySpeed;
		/// <summary>
		/// Backing value of speed_ratio, which keeps it between 0.5 and 2.0.
		/// </summary>
		private double _playspeed = 1d;
		public CheckBox chk_IsPause;
		private double _timerspan_start_ms = 16d;
		private DispatcherTimer timer_messageOut = new DispatcherTimer();
		private DispatcherTimer timer_click = new DispatcherTimer();
		private DispatcherTimer timer_doubleClick = new DispatcherTimer();
		private DispatcherTimer timer_alt = new DispatcherTimer();
		private DispatcherTimer timer_resume = new DispatcherTimer();
		private DispatcherTimer timer_scr = new DispatcherTimer();
		private DispatcherTimer timer_buttonRepeat = new DispatcherTimer();
		private DispatcherTimer timer_buttonRepeat_time = new DispatcherTimer();
		private DispatcherTimer timer_playerFocus = new DispatcherTimer();
		private DispatcherTimer timer_bullet = new DispatcherTimer();
		private Binding bind_wmp = new Binding();
		private Binding bind_mediaElement = new Binding();
		private Binding bind_margin = new Binding();
		public Style colRight = new Style();
		private Style colLeft = new Style();
		public TimeSpan CurrentTS = new TimeSpan();
		private TranslateTransform transComment = new TranslateTransform();
		private TransformGroup transCanvas = new TransformGroup();
		private ScaleTransform scaleComment = new ScaleTransform();
		private TimeSpan gradTS = new TimeSpan();
		public string current_commPath = "";
		public string current_id = "";
		public string current_xml = "";
		private int repeatInterval_ms;
		private int repetCount1 = 0;
		private int repetCount2 = 0;
		public bool IsMediaOpend;
		public CommentIPlugin[] plugins;
		/// <summary>
		/// オーバーレイ用のウィンドウ
		/// </summary>
		public OverlayWindow ow;

		/// <summary>
		/// プレイヤーインターフェース
		/// </summary>
		public cMoviePlayer player;
		/// <summary>
		/// Only one of these two is created, by getPlayerMode, according to status.movie_player;
		/// the other stays null, and both stay null for the MediaElement player.
		/// </summary>
		private cAxWMP axWmp;
		private cAxVLC axAxVLC;
		private int preTime;
		private int _totalTime_sec;
		private int _currentTime_sec;
		private int _bulletTime;
		public TimeSpan Ts_after = new TimeSpan();
		public TimeSpan Ts_media_cp = new TimeSpan();
		public TimeSpan Ts_media_bullet = new TimeSpan();
		private TimeSpan ts_shiftBase = new TimeSpan();
		private int _sortFlag = 0;
		public bool IsLoading = false;
		private bool IsSameVideoStart = false;
		private bool IsSilent = false;
		private bool IsChanging = false;
		private bool IsFirstOpen = true;
		public bool firstPlayList;
		private bool IsFullScreen = false;

		public int TotalShift = 0;

		public TimeSpan ts_TotalShift = new TimeSpan();

		private int _rangeStart_sec;
		private int _rangeEnd_sec;
		private int _rangeStart2_sec;
		private int _rangeEnd2_sec;
		private int _downX;
		private int _preCanvasMode;
		private bool IsSeekbarDrag;
		private int _seekPos;
		private bool IsMenuOpen;

		public int preViewMode;

		/// <summary>
		/// Ctrlキー押下用変数
		/// </summary>
		public bool ctrl_mode = false;

		/// <summary>
		/// Altキー押下用変数
		/// </summary>
		public bool alt_mode = false;
		private double nowVolume;
		private bool nowMute;
		private bool IsNowSeek;
		private TimeSpan gradSeekTS = new TimeSpan();
		private TimeSpan AddTS = new TimeSpan();
		private TimeSpan preTS = new TimeSpan();
		private bool clickFlag;
		private Point preClickPoint = new Point();
		public string temp;

		public int getAdvResult = 0;
		private bool IsWindowDrag;
		private Point windowDragPoint;
		private bool IsDataGridReady;
		/// <summary>
		/// Labels for the nine key actions, each with its key in brackets; the last entry is the
		/// disabled choice.
		/// </summary>
		private String[] key_type = new String[] { "指定秒数戻る(←)", "指定秒数進む(→)", "再生速度Down(↓)", "再生速度Up(↑)", "前のﾌﾞｯｸﾏｰｸ(Ctrl←)", "次のﾌﾞｯｸﾏｰｸ(Ctrl→)", "前の動画(Home)", "次の動画(End)", "無効" };

		/// <summary>
		/// Directory of the running assembly; the constructor adds the trailing backslash so the
		/// file names below can be appended to it.
		/// </summary>
		public string App_Dir = System.IO.Path.GetDirectoryName(m_asm.Location);
		public string CP_Dir = "";
		/// <summary>
		/// For an assembly named Cometan2.exe this is "Cometan21.0.cfg"; the constructor then puts
		/// App_Dir in front of it.
		/// </summary>
		private string cfgPath = System.IO.Path.GetFileNameWithoutExtension(m_asm.Location) + "1.0.cfg";
		/// <summary>
		/// These four bare names become full paths only after the constructor prefixes App_Dir.
		/// </summary>
		private string ngWordPath = "NGWord.xml";
		private string ngIdPath = "NGID.xml";
		private string ngCommandPath = "NGCommand.xml";
		private string advPresetPath = "advspreset.xml";
		public CommentTools ct = new CommentTools();
		private BulletStatus bulletStatus = new BulletStatus();
		public List<string> playlistFolder = new List<string>();
		public List<string> playlist = new List<string>();
		private RangeConverter rangeConv1 = new RangeConverter();
		private RangeConverter rangeConv2 = new RangeConverter();
		public BrushColor brsh = new BrushColor();
		public int currentPlayListFolder = -1;
		public List<AdvanceShift> advShifts = new List<AdvanceShift>();
		private List<BookMark> bookMarks = new List<BookMark>();

		private bool start_flag;
		private bool range_flag;
		private TimeSpan range_start;
		private TimeSpan range_end;
		private TimeSpan p_range_start;
		private Canvas activeCanvas;
		private Label activeStatusLabel;
		private Label activeDownStatusLabel;
		private ProgressBar seekbar;
		private Label label_current;
		private double aspectHeight;
		private double aspectWidth;
		private double dpiRatio;
		private bool IsWindowReady;
		private int audioTrackCount;
		private TimeSpan mediaDuration;
		private bool isAudioTrackUpdating;
		private double normalWidth, normalHeight, normalLeft, normalTop;
		private Point pressWindowPos, pressMousePos;
		private bool _isPosting, IsMediaPressed, IsGesture, _infoMode, IsSeekRunning;
		private int preAdvShift, pendingStopAction, pendingEndAction, pendingNextStop, pendingOpen, reloadFlag, reloadRetryCount;
		private int infoTickCount;
		private double ringAngle;
		private bool IsCommentDrag;
		private Point commentDragPoint;
		private Point cursorHidePoint;
		private Point before_pos;
		private bool doubleFlag;
		private bool is_mute;
		private int z_index;
		private int scrollIndex;
		private Binding titleBinding;
		/// <summary>
		/// A comment more than this far behind the position is skipped rather than shown late.
		/// </summary>
		private TimeSpan Ts_delay = new TimeSpan(0, 0, 1);
		/// <summary>
		/// Ticks of timer_bullet (50 ms) in one second.
		/// </summary>
		private int ticksPerSecond = 20;
		private DispatcherTimer timer_position = new DispatcherTimer();
		private DispatcherTimer timer_after = new DispatcherTimer();
		private DispatcherTimer timer_message = new DispatcherTimer();
		private DispatcherTimer timer_loadingRing = new DispatcherTimer();
		private DispatcherTimer timer_updateCheck = new DispatcherTimer();
		private DispatcherTimer timer_info = new DispatcherTimer();
		private DispatcherTimer hodeTi = new DispatcherTimer();

		public MainWindow()
		{
			// Must run first: initControls and the code below use controls named in the XAML.
			InitializeComponent();
			FileVersionInfo ver = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			this.Title = PrgName + " ver " + ver.FileVersion.ToString();
			// A TransformGroup applies its children in order, so comments are scaled first and
			// then moved, and the translation is not scaled.
			transCanvas.Children.Add(scaleComment);
			transCanvas.Children.Add(transComment);
			// Created in code rather than in the XAML, and checked from the start.
			chk_IsPause = new CheckBox();
			chk_IsPause.IsChecked = true;
			initControls();

			// A drive root such as "C:\" has length 3 and already ends with a backslash; "C:\Apps"
			// (length 7) becomes "C:\Apps\".
			if (App_Dir.Length > 3) {
				App_Dir += "\\";
			}
			CP_Dir = App_Dir + "CommentPlugin\\";
			cfgPath = App_Dir + cfgPath;
			ngIdPath = App_Dir + ngIdPath;
			ngWordPath = App_Dir + ngWordPath;
			ngCommandPath = App_Dir + ngCommandPath;
			advPresetPath = App_Dir + advPresetPath;
			resume = new Resume(App_Dir);
			// Keeps the override cursor that is in effect at start-up.
			mouseCursor = Mouse.OverrideCursor;

			TextBlock tb = new TextBlock();
			// Both styles target TextBlock, so they can only be applied to TextBlock elements,
			// such as text cells aligned right or left.
			colRight.TargetType = tb.GetType();
			colLeft.TargetType = tb.GetType();
			colRight.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right));
			colLeft.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left));

			status = new SaveStatus();
			SaveStatus loaded = new SaveStatus();
			// When the settings file exists, its values are copied into the existing status object
			// rather than replacing it. Otherwise the defaults are written, so the next start
			// finds a file.
			if (File.Exists(cfgPath)) {
				loaded = FileEdit.ReadStatus(cfgPath);
				status.Copy(loaded);
			} else {
				status = new SaveStatus();
				FileEdit.WriteStatus(cfgPath, status);
			}

			timer_alt.Interval = new TimeSpan(0, 0, 0, 0, 2000);
			timer_alt.Tick += ctrl_request;
			timer_scr.Interval = new TimeSpan(0, 0, 0, 0, 1500);
			timer_scr.Tick += AutoScrollTimer_Tick;
			timer_messageOut.Interval = new TimeSpan(0, 0, 0, 0, 2000);
			timer_messageOut.Tick += write_timer_request;
			// Clicks are timed with 334 ms and double clicks with 500 ms.
			timer_click.Interval = new TimeSpan(0, 0, 0, 0, 334);
			timer_click.Tick += click_request;
			timer_doubleClick.Interval = new TimeSpan(0, 0, 0, 0, 500);
			timer_doubleClick.Tick += doubleClick_request;

			repeatInterval_ms = 333;
			timer_buttonRepeat.Interval = new TimeSpan(0, 0, 0, 0, repeatInterval_ms);
			timer_buttonRepeat.Tick += timer_repeat_request;
			// The base shift step is two repeat intervals: 2 × 333 = 666 ms.
			ts_shiftBase = new TimeSpan(0, 0, 0, 0, repeatInterval_ms * 2);
			repetCount1 = 2;
			repetCount2 = 2;
			// The second repeat timer shares the 333 ms interval of the first.
			timer_buttonRepeat_time.Interval = timer_buttonRepeat.Interval;
			timer_buttonRepeat_time.Tick += timer_repeat_time_request;

			timer_playerFocus.Interval = new TimeSpan(0, 0, 0, 0, 100);
			timer_playerFocus.Tick += timer_playerFocus_request;
			timer_resume.Interval = new TimeSpan(0, 0, 1);
			timer_resume.Tick += resume_request;
			timer_bullet.Interval = new TimeSpan(0, 0, 0, 0, 50);
			timer_bullet.Tick += BulletTimer_Tick;

			// Must come after the settings are loaded, because it reads the saved plugin accounts,
			// append flags and limits from status and adds empty dictionaries to it.
			createPluginList();

			// A second instance passes its files to this window through remoteEventHandler only
			// when multiple instances are turned off.
			if (!status.IsManyBoot) {
				SingleInstanceApp.RemoteObject.Received += remoteEventHandler;
			}
		}

		/// <summary>
		/// 動画プレーヤーのモード設定
		/// </summary>
		private void getPlayerMode()
		{
			// For the WMP and VLC controls the player lives in the WinForms host host1 and
			// mediaElement1 is removed from grid_media. The default case plays through
			// mediaElement1 itself. Every case points bind_wmp at the ActualHeight of whichever
			// element shows the video.
			switch (status.movie_player) {
				case (int)players.AxWindMediaPlayer:
					axWmp = new cAxWMP();
					axWmp.Dock = System.Windows.Forms.DockStyle.Fill;
					host1.Child = axWmp;
					grid_left.SizeChanged += OnLeftGridSizeChanged;
					axWmp.PlayStateChange += axWindowsMediaPlayer1_PlayStateChange;
					axWmp.MediaError += Wmp_MediaError;
					grid_media.Children.Remove(mediaElement1);
					bind_wmp.Source = host1;
					bind_wmp.Path = new System.Windows.PropertyPath(FrameworkElement.ActualHeightProperty);

					player = new cMoviePlayer(host1);
					host1.Visibility = System.Windows.Visibility.Visible;
					break;
				case (int)players.libVLC:
					axAxVLC = new cAxVLC();
					axAxVLC.Dock = System.Windows.Forms.DockStyle.Fill;
					host1.Child = axAxVLC;
					grid_left.SizeChanged += OnLeftGridSizeChanged;
					// VLC reports pause, time and end through three separate events instead of one
					// play state.
					axAxVLC.axVLC2.MediaPlayerPaused += Vlc_FirstPause;
					axAxVLC.axVLC2.MediaPlayerTimeChanged += Vlc_TimeChanged;
					axAxVLC.axVLC2.MediaPlayerEndReached += Vlc_EndReached;
					grid_media.Children.Remove(mediaElement1);
					bind_wmp.Source = host1;
					bind_wmp.Path = new System.Windows.PropertyPath(FrameworkElement.ActualHeightProperty);

					player = new cMoviePlayer(host1);
					host1.Visibility = System.Windows.Visibility.Visible;
					// When the reset flag is set, the saved deinterlace setting is emptied before
					// it is passed on, so the emptied value is what the player gets.
					if (status.deint_reset) {
						status.deint = "";
					}
					axAxVLC.DelInterlaced(status.deint);
					break;

				default://WMP
					player = new cMoviePlayer(mediaElement1);
					bind_wmp.Source = mediaElement1;
					bind_wmp.Path = new System.Windows.PropertyPath(FrameworkElement.ActualHeightProperty);
					break;
			}
			// grid_media is the source in every case, because the media grid holds whichever
			// player is shown.
			bind_mediaElement.Source = grid_media;
			bind_mediaElement.Path = new System.Windows.PropertyPath(FrameworkElement.ActualHeightProperty);
		}

		/// <summary>
		/// 起動時にプラグイン一覧を作成
		/// </summary>
		private void createPluginList()
		{
			// Without the plugin folder, plugins stays null and the status dictionaries are left
			// as loaded.
			if (!Directory.Exists(this.CP_Dir)) {
				return;
			}
			PluginInfo[] pl = PluginHost.FindPlugin(this.CP_Dir);

			//プラグイン一覧を作成
			this.plugins = new CommentIPlugin[pl.Length];
			//保存されている場合はアカウント情報を引き出す。
			if (status.pluginsAccount == null) {
				status.pluginsAccount = new Dictionary<string, KeyValuePair<string, byte[]>>();
			}
			if (status.pluginAdd == null) {
				status.pluginAdd = new Dictionary<string, bool>();
			}
			if (status.pluginLimit == null) {
				status.pluginLimit = new Dictionary<string, int>();
			}
			if (status.pluginCapcha == null) {
				status.pluginCapcha = new Dictionary<string, bool>();
			}
			for (int i = 0; i < this.plugins.Length; ++i) {
				this.plugins[i] = pl[i].CreateInstance();
				// Saved values are keyed by viewName and restored only where the plugin declares
				// the matching ability. The password is stored as protected bytes and unprotected
				// here.
				if (this.plugins[i].needLogin && status.pluginsAccount.ContainsKey(this.plugins[i].viewName)) {
					KeyValuePair<string, byte[]> set = status.pluginsAccount[this.plugins[i].viewName];
					this.plugins[i].account = set.Key;
					this.plugins[i].password = SaveStatus.Unprotect(set.Value);
				}
				if (this.plugins[i].canAppend && status.pluginAdd.ContainsKey(this.plugins[i].viewName)) {
					this.plugins[i].isAppend = status.pluginAdd[this.plugins[i].viewName];
				}
				if (this.plugins[i].canLimit && status.pluginLimit.ContainsKey(this.plugins[i].viewName)) {
					this.plugins[i].limit = status.pluginLimit[this.plugins[i].viewName];
				}
			}
		}

		public bool isCaptchaOmit(string plgName)
		{
			// True only when a saved entry exists for the name and is true; an unknown name gives
			// false.
			return status.pluginCapcha.ContainsKey(plgName) &&
				status.pluginCapcha[plgName];
		}

		/// <summary>
		/// Gives each of these timers its interval and tick body: position, after-end,
		/// message, loading ring, update check, notice fade and cursor hide. The seek bar and clock
		/// are the bottom panel's until ViewControlChange picks those of the view in use.
		/// </summary>
		private void initControls()
		{
			seekbar = seekbar1;
			label_current = label_current1;
			// The position, after-end and info timers tick every 100 ms, the message timer every 2
			// s, the loading ring every 50 ms, the update check every second and cursor hiding
			// after 3 s.
			timer_position.Interval = new TimeSpan(0, 0, 0, 0, 100);
			timer_position.Tick += PositionTimer_Tick;
			timer_after.Interval = new TimeSpan(0, 0, 0, 0, 100);
			timer_after.Tick += AfterTimer_Tick;
			timer_message.Interval = new TimeSpan(0, 0, 0, 0, 2000);
			timer_message.Tick += MessageTimer_Tick;
			timer_loadingRing.Interval = new TimeSpan(0, 0, 0, 0, 50);
			timer_loadingRing.Tick += LoadingRingTimer_Tick;
			timer_updateCheck.Interval = new TimeSpan(0, 0, 1);
			// The lambda drops the sender and event arguments, so the update check runs on each
			// one-second tick.
			timer_updateCheck.Tick += (sender, e) => CheckForUpdatesWithPlugin();
			timer_info.Interval = new TimeSpan(0, 0, 0, 0, 100);
			timer_info.Tick += InfoTimer_Tick;
			hodeTi.Interval = new TimeSpan(0, 0, 3);
			hodeTi.Tick += autoHideMouseCursorTimerTick;
		}

		// Nothing starts these timers; each tick only stops its timer.
		private void ctrl_request(object sender, EventArgs e) { timer_alt.Stop(); }
		private void click_request(object sender, EventArgs e) { timer_click.Stop(); }
		private void doubleClick_request(object sender, EventArgs e) { timer_doubleClick.Stop(); }
		private void timer_repeat_request(object sender, EventArgs e) { timer_buttonRepeat.Stop(); }
		private void timer_repeat_time_request(object sender, EventArgs e) { timer_buttonRepeat_time.Stop(); }
		private void timer_playerFocus_request(object sender, EventArgs e) { timer_playerFocus.Stop(); }
		private void resume_request(object sender, EventArgs e) { timer_resume.Stop(); }

		/// <summary>
		/// WMP reports the open, the end and the stops through its play state (1 stopped, 3
		/// playing, 8 ended, 10 ready); each runs the step of the chain in MainWindow.Playback.cs
		/// that waits for it.
		/// </summary>
		private void axWindowsMediaPlayer1_PlayStateChange(object sender, AxWMPLib._WMPOCXEvents_PlayStateChangeEvent e)
		{
			switch (e.newState) {
				// On a stop, the waiting next-stop, stop and end steps are processed in that
				// order.
				case 1:
					ProcessPendingNextStop();
					ProcessPendingStopAction();
					ProcessPendingEndAction();
					break;
				case 3:
					// FirstPlay makes OnMediaOpened run only once, on the first playing state
					// after an open.
					if (player.FirstPlay) {
						player.FirstPlay = false;
						OnMediaOpened();
					}
					break;
				case 8:
					QueueEndAction();
					break;
				case 10:
					ProcessPendingOpen();
					break;
			}
		}

		/// <summary>
		/// Opens the movie among files (menu, drop, command line, second instance, playlist,
		/// history): an .xml among them is its comment file, otherwise the comments are found as
		/// SearchComment finds them for a new movie.
		/// </summary>
		public async void OpenFiles(string[] files)
		{
			string movie = null;
			string xml = null;
			// The last .xml wins and the first other file is the movie. For example, {"a.mp4",
			// "b.xml", "c.mp4"} opens a.mp4 with b.xml, and c.mp4 is ignored.
			foreach (string file in files) {
				if (System.IO.Path.GetExtension(file).Equals(".xml", StringComparison.OrdinalIgnoreCase)) {
					xml = file;
				} else if (movie == null) {
					movie = file;
				}
			}
			// With no movie file, nothing is stopped or cleared, even when an .xml was given.
			if (movie == null) {
				return;
			}
			IsFirstOpen = false;
			// The current playback is stopped and its ranges are cleared before the new source is
			// set.
			StopMedia();
			clearRanges();
			// Shift, advanced shifts and bookmarks belong to the movie; its comment file brings its own.
			// The shift and the comment window's ID are cleared by setting. advShifts gets a new list,
			// as a preset may hold the old one.
			if (status.IsClearShift) shift_time = 0;
			if (status.IsClearID && com != null) com.tb_id.Text = "";
			advShifts = new List<AdvanceShift>();
			bookMarks.Clear();
			current_source = movie;
			current_commPath = "";
			// The source is set before the comment file is read, so the player already holds the
			// new movie when SearchComment runs.
			player.Source = movie;
			if (xml != null) {
				// The whole comment file is read into current_xml. A read failure throws out of
				// this async void method before SearchComment is called.
				current_xml = File.ReadAllText(xml);
				current_commPath = xml;
				// The comment ID comes from the xml's file name, and the file's own comments are
				// used.
				await SearchComment(movie, true, GetCommentIdFromFileName(xml), false, "", false);
			} else {
				await SearchComment(movie, false, "", true, "", false);
			}
		}

		/// <summary>
		/// Bookmarks every comment of one ID, named as a single comment's bookmark is
		/// (menu_addBookComm_Click).
		/// </summary>
		public async Task addBookUsersComments(string id)
		{
			// Every comment whose id matches becomes a bookmark at the position GetTargetVpos
			// gives for its time; an ID with no comments adds nothing.
			foreach (CommentData c in cd) {
				if (c.id != id) {
					continue;
				}
				// Comments longer than bookName2 are cut and end with an ellipsis instead of the
				// closing bracket. With bookName2 = 5, "abcdefgh" becomes "「abcde…" and "abc"
				// becomes "「abc」".
				if (c.comment.Length > status.bookName2) {
					addBookMark(GetTargetVpos(c.time), "「" + c.comment.Substring(0, status.bookName2) + "…");
				} else {
					addBookMark(GetTargetVpos(c.time), "「" + c.comment + "」");
				}
			}
		}

		/// <summary>
		/// Shows a wheel notice (volume) as a message.
		/// </summary>
		private void OpenSucideOverlay(OwHwItem o)
		{
			ShowMessage(o.left + " " + o.right, false);
		}

		/// <summary>
		/// audioText_LostFocus and audioText_KeyDown call this; nothing wires them, so it does nothing.
		/// </summary>
		private void updateAudioText(int index, bool commit)
		{
		}

		/// <summary>
		/// 入力文字列がnullまたは空の場合、Meiryoを返す
		/// </summary>
		/// <param name="s">フォント</param>
		/// <returns>nullまたは空の場合は、Meiryoを戻す</returns>
		private static string JudgeFont(string s)
		{
			if (string.IsNullOrEmpty(s)) {
				return "Meiryo";
			}
			return s;
		}

		/// <summary>
		/// メッセージ表示タイマーを停止
		/// </summary>
		private void write_timer_request(object sender, EventArgs e)
		{
			// Stopping here makes the timer fire once per start. activeDownStatusLabel must be
			// assigned before the first tick.
			this.timer_messageOut.Stop();
			activeDownStatusLabel.Visibility = System.Windows.Visibility.Collapsed;
		}

		public double speed_ratio {
			get {
				return _playspeed;
			}
			set {
				_playspeed = value;
				// Out-of-range values are clamped, not rejected: 2.5 becomes 2.0 and 0.3 becomes
				// 0.5.
				if (_playspeed < 0.5f) {
					_playspeed = 0.5f;
				} else if (_playspeed > 2.0f) {
					_playspeed = 2.0f;
				}
			}
		}
		public int shift_time {
			get {
				return _offset;
			}
			set {
				// The comment window's shift box is updated only while that window exists;
				// label_shift is always updated.
				_offset = value;
				if (com != null) {
					com.tb_shift.Text = _offset.ToString();
				}
				//確定時シフト値を表示
				label_shift.Content = _offset.ToString();
			}
		}

		public int currentAdvShift {
			get {
				return _advShift_ms;
			}
			set {
				_advShift_ms = value;
				// A nonzero shift is shown with a plus sign, so 250 gives "+250"; zero blanks the
				// label.
				if (_advShift_ms != 0) {
					label_advShift.Content = "+" + _advShift_ms.ToString();
				} else {
					label_advShift.Content = "";
				}
			}
		}
		public int current_server {
			get {
				return _server;
			}
			set {
				_server = value;
				if (this.com != null) {
					// The value is used as an index into the comment window's server list while
					// that window exists.
					this.com.comb_server.SelectedIndex = _server;
				}
			}
		}
		public string current_source {
			get {
				return _source;
			}
			set {
				_source = value;

				// The title label shows the full source string as given.
				this.lbl_movieTitle.Text = _source;
			}
		}
		private string _source = "";

		#region メディア部品用のプロパティ
		/// <summary>
		/// 表示の一時停止用のプロパティ
		/// </summary>
		private bool IsPlaying {
			set {
				_IsPlaying = value;
				// The play button shows ";" while playing and "4" otherwise.
				if (_IsPlaying) {
					btn_play.Content = ";";
				} else {
					btn_play.Content = "4";
				}
			}
			get {
				return _IsPlaying;
			}
		}
		#endregion メディア部品用のプロパティ
	}
}

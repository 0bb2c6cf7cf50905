/*
 * Keeps references to the named elements of the main window's markup and hooks their events to
 * handlers elsewhere in the partial MainWindow class. InitializeComponent loads the compiled
 * markup once through Application.LoadComponent. During that load WPF calls
 * IComponentConnector.Connect once for each connection ID, passing the element that carries it.
 * Connect casts the element, stores it in the matching field and subscribes its handlers, so each
 * field stays null until the load reaches its element. Many elements share one handler, so those
 * handlers have to tell their sources apart by the sender. Three small handlers nearby close the
 * movie menu on X, start a list search from the row after the current selection, and bookmark all
 * comments of the selected comment's user.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using static System.Windows.Forms.Control;
using IWinFormsControl = System.Windows.Forms.Control;
using WinForms = System.Windows.Forms;

namespace Cometan2 {
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : System.Windows.Window, IComponentConnector {
        // The elements of MainWindow.xaml that Connect stores, and the flag that InitializeComponent
        // sets. The markup compiler's own MainWindow.g.cs is left out of the build (Cometan2.csproj),
        // so these stand here beside the Connect that the compiled markup calls.
        internal MainWindow mainWindow;
        /// <summary>
        /// Connect fills the three seek-bar panels as triples of a DockPanel, a margin Grid and a
        /// range Grid: dock_range1, grid_margin1 and grid_range1 come in at IDs 147 to 149, the
        /// second set at 103 to 105 and the third at 123 to 125. None of the six grids gets an
        /// event; only grid_skin and grid_media do.
        /// </summary>
        internal Grid grid_root, grid_bottom, grid_left, grid_skin, grid_media, grid_margin1, grid_range1,
            grid_margin2, grid_range2, grid_margin3, grid_range3, grid_dataGrid;
        /// <summary>
        /// Both column definitions are only stored, at IDs 4 and 5, and get no handlers here, so
        /// any change to their widths comes from other code.
        /// </summary>
        internal ColumnDefinition column_splitter, grid_bottom_col2;
        /// <summary>
        /// WindowsFormsHost embeds a Windows Forms control in the WPF tree. It is stored at ID 7
        /// without handlers, so input on the hosted control does not pass through the WPF events
        /// wired below.
        /// </summary>
        internal System.Windows.Forms.Integration.WindowsFormsHost host1;
        /// <summary>
        /// Of the three seek-bar panels, stack_seekbar2 and stack_seekbar3 get the same MouseLeave
        /// and MouseEnter pair as border_Ctrl. stack_seekbar, at ID 133, is only stored.
        /// </summary>
        internal DockPanel dock_Title, stack_seekbar, stack_seekbar2, stack_seekbar3, dockPanel, dock_range1,
            dock_range2, dock_range3, dockPanel_side, dock_sort;
        /// <summary>
        /// Stored at ID 10 without handlers.
        /// </summary>
        internal TextBlock lbl_movieTitle;
        /// <summary>
        /// Each of the four context menus gets an Opened handler in Connect: context_movie at ID
        /// 12, context_Control at 127, context_seekbar at 137 and context_comment at 180. Only
        /// context_movie also gets KeyDown.
        /// </summary>
        internal System.Windows.Controls.ContextMenu context_movie, context_Control, context_seekbar, context_comment;
        /// <summary>
        /// Not every menu item has a field here. IDs 13, 14, 40 to 47 and 88 to 91 are wired in
        /// Connect but never stored, so other code cannot reach those fourteen items by name.
        /// </summary>
        internal MenuItem menu_open, menu_openFolder, menu_openMovieFolder, menu_openCommFolder, menu_history,
            menu_playlistOpen, menu_playlistCurrent, menu_addBookMark, menu_addFromChapter, menu_BookMark,
            menu_addAdvShfit, menu_addAdvShfit_current, menu_addAdvShfit_preset, menu_advShfit, menu_ViewTop,
            menu_NoFrame, menu_viewAuto, menu_viewSeek, menu_viewTab, menu_viewOff, menu_viewMove, menu_viewClick,
            menu_viewNo, menu_commentlist, menu_sizeS, menu_screen, menu_spd50, menu_spd100, menu_spd150,
            menu_spd200, menu_AudioTrack, menu_DeInterlaced, menu_DisableDeint, menu_Deint_blend, menu_Deint_bob,
            menu_Deint_discard, menu_Deint_linear, menu_Deint_mean, menu_Deint_x, menu_Deint_yadif,
            menu_Deint_Reset, menu_telopmode1, menu_telopmode2, menu_telopmode3, menu_telopmode4, menu_telopmode5,
            menu_mediaMidPos, menu_mediaTopPos, menu_mediaUnderPos, menu_aspectAuto, menu_aspect4_3,
            menu_aspect16_9, menu_aspect185, menu_aspect235, menu_AutoStart, menu_AutoplayStep, menu_Loop,
            menu_Random, menu_Stop, menu_playStep, menu_playBack, menu_saveComment, menu_overSaveComment,
            menu_savePic, menu_savePicWith, menu_Minimum, menu_Close, menu_JumpID, menu_resetShift,
            menu_setRangeStart, menu_setRangeEnd, menu_setRangeStart2, menu_setRangeEnd2, menu_RangeShift,
            menu_resetRange, menu_currentStart, menu_currentRange, menu_JumpComm, menu_copyComm, menu_copyID,
            menu_copyOpt, menu_addBookComm, menu_addBookCommAll, menu_NGID, menu_viewHeader, menu_viewTime,
            menu_viewOpt, menu_viewID, menu_viewNG, menu_viewdate, menu_viewNum, menu_vposLeft, menu_vposRight,
            menu_dateLeft, menu_dateRight, menu_AutoScroll, menu_viewSort, menu_saveComm, menu_dataWindow, menu_view;
        /// <summary>
        /// The separator (ID 144), menu_currentStart (145) and menu_currentRange (146) are stored
        /// without handlers, so only other code can change them, for instance their visibility or
        /// headers.
        /// </summary>
        internal Separator menu_currentSep;
        /// <summary>
        /// The MediaElement gets playback events (opened, failed, ended) as well as the mouse
        /// events for dragging; see its case in Connect.
        /// </summary>
        internal MediaElement mediaElement1;
        /// <summary>
        /// Stored at ID 95 without handlers.
        /// </summary>
        internal Canvas canvas_comment;
        /// <summary>
        /// The position and length labels come in per panel: label_current1 and label_total1 at IDs
        /// 134 and 135, the second pair at 100 and 101, and label_current3 and label_total3 at 117
        /// and 121. label_mute is the only label with a handler.
        /// </summary>
        internal System.Windows.Controls.Label lbl_status, lbl_downstatus, label_current1, label_current2,
            label_current3, label_total1, label_total2, label_total3, label_commCount, label_commCount2, label_shift,
            label_shift2, label_advShift, label_advShift2, label_mute;
        /// <summary>
        /// The buttons ending in 2 mirror the unsuffixed set and are wired to the same handlers,
        /// for example btn_fast and btn_fast2 to btn_fast_Click. btn_play3 joins btn_play and
        /// btn_play2 on OnPlayClick.
        /// </summary>
        internal System.Windows.Controls.Button btn_play, btn_play2, btn_play3, btn_stop, btn_stop2, btn_back,
            btn_back2, btn_foward, btn_foward2, btn_slow, btn_slow2, btn_fast, btn_fast2, btn_reload, btn_reload2,
            btn_telop, btn_telop2, btn_comment, btn_comment2, btn_settings, btn_sortF;
        /// <summary>
        /// seekbar1, seekbar2 and seekbar3 are filled at IDs 136, 102 and 122.
        /// </summary>
        internal System.Windows.Controls.ProgressBar seekbar1, seekbar2, seekbar3;
        /// <summary>
        /// border_Ctrl (ID 126) gets the same enter and leave pair as the seek-bar panels.
        /// ring_Comm (ID 171) is only stored.
        /// </summary>
        internal Border border_Ctrl, ring_Comm;
        /// <summary>
        /// The slider's ValueChanged passes RoutedPropertyChangedEventArgs&lt;double&gt;, which
        /// carries both the old and the new value.
        /// </summary>
        internal Slider slider_Volume;
        /// <summary>
        /// Stored at ID 162 without handlers; dragging it resizes grid columns through the
        /// GridSplitter's own behaviour.
        /// </summary>
        internal GridSplitter splitter_player;
        /// <summary>
        /// The three sort radio buttons get no Checked handlers here, so code that needs the chosen
        /// sort field has to read their IsChecked.
        /// </summary>
        internal System.Windows.Controls.RadioButton radio_sortComm, radio_sortID, radio_sortOpt;
        /// <summary>
        /// Enter in this box starts a search through tb_sortList_KeyDown, and focusing it calls
        /// onscreenkeyboard.
        /// </summary>
        internal System.Windows.Controls.TextBox tb_sortList;
        /// <summary>
        /// The comment list grid. Sorting, cell selection and double-click are wired at ID 172, and
        /// btn_sortF and tb_sortList read its SelectedIndex.
        /// </summary>
        internal System.Windows.Controls.DataGrid dataGrid;
        /// <summary>
        /// The seven columns are stored at IDs 173 to 179 in that order, without handlers.
        /// </summary>
        internal DataGridTextColumn dataGridColumn1, dataGridColumn2, dataGridColumn3, dataGridColumn4,
            dataGridColumn5, dataGridColumn6, dataGridColumn7;
        /// <summary>
        /// Set before LoadComponent runs, so a second InitializeComponent call returns at once and
        /// the markup cannot be loaded twice into the same window.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// Loads the compiled MainWindow.xaml once; the loader calls Connect for each element.
        /// </summary>
        [DebuggerNonUserCode]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new Uri("/Cometan2;component/mainwindow.xaml", UriKind.Relative));
        }

        /// <summary>
        /// X opens the menu from the window; while the menu has the keys, X closes it again.
        /// </summary>
        private void context_movie_KeyDown(object sender, KeyEventArgs e) {
            // Any other key is ignored, and e.Handled is left unset, so the key event keeps
            // routing.
            if (e.Key == Key.X) {
                // Setting IsOpen to false closes the menu's popup; the same menu can be opened
                // again later.
                context_movie.IsOpen = false;
            }
        }

        /// <summary>
        /// Searches the list from the row after the selected one, as Enter in the search box does.
        /// </summary>
        private void btn_sortF_Click(object sender, RoutedEventArgs e) {
            // SelectedIndex is -1 when no row is selected, so the search then starts at 0. With
            // row 4 selected it starts at 5. When the last row is selected the start index equals
            // the row count, and ListSearch decides what happens then.
            ListSearch(dataGrid.SelectedIndex + 1);
        }

        /// <summary>
        /// Handles KeyDown from tb_sortList, the search box.
        /// </summary>
        private void tb_sortList_KeyDown(object sender, KeyEventArgs e) {
            // Keys other than Enter fall through to the TextBox, so typing in the box works as
            // usual.
            if (e.Key == Key.Enter) {
                // Unlike btn_sortF_Click, this call passes a second argument of true; the button
                // leaves it out.
                ListSearch(dataGrid.SelectedIndex + 1, true);
            }
        }

        /// <summary>
        /// Bookmarks every comment of the selected comment's user, as the comment window does.
        /// </summary>
        private async void menu_addBookCommAll_Click(object sender, RoutedEventArgs e) {
            // GetSelectedComment can return null, for example when no row is selected, so the
            // check below must come before data.id is read.
            CommentData data = GetSelectedComment();
            // Comments without an ID are skipped, since a blank ID would match unrelated users.
            if (data == null || string.IsNullOrWhiteSpace(data.id)) {
                // Returning here also skips the auto-save below, since nothing was added.
                return;
            }
            // The method is async void, so nothing awaits it. An exception from
            // addBookUsersComments surfaces on the UI thread's synchronization context instead of
            // reaching the menu.
            await addBookUsersComments(data.id);
            // AutoSave runs only after every bookmark has been added, and only while
            // status.saveShift is set.
            if (status.saveShift) {
                AutoSave();
            }
        }

        /// <summary>
        /// EditorBrowsable Never hides Connect from IntelliSense. As an explicit interface member
        /// it can be called only through IComponentConnector, which is how the XAML loader calls
        /// it.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        void IComponentConnector.Connect(int connectionId, object target) {
            // Every case number must match the connection ID built into the compiled markup for
            // that element. If they drift apart, a cast throws InvalidCastException or a field
            // receives the wrong element. Adding an element with a name or an event to the markup
            // shifts the IDs after it.
            switch (connectionId) {
            // ID 1 is the root element; the cast requires it to be a MainWindow, so mainWindow
            // refers to this window.
            case 1:
                mainWindow = (MainWindow)target;
                // KeyDown is the bubbling event, so it reaches the window only if no child element
                // marked the key as handled.
                mainWindow.KeyDown += new KeyEventHandler(Window_KeyDown);
                mainWindow.MouseDoubleClick += new MouseButtonEventHandler(Window_PreviewMouseDoubleClick);
                // Closed fires after the window has closed; Closing, wired below to
                // CommentViewClosing, fires earlier and can cancel the close through its
                // CancelEventArgs.
                mainWindow.Closed += new EventHandler(MainWdw_Close);
                mainWindow.DragEnter += new System.Windows.DragEventHandler(Window_DragEnter);
                mainWindow.Drop += new System.Windows.DragEventHandler(Window_Drop);
                // Loaded fires after the whole tree has been built and laid out, so Window_Loaded
                // can rely on every field filled by this switch.
                mainWindow.Loaded += new RoutedEventHandler(Window_Loaded);
                mainWindow.MouseWheel += new MouseWheelEventHandler(Window_MouseWheel);
                mainWindow.KeyUp += new KeyEventHandler(Window_KeyUp);
                // Raised when the window's DataContext is replaced.
                mainWindow.DataContextChanged += new DependencyPropertyChangedEventHandler(dg_cd_changed);
                mainWindow.Closing += new System.ComponentModel.CancelEventHandler(CommentViewClosing);
                // MouseDown bubbles, so this handler also receives presses that no child element
                // marked as handled.
                mainWindow.MouseDown += new MouseButtonEventHandler(Window_MouseDown);
                // Ctrl and Shift modes are cleared on the tunneling key-up, which arrives even when
                // another element handles KeyUp.
                mainWindow.PreviewKeyUp += new KeyEventHandler(Window_PreviewKeyUp);
                // Every case ends in return, so no case falls through into the next and default
                // runs only for IDs not listed.
                return;
            case 2:
                grid_root = (Grid)target;
                return;
            case 3:
                grid_bottom = (Grid)target;
                return;
            case 4:
                column_splitter = (ColumnDefinition)target;
                return;
            case 5:
                grid_bottom_col2 = (ColumnDefinition)target;
                return;
            case 6:
                grid_left = (Grid)target;
                return;
            case 7:
                host1 = (System.Windows.Forms.Integration.WindowsFormsHost)target;
                return;
            case 8:
                grid_skin = (Grid)target;
                // Pairs with mediaElement1.MouseEnter, which calls Grid_MouseEnter.
                grid_skin.MouseLeave += new MouseEventHandler(Grid_MouseLeave);
                return;
            case 9:
                dock_Title = (DockPanel)target;
                return;
            case 10:
                lbl_movieTitle = (TextBlock)target;
                return;
            case 11:
                grid_media = (Grid)target;
                grid_media.MouseLeftButtonDown += new MouseButtonEventHandler(Media_MouseLeftButtonDown);
                // The tunneling Preview event reaches grid_media before the bubbling
                // MouseLeftButtonDown wired above, so Media_PreviewMouseLeftButtonDown runs first
                // and can stop the other by setting Handled.
                grid_media.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(Media_PreviewMouseLeftButtonDown);
                grid_media.MouseMove += new MouseEventHandler(Window_MouseMove);
                // The MediaElement inside this grid gets its own SizeChanged handler,
                // OnLeftGridSizeChanged, at ID 94.
                grid_media.SizeChanged += new SizeChangedEventHandler(OnMediaGridSizeChanged);
                // Both the left and the right button release go to playmensemouserelease, at the
                // matching button-up events.
                grid_media.MouseLeftButtonUp += new MouseButtonEventHandler(playmensemouserelease);
                // Leaving the grid and losing mouse capture both call set_Mense_off, so a drag
                // ends even when capture is lost without a button release.
                grid_media.MouseLeave += new MouseEventHandler(set_Mense_off);
                grid_media.LostMouseCapture += new MouseEventHandler(set_Mense_off);
                // The right button down goes to P_seek2Visibility, and its release to
                // playmensemouserelease below.
                grid_media.MouseRightButtonDown += new MouseButtonEventHandler(P_seek2Visibility);
                grid_media.MouseRightButtonUp += new MouseButtonEventHandler(playmensemouserelease);
                return;
            case 12:
                context_movie = (System.Windows.Controls.ContextMenu)target;
                // context_movie's Opened handler is OnMainMenuOpened; the other context menus each
                // have their own.
                context_movie.Opened += new RoutedEventHandler(OnMainMenuOpened);
                // The menu's KeyDown reaches context_movie_KeyDown while the open menu has
                // keyboard focus.
                context_movie.KeyDown += new KeyEventHandler(context_movie_KeyDown);
                return;
            case 13:
                ((MenuItem)target).Click += new RoutedEventHandler(OnPlayClick);
                // OnPlayClick is shared by this menu item and the play buttons btn_play, btn_play2
                // and btn_play3, so it must not depend on which one was the sender.
                return;
            case 14:
                ((MenuItem)target).Click += new RoutedEventHandler(OnStopClick);
                return;
            case 15:
                // Opening a file from the menu runs OpenFile.
                menu_open = (MenuItem)target;
                menu_open.Click += new RoutedEventHandler(OpenFile);
                return;
            case 16:
                // Stored without a Click handler.
                menu_openFolder = (MenuItem)target;
                return;
            case 17:
                menu_openMovieFolder = (MenuItem)target;
                // The two explorer items use different handlers: open_in_ExplorerPlay here and
                // open_in_ExplorerXml for menu_openCommFolder.
                menu_openMovieFolder.Click += new RoutedEventHandler(open_in_ExplorerPlay);
                return;
            case 18:
                menu_openCommFolder = (MenuItem)target;
                menu_openCommFolder.Click += new RoutedEventHandler(open_in_ExplorerXml);
                return;
            case 19:
                // menu_history, menu_playlistOpen and menu_playlistCurrent are only stored, so
                // other code fills or acts on them.
                menu_history = (MenuItem)target;
                return;
            case 20:
                menu_playlistOpen = (MenuItem)target;
                return;
            case 21:
                menu_playlistCurrent = (MenuItem)target;
                return;
            case 22:
                menu_addBookMark = (MenuItem)target;
                // AddBookMark and GetChapter are the two ways this menu adds bookmarks.
                menu_addBookMark.Click += new RoutedEventHandler(AddBookMark);
                return;
            case 23:
                menu_addFromChapter = (MenuItem)target;
                menu_addFromChapter.Click += new RoutedEventHandler(GetChapter);
                return;
            case 24:
                menu_BookMark = (MenuItem)target;
                return;
            case 25:
                // The parent item and menu_addAdvShfit_preset are only stored; only
                // menu_addAdvShfit_current has a handler, AdvShift_Click.
                menu_addAdvShfit = (MenuItem)target;
                return;
            case 26:
                menu_addAdvShfit_current = (MenuItem)target;
                menu_addAdvShfit_current.Click += new RoutedEventHandler(AdvShift_Click);
                return;
            case 27:
                menu_addAdvShfit_preset = (MenuItem)target;
                return;
            case 28:
                menu_advShfit = (MenuItem)target;
                return;
            case 29:
                menu_ViewTop = (MenuItem)target;
                // Wired to Click, not Checked, so chk_Top_Checked runs on every click, whichever
                // way the check state goes.
                menu_ViewTop.Click += new RoutedEventHandler(chk_Top_Checked);
                return;
            case 30:
                menu_NoFrame = (MenuItem)target;
                menu_NoFrame.Click += new RoutedEventHandler(menu_NoFrame_Click);
                return;
            case 31:
                menu_viewAuto = (MenuItem)target;
                // The four comment view items each have their own handler, ViewC_Click to
                // ViewC4_Click, in the same order as the fields.
                menu_viewAuto.Click += new RoutedEventHandler(ViewC_Click);
                return;
            case 32:
                menu_viewSeek = (MenuItem)target;
                menu_viewSeek.Click += new RoutedEventHandler(ViewC2_Click);
                return;
            case 33:
                menu_viewTab = (MenuItem)target;
                menu_viewTab.Click += new RoutedEventHandler(ViewC3_Click);
                return;
            case 34:
                menu_viewOff = (MenuItem)target;
                menu_viewOff.Click += new RoutedEventHandler(ViewC4_Click);
                return;
            case 35:
                menu_viewMove = (MenuItem)target;
                // The three title view items map to MenuTitleView0 to MenuTitleView2 in the same
                // order.
                menu_viewMove.Click += new RoutedEventHandler(MenuTitleView0);
                return;
            case 36:
                menu_viewClick = (MenuItem)target;
                menu_viewClick.Click += new RoutedEventHandler(MenuTitleView1);
                return;
            case 37:
                menu_viewNo = (MenuItem)target;
                menu_viewNo.Click += new RoutedEventHandler(MenuTitleView2);
                return;
            case 38:
                menu_commentlist = (MenuItem)target;
                // This item uses ShowHideComment_Click, while menu_view at ID 203 uses
                // CommentListView_Click.
                menu_commentlist.Click += new RoutedEventHandler(ShowHideComment_Click);
                return;
            case 39:
                menu_sizeS = (MenuItem)target;
                // Despite its field name, menu_sizeS calls btn_default_Click.
                menu_sizeS.Click += new RoutedEventHandler(btn_default_Click);
                return;
            case 40:
            // IDs 40 to 47 share one handler and no fields. MenuItem_Click can tell the items
            // apart only through the sender or the item's own properties. menu_sizeS, at ID 39,
            // has its own handler.
            case 41:
            case 42:
            case 43:
            case 44:
            case 45:
            case 46:
            case 47:
                ((MenuItem)target).Click += new RoutedEventHandler(MenuItem_Click);
                return;
            case 48:
                menu_screen = (MenuItem)target;
                // The screen item calls btn_full_Click.
                menu_screen.Click += new RoutedEventHandler(btn_full_Click);
                return;
            case 49:
                menu_spd50 = (MenuItem)target;
                // The four speed items share asSpeedChangeReset. Each also has a field, so the handler
                // can compare the sender against these fields or update their checked states.
                menu_spd50.Click += new RoutedEventHandler(asSpeedChangeReset);
                return;
            case 50:
                menu_spd100 = (MenuItem)target;
                menu_spd100.Click += new RoutedEventHandler(asSpeedChangeReset);
                return;
            case 51:
                menu_spd150 = (MenuItem)target;
                menu_spd150.Click += new RoutedEventHandler(asSpeedChangeReset);
                return;
            case 52:
                menu_spd200 = (MenuItem)target;
                menu_spd200.Click += new RoutedEventHandler(asSpeedChangeReset);
                return;
            case 53:
                // The audio track and deinterlace parent items are only stored, with no handler.
                menu_AudioTrack = (MenuItem)target;
                return;
            case 54:
                menu_DeInterlaced = (MenuItem)target;
                return;
            case 55:
                menu_DisableDeint = (MenuItem)target;
                // All eight deinterlace mode items, including the one that disables it, share
                // set_deinterlace. The handler has to work out the mode from the sender.
                menu_DisableDeint.Click += new RoutedEventHandler(set_deinterlace);
                return;
            case 56:
                menu_Deint_blend = (MenuItem)target;
                menu_Deint_blend.Click += new RoutedEventHandler(set_deinterlace);
                return;
            case 57:
                menu_Deint_bob = (MenuItem)target;
                menu_Deint_bob.Click += new RoutedEventHandler(set_deinterlace);
                return;
            case 58:
                menu_Deint_discard = (MenuItem)target;
                menu_Deint_discard.Click += new RoutedEventHandler(set_deinterlace);
                return;
            case 59:
                menu_Deint_linear = (MenuItem)target;
                menu_Deint_linear.Click += new RoutedEventHandler(set_deinterlace);
                return;
            case 60:
                menu_Deint_mean = (MenuItem)target;
                menu_Deint_mean.Click += new RoutedEventHandler(set_deinterlace);
                return;
            case 61:
                menu_Deint_x = (MenuItem)target;
                menu_Deint_x.Click += new RoutedEventHandler(set_deinterlace);
                return;
            case 62:
                menu_Deint_yadif = (MenuItem)target;
                menu_Deint_yadif.Click += new RoutedEventHandler(set_deinterlace);
                return;
            case 63:
                menu_Deint_Reset = (MenuItem)target;
                // Checked and Unchecked fire whenever IsChecked changes, from code as well as from
                // a click, so setting the property in code also calls these handlers.
                menu_Deint_Reset.Checked += new RoutedEventHandler(set_deinterlace_reset);
                menu_Deint_Reset.Unchecked += new RoutedEventHandler(set_deinterlace_noreset);
                return;
            case 64:
                menu_telopmode1 = (MenuItem)target;
                // The handler numbers start at zero while the field numbers start at one:
                // menu_telopmode1 calls TelopMode0_Click, and so on up to menu_telopmode5 calling
                // TelopMode4_Click.
                menu_telopmode1.Click += new RoutedEventHandler(TelopMode0_Click);
                return;
            case 65:
                menu_telopmode2 = (MenuItem)target;
                menu_telopmode2.Click += new RoutedEventHandler(TelopMode1_Click);
                return;
            case 66:
                menu_telopmode3 = (MenuItem)target;
                menu_telopmode3.Click += new RoutedEventHandler(TelopMode2_Click);
                return;
            case 67:
                menu_telopmode4 = (MenuItem)target;
                menu_telopmode4.Click += new RoutedEventHandler(TelopMode3_Click);
                return;
            case 68:
                menu_telopmode5 = (MenuItem)target;
                menu_telopmode5.Click += new RoutedEventHandler(TelopMode4_Click);
                return;
            case 69:
                menu_mediaMidPos = (MenuItem)target;
                // Each of the three media position items has its own handler with a matching name.
                menu_mediaMidPos.Click += new RoutedEventHandler(menu_mediaMidPos_Click);
                return;
            case 70:
                menu_mediaTopPos = (MenuItem)target;
                menu_mediaTopPos.Click += new RoutedEventHandler(menu_mediaTopPos_Click);
                return;
            case 71:
                menu_mediaUnderPos = (MenuItem)target;
                menu_mediaUnderPos.Click += new RoutedEventHandler(menu_mediaUnderPos_Click);
                return;
            case 72:
                menu_aspectAuto = (MenuItem)target;
                // Each aspect item has its own handler: AspectDefault for automatic, and asTo4_3,
                // asTo16_9, asTo185_100 and asTo235_100 for the fixed ratios.
                menu_aspectAuto.Click += new RoutedEventHandler(AspectDefault);
                return;
            case 73:
                menu_aspect4_3 = (MenuItem)target;
                menu_aspect4_3.Click += new RoutedEventHandler(asTo4_3);
                return;
            case 74:
                menu_aspect16_9 = (MenuItem)target;
                menu_aspect16_9.Click += new RoutedEventHandler(asTo16_9);
                return;
            case 75:
                menu_aspect185 = (MenuItem)target;
                menu_aspect185.Click += new RoutedEventHandler(asTo185_100);
                return;
            case 76:
                menu_aspect235 = (MenuItem)target;
                menu_aspect235.Click += new RoutedEventHandler(asTo235_100);
                return;
            case 77:
                menu_AutoStart = (MenuItem)target;
                // The auto-start item calls chkStartPause_Click.
                menu_AutoStart.Click += new RoutedEventHandler(chkStartPause_Click);
                return;
            case 78:
                menu_AutoplayStep = (MenuItem)target;
                menu_AutoplayStep.Click += new RoutedEventHandler(menu_AutoplayStep_Click);
                return;
            case 79:
                menu_Loop = (MenuItem)target;
                // Loop, random, stop, step and back each call the Click handler named after their
                // field.
                menu_Loop.Click += new RoutedEventHandler(menu_Loop_Click);
                return;
            case 80:
                menu_Random = (MenuItem)target;
                menu_Random.Click += new RoutedEventHandler(menu_Random_Click);
                return;
            case 81:
                menu_Stop = (MenuItem)target;
                menu_Stop.Click += new RoutedEventHandler(menu_Stop_Click);
                return;
            case 82:
                menu_playStep = (MenuItem)target;
                menu_playStep.Click += new RoutedEventHandler(menu_playStep_Click);
                return;
            case 83:
                menu_playBack = (MenuItem)target;
                menu_playBack.Click += new RoutedEventHandler(menu_playBack_Click);
                return;
            case 84:
                menu_saveComment = (MenuItem)target;
                // Saving comments is reachable from two menus. Both menu_saveComment and
                // menu_saveComm use menu_saveComment_Click.
                menu_saveComment.Click += new RoutedEventHandler(menu_saveComment_Click);
                return;
            case 85:
                menu_overSaveComment = (MenuItem)target;
                // The overwrite-save item calls playghost.
                menu_overSaveComment.Click += new RoutedEventHandler(playghost);
                return;
            case 86:
                menu_savePic = (MenuItem)target;
                // The two picture save items have separate handlers.
                menu_savePic.Click += new RoutedEventHandler(menu_savePic_Click);
                return;
            case 87:
                menu_savePicWith = (MenuItem)target;
                menu_savePicWith.Click += new RoutedEventHandler(menu_savePicWith_Click);
                return;
            case 88:
                ((MenuItem)target).Click += new RoutedEventHandler(OnSettingsClick);
                return;
            case 89:
                ((MenuItem)target).Click += new RoutedEventHandler(OnCommentControlClick);
                return;
            case 90:
                ((MenuItem)target).Click += new RoutedEventHandler(OpenMSinfo);
                return;
            case 91:
                ((MenuItem)target).Click += new RoutedEventHandler(OnDebugClick);
                return;
            case 92:
                menu_Minimum = (MenuItem)target;
                // Minimise and close from the menu call btn_mini_Click and btn_exit_Click.
                menu_Minimum.Click += new RoutedEventHandler(btn_mini_Click);
                return;
            case 93:
                menu_Close = (MenuItem)target;
                menu_Close.Click += new RoutedEventHandler(btn_exit_Click);
                return;
            case 94:
                mediaElement1 = (MediaElement)target;
                // This SizeChanged handler, OnLeftGridSizeChanged, differs from the one on
                // grid_media.
                mediaElement1.SizeChanged += new SizeChangedEventHandler(OnLeftGridSizeChanged);
                mediaElement1.MediaOpened += new RoutedEventHandler(MediaOpened);
                // MediaFailed passes ExceptionRoutedEventArgs, whose ErrorException holds the
                // playback error.
                mediaElement1.MediaFailed += new EventHandler<ExceptionRoutedEventArgs>(MediaFailed);
                mediaElement1.MediaEnded += new RoutedEventHandler(MediaEnded);
                // Press, move and release form the drag on the video. MouseLeave calls
                // player__dragMoveCancel, so leaving the element during a drag goes there instead
                // of to player_dragfin.
                mediaElement1.MouseLeftButtonDown += new MouseButtonEventHandler(player_dragstart);
                mediaElement1.MouseMove += new MouseEventHandler(player_drag);
                mediaElement1.MouseLeave += new MouseEventHandler(player__dragMoveCancel);
                mediaElement1.MouseEnter += new MouseEventHandler(Grid_MouseEnter);
                mediaElement1.MouseLeftButtonUp += new MouseButtonEventHandler(player_dragfin);
                return;
            case 95:
                canvas_comment = (Canvas)target;
                return;
            case 96:
                lbl_status = (System.Windows.Controls.Label)target;
                return;
            case 97:
                lbl_downstatus = (System.Windows.Controls.Label)target;
                return;
            case 98:
                stack_seekbar2 = (DockPanel)target;
                // Leaving the panel calls P_Ctrl_Visibility and entering it calls
                // Window_MouseLeave; border_Ctrl and stack_seekbar3 use the same pair.
                stack_seekbar2.MouseLeave += new MouseEventHandler(P_Ctrl_Visibility);
                stack_seekbar2.MouseEnter += new MouseEventHandler(Window_MouseLeave);
                return;
            case 99:
                btn_play2 = (System.Windows.Controls.Button)target;
                // The second play button shares OnPlayClick.
                btn_play2.Click += new RoutedEventHandler(OnPlayClick);
                return;
            case 100:
                label_current2 = (System.Windows.Controls.Label)target;
                return;
            case 101:
                label_total2 = (System.Windows.Controls.Label)target;
                return;
            case 102:
                seekbar2 = (System.Windows.Controls.ProgressBar)target;
                // The three progress bars seekbar1, seekbar2 and seekbar3 share
                // SeekBar_MouseDown and SeekBar_MouseMove. The handlers must find the
                // position from the sender, not from a fixed bar.
                seekbar2.MouseLeftButtonDown += new MouseButtonEventHandler(SeekBar_MouseDown);
                // Only the left button starts a seek; movement over the bar goes to
                // SeekBar_MouseMove.
                seekbar2.MouseMove += new MouseEventHandler(SeekBar_MouseMove);
                return;
            case 103:
                dock_range2 = (DockPanel)target;
                return;
            case 104:
                grid_margin2 = (Grid)target;
                return;
            case 105:
                grid_range2 = (Grid)target;
                return;
            case 106:
                stack_seekbar3 = (DockPanel)target;
                stack_seekbar3.MouseLeave += new MouseEventHandler(P_Ctrl_Visibility);
                stack_seekbar3.MouseEnter += new MouseEventHandler(Window_MouseLeave);
                return;
            case 107:
                btn_play3 = (System.Windows.Controls.Button)target;
                btn_play3.Click += new RoutedEventHandler(OnPlayClick);
                return;
            case 108:
                btn_fast2 = (System.Windows.Controls.Button)target;
                // btn_fast2 and btn_slow2 share their handlers with btn_fast and btn_slow.
                btn_fast2.Click += new RoutedEventHandler(btn_fast_Click);
                return;
            case 109:
                btn_slow2 = (System.Windows.Controls.Button)target;
                btn_slow2.Click += new RoutedEventHandler(btn_slow_Click);
                return;
            case 110:
                dockPanel = (DockPanel)target;
                return;
            case 111:
                btn_back2 = (System.Windows.Controls.Button)target;
                // btn_back2 and btn_foward2 use the same handlers as btn_back and btn_foward.
                btn_back2.Click += new RoutedEventHandler(btn_back_Click);
                return;
            case 112:
                btn_foward2 = (System.Windows.Controls.Button)target;
                btn_foward2.Click += new RoutedEventHandler(btn_forward_Click);
                return;
            case 113:
                btn_stop2 = (System.Windows.Controls.Button)target;
                btn_stop2.Click += new RoutedEventHandler(OnStopClick);
                return;
            case 114:
                btn_reload2 = (System.Windows.Controls.Button)target;
                // Both reload buttons call menu_reLoad_Click.
                btn_reload2.Click += new RoutedEventHandler(menu_reLoad_Click);
                return;
            case 115:
                btn_telop2 = (System.Windows.Controls.Button)target;
                // Both telop buttons call OnTelopClick.
                btn_telop2.Click += new RoutedEventHandler(OnTelopClick);
                return;
            case 116:
                btn_comment2 = (System.Windows.Controls.Button)target;
                btn_comment2.Click += new RoutedEventHandler(OnCommentControlClick);
                return;
            case 117:
                label_current3 = (System.Windows.Controls.Label)target;
                return;
            case 118:
                label_commCount2 = (System.Windows.Controls.Label)target;
                return;
            case 119:
                label_shift2 = (System.Windows.Controls.Label)target;
                return;
            case 120:
                label_advShift2 = (System.Windows.Controls.Label)target;
                return;
            case 121:
                label_total3 = (System.Windows.Controls.Label)target;
                return;
            case 122:
                seekbar3 = (System.Windows.Controls.ProgressBar)target;
                seekbar3.MouseLeftButtonDown += new MouseButtonEventHandler(SeekBar_MouseDown);
                // seekbar3 gets the same two handlers as the other seek bars.
                seekbar3.MouseMove += new MouseEventHandler(SeekBar_MouseMove);
                return;
            case 123:
                dock_range3 = (DockPanel)target;
                return;
            case 124:
                grid_margin3 = (Grid)target;
                return;
            case 125:
                grid_range3 = (Grid)target;
                return;
            case 126:
                border_Ctrl = (Border)target;
                border_Ctrl.MouseLeave += new MouseEventHandler(P_Ctrl_Visibility);
                border_Ctrl.MouseEnter += new MouseEventHandler(Window_MouseLeave);
                return;
            case 127:
                context_Control = (System.Windows.Controls.ContextMenu)target;
                // Opening this context menu runs menu_JumpID_Click, a handler named after one of
                // its items.
                context_Control.Opened += new RoutedEventHandler(menu_JumpID_Click);
                return;
            case 128:
                menu_JumpID = (MenuItem)target;
                // The item itself calls OpenMSinfo, the same handler as the menu item at ID 90.
                menu_JumpID.Click += new RoutedEventHandler(OpenMSinfo);
                return;
            case 129:
                menu_resetShift = (MenuItem)target;
                // The reset item calls menu_CancelShift_Click.
                menu_resetShift.Click += new RoutedEventHandler(menu_CancelShift_Click);
                return;
            case 130:
                label_commCount = (System.Windows.Controls.Label)target;
                return;
            case 131:
                label_shift = (System.Windows.Controls.Label)target;
                return;
            case 132:
                label_advShift = (System.Windows.Controls.Label)target;
                return;
            case 133:
                stack_seekbar = (DockPanel)target;
                return;
            case 134:
                label_current1 = (System.Windows.Controls.Label)target;
                return;
            case 135:
                label_total1 = (System.Windows.Controls.Label)target;
                return;
            case 136:
                seekbar1 = (System.Windows.Controls.ProgressBar)target;
                // seekbar1 wires MouseMove before MouseLeftButtonDown, the reverse of the other
                // bars; the two are separate events, so the order does not change which handler
                // runs.
                seekbar1.MouseMove += new MouseEventHandler(SeekBar_MouseMove);
                seekbar1.MouseLeftButtonDown += new MouseButtonEventHandler(SeekBar_MouseDown);
                return;
            case 137:
                context_seekbar = (System.Windows.Controls.ContextMenu)target;
                // menu_seekbar_Opened runs each time the seek-bar menu opens.
                context_seekbar.Opened += new RoutedEventHandler(menu_seekbar_Opened);
                return;
            case 138:
                menu_setRangeStart = (MenuItem)target;
                // There are two pairs of range points, EventRangeStart/EventRangeEnd and
                // EventRangeStart2/EventRangeEnd2, each item with its own handler.
                menu_setRangeStart.Click += new RoutedEventHandler(EventRangeStart);
                return;
            case 139:
                menu_setRangeEnd = (MenuItem)target;
                menu_setRangeEnd.Click += new RoutedEventHandler(EventRangeEnd);
                return;
            case 140:
                menu_setRangeStart2 = (MenuItem)target;
                menu_setRangeStart2.Click += new RoutedEventHandler(EventRangeStart2);
                return;
            case 141:
                menu_setRangeEnd2 = (MenuItem)target;
                menu_setRangeEnd2.Click += new RoutedEventHandler(EventRangeEnd2);
                return;
            case 142:
                menu_RangeShift = (MenuItem)target;
                // The shift and reset items for the range each have their own handler.
                menu_RangeShift.Click += new RoutedEventHandler(menu_RangeShift_Click);
                return;
            case 143:
                menu_resetRange = (MenuItem)target;
                menu_resetRange.Click += new RoutedEventHandler(menu_resetRange_Click);
                return;
            case 144:
                menu_currentSep = (Separator)target;
                return;
            case 145:
                menu_currentStart = (MenuItem)target;
                return;
            case 146:
                menu_currentRange = (MenuItem)target;
                return;
            case 147:
                dock_range1 = (DockPanel)target;
                return;
            case 148:
                grid_margin1 = (Grid)target;
                return;
            case 149:
                grid_range1 = (Grid)target;
                return;
            case 150:
                btn_stop = (System.Windows.Controls.Button)target;
                // The first stop button shares OnStopClick with btn_stop2 and the stop menu item.
                btn_stop.Click += new RoutedEventHandler(OnStopClick);
                return;
            case 151:
                btn_back = (System.Windows.Controls.Button)target;
                // The back buttons step back and the forward buttons step forward: the body named
                // btn_back_Click passes plus false to ControlButton, btn_forward_Click passes true.
                btn_back.Click += new RoutedEventHandler(btn_back_Click);
                return;
            case 152:
                btn_slow = (System.Windows.Controls.Button)target;
                // The slow, fast, back and forward buttons here share handlers with their copies
                // ending in 2.
                btn_slow.Click += new RoutedEventHandler(btn_slow_Click);
                return;
            case 153:
                btn_play = (System.Windows.Controls.Button)target;
                // btn_play is the third of the three play buttons that share OnPlayClick.
                btn_play.Click += new RoutedEventHandler(OnPlayClick);
                return;
            case 154:
                btn_fast = (System.Windows.Controls.Button)target;
                btn_fast.Click += new RoutedEventHandler(btn_fast_Click);
                return;
            case 155:
                btn_foward = (System.Windows.Controls.Button)target;
                btn_foward.Click += new RoutedEventHandler(btn_forward_Click);
                return;
            case 156:
                btn_reload = (System.Windows.Controls.Button)target;
                btn_reload.Click += new RoutedEventHandler(menu_reLoad_Click);
                return;
            case 157:
                btn_telop = (System.Windows.Controls.Button)target;
                btn_telop.Click += new RoutedEventHandler(OnTelopClick);
                return;
            case 158:
                btn_comment = (System.Windows.Controls.Button)target;
                btn_comment.Click += new RoutedEventHandler(OnCommentControlClick);
                return;
            case 159:
                btn_settings = (System.Windows.Controls.Button)target;
                btn_settings.Click += new RoutedEventHandler(OnSettingsClick);
                return;
            case 160:
                label_mute = (System.Windows.Controls.Label)target;
                // A Label has no Click event, so the mute toggle listens to the raw left button
                // press.
                label_mute.MouseLeftButtonDown += new MouseButtonEventHandler(mute_Down);
                return;
            case 161:
                slider_Volume = (Slider)target;
                // slider_Volume_ValueChanged runs on every value change, including changes made
                // from code.
                slider_Volume.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_Volume_ValueChanged);
                return;
            case 162:
                splitter_player = (GridSplitter)target;
                return;
            case 163:
                dockPanel_side = (DockPanel)target;
                return;
            case 164:
                dock_sort = (DockPanel)target;
                return;
            case 165:
                radio_sortComm = (System.Windows.Controls.RadioButton)target;
                return;
            case 166:
                radio_sortID = (System.Windows.Controls.RadioButton)target;
                return;
            case 167:
                radio_sortOpt = (System.Windows.Controls.RadioButton)target;
                return;
            case 168:
                btn_sortF = (System.Windows.Controls.Button)target;
                // The search button calls btn_sortF_Click.
                btn_sortF.Click += new RoutedEventHandler(btn_sortF_Click);
                return;
            case 169:
                tb_sortList = (System.Windows.Controls.TextBox)target;
                tb_sortList.KeyDown += new KeyEventHandler(tb_sortList_KeyDown);
                // onscreenkeyboard runs each time the search box gets keyboard focus.
                tb_sortList.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(onscreenkeyboard);
                return;
            case 170:
                grid_dataGrid = (Grid)target;
                return;
            case 171:
                ring_Comm = (Border)target;
                return;
            case 172:
                dataGrid = (System.Windows.Controls.DataGrid)target;
                // Sorting fires before the grid sorts, so dataGrid_Sorting can set e.Handled to
                // replace the built-in sort.
                dataGrid.Sorting += new DataGridSortingEventHandler(dataGrid_Sorting);
                dataGrid.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_SelectedCellsChanged);
                // A double-click on the grid, including its headers, goes to
                // Comm_Head_MouseDblClick.
                dataGrid.MouseDoubleClick += new MouseButtonEventHandler(Comm_Head_MouseDblClick);
                return;
            case 173:
                dataGridColumn1 = (DataGridTextColumn)target;
                return;
            case 174:
                dataGridColumn2 = (DataGridTextColumn)target;
                return;
            case 175:
                dataGridColumn3 = (DataGridTextColumn)target;
                return;
            case 176:
                dataGridColumn4 = (DataGridTextColumn)target;
                return;
            case 177:
                dataGridColumn5 = (DataGridTextColumn)target;
                return;
            case 178:
                dataGridColumn6 = (DataGridTextColumn)target;
                return;
            case 179:
                dataGridColumn7 = (DataGridTextColumn)target;
                return;
            case 180:
                context_comment = (System.Windows.Controls.ContextMenu)target;
                // context_comment is the fourth context menu with an Opened handler, here
                // OnCommentMenuOpened.
                context_comment.Opened += new RoutedEventHandler(OnCommentMenuOpened);
                return;
            case 181:
                menu_JumpComm = (MenuItem)target;
                // The jump and three copy items each have their own handler.
                menu_JumpComm.Click += new RoutedEventHandler(menu_JumpComm_Click);
                return;
            case 182:
                menu_copyComm = (MenuItem)target;
                menu_copyComm.Click += new RoutedEventHandler(menu_copyComm_Click);
                return;
            case 183:
                menu_copyID = (MenuItem)target;
                menu_copyID.Click += new RoutedEventHandler(menu_copyID_Click);
                return;
            case 184:
                menu_copyOpt = (MenuItem)target;
                menu_copyOpt.Click += new RoutedEventHandler(menu_copyOpt_Click);
                return;
            case 185:
                menu_addBookComm = (MenuItem)target;
                menu_addBookComm.Click += new RoutedEventHandler(menu_addBookComm_Click);
                return;
            case 186:
                menu_addBookCommAll = (MenuItem)target;
                // Bookmarking one comment and bookmarking all of a user's comments use separate
                // handlers; the second is menu_addBookCommAll_Click.
                menu_addBookCommAll.Click += new RoutedEventHandler(menu_addBookCommAll_Click);
                return;
            case 187:
                menu_NGID = (MenuItem)target;
                // menu_NGID_Click handles the NG ID item.
                menu_NGID.Click += new RoutedEventHandler(menu_NGID_Click);
                return;
            case 188:
                menu_viewHeader = (MenuItem)target;
                // The header item calls Comm_Head_Changed, a different handler from the grid's
                // double-click one.
                menu_viewHeader.Click += new RoutedEventHandler(Comm_Head_Changed);
                return;
            case 189:
                menu_viewTime = (MenuItem)target;
                // Each column visibility item from time to number has its own handler.
                menu_viewTime.Click += new RoutedEventHandler(menu_viewTime_Click);
                return;
            case 190:
                menu_viewOpt = (MenuItem)target;
                menu_viewOpt.Click += new RoutedEventHandler(menu_viewOpt_Click);
                return;
            case 191:
                menu_viewID = (MenuItem)target;
                menu_viewID.Click += new RoutedEventHandler(menu_viewID_Click);
                return;
            case 192:
                menu_viewNG = (MenuItem)target;
                menu_viewNG.Click += new RoutedEventHandler(menu_viewNG_Click);
                return;
            case 193:
                menu_viewdate = (MenuItem)target;
                menu_viewdate.Click += new RoutedEventHandler(menu_viewdate_Click);
                return;
            case 194:
                menu_viewNum = (MenuItem)target;
                menu_viewNum.Click += new RoutedEventHandler(menu_viewNum_Click);
                return;
            case 195:
                menu_vposLeft = (MenuItem)target;
                // The vpos and date items come as left and right pairs, each item with its own
                // handler.
                menu_vposLeft.Click += new RoutedEventHandler(menu_vposLeft_Click);
                return;
            case 196:
                menu_vposRight = (MenuItem)target;
                menu_vposRight.Click += new RoutedEventHandler(menu_vposRight_Click);
                return;
            case 197:
                menu_dateLeft = (MenuItem)target;
                menu_dateLeft.Click += new RoutedEventHandler(menu_dateLeft_Click);
                return;
            case 198:
                menu_dateRight = (MenuItem)target;
                menu_dateRight.Click += new RoutedEventHandler(menu_dateRight_Click);
                return;
            case 199:
                menu_AutoScroll = (MenuItem)target;
                menu_AutoScroll.Click += new RoutedEventHandler(menu_AutoScroll_Click);
                return;
            case 200:
                menu_viewSort = (MenuItem)target;
                // The auto-scroll and sort-view items each have their own handler.
                menu_viewSort.Click += new RoutedEventHandler(menu_viewSort_Click);
                return;
            case 201:
                menu_saveComm = (MenuItem)target;
                // This second save item calls the same handler as menu_saveComment at ID 84.
                menu_saveComm.Click += new RoutedEventHandler(menu_saveComment_Click);
                return;
            case 202:
                menu_dataWindow = (MenuItem)target;
                // The data window item calls OpenComm.
                menu_dataWindow.Click += new RoutedEventHandler(OpenComm);
                return;
            case 203:
                menu_view = (MenuItem)target;
                // CommentListView_Click differs from ShowHideComment_Click, which menu_commentlist
                // uses.
                menu_view.Click += new RoutedEventHandler(CommentListView_Click);
                return;
            // Any ID not listed sets _contentLoaded. InitializeComponent has already set it before
            // LoadComponent, so during that load this changes nothing.
            default:
                _contentLoaded = true;
                return;
            }
        }
    }
}

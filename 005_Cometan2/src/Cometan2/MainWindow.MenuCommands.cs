/*
 * Handles the player window's menu commands and a few window events: frame and column toggles,
 * playback modes, saving comments and snapshots, moving between media files, startup wiring, and
 * actions on the selected comment row. Most handlers read or flip flags on the shared status
 * object, and that object carries settings such as the title bar, play mode and alignments.
 * Navigation works from current_source. It looks the file up in playlist when it is listed there
 * and otherwise walks the files of the same folder that share its extension, then hands the chosen
 * path to OpenFiles. Time-based actions turn a comment's time into a media position by adding
 * shift_time and the matching advShifts total. Window_Loaded must run first, because it creates
 * ow, playCtrl, playlist and advPres, which later handlers use.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Cometan2
{
    public partial class MainWindow
    {
        /// <summary>
        /// Toggles the title bar setting. The window style changes only while IsFullScreen is
        /// false; otherwise only the saved flag flips.
        /// </summary>
        private void menu_NoFrame_Click(object sender, RoutedEventArgs e)
        {
            // The flag flips before the check, so the style set below follows the new value. In
            // full screen the flag is still flipped, and the style is left for whatever leaves
            // full screen to apply.
            status.IsTitleBar = !status.IsTitleBar;
            if (!IsFullScreen)
            {
                if (status.IsTitleBar)
                {
                    WindowStyle = global::System.Windows.WindowStyle.SingleBorderWindow;
                }
                else
                {
                    WindowStyle = global::System.Windows.WindowStyle.None;
                }
            }
        }
        private void menu_viewTime_Click(object sender, RoutedEventArgs e)
        {
            // Each view item passes its column's current Visibility through ChangeVisble and
            // stores the result back. Repeated clicks therefore toggle that one column.
            dataGridColumn1.Visibility = ChangeVisble(dataGridColumn1.Visibility);
        }
        private void menu_viewOpt_Click(object sender, RoutedEventArgs e)
        {
            dataGridColumn3.Visibility = ChangeVisble(dataGridColumn3.Visibility);
        }
        private void menu_viewID_Click(object sender, RoutedEventArgs e)
        {
            dataGridColumn4.Visibility = ChangeVisble(dataGridColumn4.Visibility);
        }
        private void menu_viewNG_Click(object sender, RoutedEventArgs e)
        {
            dataGridColumn5.Visibility = ChangeVisble(dataGridColumn5.Visibility);
        }
        private void menu_viewdate_Click(object sender, RoutedEventArgs e)
        {
            dataGridColumn6.Visibility = ChangeVisble(dataGridColumn6.Visibility);
        }
        private void menu_viewNum_Click(object sender, RoutedEventArgs e)
        {
            dataGridColumn7.Visibility = ChangeVisble(dataGridColumn7.Visibility);
        }
        public void SaveComment()
        {
            // An empty packet element is used when no comment XML is loaded, so the writer always
            // gets a well-formed document.
            string xml = current_xml;
            if (string.IsNullOrEmpty(xml))
            {
                xml = "<packet></packet>";
            }
            string source = current_source;
            string fileName = "";
            // The default of 1 only matters when source is blank. For "C:\v\movie.mp4", fileName
            // becomes "movie" and nameLength becomes 9.
            int nameLength = 1;
            if (!string.IsNullOrWhiteSpace(source))
            {
                fileName = global::System.IO.Path.GetFileNameWithoutExtension(source);
                nameLength = global::System.IO.Path.GetFileName(source).Length;
            }
            new FileEdit();
            global::Microsoft.Win32.SaveFileDialog dialog = new global::Microsoft.Win32.SaveFileDialog();
            dialog.Title = "コメントを保存";
            // Cutting the file name off the full path leaves the folder with its trailing
            // separator. For example, 14 characters minus 9 leaves "C:\v\", which becomes the
            // dialog's starting folder.
            if (source.Length > nameLength)
            {
                string text = source.Substring(0, source.Length - nameLength);
                dialog.InitialDirectory = text;
            }
            // An id typed into com's tb_id box takes precedence over current_id. When neither is
            // set, the suggested name is just the media file name.
            string inputId = (!(com == null)) ? com.tb_id.Text : "";
            string id;
            int server;
            if (!string.IsNullOrEmpty(inputId) || !string.IsNullOrWhiteSpace(current_id))
            {
                id = ((!string.IsNullOrEmpty(inputId)) ? inputId : current_id);
                server = current_server;
                // Server 0 adds the fixed "_hima" tag, so "movie" with id "abc" becomes
                // "movie_himaabc". Any other server uses the fileTag of plugins[current_server -
                // 1], so server 1 maps to plugins[0].
                if (server == 0)
                {
                    fileName = fileName + "_hima" + id;
                }
                else
                {
                    fileName = fileName + "_" + plugins[current_server - 1].fileTag + id;
                }
            }
            dialog.FileName = fileName;
            dialog.Filter = "XML|*.xml";
            bool? result = dialog.ShowDialog();
            // The save runs only when the dialog returned true. A cancelled or closed dialog
            // returns false or null and writes nothing.
            if ((result ?? false) && result.HasValue)
            {
                // Besides the XML, the time shift, the advanced shift list and the bookmarks go to
                // the file. status.saveShift is passed so the writer can decide whether to store
                // them. current_commPath then remembers the chosen file.
                FileEdit.WriteText(dialog.FileName, xml, shift_time, advShifts, bookMarks, status.saveShift);
                current_commPath = dialog.FileName;
            }
            // RefreshSortList runs whether the save happened or was cancelled.
            RefreshSortList();
        }
        private void menu_savePic_Click(object sender, RoutedEventArgs e)
        {
            // playerType 1 captures host1 at the player's size, and type 2 has no capture. Every
            // other type captures only the mediaElement1 video, at grid_media's size.
            switch (player.playerType)
            {
                case 1:
                    SaveVisualAsJpeg(host1, (int)player.ActualWidth, (int)player.ActualHeight);
                    break;
                case 2:
                    break;
                default:
                    SaveVisualAsJpeg(mediaElement1, (int)grid_media.ActualWidth, (int)grid_media.ActualHeight);
                    break;
            }
        }
        private void menu_savePicWith_Click(object sender, RoutedEventArgs e)
        {
            switch (player.playerType)
            {
                case 1:
                    SaveVisualAsJpeg(host1, (int)player.ActualWidth, (int)player.ActualHeight);
                    break;
                case 2:
                    break;
                default:
                    // The with-overlay variant renders grid_media itself, so the elements inside
                    // the grid appear in the image along with the video.
                    SaveVisualAsJpeg(grid_media, (int)grid_media.ActualWidth, (int)grid_media.ActualHeight);
                    break;
            }
        }
        private void SaveVisualAsJpeg(Visual visual, int width, int height)
        {
            // The suggested image name is the media file name without its extension. The chosen
            // path may be new or existing, because FileMode.Create below overwrites an existing
            // file.
            string fileName = global::System.IO.Path.GetFileNameWithoutExtension(current_source);
            new FileEdit();
            global::Microsoft.Win32.SaveFileDialog dialog = new global::Microsoft.Win32.SaveFileDialog();
            dialog.Title = "画像を保存";
            dialog.FileName = fileName;
            dialog.Filter = "jpg|*.jpg";
            global::System.Nullable<bool> result = dialog.ShowDialog();
            if ((result ?? false) && result.HasValue)
            {
                // At 96 DPI, WPF units map one to one onto pixels. The bitmap is therefore exactly
                // width by height pixels, with content outside that area cropped.
                global::System.Windows.Media.Imaging.RenderTargetBitmap renderTargetBitmap = new global::System.Windows.Media.Imaging.RenderTargetBitmap(width, height, 96.0, 96.0, global::System.Windows.Media.PixelFormats.Default);
                renderTargetBitmap.Render(visual);
                global::System.Windows.Media.Imaging.JpegBitmapEncoder jpegBitmapEncoder = new global::System.Windows.Media.Imaging.JpegBitmapEncoder();
                jpegBitmapEncoder.Frames.Add(global::System.Windows.Media.Imaging.BitmapFrame.Create(renderTargetBitmap));
                global::System.IO.FileStream stream = new global::System.IO.FileStream(dialog.FileName, global::System.IO.FileMode.Create, global::System.IO.FileAccess.Write);
                jpegBitmapEncoder.Save(stream);
                stream.Close();
            }
        }
        private void menu_Random_Click(object sender, RoutedEventArgs e)
        {
            // The four play modes exclude each other. Turning one on clears the other three, and
            // turning it off leaves all four off, so playback just ends normally.
            status.IsRandom = !status.IsRandom;
            if (status.IsRandom)
            {
                status.IsRepeat = false;
                status.IsAutoNext = false;
                status.IsStopEnd = false;
            }
        }
        private void menu_Loop_Click(object sender, RoutedEventArgs e)
        {
            // Same rule as Random: enabling repeat clears random, auto-next and stop-at-end.
            status.IsRepeat = !status.IsRepeat;
            if (status.IsRepeat)
            {
                status.IsRandom = false;
                status.IsAutoNext = false;
                status.IsStopEnd = false;
            }
        }
        private void menu_AutoplayStep_Click(object sender, RoutedEventArgs e)
        {
            // Same rule: enabling auto-next clears random, repeat and stop-at-end.
            status.IsAutoNext = !status.IsAutoNext;
            if (status.IsAutoNext)
            {
                status.IsRandom = false;
                status.IsRepeat = false;
                status.IsStopEnd = false;
            }
        }
        private void menu_Stop_Click(object sender, RoutedEventArgs e)
        {
            // Same rule: enabling stop-at-end clears random, repeat and auto-next.
            status.IsStopEnd = !status.IsStopEnd;
            if (status.IsStopEnd)
            {
                status.IsRandom = false;
                status.IsRepeat = false;
                status.IsAutoNext = false;
            }
        }
        public void RandomMovie()
        {
            string source = current_source;
            // Nothing happens if no media is loaded or the current file no longer exists on disk.
            if (!string.IsNullOrEmpty(source))
            {
                if (!global::System.IO.File.Exists(source))
                {
                    return;
                }
                int tickCount = global::System.Environment.TickCount;
                // A fresh generator is seeded from the tick count on each call.
                global::System.Random random = new global::System.Random(tickCount);
                // A non-negative index means the current file is in the playlist, so the pick is
                // made from playlist entries. Otherwise it comes from the same folder.
                int index = PlayListController.ContainFile(playlist, source);
                if (index > -1)
                {
                    int num = index;
                    if (playlist.Count > 1)
                    {
                        // The draw repeats until it lands on a different entry. For example, with
                        // 3 entries and the current one at 1, draws of 1 are retried until 0 or 2
                        // comes up. With a single entry the loop is skipped and the same file is
                        // reopened.
                        while (num == index)
                        {
                            num = random.Next(0, playlist.Count);
                        }
                    }
                    string[] array = new string[1];
                    array[0] = playlist[num];
                    OpenFiles(array);
                }
                else
                {
                    string directoryName = global::System.IO.Path.GetDirectoryName(source);
                    string extension = global::System.IO.Path.GetExtension(source);
                    // The folder fallback lists only top-level files in the current file's folder
                    // that share its extension. Items match by file name alone, and if the current
                    // file is not among them nothing opens.
                    string[] files = global::System.IO.Directory.GetFiles(directoryName + "\\", "*" + extension, global::System.IO.SearchOption.TopDirectoryOnly);
                    for (int i = 0; i < files.Length; i++)
                    {
                        if (global::System.IO.Path.GetFileName(files[i]) == global::System.IO.Path.GetFileName(source))
                        {
                            int num2 = i;
                            if (files.Length > 1)
                            {
                                // Same redraw as the playlist case, so a different file is chosen
                                // whenever the folder holds more than one match.
                                while (num2 == i)
                                {
                                    num2 = random.Next(0, files.Length);
                                }
                            }
                            string[] array2 = new string[1];
                            array2[0] = files[num2];
                            OpenFiles(array2);
                            break;
                        }
                    }
                }
            }
        }
        public void NextMovie()
        {
            string source = current_source;
            if (!string.IsNullOrEmpty(source))
            {
                if (!global::System.IO.File.Exists(source))
                {
                    return;
                }
                int index = PlayListController.ContainFile(playlist, source);
                if (index > -1)
                {
                    int next = index + 1;
                    // The last entry wraps to the first. For example, with 4 entries, index 3
                    // moves to 0.
                    if (index >= playlist.Count - 1)
                    {
                        next = 0;
                    }
                    string[] array = new string[1];
                    array[0] = playlist[next];
                    OpenFiles(array);
                }
                else
                {
                    string directoryName = global::System.IO.Path.GetDirectoryName(source);
                    string extension = global::System.IO.Path.GetExtension(source);
                    string[] files = global::System.IO.Directory.GetFiles(directoryName + "\\", "*" + extension, global::System.IO.SearchOption.TopDirectoryOnly);
                    string[] array2 = new string[1];
                    for (int i = 0; i < files.Length; i++)
                    {
                        if (global::System.IO.Path.GetFileName(files[i]) == global::System.IO.Path.GetFileName(source))
                        {
                            // In the folder fallback the order is whatever Directory.GetFiles
                            // returned. The last file wraps to the first, and a folder with one
                            // matching file reopens that file.
                            array2[0] = ((i != files.Length - 1) ? files[i + 1] : files[0]);
                            OpenFiles(array2);
                            return;
                        }
                    }
                }
            }
        }
        public void PreMovie()
        {
            string source = current_source;
            if (!string.IsNullOrEmpty(source))
            {
                if (!global::System.IO.File.Exists(source))
                {
                    return;
                }
                int index = PlayListController.ContainFile(playlist, source);
                if (index > -1)
                {
                    int previous = index - 1;
                    // The first entry wraps to the last. For example, with 4 entries, index 0
                    // moves to 3.
                    if (index == 0)
                    {
                        previous = playlist.Count - 1;
                    }
                    string[] array = new string[1];
                    array[0] = playlist[previous];
                    OpenFiles(array);
                }
                else
                {
                    string directoryName = global::System.IO.Path.GetDirectoryName(source);
                    string extension = global::System.IO.Path.GetExtension(source);
                    string[] files = global::System.IO.Directory.GetFiles(directoryName + "\\", "*" + extension, global::System.IO.SearchOption.TopDirectoryOnly);
                    string[] array2 = new string[1];
                    for (int i = 0; i < files.Length; i++)
                    {
                        if (global::System.IO.Path.GetFileName(files[i]) == global::System.IO.Path.GetFileName(source))
                        {
                            // The first file in the folder listing wraps to the last one.
                            array2[0] = ((i != 0) ? files[i - 1] : files[files.Length - 1]);
                            OpenFiles(array2);
                            return;
                        }
                    }
                }
            }
        }
        private void menu_playStep_Click(object sender, RoutedEventArgs e)
        {
            // In random mode both the step and back commands pick a random file instead of moving
            // in order.
            if (status.IsRandom)
            {
                RandomMovie();
            }
            else
            {
                NextMovie();
            }
        }
        private void menu_playBack_Click(object sender, RoutedEventArgs e)
        {
            if (status.IsRandom)
            {
                RandomMovie();
            }
            else
            {
                PreMovie();
            }
        }
        private void menu_saveComment_Click(object sender, RoutedEventArgs e)
        {
            SaveComment();
        }
        private void dataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // The selection is cleared before the grid re-sorts its rows.
            dataGrid.SelectedIndex = -1;
        }
        private void dataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
        }
        private void Window_DragEnter(object sender, DragEventArgs e)
        {
            // Every drop effect is offered, so any dragged data can be released on the window.
            // Window_Drop then ignores anything that is not a file list.
            e.Effects = global::System.Windows.DragDropEffects.All;
        }
        private void Window_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(global::System.Windows.DataFormats.FileDrop))
            {
                // All dropped paths go to OpenFiles in one call.
                string[] files = (string[])e.Data.GetData(global::System.Windows.DataFormats.FileDrop);
                OpenFiles(files);
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            getPlayerMode();
            ApplySavedLayout();
            // dpiRatio must be computed before the OverlayWindow below is built, because that
            // window receives it.
            dpiRatio = CalcWPFDisplayRatio(this);
            DataGridInit_OrgSetting(true);
            LoadNGSettings();
            if (status.IsChkNew)
            {
                timer_updateCheck.Start();
            }
            switch (player.playerType)
            {
                case 1:
                case 2:
                    // For player types 1 and 2, grid_skin is taken out of grid_left and handed to
                    // an OverlayWindow. The overlay's mouse, key and drop events are routed to
                    // this window's handlers, so input on the overlay acts as it would on the
                    // window.
                    grid_left.Children.Remove(grid_skin);
                    ow = new OverlayWindow(grid_left, grid_skin, dpiRatio);
                    ow.MouseWheel += Window_MouseWheel;
                    ow.DragEnter += Window_DragEnter;
                    ow.Drop += Window_Drop;
                    ow.MouseDown += Window_MouseDown;
                    ow.MouseDoubleClick += Window_PreviewMouseDoubleClick;
                    ow.KeyDown += Window_KeyDown;
                    ow.KeyUp += Window_KeyUp;
                    ow.PreviewKeyUp += Window_PreviewKeyUp;
                    break;
                case 0:
                    break;
            }
            if (!status.IsOpenComm)
            {
                ChangeCommentListView(true);
            }
            // The first-open flag is cleared after the startup comment view choice, so this
            // startup branch is not repeated.
            status.IsFirstCommWindow = false;
            grid_bottom.Visibility = global::System.Windows.Visibility.Visible;
            // The window is marked ready only after the layout, grid, NG settings and overlay are
            // in place.
            IsWindowReady = true;
            if (status.telop_mode == 4)
            {
                SetupCommentCanvas();
            }
            // The playlist controller is created first, because both the saved folder list and the
            // last playlist load through it.
            playCtrl = new PlayListController(App_Dir);
            playlistFolder = playCtrl.LoadFolders(App_Dir);
            if (status.loadPlaylist)
            {
                playlist = playCtrl.LoadLastList(App_Dir);
            }
            // With two or more saved folders, each folder becomes its own submenu item. Otherwise
            // the menu item itself opens the single playlist through plylst_Top_Click.
            if (playlistFolder.Count >= 2)
            {
                foreach (string text in playlistFolder)
                {
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        continue;
                    }
                    // Appending a separator makes GetDirectoryName return the folder path itself,
                    // and the last segment becomes the menu label. For example, "C:\lists\anime"
                    // becomes "anime". A folder named "my.list" shows as "my" because the
                    // extension step drops the part after the last dot.
                    string text2 = global::System.IO.Path.GetFileNameWithoutExtension(global::System.IO.Path.GetDirectoryName(text + "\\"));
                    if (string.IsNullOrWhiteSpace(text2))
                    {
                        continue;
                    }
                    global::System.Windows.Controls.MenuItem menuItem = new global::System.Windows.Controls.MenuItem();
                    menuItem.Header = text2;
                    // The foreground is copied from menu_sizeS so the added items match the
                    // existing menu text.
                    menuItem.Foreground = menu_sizeS.Foreground;
                    menuItem.Click += plylst_Folders_Click;
                    menu_playlistOpen.Items.Add(menuItem);
                }
            }
            else
            {
                menu_playlistOpen.Click += plylst_Top_Click;
            }
            advPres = new AdvShiftPreset(advPresetPath);
            // Element 0 of the command-line arguments is the program itself. The remaining
            // arguments, if any, are opened together as files.
            string[] commandLineArgs = global::System.Environment.GetCommandLineArgs();
            if (commandLineArgs.Length > 1)
            {
                string[] array = new string[commandLineArgs.Length - 1];
                for (int i = 1; i < commandLineArgs.Length; i++)
                {
                    array[i - 1] = commandLineArgs[i];
                }
                OpenFiles(array);
            }
        }
        private void menu_copyComm_Click(object sender, RoutedEventArgs e)
        {
            // Each copy command puts one field of the selected row on the clipboard. Nothing
            // happens when no row is selected or that field is null.
            CommentData data = GetSelectedComment();
            if (data != null && data.comment != null)
            {
                global::System.Windows.Clipboard.SetText(data.comment);
            }
        }
        private void menu_copyID_Click(object sender, RoutedEventArgs e)
        {
            CommentData data = GetSelectedComment();
            if (data != null && data.id != null)
            {
                global::System.Windows.Clipboard.SetText(data.id);
            }
        }
        private void menu_copyOpt_Click(object sender, RoutedEventArgs e)
        {
            CommentData data = GetSelectedComment();
            if (data != null && data.command != null)
            {
                global::System.Windows.Clipboard.SetText(data.command);
            }
        }
        private CommentData GetSelectedComment()
        {
            global::System.Windows.Controls.DataGrid grid = dataGrid;
            int selectedIndex = grid.SelectedIndex;
            // A SelectedIndex of -1 means no selection. Indices past the end of cd are also
            // rejected, so the cast below only runs for a row that is backed by data.
            if (selectedIndex == -1 || selectedIndex > cd.Count - 1)
            {
                return null;
            }
            // The cell info wraps the selected row's item, so Item is the CommentData bound to
            // that row.
            return (CommentData)new global::System.Windows.Controls.DataGridCellInfo(grid.SelectedItem, dataGridColumn1).Item;
        }
        private void menu_JumpComm_Click(object sender, RoutedEventArgs e)
        {
            JumpToSelectedComment();
        }
        private void menu_addBookComm_Click(object sender, RoutedEventArgs e)
        {
            global::System.Windows.Controls.DataGrid grid = dataGrid;
            int selectedIndex = grid.SelectedIndex;
            if (selectedIndex == -1 || selectedIndex > cd.Count - 1)
            {
                return;
            }
            CommentData commentData = (CommentData)new global::System.Windows.Controls.DataGridCellInfo(grid.SelectedItem, dataGridColumn1).Item;
            // The bookmark goes at the comment's shifted media position, not at its raw time.
            global::System.TimeSpan targetVpos = GetTargetVpos(commentData.time);
            string name = "";
            // Long comments are cut to status.bookName2 characters and end with an ellipsis
            // instead of a closing bracket. For example, with a limit of 5, "abcdefgh" becomes
            // "「abcde…".
            if (commentData.comment.Length > status.bookName2)
            {
                name = "「" + commentData.comment.Substring(0, status.bookName2) + "…";
            }
            else
            {
                name = "「" + commentData.comment + "」";
            }
            addBookMark(targetVpos, name);
            // With saveShift on, bookmarks belong to the saved state, so an autosave follows right
            // away.
            if (status.saveShift)
            {
                AutoSave();
            }
        }
        public global::System.TimeSpan GetTargetVpos(global::System.TimeSpan ts)
        {
            int total = 0;
            // The scan runs from the end and stops at the first advShifts entry whose Position is
            // at or before ts. That entry's cumulative total is then used.
            for (int i = advShifts.Count - 1; i >= 0; i--)
            {
                if (ts >= advShifts[i].Position)
                {
                    total = GetTotalAdvShift(i);
                    break;
                }
            }
            // The result is the original time plus the advanced total and shift_time, both in
            // whole seconds. For example, ts 1:00 with a total of 10 and shift_time 2 gives 1:12.
            // When no entry matches, only shift_time is added.
            return ts + new global::System.TimeSpan(0, 0, total + shift_time);
        }
        public global::System.TimeSpan GetTotalTs(global::System.TimeSpan ts)
        {
            int total = 0;
            for (int i = advShifts.Count - 1; i >= 0; i--)
            {
                if (ts >= advShifts[i].Position)
                {
                    total = GetTotalAdvShift(i);
                    break;
                }
            }
            // This uses the same lookup as GetTargetVpos but returns only the offset, without ts.
            return new global::System.TimeSpan(0, 0, total + shift_time);
        }
        private void JumpToSelectedComment()
        {
            global::System.Windows.Controls.DataGrid grid = dataGrid;
            int selectedIndex = grid.SelectedIndex;
            if (selectedIndex == -1 || selectedIndex > cd.Count - 1)
            {
                return;
            }
            // A jump is possible only once the media reports a known duration.
            if (!player.NaturalDuration.HasTimeSpan)
            {
                return;
            }
            CommentData commentData = (CommentData)new global::System.Windows.Controls.DataGridCellInfo(grid.SelectedItem, dataGridColumn1).Item;
            global::System.TimeSpan targetVpos = GetTargetVpos(commentData.time);
            // Targets beyond the end of the media are ignored instead of clamped.
            if (targetVpos > player.NaturalDuration.TimeSpan)
            {
                return;
            }
            // The jump lands 100 ms early so the comment is about to appear, with a floor of 0.
            // For example, a target of 50 ms gives -50, which becomes 0.
            long milliseconds = (long)targetVpos.TotalMilliseconds - 100L;
            if (milliseconds < 0L)
            {
                milliseconds = 0L;
            }
            global::System.TimeSpan ts = new global::System.TimeSpan(0, 0, 0, 0, (int)milliseconds);
            JumpPos(ts);
        }
        private void menu_NGID_Click(object sender, RoutedEventArgs e)
        {
            CommentData data = GetSelectedComment();
            if (data != null)
            {
                // The selected row's id is passed to AddNG as is.
                AddNG(data.id);
            }
        }
        private void menu_AutoScroll_Click(object sender, RoutedEventArgs e)
        {
            if (status.IsAutoScroll)
            {
                // Turning auto-scroll off gives sorting back to the user.
                status.IsAutoScroll = false;
                dataGrid.CanUserSortColumns = true;
                return;
            }
            global::System.Windows.Controls.DataGrid grid = dataGrid;
            // Turning auto-scroll on clears the selection and locks sorting. It then sets
            // DataContext to null and back to cd, so the bindings refresh even though cd is the
            // same object.
            grid.SelectedIndex = -1;
            grid.CanUserSortColumns = false;
            DataContext = null;
            DataContext = cd;
            status.IsAutoScroll = true;
        }
        /// <summary>
        /// telop_mode 0 follows the player's alignment. Modes 2 and 3 fix it to the top or bottom.
        /// Other modes leave activeCanvas unchanged.
        /// </summary>
        private void UpdateMediaPos()
        {
            // telop_mediaPos values 0, 1 and 2 map to Center, Top and Bottom, and other values
            // leave the player's alignment as it is. This runs before the telop switch, so mode 0
            // copies the newly set value.
            int telop_mediaPos = status.telop_mediaPos;
            switch (telop_mediaPos)
            {
                case 0:
                    player.VerticalAlignment = global::System.Windows.VerticalAlignment.Center;
                    break;
                case 1:
                    player.VerticalAlignment = global::System.Windows.VerticalAlignment.Top;
                    break;
                case 2:
                    player.VerticalAlignment = global::System.Windows.VerticalAlignment.Bottom;
                    break;
            }
            int telop_mode = status.telop_mode;
            switch (telop_mode)
            {
                case 0:
                    activeCanvas.VerticalAlignment = player.VerticalAlignment;
                    break;
                case 2:
                    activeCanvas.VerticalAlignment = global::System.Windows.VerticalAlignment.Top;
                    break;
                case 3:
                    activeCanvas.VerticalAlignment = global::System.Windows.VerticalAlignment.Bottom;
                    break;
            }
        }
        private void menu_mediaMidPos_Click(object sender, RoutedEventArgs e)
        {
            // The chosen position is stored first, then UpdateMediaPos applies it to the player
            // and the comment canvas.
            status.telop_mediaPos = 0;
            // Changing the media position also resets the transComment offset to 0,0.
            transComment.X = 0.0;
            transComment.Y = 0.0;
            UpdateMediaPos();
        }
        private void menu_mediaTopPos_Click(object sender, RoutedEventArgs e)
        {
            status.telop_mediaPos = 1;
            transComment.X = 0.0;
            transComment.Y = 0.0;
            UpdateMediaPos();
        }
        private void menu_mediaUnderPos_Click(object sender, RoutedEventArgs e)
        {
            status.telop_mediaPos = 2;
            transComment.X = 0.0;
            transComment.Y = 0.0;
            UpdateMediaPos();
        }
        private void menu_vposRight_Click(object sender, RoutedEventArgs e)
        {
            status.vposRight = true;
            // The flag keeps the choice, and the shared colRight or colLeft style applies it to
            // the time column right away.
            dataGridColumn1.ElementStyle = colRight;
        }
        private void menu_vposLeft_Click(object sender, RoutedEventArgs e)
        {
            status.vposRight = false;
            dataGridColumn1.ElementStyle = colLeft;
        }
        private void menu_dateRight_Click(object sender, RoutedEventArgs e)
        {
            status.dateRight = true;
            // Same as the time column, applied to dataGridColumn6.
            dataGridColumn6.ElementStyle = colRight;
        }
        private void menu_dateLeft_Click(object sender, RoutedEventArgs e)
        {
            status.dateRight = false;
            dataGridColumn6.ElementStyle = colLeft;
        }
        private void ListSearch(int startIndex, bool focusSearchBox = false)
        {
            // The search bar is disabled while the search runs and is re-enabled on every exit
            // path.
            dock_sort.IsEnabled = false;
            string text = tb_sortList.Text;
            if (string.IsNullOrEmpty(text) || cd == null || cd.Count == 0)
            {
                dock_sort.IsEnabled = true;
                return;
            }
            global::System.Windows.Controls.DataGrid grid = this.dataGrid;
            // An out-of-range start restarts the search from the first row.
            if (startIndex >= cd.Count || startIndex < 0)
            {
                startIndex = 0;
            }
            string s = "";
            bool found = false;
            // The first pass searches from startIndex to the end, and the second pass wraps from
            // row 0 up to startIndex. Each row is checked at most once. For example, with 5 rows,
            // a start of 3 and a match only at row 1, rows 3 and 4 fail and row 1 is selected in
            // the second pass.
            for (int num = startIndex; num < grid.Items.Count; num++)
            {
                global::System.Windows.Controls.DataGridCellInfo dataGridCellInfo = new global::System.Windows.Controls.DataGridCellInfo(grid.Items[num], grid.Columns[0]);
                // The radio buttons pick the field to search: comment, id, or otherwise command.
                // Matching is a case-sensitive substring test, and null fields are skipped.
                if (radio_sortComm.IsChecked.Value)
                {
                    s = ((CommentData)dataGridCellInfo.Item).comment;
                }
                else if (radio_sortID.IsChecked.Value)
                {
                    s = ((CommentData)dataGridCellInfo.Item).id;
                }
                else
                {
                    s = ((CommentData)dataGridCellInfo.Item).command;
                }
                if (s != null && s.Contains(text))
                {
                    grid.Focus();
                    grid.SelectedIndex = num;
                    this.dataGrid.ScrollIntoView(this.dataGrid.Items[num]);
                    // The bar is enabled before the focus moves, because a disabled text box
                    // cannot take keyboard focus. Typing can then go on in the search box after
                    // the grid has moved to the match.
                    if (focusSearchBox)
                    {
                        dock_sort.IsEnabled = true;
                        global::System.Windows.Input.Keyboard.Focus(tb_sortList);
                    }
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                for (int num2 = 0; num2 < startIndex; num2++)
                {
                    global::System.Windows.Controls.DataGridCellInfo dataGridCellInfo = new global::System.Windows.Controls.DataGridCellInfo(grid.Items[num2], grid.Columns[0]);
                    if (radio_sortComm.IsChecked.Value)
                    {
                        s = ((CommentData)dataGridCellInfo.Item).comment;
                    }
                    else if (radio_sortID.IsChecked.Value)
                    {
                        s = ((CommentData)dataGridCellInfo.Item).id;
                    }
                    else
                    {
                        s = ((CommentData)dataGridCellInfo.Item).command;
                    }
                    if (s == null || !s.Contains(text))
                    {
                        continue;
                    }
                    grid.Focus();
                    grid.SelectedIndex = num2;
                    this.dataGrid.ScrollIntoView(this.dataGrid.Items[num2]);
                    if (focusSearchBox)
                    {
                        dock_sort.IsEnabled = true;
                        global::System.Windows.Input.Keyboard.Focus(tb_sortList);
                    }
                    break;
                }
            }
            dock_sort.IsEnabled = true;
        }
        private void menu_viewSort_Click(object sender, RoutedEventArgs e)
        {
            status.viewSort = !status.viewSort;
            // The view flag is stored and ToVisibility turns it into the search bar's visibility.
            dock_sort.Visibility = ToVisibility(status.viewSort);
        }
    }
}

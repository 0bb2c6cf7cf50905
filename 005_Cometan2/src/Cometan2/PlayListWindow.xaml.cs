/*
 * Manages a folder of XML playlists in a two-grid window: the left grid lists every .xml file in
 * the play folder as a ListList row, and the right grid shows the entries of the selected row's
 * PlayList. Edits such as adding, inserting, moving, toggling or removing entries change the
 * in-memory PlayList and mark the row through isEdit_, and nothing reaches disk until the update
 * button or save-all writes the XML back. Most edits end in refreshList, which rebuilds the row
 * list and re-selects the current row so the entry grid is redrawn from the selected playlist.
 * Window size, position and column width are read from and written back to the parent's status
 * object when the window loads and closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;
using Microsoft.VisualBasic.FileIO;
using Microsoft.Win32;

namespace Cometan2
{
    public partial class PlayListWindow : Window
    {
        /// <summary>
        /// Extension used both to find playlist files in the folder and to build new file names;
        /// dropped files with this extension are never added as entries.
        /// </summary>
        const string EXT_XML_ = ".xml";
        MainWindow main; //親ウィンドウ

        /// <summary>
        /// Row of the list grid currently selected; set by the selection handler and cleared when
        /// the folder changes. selectedList_ holds the same PlayList object as this row's playlist,
        /// so edits made through either are seen by both.
        /// </summary>
        ListList selectedListCdc_;
        PlayList selectedList_;
        public String playFolder;
        public string newfilename;

        //処理用フラグ
        bool anyEdit_;
        /// <summary>
        /// Backing field for isEdit_; anyEdit_ is set whenever this turns true and is cleared only
        /// after a save-all.
        /// </summary>
        bool saveEdit_;
        /// <summary>
        /// Tick counter for the fade of the update notice; reset to 0 by updateMessage.
        /// </summary>
        int update_count_;

        /// <summary>
        /// Rows bound to dg_list. loadList replaces it wholesale, and refreshList rebuilds it in
        /// the grid's display order.
        /// </summary>
        List<ListList> dataGridText_;


        /// <summary>
        /// Edit flag for the selected list. Setting it drives the update button and, when true,
        /// enables save-all; the value is also copied onto the selected row so that save-all and
        /// the closing check can find every unsaved list, not only the selected one.
        /// </summary>
        bool isEdit_
        { get { return saveEdit_; }
            set
            {
                this.saveEdit_ = value;

                if (value == true)
                {
                    menu_allSave.IsEnabled = true;

                    this.anyEdit_ = true;
                }
                btn_update.IsEnabled = saveEdit_;

                if (selectedListCdc_ != null)
                {
                    selectedListCdc_.filepath = selectedListCdc_.filepath;
                    selectedListCdc_.playlist = selectedListCdc_.playlist;
                    selectedListCdc_.isEdit = saveEdit_;
                }
            }
        }

        System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
        public PlayListWindow(MainWindow m, string folder)
        {
            InitializeComponent();
            main = m;
            playFolder = folder + "\\";

            // 50 ms per tick; Timer_Tick keeps the notice fully visible for the first five ticks
            // and then fades it.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            timer.Tick += new EventHandler(Timer_Tick);

        }
        /// <summary>
        /// 「更新した」の画像の透過度調整
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {

            // Counts 5 to 14 each take 0.1 off the opacity, ten steps from 1.0 to about 0; at
            // count 14 the timer also stops and the notice is hidden, about 750 ms after
            // updateMessage.
            if (this.update_count_ > 4)
            {
                grid_update.Opacity -= 0.1;
            }
            if (this.update_count_ > 13)
            {
                timer.Stop();
                grid_update.Visibility = Visibility.Hidden;
            }
            this.update_count_++;
        }
        private void updateMessage()
        {
            // Restarting from full opacity and count 0 lets a second save during a running fade
            // start the fade over.
            grid_update.Opacity = 1;
            grid_update.Visibility = Visibility.Visible;
            this.update_count_ = 0;
            this.timer.Start();
        }



        private void PlayListWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // テスト用？気になったので追加
            // 謎だが追加したら位置とサイズ反映してくれた。
            if (main.status.playSize.Width != 0 || main.status.playSize.Height != 0)
            {
                this.Width = main.status.playSize.Width;
                this.Height = main.status.playSize.Height;
            }
            else
            {
                this.Width = 1080;
                this.Height = 700;
            }
            if (main.status.playListWith != 0)
            {
                // The saved left-column width comes from PlayListWindow_Closed; 0 leaves the XAML
                // width in place.
                grid_main.ColumnDefinitions[0].Width = new GridLength(main.status.playListWith, GridUnitType.Pixel);
            }
            this.Left = main.status.playPos.X;
            this.Top = main.status.playPos.Y;
            // Runs after the saved position and size are applied, because its bounds checks use
            // this.Width and this.Height.
            this.checkScreen();

            this.loadList();
        }

        private void checkScreen()
        {
            // 画面外に出ている場合は画面内に戻す
            System.Windows.Forms.Screen[] ldata = System.Windows.Forms.Screen.AllScreens;
            if (ldata.Length == 0) return;

            // The range starts at 0,0 and the first screen's size and is widened by the other
            // screens' edges, so screens to the left of or above the origin give negative
            // minimums.
            double MinHeight = 0, MinWidth = 0,
                MaxHeight = ldata[0].Bounds.Height, MaxWidth = ldata[0].Bounds.Width;

            foreach (var t in ldata)
            {
                if (MinWidth > t.Bounds.Left) MinWidth = t.Bounds.Left;
                else if (MaxWidth < t.Bounds.Left + t.Bounds.Width) MaxWidth = t.Bounds.Left + t.Bounds.Width;
                if (MinHeight > t.Bounds.Top) MinHeight = t.Bounds.Top;
                else if (MaxHeight < t.Bounds.Top + t.Bounds.Height) MaxHeight = t.Bounds.Top + t.Bounds.Height;
            }

            // A window lying wholly left of or above the range is moved to its edge; one whose
            // top-left corner lies past the right or bottom edge is moved so its far side lines up
            // with that edge.
            if (Left <= MinWidth - this.Width) Left = MinWidth;
            if (Left >= MaxWidth) Left = MaxWidth - this.Width;
            if (Top <= MinHeight - this.Height) Top = MinHeight;
            if (Top >= MaxHeight) Top = MaxHeight - this.Height;
        }

        /// <summary>
        /// ☆フォルダを変更して再読み込み、再描画。
        /// </summary>
        public void ReOpenFolder(string dir)
        {
            // Clears the selected list and its entries before reloading, so nothing points at
            // playlists from the old folder, and turns the update button off with them.
            playFolder = dir + "\\";
            selectedListCdc_ = null;
            selectedList_ = null;
            this.isEdit_ = false;
            dg_playlist.DataContext = null;

            this.loadList();
        }
        // 会話リストを開く。
        private void loadList()
        {
            dg_list.DataContext = null;

            // Only the top level of the folder is read; Directory.GetFiles throws if the folder
            // does not exist.
            string[] filelist = System.IO.Directory.GetFiles(this.playFolder, "*" + EXT_XML_, System.IO.SearchOption.TopDirectoryOnly);

            //デフォはリストCDCを使いたい…が、表示する時に ListListへ変換しなければならない。
            this.dataGridText_ = new List<ListList>();

            foreach (string file in filelist)
            {
                ListList d = new ListList();
                d.filepath = file;
                DateTime updateTime = System.IO.File.GetLastWriteTime(file);
                // The date column shows the file's last write time as a two-digit year, month and
                // day.
                d.date = updateTime.ToString("yy/MM/dd");
                d.playlist = PlayListController.ReadPlayList(file);
                d.isEdit = false;
                this.dataGridText_.Add(d);
            }
            this.dg_list.DataContext = this.dataGridText_;
        }


        // 新規リスト
        private void newListBtn_Click(object sender, RoutedEventArgs e)
        {
            // The new file is written into playFolder, so a missing folder stops here before any
            // write.
            if (Directory.Exists(this.playFolder) == false)
            {
                MessageBox.Show("プレイリストフォルダが見つかりません");
                return;
            }

            // 新リストのファイルプロパティを作成
            string newName = this.checkSameName("新規プレイリスト");
            string filename = playFolder + newName + EXT_XML_;

            // まず新規リスト作成
            FileEdit.WriteText(filename, PlayListController.ToStringXml(PlayListController.NewPlayList()), 0, null, null, false);

            ListList list = new ListList();
            list.filepath = filename;
            DateTime updateTime = System.IO.File.GetLastWriteTime(filename);
            list.date = updateTime.ToString("yy/MM/dd");
            list.playlist = PlayListController.ReadPlayList(filename);
            list.isEdit = false;
            this.dataGridText_.Add(list);
            this.refreshList(false);
            // The appended row is last after refreshList, and selecting it shows its (empty) entry
            // list.
            this.dg_list.SelectedIndex = this.dg_list.Items.Count - 1;
        }
        // リスト名をセットする
        //   同名のリストがある場合は番号を付ける
        private string checkSameName(string str)
        {
            string[] ldata = System.IO.Directory.GetFiles(playFolder, "*" + EXT_XML_, System.IO.SearchOption.TopDirectoryOnly);
            List<string> listName = new List<string>();

            foreach (string file in ldata)
            {
                listName.Add(System.IO.Path.GetFileNameWithoutExtension(file));
            }


            string playListName = str;
            // With files "A" and "A (1)" in the folder, the loop tries "A" and "A (1)", both
            // taken, and returns "A (2)"; the count restarts from the base name each time, so
            // names already carrying a suffix get a second one.
            for (int i = 1; listName.Contains(playListName); i++)
            {
                playListName = str + " (" + i + ")";
            }

            return playListName;
        }

        private void menu_listContext_Opened(object sender, RoutedEventArgs e)
        {
            // メニューコピー表示設定
            this.menu_listCopy.IsEnabled = false;
            this.menu_listRename.IsEnabled = false;
            this.menu_listDel.IsEnabled = false;
            this.menu_listCopy.Foreground = new SolidColorBrush(Colors.LightGray);
            this.menu_listRename.Foreground = this.menu_listCopy.Foreground;
            this.menu_listDel.Foreground = this.menu_listCopy.Foreground;
            DataGrid dg = this.dg_list;

            // Copy and rename act on one row, so they are enabled only for a single selection;
            // delete works on any non-empty selection. menu_sep's foreground serves as the enabled
            // text colour and light grey as the disabled one.
            if (dg.SelectedIndex > (-1))
            {
                if (dg.SelectedItems.Count == 1)
                {
                    this.menu_listCopy.IsEnabled = true;
                    this.menu_listRename.IsEnabled = true;
                    this.menu_listCopy.Foreground = this.menu_sep.Foreground;
                    this.menu_listRename.Foreground = this.menu_sep.Foreground;
                }
                this.menu_listDel.IsEnabled = true;
                this.menu_listDel.Foreground = this.menu_sep.Foreground;
            }
        }
        private void menu_playListContext_Opened(object sender, RoutedEventArgs e)
        {
            // メニュー 保存表示設定
            this.menu_play.IsEnabled = false;
            this.menu_openDir.IsEnabled = false;
            this.menu_useon.IsEnabled = false;
            this.menu_useoff.IsEnabled = false;
            this.menu_delFile.IsEnabled = false;
            this.menu_InsertFile.IsEnabled = false;

            this.menu_play.Foreground = new SolidColorBrush(Colors.LightGray);
            this.menu_openDir.Foreground = this.menu_play.Foreground;
            this.menu_useon.Foreground = this.menu_play.Foreground;
            this.menu_useoff.Foreground = this.menu_play.Foreground;
            this.menu_delFile.Foreground = this.menu_play.Foreground;
            this.menu_InsertFile.Foreground = this.menu_play.Foreground;

            DataGrid dg = this.dg_playlist;
            // Play and open-folder need exactly one entry; removing, toggling and inserting accept
            // several.
            if (dg.SelectedIndex > (-1))
            {
                if (dg.SelectedItems.Count == 1)
                {
                    this.menu_play.IsEnabled = true;
                    this.menu_play.Foreground = this.menu_sep.Foreground;
                    this.menu_openDir.IsEnabled = true;
                    this.menu_openDir.Foreground = this.menu_sep.Foreground;
                }
                this.menu_delFile.IsEnabled = true;
                this.menu_useon.IsEnabled = true;
                this.menu_useoff.IsEnabled = true;
                this.menu_InsertFile.IsEnabled = true;
                this.menu_delFile.Foreground = this.menu_sep.Foreground;
                this.menu_useon.Foreground = this.menu_sep.Foreground;
                this.menu_useoff.Foreground = this.menu_sep.Foreground;
                this.menu_InsertFile.Foreground = this.menu_sep.Foreground;

            }
        }

        // リスト複製
        private void copylist_Click(object sender, RoutedEventArgs e)
        {
            this.copyList();
        }
        private void copyList()
        {
            DataGrid dg = this.dg_list;

            int index = dg.SelectedIndex;
            if (index < 0) return;

            object item = dg.Items[index];
            DataGridColumn column = dg.Columns[0];
            DataGridCellInfo cellInfo = new DataGridCellInfo(item, column);
            ListList sel_list = (ListList)cellInfo.Item;
            string filepath = sel_list.filepath;

            // リスト複製 (リスト名は被らないようにする - 参照 : newListBtn_Click(object sender, RoutedEventArgs e))
            string copyName = this.checkSameName(System.IO.Path.GetFileNameWithoutExtension(filepath));
            string text = "";
            // 外部で消された場合は 複製できない
            if (System.IO.File.Exists(filepath))
            {
                // The copy is made from the file on disk, not from unsaved edits in memory. Its
                // row reads its own playlist object back from the copied file.
                text = System.IO.File.ReadAllText(filepath);
            }
            else return;
            string filename = playFolder + copyName + EXT_XML_;
            FileEdit.WriteText(filename, text, 0, null, null, false);

            ListList copied = new ListList();
            copied.filepath = filename;
            DateTime updateTime = System.IO.File.GetLastWriteTime(filename);
            copied.date = updateTime.ToString("yy/MM/dd");
            copied.playlist = PlayListController.ReadPlayList(filename);
            copied.isEdit = false;
            this.dataGridText_.Add(copied);
            // DataGridを再度読み込みする。末尾が複製したリストになっているはず。
            this.refreshList(false);
            // refreshList appends rows it has not seen to the end, so the copy is the last row
            // here.
            this.dg_list.SelectedIndex = this.dg_list.Items.Count - 1;
        }

        // リスト名変更
        private void renamelist_Click(object sender, RoutedEventArgs e)
        {
            this.renameList();
        }
        private void renameList()
        {
            DataGrid dg = this.dg_list;

            int index = dg.SelectedIndex;
            if (index < 0) return;

            object item = dg.Items[index];
            DataGridColumn column = dg.Columns[0];
            DataGridCellInfo cellInfo = new DataGridCellInfo(item, column);
            string filepath = ((ListList)cellInfo.Item).filepath;

            TextBoxWindow textBoxWindow = new TextBoxWindow(
                this,
                System.IO.Path.GetFileNameWithoutExtension(filepath),
                main.status.IsOSK,
                "名前の変更",
                false);
            // The dialog is modal; the new name is read from the public newfilename field once it
            // closes with a true result.
            textBoxWindow.ShowDialog();

            // TextBox Windowで DialogResult = true にした場合
            if (textBoxWindow.DialogResult == true)  // ×ボタンで閉じるとfalse
            {
                // The file is moved on disk before the row is updated, so an exception from
                // File.Move leaves the row pointing at the old path.
                System.IO.File.Move(filepath, playFolder + this.newfilename + EXT_XML_);

                // dataGridTextのリスト名を書き換える
                foreach (ListList d in this.dataGridText_)
                {
                    // Rows are matched by path, and only the path changes; the row keeps its
                    // playlist object and edit flag, so unsaved edits survive the rename.
                    if (d.filepath == filepath)
                    {
                        d.filepath = playFolder + this.newfilename + EXT_XML_;
                        break;
                    }
                }
                this.refreshList(false);
            }
        }


        // リスト削除
        private void deletelist_Click(object sender, RoutedEventArgs e)
        {
            // 参照 : https://msdn.microsoft.com/ja-jp/library/system.windows.controls.selectioncollection.aspx
            DataGrid ldg_list = this.dg_list;
            // Every selected row is handled, not just the current one.
            IList ldgc = ldg_list.SelectedItems;
            if (ldgc.Count == 0) { return; }

            // 選択したもの複数リスト全てのリストを削除
            foreach (var item in ldgc)
            {
                DataGridCellInfo cellInfo = new DataGridCellInfo(item, ldg_list.Columns[0]);
                string filepath = ((ListList)cellInfo.Item).filepath;

                // A row whose file is already gone from disk is skipped and stays in the list.
                if (System.IO.File.Exists(filepath) == false) continue;
                try
                {
                    // Files go to the recycle bin; a failed delete drops through to the catch and
                    // that row is kept.
                    FileSystem.DeleteFile(filepath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                    // リスト削除：dataGridTextから削除したリストを抜く
                    dataGridText_.Remove((ListList)cellInfo.Item);
                }
                catch
                {
                    continue;
                }
            }

            // dg_listの表示を更新(Xmlファイルはセーブしてない為行わない)
            this.refreshList(true);
        }


        // 選択した項目をリストから削除
        private void deleteFiles_Click(object sender, RoutedEventArgs e)
        {
            DataGrid ldg_index = this.dg_playlist;
            IList ldgc = ldg_index.SelectedItems;
            if (ldgc.Count == 0) { return; }

            foreach (var item in ldgc)
            {
                PlayInfo playInfo = (PlayInfo)new DataGridCellInfo(item, ldg_index.Columns[0]).Item;
                // Entries are removed from the in-memory list only; the file is rewritten only
                // when the list is saved.
                this.selectedList_.List.Remove(playInfo);
            }

            this.isEdit_ = true;

            // The list-grid refresh re-selects the current row, which rebinds the entry grid so
            // the removed entries disappear.
            this.refreshList(false);
        }

        // 項目のみ開く時も有効にする（use)
        private void useon_Click(object sender, RoutedEventArgs e)
        {
            DataGrid ldg_index = this.dg_playlist;
            IList ldgc = ldg_index.SelectedItems;
            if (ldgc.Count == 0) { return; }

            foreach (var item in ldgc)
            {
                PlayInfo playInfo = (PlayInfo)new DataGridCellInfo(item, ldg_index.Columns[0]).Item;
                // Entries already on are skipped, so the edit flag is raised only when at least
                // one entry really changes; useoff_Click follows the same rule.
                if (playInfo.use == true) continue;
                playInfo.use = true;
                this.isEdit_ = true;
            }
            this.refreshList(false);
        }

        // 項目のみ開く時は無効にする（unuse)
        private void useoff_Click(object sender, RoutedEventArgs e)
        {
            DataGrid ldg_index = this.dg_playlist;
            IList ldgc = ldg_index.SelectedItems;
            if (ldgc.Count == 0) { return; }

            foreach (var item in ldgc)
            {
                PlayInfo playInfo = (PlayInfo)new DataGridCellInfo(item, ldg_index.Columns[0]).Item;
                if (playInfo.use == false) continue;
                playInfo.use = false;
                this.isEdit_ = true;
            }
            this.refreshList(false);
        }


        // ファイルとして開く
        private void fileopen_Click(object sender, RoutedEventArgs e)
        {
            DataGrid ldg_index = this.dg_playlist;
            IList ldgc = ldg_index.SelectedItems;
            // Only a single selected entry is opened; its movie path is passed to the main window.
            if (ldgc.Count != 1) { return; }
            DataGridCellInfo cellInfo = new DataGridCellInfo(ldgc[0], ldg_index.Columns[0]);
            PlayInfo playInfo = (PlayInfo)cellInfo.Item;
            main.OpenFiles(new string[] { playInfo.movie });
        }

        // リストを選択
        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataGrid dg_list = this.dg_list;

            int index = dg_list.SelectedIndex;

            if (index >= 0)
            {
                object item = dg_list.Items[index];
                DataGridColumn column = dg_list.Columns[0];
                DataGridCellInfo cellInfo = new DataGridCellInfo(item, column);
                // The row and its playlist object are both kept, so later edits go to the same
                // PlayList that the row saves.
                this.selectedListCdc_ = (ListList)cellInfo.Item;
                this.selectedList_ = ((ListList)cellInfo.Item).playlist;
                this.checkList();
                this.btn_openList.IsEnabled = true;
            }
            else
            {
                this.btn_openList.IsEnabled = false;
                return;
            }

            // The window's edit flag is taken from the newly selected row, so the update button
            // reflects that list's own unsaved state.
            this.isEdit_ = this.selectedListCdc_.isEdit;


        }

        // 「このリストを開く」ボタンをクリックした時
        private void openListBtn_Click(object sender, RoutedEventArgs e)
        {
            DataGrid dg_list = this.dg_list;
            int index = dg_list.SelectedIndex;
            if (index < 0) { return; }

            // The names come from the in-memory playlist, so unsaved edits are played as well; the
            // file path is handed to the main window's play controller alongside them.
            List<string> list = PlayListController.ListNames(selectedList_, false);
            main.playlist = list;
            main.firstPlayList = true;
            main.playCtrl.last_Xml = selectedListCdc_.filepath;

            main.Focus();
        }


        // 選択中リストの項目を表示する
        private void checkList()
        {
            DataGrid dg_playlist = this.dg_playlist;
            dg_playlist.DataContext = null;
            // Column width is reset to fit the cells before the new entries are bound, so widths
            // from the previous list do not carry over.
            this.colWidth.Width = DataGridLength.SizeToCells;

            dg_playlist.DataContext = this.selectedList_.List;
        }

        // リスト一覧を再表示する（removed の時は削除済みのリストを除く）
        private void refreshList(bool removed = false)
        {
            DataGrid dg = this.dg_list;
            List<ListList> newList = new List<ListList>();
            int index = dg.SelectedIndex;

            // Rows keep the order currently shown in the grid; with removed true, rows no longer
            // in dataGridText_ are dropped, and rows present in dataGridText_ but not yet shown
            // are appended at the end.
            foreach (object item in dg.Items)
            {
                ListList list = (ListList)new DataGridCellInfo(item, dg.Columns[0]).Item;
                if (removed == false || this.dataGridText_.Contains(list))
                {
                    newList.Add(list);
                }
            }
            foreach (ListList list in this.dataGridText_)
            {
                if (newList.Contains(list) == false) newList.Add(list);
            }

            this.dataGridText_ = newList;
            dg.DataContext = null;
            dg.DataContext = this.dataGridText_;
            // Clearing the selection before restoring the old index makes the restore a real
            // selection change even when the index is unchanged, which re-runs
            // listView_SelectionChanged and rebinds the entry grid.
            dg.SelectedIndex = -1;
            dg.SelectedIndex = index;
        }


        private void upFileBtn_Click(object sender, RoutedEventArgs e)
        {
            DataGrid dg_playlist = this.dg_playlist;

            int index = dg_playlist.SelectedIndex;

            // The first entry (index 0) and an empty selection cannot move up.
            if (index < 1) { return; }

            dg_playlist.DataContext = null;
            // The entry above is rebuilt as a new PlayInfo carrying only its movie path and use
            // flag, then the two slots swap; with index 2, slot 1 receives entry 2 and slot 2
            // receives the rebuilt copy of old entry 1.
            PlayInfo pl = new PlayInfo(selectedList_.List[index - 1].movie);
            pl.use = selectedList_.List[index - 1].use;
            selectedList_.List[index - 1] = selectedList_.List[index];
            selectedList_.List[index] = pl;
            isEdit_ = true;

            this.refreshList(false);

            dg_playlist.SelectedIndex = index - 1;
        }
        private void downFileBtn_Click(object sender, RoutedEventArgs e)
        {
            DataGrid dg_playlist = this.dg_playlist;

            int index = dg_playlist.SelectedIndex;

            // The last entry cannot move down; a negative index means nothing is selected.
            if (index >= dg_playlist.Items.Count - 1 || index < 0) { return; }

            dg_playlist.DataContext = null;
            PlayInfo pl = new PlayInfo(selectedList_.List[index + 1].movie);
            pl.use = selectedList_.List[index + 1].use;
            selectedList_.List[index + 1] = selectedList_.List[index];
            selectedList_.List[index] = pl;
            isEdit_ = true;

            this.refreshList(false);

            // The selection follows the moved entry after refreshList has rebound the grid.
            dg_playlist.SelectedIndex = index + 1;
        }
        /// <summary>
        /// ☆ドラッグドロップ用。プレイリストにドラッグして追加する
        /// </summary>
        private void dg_playlist_drop(object sender, System.Windows.DragEventArgs e)
        {
            PlayList playlist = this.selectedList_;

            // Drops are ignored unless a list is selected, because the entries have to be added to
            // some PlayList.
            if (playlist == null) return;
            if (this.dg_list.SelectedIndex == -1)
            {
                return;
            }

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] dropfiles = (string[])e.Data.GetData(DataFormats.FileDrop);

                List<string> listName = PlayListController.ListNames(selectedList_, true);
                List<int> playNum = new List<int>();

                foreach (string s in dropfiles)
                {
                    // The extension compare is exact and case-sensitive; a file is added only when
                    // ContainFile returns -1 against the current entry names.
                    if (System.IO.Path.GetExtension(s) != EXT_XML_ &&
                        PlayListController.ContainFile(listName, s) == -1)
                    {
                        PlayInfo p = new PlayInfo(s);
                        selectedList_.List.Add(p);
                        // Positions of the new entries are recorded so those rows can be selected
                        // after the grid has been rebound.
                        playNum.Add(selectedList_.List.Count - 1);
                        this.isEdit_ = true;
                    }
                }

                this.refreshList(false);
                foreach (int select in playNum)
                {
                    dg_playlist.SelectedItem = dg_playlist.Items[select];
                }

            }
        }
        private void dg_playlist_dragEnter(object sender, System.Windows.DragEventArgs e)
        {
            // Any drag effect is accepted on entry; filtering happens only in dg_playlist_drop.
            e.Effects = DragDropEffects.All;
        }

        //ファイル挿入
        private void menu_InsertFile_Click(object sender, RoutedEventArgs e)
        {
            if (this.selectedList_ == null) return;

            DataGrid dg_playlist = this.dg_playlist;
            IList rows = dg_playlist.SelectedItems;

            //末尾の要素の行数を記し、それ+1の場所に挿入
            int index;
            int num = rows.Count;
            if (num == 0)
            {
                index = 0;
            }
            else
            {
                // New files go after the last item in SelectedItems, which follows the order of
                // selection rather than the row order; with the last selected row at 3, files are
                // inserted at 4, 5 and so on.
                index = dg_playlist.Items.IndexOf(rows[rows.Count - 1]) + 1;
            }

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "ファイルを追加";
            ofd.FileName = "";
            ofd.Filter = PlayListController.Filter_Init;
            ofd.Multiselect = true;

            if (ofd.ShowDialog() == true)
            {
                List<string> listName = PlayListController.ListNames(selectedList_, true);
                List<int> playNum = new List<int>();
                foreach (String file in ofd.FileNames)
                {
                    if (PlayListController.ContainFile(listName, file) == -1)
                    {
                        PlayInfo p = new PlayInfo(file);
                        // Each accepted file advances the index, so several files keep the order
                        // in which the dialog returned them.
                        selectedList_.List.Insert(index, p);
                        playNum.Add(index);
                        index += 1;
                        this.isEdit_ = true;
                    }
                }
                this.refreshList(false);
                foreach (int select in playNum)
                {
                    dg_playlist.SelectedItem = dg_playlist.Items[select];
                }
            }
        }

        // リストにファイル：追加ボタン
        private void addFilesBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.selectedList_ == null) return;

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "ファイルを追加";
            ofd.FileName = "";
            ofd.Filter = PlayListController.Filter_Init;
            ofd.Multiselect = true;

            if (ofd.ShowDialog() == true)
            {
                List<string> listname = PlayListController.ListNames(selectedList_, true);
                List<int> playNum = new List<int>();
                foreach (String file in ofd.FileNames)
                {
                    // Files already in the playlist are left out; the rest are appended to the end
                    // in dialog order.
                    if (PlayListController.ContainFile(listname, file) == -1)
                    {
                        PlayInfo p = new PlayInfo(file);
                        selectedList_.List.Add(p);
                        playNum.Add(selectedList_.List.Count - 1);
                        this.isEdit_ = true;
                    }
                }
                this.refreshList(false);
                foreach (int select in playNum)
                {
                    dg_playlist.SelectedItem = dg_playlist.Items[select];
                }
            }
        }

        // 現在再生ファイルをリストに追加
        private void addNowFileBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.selectedList_ == null) return;

            // A blank current source means nothing is playing, so there is nothing to add.
            if (string.IsNullOrWhiteSpace(main.current_source)) return;

            List<string> listname = PlayListController.ListNames(selectedList_, true);
            List<int> playNum = new List<int>();
            if (PlayListController.ContainFile(listname, main.current_source) == -1)
            {
                PlayInfo p = new PlayInfo(main.current_source);
                selectedList_.List.Add(p);
                playNum.Add(selectedList_.List.Count - 1);
                this.isEdit_ = true;
            }

            this.refreshList(false);
            foreach (int select in playNum)
            {
                dg_playlist.SelectedItem = dg_playlist.Items[select];
            }
        }


        //更新
        private void updateBtn_Click(object sender, RoutedEventArgs e)
        {
            // The update writes to the row's existing path only; if the file was removed outside
            // the program, the edits are kept in memory and the user is told.
            if (System.IO.File.Exists(selectedListCdc_.filepath) == false)
            {
                System.Windows.MessageBox.Show("プレイリストファイルがありません");
                return;
            }

            // Clearing the flag also clears the row's isEdit through the setter, so save-all and
            // the closing prompt no longer count this list.
            this.isEdit_ = false;

            String text = PlayListController.ToStringXml(PlayListController.PlayListToXml(selectedList_));
            FileEdit.WriteText(selectedListCdc_.filepath, text, 0, null, null, false);
            DateTime updateTime = DateTime.Now;
            // The date column is set from the clock, not read back from the file's write time as
            // loadList does.
            selectedListCdc_.date = updateTime.ToString("yy/MM/dd");
            this.refreshList(false);

            this.updateMessage();
        }

        // 全て保存
        private void allSaveBtn_Click(object sender, RoutedEventArgs e)
        {
            if (dataGridText_ == null)
            {
                this.anyEdit_ = false;
                menu_allSave.IsEnabled = false;
                return;
            }

            // Only rows flagged as edited are written; every saved row gets the same timestamp.
            menu_allSave.IsEnabled = false;

            DateTime updateTime = DateTime.Now;
            foreach (var data in dataGridText_)
            {
                if (data.isEdit)
                {
                    string text = PlayListController.ToStringXml(PlayListController.PlayListToXml(data.playlist));
                    data.isEdit = false;

                    FileEdit.WriteText(data.filepath, text, 0, null, null, false);

                    data.date = updateTime.ToString("yy/MM/dd");
                }
            }

            this.refreshList(false);
            // anyEdit_ is cleared here, but the window's own edit flag and update button are left
            // as they were.
            this.anyEdit_ = false;
            this.updateMessage();
        }
        /// <summary>
        /// チェックボックスをクリック
        /// </summary>
        private void checkbox_clicked(object sender, RoutedEventArgs e)
        {
            DataGrid dg_playlist = this.dg_playlist;

            // The entry changed is the clicked row's, which need not be the selected row.
            int index = this.selectedList_.List.IndexOf(((CheckBox)sender).DataContext as PlayInfo);

            if (index < 0) return;

            CheckBox checkBox = (CheckBox)sender;
            // IsChecked is cast straight to bool, so the checkbox is expected to hold only true or
            // false here.
            this.selectedList_.List[index].use = (bool)checkBox.IsChecked;
            this.isEdit_ = true;

            this.refreshList(false);
        }

        private void menu_addFolder_Click(object sender, RoutedEventArgs e)
        {
            if (this.selectedList_ == null) return;
            this.AddFolder_();
        }
        // フォルダを開く
        private void AddFolder_()
        {
            // A hidden Forms window serves as owner of the Forms folder dialog and is closed once
            // the dialog is done.
            System.Windows.Forms.Form f = new System.Windows.Forms.Form();
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                String folder = "";

                dialog.Description = "フォルダから開く";
                dialog.RootFolder = Environment.SpecialFolder.Desktop;
                dialog.ShowNewFolderButton = true;

                if (dialog.ShowDialog(f) == System.Windows.Forms.DialogResult.OK)
                {
                    folder = dialog.SelectedPath;
                    // Roots like "C:\" are three characters and already end with a separator, so
                    // only longer paths get one added.
                    if (folder.Length > 3) folder += "\\";

                    // Only the top level of the chosen folder is scanned; IsMovieFile and the
                    // duplicate check decide which files become entries.
                    string[] ldfile = System.IO.Directory.GetFiles(folder, "*", System.IO.SearchOption.TopDirectoryOnly);

                    List<string> listname = PlayListController.ListNames(selectedList_, true);
                    List<int> playNum = new List<int>();
                    foreach (string file in ldfile)
                    {
                        if (PlayListController.IsMovieFile(file) && PlayListController.ContainFile(listname, file) == -1)
                        {
                            PlayInfo p = new PlayInfo(file);
                            selectedList_.List.Add(p);
                            playNum.Add(selectedList_.List.Count - 1);
                            this.isEdit_ = true;
                        }
                    }

                    this.refreshList(false);
                    foreach (int s in playNum)
                    {
                        dg_playlist.SelectedItem = dg_playlist.Items[s];
                    }
                }
            }
            f.Close();
        }


        // リストが更新されたかで確認ダイアログを表示
        private void PlayListWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // リストが更新されたかの確認
            if (dataGridText_ != null)
            {
                // One prompt covers all unsaved lists: the loop stops at the first edited row,
                // Cancel keeps the window open, and OK closes it without saving.
                foreach (var data in dataGridText_)
                {
                    if (data.isEdit == true)
                    {
                        var result = MessageBox.Show("保存してないですがよろしいですか？", "", MessageBoxButton.OKCancel);
                        if (result == MessageBoxResult.Cancel)
                        {
                            e.Cancel = true;
                            return;
                        }
                        break;
                    }
                }
            }

            // Leaving the maximized state before closing means PlayListWindow_Closed stores the
            // normal window's size and position.
            if (this.WindowState == WindowState.Maximized)
                this.WindowState = WindowState.Normal;
        }

        // 位置とサイズを記憶する
        private void PlayListWindow_Closed(object sender, EventArgs e)
        {
            main.status.playPos.X = Left;
            main.status.playPos.Y = Top;
            main.status.playSize.Width = this.ActualWidth;
            main.status.playSize.Height = this.ActualHeight;
            // The left column's width is stored for PlayListWindow_Loaded to restore next time.
            main.status.playListWith = grid_main.ColumnDefinitions[0].ActualWidth;
        }

        private void menu_openDir_Click(object sender, RoutedEventArgs e)
        {
            DataGrid dg_playlist = this.dg_playlist;
            IList ldgc = dg_playlist.SelectedItems;

            if (ldgc.Count != 1) { return; }

            object item = ldgc[0];
            DataGridColumn column = dg_playlist.Columns[0];
            DataGridCellInfo cellInfo = new DataGridCellInfo(item, column);
            PlayInfo playInfo = (PlayInfo)cellInfo.Item;
            // The folder of a single selected entry is taken from its movie path, and nothing
            // happens if that folder no longer exists.
            string dirName = System.IO.Path.GetDirectoryName(playInfo.movie);

            if (Directory.Exists(dirName) == false) return;

            // Starting a process with a folder path hands it to the shell, which opens the folder
            // in the file browser.
            System.Diagnostics.Process.Start(dirName);



        }

}
}

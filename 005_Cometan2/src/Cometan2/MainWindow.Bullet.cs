/*
 * Turns XML comment nodes into entries of the shared list this.cd, shows due entries on screen
 * tick by tick, checks the main program and its plugins for updates, and scrolls the comment grid
 * to the playback position. AddCommentLIst fills cd under a lock. comment_invoke reads cd from
 * bulletStatus.next_com, passes each due entry to a Bulletin and moves the row and lane counters
 * kept in bulletStatus. When playback is earlier than next_com's entry, it rewinds through
 * ComentDataToJumpPoint instead. The static compare methods order entries by time.
 */
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Xml;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using RemoteObject;

namespace Cometan2
{
    /// <summary>
    ///     MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow
    {
        private static readonly Assembly m_asm = Assembly.GetEntryAssembly();

        /// <summary>
        /// Runs once per timer start, because it stops its own timer first. The cursor is hidden
        /// only while the mouse is over grid_media, and the position relative to grid_left is
        /// stored in cursorHidePoint.
        /// </summary>
        private void autoHideMouseCursorTimerTick(object sender, EventArgs e)
        {
            this.hodeTi.Stop();
            if (this.grid_media.IsMouseOver)
            {
                System.Windows.Input.Mouse.OverrideCursor = Cursors.None;
                this.cursorHidePoint = System.Windows.Input.Mouse.GetPosition(this.grid_left);
            }
        }

        private void remoteEventHandler(object sender, RemoteObject.RemoteEventArgs e)
        {
            // The remote event can arrive off the UI thread, so activating the window and opening
            // the passed files are marshalled through the Dispatcher.
            this.Dispatcher.Invoke(() =>
            {
                SingleInstanceApp.Helper.WindowActivate(this);
                this.OpenFiles(e.CommandArgs);

            });
        }

        /// <summary>レイヤ数を返します</summary>
        private int GetMaxRows()
        {
            return this.GetMaxCount();
        }

        private int GetMaxCount()
        {
            // The row count is the 1080-pixel height divided by the line height, rounded up. With
            // telop_size 24 the line height is (24 + 2) * 10.5 = 273, and 1080 / 273 = 3.96 gives
            // 4 rows.
            double height = (this.status.telop_size + 2d) * 10.5;
            return Convert.ToInt32(Math.Ceiling(1080 / height));
        }

        /// <summary>コメントをリストに追加します</summary>
        private void AddCommentLIst(System.Xml.XmlNode comment)
        {
            CommentData cd;
            string val;
            try
            {
                // If decoding throws, val becomes empty and the whitespace check below drops the
                // node entirely.
                val = WebUtility.HtmlDecode(comment.InnerText);
            }
            catch
            {
                val = "";
            }

            if (!string.IsNullOrWhiteSpace(val))
            {
                cd = new CommentData
                {
                    comment = val
                };

                // A missing or unconvertible vpos leaves the entry at time zero instead of
                // aborting the add.
                try { cd.time = CommentTools.ConvertVpos(CommentTools.Get_NamedItem(comment.Attributes.GetNamedItem("vpos"))); }
                catch { cd.time = new TimeSpan(0, 0, 0); }

                var dateString = CommentTools.Get_NamedItem(comment.Attributes.GetNamedItem("date"));
                // Only the first 10 characters of the date are parsed as Unix seconds, so a
                // 13-digit value keeps its leading 10 digits. Text that does not parse gives
                // default(DateTime).
                if (dateString.Length > 10)
                    dateString = dateString.Substring(0, 10);

                long dateLong;
                if (long.TryParse(dateString, out dateLong))
                    cd.date = UnixEpochTime.FromUnixTime(dateLong);
                else
                    cd.date = new DateTime();

                var mail = CommentTools.Get_NamedItem(comment.Attributes.GetNamedItem("mail"));
                // ConvertMail derives the entry's display fields from the mail string, and the raw
                // string is kept in command as well.
                CommentTools.ConvertMail(cd, mail);
                cd.command = mail;

                cd.id = CommentTools.Get_NamedItem(comment.Attributes.GetNamedItem("user_id"));

                string attrTemp;
                attrTemp = CommentTools.Get_NamedItem(comment.Attributes.GetNamedItem("score"));
                // score and no are set only when the attribute is non-blank; otherwise they keep
                // the CommentData defaults.
                if (!string.IsNullOrWhiteSpace(attrTemp))
                    cd.score = int.Parse(attrTemp);

                attrTemp = CommentTools.Get_NamedItem(comment.Attributes.GetNamedItem("no"));
                if (!string.IsNullOrWhiteSpace(attrTemp))
                    cd.no = int.Parse(attrTemp);

                // The line-break count is used later by comment_invoke to decide how many rows an
                // entry occupies.
                cd.enter = this.CountLineBreaks(cd.comment);
                // Appends while holding the list itself as the lock object.
                lock (this.cd)
                {
                    this.cd.Add(cd);
                }
            }

        }

        /// <summary>
        /// Stops the update timer, so each timer start performs one check. Every notice found grows
        /// grid_root by moveLength (26) and adds one link row to stack_infolist. The panel is
        /// attached only if at least one notice was added.
        /// </summary>
        private async void CheckForUpdatesWithPlugin()
        {
            bool isNotified = false;
            this.timer_updateCheck.Stop();
            this.nicocomInfo = new Infomation();
            this.nicocomInfo.btn_cancel.Click += new RoutedEventHandler(InfoClose_Click);
            int moveLength = 26;
            if (await Version.CheckFile())
            {
                this.nicocomInfo.grid_root.Height += moveLength;
                var allocTextBlock = "本体の更新版があります ";
                var allocUrlStr = @"http://updates.example/";
                var txtLink = new textHyperLink(allocTextBlock, allocUrlStr);
                this.nicocomInfo.stack_infolist.Children.Add(txtLink);
                isNotified = true;
            }

            if (this.plugins != null)
            {
                int pluginValue;
                Dictionary<string, int> pluginDict = new Dictionary<string, int>();

                foreach (var plugin in this.plugins)
                {
                    try
                    {
                        // A null result means no update. A numeric result is an installed version
                        // to compare against the plugin page later. Any other string is treated as
                        // the link for an update notice.
                        string pluginVersion = await plugin.CheckUpdateAsync();

                        if (pluginVersion != null)
                        {
                            if (int.TryParse(pluginVersion, out pluginValue))
                            {
                                pluginDict.Add(plugin.viewName, pluginValue);
                            }
                            else
                            {
                                this.nicocomInfo.grid_root.Height += moveLength;
                                var allocTextBlock = plugin.viewName + "の更新版があります";
                                var allocUrlStr = pluginVersion;
                                var txtLink = new textHyperLink(allocTextBlock, allocUrlStr);
                                this.nicocomInfo.stack_infolist.Children.Add(txtLink);
                                isNotified = true;
                            }
                        }
                    }
                    catch
                    {
                        // A plugin whose check throws is skipped, and the remaining plugins are
                        // still checked.
                        continue;
                    }
                }
                if (pluginDict.Count > 0)
                {
                    // The plugin page is fetched once and then searched for every numeric plugin
                    // version.
                    string file = await global::CommentTools.Cometan.GetPlgPageAsync();

                    //バージョンを抽出
                    foreach (var item in pluginDict)
                    {
                        // Matches the plugin's view name followed directly by digits. For example,
                        // with "Foo" installed as 3, a match "Foo12" gives "12", and 12 > 3 adds a
                        // notice.
                        var regex = System.Text.RegularExpressions.Regex.Match(file, item.Key + "[0-9]+");
                        if (regex.Success)
                        {
                            var p_version = regex.Value.Substring(item.Key.Length);
                            if (int.TryParse(p_version, out pluginValue) && pluginValue > item.Value)
                            {
                                this.nicocomInfo.grid_root.Height += moveLength;
                                var allocTextBlock = item.Key + "の更新版があります";
                                var allocUrlStr = @"http://updates.example/cp/cp_update.html";
                                var txtLink = new textHyperLink(allocTextBlock, allocUrlStr);
                                this.nicocomInfo.stack_infolist.Children.Add(txtLink);
                                isNotified = true;
                            }
                        }
                    }
                }
            }

            if (isNotified)
            {
                // timer_info starts only when the panel is shown; with no notices the panel is
                // dropped by clearing nicocomInfo.
                this.grid_skin.Children.Add(this.nicocomInfo);
                this.timer_info.Start();
            }
            else
            {
                this.nicocomInfo = null;
            }
        }

        /// <summary>再生位置より前のコメントまで戻った位置を返します</summary>
        private async Task<int> ComentDataToJumpPoint(int index)
        {
            // Runs on the thread pool and reads cd and Ts_media_bullet there. The index is clamped
            // to the last entry, then the loop walks back while the entry's whole seconds are at
            // or after the playback second. With times 3, 5, 7, 9 s and playback at 6.4 s,
            // starting at 3 it steps to 2 and then to 1, where 5 < 6 stops it. An empty list
            // returns -1.
            return await Task.Run(() =>
            {
                index = index <= this.cd.Count - 1 ? index : this.cd.Count - 1;
                int i = index;
                while (i > 0)
                {
                    if ((int)this.cd[i].time.TotalSeconds >= (int)this.Ts_media_bullet.TotalSeconds)
                        i--;
                    else
                        break;
                }
                return i;
            });
        }

        /// <summary>コメントのバルーン処理を実行します</summary>
        private async void comment_invoke()
        {
            // The next entry lies after the playback time, as after a backward seek, so this tick
            // only repositions next_com and displays nothing.
            if (this.cd[this.bulletStatus.next_com].time > this.Ts_media_bullet)
            {
                this.bulletStatus.next_com = await this.ComentDataToJumpPoint(this.bulletStatus.next_com);
                return;
            }

            int maxCom = 0;
            // After init_row passes the last row, top placement restarts at row 0 and bullet_pos
            // toggles between 0 and 1.
            if (this.bulletStatus.init_row > this.GetMaxRows() - 1)
            {
                this.bulletStatus.text_row = 0;
                this.bulletStatus.bullet_pos = 1 - this.bulletStatus.bullet_pos;
            }

            int j = this.bulletStatus.next_com;
            for (; j < this.cd.Count; j++)
            {
                // The loop ends at the first entry later than now, or once this second's display
                // cap telop_viewMax is reached. j then becomes the next starting point.
                if (this.cd[j].time <= this.Ts_media_bullet && !(this.bulletStatus.comment_count >= this.status.telop_viewMax))
                {
                    // Entries older than Ts_delay are skipped, and so are entries at or below
                    // pre_comm, which stops one entry from being shown twice.
                    if (!((this.Ts_media_bullet - this.cd[j].time) >= this.Ts_delay) && j > this.bulletStatus.pre_comm)
                    {
                        this.bulletStatus.pre_comm = j;
                        this.bulletin = new Bulletin(this, this.cd[j], this.activeCanvas, this.chk_IsPause);

                        bool isTop = false;
                        // An entry counts as top when both of its positions are 0, or when the
                        // option for its vertical position is on (opUe for 1, opShita for 2,
                        // opNaka for 3).
                        if (this.cd[j].tate_pos == 0 && this.cd[j].yoko_pos == 0)
                            isTop = true;
                        else if (this.status.telop_opUe && this.cd[j].tate_pos == 1
                                    || this.status.telop_opNaka && this.cd[j].tate_pos == 3
                                    || this.status.telop_opShita && this.cd[j].tate_pos == 2)
                        {
                            isTop = true;
                        }
                        else
                            isTop = false;

                        int pos;
                        if (isTop)
                            pos = this.bulletStatus.bullet_pos;
                        else
                        {
                            // Non-top entries take a per-lane slot counter: ue_pos for 1, sita_pos
                            // for 2, and naka_pos for every other value.
                            switch (this.cd[j].tate_pos)
                            {
                                case 1:
                                    pos = this.bulletStatus.ue_pos;
                                    break;
                                case 2:
                                    pos = this.bulletStatus.sita_pos;
                                    break;
                                default:
                                    pos = this.bulletStatus.naka_pos;
                                    break;
                            }
                        }
                        // A positive return means the entry was shown. Otherwise it was not, and
                        // with the debug window's NG option on, the reason is displayed.
                        this.z_index = this.bulletin.Bullet(this.bulletStatus.text_row, this.bulletStatus.max_row, pos, false, isTop);

                        if (this.z_index > 0)
                        {
                            this.bulletStatus.comment_count++;
                            if (this.cd != null && j < cd.Count)
                            {
                                if (isTop)
                                {
                                    // An entry occupies enter / 2 + 1 rows, so 3 line breaks take
                                    // 2 rows.
                                    this.bulletStatus.text_row += (byte)((this.cd[j].enter / 2) + 1);
                                    int maxAry, compareNum = this.status.telop_row;

                                    // telop_row limits the rows only when it is positive and below
                                    // max_row. For example, with max_row 10 and telop_row 6,
                                    // placement wraps after row 6.
                                    if (compareNum > 0 && compareNum < this.bulletStatus.max_row)
                                        maxAry = compareNum;
                                    else
                                        maxAry = this.bulletStatus.max_row;

                                    if (this.bulletStatus.text_row >= maxAry)
                                    {
                                        this.bulletStatus.text_row = 0;
                                        this.bulletStatus.bullet_pos = 1 - this.bulletStatus.bullet_pos;
                                    }
                                }
                                else
                                {
                                    switch (this.cd[j].tate_pos)
                                    {
                                        case 1:
                                            // Lane slots cycle 0 to 8, because 8 > 7 wraps to 0.
                                            // Each placement also restarts the idle count kept in
                                            // init_tatepos.
                                            this.bulletStatus.ue_pos = this.bulletStatus.ue_pos > 7 ? 0 : this.bulletStatus.ue_pos + 1;
                                            this.bulletStatus.init_tatepos = 0;
                                            break;
                                        case 2:
                                            this.bulletStatus.sita_pos = this.bulletStatus.sita_pos > 7 ? 0 : this.bulletStatus.sita_pos + 1;
                                            this.bulletStatus.init_tatepos = 0;
                                            break;
                                        default:
                                            this.bulletStatus.naka_pos = this.bulletStatus.naka_pos > 7 ? 0 : this.bulletStatus.naka_pos + 1;
                                            this.bulletStatus.init_tatepos = 0;
                                            break;
                                    }
                                }

                            }
                            if (this.status.IsClipBoard)
                                Clipboard.SetText(this.cd[j].comment);
                        }
                        else if (this.dbg != null && this.dbg.IsVisible)
                        {
                            if ((bool)this.dbg.chk_viewNG.IsChecked)
                                this.ShowFilterReason(this.cd[j].comment, this.z_index);
                        }

                    }
                }
                else
                    break;
            }

            // The scan resumes from j next tick, whether j stopped at a future entry, at the cap,
            // or at the end of the list.
            maxCom = j;
            this.bulletStatus.next_com = maxCom;
            this.bulletStatus.init_row++;
            // init_row counts ticks and restarts after GetMaxRows() ticks, or whenever the top rows
            // are empty.
            if (this.bulletStatus.init_row > this.GetMaxRows() || this.bulletStatus.text_row == 0)
                this.bulletStatus.init_row = 0;

            // comment_count is cleared after ticksPerSecond + 1 ticks, which makes telop_viewMax a
            // per-second limit.
            this.bulletStatus.init_count++;
            if (this.bulletStatus.init_count > this.ticksPerSecond)
            {
                this.bulletStatus.init_count = 0;
                this.bulletStatus.comment_count = 0;
            }

            this.bulletStatus.init_tatepos++;
            // With no lane placement for 4 / speed_ratio seconds' worth of ticks, all lanes return
            // to slot 0. With ticksPerSecond 30 and speed_ratio 2, that is after 60 ticks.
            if (this.bulletStatus.init_tatepos > (double)(this.ticksPerSecond * (4d / this.speed_ratio)))
            {
                this.bulletStatus.init_tatepos = 0;
                this.bulletStatus.ue_pos = 0;
                this.bulletStatus.sita_pos = 0;
                this.bulletStatus.naka_pos = 0;
            }
        }

        /// <summary>コメントのバルーン更新処理を開始します</summary>
        private async void comment_reload()
        {
            // IsAfter takes the time from Ts_after instead of the player. The shift is subtracted
            // when TotalShift is positive and added otherwise.
            if (this.IsAfter)
                this.Ts_media_cp = this.TotalShift > 0 ? this.Ts_after - this.ts_TotalShift : this.Ts_after + this.ts_TotalShift;
            else
                this.Ts_media_cp = this.TotalShift > 0 ? this.player.Position - this.ts_TotalShift : this.player.Position + this.ts_TotalShift;

            // Caps scrollIndex at the last comment before FindCurrentIndexAsync runs.
            this.scrollIndex = this.scrollIndex >= this.cd.Count ? this.cd.Count - 1 : this.scrollIndex;
            this.scrollIndex = await this.FindCurrentIndexAsync();

            // The grid scrolls only when the index is inside its items. The separate dgw window is
            // scrolled instead of the main grid while it is visible.
            if (this.dataGrid.Items.Count > this.scrollIndex)
            {
                if (this.dgw != null && this.dgw.IsVisible)
                {
                    this.dgw.dataGrid.ScrollIntoView(this.dataGrid.Items[this.scrollIndex]);
                    return;
                }
                this.dataGrid.ScrollIntoView(this.dataGrid.Items[this.scrollIndex]);
            }
        }

        /// <summary>
        /// Returns the time difference in whole milliseconds for sorting: negative, zero or
        /// positive. Differences under 1 ms count as equal.
        /// </summary>
        private static int commentData_compare(CommentData x, CommentData y)
        {
            return (Int32)(x.time - y.time).TotalMilliseconds;
        }

        /// <summary>
        /// Orders bookmarks by Position in the same millisecond manner.
        /// </summary>
        private static int bookMark_compare(BookMark x, BookMark y)
        {
            return (Int32)(x.Position - y.Position).TotalMilliseconds;
        }

        /// <summary>
        /// Orders shifts by Position in the same millisecond manner.
        /// </summary>
        private static int advanceShift_compare(AdvanceShift x, AdvanceShift y)
        {
            return (Int32)(x.Position - y.Position).TotalMilliseconds;
        }
    }
}

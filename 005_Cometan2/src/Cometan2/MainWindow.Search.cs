/*
 * Loads the comment list for the current video from one of several sources and shows it.
 * SearchComment tries, in order, an ID typed in the comment window, an item ID from the caller, a
 * saved XML file matched by name, and a built-in server lookup by file name. Each source route
 * runs only while isDo is still false, so the first one that sets isDo wins. The chosen route
 * leaves its text in current_xml and its ID in current_id and current_server, then hands over to
 * LoadComments and, for downloads only, AutoSave. SearchPost is the popup entry point: it opens a
 * group comment or reruns SearchComment as a reload, and IsLoading keeps the two from running at
 * once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using AxWMPLib;
using AxAXVLC;

using System.Threading.Tasks;
using System.Windows.Threading;

using Microsoft.VisualBasic;
using CommentPlugin;

using WF = System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace Cometan2
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// When local is true, every fetch route is skipped and current_xml keeps its prior text; a
        /// non-empty loadId is then only split into server and ID further down. When local is false
        /// and nothing is typed in the comment window, the routes run in this order:
        /// filePath_ItemID, then the saved file (only if file_Load), then the file-name download
        /// (only with auto download or isLocalReload).
        /// </summary>
        public async Task SearchComment(string filePath, bool local, string loadId, bool file_Load, string filePath_ItemID, bool isLocalReload)
        {

            // This return comes before the try, so it leaves IsLoading and the UI exactly as the
            // running load set them.
            if (IsLoading) return;
            IsLoading = true;

            
                bool isDo = local;
                string id = loadId;
                bool isSelect = false;

                bool isMustAdd=false;
                // Server 0 is the built-in source ct, and higher numbers index plugins from one,
                // so server 3 uses plugins[2].
                if (current_server > 0 && plugins[current_server - 1].isAppend) isMustAdd = true;

                // The grid is unbound and cd is replaced before any fetch, so a failed load shows
                // an empty list when finally rebinds cd.
                DataContext = null;
                cd = new List<CommentData>();

                bool isPlugin = false;

                bulletStatus.InitCommentPos(true);

                label_commCount.Content = "Loading....";
                activeDownStatusLabel.Content = "Loading....";
                timer_messageOut.Stop();
                activeDownStatusLabel.Visibility = System.Windows.Visibility.Visible;
                ring_Comm.Visibility = System.Windows.Visibility.Visible;
                if (dgw != null && dgw.IsVisible)
                    dgw.ring_Comm.Visibility = System.Windows.Visibility.Visible;
                timer_loadingRing.Start();

                btn_reload.IsEnabled = false;
                if (com != null)
                {
                    com.btn_id.IsEnabled = false;

                    com.labelCount.Content = label_commCount.Content;
                }

                if (!isDo)
                {
                    current_id = "";//新規コメントを手動でDLの時だけIDをリセットする
                    if (!isMustAdd) current_xml = "";
                }

                try
                {
                    // The ID typed in the comment window takes priority over filePath_ItemID,
                    // because the second route is an else branch.
                    if (!isDo)
                    {
                        //検索ウィンドウでDLでなく、状態が通常で、IDを取れているなら
                        if (com != null && !string.IsNullOrEmpty(com.tb_id.Text))
                        {
                            isDo = true;
                            id = com.tb_id.Text;

                            if (current_server == 0)
                            {
                                // The third argument is true here, while the file-name route
                                // further down passes false for the same call.
                                current_xml = await ct.CommentGetAsync(status.down_Max, id, true, status.down_mode, status.group_Mode, status.is20141205);
                                debugs(ct.movie_id);
                            }
                            else
                            {
                                CommentIPlugin plug = plugins[current_server - 1];
                                isPlugin = true;
                                if (isMustAdd)
                                {
                                    // For appending plugins the fetched text goes through MergeComments
                                    // before it becomes current_xml.
                                    current_xml = MergeComments(await plug.GetCommentAsync(id, plug.limit));
                                }
                                else
                                {
                                    current_xml = await plug.GetCommentAsync(id, plug.limit);
                                }
                            }
                            // current_id is assigned here, before LoadComments and AutoSave run.
                            current_id = id;//主にFC2ログイン用にここでID代入してる
                            isSelect = true;
                        }

                        //IDを指定してDL
                        //プレイヤーでDLしていない、ID指定がある場合
                        else if (!string.IsNullOrEmpty(filePath_ItemID))
                        {
                            isDo = true;
                            id = filePath_ItemID;

                            if (current_server == 0)
                                current_xml = await ct.CommentGetAsync(status.down_Max, id, true, status.down_mode, status.group_Mode, status.is20141205);
                            else
                            {
                                CommentIPlugin plug = plugins[current_server - 1];
                                isPlugin = true;
                                if (isMustAdd)
                                {
                                    current_xml = MergeComments(await plug.GetCommentAsync(id, plug.limit));
                                }
                                else
                                {
                                    current_xml = await plug.GetCommentAsync(id, plug.limit);
                                }
                            }
                            current_id = id;
                            isSelect = true;
                        }
                    }

                    // The saved-file route runs only if nothing was fetched yet, the auto_fileLoad
                    // setting is on and the caller asked for it through file_Load.
                    if (!isDo && status.auto_fileLoad && file_Load)
                    {
                        //XML保存先にファイルがあれば
                        if (File.Exists(filePath))
                        {
                            //xmlファイル
                            string localFolder = "";
                            // A save_mode of 0 looks beside filePath; any other value uses the
                            // configured save folder.
                            if (status.save_mode == 0)
                                localFolder = System.IO.Path.GetDirectoryName(filePath);
                            else
                                localFolder = status.save_Folder;

                            // Only .xml files directly in that folder are listed, not files in
                            // subfolders.
                            string[] files = Directory.GetFiles(localFolder + @"\", "*.xml", System.IO.SearchOption.TopDirectoryOnly);

                            //■複数選択にしてるならここで取得するファイルを選択する
                            if (status.selectFile)
                            {
                                List<string> fileNames = new List<string>();

                                for (int ihoge = 0; ihoge < files.Length; ihoge++)
                                {
                                    // The match is a substring test on names without extensions.
                                    // For "movie.mp4", the files "movie.xml", "movie2123.xml" and
                                    // "mymovie.xml" all match.
                                    if (System.IO.Path.GetFileNameWithoutExtension(files[ihoge]).Contains(System.IO.Path.GetFileNameWithoutExtension(filePath)))
                                        fileNames.Add(Path.GetFileName(files[ihoge]));
                                }
                                //1つはOK、2つ以上なら選択ウィンドウ、0ならウィンドウ表示しない
                                if (fileNames.Count == 1)
                                {
                                    isDo = true;
                                    // A single match is loaded without asking, and its path
                                    // becomes current_commPath.
                                    current_xml = File.ReadAllText(localFolder + @"\" + fileNames[0]);
                                    id = GetCommentIdFromFileName(localFolder + @"\" + fileNames[0]);
                                    current_commPath = localFolder + @"\" + fileNames[0];
                                }
                                else if (fileNames.Count > 1)//2つ以上なら選択ウィンドウを開く
                                {
                                    // After OK, the next lines read current_commPath as the chosen
                                    // file, so they rely on the dialog having set it.
                                    selw = new SelectWindow(this, localFolder, fileNames);
                                    selw.ShowDialog();
                                    //OKボタンなら、新規コメントなので読み込む
                                    //右上✖なら、ローカルのコメントなので、サーバーから取ってこない
                                    if (selw.DialogResult.HasValue && selw.DialogResult.Value)//Okボタン
                                    {
                                        isDo = true;
                                        current_xml = System.IO.File.ReadAllText(current_commPath);
                                        id = GetCommentIdFromFileName(current_commPath);
                                    }
                                    else
                                    {
                                        // Closing the dialog still sets isDo, so the server
                                        // download below is skipped and current_xml keeps whatever
                                        // it held.
                                        isDo = true;
                                    }                                    
                                }                                
                            }                                                                                                
                            else
                            {
                                //R18失敗してるのにローカルにあるため取ってこないという表示されない自体を防ぐ
                                for (int ihoge = 0; ihoge < files.Length; ihoge++)
                                {
                                    // Without selectFile, the first match in the order
                                    // Directory.GetFiles returns is loaded, and the rest are
                                    // ignored.
                                    if (System.IO.Path.GetFileNameWithoutExtension(files[ihoge]).Contains(System.IO.Path.GetFileNameWithoutExtension(filePath)))
                                    {
                                        isDo = true;
                                        current_xml = File.ReadAllText(files[ihoge]);
                                        id = GetCommentIdFromFileName(files[ihoge]);
                                        current_commPath = files[ihoge];
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Returning inside try still runs finally, so the UI is restored.
                            // Because isDo is false, the loading label is hidden instead of fading
                            // out. The movie info is refreshed here, as the return skips it below.
                            if (miw != null && miw.IsVisible)
                                await miw.SetMovieInfo();
                            return;
                        }
                    }

                    //IDをタイトルDLモードでは無い、自動DLか手動DLで
                    if (!isDo && current_server == 0 && (status.IsAutoDL || isLocalReload))
                    {
                        isDo = true;
                        string fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
                        current_xml = await ct.CommentGetAsync(status.down_Max, fileName, false, status.down_mode, status.group_Mode, status.is20141205);
                        // The retry with the ReplaceWord form of the name runs only when the first
                        // result is blank and isReplace is set; an empty replacement skips it.
                        if (string.IsNullOrWhiteSpace(current_xml) && status.isReplace)
                        {
                            string fileName2 = ReplaceWord.Replace(fileName);
                            if (!string.IsNullOrEmpty(fileName2))
                                current_xml = await ct.CommentGetAsync(status.down_Max, fileName2, false, status.down_mode, status.group_Mode, status.is20141205);
                        }
                        // current_id takes ct.movie_id, which can differ from the file name that
                        // was searched.
                        current_id = ct.movie_id;
                        isSelect = true;
                    }

                    if (!isSelect && !string.IsNullOrWhiteSpace(id))
                    {
                        // An id read from a saved file's name carries the server index as its
                        // first digit and the item ID after it: "2123" gives server 2 and ID
                        // "123". The ID routes (isSelect) hand in plain ids and keep the server.
                        current_server = int.Parse(id.Substring(0, 1));
                        current_id = id.Substring(1);
                    }

                    if (isPlugin)
                    {
                        // Plugin results clear shareNG and always pass true as the second LoadComments
                        // argument, whether or not the plugin appends.
                        shareNG = null;
                        // The first argument is true for text read from a file or handed in, and
                        // false for text fetched by an ID or download route.
                        LoadComments(!isSelect,true);
                    }
                    else
                        LoadComments(!isSelect,isMustAdd);

                    //XMLを保存
                    if (isSelect)
                        AutoSave();

                }
                catch (Exception ex) { ShowMessage(ex.Message, false); }
                finally
                {
                    // Whatever cd holds after LoadComments is rebound. The null branch below
                    // covers cd having been set to null along the way.
                    DataContext = cd;

                    if (cd != null)
                    {
                        // For ID "123" with 45 comments, this gives "ID:123/コメント数:45", and
                        // "(ローカル)" is appended when the text did not come from a fetch route.
                        label_commCount.Content = "ID:" + current_id + "/コメント数:" + cd.Count.ToString();

                        activeDownStatusLabel.Content = "comment:" + cd.Count.ToString();
                        if (!isSelect) label_commCount.Content += "(ローカル)";
                    }
                    else
                    {
                        label_commCount.Content = "ID:/コメント数:";
                        activeDownStatusLabel.Content = "comment:0";
                    }


                    btn_reload.IsEnabled = true;
                    if (com != null)
                    {
                        com.btn_id.IsEnabled = true;
                        // current_server may have changed from splitting a file-derived id, so the
                        // server box is resynced to it here.
                        com.comb_server.SelectedIndex = current_server;
                        com.tb_search.Text = System.IO.Path.GetFileNameWithoutExtension(current_source);
                        com.labelCount.Content = label_commCount.Content;
                    }

                    if (isDo)
                    {
                        // timer_messageOut starts only when a load path ran. It appears to be the counterpart
                        // of timer_loadingRing started above, while a path that did nothing hides the label
                        // directly.
                        timer_messageOut.Start();
                    }
                    else
                    {
                        activeDownStatusLabel.Visibility = System.Windows.Visibility.Hidden;
                    }

                    IsLoading = false;
                    ring_Comm.Visibility = System.Windows.Visibility.Hidden;
                }

            // This runs after a finished or caught load, but not after either early return; the
            // missing-file return refreshes the movie info itself.
            if (miw != null && miw.IsVisible)
            {
                await miw.SetMovieInfo();
            }
        }

        //ポップアップ取得
        public async void SearchPost()
        {
            //ウィンドウ更新が最優先
            if (IsLoading || IsPosting) return;

            // In group-select mode on the built-in server, a null result from GroupComment_Get
            // opens nothing, and any other string, empty included, goes to RequestCData_OpenXML.
            if (current_server == 0 && status.down_selectGroup)
            {
                string grp = await GroupComment_Get();
                if (!string.IsNullOrEmpty(grp))
                {
                    await RequestCData_OpenXML(grp);
                    MovePanelRow();
                }
                else if (grp != null)
                {
                    await RequestCData_OpenXML(grp);
                    MovePanelRow();
                }
            }
            else
            {
                if (IsLoading) return;

                string tmpID = string.Empty;
                // tmpID is passed as filePath_ItemID, so a plugin, or alwaysIDSearch, reloads by
                // the current ID. An empty tmpID lets SearchComment fall through to the file-name
                // download.
                if (current_server > 0 || status.alwaysIDSearch) tmpID = current_id;

                if (current_server > 0)
                {
                    CommentIPlugin plug = plugins[current_server - 1];
                    // When the plugin needs a captcha to fetch and is not logged in, the window is
                    // shown first. If login still has not happened afterwards, the reload is
                    // abandoned.
                    if (plug.needCaptcha && plug.needCaptcha_Get && !plug.isLogin && !isCaptchaOmit(plug.viewName))
                    {
                        LoadVdWindow(current_server - 1);
                        if (!plug.isLogin) return;
                    }
                }

                // local false and file_Load false skip the saved-file route. isLocalReload true
                // lets the built-in file-name download run even when IsAutoDL is off.
                await SearchComment(current_source, false, "", false, tmpID, true);

                MovePanelRow();
            }
        }
    }
}

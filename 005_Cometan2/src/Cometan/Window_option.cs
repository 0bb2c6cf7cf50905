/*
 * Option dialog that loads the saved Status from a .cfg file beside the executable into its
 * controls, lets the user edit them, and writes them back when OK is pressed. The constructor
 * builds the file paths, puts the ten main and ten shadow color combo boxes into two arrays, then
 * calls LoadOption and then LoadColorDef, because the color strings come from the Status that
 * LoadOption fills. btn_ok_Click reads the controls back into that same Status object, packs the
 * color choices through SaveColorDef and saves it through FileEdit. A DispatcherTimer gives
 * press-and-hold stepping of the shift value, and two buttons open the NG word and NG ID text
 * files.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.IO;
using System.Diagnostics;
using System.Windows.Threading;

namespace Cometan
{
    /// <summary>
    /// Window_option.xaml の相互作用ロジック
    /// </summary>
    /// 
    public partial class Window_option : Window
    {
        /// <summary>
        /// Entry assembly, shared by all instances; its Location gives both the folder and the base
        /// name used for the config file path.
        /// </summary>
        private static System.Reflection.Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
        /// <summary>
        /// Folder of the executable; the constructor appends a backslash so file names can be
        /// concatenated directly.
        /// </summary>
        private string dir_path = System.IO.Path.GetDirectoryName(assembly.Location);
        /// <summary>
        /// Full path of the config file, built in the constructor as the executable's folder plus
        /// its name without extension plus ".cfg".
        /// </summary>
        private string path;

        //NGファイル
        private string ng_word_path = "ng_word.txt";
        /// <summary>
        /// Starts as a bare file name; the constructor prefixes dir_path, and the NG buttons use
        /// the resulting full path.
        /// </summary>
        private string ng_id_path = "ng_id.txt";

        //色設定
        private Status status;
        /// <summary>
        /// Status holds every setting shown in this window; it is filled by LoadOption and written
        /// back to disk by btn_ok_Click.
        /// </summary>
        private FileEdit fileedit;
        /// <summary>
        /// Main color combo boxes in a fixed order; the constructor assigns each slot, and
        /// LoadColorDef and SaveColorDef walk the array by index, so this order is also the order
        /// of the digit groups in the saved string.
        /// </summary>
        private ColorPicker[] pick = new ColorPicker[pick_max];
        /// <summary>
        /// Shadow color combo boxes, in the same slot order as pick.
        /// </summary>
        private ColorPicker[] shadow_pick = new ColorPicker[pick_max];
        /// <summary>
        /// Static, so it is initialized before the instance array initializers above run, even
        /// though it is declared after them.
        /// </summary>
        private static readonly int pick_max = 10;
        /// <summary>
        /// Thirty digits, read as ten three-digit groups, one SelectedIndex per main combo box: the
        /// first group "140" becomes pick[0].SelectedIndex, the next "110" becomes pick[1], and so
        /// on.
        /// </summary>
        private static readonly string default_main = "140110122120137007015005045001";
        /// <summary>
        /// Ten three-digit groups for the shadow combo boxes, used whenever the stored shadow
        /// string is not exactly thirty characters long.
        /// </summary>
        private static readonly string default_shadow = "001001001001001001001001001140";

        //位置調整ボタン関係
        DispatcherTimer dispatcherTimer = new DispatcherTimer();     //タイマー
        /// <summary>
        /// Delay in milliseconds before a held shift button starts repeating; the tick handler
        /// shortens the interval to 150 ms after the first repeat, and releasing the button
        /// restores this value.
        /// </summary>
        private int interval = 600;     //最初長押し判定までの時間
        /// <summary>
        /// Direction of the held button: true steps up through Lowering, false steps down through
        /// Raising.
        /// </summary>
        private bool updown = true;     //上下判断
        


        /// <summary>
        /// Order matters here: the controls must exist before they are read, the arrays must be
        /// filled before LoadColorDef indexes them, and LoadOption must run before LoadColorDef
        /// reads status.str2 and status.str3.
        /// </summary>
        public Window_option()
        {
            // Creates the XAML controls; every control referenced below is null until this has
            // run.
            InitializeComponent();

            //ソートディレクトリの作成
            if (dir_path.Length > 3)
            {
                // A drive root such as "C:\" (three characters) already ends in a backslash, so
                // one is added only to longer paths.
                dir_path += "\\";
            }
            //パス作成
            path = dir_path + System.IO.Path.GetFileNameWithoutExtension(assembly.Location) + ".cfg";
            // Both NG files live in the same folder as the config file.
            ng_word_path = dir_path + ng_word_path;
            ng_id_path = dir_path + ng_id_path;

            // A new Status supplies the default values that stay in place when no config file
            // exists.
            status = new Status();
            fileedit = new FileEdit();
            // Delay is the default direction; LoadOption switches to rb_fast when the stored shift
            // is negative.
            rb_delay.IsChecked = true;

            //長押しのための設定
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, interval);
            // Started and stopped by the shift buttons' mouse down and mouse up handlers.
            dispatcherTimer.Tick +=new EventHandler(dispatcherTimer_Tick);

            //コンボボックスコントロールのひもづけ
            pick[0] = pick_def;
            pick[1] = pick_red;
            pick[2] = pick_pink;
            pick[3] = pick_orange;
            pick[4] = pick_yellow;
            pick[5] = pick_green;
            pick[6] = pick_cyan;
            pick[7] = pick_blue;
            pick[8] = pick_purple;
            pick[9] = pick_black;
            shadow_pick[0] = pick_shadow_def;
            shadow_pick[1] = pick_shadow_red;
            shadow_pick[2] = pick_shadow_pink;
            shadow_pick[3] = pick_shadow_orange;
            shadow_pick[4] = pick_shadow_yellow;
            shadow_pick[5] = pick_shadow_green;
            shadow_pick[6] = pick_shadow_cyan;
            shadow_pick[7] = pick_shadow_blue;
            shadow_pick[8] = pick_shadow_purple;
            shadow_pick[9] = pick_shadow_black;

            //設定ロード
            LoadOption();

            //色設定ロード
            LoadColorDef(status.str2, status.str3);
        }

        /// <summary>
        /// Returns "Meiryo" for a null or empty font name, so the font box never shows a blank
        /// entry; any other name is passed through unchanged.
        /// </summary>
        private string Check_Font(string fontname)
        {
            if (string.IsNullOrEmpty(fontname))
            {
                return "Meiryo";
            }
            else
            {
                return fontname;
            }
        }

        /// <summary>
        /// Copies the stored settings into the controls; if the config file is missing, the
        /// defaults of the Status created in the constructor are shown instead.
        /// </summary>
        private void LoadOption()
        {
            //ファイルが存在するか
            if (File.Exists(path))
            {
                //設定を読み込み
                status.Copy(fileedit.ReadStatus(path));
            }

            //コンテストIDを取得
            tb_server.Text = status.server;
            //自動ログインにチェック
            chk_AutoLoad.IsChecked = status.IsAuto;
            //フォントサイズ
            tbe_size_panel.Text = status.comment_size.ToString();
            //効果
            tbe_speed.Text = status.speed.ToString();
            //効果
            comb_effect.SelectedIndex = status.effect >= 2 ? 1 : status.effect;
            // bool2 is kept as a boolean but shown as a two-item combo box: false is index 0, true
            // is index 1.
            comb_style.SelectedIndex = status.bool2 ? 1 : 0;
            // An empty stored font name is replaced by the default through Check_Font.
            comb_font.Text = Check_Font(status.str1);
            //限界値
            tbe_limit.Text = status.limit.ToString();
            //見えコメ
            tbe_viewlimit.Text = status.view_limit.ToString();
            //テロップサイズ
            tbe_size.Text = status.telop_size.ToString();
            //不透明度
            tbe_opacity.Text = ((int)Math.Round(status.comment_opacity * 100)).ToString();
            //調節値
            tbe_shift.Text = Math.Abs(status.shift).ToString();
            //表示位置制御
            chk_viewcontrol.IsChecked = status.viewcontrol;
            //連続時表示優先
            chk_IsPuase.IsChecked = status.IsPause;

            //マイナスなら早める
            if (status.shift < 0)
            {
                // The text box shows only the size of the shift; its sign is held by the radio
                // buttons, so a stored -5 shows "5" with rb_fast checked.
                rb_fast.IsChecked = true;
            }

            //NGを判定するか
            chk_NG.IsChecked = status.IsNg;
            //NGの文字の長さ
            tbe_ng_length.Text = status.ng_long.ToString();
            //NGの回数
            tbe_ng_same.Text = status.ng_same.ToString();
            //クリックで切る
            chk_clickNG.IsChecked = status.IsClickNG;
            //ハングル文字
            chk_hangle.IsChecked = status.ng_hangeul;
            //上部固定
            checkBox1.IsChecked = status.ng_comm.ue;
            //下部固定
            checkBox2.IsChecked = status.ng_comm.shita;
            //大きい
            checkBox3.IsChecked = status.ng_comm.big;
            //小さい
            checkBox4.IsChecked = status.ng_comm.small;
            //赤
            checkBox5.IsChecked = status.ng_comm.red;
            //ピンク
            checkBox6.IsChecked = status.ng_comm.pink;
            //オレンジ
            checkBox7.IsChecked = status.ng_comm.orange;
            //黄
            checkBox8.IsChecked = status.ng_comm.yellow;
            //緑
            checkBox9.IsChecked = status.ng_comm.green;
            //水色
            checkBox10.IsChecked = status.ng_comm.cyan;
            //青
            checkBox11.IsChecked = status.ng_comm.blue;
            //紫
            checkBox12.IsChecked = status.ng_comm.purple;
            //黒
            checkBox13.IsChecked = status.ng_comm.black;
            //中央
            checkBox14.IsChecked = status.ng_comm.naka;
            //左
            checkBox15.IsChecked = status.ng_comm.hidari;
            //右
            checkBox16.IsChecked = status.ng_comm.migi;
            //中
            checkBox17.IsChecked = status.ng_comm.chu;
            //とにかく赤以外のカラーコードを無視する
            checkBox18.IsChecked = !status.ng_colorcode;

            //以下はテクニカルコメント
            tbe_width.Text = status.int4.ToString();
            // int4 through int7 are the window width, height, X and Y that btn_ok_Click reads back
            // from these same boxes.
            tbe_height.Text = status.int5.ToString();
            tbe_PointX.Text = status.int6.ToString();
            tbe_PointY.Text = status.int7.ToString();
            // int8 and int9 are stored as integers; only 1 counts as checked, so any other value
            // shows as unchecked.
            chk_preSize.IsChecked = (status.int8 == 1) ? true : false;
            // btn_ok_Click compares this stored value with the checkbox to decide whether to ask
            // for a restart.
            chk_IsManyBoot.IsChecked = (status.int9 == 1) ? true : false;
            chk_IsCommFileAdd.IsChecked = status.IsCommFileAdd;
            chk_not_load_com.IsChecked = status.not_load_com;
            chk_IsSelectComm.IsChecked = status.IsSelectComment;

            //コメント調節値
            int step = (int)status.height;
            // Out-of-range step values are replaced instead of shown: below 5 becomes "5" and
            // above 300 becomes "15", so a stored 3 shows "5" and 400 shows "15", while 40 shows
            // "40".
            tbe_step.Text = (step < 5 ? "5" : (step > 300 ? "15" : "" + step));
            //コメント自動保存
            chk_IsAutoSave.IsChecked = status.IsAutoSave;
            //特定フォルダか
            if (status.IsSaveSpecFolder)
            {
                // The two radio buttons are set explicitly in both branches so exactly one of them
                // is checked.
                rb_specfolder.IsChecked = true;
                rb_currentfolder.IsChecked = false;
            }
            else
            {
                rb_specfolder.IsChecked = false;
                rb_currentfolder.IsChecked = true;
            }
            //フォルダにかかれているか？
            if (!string.IsNullOrWhiteSpace(status.SpecFolder) && Directory.Exists(status.SpecFolder))
            {
                // The stored folder is shown only if it is non-blank and still exists; otherwise
                // the user's Personal (My Documents) folder is shown.
                tb_savefolder.Text = status.SpecFolder;
            }
            else
            {
                //デフォルトディレクトリ(マイドキュメント)
                tb_savefolder.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal).ToString();
            }
        }


        /// <summary>
        /// フォルダ選択
        /// </summary>
        /// <param name="tbox"></param>
        private void OpenFolderDialogEx(TextBox tbox)
        {
            // A hidden WinForms Form is created only to serve as the owner of the folder dialog,
            // and is disposed once the dialog is gone.
            System.Windows.Forms.Form fm = new System.Windows.Forms.Form();
            using (System.Windows.Forms.FolderBrowserDialog folderdialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // Stays empty unless the text box gives a usable start folder, and an empty string
                // fails the Directory.Exists check below.
                string folder = "";
                
                //ダイアログに説明を表示する
                folderdialog.Description = "フォルダを指定してください。";
                //ダイアログのルートフォルダを指定する
                folderdialog.RootFolder = System.Environment.SpecialFolder.Desktop;
                //初期選択するフォルダを指定する
                if ((tbox.Text.Length > 0) && !CheckFolderName(tbox.Text))
                {
                    // GetDirectoryName drops the last path segment, so "C:\data\" (with the
                    // trailing backslash added after a previous pick) gives "C:\data", while
                    // "C:\data" gives "C:\".
                    folder = System.IO.Path.GetDirectoryName(tbox.Text);
                }
                if (System.IO.Directory.Exists(folder))
                {
                    // The start folder is applied only if it exists on disk.
                    folderdialog.SelectedPath = folder;
                }
                //フォルダを作成可能にする
                folderdialog.ShowNewFolderButton = true;

                // Only OK changes the text box; Cancel leaves its previous text untouched.
                if (folderdialog.ShowDialog(fm) == System.Windows.Forms.DialogResult.OK)
                {
                    //選択したフォルダを初期値へ
                    tbox.Text = folderdialog.SelectedPath;

                    //入力後Enterを押したときのために一番最後に１文字挿入
                    if (tbox.Text.Length > 3)
                    {
                        // Adds a trailing backslash to any selection longer than a drive root, so
                        // that GetDirectoryName on the next open returns this same folder.
                        tbox.Text += "\\";
                    }
                }
            }
            fm.Dispose();
            fm = null;
        }


        /// <summary>
        /// Returns true when the text contains any of / * ? " &lt; &gt; |, and false otherwise;
        /// OpenFolderDialogEx uses a true result to skip the text as a start folder.
        /// </summary>
        private bool CheckFolderName(string text)
        {
                //フォルダに使えない文字一覧
                if ((text.IndexOf(@"/", 0) != -1) ||
                    (text.IndexOf("*", 0) != -1) ||
                    (text.IndexOf("?", 0) != -1) ||
                    (text.IndexOf(@"""", 0) != -1) ||
                    (text.IndexOf("<", 0) != -1) ||
                    (text.IndexOf(">", 0) != -1) ||
                    (text.IndexOf("|", 0) != -1))
                {
                    return true;
                }

                return false;
        }

        /// <summary>
        /// 設定を保存して閉じる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            //値取得用
            Status status_def = new Status();

            //ロード情報セット
            status.server = tb_server.Text;
            // Writes the control values back into the same Status that was loaded, so fields this
            // window does not touch keep their loaded values when saved.
            status.IsAuto = (bool)chk_AutoLoad.IsChecked;
            // An empty box falls back to the default from a fresh Status; non-empty text goes
            // through int.Parse, which throws if it is not an integer.
            status.comment_size = String.IsNullOrEmpty(tbe_size_panel.Text) ? status_def.comment_size : int.Parse(tbe_size_panel.Text);
            //表示形式セット
            status.limit = String.IsNullOrEmpty(tbe_limit.Text) ? status_def.limit : int.Parse(tbe_limit.Text);
            status.view_limit = String.IsNullOrEmpty(tbe_viewlimit.Text) ? status_def.view_limit : int.Parse(tbe_viewlimit.Text);
            //効果の移動速度
            status.speed = String.IsNullOrEmpty(tbe_speed.Text) ? status_def.speed : int.Parse(tbe_speed.Text);
            //テロップサイズ
            status.telop_size = String.IsNullOrEmpty(tbe_size.Text) ? status_def.telop_size : int.Parse(tbe_size.Text);
            //効果
            status.effect = comb_effect.SelectedIndex;
            //効果スタイル
            status.bool2 = comb_style.SelectedIndex == 0 ? false : true;
            //フォント
            status.str1 = comb_font.Text;

            //不透明度
            int opa = String.IsNullOrEmpty(tbe_opacity.Text) ? 1 : int.Parse(tbe_opacity.Text);
            // Empty input counts as 1, and the value is clamped to 1..100 before being scaled to a
            // fraction: 150 becomes 1.0 and 0 becomes 0.01.
            opa = opa > 100 ? 100 : opa;
            opa = opa < 1 ? 1 : opa;
            status.comment_opacity = (double)opa / 100;

            //遅延時間
            status.shift = String.IsNullOrEmpty(tbe_shift.Text) ? 0 : int.Parse(tbe_shift.Text);
            // Puts the sign back on the shift, the reverse of LoadOption: "5" with rb_delay stays
            // 5, and with rb_fast becomes -5.
            status.shift *= ((bool)rb_delay.IsChecked ? 1 : -1);

            //NG判定文字数
            status.ng_long = String.IsNullOrEmpty(tbe_ng_length.Text) ? status_def.ng_long : int.Parse(tbe_ng_length.Text);
            //NG判定回数
            status.ng_same = String.IsNullOrEmpty(tbe_ng_same.Text) ? status_def.ng_same : int.Parse(tbe_ng_same.Text);
            //NG判定するか
            status.IsNg = (bool)chk_NG.IsChecked;
            //クリックして切る
            status.IsClickNG = (bool)chk_clickNG.IsChecked;
            //ハングルか
            status.ng_hangeul = (bool)chk_hangle.IsChecked;
            //上コメ
            status.ng_comm.ue = (bool)checkBox1.IsChecked;
            //下コメ
            status.ng_comm.shita = (bool)checkBox2.IsChecked;
            //大文字
            status.ng_comm.big = (bool)checkBox3.IsChecked;
            //小文字
            status.ng_comm.small = (bool)checkBox4.IsChecked;
            //赤
            status.ng_comm.red = (bool)checkBox5.IsChecked;
            //ピンク
            status.ng_comm.pink = (bool)checkBox6.IsChecked;
            //オレンジ
            status.ng_comm.orange = (bool)checkBox7.IsChecked;
            //黄
            status.ng_comm.yellow = (bool)checkBox8.IsChecked;
            //緑
            status.ng_comm.green = (bool)checkBox9.IsChecked;
            //水
            status.ng_comm.cyan = (bool)checkBox10.IsChecked;
            //青
            status.ng_comm.blue = (bool)checkBox11.IsChecked;
            //紫
            status.ng_comm.purple = (bool)checkBox12.IsChecked;
            //黒
            status.ng_comm.black = (bool)checkBox13.IsChecked;
            //中
            status.ng_comm.naka = (bool)checkBox14.IsChecked;
            //左
            status.ng_comm.hidari = (bool)checkBox15.IsChecked;
            //右
            status.ng_comm.migi = (bool)checkBox16.IsChecked;
            //中
            status.ng_comm.chu = (bool)checkBox17.IsChecked;

            //赤以外を無視
            status.ng_colorcode = (bool)!checkBox18.IsChecked;

            //表示位置制御
            status.viewcontrol = (bool)chk_viewcontrol.IsChecked;

            //一時停止するか
            status.IsPause = (bool)chk_IsPuase.IsChecked;


            //テクニカルコメント
            status.int4 = String.IsNullOrEmpty(tbe_width.Text) ? status_def.int4 : int.Parse(tbe_width.Text);
            // Empty size or position boxes fall back to the Status defaults instead of zero.
            status.int5 = String.IsNullOrEmpty(tbe_height.Text) ? status_def.int5 : int.Parse(tbe_height.Text);
            status.int6 = String.IsNullOrEmpty(tbe_PointX.Text) ? status_def.int6 : int.Parse(tbe_PointX.Text);
            status.int7 = String.IsNullOrEmpty(tbe_PointY.Text) ? status_def.int7 : int.Parse(tbe_PointY.Text);
            status.int8 = (((bool)chk_preSize.IsChecked) ? 1 : 0);

            // Compares the checkbox with the value stored before this save, so the restart message
            // appears only when the setting actually changes; this must come before int9 is
            // overwritten on the next line.
            if((((bool)chk_IsManyBoot.IsChecked) && status.int9 == 0) || (((bool)chk_IsManyBoot.IsChecked == false) && status.int9 == 1))
            {
                MessageBox.Show("アプリケーションを再起動してください");
            }
            status.int9 = (((bool)chk_IsManyBoot.IsChecked) ? 1 : 0);

            //コメファイル追加
            status.IsCommFileAdd = (bool)chk_IsCommFileAdd.IsChecked;
            //コマンド読み込み済みファイルチェックなし
            status.not_load_com = (bool)chk_not_load_com.IsChecked;
            //コマンド読み込み中選択可能
            status.IsSelectComment = (bool)chk_IsSelectComm.IsChecked;
            //コメント移動ステップ
            status.height = String.IsNullOrEmpty(tbe_step.Text) ? status_def.height : int.Parse(tbe_step.Text);

            // Packs the combo box selections into status.str2 and status.str3; it must run before
            // WriteStatus or the color choices would not be saved.
            SaveColorDef();
            //コメント自動保存
            status.IsAutoSave = (bool)chk_IsAutoSave.IsChecked;
            status.IsSaveSpecFolder = (bool)rb_specfolder.IsChecked;
            status.SpecFolder = tb_savefolder.Text;

            //保存
            fileedit.WriteStatus(path, status);

            //OKでクローズ
            DialogResult = true;
            // Setting DialogResult to true returns true to the caller of ShowDialog.
            Close();
        }

        /// <summary>
        /// 表示を初期値へ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_com_reset_Click(object sender, RoutedEventArgs e)
        {
            //デフォルト設定
            Status default_status = new Status();

            //コメント文字サイズ
            tbe_size_panel.Text = default_status.comment_size.ToString();
            //テロップのサイズ
            tbe_size.Text = default_status.telop_size.ToString();
            //動作スピード
            tbe_speed.Text = default_status.speed.ToString();
            //制限コメ
            tbe_limit.Text = default_status.limit.ToString();
            // Only the display and NG fields below are reset; the shift, window size, save folder
            // and color settings keep their current values.
            tbe_viewlimit.Text = default_status.view_limit.ToString();
            //効果
            comb_effect.SelectedIndex = default_status.effect;
            // Unlike LoadOption, the effect value is used directly as the index here, without
            // mapping values of 2 or more to 1.
            comb_style.SelectedIndex = default_status.bool2 ? 1 : 0;
            // The opacity below is truncated rather than rounded, so a fraction such as 0.29,
            // stored as 0.28999..., would show as 28.
            comb_font.Text = Check_Font(default_status.str1);
            //不透明度
            tbe_opacity.Text = ((int)(default_status.comment_opacity * 100)).ToString();

            //NG
            chk_NG.IsChecked = default_status.IsNg;
            // Nothing is saved until OK is pressed; this only changes what the controls show.
            chk_hangle.IsChecked = default_status.ng_hangeul;
            tbe_ng_length.Text = default_status.ng_long.ToString();
            // Also ticks all eighteen comment-type checkboxes, including checkBox18, whose saved
            // meaning is inverted in btn_ok_Click.
            tbe_ng_same.Text = default_status.ng_same.ToString();

            //command
            chkboxcheck(true);
        }

        /// <summary>
        /// NG_IDをエディタで表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Edit_NGID_Click(object sender, RoutedEventArgs e)
        {
            // Creates an empty file first so there is always a file to open; Close releases the
            // handle that File.Create returns.
            if (!File.Exists(ng_id_path))
            {
                File.Create(ng_id_path).Close();
            }
            // Hands the file path to Process.Start to open it outside this window; nothing here
            // waits for that program or rereads the file.
            Process.Start(ng_id_path);
        }

        /// <summary>
        /// NGWordをエディタで表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Edit_NGWord_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the NG ID button, for the NG word file.
            if (!File.Exists(ng_word_path))
            {
                File.Create(ng_word_path).Close();
            }
            Process.Start(ng_word_path);
        }

        /// <summary>
        /// 全チェックON
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_allon_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons route through chkboxcheck, so they always cover the same eighteen
            // checkboxes.
            chkboxcheck(true);
        }

        /// <summary>
        /// 全チェックOFF
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_alloff_Click(object sender, RoutedEventArgs e)
        {
            chkboxcheck(false);
        }


        /// <summary>
        /// チェックボックスすべてチェック状態に
        /// </summary>
        private void chkboxcheck(bool isChecked)
        {
            // Sets all eighteen NG comment-type checkboxes, checkBox1 through checkBox18, to the
            // same state.
            checkBox1.IsChecked = isChecked;
            checkBox2.IsChecked = isChecked;
            checkBox3.IsChecked = isChecked;
            checkBox4.IsChecked = isChecked;
            checkBox5.IsChecked = isChecked;
            checkBox6.IsChecked = isChecked;
            checkBox7.IsChecked = isChecked;
            checkBox8.IsChecked = isChecked;
            checkBox9.IsChecked = isChecked;
            checkBox10.IsChecked = isChecked;
            checkBox11.IsChecked = isChecked;
            checkBox12.IsChecked = isChecked;
            checkBox13.IsChecked = isChecked;
            checkBox14.IsChecked = isChecked;
            checkBox15.IsChecked = isChecked;
            checkBox16.IsChecked = isChecked;
            checkBox17.IsChecked = isChecked;
            checkBox18.IsChecked = isChecked;
        }


        /// <summary>
        /// カラー設定
        /// </summary>
        /// <param name="str2"></param>
        /// <param name="str3"></param>
        private void LoadColorDef(string str2, string str3)
        {
            //作成したカラーコード
            string col_tmp = str2;
            // Each string must be exactly pick_max * 3 = 30 characters; the two are checked
            // separately, so a valid main string is kept even when the shadow string falls back to
            // its default.
            string shadow_tmp = str3;

            // Any other length, including an empty string, is replaced by the default before
            // parsing.
            if (col_tmp.Length < pick_max * 3 || col_tmp.Length > pick_max * 3)
            {
                col_tmp = default_main;
            }
            if (shadow_tmp.Length < pick_max * 3 || shadow_tmp.Length > pick_max * 3)
            {
                shadow_tmp = default_shadow;
            }
            for (int i = 0; i < pick_max; i++)
            {
                // Each pass reads the first three digits as a SelectedIndex and then drops them,
                // so the ten passes use the whole string: "140110..." gives pick[0] = 140 on the
                // first pass and pick[1] = 110 on the second.
                pick[i].SelectedIndex = int.Parse(col_tmp.Substring(0, 3));
                shadow_pick[i].SelectedIndex = int.Parse(shadow_tmp.Substring(0, 3));
                col_tmp = col_tmp.Substring(3);
                shadow_tmp = shadow_tmp.Substring(3);
            }
        }

        /// <summary>
        /// 色設定をリセット
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_color_reset_Click(object sender, RoutedEventArgs e)
        {
            // Only changes the combo boxes; status.str2 and str3 are updated by SaveColorDef when
            // OK is pressed.
            LoadColorDef(default_main, default_shadow);
        }

        /// <summary>
        /// 色設定
        /// </summary>
        private void SaveColorDef()
        {
            //ファイル用コードを作成
            string col = "";
            // Builds strings in the same format LoadColorDef reads: every index padded to three
            // digits, in array order.
            string shadow_col = "";
            for (int i = 0; i < pick.Length; i++)
            {
                string tmp = pick[i].SelectedIndex.ToString();
                // Pads to three characters: 7 becomes "007" and 45 becomes "045", while a
                // three-digit index such as 140 is left unchanged.
                tmp = tmp.Length == 2 ? "0" + tmp : tmp.Length == 1 ? "00" + tmp : tmp;
                col = col + tmp;
            }
            for (int i = 0; i < shadow_pick.Length; i++)
            {
                string tmp = shadow_pick[i].SelectedIndex.ToString();
                tmp = tmp.Length == 2 ? "0" + tmp : tmp.Length == 1 ? "00" + tmp : tmp;
                shadow_col = shadow_col + tmp;
            }

            //ステータスへ反映
            status.str2 = col;
            // Only the in-memory Status is updated here; btn_ok_Click writes it to the file
            // afterwards.
            status.str3 = shadow_col;
        }

        private void btn_CurrentValue_Click(object sender, RoutedEventArgs e)
        {
            // Reads size and position from Owner, so this window must have been given an owner
            // before this button is used; the values are truncated to whole pixels.
            this.tbe_width.Text = ((int)Owner.ActualWidth).ToString();
            this.tbe_height.Text = ((int)Owner.ActualHeight).ToString();
            // A negative left or top, as with a window partly off screen, is stored as 0.
            this.tbe_PointX.Text = ((int)((Owner.Left < 0) ? 0 : Owner.Left)).ToString();
            this.tbe_PointY.Text = ((int)((Owner.Top < 0) ? 0 : Owner.Top)).ToString();
        }

        private void chk_preSize_Checked(object sender, RoutedEventArgs e)
        {
            // Reads the checkbox's current state instead of assuming it is checked, so this body
            // and the Unchecked one are identical: the manual size, position and current-value
            // controls are enabled only while the checkbox is cleared.
            this.tbe_width.IsEnabled = !(bool)this.chk_preSize.IsChecked;
            this.tbe_height.IsEnabled = !(bool)this.chk_preSize.IsChecked;
            this.tbe_PointX.IsEnabled = !(bool)this.chk_preSize.IsChecked;
            this.tbe_PointY.IsEnabled = !(bool)this.chk_preSize.IsChecked;
            this.btn_CurrentValue.IsEnabled = !(bool)this.chk_preSize.IsChecked;
        }

        private void chk_preSize_Unchecked(object sender, RoutedEventArgs e)
        {
            // Same body as chk_preSize_Checked, so both transitions leave the controls in a state
            // that matches the checkbox.
            this.tbe_width.IsEnabled = !(bool)this.chk_preSize.IsChecked;
            this.tbe_height.IsEnabled = !(bool)this.chk_preSize.IsChecked;
            this.tbe_PointX.IsEnabled = !(bool)this.chk_preSize.IsChecked;
            this.tbe_PointY.IsEnabled = !(bool)this.chk_preSize.IsChecked;
            this.btn_CurrentValue.IsEnabled = !(bool)this.chk_preSize.IsChecked;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 上ボタンの動作
        /// </summary>
        private void Lowering()
        {
            // Increments the shift shown in the box with no upper limit; an empty box is left
            // alone, and other text that is not an integer makes int.Parse throw.
            if (!string.IsNullOrEmpty(tbe_shift.Text))
            {
                int tekitou = int.Parse(tbe_shift.Text);
                tekitou++;
                tbe_shift.Text = tekitou.ToString();
            }
        }

        /// <summary>
        /// 下ボタンの動作
        /// </summary>
        private void Raising()
        {
            // Decrements the shift, but not below 0, since the box holds only the magnitude and
            // the sign comes from the radio buttons.
            if (!string.IsNullOrEmpty(tbe_shift.Text))
            {
                int tekitou = int.Parse(tbe_shift.Text);
                if (tekitou > 0)
                {
                    tekitou--;
                    tbe_shift.Text = tekitou.ToString();
                }
            }
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // After the first repeat the interval drops to 150 ms, so holding a button gives one
            // step at once, another after 600 ms, then one every 150 ms.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 150);
            if (updown)
            {
                Lowering();
            }
            else
            {
                Raising();
            }
        }

        private void btn_savefolder_Click(object sender, RoutedEventArgs e)
        {
            // The chosen folder goes into tb_savefolder, from which btn_ok_Click saves
            // status.SpecFolder.
            OpenFolderDialogEx(tb_savefolder);
        }

        /// <summary>
        /// Preview events are used because a WPF Button handles the ordinary mouse-down event
        /// itself; this one steps once at once, then starts the timer for repeats.
        /// </summary>
        private void btn_shift_up_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            updown = true;
            Lowering();
            dispatcherTimer.Start();
        }

        private void btn_shift_up_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Stopping alone would leave the 150 ms repeat rate, so the initial 600 ms delay is
            // restored for the next press.
            dispatcherTimer.Stop();
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, interval);
        }

        private void btn_shift_down_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marks the direction for the tick handler before the first step and the timer start.
            updown = false;
            Raising();
            dispatcherTimer.Start();
        }

        private void btn_shift_down_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Same reset as the up button, since both buttons share one timer.
            dispatcherTimer.Stop();
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, interval);
        }
    }
}

/*
 * Dialog for editing the saved Niconico mail and password. The constructor resolves a config file
 * named after the executable in its own folder, loads the saved Status through FileEdit and shows
 * the two values. The button copies the edited values back, writes the file and closes the dialog
 * with a true result. A url argument naming an existing file sets fn to that file's name without
 * extension.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Reflection;

namespace Cometan
{
    /// <summary>
    /// Form_Nico.xaml の相互作用ロジック
    /// </summary>
    public partial class form_Nico : Window
    {
        // .exeのPath
        private static Assembly MyAssembly = Assembly.GetEntryAssembly();
        /// <summary>
        /// The folder of the entry assembly is where the .cfg file lives.
        /// </summary>
        private string dir_path = Path.GetDirectoryName(MyAssembly.Location);
        private string conf_file = Path.GetFileNameWithoutExtension(MyAssembly.Location) + ".cfg";

        private Status myStatus;
        private FileEdit fEdit;
        private Niconico_Comment nc;

        /// <summary>
        /// filename
        /// </summary>
        private string fn = "";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public form_Nico(string url)
        {
            InitializeComponent();

            // Only a drive root such as "C:\" (length 3) already ends with a separator, while
            // "C:\App" becomes "C:\App\".
            if (dir_path.Length > 3)
            {
                // ルート以外は末尾に区切り文字を付ける
                dir_path = dir_path + "\\";
            }
            // The result is an absolute path, the executable's folder plus "<exe name>.cfg".
            conf_file = dir_path + conf_file;

            //StatusClass初期化
            myStatus = new Status();

            //FileEditclass初期化
            fEdit = new FileEdit();

            nc = new Niconico_Comment();

            // Must run after myStatus and fEdit are created, because it reads and fills both.
            write_str();

            if (!string.IsNullOrWhiteSpace(url))
            {
                // urlが空でないとき
                // urlがファイルシステムを表す場合は、"file://"を削除する
                if (url.Contains("file://"))
                {
                    url = url.Replace("file://", "");
                }
                if (File.Exists(url))
                {
                    // fn stays "" unless the path exists on disk.
                    fn = Path.GetFileNameWithoutExtension(url);
                }
            }
        }

        /// <summary>
        /// フォーム上の文字列を設定する
        /// </summary>
        private void write_str()
        {
            if (File.Exists(conf_file))
            {
                // Without a config file the form shows the defaults of a new Status.
                myStatus.Copy(fEdit.ReadStatus(conf_file));
            }
            tb_mail.Text = myStatus.nico_mail; // Mail
            pb_password.Password = myStatus.nico_pass; // Password

        }


        /// <summary>
        /// 設定データをファイルに保存し、フォームを閉じる
        /// </summary>
        private void btn_download_Click(object sender, RoutedEventArgs e)
        {
            // 入力内容を反映する
            myStatus.nico_mail = tb_mail.Text;
            myStatus.nico_pass = pb_password.Password;

            // 設定をファイルに保存する
            fEdit.WriteStatus(conf_file, myStatus);

            // In WPF, setting DialogResult is only allowed on a window opened with ShowDialog and
            // otherwise throws InvalidOperationException.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Double型に変換可能かどうかをチェックする
        /// </summary>
        /// <param name="input">チェックする文字列</param>
        private static Boolean CheckDouble(string input)
        {
            double d;
            // NumberStyles.Any with a null provider uses the current culture, so thousands
            // separators, currency symbols and exponents are accepted.
            return double.TryParse(input, System.Globalization.NumberStyles.Any, null, out d);
        }
    }
}

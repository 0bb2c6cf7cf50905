/*
 * Shows a login dialog for one plugin in the parent window's plugins list, picked by the index
 * passed in. _Loaded fills in the account name and password saved under the plugin's viewName,
 * then load fetches a captcha image. Click_login copies the credentials into the plugin and calls
 * LoginAsync with the typed code. A null result marks the plugin as logged in and closes the
 * dialog with DialogResult true. Any other result shows the message and loads a new captcha.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cometan2
{
    /// <summary>
    /// VdCodeWindows.xaml の相互作用ロジック
    /// </summary>
    public partial class VdCodeWindows : Window
    {
        MainWindow Parent;
        int PluginPos;
        public VdCodeWindows(MainWindow m, int Num = -1)
        {
            InitializeComponent();
            this.Parent = m;
            this.PluginPos = Num;
            this.Owner = GetWindow(Parent);
        }

        void _Loaded(object s, RoutedEventArgs e)
        {
            // Saved accounts are keyed by viewName and hold the name and a protected password,
            // which SaveStatus.Unprotect turns back into text for the box.
            if (this.Parent.status.pluginsAccount.ContainsKey(Parent.plugins[PluginPos].viewName))
            {
                var t = this.Parent.status.pluginsAccount[Parent.plugins[PluginPos].viewName];
                this.tb_login.Text = t.Key;
                this.pb_pass.Password = SaveStatus.Unprotect(t.Value);
            }
            load();
        }
        async void load()
        {
            // The grid stays disabled while the captcha downloads, and finally re-enables it
            // whether the fetch worked or not.
            grid_main.IsEnabled = false;
            Title = "認証コードをロードしています・・・";
            Image img = img_vdcode;
            try
            {
                img.Source = _Bitmap.ToBitmapSource(await Parent.plugins[PluginPos].GetCaptchaAsync());
                Title = "ログイン";
            }
            catch {
                // The failure text stays in the title, so the user learns the captcha is missing.
                Title = "認証コードをロードできませんでした。";
            }
            finally {
                grid_main.IsEnabled = true;
            }
        }

        private void _GotKeyboardFocus(object b, KeyboardFocusChangedEventArgs e)
        {
            IsOSK();
        }
        private void pb_pass_GotKeyboardFocus(object b, KeyboardFocusChangedEventArgs e)
        {
            IsOSK();
        }
        private void tb_vdcode_GotKeyboardFocus(object b, KeyboardFocusChangedEventArgs e)
        {
            IsOSK();
        }
        void IsOSK()
        {
            // The touch keyboard starts only when the status flag IsOSK is set, and errors from
            // starting it are ignored.
            if (Parent.status.IsOSK)
            {
                try { System.Diagnostics.Process.Start(@"C:\Program Files\Common Files\microsoft shared\ink\TabTip.exe"); }
                catch { }
            }
        }


        async void Click_login(object b, RoutedEventArgs e)
        {
            string Login, Pass, VdCode;
            string error;
            Login = tb_login.Text;
            Pass = pb_pass.Password;
            VdCode = tb_vdcode.Text;

            if (string.IsNullOrWhiteSpace(Login) || string.IsNullOrWhiteSpace(Pass) || string.IsNullOrWhiteSpace(VdCode))
            {
                MessageBox.Show("入力項目が足りません");
                return;
            }
            error = "";

            grid_main.IsEnabled = false;
            try
            {
                // LoginAsync takes only the captcha code, so the name and password must be set on
                // the plugin first.
                Parent.plugins[PluginPos].account = Login;
                Parent.plugins[PluginPos].password = Pass;

                error = await Parent.plugins[PluginPos].LoginAsync(VdCode);

            }
            catch
            {
                error = "ログインできません";
            }
            finally
            {
                grid_main.IsEnabled = true;
            }
            // A null result means success; any string is an error message, including the fallback
            // set when LoginAsync throws.
            if (error == null)
            {
                MessageBox.Show("ログイン成功");
            }
            else
            {
                MessageBox.Show(error);
                load();
                return;
            }
            // isLogin is set only on the success path, and DialogResult true reports success to
            // whoever called ShowDialog.
            Parent.plugins[PluginPos].isLogin = true;
            this.DialogResult = true;
            this.Close();
        }
    }
}

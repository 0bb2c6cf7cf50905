/*
 * Shows a small name-entry dialog and hands the typed name back to the window that opened it, and
 * also holds a hyperlink control and an update check. Enter or OK sends the text to the Rename
 * overload that matches the owner's exact runtime type; on success that overload writes the name
 * into a field of the owner and closes the dialog with a true result. The Version type reads the
 * running assembly's file version into a static number. That number names the next release's
 * archive and forms the user agent for downloads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cometan2{
	public partial class TextBoxWindow : System.Windows.Window {
		private Window _owner;

		/// <summary>
		/// When set, each keyboard focus on the text box starts the touch keyboard.
		/// </summary>
		private bool osk;
		/// <summary>
		/// When set, a name for the main window is refused if a preset already has it.
		/// </summary>
		private bool preReg;

		/// <summary>( System.Windows.Window , string , bool , string , bool ) :  void</summary>
		/// <param name="owner">[_owner]呼び出し元</param>
		/// <param name="oldname">[sbox.Text]名称指定に使用する文字</param>
		/// <param name="osk">[isOSK]タッチパネル用テンキー入力 有効</param>
		/// <param name="title">[owner.xaml_inputbox.Title]ウィンドウタイトルテキスト</param>
		/// <param name="pre">[owner.advPres.isRegist]既存プリセットとの被りを考慮する</param>
		public TextBoxWindow(System.Windows.Window owner, string oldname, bool osk, string title = "名前の変更", bool pre = false){
			InitializeComponent();

			_owner = owner;
			this.osk = osk;
			// Makes the calling window the dialog's owner, so the dialog stays in front of it.
			Owner = System.Windows.Window.GetWindow(_owner);
			this.tb_rename.Text = oldname;
			Title = title;

			this.preReg = pre;
		}
		/// <summary>( object , RoutedEventArgs ) :  void</summary>
		private void TextBoxWindow_Loaded(object sender, RoutedEventArgs e){
			this.tb_rename.Focus();
			// Selecting the old name lets the first keystroke replace it.
			this.tb_rename.SelectAll();
		}

		/// <summary>( object , KeyEventArgs ) :  void</summary>
		private void tb_rename_KeyDown(object sender, KeyEventArgs e){
			if(e.Key == Key.Return){
				string temp = this.tb_rename.Text;

				// Matches exact types only, so an owner of any other type gets no action on Enter.
				if(_owner.GetType() == typeof(PlayListWindow)){
					Rename((PlayListWindow)_owner, temp);
					return;
				}
				if(_owner.GetType() == typeof(MainWindow)){
					Rename((MainWindow)_owner, temp);
				}
			}
		}

		/// <summary>( MainWindow , string ) :  void</summary>
		/// <param name="w">呼び出し元のウィンドウオブジェクト</param>
		/// <param name="e">新しい名称</param>
		private void Rename(MainWindow w, string e){
			// With pre-registration off, any text, even empty, is accepted.
			if(this.preReg){
				if(w.advPres.SameName(e)){
					System.Windows.MessageBox.Show("同じ名前のプリセットが存在します");
					return;
				}
			}
			w.temp = e;
			// A modal caller sees true from ShowDialog and then reads the name from its temp
			// field.
			DialogResult = true;
			Close();
		}
		/// <summary>( PlayListWindow , string ) :  void</summary>
		/// <param name="w">呼び出し元のウィンドウオブジェクト</param>
		/// <param name="e">新しいファイル名</param>
		private void Rename(PlayListWindow w, string e){
			// An empty name cancels rather than refusing, so the caller sees false.
			if(string.IsNullOrEmpty(e)){
				DialogResult = false;
				Close();
				return;
			}
			// The folder is joined to the name with no separator, so it must already end with one.
			var path = ((PlayListWindow)w).playFolder;

			//出力ファイル名指定
			if(System.IO.File.Exists(path + e + ".xml")){
				System.Windows.MessageBox.Show("同じ名前のファイルが存在します");
				return;
			}
			// The name is stored without the .xml extension that was used for the existence check.
			w.newfilename = e;
			DialogResult = true;
			Close();
		}

		/// <summary>( object , RoutedEventArgs ) :  void</summary>
		private void tb_OK_Click(object sender, RoutedEventArgs e){
			string temp = this.tb_rename.Text;

			if(_owner.GetType() == typeof(PlayListWindow)){
				Rename((PlayListWindow)_owner, temp);
				return;
			}
			if(_owner.GetType() == typeof(MainWindow)){
				Rename((MainWindow)_owner, temp);
			}
		}

		/// <summary>( object , RoutedEventArgs ) :  void</summary>
		private void tb_Cancel_Click(object sender, RoutedEventArgs e){
			// No DialogResult is set, so a modal caller sees false.
			this.Close();
		}

		/// <summary>() :  void</summary>
		private void DispOnScreenKeyborad(){
			if(osk){
				// Opens the touch keyboard each time the box gets focus, but only in on-screen
				// keyboard mode. A failure to start it is ignored, as in the other windows.
				try{
					System.Diagnostics.Process.Start(@"C:\Program Files\Common Files\microsoft shared\ink\TabTip.exe");
				}catch{
				}
			}
		}

		/// <summary>( object , KeyboardFocusChangedEventArgs ) :  void</summary>
		private void tb_rename_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e){
			DispOnScreenKeyborad();
		}
	}
	public partial class textHyperLink : System.Windows.Controls.UserControl{
		// リンクを押されたときの動作
		private void navigate(object sender, System.Windows.RoutedEventArgs e){
			// 押されたHyperTextオブジェクトを取得
			System.Windows.Documents.Hyperlink hyperlink = (System.Windows.Documents.Hyperlink)sender;
			try{
				// HyperTextオブジェクトからリンクを取得してブラウザを開く
				System.Diagnostics.Process.Start(hyperlink.NavigateUri.ToString());
			}catch{
			}
		}
		public textHyperLink(string text,string url){
			InitializeComponent();
			this.tb_tag.Text = text;
			// Throws if the url is not an absolute URI.
			this.link_tag.NavigateUri = new System.Uri(url);
		}
	}
	public class Version{
		/// <summary>サイトURI root</summary>
		public const string site_url = "http://downloads.example/";
		/// <summary>config_data_lofder File version</summary>
		public const string cfg_version = "1.0";
		/// <summary>File version int-Check</summary>
		public static int current_Number;
		/// <summary>通信時のUserAgent</summary>
		private static string userAgent { get { return string.Concat("Cometan", current_Number.ToString()); } }
		/// <summary>ビルド入力＆バージョン解析：設定</summary>
		public Version(){
			var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(
				System.Reflection.Assembly.GetExecutingAssembly().Location);
			// Drops the dots, so file version 1.2.3 becomes 123.
			current_Number = int.Parse(info.FileVersion.Replace(".", ""));
		}
		/// <summary>文字列 to uri Cometan</summary>
		public string NextVersion(){
			// The next number must have at least three digits, because the first three are
			// indexed. For example, 123 becomes 124, which gives cometan1.2.4.zip.
			var nextnum = current_Number+1;
			var text = nextnum.ToString();
			return "cometan"+text[0]+"."+text[1]+"."+text[2]+".zip";
		}
		/// <summary>サーバデータバージョン check</summary>
		public static async System.Threading.Tasks.Task<bool> CheckFile(){
			// Constructing a Version here fills the static current number before it is used.
			var newUrl = site_url + new Version().NextVersion();
			// This clears the default proxy for every later WebRequest in the process, not just
			// this one.
			System.Net.WebRequest.DefaultWebProxy = null;

			try{
				var code = await Connect_HttpStatus(newUrl);
				int st = (int)code;
				//errorの場合 return False
				if(st >= 400) return false;
			}catch{
				return false;
			}
			return true;
		}
		/// <summary>html解析 バージョン取得</summary>
		private static int serverVersion(string html){
			try{
				System.Text.RegularExpressions.MatchCollection 
					matc = System.Text.RegularExpressions.Regex.Matches(html, "latest=[0-9]+");
				if(matc.Count > 0){
					// Skips the seven characters of latest=, so latest=125 gives 125. No match or
					// an unparsable number gives 0.
					var s = matc[0].Value.Substring(7);
					return int.Parse(s);
				}
			}catch{
			}
			return 0;
		}
		/// <summary>非同期 クライアント接続 statuscode</summary>
		private async static System.Threading.Tasks.Task<System.Net.HttpStatusCode> Connect_HttpStatus(string url){
			var req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
			// Gives up after 3000 ms. The response is closed in all cases, and only its status
			// code is returned.
			req.Timeout = 3000;
			System.Net.HttpWebResponse res = null;
			var status = default(System.Net.HttpStatusCode);

			try{
				res = (System.Net.HttpWebResponse)(await req.GetResponseAsync());
				status = res.StatusCode;
			}finally{
				if(res != null) res.Close();
			}
			return status;
		}
		/// <summary>非同期 クライアント接続 stream</summary>
		private async static System.Threading.Tasks.Task<string> Connect_Async(string url,
			System.Net.CookieContainer cookie = null){

			try{
				System.Net.HttpWebRequest req =(System.Net.HttpWebRequest)
					 System.Net.WebRequest.Create(url);

				if(cookie != null){
					req.CookieContainer = cookie;
				}

				req.ReadWriteTimeout = 9000;
				req.Timeout = 3000;
				// Sends Cometan plus the current number, or Cometan0 if no Version has been
				// constructed yet.
				req.UserAgent = Cometan2.Version.userAgent;

				//非同期 BeginGetResponseの呼出し
				//async(return) EndGetResponse
				using(System.Net.WebResponse res = await req.GetResponseAsync()){
					using(System.IO.Stream reStm = res.GetResponseStream()){
						// 文字コード UTF-8 指定
						using(System.IO.StreamReader sr = new System.IO.StreamReader(reStm, System.Text.Encoding.GetEncoding("UTF-8"))){
							return await sr.ReadToEndAsync();
						}
					}
				}
			}catch{}
			// Any failure, including a timeout or a bad URL, yields an empty string instead of an
			// exception.
			return "";
		}
	}
	/// <summary>
	/// Niconico Login Account
	/// </summary>
	public partial class UserAccount : System.Windows.Controls.UserControl{
		public UserAccount(){
			this.InitializeComponent();
		}
	}
	/// <summary>
	/// append info
	/// </summary>
	public partial class UserAppend : System.Windows.Controls.UserControl{
		public UserAppend(){
			this.InitializeComponent();
		}
	}
}

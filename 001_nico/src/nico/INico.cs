/*
 * Implements the CommentIPlugin contract for one video site by forwarding each operation to static
 * Nico helpers. Account, password, timeout and a cookie container live in instance properties and
 * are passed into the login and comment calls. Fetching or posting comments first tries a login
 * when isLogin is false, and returns an empty string if that still fails. It then picks the
 * channel or regular helper from the form of the video ID. Changing the account or password clears
 * isLogin, so the next comment call logs in again.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using CommentPlugin;
using System.Net;
using System.Xml;
using System.Web;
using System.Threading.Tasks;
using System.Drawing;

namespace nico {
    public class INico : CommentIPlugin {
        #region 実装部分
        #region プロパティ
        //-----表示に使用
        public string viewName {
            get { return "nico"; }
        }
        public string fileTag {
            get { return "nico"; }
        }
        //-----実際の取得・送信に使われる文字列
        public string siteURL {
            get { return "http://www.nicovideo.jp/"; }
        }
        public string siteName {
            get { return "ニコニコ動画"; }
        }

        private bool _isAppend = false;
        public bool isAppend {
            get { return _isAppend; }
            set { _isAppend = value; }
        }
        public bool canAppend {
            get { return true; }
        }

        /// <summary>
        /// Only stored and exposed here; canLimit reports false, and the comment fetch below sends
        /// fixed strings instead of this value.
        /// </summary>
        private int _limit = 1000;
        public int limit {
            get { return _limit; }
            set { _limit = value; }
        }
        public bool canLimit {
            get { return false; }
        }

        /// <summary>
        /// Passed unchanged to each Nico login, comment and movie-info call.
        /// </summary>
        private double _timeout = 10000;
        public double timeout {
            get { return _timeout; }
            set { _timeout = value; }
        }

        /// <summary>
        /// The same container is handed to login and to every comment call, so any cookies it
        /// gathers are shared by later requests; replacing it does not clear isLogin.
        /// </summary>
        private CookieContainer _container = new CookieContainer();
        //-----これだけ書き込めればログインする可能性がある。主にInPtに使用
        public CookieContainer container {
            get { return _container; }
            set { _container = value; }
        }

        private bool _isLogin = false;
        public bool isLogin {
            get { return _isLogin; }
            set { _isLogin = value; }
        }
        //-----ログインが必要かどうか。必要なければ"getArticle"はキャプチャ、パスワードなしで呼ばれる
        public bool needLogin {
            get { return true; }
        }

        //-----キャプチャを使うかどうか。CaptchaデータはgetCaptchaで取得する
        public bool needCaptcha {
            get { return false; }
        }
        public bool needCaptcha_Get {
            get { return false; }
        }
        public bool needCaptcha_Post {
            get { return false; }
        }
        public bool needCaptcha_MovieInfo {
            get { return false; }
        }

        private string _account = "";
        public string account {
            get { return _account; }
            // Only a real change clears isLogin; assigning the same value keeps the current
            // session.
            set { if (_account != value) { isLogin = false; }; _account = value; }
        }
        private string _password = "";
        public string password {
            get { return _password; }
            set { if (_password != value) { isLogin = false; }; _password = value; }
        }
        #endregion

        public string MovieURL(string MovieId) {
            return Nico.GetMovieURL(MovieId);
        }
        public string TagURL(string TagName) {
            return Nico.GetTagURL(TagName);
        }
        public string SearchURL(string Keyword) {
            return Nico.GetSearchURL(Keyword);
        }

        public async Task<string> LoginAsync(string code = null) {
          try {
            // Cleared first, so an exception swallowed by the empty catch leaves the plugin logged
            // out.
            isLogin = false;
            string ret = await Nico.LoginAsync(account, password, container, timeout);
            // Success is judged only by the helper returning exactly the siteURL string; any other
            // result counts as failure.
            if (ret == siteURL){
              isLogin = true;
            }else{
              isLogin = false;
            }
          }catch{}

          // Returns an empty string in every case; callers learn the outcome from isLogin.
          return "";
        }

        public async Task<string> GetCommentAsync(string MovieId, int Limit) {
          // One login attempt per call; if it fails, the method returns an empty string without
          // requesting comments.
          if(!isLogin){await LoginAsync();}
          if(!isLogin){return "";}
          try {
            // IDs longer than nine characters take the channel path, shorter ones and "sm" IDs the
            // regular video path; for example a seven-character ID takes the regular path.
            if(MovieId.Length > 9 && !MovieId.StartsWith("sm")){
              return await Nico.GetChCommentAsync(MovieId, container, timeout, null, "900", "100", "1000");
            }else{
              return await Nico.GetSmCommentAsync(MovieId, container, timeout, null, "900", "100", "1000");
            }
          }catch{}

          // Reached when the fetch throws, giving the same empty string as a failed login.
          return "";
        }


        public async Task<string> PostCommentAsync(string MovieId, string comment, string mail, long vpos) {
          // Login handling matches GetCommentAsync, so an empty string here means the post was
          // never attempted.
          if(!isLogin){await LoginAsync();}
          if(!isLogin){return "";}
          // A failed post throws to the caller.
          if (MovieId.Length > 9 && !MovieId.StartsWith("sm")) {
              return await Nico.PostChCommentAsync(MovieId, vpos, mail, comment, container, timeout);
          } else {
              return await Nico.PostSmCommentAsync(MovieId, vpos, mail, comment, container, timeout);
          }
        }

        public async Task<XmlDocument> GetMovieInfoAsync(string MovieId) {
          try{
            return await Nico.GetMovieInfoAsync(MovieId, timeout);
          }catch{
            // Any failure yields an empty document rather than null or an exception.
            return new XmlDocument();
          }
        }

        public async Task<string> CheckUpdateAsync() {
          FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
          int version = Int32.Parse(fileVersion.FileVersion.Replace(".",""));
          return version.ToString();
        }

        public async Task<Bitmap> GetCaptchaAsync() {
          // Always null, consistent with needCaptcha and its variants all reporting false.
          return null;
        }

        public async Task<string> DebugAsync(string arg) {
          return null;
        }
        #endregion
    }
}

/*
 * Adapts the Nosub site to the CommentPlugin.CommentIPlugin contract, with fixed capability flags
 * and site identity, and forwards each network operation to the static Nosub helpers. The same
 * CookieContainer instance goes to every helper call, so cookies set during login are sent with
 * later comment, post and movie-info requests. Comment, post and movie-info requests each call
 * LoginAsync first when isLogin is false. Posting lets exceptions reach the caller, while the
 * other operations turn failures into empty results.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Net;
using System.Threading.Tasks;

namespace nosub
{
    public class INosub : CommentPlugin.CommentIPlugin
    {
        public string viewName { get { return "nosub"; } }
        public string fileTag { get { return "nosb"; } }
        public string siteURL { get { return "http://www.nosub.tv/"; } }
        public string siteName { get { return "Nosub"; } }

        public bool canAppend { get { return false; } }
        public bool canLimit { get { return false; } }
        public bool needLogin { get { return true; } }
        public bool needCaptcha { get { return false; } }
        public bool needCaptcha_Get { get { return false; } }
        public bool needCaptcha_Post { get { return false; } }
        public bool needCaptcha_MovieInfo { get { return false; } }

        private bool m_Append;
        public bool isAppend { get { return m_Append; } set { m_Append = value; } }
        private int m_Limit = 1000;
        public int limit
        {
            get { return m_Limit; }
            set { m_Limit = value; }
        }
        private double m_Timeout = 10000;
        public double timeout
        {
            get { return m_Timeout; }
            set { m_Timeout = value; }
        }
        /// <summary>
        /// Replacing the container drops the cookies of the current session, but the setter leaves
        /// isLogin unchanged.
        /// </summary>
        private CookieContainer m_Container = new CookieContainer();
        public CookieContainer container
        {
            get { return m_Container; }
            set { m_Container = value; }
        }
        private bool m_isLogin;
        public bool isLogin { get { return m_isLogin; } set { m_isLogin = value; } }
        private string m_account = "";
        public string account
        {
            get { return m_account; }
            set
            {
                // isLogin is cleared only when the value actually changes, so assigning the same
                // account again keeps the current session.
                if (m_account != value) this.isLogin = false;
                m_account = value;
            }
        }
        private string m_password = "";
        public string password
        {
            get { return m_password; }
            set
            {
                if (m_password != value) this.isLogin = false;
                m_password = value;
            }
        }


        public string MovieURL(string MovieId) { return Nosub.GetMovieURL(MovieId); }
        public string TagURL(string TagName) { return Nosub.GetTagURL(TagName); }
        public string SearchURL(string Keyword) { return Nosub.GetSearchURL(Keyword); }


        /// <summary>
        /// ログイン
        /// code授受は今は意味がない。将来性。
        /// </summary>
        public async Task<string> LoginAsync(string code = null)
        {
            var result = string.Empty;
            try
            {
                // The helper signals success with an empty string; any other text, or an exception
                // turned into "fail", leaves isLogin false.
                result = await Nosub.LoginAsync(account, password, this.container, timeout);
            }
            catch { result = "fail"; }
            isLogin = string.IsNullOrEmpty(result);
            // The outcome is reported only through isLogin, because the return value is empty
            // whether the login succeeded or failed.
            return "";
        }


        /// <summary>
        /// コメント取得
        /// </summary> 
        /// <param name="MovieId">動画ID</param>
        /// <param name="Limit">未使用</param>
        public async Task<string> GetCommentAsync(string MovieId, int Limit)
        {
            // If this login fails, the request below is still sent with whatever cookies the
            // container holds.
            if (!isLogin)
            {
                await this.LoginAsync();
            }
            try
            {
                // Any exception from the fetch becomes an empty string instead of reaching the
                // caller.
                return await Nosub.GetCommentAsync(MovieId, this.container, this.timeout);
            }
            catch { return ""; }
        }


        /// <summary>
        /// コメント投稿
        /// </summary> 
        /// <param name="MovieId">動画ID</param>
        /// <param name="comment">コメント本文</param>
        /// <param name="mail">コメントのコマンド</param>
        /// <param name="vpos">コメント位置</param>
        public async Task<string> PostCommentAsync(string MovieId, string comment, string mail, long vpos)
        {
            if (!isLogin)
            {
                await this.LoginAsync();
            }
            // A failed post throws to the caller.
            await Nosub.PostCommentAsync(MovieId, vpos, mail, comment, this.container, this.timeout);
            return "";
        }


        /// <summary>
        /// 動画情報取得
        /// </summary>
        /// <param name="MovieId">動画ID</param>
        /// <returns>XML</returns>
        public async Task<XmlDocument> GetMovieInfoAsync(string MovieId)
        {
            // Created before the requests so that a failure in either step below returns an empty
            // document rather than null.
            var xdoc = new System.Xml.XmlDocument();
            if (!isLogin)
            {
                await this.LoginAsync();
            }
            try
            {
                // The page is fetched first, then a second helper call converts it to XML using
                // the same container and timeout.
                var ret = await Nosub.GetMoviePageAsync(MovieId, this.timeout, this.container);
                xdoc = await Nosub.PageToXml(MovieId, ret, this.container, this.timeout);
            }
            catch { }
            return xdoc;
        }


        /// <summary>
        /// プラグインバージョン
        /// </summary>
        public async Task<string> CheckUpdateAsync()
        {
            var fv = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var version = int.Parse(fv.FileVersion.Replace(".", ""));
            return version.ToString();
        }


        /// <summary>
        /// 認証画像取得
        /// </summary>
        public async Task<Bitmap> GetCaptchaAsync()
        {
            // Always null, in line with needCaptcha and its variants all being false.
            return null;
        }


        /// <summary>
        /// ログ取得
        /// </summary>
        public async Task<string> DebugAsync(string arg)
        {
            return null;
        }

    }
}

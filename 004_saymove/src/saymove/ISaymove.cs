/*
 * Adapts the comment-plugin interface to SayMove! by passing movie IDs, tags, keywords and
 * comments to static Saymove methods. Every network call receives the shared timeout property. The
 * get and movie-info methods catch any exception and return an empty value. Posting lets
 * exceptions reach the caller. Login and captcha members return empty or null results, and the
 * flags report that neither is required. The version check reads this assembly's own file version.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Net;
using System.Diagnostics;
using System.Reflection;
using System.Xml;

namespace saymove
{
    public class ISaymove : CommentPlugin.CommentIPlugin
    {
        public string viewName { get { return "saymove"; } }
        public string fileTag { get { return "saym"; } }

        public string MovieURL(string MovieId) { return Saymove.GetMovieURL(MovieId); }
        public string TagURL(string TagName) { return Saymove.GetTagURL(TagName); }
        public string SearchURL(string Keyword) { return Saymove.GetSearchURL(Keyword); }

        public string siteURL { get { return "http://say-move.org/"; } }
        public string siteName { get { return "SayMove!"; } }

        public bool canAppend { get { return false; } }
        public bool canLimit { get { return false; } }

        public bool isAppend { get; set; }
        public int limit { get; set; } = 1000;

        /// <summary>
        /// This default is passed unchanged to every Saymove network call in this class.
        /// </summary>
        public double timeout { get; set; } = 10000.0;

        public bool needLogin { get { return false; } }

        public CookieContainer container { get; set; } = new CookieContainer();

        public bool isLogin { get; set; } = false;

        public string account { get; set; } = "";
        public string password { get; set; } = "";

        public async Task<string> LoginAsync(string code = null)
        {
            return "";
        }

        public async Task<string> GetCommentAsync(string MovieId, int Limit)
        {
            try
            {
                // Any failure, including a timeout, becomes an empty string, so callers cannot
                // tell an error from a movie with no comments.
                return await Saymove.GetCommentAsync(MovieId, timeout);
            }
            catch {}
            return "";
        }

        public async Task<string> PostCommentAsync(string MovieId, string comment, string mail, long vpos)
        {
            // Saymove takes vpos before mail and comment, unlike this method's own parameter
            // order. A failed post throws to the caller.
            await Saymove.PostCommentAsync(MovieId, vpos, mail, comment, timeout);
            return "";
        }

        public bool needCaptcha { get { return false; } }
        public bool needCaptcha_Get { get { return false; } }
        public bool needCaptcha_Post { get { return false; } }
        public bool needCaptcha_MovieInfo { get { return false; } }

        public async Task<XmlDocument> GetMovieInfoAsync(string MovieId)
        {
            try
            {
                return await Saymove.GetMovieInfoAsync(MovieId, timeout);
            }
            catch {}
            // On failure an empty XmlDocument is returned, not null, so callers can read it
            // without a null check.
            return new XmlDocument();
        }

        public async Task<string> CheckUpdateAsync()
        {
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            int ver = Int32.Parse(fileVersionInfo.FileVersion.Replace(".", ""));
            return ver.ToString();
        }

        /// <summary>
        /// Returns null, consistent with every needCaptcha flag being false.
        /// </summary>
        public async Task<Bitmap> GetCaptchaAsync() { return null; }
        public async Task<string> DebugAsync(string arg) { return null; }
    }
}

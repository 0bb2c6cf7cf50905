/*
 * Talks to Niconico over HTTP. Login posts mail and password as a form and keeps the session in
 * cookie_login, and GetVideoInfo parses the getflv reply to find the message server (ms) and
 * thread_id. GetComment posts a thread request for up to the latest 1000 comments and returns the
 * XML. SendComment first reads the newest comment to get last_res and ticket, then fetches a
 * postkey for that comment block and posts a chat element. Both public entry points call Login
 * first, and most failures become a null result or a silent return.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Web;
using System.Net;
using System.Xml;

namespace Cometan
{
    public class Niconico_Comment
    {
        private const string LOGIN_URL = @"https://secure.nicovideo.jp/secure/login?site=niconico";
        private const string MOVIE_PATTERN = @"^http://www.nicovideo.jp/watch/sm(?<videoid>[0-9]+)$";
        private const string API_BASE = @"http://www.nicovideo.jp/api/getflv?v=";
        private const string POSTKEY = @"http://www.nicovideo.jp/api/getpostkey?thread=";
        /// <summary>
        /// Set only by Login; GetVideoInfo refuses to run while it is false.
        /// </summary>
        private bool login;
        public CookieContainer cookie_login;

        /// <summary>
        /// コメントを送信する
        /// </summary>
        public void SendComment(string mail, string pass, string movie_id, string comment, string opt, string vpos)
        {
            try
            {
                // Any exception from logging in, such as a network failure, is swallowed and
                // nothing is sent.
                if (!Login(mail, pass))
                    return;
            }
            catch { return; }
            // movie_id is the numeric part only; the "sm" prefix is added here.
            string movie = "sm" + movie_id;
            try
            {
                // If GetVideoInfo returns null or lacks a key, the ToString calls throw and the
                // outer catch ends the send silently.
                Hashtable data = GetVideoInfo(movie);
                string ms = data["ms"].ToString();
                string user_id = data["user_id"].ToString();
                string premium = data["is_premium"].ToString();
                // res_from="-1" asks only for the newest comment, which is needed just for its
                // thread's last_res and ticket.
                string xml = string.Format("<thread res_from=\"-{0}\" version=\"20061206\" thread=\"{1}\" />", 1, data["thread_id"]);
                string movie_xml = HttpPosts(ms, xml, cookie_login);

                //データが無ければ終了
                if (string.IsNullOrEmpty(movie_xml)) return;

                MemoryStream ms2 = new MemoryStream(Encoding.UTF8.GetBytes(movie_xml), false);
                System.Xml.XmlTextReader tr = new System.Xml.XmlTextReader(ms2);
                // With no resolver the reader does not fetch external DTDs or entities referenced
                // by the response.
                tr.XmlResolver = null;
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.Load(tr);
                string last_res = "";
                string ticket = "";
                // If several thread elements appear, the values from the last one win.
                foreach (XmlElement tagname in doc.DocumentElement)
                {
                    if (tagname.LocalName == "thread")
                    {
                        last_res = tagname.GetAttribute("last_res");
                        ticket = tagname.GetAttribute("ticket");
                    }
                }

                string postkey = "";
                // Without last_res no postkey can be requested, so nothing is sent.
                if (string.IsNullOrWhiteSpace(last_res)) return;
                postkey = GetPostKey(data["thread_id"].ToString(), last_res);
                // The reply has the form "postkey=…", and only the key after the prefix is posted.
                if (!string.IsNullOrWhiteSpace(postkey))
                    postkey = postkey.Replace("postkey=", "");
                if (!string.IsNullOrWhiteSpace(postkey))
                    SendMessage(ms, premium, postkey, user_id, ticket, opt, vpos, data["thread_id"].ToString(), comment);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The opt command string from SendComment is sent as the mail attribute. Only the message
        /// body is escaped; the other values are inserted as given. The result is true whenever no
        /// exception occurred, because the server reply is not inspected.
        /// </summary>
        private bool SendMessage(string url, string premium, string postkey, string user_id, string ticket, string mail, string vpos, string thread_id, string mes)
        {
            try
            {
                string chat = "<chat premium=\"{0}\" postkey=\"{1}\" user_id=\"{2}\" ticket=\"{3}\" mail=\"{4}\" vpos=\"{5}\" thread=\"{6}\" >{7}</chat>";
                string chat2 = string.Format(chat, premium, postkey, user_id, ticket, mail, vpos, thread_id, System.Security.SecurityElement.Escape(mes));
                HttpPosts(url, chat2, cookie_login);
            }
            catch
            {
                return false;
            }
            return true;
        }

        private string GetPostKey(string thread_id, string lastmsg)
        {
            // A non-numeric last_res makes int.Parse throw, and SendComment's catch absorbs it.
            int last_res = int.Parse(lastmsg);
            // block_no is (last_res + 1) / 100 in integer division: last_res 198 gives block 1,
            // last_res 199 gives block 2.
            string posturl = thread_id + "&block_no=" + ((last_res + 1) / 100);
            string url = POSTKEY + posturl;
            string body = HttpGet(url, cookie_login);
            if (body == null) return "";
            // A login-error page is treated like no key, so SendComment skips the post.
            if (body.IndexOf("ログインエラー") != -1) return "";
            return body;
        }

        /// <summary>
        /// コメントを取得する
        /// </summary>
        public string GetComment(string mail, string pass, string movie_id, int comment_max)
        {
            try
            {
                // null means the login failed or threw.
                if (!Login(mail, pass))
                    return null;
            }
            catch
            {
                return null;
            }
            try
            {
                //動画IDから動画情報を取得
                string movie = "sm" + movie_id;
                Hashtable data = GetVideoInfo(movie);

                string ms = data["ms"].ToString();

                //コメント受取XMLがとれなかったら終了
                string xml = string.Format("<thread res_from=\"-{0}\" version=\"20061206\" thread=\"{1}\" />", 1000, data["thread_id"]);
                // res_from="-1000" requests up to the latest 1000 comments of the thread.
                string movie_xml = HttpPosts(ms, xml, cookie_login);

                //データが無ければ終了
                if (string.IsNullOrEmpty(movie_xml)) return null;

                MemoryStream ms2 = new MemoryStream(Encoding.UTF8.GetBytes(movie_xml), false);
                System.Xml.XmlTextReader tr = new System.Xml.XmlTextReader(ms2);
                tr.XmlResolver = null;
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.Load(tr);
                // Parsing and reserialising means malformed XML throws and turns into null instead
                // of being returned raw.
                return doc.InnerXml;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// ログイン済みか
        /// </summary>
        public bool isLogin { get { return login; } }

        /// <summary>
        /// ニコニコ動画にログインする
        /// </summary>
        public bool Login(string username, string password)
        {
            Hashtable vals = new Hashtable(3);
            vals["mail"] = username;
            vals["password"] = password;
            // Convert.ToString(null) yields "", so this is sent as an empty next_url field.
            vals["next_url"] = null;

            // A fresh container on every login drops any earlier session cookies.
            cookie_login = new CookieContainer();
            // HttpPost returns null only when writing the request fails. Errors from GetResponse
            // propagate to the caller's try blocks.
            string result = HttpPost(LOGIN_URL, vals, cookie_login);
            //ログイン失敗でnullが返る
            if (result == null || result.IndexOf("ログインエラー") != -1)
            {
                // Clearing the cookies and the flag makes GetVideoInfo return null until a later
                // login succeeds.
                cookie_login = null;
                login = false;
                return false;
            }
            login = true;
            return true;
        }

        /// <summary>
        /// HTTP POST メソッド（認証付き） */
        /// </summary>
        public string HttpPost(string url, Hashtable vals, CookieContainer cc)
        {
            string str = "";
            foreach (string key in vals.Keys)
            {
                // Builds "key=value&" pairs with a trailing '&'. Hashtable order is unspecified,
                // so field order varies.
                str += string.Format("{0}={1}&", HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(Convert.ToString(vals[key])));
            }

            // ASCII is enough because UrlEncode emits only ASCII with percent escapes.
            byte[] data = Encoding.ASCII.GetBytes(str);
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.CookieContainer = cc;
            req.ContentType = "application/x-www-form-urlencoded";
            req.ContentLength = data.Length;
            req.Method = "Post";

            try
            {
                Stream reqStream = req.GetRequestStream();

                // Write the request parameters
                reqStream.Write(data, 0, data.Length);
                reqStream.Close();
            }
            catch (WebException ex)
            {
                // Both branches return null, so callers cannot tell a DNS failure from other send
                // errors.
                if (ex.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    return null;
                }
                return null;
            }

            // Return the response
            using (WebResponse res = req.GetResponse())
            {
                Stream resStream = res.GetResponseStream();
                StreamReader sr = new StreamReader(resStream, Encoding.UTF8);

                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// HTTP POST メソッド（認証付き・値が１つの場合のみ） */
        /// </summary>
        public string HttpPosts(string url, string vals, CookieContainer cc)
        {
            // The body is the caller's raw string, here thread or chat XML, encoded as UTF-8 and
            // not form-encoded despite the content type.
            byte[] data = Encoding.UTF8.GetBytes(vals);
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.CookieContainer = cc;
            req.ContentType = "application/x-www-form-urlencoded";
            req.ContentLength = data.Length;
            req.Method = "Post";

            try
            {
                Stream reqStream = req.GetRequestStream();

                // Write the request parameters
                reqStream.Write(data, 0, data.Length);
                reqStream.Close();
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    return null;
                }
                return null;
            }

            // Return the response
            using (WebResponse res = req.GetResponse())
            {
                Stream resStream = res.GetResponseStream();
                StreamReader sr = new StreamReader(resStream, Encoding.UTF8);

                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// HTTP GET メソッド （認証付き）
        /// </summary>
        public string HttpGet(string url, CookieContainer cc)
        {
            // Request
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            // The login cookies ride along. Exceptions from GetResponse reach the caller, and the
            // reader uses its default UTF-8 decoding with BOM detection.
            req.CookieContainer = cc;

            // Return the response
            WebResponse res = req.GetResponse();
            Stream resStream = res.GetResponseStream();

            StreamReader sr = new StreamReader(resStream);
            string body = sr.ReadToEnd();
            sr.Close();

            resStream.Close();

            return body;
        }

        public Hashtable GetVideoInfo(string movieId)
        {

            // Requires a prior successful Login, since the API reply depends on the session
            // cookies.
            if (!isLogin) return null;
            if (cookie_login == null) return null;

            //http://www.nicovideo.jp/api/getflv?v=sm8628149 APIのURLを作成
            string apiUrl = API_BASE + movieId;

            //動画のAPIからデータを取得する
            string apiResultQS = HttpGet(apiUrl, cookie_login);

            //URLデコード
            string apiResultQS2 = HttpUtility.UrlDecode(apiResultQS, Encoding.UTF8);

            //URLクエリデータをパースする
            Hashtable ht = new Hashtable();
            // Decoding happens before splitting, so the split works on the decoded text.
            foreach (string attr in apiResultQS2.Split('&'))
            {
                string[] temp = attr.Split('=');

                // Pairs that do not split into exactly two parts are dropped, such as a bare
                // "flag" or "a=b=c". A repeated key keeps its last value.
                if (temp.Length == 2)
                {
                    ht[temp[0]] = temp[1];
                }
            }
            return ht;
        }
    }
}

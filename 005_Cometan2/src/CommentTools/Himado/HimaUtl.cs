/*
 * Wraps a web comment service's HTTP interface: it reads movie info, posts comments, searches
 * comment groups by movie id or file name, and downloads group comments as XML. Public calls build
 * query strings and send them through GetCPPlgPage (GET) or PostCPPlgPage (POST), and both end in
 * ReadResponseAsync, which decodes the body. A typical flow runs a group search, pulls ids out of
 * the returned XmlDocument with GetGroupIds and GetMovieId, then passes the ids to GetCommentAsync
 * or GetCommentAsync2. No state is kept between calls. Read failures come back as "" or an empty
 * document, while a failed comment post throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Threading.Tasks;
using System.IO;

namespace CommentTools.Himado
{
    /// <summary>
    /// Stateless helpers. Every request is built from scratch, so calls can run concurrently
    /// without sharing headers or cookies.
    /// </summary>
    public static class HimaUtl
    {
        private const string BaseUrl = "http://himado.in/";
        private const string UserAgent = "Mozilla/5.0 (Windows; U; ja-JP) AppleWebKit/533.19.4 (KHTML, like Gecko) AdobeAIR/15.0";
        /// <summary>
        /// Timeout (ms) bounds getting the response or request stream, and ReadWriteTimeout (ms)
        /// bounds each stream read or write. Both are applied in the GET and POST helpers.
        /// </summary>
        private const int Timeout = 10000;
        private const int ReadWriteTimeout = 20000;

        //=================================
        // 公開関数
        //=================================

        /// <summary>
        /// MovieIdから動画情報を取得
        /// </summary>
        /// <param name="MovieId">取得したいMovieId</param>
        /// <returns>取得したデータ</returns>
        public static async Task<string> GetMovieInfoAsync(string MovieId)
        {
            // Plain GET with no player-style headers. On any failure the result is "" rather than
            // an exception.
            return await GetCPPlgPage(BaseUrl + "?id=" + WebUtility.UrlEncode(MovieId) + "&mode=movie");
        }

        /// <summary>
        /// MovieId,BraveTime,Mail,Commentで投稿
        /// </summary>
        /// <param name="MovieId">投稿先のMovieId</param>
        /// <param name="Vpos">投稿時間(BraveTime)</param>
        /// <param name="Mail">コメントのコマンド</param>
        /// <param name="Comment">コメント</param>
        /// <returns></returns>
        public static async Task PostCommentAsync(string MovieId, long Vpos, string Mail, string Comment)
        {
            // The pairs are sent as a form body, not a query string. MovieId, Mail and Comment are
            // URL-encoded, and Vpos goes out as its raw decimal value.
            string url = "mode=comment";
            url += "&id=" + WebUtility.UrlEncode(MovieId);
            url += "&vpos=" + Vpos.ToString();
            // UnixTime yields milliseconds, so dividing by 1000 sends whole seconds. For example,
            // 1234567890123 ms becomes 1234567890.
            url += "&adddate=" + (UnixTime() / 1000).ToString();
            url += "&mail=" + WebUtility.UrlEncode(Mail);
            url += "&comment=" + WebUtility.UrlEncode(Comment);
            await PostCPPlgPage(BaseUrl, url, true);
        }

        /// <summary>
        /// グループIdからコメントを取得
        /// </summary>
        /// <param name="groupIds">取得する配列</param>
        /// <param name="DownloadMax">最大取得コメント数</param>
        /// <param name="NicoMode">ニコ鯖形式で取得</param>
        /// <returns>取得したコメントのxml</returns>
        public static async Task<string> GetCommentAsync(string[] groupIds, int DownloadMax = 5 * 1000, bool NicoMode = false)
        {
            // An empty array returns before any request is made, which also keeps GetCommentKey
            // from summing nothing.
            if (groupIds.Length == 0) return "";

            string url = "mode=comment";
            // The nico format flag changes the response shape, which is why the attribute spacing
            // further down is applied only when it is off.
            if (NicoMode) url += "&format=nico";
            url += "&id=0";
            url = url + "&limit=" + DownloadMax.ToString();
            // All groups go in one request. The key is derived from the sum of their ids, and the
            // ids are joined with commas, e.g. group_id=10,20.
            url = url + "&key=" + GetCommentKey(groupIds);
            url += "&start=" + "0";
            url = url + "&group_id=" + string.Join(",", groupIds);
            url += "&ver=" + "20100220";

            string referer = "app:/player.swf";
            string contenttype = "text/html; charset=UTF-8";
            string accept = "text/xml, application/xml, application/xhtml+xml, text/html;q=0.9, text/plain;q=0.8, text/css, image/png, image/jpeg, image/gif;q=0.8, application/x-shockwave-flash, video/mp4;q=0.9, flv-application/octet-stream;q=0.8, video/x-flv;q=0.7, audio/mp4, application/futuresplash, */*;q=0.5, application/x-mpegURL";

            // Passing accept makes the GET helper add the player-style headers (referer, user
            // agent, flash version, keep-alive, host).
            var result = await GetCPPlgPage(BaseUrl + "?" + url, null, referer, contenttype, accept);

            // Inserts a space between a closing quote and a following u attribute, so `"x"u=`
            // becomes `"x" u=`. Without the space the attributes run together and the text is not
            // well-formed XML.
            if (!NicoMode) result = result.Replace("\"u=", "\" u=");

            return result;
        }

        /// <summary>
        /// グループIdからコメントを取得(2013/12/31 Comet4より)
        /// </summary>
        /// <param name="groupIds"></param>
        /// <param name="last_res"></param>
        /// <param name="DownloadMax"></param>
        /// <returns></returns>
        public static async Task<string> GetCommentAsync2(string[] groupIds, int[] last_res, int DownloadMax = 5 * 1000)
        {
            if (groupIds.Length == 0) return "";


            // One slot per group, filled in request order. Slots not reached because of the limit
            // stay null.
            string[] answers = new string[groupIds.Length];
            int limit = DownloadMax;
            for (int i = 0; i < groupIds.Length; i++)
            {
                string url = "mode=comment";
                url = url + "&id=0";
                // Each request asks for whatever part of the overall budget is left, not for
                // DownloadMax every time.
                url = url + "&limit=" + limit.ToString();
                url = url + "&key=" + GetCommentKey(groupIds[i]);
                url = url + "&start=" + "0";
                url = url + "&group_id=" + groupIds[i];
                url = url + "&ver=" + "20100220";

                string referer = "app:/player.swf";
                string contenttype = "text/html; charset=UTF-8";
                string accept = "text/xml, application/xml, application/xhtml+xml, text/html;q=0.9, text/plain;q=0.8, text/css, image/png, image/jpeg, image/gif;q=0.8, application/x-shockwave-flash, video/mp4;q=0.9, flv-application/octet-stream;q=0.8, video/x-flv;q=0.7, audio/mp4, application/futuresplash, */*;q=0.5, application/x-mpegURL";
                var result = await GetCPPlgPage(BaseUrl + "?" + url, null, referer, contenttype, accept);

                result = result.Replace("\"u=", "\" u=");
                answers[i] = result;
                // last_res must have an entry for every group that is visited. For example, with
                // DownloadMax 5000 and last_res {3000, 2500, 100}: the first request uses limit
                // 5000, the second uses 2000, the remaining budget drops to -500, and the loop
                // stops with the third slot left null.
                limit -= last_res[i];
                // After a break, the later answers stay null, and they are handed to UnitFile
                // that way.
                if (limit < 1) break;
            }

            // The per-group XML strings, nulls included, are handed to HimaUnit.UnitFile, and its
            // result is returned as is.
            return await HimaUnit.UnitFile(answers);
        }



        /// <summary>
        /// グループIdからkeyを計算
        /// </summary>
        /// <param name="groupIds">計算に使用するgroupId配列</param>
        /// <returns>計算したkey</returns>
        public static string GetCommentKey(string[] groupIds)
        {
            // Each id must parse as an int or int.Parse throws. Ids add up as numbers, not as
            // text.
            int sum = 0;
            for (int i = 0; i < groupIds.Length; i++) sum += int.Parse(groupIds[i]);
            // Worked example: ids {"10","20"} give 30, 30*1367 = 41010, and 41010 % 211 = 76, so
            // the key is "76".
            return ((sum * 1367 % 211).ToString());
        }

        /// <summary>
        /// グループIdからkeyを計算
        /// </summary>
        /// <param name="groupId">計算に使用するgroupId</param>
        /// <returns>計算したkey</returns>
        public static string GetCommentKey(string groupId)
        {
            // Same formula for a single id, e.g. "5" gives 6835 % 211 = 83. This matches the array
            // overload called with one element.
            int sum = int.Parse(groupId);
            return ((sum * 1367 % 211).ToString());
        }

        /// <summary>
        /// MovieIdからGroup検索
        /// </summary>
        /// <param name="MovieId">MovieId</param>
        /// <returns>Groupデータ</returns>
        public static async Task<XmlDocument> GroupSearchFromMovieIdAsync(string MovieId)
        {
            return await GroupSearchCommon(MovieId, true);
        }

        /// <summary>
        /// ファイル名からGroup検索
        /// </summary>
        /// <param name="MovieName">ファイル名</param>
        /// <returns>Groupデータ</returns>
        public static async Task<XmlDocument> GroupSearchFromMovieNameAsync(string MovieName)
        {
            return await GroupSearchCommon(MovieName, false);
        }

        /// <summary>
        /// GroupXMLからMovieIdを取得
        /// </summary>
        /// <param name="GroupXml">GroupXml</param>
        /// <returns>MovieId</returns>
        public static string GetMovieId(XmlDocument GroupXml)
        {
            string ret = "";
            XmlNodeList movie = GroupXml.GetElementsByTagName("movie");
            // Only the first movie element in the document is read. If there is none, or it lacks
            // an id, the result is "".
            if (movie.Count > 0) ret = XmlGetValue(movie[0].Attributes.GetNamedItem("id"));
            return ret;
        }

        /// <summary>
        /// GroupXMLからGroupIds配列を取得
        /// </summary>
        /// <param name="GroupXml">GroupXml</param>
        /// <returns>GroupIds配列</returns>
        public static GroupId[] GetGroupIds(XmlDocument GroupXml)
        {
            List<GroupId> list = new List<GroupId>();
            // Finds group elements at any depth. An empty or failed search document yields an
            // empty array, not null.
            XmlNodeList groups = GroupXml.GetElementsByTagName("group");
            if (groups.Count > 0)
            {
                foreach (XmlNode node in groups)
                {
                    GroupId gid = new GroupId();
                    // Every field stays a string, and a missing attribute becomes "". Callers
                    // parse last_res themselves before passing counts to GetCommentAsync2.
                    gid.id = XmlGetValue(node.Attributes.GetNamedItem("id"));
                    gid.last_res = XmlGetValue(node.Attributes.GetNamedItem("last_res"));
                    gid.rate = XmlGetValue(node.Attributes.GetNamedItem("rate"));
                    gid.source = XmlGetValue(node.Attributes.GetNamedItem("source"));
                    gid.official = XmlGetValue(node.Attributes.GetNamedItem("official"));
                    list.Add(gid);
                }
            }
            return list.ToArray();
        }

        //==============
        // 内部関数
        //==============



        //=============================
        // キーかファイル名でリクエスト
        //=============================
        private static async Task<XmlDocument> GroupSearchCommon(string key, bool isMovieId)
        {
            // Returned even when parsing fails, so callers get an empty document instead of null
            // or an exception.
            XmlDocument ret = new XmlDocument();

            string url = "";
            // The key is URL-encoded, so a file name containing & or = stays one value.
            if (isMovieId) url += "mode=commentList&" + "id=" + WebUtility.UrlEncode(key);
            else url += "mode=mySourceSearch&" + "filename=" + WebUtility.UrlEncode(key);
            url += "&ver=" + "20100220";

            // Sent as a POST body with returnUri false, so the response body is returned, or "" on
            // failure.
            string result = await PostCPPlgPage(BaseUrl, url, false);
            // These two replaces first add a space after every quote, then remove it again after
            // opening quotes (`="`). The net effect is a space after each closing quote, e.g.
            // `a="1"b="2"` becomes `a="1" b="2"`.
            result = result.Replace("\"", "\" ");
            result = result.Replace("=\" ", "=\""); //下2文でnamespaceの記述をごまかす
            // Parse errors are swallowed, leaving ret empty, so GetMovieId returns "" and
            // GetGroupIds returns no groups.
            try
            {
                ret.LoadXml(result);
            }
            catch { }
            return ret;
        }

        //=============================
        // POSTリクエスト
        //=============================
        private static async Task<string> PostCPPlgPage(string url, string postData, bool returnUri,
            CookieContainer cookies = null, string referer = null, string contentType = "application/x-www-form-urlencoded")
        {

            // postData must not be null here, because Encoding.GetBytes throws on null. The byte
            // count is taken before the request so ContentLength can be set up front.
            var bytes = Encoding.UTF8.GetBytes(postData);
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.ReadWriteTimeout = ReadWriteTimeout;
            req.Timeout = Timeout;
            req.UserAgent = UserAgent;

            // Without a supplied container each post gets a fresh, empty one, so no cookies carry
            // over between posts.
            if (cookies == null) cookies = new CookieContainer();

            if (referer != null) req.Referer = referer;
            req.CookieContainer = cookies;
            req.ContentType = contentType;
            req.Method = "POST";
            // ContentLength has to be set before the request stream is opened, and the write must
            // match it exactly.
            req.ContentLength = bytes.Length;

            // Disposing the stream finishes the body before the response is requested.
            using (var reqStream = await req.GetRequestStreamAsync())
            {
                await reqStream.WriteAsync(bytes, 0, bytes.Length);
            }

            // With returnUri set, the final URL after redirects comes back instead of the body.
            // The comment post only waits on the call and does not use the URL; its failure
            // throws.
            return await ReadResponseAsync(req, returnUri);
        }

        //=============================
        // GETリクエスト
        //=============================
        public static async Task<string> GetCPPlgPage(string url)
        {
            return await GetCPPlgPage(url, null, null, null, null);
        }

        /// <summary>
        /// The extra headers are set only when accept is given. Without accept, as in the public
        /// overload, only the method, protocol, timeouts and any cookies or content type are set.
        /// </summary>
        private static async Task<string> GetCPPlgPage(string url, CookieContainer cookies, string referer = null, string contentType = null, string accept = null)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "GET";
            req.ProtocolVersion = System.Net.HttpVersion.Version11;
            if (referer != null) req.Referer = referer;
            if (accept != null)
            {
                // Sets Referer again with the same argument, so inside this block Referer ends up
                // as referer even when it is null.
                req.Referer = referer;
                req.Accept = accept;
                req.UserAgent = UserAgent;
                req.Headers.Add("x-flash-version", "15,0,0,223");
                req.KeepAlive = true;
                req.Host = "himado.in";
            }

            if (cookies != null) req.CookieContainer = cookies;
            if (contentType != null) req.ContentType = contentType;
            req.ReadWriteTimeout = ReadWriteTimeout;
            req.Timeout = Timeout;

            return await ReadResponseAsync(req, false);
        }

        //=============================
        // HttpWebRequestアクセス共通
        //=============================
        private static async Task<string> ReadResponseAsync(HttpWebRequest request, bool returnUri)
        {
            // GetResponse is blocking, so it runs on a thread-pool task to keep the caller's
            // thread free. GetResponse also throws on HTTP error statuses, which sends them to the
            // catch below.
            return await Task.Run(() =>
            {
                try
                {
                    using (var res = (HttpWebResponse)request.GetResponse())
                    {
                        if (returnUri == true) return res.ResponseUri.ToString();
                        // Matches the header exactly, so only "gzip" and "deflate" are
                        // decompressed here. Any other value, or none, is read as plain UTF-8
                        // text.
                        if (res.ContentEncoding == "gzip")
                        {
                            using (var stream = new System.IO.Compression.GZipStream(res.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress))
                            using (var reader = new System.IO.StreamReader(stream, Encoding.UTF8))
                            {
                                return reader.ReadToEnd();
                            }
                        }
                        else if (res.ContentEncoding == "deflate")
                        {
                            using (var stream = new System.IO.Compression.DeflateStream(res.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress))
                            using (var reader = new System.IO.StreamReader(stream, Encoding.UTF8))
                            {
                                return reader.ReadToEnd();
                            }
                        }
                        else
                        {
                            using (var reader = new System.IO.StreamReader(res.GetResponseStream(), Encoding.UTF8))
                            {
                                return reader.ReadToEnd();
                            }
                        }
                    }
                }
                catch
                {
                    // A failed post reaches its caller; a failed read gives "".
                    if (returnUri) throw;
                    return "";
                }
            });
        }

        //=============================
        // XmlNodeが無い時用の処理
        //=============================
        private static string XmlGetValue(XmlNode node)
        {
            // GetNamedItem returns null for a missing attribute, and reading Value through that
            // null throws. Catching it turns any absent attribute into "".
            try
            {
                return node.Value;
            }
            catch
            {
                return "";
            }
        }

        //=============================
        // UnixTimeの取得
        //=============================
        private static long UnixTime()
        {
            // This constant is the Unix epoch expressed in .NET ticks. One tick is 100 ns, so
            // dividing the tick difference by 10000 gives milliseconds since the epoch in UTC.
            const long UnixEpoch = 621355968000000000L;
            return (DateTime.Now.ToUniversalTime().Ticks - UnixEpoch) / 10000;
        }

    }
}

/*
 * Wraps a video-comment website with URL builders, async calls that fetch and post comments, and a
 * scraper for a video's watch page. Each network call builds an HttpWebRequest with the shared
 * user agent, a millisecond timeout and sometimes a Referer, then reads the response on a pool
 * thread through GetResponseBodyAsync. Fetched text passes through CheckText before use. The watch
 * page is cut apart with GetValueFromText marker searches, and the pieces become child elements of
 * a small XML document. The class is static and holds only constant strings, so calls share no
 * mutable state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;

namespace saymove
{
    /// <summary>
    /// Wrapper Class for saymove.org
    /// </summary>
    public static class Saymove
    {
        /// <summary>
        /// Base of the comment XML files; GetCommentAsync appends a folder named after the id
        /// rounded down to a thousand, then the id itself.
        /// </summary>
        private const string SaymoveUrl = "http://comment.saymove.org/";
        /// <summary>
        /// The movie id is appended as given, with no encoding, both here and in
        /// GetMovieInfoHelper.
        /// </summary>
        private const string WatchUrl = "http://say-move.org/comeplay.php?comeid=";
        private const string PostEndpointUrl = "http://comment.saymove.org/xmlkaki.php";
        /// <summary>
        /// Used only as the Referer header on comment fetches and posts, never requested itself.
        /// </summary>
        private const string SwfUrl = "http://static.fc2.com/saymove/flash/movie.swf?tm=201304020905";
        /// <summary>
        /// Sent as the User-Agent header on every GET and POST the class makes.
        /// </summary>
        private const string UserAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.1; WOW64; Trident/6.0)";

        #region PublicMethods

        /// <summary>
        /// 動画のwatchページURL取得
        /// </summary>
        /// <param name="MovieId"></param>
        /// <returns></returns>
        public static string GetMovieURL(String MovieId)
        {
            return WatchUrl + MovieId;
        }

        /// <summary>
        /// タグ検索ページURL生成
        /// </summary>
        /// <param name="TagName"></param>
        /// <returns></returns>
        public static string GetTagURL(String TagName)
        {
            // The tag name is URL-encoded into the query.
            return "http://say-move.org/comesearch.php?q=" + WebUtility.UrlEncode(TagName) + "&mode=tag&p=1";
        }

        /// <summary>
        /// 検索URL生成
        /// </summary>
        /// <param name="Keyword"></param>
        /// <returns></returns>
        public static string GetSearchURL(String Keyword)
        {
            // The keyword is URL-encoded, just as the tag name is.
            return "http://say-move.org/comesearch.php?q=" + WebUtility.UrlEncode(Keyword) + "&sort=comedate&genre=&sitei=&mode=&p=1";
        }

        #endregion

        #region Saymoveomment

        /// <summary>
        /// Fetches a movie's comment XML as text, or returns an empty packet element when the id is
        /// not an integer.
        /// </summary>
        public static async Task<string> GetCommentAsync(string MovieId, double TimeOut)
        {
            string ret;
            int id;
            int pos;
            int pos_rounded;
            string res;
            string cgi;

            if (Int32.TryParse(MovieId, out id))
            {
                pos = id;
                // Integer division truncates toward zero, so 123456 gives 123000 and 999 gives 0,
                // naming the thousand-block folder.
                pos_rounded = (pos / 1000) * 1000;
            }
            else
            {
                return "<packet/>";
            }

            // For id 123456 this yields the base URL plus "123000/123456.xml?" plus the current
            // epoch milliseconds, which makes every request URL different.
            cgi = SaymoveUrl + pos_rounded.ToString() 
                + "/" + MovieId 
                + ".xml?" + GetMTime().ToString();
            
            res = await GetPageAsync(cgi, null, TimeOut, SwfUrl);
            // Any attribute named id that follows a closing quote is renamed user_id in the raw
            // text before control characters are stripped.
            res = res.Replace("\" id=", "\" user_id=");
            ret = CheckText(res);
            return ret;
        }

        /// <summary>
        /// Sends one comment as a URL-encoded form and discards the reply; server or network errors
        /// surface as exceptions from the awaited task.
        /// </summary>
        public static async Task PostCommentAsync(string MovieId, long Vpos, string Mail, string Comment, double TimeOut)
        {

            string postdata;

            // Field order is fixed here, and Mail and Comment are URL-encoded while MovieId is
            // appended as given.
            postdata = "genkai=1000";
            postdata = postdata + "&mail=" + WebUtility.UrlEncode(Mail);
            postdata = postdata + "&lang=ja";
            postdata = postdata + "&comebun=" + WebUtility.UrlEncode(Comment);
            // GetMTime gives milliseconds, so dividing by 1000 sends whole seconds since the Unix
            // epoch.
            postdata = postdata + "&date=" + (GetMTime() / 1000).ToString();
            postdata = postdata + "&vpos=" + Vpos.ToString();
            postdata = postdata + "&comeid=" + MovieId;
            
            // returnUrl is true, so only the final response URI is read and the body is never
            // downloaded.
            await PostPageAsync(PostEndpointUrl, postdata, TimeOut, true, null, SwfUrl);
            return;
        }
        
        /// <summary>
        /// XMLドキュメントを返す。
        /// </summary>
        /// <param name="MovieId"></param>
        /// <param name="TimeOut"></param>
        /// <returns></returns>
        public static async Task<XmlDocument> GetMovieInfoAsync(string MovieId, double TimeOut)
        {
            string doc;
            XmlDocument docout;

            doc = await GetMovieInfoHelper(MovieId, TimeOut);
            
            docout = CreateMovieInfoXML(doc);

            return docout;
        }

        
        #endregion

        #region HelperMethods
        
        /// <summary>
        /// Get動画ページのHTMLを得る
        /// </summary>
        /// <param name="MovieId"></param>
        /// <param name="TimeOut"></param>
        /// <returns></returns>
        private static async Task<string> GetMovieInfoHelper(string MovieId, double TimeOut)
        {
            string url;
            url = WatchUrl + MovieId;

            string page = await GetPageAsync(url, null, TimeOut);
            page = CheckText(page);
            return page;
        }

        /// <summary>
        /// 動画ページからXMLドキュメントを生成
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static XmlDocument CreateMovieInfoXML(string doc)
        {
            XmlElement root;
            XmlDocument doc_out;

            doc_out = new XmlDocument();
            root = doc_out.CreateElement("movie");
            doc_out.AppendChild(root);

            // An empty or whitespace page yields just the bare movie root.
            if (string.IsNullOrWhiteSpace(doc))
            {
                return doc_out;
            }

            // The marker includes the closing quote after og:title, so the value runs up to the
            // first quote and bracket that end the meta tag.
            string title = GetValueFromText(doc, "og:title\" content=\"", "\">");
            if (!string.IsNullOrEmpty(title))
            {
                title = WebUtility.HtmlDecode(title);
                XmlElement title_node = doc_out.CreateElement("title");
                title_node.InnerText = title;
                root.AppendChild(title_node);
            }

            // The registration and play-count values are stored as raw trimmed text, without HTML
            // decoding or number parsing.
            string Register = GetValueFromText(doc, "<b>登録:</b>", "<b>");
            if (!string.IsNullOrEmpty(Register))
            {
                XmlElement Register_node = doc_out.CreateElement("add_date");
                Register_node.InnerText = Register;
                root.AppendChild(Register_node);
            }

            string View = GetValueFromText(doc, "<b>再生:</b>", "<b>");
            if (!string.IsNullOrEmpty(View))
            {
                XmlElement View_node = doc_out.CreateElement("total_view_cnt");
                View_node.InnerText = View;
                root.AppendChild(View_node);
            }

            string Comment = GetValueFromText(doc, "<b>コメント:</b>", "<b>");
            if (!string.IsNullOrEmpty(Comment))
            {
                // Keeps only the first digit run, so "12件" becomes "12"; with no digits the
                // element is still added, with empty text.
                Match m = Regex.Match(Comment, "[0-9]+");
                XmlElement Comment_node = doc_out.CreateElement("comment_cnt");
                Comment_node.InnerText = m.Value;
                root.AppendChild(Comment_node);
            }

            string Description = GetValueFromText(doc, "id=\"setumei_txt\">", "</p>");
            if (!string.IsNullOrEmpty(Description))
            {
                XmlElement Description_node = doc_out.CreateElement("author_comment");
                Description_node.InnerText = Description;
                root.AppendChild(Description_node);
            }

            // Narrows in two steps, first to the tag block up to its closing div, then from the
            // first quote-and-bracket to the input element, leaving the anchor list.
            string Tag = GetValueFromText(doc, "<b>登録タグ:</b>", "</div>");
            Tag = GetValueFromText(Tag, "\">", "<input");
            if (!string.IsNullOrEmpty(Tag))
            {
                // Entities are escaped first so that HTML entities do not break the XML parse of
                // the anchor list.
                Tag = NumEntityToStr(Tag);
                // A null result, which means the fragment was not well-formed, skips all tags
                // silently.
                string[] tags = GetContentFromXMLEnclosure(Tag, "a");
                if (tags != null && tags.Length > 0)
                {
                    foreach (string it in tags)
                    {
                        XmlElement TagNode = doc_out.CreateElement("tag");
                        TagNode.InnerText = it;
                        root.AppendChild(TagNode);
                    }
                }
            }

            // HTML decoding turns entities in the image URL, such as &amp;, back into plain
            // characters.
            string Thumb = GetValueFromText(doc, "og:image\" content=\"", "\">");
            if (!string.IsNullOrEmpty(Thumb))
            {
                Thumb = WebUtility.HtmlDecode(Thumb);
                XmlElement ThumbNode = doc_out.CreateElement("img_small_url");
                ThumbNode.InnerText = Thumb;
                root.AppendChild(ThumbNode);
            }

            return doc_out;
            
        }

        /// <summary>
        /// Wrapping the fragment in one root element lets several sibling anchors parse as a single
        /// document.
        /// </summary>
        private static string[] GetContentFromXMLEnclosure(string str, string tagname)
        {
            List<string> ret = new List<string>();
            string pre = "<root>";
            pre += str;
            pre += "</root>";
            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, external entities and DTDs are not fetched while parsing.
            xmldoc.XmlResolver = null;
            try
            {
                xmldoc.LoadXml(pre);
            }
            catch
            {
                return null;
            }

            // GetElementsByTagName matches nested descendants too, in document order.
            XmlNodeList node_to_get = xmldoc.GetElementsByTagName(tagname);
            if (node_to_get.Count > 0)
            {
                foreach (XmlNode xmlNode in node_to_get)
                {
                    String node_text = xmlNode.InnerText;
                    // Whitespace-only texts are skipped, so the array can be empty even when
                    // matching elements exist.
                    if (!String.IsNullOrWhiteSpace(node_text))
                    {
                        ret.Add(xmlNode.InnerText);
                    }
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Returns null when the text is empty or either marker is missing. For example, text
        /// "og:title\" content=\"Foo\"&gt;" with the title markers returns "Foo".
        /// </summary>
        private static string GetValueFromText(string text, string left, string right, int start_position = 0)
        {
            if (String.IsNullOrEmpty(text))
            {
                return null;
            }
            int pos_left = text.IndexOf(left, start_position);
            if (pos_left < 0)
            {
                return null;
            }
            int pos_start = pos_left + left.Length;
            String ret = "";
            if (String.IsNullOrWhiteSpace(right))
            {
                // When no right marker is given, everything after the left marker is taken. Both
                // branches take the page text as it is, '+' and %XX sequences included.
                ret = text.Substring(pos_start);
            }
            else
            {
                // The right marker is searched only after the end of the left marker, so a copy of
                // it that occurs earlier is ignored.
                int pos_end = text.IndexOf(right, pos_left + left.Length);
                if (pos_end < 0)
                {
                    return null;
                }
                else
                {
                    ret = text.Substring(pos_start, pos_end - pos_start);
                }
            }
            return ret.Trim();
        }

        /// <summary>
        /// Removes every character below 32 except line feed, plus DEL, so "a\r\nb\t" becomes
        /// "a\nb"; null and empty input give an empty string.
        /// </summary>
        private static string CheckText(string text)
        {
            if (text == null)
                return "";
            int Length = text.Length;
            if (Length < 1)
                return "";
            var sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                string st = text.Substring(i, 1);
                char ch = st[0];
                if ((ch < 32 || ch == 127) && ch != 10)
                    continue;
                sb.Append(st);
            }
            // If every character was removed, the original text is returned unchanged.
            if (sb.Length > 0)
                text = sb.ToString();
            return text;
        }


        /// <summary>
        /// Performs a GET; when no container is passed, a new one keeps cookies set across
        /// redirects within this single request.
        /// </summary>
        private static async Task<string> GetPageAsync(string Url, CookieContainer cookie, double TimeOut, string Referer = null)
        {

            HttpWebRequest req;
            req = (HttpWebRequest)WebRequest.Create(Url);

            if (cookie == null)
            {
                cookie = new CookieContainer();
            }

            if (Referer != null)
            {
                req.Referer = Referer;
            }

            req.CookieContainer = cookie;
            // Timeout is in milliseconds and the fraction is dropped, so 1500.9 becomes 1500;
            // reads and writes then get 3000.
            req.Timeout = (int)TimeOut;
            req.ReadWriteTimeout = req.Timeout * 2;
            req.UserAgent = UserAgent;
            req.Method = "GET";

            return await GetResponseBodyAsync(req, false);
        }

        /// <summary>
        /// Performs a POST of an already-encoded body; cookies are attached only when a container
        /// is passed.
        /// </summary>
        private static async Task<string> PostPageAsync(string Url, string Params, double TimeOut, bool returnUrl = false, CookieContainer Cjar = null, string Referer = null, string ContentType = "application/x-www-form-urlencoded")
        {
            string ret;
            byte[] send_data;

            // ContentLength must be the UTF-8 byte count, not the character count: "あ" is three
            // bytes.
            send_data = Encoding.UTF8.GetBytes(Params);

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Url);

            req.Timeout = (int)TimeOut;
            req.ReadWriteTimeout = req.Timeout * 2;
            req.UserAgent = UserAgent;

            if (Cjar != null)
            {
                req.CookieContainer = Cjar;
            }

            if (Referer != null)
            {
                req.Referer = Referer;
            }

            req.ContentType = ContentType;
            req.Method = "POST";
            req.ContentLength = send_data.Length;

            using (var writer = await req.GetRequestStreamAsync())
            {
                //書込み処理
                await writer.WriteAsync(send_data,0,send_data.Length);
                // The response is read while the request stream is still open. When returnUrl
                // is true, only the final response URI is returned, not the body.
                ret = await GetResponseBodyAsync(req, returnUrl);
            }

            return ret;
        }

        /// <summary>
        /// The blocking GetResponse runs on a thread-pool thread, so non-success statuses and
        /// network failures come back as exceptions from the returned task.
        /// </summary>
        private static async Task<string> GetResponseBodyAsync(HttpWebRequest req, Boolean returnUrl)
        {
            return await Task.Run(() =>
            {
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                {
                    if (returnUrl)
                    {
                        return res.ResponseUri.ToString();
                    }
                    else
                    {
                        // The Content-Encoding value must match exactly; any other value, such as
                        // "x-gzip", is read undecompressed.
                        if (res.ContentEncoding == "gzip")
                        {
                            using (GZipStream stream = new GZipStream(res.GetResponseStream(), CompressionMode.Decompress))
                            using (StreamReader readStream = new StreamReader(stream, Encoding.UTF8))
                            {
                                return readStream.ReadToEnd();
                            }
                        }
                        else if (res.ContentEncoding == "deflate")
                        {
                            using (DeflateStream stream = new DeflateStream(res.GetResponseStream(), CompressionMode.Decompress))
                            using (StreamReader readStream = new StreamReader(stream, Encoding.UTF8))
                            {
                                return readStream.ReadToEnd();
                            }
                        }
                        else
                        {
                            // Every body is decoded as UTF-8, whatever charset the response
                            // declares.
                            using (StreamReader readStream = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
                            {
                                return readStream.ReadToEnd();
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Escapes ampersands for XML while keeping the entities XML already understands.
        /// </summary>
        private static string NumEntityToStr(string str)
        {
            // Every '&' is escaped so the text can later be parsed as XML. The second step
            // undoes the double escaping of the entities XML knows (&amp;, &lt;, &gt;, &quot;,
            // &apos;, numeric). For example, "a&b&amp;c&lt;" becomes "a&amp;b&amp;c&lt;". Others
            // such as "&nbsp;" end up as "&amp;nbsp;".
            string ret = str.Replace("&", "&amp;");
            ret = Regex.Replace(ret, "&amp;(amp|lt|gt|quot|apos|#[0-9]+|#x[0-9a-fA-F]+);", "&$1;");
            return ret;
        }

        /// <summary>
        /// Returns milliseconds since the Unix epoch in UTC: epochTicks is 1970-01-01 in .NET
        /// ticks, and 10000 ticks make one millisecond.
        /// </summary>
        static long GetMTime()
        {
            long epochTicks = 621355968000000000L;
            DateTime dt = DateTime.Now;
            DateTime utc = dt.ToUniversalTime();
            return (utc.Ticks - epochTicks) / 10000;
        }
        #endregion
    }
}

/*
 * Talks to one video site over HTTP: it logs in with a form post, reads a movie page to find its
 * player ids, loads and posts timed comments through the site's ajax endpoint, and turns a movie
 * page into a small movie XML document. Every request goes through GetPageStringAsync or
 * PostDataAsync, and both read the body through GetResponseStringAsync. The only state kept
 * between calls is the CookieContainer the caller passes in, so a login carries over only to later
 * calls that pass the same container. Loaded comments become a packet of chat elements whose mail
 * attribute holds command words, and GetAction turns such words back into mode, size and colour
 * when posting.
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

namespace nosub
{
    public static class Nosub
    {
        const string WWW = "http://www.nosub.tv";
        /// <summary>
        /// One endpoint serves both loading comments (action mukio_load in GetJsonAsync, which
        /// repeats this address as a literal) and submitting them (action mukio_submit).
        /// </summary>
        const string GET_VIDEO_COMMENT = "https://www.nosub.tv/wp-admin/admin-ajax.php";
        const string MOVIE_URL = WWW + "/watch/";
        const string URL = WWW + "/?p=";
        const string LOGIN_URL = "https://www.nosub.tv/wp-login.php";
        const string SEARCH_URL = WWW + "/?s=";
        const string TAG_URL = WWW + "/watch/tag/";

        /// <summary>
        /// Sent as the User-Agent on every GET and POST this class makes.
        /// </summary>
        const string USER_AGENT = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.1; WOW64; Trident/6.0)";

        public static string GetMovieURL(string MovieId)
        {
            // Example: id "abc" gives MOVIE_URL + "abc.html", the same "watch/abc.html" form that
            // GetSmallImage looks for in search results.
            return MOVIE_URL + MovieId + ".html";
        }

        public static string GetTagURL(string TagName)
        {
            return TAG_URL + Uri.EscapeDataString(TagName);
        }

        public static string GetSearchURL(string Keyword)
        {
            return SEARCH_URL + WebUtility.UrlEncode(Keyword);
        }

        /// <summary>
        /// Returns null when the login succeeds and "fail" otherwise. Success is judged only by
        /// where the post ends up after redirects.
        /// </summary>
        public static async Task<string> LoginAsync(string Account, string Password, CookieContainer cc, double TimeOut)
        {
            string postData = "log=" + WebUtility.UrlEncode(Account);
            postData = postData + "&pwd=" + WebUtility.UrlEncode(Password);
            postData += "&rememberme=forever";
            postData += "&wp-submit=Log+In";
            postData += "&redirect_to=" + WWW;
            postData += "&testcookie=1";

            // The login page is fetched first so cc holds any cookies that page sets when the form
            // is posted. The body of this response is discarded.
            await GetPageStringAsync(LOGIN_URL, cc, TimeOut);
            // With showResponseUri true, PostDataAsync returns the final response URI rather than
            // the body, so redirects decide the result.
            var url = await PostDataAsync(LOGIN_URL, postData, TimeOut, true, cc, null);
            if (url == WWW + "/")
                return null;

            return "fail";
        }

        /// <summary>
        /// Returns without posting when the movie page has no "cid=" ids. Otherwise it picks the
        /// first player id whose load reply contains "data", and falls back to the first id when
        /// none does.
        /// </summary>
        public static async Task PostCommentAsync(string MovieId, long Vpos, string Mail, string Comment, CookieContainer cc, double TimeOut)
        {
            var movie_page = await Nosub.GetMoviePageAsync(MovieId, TimeOut, cc);
            var vids = Nosub.GetVideoIDs(movie_page);
            if (vids.Length == 0) { return; }
            string vid = vids[0];
            foreach (var v in vids)
            {
                var reply = await Nosub.GetJsonAsync(v, TimeOut);
                if (reply.Contains("data"))
                {
                    vid = v;
                    break;
                }
            }

            // Mail holds command words such as "big", "shita" or "#ff8080"; see GetAction for how
            // they map.
            var arg = GetAction(Mail);
            string mode = arg.mode;
            string fontsize = arg.font;
            string color = arg.color;
            // Uses the local clock, not UTC.
            string nowdatetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // The text is HTML-encoded here, then URL-encoded into the form body.
            Comment = WebUtility.HtmlEncode(Comment);
            // Integer division on the long drops the last digit before the second division.
            // Example: Vpos 12345 becomes 1234, then playTime 123.4; read back through
            // CreateElement, it becomes vpos 12340.
            Vpos = Vpos / 10;
            double playTime = Vpos / 10.0;

            var postData = "action=mukio_submit";
            postData = postData + "&playerID=" + vid;
            postData = postData + "&mode=" + mode;
            postData = postData + "&color=" + color;
            postData = postData + "&message=" + WebUtility.UrlEncode(Comment);
            postData = postData + "&playTime=" + playTime.ToString();
            postData = postData + "&fontsize=" + fontsize;
            postData = postData + "&date=" + nowdatetime;

            await PostDataAsync(GET_VIDEO_COMMENT, postData, TimeOut, true, cc, null);
        }

        /// <summary>
        /// Returns the packet XML built from the first player id whose reply holds any "data"
        /// elements, or "" when no id does. Malformed or empty replies make LoadXml throw, and that
        /// exception reaches the caller.
        /// </summary>
        public static async Task<string> GetCommentAsync(string MovieId, CookieContainer cc, double TimeOut)
        {
            var movie_page = await Nosub.GetMoviePageAsync(MovieId, TimeOut, cc);
            var vids = Nosub.GetVideoIDs(movie_page);
            foreach (var vid in vids)
            {
                var json = await Nosub.GetJsonAsync(vid, TimeOut);
                var xml = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities that the
                // reply might reference.
                xml.XmlResolver = null;
                // The reply is parsed as XML after FixVideoJsonXml strips control characters that
                // XmlDocument would reject.
                xml.LoadXml(Nosub.FixVideoJsonXml(json));

                var nodes = xml.GetElementsByTagName("data");
                if (nodes.Count > 0)
                    return Nosub.ConvertToXml(nodes);
            }
            return "";
        }

        public static async Task<string> GetSearchListAsync(string MovieTitle, double TimeOut, CookieContainer cc = null)
        {
            // Builds the same URL as GetSearchURL; PageToXml uses the result page to find a
            // thumbnail.
            var url = "http://www.nosub.tv/?s=" + WebUtility.UrlEncode(MovieTitle);
            return await GetPageStringAsync(url, cc, TimeOut);
        }

        public static async Task<string> GetMoviePageAsync(string MovieId, double TimeOut, CookieContainer cc = null)
        {
            var url = Nosub.GetMovieURL(MovieId);
            return await GetPageStringAsync(url, cc, TimeOut);
        }

        /// <summary>
        /// Form values for a posted comment. The defaults are used when the mail text asks for
        /// nothing else: mode "1", size "25", and "16777215", the white that CreateElement treats
        /// as no colour.
        /// </summary>
        private class Action
        {
            public string mode = "1";
            public string font = "25";
            public string color = "16777215";
        }

        /// <summary>
        /// Later checks override earlier ones for mode: "shita" or "bottom" beats "top" or "ue".
        /// "big" wins over "small". For colour, the first named colour in the chain wins and
        /// returns at once, so a "#hex" is used only when no name matches. Matching is by
        /// substring, so "bored" picks red.
        /// </summary>
        private static Action GetAction(string _arg)
        {
            var aa = new Action();

            if (string.IsNullOrWhiteSpace(_arg)) { return aa; }

            // "184" alone keeps every default.
            if (_arg == "184") { return aa; }
            // Counts "ue" only outside "blue". Example: "ue blue" has two "ue" matches and one
            // "blue", so mode becomes 5, while "blue" alone leaves mode 1. Both patterns are
            // case-sensitive, unlike the IndexOf checks.
            if (Regex.Matches(_arg, "ue").Count > Regex.Matches(_arg, "blue").Count) { aa.mode = "5"; }
            if (0 <= _arg.IndexOf("top", StringComparison.OrdinalIgnoreCase)) { aa.mode = "5"; }
            if (0 <= _arg.IndexOf("shita", StringComparison.OrdinalIgnoreCase)) { aa.mode = "4"; }
            if (0 <= _arg.IndexOf("bottom", StringComparison.OrdinalIgnoreCase)) { aa.mode = "4"; }
            if (0 <= _arg.IndexOf("big", StringComparison.OrdinalIgnoreCase)) { aa.font = "37"; }
            else if (0 <= _arg.IndexOf("small", StringComparison.OrdinalIgnoreCase)) { aa.font = "15"; }
            // Case-sensitive, so "Blue" falls through to the later checks.
            if (Regex.Matches(_arg, "blue").Count > 0)
            {
                byte _red = 0x00;
                byte _grn = 0x00;
                byte _blu = 0xFF;
                aa.color = ConvertColor(_red, _grn, _blu);
                return aa;
            }
            else if (0 <= _arg.IndexOf("red", StringComparison.OrdinalIgnoreCase))
            {
                byte _red = 0xFF;
                byte _grn = 0x00;
                byte _blu = 0x00;
                aa.color = ConvertColor(_red, _grn, _blu);
                return aa;
            }
            else if (0 <= _arg.IndexOf("pink", StringComparison.OrdinalIgnoreCase))
            {
                byte _red = 0xFF;
                byte _grn = 0x80;
                byte _blu = 0x80;
                aa.color = ConvertColor(_red, _grn, _blu);
                return aa;
            }
            else if (0 <= _arg.IndexOf("orange", StringComparison.OrdinalIgnoreCase))
            {
                byte _red = 0xFF;
                byte _grn = 0xC0;
                byte _blu = 0x00;
                aa.color = ConvertColor(_red, _grn, _blu);
                return aa;
            }
            else if (0 <= _arg.IndexOf("yellow", StringComparison.OrdinalIgnoreCase))
            {
                byte _red = 0xFF;
                byte _grn = 0xFF;
                byte _blu = 0x00;
                aa.color = ConvertColor(_red, _grn, _blu);
                return aa;
            }
            else if (0 <= _arg.IndexOf("green", StringComparison.OrdinalIgnoreCase))
            {
                byte _red = 0x00;
                byte _grn = 0x80;
                byte _blu = 0x00;
                aa.color = ConvertColor(_red, _grn, _blu);
                return aa;
            }
            else if (0 <= _arg.IndexOf("cyan", StringComparison.OrdinalIgnoreCase))
            {
                byte _red = 0x00;
                byte _grn = 0xFF;
                byte _blu = 0xFF;
                aa.color = ConvertColor(_red, _grn, _blu);
                return aa;
            }
            else if (0 <= _arg.IndexOf("purple", StringComparison.OrdinalIgnoreCase))
            {
                byte _red = 0x80;
                byte _grn = 0x00;
                byte _blu = 0x80;
                aa.color = ConvertColor(_red, _grn, _blu);
                return aa;
            }
            else if (0 <= _arg.IndexOf("black", StringComparison.OrdinalIgnoreCase))
            {
                byte _red = 0x00;
                byte _grn = 0x00;
                byte _blu = 0x00;
                aa.color = ConvertColor(_red, _grn, _blu);
                return aa;
            }
            else if (0 <= _arg.IndexOf("white", StringComparison.OrdinalIgnoreCase))
            {
                byte _red = 0xFF;
                byte _grn = 0xFF;
                byte _blu = 0xFF;
                aa.color = ConvertColor(_red, _grn, _blu);
                return aa;
            }

            // Takes the first '#' followed by 1 to 6 hex digits. Short values are padded on the
            // right, so "#f8" becomes "f80000", which is red 0xF8 with green and blue zero.
            var m = Regex.Match(_arg, "#[0-9a-fA-F]{1,6}");
            if (m.Success)
            {
                var str = m.Value.Substring(1);
                while (str.Length < 6) { str = str + "0"; }
                try
                {
                    var _red = Convert.ToByte(str.Substring(0, 2), 16);
                    var _grn = Convert.ToByte(str.Substring(2, 2), 16);
                    var _blu = Convert.ToByte(str.Substring(4, 2), 16);
                    aa.color = ConvertColor(_red, _grn, _blu);
                }
                catch { }
            }

            return aa;
        }

        /// <summary>
        /// Packs the three bytes into one decimal integer. Example: (0xFF, 0x80, 0x80) gives
        /// "ff8080", then 16744576.
        /// </summary>
        private static string ConvertColor(byte r, byte g, byte b)
        {
            var str_r = r.ToString("x2");
            var str_g = g.ToString("x2");
            var str_b = b.ToString("x2");
            var str = str_r + str_g + str_b;
            var cc = Convert.ToInt32(str, 16);
            return cc.ToString();
        }

        /// <summary>
        /// Collects every "cid=" value in page order, keeping duplicates. Substring(4) drops the
        /// "cid=" prefix. A null page makes Regex.Matches throw; that is caught, and the result is
        /// an empty array.
        /// </summary>
        private static string[] GetVideoIDs(string page)
        {
            var ret = new List<string>();

            try
            {
                var mc = Regex.Matches(page, "cid=[0-9a-zA-Z]+");
                foreach (Match m in mc) { ret.Add(m.Value.Substring(4)); }
            }
            catch { }

            return ret.ToArray();
        }

        private static Task<string> GetJsonAsync(string videoId, double timeout)
        {
            // Sent without cookies. The reply is XML text despite the method's name;
            // GetCommentAsync parses it with XmlDocument.
            return PostDataAsync("https://www.nosub.tv/wp-admin/admin-ajax.php", "action=mukio_load&playerID=" + videoId, timeout, false);
        }

        /// <summary>
        /// Maps one "data" node to a chat element, the reverse of what GetAction and
        /// PostCommentAsync send. A missing message child causes a NullReferenceException. A
        /// missing fontsize or mode attribute gives "" from GetValue, which int.Parse then rejects.
        /// </summary>
        private static XmlElement CreateElement(XmlDocument xml, XmlNode node)
        {
            XmlNode vpos = null, comment = null, date = null;
            foreach (XmlNode node2 in node.ChildNodes)
            {
                switch (node2.Name)
                {
                    case "playTime": vpos = node2; break;
                    case "message": comment = node2; break;
                    case "times": date = node2; break;
                }
            }

            int size = int.Parse(GetValue(comment.Attributes.GetNamedItem("fontsize")));
            string color = GetValue(comment.Attributes.GetNamedItem("color"));
            int mode = int.Parse(GetValue(comment.Attributes.GetNamedItem("mode")));

            string command = "";
            // Only 25 is the normal size, so 37 gives "big " and 15 gives "small ".
            if (size > 25) { command += "big "; }
            else if (size < 25) { command += "small "; }

            // Modes 4 and 5 map back to the words GetAction reads; any other mode adds nothing.
            switch (mode)
            {
                case 4: command += "shita "; break;
                case 5: command += "ue "; break;
            }

            // 16777215 is the default white, so only other colours get a command. The hex is
            // zero-padded to six digits: 16744576 gives "#ff8080" and 255 gives "#0000ff".
            if (color != "16777215")
            {
                color = "#" + int.Parse(color).ToString("x6");
                command += color;
            }

            // playTime is in seconds and vpos is in hundredths. Example: "123.4" gives 12340; the
            // cast truncates any finer part.
            var _vpos = (int)(double.Parse(vpos.InnerText) * 100);
            DateTime jugdeDate = DateTime.Parse(date.InnerText);
            // The parsed time becomes whole seconds through ConvertToUnixTime.
            long _date = ConvertToUnixTime(jugdeDate);

            var chat = xml.CreateElement("chat");

            chat.SetAttribute("mail", command);
            chat.SetAttribute("vpos", _vpos.ToString());
            chat.SetAttribute("date", _date.ToString());
            // The reply gives no user, so the attribute is present but empty.
            chat.SetAttribute("user_id", "");

            chat.InnerText = comment.InnerText;

            return chat;
        }

        /// <summary>
        /// Wraps every node in one packet root, in the order the nodes were listed, and serializes
        /// the result with ToString.
        /// </summary>
        private static string ConvertToXml(XmlNodeList nodes)
        {
            var xml = new XmlDocument();
            var packet = xml.CreateElement("packet");
            xml.AppendChild(packet);

            foreach (XmlNode node in nodes)
            {
                var el = CreateElement(xml, node);
                packet.AppendChild(el);
            }

            return ToString(xml);
        }

        /// <summary>
        /// Always returns a document whose root is movie. An empty or blank page returns that root
        /// alone. Each field is added only when its marker pair is found and the text between the
        /// markers is not empty. A found title costs one more request, a site search used to find
        /// the thumbnail.
        /// </summary>
        public static async Task<XmlDocument> PageToXml(string MovieId, string page, CookieContainer cc, double TimeOut)
        {
            var xml = new XmlDocument();
            var movie = xml.CreateElement("movie");
            xml.AppendChild(movie);

            if (string.IsNullOrWhiteSpace(page)) { return xml; }

            var title = FirstLine(page, "<h1 class=\"title\">", "</h1>");
            if (!string.IsNullOrEmpty(title))
            {
                var sl = await Nosub.GetSearchListAsync(WebUtility.HtmlDecode(title), TimeOut, cc);
                var small = xml.CreateElement("img_small_url");
                // Added whenever a title is found, even when GetSmallImage returns "".
                small.InnerText = GetSmallImage(sl, MovieId);
                movie.AppendChild(small);

                // The page's title is HTML text; decoded, it is the text the title element holds.
                title = WebUtility.HtmlDecode(title);
                var xml_title = xml.CreateElement("title");
                xml_title.InnerText = title;
                movie.AppendChild(xml_title);
            }

            var userstr = FirstLine(page, "<div class=\"user\">", "</div>");
            // The user fragment's first href is taken as the user page link. FirstLine returns
            // null when userstr is null, so the element is skipped.
            var link = FirstLine(userstr, "<a href=\"", "\"");
            if (!string.IsNullOrEmpty(link))
            {
                var user_page = xml.CreateElement("user_page");
                user_page.InnerText = link;
                movie.AppendChild(user_page);
            }
            // Text from the first '>' (the end of the opening a tag) up to "</a>" is the nickname.
            userstr = FirstLine(userstr, ">", "</a>");
            if (!string.IsNullOrEmpty(userstr))
            {
                var user_nickname = xml.CreateElement("user_nickname");
                user_nickname.InnerText = userstr;
                movie.AppendChild(user_nickname);
            }

            var time = FirstLine(page, "<div class=\"time\">", "</div>");
            if (!string.IsNullOrEmpty(time))
            {
                var add_date = xml.CreateElement("add_date");
                add_date.InnerText = time;
                movie.AppendChild(add_date);
            }

            string view = FirstLine(page, "<div class=\"view\">", "</div>");
            if (!string.IsNullOrEmpty(view))
            {
                var elem = xml.CreateElement("total_view_cnt");
                // Stored as the page text, not parsed as a number.
                elem.InnerText = view;
                movie.AppendChild(elem);
            }

            var author = FirstLine(page, "<div class=\"content_single\">", "</div>");
            if (!string.IsNullOrEmpty(author))
            {
                var elem = xml.CreateElement("author_comment");
                // InnerText escapes any markup, so HTML inside the description is kept as literal
                // text.
                elem.InnerText = author;
                movie.AppendChild(elem);
            }

            var tagGrp = FirstLine(page, "<div class=\"single_tag\">", "</div>");
            if (!string.IsNullOrEmpty(tagGrp))
            {
                // Stray entities such as "&nbsp;" would make the fragment fail to load; a null
                // result from a failed load skips the tags.
                tagGrp = Nosub.FixTags(tagGrp);
                var tagList = GetTagFromHtmlString(tagGrp, "a");
                if (tagList != null && tagList.Length > 0)
                {
                    foreach (var tagName in tagList)
                    {
                        var elem = xml.CreateElement("tag");
                        elem.InnerText = tagName;
                        movie.AppendChild(elem);
                    }
                }
            }

            return xml;
        }

        /// <summary>
        /// Pairs the i-th result link with the i-th image by position and uses the first link that
        /// points at this movie's page. It returns "" when the search page, the id or the matching
        /// image is missing.
        /// </summary>
        private static string GetSmallImage(string unit, string movieId)
        {
            if (string.IsNullOrWhiteSpace(unit)) { return ""; }
            if (string.IsNullOrWhiteSpace(movieId)) { return ""; }

            var table = FirstLine(unit, "<h1><span>Search :", "</ul>");
            // An empty end marker makes FirstLine return everything after "<ul>".
            table = FirstLine(table, "<ul>", "");
            if (string.IsNullOrWhiteSpace(table)) { return ""; }

            var aList = Regex.Matches(table, "title\"><a href=\"[^\"]*");
            var imgList = Regex.Matches(table, "<img src=\"[^\"]*");

            for (int i = 0; i < aList.Count; i++)
            {
                var s = aList[i].Value;
                if (!s.Contains("watch/" + movieId + ".html")) { continue; }
                if (imgList.Count <= i) { continue; }
                var url = imgList[i].Value.Replace("<img src=\"", "");

                try
                {
                    var ss = Regex.Match(url, "image/[0-9]+x[0-9]+");
                    // Substring(6) drops "image/". Example: "image/320x180" has "320x180" replaced
                    // by "156x96" everywhere in the URL.
                    if (ss.Success) { url = url.Replace(ss.Value.Substring(6), "156x96"); }
                    else
                    {
                        ss = Regex.Match(url, "cache/[0-9-]+");
                        // Same rewrite for the "cache/" form: the digits and hyphens after
                        // "cache/" become "156-96".
                        if (ss.Success) { url = url.Replace(ss.Value.Substring(6), "156-96"); }
                    }
                }
                catch { }

                return url;
            }

            return "";
        }

        /// <summary>
        /// Returns the trimmed page text between the first startMarker and the next
        /// endMarker, or null if either marker is missing. An empty or blank endMarker means "to
        /// the end of the string".
        /// </summary>
        private static string FirstLine(string str, string startMarker, string endMarker, int startIndex = 0)
        {
            if (string.IsNullOrEmpty(str)) { return null; }

            int start = str.IndexOf(startMarker, startIndex);
            if (start < 0) { return null; }
            // Moves start past the marker, so the marker is not in the result. Example:
            // FirstLine("<b> x </b>", "<b>", "</b>") gives "x".
            start = start + startMarker.Length;

            string ret = "";
            if (string.IsNullOrWhiteSpace(endMarker))
            {
                ret = str.Substring(start);
            }
            else
            {
                var last = str.IndexOf(endMarker, start);
                if (last < 0) { return null; }
                ret = str.Substring(start, last - start);
            }

            return ret.Trim();
        }

        /// <summary>
        /// Returns null when the wrapped fragment is not well-formed XML, and an empty array when
        /// it has no elements of that name. Only elements with non-blank text are returned, in
        /// document order.
        /// </summary>
        private static string[] GetTagFromHtmlString(string html, string tag)
        {
            var ret = new List<string>();
            // The root wrapper lets several sibling elements or bare text load as one document.
            var str = "<root>";
            str = str + html;
            str += "</root>";

            var xml = new XmlDocument();
            xml.XmlResolver = null;
            try { xml.LoadXml(str); }
            catch { return null; }

            var nodes = xml.GetElementsByTagName(tag);
            if (nodes.Count <= 0) { return ret.ToArray(); }
            foreach (XmlNode node in nodes)
            {
                var s1 = node.InnerText;
                if (string.IsNullOrWhiteSpace(s1)) { continue; }
                ret.Add(node.InnerText);
            }
            return ret.ToArray();
        }

        /// <summary>
        /// TimeOut is in milliseconds and is truncated to int; the read/write timeout is twice
        /// that. With showResponseUri true, it returns the response URI after any redirects instead
        /// of the body.
        /// </summary>
        private static async Task<string> PostDataAsync(string uri, string postData, double TimeOut, bool showResponseUri = false, CookieContainer cc = null, string referer = null, string contentType = "application/x-www-form-urlencoded")
        {
            byte[] _postData = Encoding.UTF8.GetBytes(postData);
            var req = (HttpWebRequest)WebRequest.Create(uri);
            req.Timeout = (int)TimeOut;
            req.ReadWriteTimeout = req.Timeout * 2;

            req.UserAgent = USER_AGENT;
            if (cc != null) { req.CookieContainer = cc; }
            if (referer != null) { req.Referer = referer; }
            req.ContentType = contentType;
            req.Method = "POST";
            // The length is the UTF-8 byte count, not the string length, so non-ASCII text is sent
            // in full.
            req.ContentLength = _postData.Length;

            using (Stream reqStream = await req.GetRequestStreamAsync())
            {
                await reqStream.WriteAsync(_postData, 0, _postData.Length);

                var recStr = await GetResponseStringAsync(req, showResponseUri);

                return recStr;
            }
        }

        /// <summary>
        /// Plain GET with the shared user agent. The body is read and decoded like a POST response.
        /// </summary>
        private static async Task<string> GetPageStringAsync(string url, CookieContainer cc, double timeout, string referer = null)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            if (cc != null) { req.CookieContainer = cc; }
            if (referer != null) { req.Referer = referer; }

            req.Timeout = (int)timeout;
            req.ReadWriteTimeout = req.Timeout * 2;
            req.UserAgent = USER_AGENT;
            req.Method = "GET";

            var recStr = await GetResponseStringAsync(req, false);

            return recStr;
        }

        /// <summary>
        /// GetResponse is blocking, so it runs on the thread pool through Task.Run. An error status
        /// makes GetResponse throw WebException, and that exception reaches the caller.
        /// </summary>
        private static async Task<string> GetResponseStringAsync(HttpWebRequest req, bool showResponseUri)
        {
            Func<string> getFunc = delegate
            {
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                {
                    if (showResponseUri) { return res.ResponseUri.ToString(); }

                    // No automatic decompression is set on the request, so gzip and deflate bodies
                    // are unpacked here by exact Content-Encoding match. Every body is read as
                    // UTF-8 whatever charset the response declares.
                    if (res.ContentEncoding == "gzip")
                    {
                        using (var gs = new GZipStream(res.GetResponseStream(), CompressionMode.Decompress))
                        {
                            using (var sr = new StreamReader(gs, Encoding.UTF8))
                            {
                                return sr.ReadToEnd();
                            }
                        }
                    }

                    if (res.ContentEncoding == "deflate")
                    {
                        using (var gs = new DeflateStream(res.GetResponseStream(), CompressionMode.Decompress))
                        {
                            using (var sr = new StreamReader(gs, Encoding.UTF8))
                            {
                                return sr.ReadToEnd();
                            }
                        }
                    }

                    using (var sr = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
                    {
                        return sr.ReadToEnd();
                    }
                }
            };

            string ret = await Task.Run(getFunc);

            return ret;
        }

        private static string GetValue(XmlNode attr)
        {
            // A missing attribute arrives as null; the exception is caught, so callers get ""
            // instead.
            try { return attr.Value; }
            catch { return ""; }
        }

        /// <summary>
        /// Keeps characters above 31 except DEL (127), plus line feed; tabs, carriage returns and
        /// other control characters are dropped. Example: "a\tb\r\n" becomes "ab\n". Null or empty
        /// input gives "". If every character is dropped, the original string is returned
        /// unchanged.
        /// </summary>
        private static string FixVideoJsonXml(string str)
        {
            if (str == null) { return ""; }
            if (str.Length < 1) { return ""; }

            var ts = new StringBuilder();
            for (int n = 0; n < str.Length; n++)
            {
                string word = str.Substring(n, 1);
                char c = word[0];
                if ((c > 31 && c != 127) || c == 0x0A) { ts.Append(word); }
            }
            if (ts.Length > 0) { str = ts.ToString(); }
            return str;
        }

        /// <summary>
        /// Bare '&amp;' is escaped so the fragment loads as XML; the entities XML knows (&amp;amp;,
        /// &amp;lt;, &amp;gt;, &amp;quot;, &amp;apos;, numeric) are kept. Others such as
        /// "&amp;nbsp;" become "&amp;amp;nbsp;".
        /// </summary>
        private static string FixTags(string str)
        {
            var result = str.Replace("&", "&amp;");
            // Example: "&lt;" becomes "&amp;lt;" in the first step and is turned back into "&lt;"
            // here.
            result = Regex.Replace(result, "&amp;(amp|lt|gt|quot|apos|#[0-9]+|#x[0-9a-fA-F]+);", "&$1;");
            return result;
        }

        private static long ConvertToUnixTime(DateTime value)
        {
            // ToFileTimeUtc counts 100-nanosecond ticks since 1601. Dividing by 10,000,000 gives
            // whole seconds, and the offset is then subtracted.
            return value.ToFileTimeUtc() / 10000000L - 11644506000L;   //1970年差分 = 11644506000
        }

        private static string ToString(XmlDocument doc)
        {
            using (var sw = new Utf8StringWriter())
            {
                doc.Save(sw);
                var ret = sw.ToString();
                sw.Close();
                return ret;
            }
        }

        /// <summary>
        /// StringWriter reports UTF-16 by default. Overriding Encoding makes the saved XML report
        /// UTF-8 in any declaration it writes.
        /// </summary>
        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}

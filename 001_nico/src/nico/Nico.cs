/*
 * Static client for niconico web APIs, built on HttpWebRequest. It builds watch, tag and search
 * URLs, and fetches video metadata XML, which GetMovieInfoAsync reshapes into a single <movie>
 * document. It also logs in and reads or posts comments, sharing one caller-supplied
 * CookieContainer, so cookies set by LoginAsync go out with later calls that use the same
 * container. Reading comments posts to getflv for the message server address and ids (channel
 * threads also call getthreadkey), then posts an XML packet to that server. Posting first reads a
 * one-comment window for last_res and ticket, fetches a postkey, and then posts a <chat> element.
 * All traffic goes through GetAsync or PostAsync and then GetResponse.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace nico
{
    public static class Nico
    { 
        //===============================
        #region 固定URL
        private static string m_loginURL = "https://secure.nicovideo.jp/secure/login?site=niconico";
        private static string m_watchURL = "http://www.nicovideo.jp/watch/";
        
 
        private static string m_flURL = "http://flapi.nicovideo.jp/api/";
        
        private static string m_apiCommunity = "http://i.nicovideo.jp/v3/video.array?v=";
        private static string m_apiF = "http://ext.nicovideo.jp/api/getthumbinfo/";
        
	
        /// <summary>
        /// Sent as the User-Agent header on every request built by GetAsync and PostAsync.
        /// </summary>
        private static string m_userAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.1; WOW64; Trident/6.0)";
        #endregion
        
        //===============================

        //=========================================================

        #region URL操作
        public static string GetMovieURL(string MovieId)
        {
            // IDs longer than nine characters are used as they are, and shorter ones get "sm" in
            // front. For example, "12345678" becomes watch/sm12345678, while "sm12345678" (ten
            // characters) is kept unchanged.
            if (MovieId.Length > 9)
            {
                return m_watchURL + MovieId;
            }
            else
            {
                return m_watchURL + "sm" + MovieId;
            }
        }

        public static string GetTagURL(string TagName)
        {
            // TagName and Keyword are URL-encoded into the path.
            return "http://www.nicovideo.jp/tag/" + Uri.EscapeDataString(TagName);
        }

        public static string GetSearchURL(string Keyword)
        {
            return "http://www.nicovideo.jp/search/" + Uri.EscapeDataString(Keyword);
        }
        #endregion


        //=========================================================    

        #region 動画情報読み込み
        //動画情報を取得する
        public static async Task<XmlDocument> GetMovieInfoAsync(string MovieId,double TimeOut)
        {
            // Builds a fresh <movie> root and copies selected fields into it, so callers get one
            // shape no matter which API supplied each value.
            var doc = new XmlDocument();
            var el = doc.CreateElement("movie");
            doc.AppendChild(el);
            // Key is the element name written to the output, and value is the element name read
            // from the getthumbinfo response.
            var tags = new Dictionary<string, string>();
            tags.Add("title", "title");
            tags.Add("img_small_url", "thumbnail_url");
            tags.Add("add_date", "first_retrieve");
            tags.Add("total_view_cnt", "view_counter");
            tags.Add("comment_cnt", "comment_num");
            tags.Add("movie_time", "length");
            tags.Add("user_nickname", "user_nickname");


            // If the request or parse failed, info is an empty XmlDocument, so each copied element
            // below gets "" instead of throwing.
            var info = await GetNicoMovieInfoAsync(MovieId,false, TimeOut);

            foreach (var tag in tags)
            {
                var tmp = doc.CreateElement(tag.Key);
                tmp.InnerText = GetNodeText(info, tag.Value);
                el.AppendChild(tmp);
            }


            var tmp2 = doc.CreateElement("user_page");
            // With no user_id in the response, this becomes the bare user URL with nothing
            // appended.
            tmp2.InnerText = "http://www.nicovideo.jp/user/" + GetNodeText(info, "user_id");
            el.AppendChild(tmp2);

            // Every <tag> element in the response is copied, in document order, as a separate
            // <tag> child.
            var tmpnodes = info.GetElementsByTagName("tag");
            foreach (XmlNode node in tmpnodes)
            {
                var tag = doc.CreateElement("tag");
                tag.InnerText = node.InnerText;
                el.AppendChild(tag);
            }
            

            // A second request to the community API only supplies the description, which becomes
            // author_comment.
            var info2 = await GetNicoMovieInfoAsync(MovieId,true, TimeOut);

            var tmp4 = doc.CreateElement("author_comment");
            tmp4.InnerText = GetNodeText(info2, "description");
            el.AppendChild(tmp4); 
            return doc;
        }

        //コミュニティページを取得し直す
        public static async Task<XmlDocument> GetNicoMovieInfoAsync(string MovieId,bool community, double TimeOut)
        {
           
            // community selects the i.nicovideo.jp array API, whose description feeds author_comment.
            // Otherwise the getthumbinfo API is used. ID prefixing matches GetMovieURL.
            var api = "";
		
            if(community) {
                api =  m_apiCommunity;
		}else{
			api =  m_apiF;
		}
            if (MovieId.Length > 9)
            {
                api +=MovieId; 
            }
            else
            {
                api += "sm"+MovieId; 
            }
            var xmlstr = "";     
            XmlDocument xml = new XmlDocument();
            
            // Network, timeout and XML parse errors are all swallowed here, and the caller gets a
            // document with no root element.
            try
            {
                xmlstr = await GetAsync(api, TimeOut);
                xmlstr = CleanXml(xmlstr);
                xml.LoadXml(xmlstr);

            }
            catch { }
            return xml;
        }
        #endregion
        //=========================================================

        #region コメント操作
        #region ニコ生コメント投稿
        public static async Task<string> PostChCommentAsync(string MovieId,long Vpos, string Mail, string Comment,CookieContainer cc,double TimeOut)
        {
            var dic = new Dictionary<string, string>();
            // The window "0", "1", "1" requests at most one comment, because only the thread
            // header's last_res and ticket are needed. The call also fills dic with the getflv and
            // getthreadkey fields.
            var oldcom = await GetChCommentAsync(MovieId, cc,TimeOut,dic,"0","1","1");

            // GetChCommentAsync swallows its own errors, so if getflv failed these indexers throw
            // KeyNotFoundException here.
            var ms = dic["ms"];

            var user = dic["user_id"];

            var threadkey = dic["threadkey"];
            var force184 = dic["force_184"];

            var thread = MovieId;
            var lastres = GetRegex("last_res", oldcom);
            var ticket = GetRegex("ticket", oldcom);

            // int.Parse throws when GetRegex found no last_res and returned "", so nothing is
            // posted and the caller gets the exception.
            int lr = int.Parse(lastres);
            var postkeyreq = "version_sub=2&version=1&device=1&thread="+thread;
            
            // block_no is (last_res + 1) / 100 in integer division. For example, last_res 199
            // gives 200 / 100 = 2, and last_res 98 gives 0.
            postkeyreq += "&yugi=&block_no=" + (((lr+1)/100));
            var res_r = await GetAsync(m_flURL+"getpostkey/?"+postkeyreq, TimeOut,cc);
            
            var res = WebUtility.UrlDecode(res_r);
            
            // SplitQuery uses Dictionary.Add, so a postkey response that repeats a key already
            // in dic throws, and the caller gets the exception.
            SplitQuery(dic, res);
            var postkey = dic["postkey"];
            var comPostXml = "<chat thread=\"{0}\" vpos=\"{1}\" mail=\"{2}\" ticket=\"{3}\" user_id=\"{4}\" postkey=\"{5}\">{6}</chat>";
            // Only Mail and Comment pass through SecurityElement.Escape. ticket comes from
            // GetRegex and is limited to letters and digits.
            comPostXml=String.Format(comPostXml,thread,Vpos.ToString() , SecurityElement.Escape(Mail), ticket, user, postkey, SecurityElement.Escape(Comment));



            // follow is true, so PostAsync returns the final response URI, not the body. The
            // result is discarded and the method returns "" once the post is sent.
            await PostAsync(ms, comPostXml, TimeOut,true,cc,null,"text/xml");

            return "";
        }
        #endregion
        #region ニコニコ動画コメント投稿
        public static async Task<string> PostSmCommentAsync(string MovieId, long Vpos, string Mail, string Comment, CookieContainer cc,double TimeOut)
        {
            var dic = new Dictionary<string, string>();
            var oldcom = await GetSmCommentAsync(MovieId, cc, TimeOut, dic, "0", "1", "1");

            // The same sequence as PostChCommentAsync, except the thread id comes from getflv's
            // thread_id rather than from MovieId.
            var ms = dic["ms"];

            var user = dic["user_id"];

            var thread = dic["thread_id"];
            var lastres = GetRegex("last_res", oldcom);
            var ticket = GetRegex("ticket", oldcom);

            // An empty last_res, when the comment read failed or the regex did not match, makes
            // int.Parse throw before anything is posted.
            int lr = int.Parse(lastres);
            var postkeyreq = "version_sub=2&version=1&device=1&thread=" + thread;

            postkeyreq += "&yugi=&block_no=" + (((lr + 1) / 100));
            var res_r = await GetAsync(m_flURL + "getpostkey/?" + postkeyreq, TimeOut,cc);

            var res = WebUtility.UrlDecode(res_r);

            SplitQuery(dic, res);
            var postkey = dic["postkey"];
            var comPostXml = "<chat thread=\"{0}\" vpos=\"{1}\" mail=\"{2}\" ticket=\"{3}\" user_id=\"{4}\" postkey=\"{5}\">{6}</chat>";
            comPostXml = String.Format(comPostXml, thread,Vpos.ToString() , SecurityElement.Escape(Mail), ticket, user, postkey, SecurityElement.Escape(Comment));

            await PostAsync(ms, comPostXml, TimeOut,true,cc,null,"text/xml");
            return "";
        }
        #endregion
        #region ニコ動コメントの取得
        /// <summary>
        /// MovieId is prefixed with "sm" here unless it already starts with it. On any failure this
        /// returns "". When dic is supplied, it is filled with the getflv fields for the caller.
        /// </summary>
        public static async Task<string> GetSmCommentAsync(string MovieId, CookieContainer cc,double TimeOut,Dictionary<string,string> dic=null, string minmax = "900", string max1 = "100",string max2="1000")
        {
            // Unlike GetMovieURL, this prefixes by checking for a leading "sm" rather than by
            // length.
            var video_id = MovieId.StartsWith("sm") ? MovieId : "sm" + MovieId;
            var req ="v="+ video_id;
            if (dic == null)
            {
                dic = new Dictionary<string, string>();
            }
		try{
            var res1 = await PostAsync("http://flapi.nicovideo.jp/api/getflv", req, TimeOut, false, cc, null, "application/x-www-form-urlencoded");
            
            var unencoded = WebUtility.UrlDecode(res1);
            // SplitQuery uses Dictionary.Add. A caller-supplied dic that already holds any of
            // these keys makes it throw, and the catch below turns that into "".
            SplitQuery(dic, unencoded);
            var ms = dic["ms"];
            var userID = dic["user_id"];
            var threadID = dic["thread_id"];

                // The packet holds a <thread> element followed by <thread_leaves>, whose text is
                // "0-{minmax}:{max1},{max2}". The defaults give "0-900:100,1000".
                var getWaybackKey = "<thread thread=\"{0}\" version=\"20090904\" user_id=\"{1}\" scores=\"1\" nicoru=\"1\" with_global=\"1\"/>";
                getWaybackKey = String.Format(getWaybackKey, threadID,userID); 
                var thre = "<thread_leaves thread=\"{0}\" user_id=\"{1}\"  scores=\"1\" nicoru=\"1\">0-{2}:{3},{4}</thread_leaves>";
                thre = String.Format(thre,threadID,userID,minmax,max1,max2);
                req = "<packet>"+getWaybackKey + thre + "</packet>";
                var res2 = await PostAsync(ms, req, TimeOut, false, cc, null, "text/xml");

                
                // The response is passed through CleanXml so that control characters do not break
                // a later XML load.
                return CleanXml(res2);
             }catch{
            }

            return "";
        }
        public static async Task<string> GetChCommentAsync(string MovieId, CookieContainer cc,double TimeOut,Dictionary<string,string> dic=null, string minmax = "900", string max1 = "100",string max2="1000")
        {
            // MovieId is sent unchanged here, with no "sm" prefixing.
            var video_id = MovieId;
            
            var req ="v="+ video_id;
            if (dic == null)
            {
                dic = new Dictionary<string, string>();
            }
		try{
            var res1 = await PostAsync("http://flapi.nicovideo.jp/api/getflv", req, TimeOut, false, cc, null, "application/x-www-form-urlencoded");
            
            var unencoded = WebUtility.UrlDecode(res1);
            SplitQuery(dic, unencoded);
            var ms = dic["ms"];
            var userID = dic["user_id"];
            

            
                req="thread="+ MovieId+"&language_id=0";
                var res_r = await PostAsync("http://flapi.nicovideo.jp/api/getthreadkey", req, TimeOut, false, cc, null, "application/x-www-form-urlencoded");
                var res=res_r;
                unencoded = res;
                // Unlike the getflv body, the getthreadkey response is split without URL-decoding.
                // Its keys are added to the same dic, so a key repeated from getflv throws and the
                // method returns "".
                SplitQuery(dic, unencoded);

                var threadkey = dic["threadkey"];
                var force184 = dic["force_184"];



                var tmp2 = "<thread thread=\"{0}\" version=\"20090904\" user_id=\"{1}\" threadkey=\"{2}\" force_184=\"{3}\" scores=\"1\" nicoru=\"1\" with_global=\"1\"/>";
                var getWaybackKey = String.Format(tmp2, MovieId, userID,threadkey,force184); 
                var tmp = "<thread_leaves thread=\"{0}\" user_id=\"{1}\" threadkey=\"{2}\" force_184=\"{3}\" scores=\"1\" nicoru=\"1\">0-{4}:{5},{6}</thread_leaves>";
                var thre = String.Format(tmp,MovieId,userID,threadkey,force184,minmax,max1,max2);
                req = "<packet>"+getWaybackKey + thre + "</packet>";
                var res2 = await PostAsync(ms, req, TimeOut, false, cc, null, "text/xml");

                
                return CleanXml(res2);
             }catch{
            }

            return "";
        }
        #endregion
        #endregion
        //=========================================================
        #region 基本操作
        #region ログイン
        public static async Task<string> LoginAsync(string Account, string Password, CookieContainer cc,double TimeOut)
        {
            var req = "mail=" + WebUtility.UrlEncode(Account);
            req += "&password=" + WebUtility.UrlEncode(Password);
            req += "&next_url=&";
            // With follow set, the result is the final response URI after redirects, not the page
            // body. Session cookies from the login land in cc for later calls.
            var res = await PostAsync(m_loginURL, req, TimeOut, true, cc, null, "application/x-www-form-urlencoded");
            return res;
        }
        #endregion
        //=========================================================

        #region  HTMLデータ取得(コメントPostにも利用)
        //GET送信
        private static async Task<string> GetAsync(string url, double TimeOut, CookieContainer cc = null, string referer = null)
        {
            WebRequest webReq = WebRequest.Create(url);
            
            var webReq2 = (HttpWebRequest)webReq;
            // TimeOut is in milliseconds. The cast comes before the doubling, so 1500.7 gives
            // Timeout 1500 and ReadWriteTimeout 3000.
            webReq2.Timeout = (int)TimeOut;
            webReq2.ReadWriteTimeout = (int)TimeOut*2; ;
            webReq2.UserAgent = m_userAgent;
            if (cc != null) { webReq2.CookieContainer = cc; }
            if (referer != null) { webReq2.Referer = referer; }
            
            webReq2.Method = "GET";
            return await GetResponse(webReq2);
        }
        //POST送信
        private static async Task<string> PostAsync(string url, string req, double TimeOut, Boolean follow = false, CookieContainer cc = null, string referer = null, string contenttype = "application/x-www-form-urlencoded")
        {
            // The body is encoded once as UTF-8, so ContentLength below is the byte count, not the
            // character count.
            var bytes = System.Text.Encoding.UTF8.GetBytes(req);
            WebRequest webReq = WebRequest.Create(url);
            
            var webReq2 = (HttpWebRequest)webReq;
            webReq2.Timeout = (int)TimeOut;
            webReq2.ReadWriteTimeout = (int)TimeOut*2; ;
            webReq2.UserAgent = m_userAgent;
            if (cc != null) { webReq2.CookieContainer = cc; }
            if (referer != null) { webReq2.Referer = referer; }
            webReq2.ContentType = contenttype;
            webReq2.Method = "POST";
            webReq2.ContentLength = bytes.Length;
            
            
            // The request stream is disposed before GetResponse, which completes the body that
            // ContentLength promised.
            using (var stream = await webReq2.GetRequestStreamAsync())
            {
                await stream.WriteAsync(bytes, 0, bytes.Length);
            }
            return await GetResponse(webReq2, follow);
        }

        private static async Task<string> GetResponse(HttpWebRequest Req, bool follow = false)
        {
            // The synchronous GetResponse runs on the thread pool so the awaiting caller is not
            // blocked. Non-success status codes surface as a WebException from this call.
            return await Task.Run(() =>
            {
                using (var res = (HttpWebResponse)Req.GetResponse())
                {
                    // The URI is returned without reading the body, which is how LoginAsync and
                    // the comment posts get their result.
                    if (follow) { 
                        return res.ResponseUri.ToString();
                    }
                    else if (res.ContentEncoding =="gzip") {
                        using (var gzipStream = new GZipStream (res.GetResponseStream(), CompressionMode.Decompress))
                        {
                        	using (var reader = new StreamReader(gzipStream, Encoding.UTF8))
                        	{
                        		return reader.ReadToEnd();
                        	}
                        }
                    	
                    }
                    else if (res.ContentEncoding =="deflate")
                    {
                        using (var defStream = new DeflateStream (res.GetResponseStream(), CompressionMode.Decompress))
                        {
                        	using (var reader = new StreamReader(defStream, Encoding.UTF8))
                        	{
                        		return reader.ReadToEnd();
                        	}
                        }
                    }
                    else{

                        using (var reader = new StreamReader(res.GetResponseStream(), Encoding.UTF8)){
                            return reader.ReadToEnd();
                        }

                    }
                }
            });
            
        }


       #endregion
        //=========================================================

        #region 整形
        //string型のやつ
        private static void SplitQuery(Dictionary<string, string> dic, string input)
        {
            // Each '&'-separated segment is split on '='. Only segments with exactly one '=' are
            // kept, so "a=1&b=x=y&c" adds just a=1.
            string[] skeyValue = input.Split('&');
            foreach (string skey in skeyValue)
            {
                string[] kv = skey.Split('=');
                if (kv.Length == 2)
                {
                    // Add throws ArgumentException on a duplicate key. Callers rely on that
                    // exception propagating to their own catch.
                    dic.Add(kv[0], kv[1]);
                }
            }
        }
        private static string GetRegex(string val, string xmlstr)
        {
            try
            {
                // This matches `name="` followed by letters or digits, and only the first
                // occurrence counts. For last_res="42", the match is `last_res="42`, and skipping
                // Length + 2 characters (the name, '=' and the quote) leaves "42".
                Match m = Regex.Match(xmlstr, val + "=\"[0-9a-zA-Z]+");
                if (m.Success)
                {
                    return m.Value.Substring(val.Length + 2);
                }
            }
            catch
            {
            }
            // This covers both a failed match and a null xmlstr, which makes Regex.Match throw,
            // and the catch swallows that.
            return "";
        }
        
        //XmlDocumentのやつ
        private static string GetNodeText(XmlDocument node, string getVal)
        {
            // The search covers the whole document, so the first element with that name wins
            // wherever it sits. An empty document yields "".
            var nodes = node.GetElementsByTagName(getVal);
            if (nodes.Count > 0)
            {
                var node2 = nodes[0];
                return node2.InnerText;
            }
            return "";
        }
        private static string CleanXml(string src)
        {
            var sb = new StringBuilder();
            // The loop body always returns, so it runs at most once. Null or empty input goes
            // straight to "".
            while (src != null && src.Length >= 1)
            {
                for (int i = 0; i < src.Length; i++)
                {
                    var c = src[i];
                    // Because && binds tighter than ||, the test keeps characters that are neither
                    // C0 controls nor DEL, plus '\n'. Tab and '\r' are dropped, so "a\tb\r\n"
                    // becomes "ab\n".
                    if (!(0x00<=c&&c<=0x1F)&&c!=0x7F||c=='\n'){
                        sb.Append(c);
                    }
                }

                // If every character was removed, sb is empty and the original string is returned
                // unchanged.
                if (sb.Length > 0)
                {
                    src = sb.ToString();

                }
                return src;
            }
            return "";
        }
        #endregion
        #endregion
    }
}

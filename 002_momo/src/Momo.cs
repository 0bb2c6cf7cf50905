/*
 * Scrapes video pages from a video site and exchanges comments with it over HTTP. Pages are
 * fetched with a GET and stripped of control characters. They are then cut into a "movie"
 * XmlDocument by plain substring searches between marker strings. Each comment call first GETs the
 * video page only to fill a new CookieContainer, then POSTs a form to the comment endpoint with
 * it. Fetched comments arrive as lines of "<>"-separated fields and become "chat" elements of a
 * "packet" document, serialized to UTF-8 text. The GET and POST helpers set the same user agent
 * and timeouts and share one response-reading path.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace momo {
	public static class Momo {
		// URLを取得
		private const string SRVURL = "http://momovideo.net/mediaview/playback/";
		private const string COMURL = "http://comment.momovideo.net/COMMENT/";
		private const string USERAGENT = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.1; WOW64; Trident/6.0)";

		// カレントURL取得
		public static string GetMovieURL(string MovieId) {
			return SRVURL + MovieId;
		}

		// タグ検索URL取得
		public static string GetTagURL(string TagName) {
			// EscapeDataString writes a space as %20, while WebUtility.UrlEncode in GetSearchURL
			// writes it as '+'; both search URLs ask for page 1 only.
			return "http://momovideo.net/lists/search/video/tagword/" + Uri.EscapeDataString(TagName) + "&mode=tag&p=1";
		}

		// 検索ワードのURL取得
		public static string GetSearchURL(string Keyword) {
			return "http://say-move.org/comesearch.php?q=" + WebUtility.UrlEncode(Keyword) + "&sort=comedate&genre=&sitei=&mode=&p=1";
		}

		// カレントページ取得
		public static async Task<string> GetPageAsync(string MovieId, double TimeOut) {
			// Control characters are removed before PageToXml sees the page, so markers are
			// matched against text whose only line breaks are LF.
			var page = await HttpGetAsync(GetMovieURL(MovieId), null, TimeOut);
			return UTF8_Escape(page);
		}

		// カレントコメント取得
		public static async Task<string> GetCommentAsync(string MovieId, double TimeOut) {
			// The cookies come from a separate GET of the movie page and are sent with the POST,
			// so the comment request carries whatever cookies that page set.
			var cc = await GetCookieContainerAsync(MovieId, TimeOut);
			string u = COMURL;
			string d = "commentId=" + MovieId + "&service=getCommentData";
			string page = await HttpPostAsync(u, d, TimeOut, false, cc);

			page = UTF8_Escape(page);
			// Parsing runs on the thread pool; the result is XML text, or an empty string when the
			// server answers "NG" or nothing.
			return await Task.Run(() => ConvertCommentToXml(page));
		}

		// ページをXMLに変換
		public static XmlDocument PageToXml(string page) {
			XmlDocument xdoc = new XmlDocument();
			var root = xdoc.CreateElement("movie");
			xdoc.AppendChild(root);

			// Each field below is searched for on its own, and a marker that is not found just
			// leaves its element out, so callers cannot count on any child element being present.
			if(string.IsNullOrWhiteSpace(page)) {
				return xdoc;
			}

			string src;
			XmlElement el;

			src = GetTagValue(page, "mediaTitle:     '", "',", 0);
			if(!string.IsNullOrEmpty(src)) {
				src = WebUtility.HtmlDecode(src);
				el = xdoc.CreateElement("title");
				el.InnerText = src;
				root.AppendChild(el);
			}

			src = GetTagValue(page, "<b>登録日時：</b>", "&nbsp;", 0);
			if(!string.IsNullOrEmpty(src)) {
				el = xdoc.CreateElement("add_date");
				el.InnerText = src;
				root.AppendChild(el);
			}

			src = GetTagValue(page, "<b>総閲覧数：</b>", "&nbsp;", 0);
			if(!string.IsNullOrEmpty(src)) {
				el = xdoc.CreateElement("total_view_cnt");
				el.InnerText = src;
				root.AppendChild(el);
			}

			src = GetTagValue(page, "<b>コメント数：</b>", "&nbsp;", 0);
			if(!string.IsNullOrEmpty(src)) {
				el = xdoc.CreateElement("comment_cnt");
				el.InnerText = src;
				root.AppendChild(el);
			}

			// User holds the text between the user label and the next </a>. The link and the
			// nickname are cut from that slice, and a null slice stays null through each
			// GetTagValue call.
			string User = GetTagValue(page, "<b>ユーザ：</b>", "</a>", 0);
			src = GetTagValue(User, "<a href=\"", "\"", 0);
			if(!string.IsNullOrEmpty(src)) {
				el = xdoc.CreateElement("user_page");
				el.InnerText = src;
				root.AppendChild(el);
			}

			User = GetTagValue(User, "<span", "/span>", 0);
			User = GetTagValue(User, ">", "<", 0);
			if(!string.IsNullOrEmpty(User)) {
				el = xdoc.CreateElement("user_nickname");
				el.InnerText = User;
				root.AppendChild(el);
			}

			// The author-comment search starts 12 characters past the update-date label, which is
			// that label's length, so the first "<b></b>" after the label is used.
			int index = page.IndexOf("<b>更新日時：</b>");
			if(index > -1) {
				src = GetTagValue(page, "<b></b>", "</div>", index + 12);
				if(!string.IsNullOrEmpty(src)) {
					el = xdoc.CreateElement("author_comment");
					el.InnerText = src;
					root.AppendChild(el);
				}
			}

			// The tag block is escaped so its '&' characters don't break XML loading; if loading
			// still fails, RegexTagValue returns null and no tag elements are added.
			src = GetTagValue(page, "タグの編集</a>", "<div", 0);
			if(!string.IsNullOrEmpty(src)) {
				src = UnEscape(src);
				var tags = RegexTagValue(src, "a");
				if(tags != null && tags.Length > 0) {
					foreach(string tag in tags) {
						el = xdoc.CreateElement("tag");
						el.InnerText = tag;
						root.AppendChild(el);
					}
				}
			}

			src = GetTagValue(page, "//thumbnailUrl:   '", "',", 0);
			if(!string.IsNullOrEmpty(src)) {
				src = WebUtility.HtmlDecode(src);
				el = xdoc.CreateElement("img_small_url");
				el.InnerText = src;
				root.AppendChild(el);
			}

			return xdoc;
		}

		// ★サーバにコメントを送信
		public static async Task PostCommentAsync(string MovieId, long Vpos, string Mail, string Comment, double TimeOut) {
			var cc = await GetCookieContainerAsync(MovieId, TimeOut);
			string u = COMURL;
			string d = "comment=" + WebUtility.UrlEncode(Comment);
			d += "&command=" + WebUtility.UrlEncode(Mail);
			d += "&commentId=" + MovieId;
			// Vpos is divided by 100 and rounded up before sending, so 1234 becomes 12.34 and then
			// 13. str2LongVpos multiplies received values by 100, so 13 reads back as 1300.
			d += "&vpos=" + ((int)Math.Ceiling(Vpos / 100.0)).ToString();
			d += "&service=putCommentData";

			// chk is true, so the response body is not read; only the final URL is fetched, and it
			// is then ignored.
			string page = await HttpPostAsync(u, d, TimeOut, true, cc);
		}

		// ★サーバにクッキーを要求
		static async Task<CookieContainer> GetCookieContainerAsync(string MovieId, double TimeOut) {
			var req = (HttpWebRequest)WebRequest.Create(GetMovieURL(MovieId));
			var cc = new CookieContainer();
			req.CookieContainer = cc;
			// TimeOut is taken as milliseconds and truncated to int; reads and writes get twice
			// that.
			req.Timeout = (int)TimeOut;
			req.ReadWriteTimeout = req.Timeout * 2;
			req.UserAgent = USERAGENT;

			// The response is disposed unread; only the cookies it stored in cc are needed.
			using(var res = await req.GetResponseAsync()) {
			}

			return cc;
		}

		// ★HTTP-POSTでサーバにデータを要求
		static async Task<string> HttpPostAsync(string url, string data, double TimeOut, bool chk = false, CookieContainer cc = null, string referer = null,
			string cont = "application/x-www-form-urlencoded") {

			// ContentLength must be the UTF-8 byte count, not the string length, so the data is
			// encoded first.
			byte[] da = Encoding.UTF8.GetBytes(data);
			var req = (HttpWebRequest)WebRequest.Create(url);
			req.Timeout = (int)TimeOut;
			req.ReadWriteTimeout = req.Timeout * 2;
			req.UserAgent = USERAGENT;
			if(cc != null) { req.CookieContainer = cc; }
			if(referer != null) { req.Referer = referer; }

			req.ContentType = cont;
			req.Method = "POST";
			req.ContentLength = da.Length;

			using(System.IO.Stream ReqSt = await req.GetRequestStreamAsync()) {
				await ReqSt.WriteAsync(da, 0, da.Length);
				return await CommonRequestAsync(req, chk);
			}
		}

		// ★リクエスト送信後応答を受信する流れは共通。それを担当
		static async Task<string> CommonRequestAsync(HttpWebRequest req, bool returnUrl) {
			// GetResponse blocks, so it runs on a thread-pool thread.
			return await Task.Run(() => {
				using(HttpWebResponse res = (HttpWebResponse)req.GetResponse()) {

					// When returnUrl is true, only the final URL after redirects is returned, and the
					// body is not read.
					if(returnUrl) {
						return res.ResponseUri.ToString();
					}

					// The body is decompressed by hand when the server marks it gzip or deflate;
					// in all three branches it is decoded as UTF-8.
					if(res.ContentEncoding == "gzip") {
						using(var gz = new GZipStream(res.GetResponseStream(), CompressionMode.Decompress))
						using(StreamReader ST = new StreamReader(gz, System.Text.Encoding.UTF8)) {
							return ST.ReadToEnd();
						}
					} else if(res.ContentEncoding == "deflate") {
						using(var gz = new DeflateStream(res.GetResponseStream(), CompressionMode.Decompress))
						using(StreamReader ST = new StreamReader(gz, System.Text.Encoding.UTF8)) {
							return ST.ReadToEnd();
						}
					} else {
						using(StreamReader ST = new StreamReader(res.GetResponseStream(), System.Text.Encoding.UTF8) )
						return ST.ReadToEnd();
					}
				}
			});
		}

		// ★HTTP-GETでサーバにデータを要求
		static async Task<string> HttpGetAsync(string url, CookieContainer cc, double TimeOut, string referer = null) {
			var req = (HttpWebRequest)WebRequest.Create(url);
			if(cc != null) { req.CookieContainer = cc; }
			if(referer != null) { req.Referer = referer; }
			req.Timeout = (int)TimeOut;
			req.ReadWriteTimeout = req.Timeout * 2;
			req.UserAgent = USERAGENT;
			req.Method = "GET";
			return await CommonRequestAsync(req, false);
		}

		// コメントをXMLに
		static async Task<string> ConvertCommentToXml(string str) {
			if(str == "NG" || string.IsNullOrEmpty(str)) {
				return "";
			}

			XmlDocument xdoc = new XmlDocument();
			var root = xdoc.CreateElement("packet");
			xdoc.AppendChild(root);

			using(var sr = new StringReader(str)) {
				// Each line, the last one included, becomes one chat element.
				while(sr.Peek() > -1) {
					 var cm = xdoc.CreateElement("chat");

					string buf = await sr.ReadLineAsync();
					addCommentXml(cm, buf);

					root.AppendChild(cm);
				}
			}

			return ConvertToString(xdoc);
		}

		// コメント追加
		static void addCommentXml(XmlElement el, string line) {
			// The fields are user_id, date, vpos, quoted comment and mail, in that order. A line
			// with fewer than five fields throws IndexOutOfRangeException, and a comment field
			// shorter than two characters makes Substring throw.
			string[] p = line.Split(new string[] { "<>" }, StringSplitOptions.None);
			el.SetAttribute("mail", p[4]);
			el.SetAttribute("vpos", str2LongVpos(p[2]).ToString());
			el.SetAttribute("date", p[1]);
			el.SetAttribute("user_id", p[0]);

			// コメントは前後の"を削除
			el.InnerText = p[3].Substring(1, p[3].Length - 2);
		}

		// コメントのvposを変換
		static long str2LongVpos(string sVpos) {
			long vpos;
			// A vpos that does not parse as long becomes 0, so one bad field does not fail the
			// whole comment list.
			if(long.TryParse(sVpos, out vpos)) {
				return vpos * 100;
			}
			return 0;
		}

		// XMLをStringに変換
		static string ConvertToString(XmlDocument doc) {
			// Utf8StringWriter makes the XML declaration say utf-8, where a plain StringWriter
			// would report utf-16.
			var sw = new Utf8StringWriter();
			doc.Save(sw);
			string txt = sw.ToString();
			sw.Close();
			return txt;
		}

		// ★XML断片から指定タグの値を列挙
		static string[] RegexTagValue(string str, string tag) {
			var rets = new List<string>();

			// The fragment is wrapped in one root element because XML allows only one top-level
			// element; for example "<a>x</a><a>y</a>" then loads and yields {"x","y"}.
			string src = "<root>";
			src += str;
			src += "</root>";

			var xdoc = new XmlDocument();
			try {
				xdoc.LoadXml(src);
			} catch {
				return null;
			}

			XmlNodeList list = xdoc.GetElementsByTagName(tag);
			if(list.Count > 0) {
				foreach(XmlNode node in list) {
					string s = node.InnerText;
					// Elements whose text is empty or whitespace are skipped, so an empty array
					// means no usable elements were found.
					if(string.IsNullOrWhiteSpace(s)) { continue; }
					rets.Add(node.InnerText);
				}
			}

			return rets.ToArray();
		}

		// タグで挟まれた値
		static string GetTagValue(string str, string tag, string endS, int start = 0) {
			// Returns null when the input is empty, when the start marker is not found at or after
			// start, or when no end marker follows it. Example: ("id=<b>5</b>", "<b>", "</b>")
			// finds "<b>" at 3, the value starts at 6, "</b>" is at 7, and the result is "5".
			if(string.IsNullOrEmpty(str)) { return null; }

			int result = str.IndexOf(tag, start);

			if(result > -1) {
				int find_start = result + tag.Length;
				string ret = "";
				if(string.IsNullOrWhiteSpace(endS)) {
					// The value is the page text as it is, '+' and %xx sequences included, trimmed.
					ret = str.Substring(find_start);
				} else {
					int end = str.IndexOf(endS, result + tag.Length);
					if(end > -1) {
						ret = str.Substring(find_start, end - find_start);
					} else {
						return null;
					}
				}
				return ret.Trim();
			} else {
				return null;
			}
		}

		// ★制御文字を除去 唯一の例外はNL
		static string UTF8_Escape(string str) {
			var sb = new StringBuilder();

			if(str == null) { return ""; }
			if(str.Length < 1) { return ""; }
			int pos = 0;
			while(pos < str.Length) {
				string ss = str.Substring(pos, 1);
				char c = ss[0];
				// C0 control characters and DEL are dropped, except LF. So "a\r\nb\tc" becomes
				// "a\nbc", and CRLF line breaks turn into LF.
				if((0x00 <= c && c <= 0x1F) || (c == 0x7F)) {
					if(c == 0x0A) {
						sb.Append(ss);
					}
				} else {
					sb.Append(ss);
				}
				pos++;
			}
			str = sb.ToString();
			return str;
		}

		static string UnEscape(string str) {
			// Escapes every '&' so the fragment can be loaded as XML. An entity XML knows (&amp;,
			// &lt;, &gt;, &quot;, &apos;, numeric) became "&amp;amp;" etc. in that step and is
			// turned back here. For example, "a&b&amp;c&lt;" becomes "a&amp;b&amp;c&lt;".
			string ret = str.Replace("&", "&amp;");
			ret = System.Text.RegularExpressions.Regex.Replace(ret, "&amp;(amp|lt|gt|quot|apos|#[0-9]+|#x[0-9a-fA-F]+);", "&$1;");
			return ret;
		}

		// ★EncodeのUTF-8を強制
		class Utf8StringWriter : StringWriter {
			public override Encoding Encoding {
				get { return Encoding.UTF8; }
			}
		}
	}
}

/*
 * Fetches and formats comment data for a video comment service, and turns raw comment fields into
 * display settings. CommentGetAsync and GroupIDsGetAsync look up a video's group by id or by name
 * through the global::CommentTools.Cometan helpers. Both store the resolved id in movie_id, which
 * callers can read once the await finishes. CommentGetAsync then filters the group entries by
 * their official flag and asks for their comments. The static helpers work on their own: they
 * convert vpos values and base-N strings, clean text before it is parsed as XML, turn
 * comma-separated p attributes into chat elements, and read colour, size and position keywords out
 * of a mail string.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Threading.Tasks;

/// <summary>
/// CommentTools のクライアントがコメントの取得を行う処理はここに記述してください
/// </summary>
namespace Cometan2
{
	/// <summary>
	/// コメントを取得するクラスです
	/// </summary>
	public class CommentTools
	{
        /// <summary>
        /// 動画のid
        /// </summary>
        public string movie_id = "";

		#region メンバ変数

		/// <summary>
		/// ほまたんのサーバーアドレス
		/// </summary>
		public const string server_hima = "http://himado.in/";

		/// <summary>
		/// 大百科方式で取得できるコメントの数
		/// </summary>
		private const int hyakkaMax = 5000;

		#endregion

		/// <summary>
		/// コメントを取得する
		/// @param limit 取得する最大コメント数
		/// @param name  動画のid or 動画のユーザーID
		/// @param Isid  nameが動画のidならtrue
		/// @param mode  ある人：（0=><一期OP+本編>、1=><一期ED>、2=><二期OP+本編>、3=><二期ED+二期有志OP+本編>）
		/// @param groupMode 0: ある人 1: 一期OP 2: 二期OP 3: 二期OP+二期ED+有志OP
		/// </summary>
		public async Task<string> CommentGetAsync(int limit, string name, bool Isid, int mode, int groupMode, bool is20141205)
		{
			// Cleared first, so if a lookup below throws, movie_id stays empty rather than keeping
			// the previous video's id.
			this.movie_id = "";

			// ある人モードでは元あった動画を上に表示します
			// [0]が最上位、[6]が最下位です
			// [0]は初回放送枠
			// [1]がない場合、[0]は二期OPです。
			// [1]は二期EDと二期OPです。
			// [2]があるなら、[1]は有志OPです。

			// どれを取得するか
			bool GetOpAndEd1 = false;
			bool GetOpAndEd2 = false;
			bool GetUshiOp = false;

			// mode
			switch (groupMode) {
				// Each groupMode sets which official values are kept below. 0 keeps only "1". 2
				// keeps "1" and "2". Mode 1 and every other value keep "0", "1" and "2".
				case 0: // "ある人"
					GetOpAndEd1 = true;
					break;
				case 1: // "一期OP+本編"
					GetOpAndEd1 = true;
					GetOpAndEd2 = true;
					GetUshiOp = true;
					break;
				case 2: // "一期ED"
					GetOpAndEd1 = true;
					GetOpAndEd2 = true;
					break;
				default:
					GetOpAndEd1 = true;
					GetOpAndEd2 = true;
					GetUshiOp = true;
					break;
			}

            // id nameのグループからコメを取得する
            System.Xml.XmlDocument groupData;
            // Isid picks which lookup is used: by video id or by name. Both return a group
            // document that is handled the same way afterwards.
            if(Isid){
                groupData = await global::CommentTools.Cometan.hima_GetGroupFromMovieIdAsync(name);
            }else{
                groupData = await global::CommentTools.Cometan.hima_GetGroupFromMovieNameAsync(name);
            }

            // The group ids and the movie id both come from the same fetched document, so no
            // second request is made.
            global::CommentTools.Cometan.GroupId[] group = global::CommentTools.Cometan.hima_GetGroupIds(groupData);
            this.movie_id = global::CommentTools.Cometan.hima_GetMovieId(groupData);

            // idlist and reslist are parallel: index n in one belongs with index n in the other.
            // That is why each branch below always adds to both lists together.
            var idlist = new System.Collections.Generic.List<string>();
            var reslist = new System.Collections.Generic.List<int>();
            foreach (global::CommentTools.Cometan.GroupId g in group)
            {
                // Entries whose official value is not "0", "1" or "2" are skipped without an
                // error.
                switch (g.official)
                {
                    case "0":
                        if (GetUshiOp)
                        {
                            idlist.Add(g.id); ///< OP
                            // int.Parse throws on an empty or non-numeric last_res. That exception
                            // ends the whole call, so no comments are fetched.
                            reslist.Add(int.Parse(g.last_res)); ///< OP
                        }
                        break;
                    case "1":
                        if (GetOpAndEd1)
                        {
                            idlist.Add(g.id); ///< 本編
                            reslist.Add(int.Parse(g.last_res)); ///< 本編
                        }
                        break;
                    case "2":
                        if (GetOpAndEd2)
                        {
                            idlist.Add(g.id); ///< ED
                            reslist.Add(int.Parse(g.last_res)); ///< ED
                        }
                        break;
                }
            }

            // コメントを取得して返す
            string comment = await global::CommentTools.Cometan.hima_GetCommentAsync(idlist.ToArray(), reslist.ToArray(),is20141205, limit, false);
            // The comment text is returned exactly as the helper built it; nothing here parses or
            // changes it.
            return comment;
		}

        /// <summary>
        /// ほまたんのグループとしてシリーズ動画を認識する
        /// 239mp はさがせない メモ
        /// </summary>
        public async Task<global::CommentTools.Cometan.GroupId[]> GroupIDsGetAsync(string name,bool Isid)
        {
            // Works like the first half of CommentGetAsync, but returns every group entry
            // unfiltered instead of fetching comments.
            this.movie_id = "";
            System.Xml.XmlDocument groupData;
            if (Isid)
            {
                groupData = await global::CommentTools.Cometan.hima_GetGroupFromMovieIdAsync(name);
            }
            else
            {
                groupData = await global::CommentTools.Cometan.hima_GetGroupFromMovieNameAsync(name);
            }
            this.movie_id = global::CommentTools.Cometan.hima_GetMovieId(groupData); //!< IPチェックなどに必要
            global::CommentTools.Cometan.GroupId[] group = global::CommentTools.Cometan.hima_GetGroupIds(groupData);
            return group;
        }

		#region 各種文字列処理メソッド

		/// 不正文字除去
		public static string eraseCntrlChars(string text)
		{
			// Null gives "". Otherwise each C0 control character (0x00–0x1F) and DEL (0x7F) is
			// dropped, except '\n'. For example, "a\tb\r\n" becomes "ab\n": tab and carriage
			// return are removed too.
			var sb = new System.Text.StringBuilder();

			if (text == null)
			{
				return "";
			}

			for (int i = 0; i < text.Length; i++)
			{
				string st = text.Substring(i, 1);
				char cr = st[0];
				// The empty branch is the drop: only characters that fail this test are appended.
				if ((('\x00' <= cr && cr <= '\x1f') || (cr == '\x7f')) && cr != '\n')
				{
				}
				else
				{
					sb.Append(st);
				}
			}

			if (sb.Length > 0)
			{
				text = sb.ToString();
			}

			return text;
		}

		/// <summary>
		/// Callers await the post, and a failure reaches them. Note that command is passed before
		/// comment.
		/// </summary>
		public static async Task SendCommentAsync(string id, long vpos, string comment, string command)
		{
            await global::CommentTools.Cometan.hima_PostCommentAsync(id, vpos, command, comment);
		}

		/// <summary>
		/// 新ヴァージョン comment_attr要素のvpos値（100分の1秒表記）を
		/// TimeSpan型に総時間（HH:mm:ss.fffffff）に変換して返す
		/// </summary>
		/// <param name="d_vpos">vpos値</param>
		/// <returns>総時間</returns>
		public static TimeSpan ConvertVpos2(int d_vpos)
		{
			// The cap is 8639900 hundredths of a second, which is 86,399,000 ms, or 23:59:59.
			// Larger inputs are clamped to that value instead of growing the TimeSpan.
			if (d_vpos > 8639900)
			{
				d_vpos = 8639900;
			}
			// vpos is in hundredths of a second, so ×10 gives milliseconds. For example, 12345
			// becomes 123450 ms, which is 00:02:03.45.
			TimeSpan Vpos = new TimeSpan(0, 0, 0, 0, d_vpos * 10);
			return Vpos;
		}

		/// <summary>
		/// vpos値を解析する
		/// </summary>
		/// <param name="vpos">vpos値</param>
		/// <returns>総時間</returns>
		public static TimeSpan ConvertVpos(string vpos)
		{
			long dvpos;
			// Text that does not parse gives zero time. Parsed values get the same upper cap as
			// ConvertVpos2 before they are cast to int and scaled.
			if (long.TryParse(vpos, out dvpos))
			{
				if (dvpos > 8639900)
				{
					dvpos = 8639900;
				}
			}
			else
			{
				dvpos = 0;
			}
			TimeSpan Vpos = new TimeSpan(0, 0, 0, 0, (int)dvpos * 10);
			return Vpos;
		}

		/// <summary>
		/// N進数文字列を数値に変換する
		/// </summary>
		/// <param name="s">0～9、a～zの数字からなる文字列</param>
		/// <param name="sp">何進数か</param>
		/// <returns></returns>
		public static int NToInt(string s, int sp)
		{
			// Throws IndexOutOfRangeException when s holds a character that is not a digit of base
			// sp.
			return BitConverter.ToInt32(CharAtToBit(s, sp), 0);
		}

		/// <summary>
		/// N進数文字列を数値に変換する
		/// </summary>
		/// <param name="s">0～9、a～zの数字からなる文字列</param>
		/// <param name="sp">何進数か</param>
		/// <returns></returns>
		public static long NToLong(string s, int sp)
		{
			return BitConverter.ToInt64(CharAtToBit(s, sp), 0);
		}

		/// <summary>
		/// N進数文字列をバイト列に変換する
		/// </summary>
		/// <param name="b">0～9、a～zの数字からなる文字列</param>
		/// <param name="e">何進数か</param>
		/// <returns></returns>
		private static byte[] CharAtToBit(string b, int e)
		{
			// Lower-casing lets "FF" and "ff" give the same result, because the digit table only
			// holds lowercase letters.
			b = b.ToLower();
			var a = CharAt(e);
			long f = 0;
			int length = b.Length;
			int h = 0;
			// Walks from the rightmost character. h is that character's place value exponent: 0
			// for the last character, 1 for the one before it, and so on.
			for (int i = length - 1; i >= 0; i = i - 1)
			{
				h = length - i - 1;
				char g = b[i];
				// The digit's value is its position in the table. In base 16, for example, 'f' is
				// found at index 15.
				int j = Array.IndexOf(a, g);

				if (j < 0)
				{
					throw new IndexOutOfRangeException();
				}

				// For example, "ff" in base 16 gives 15×16^0 + 15×16^1 = 255.
				f += j * (long)Math.Pow(e, h);
			}
			// The sum is returned as 8 bytes, low byte first; NToInt reads the low 4 of them.
			byte[] o = BitConverter.GetBytes(f);
			return o;
		}

		/// <summary>
		/// 指定されたN進数変換するためのCharArrayを返す
		/// </summary>
		/// <param name="b">何進数か</param>
		/// <returns></returns>
		private static char[] CharAt(int b)
		{
			// Fills '0'–'9' first, then 'a' onward for bases above 10. For b = 16 the table is 0–9
			// followed by a–f, and index equals digit value.
			var a = new char[b];

			for (int i = 0; i < 10 && i < b; i++)
			{
				a[i] = (char)(0x30 + (ushort)i);
			}

			if (b > 10)
			{
				for (int f = 0; f < b - 10; f++)
				{
					a[f + 10] = (char)(0x61 + (ushort)f);
				}
			}

			return a;
		}

		/// <summary>
		/// pプロパティをコメント設定画面で使える文字列に変換する
		/// </summary>
		/// <param name="str">pプロパティ</param>
		/// <returns>文字列配列</returns>
		public static string[] ConvertP(string str)
		{
			// Needs at least seven comma-separated fields, or the indexing below throws. The
			// output order is fields 0, 1, 3, 4, 6, 2, 5.
			var a = str.Split(',');
			var b = new string[] { 
									a[0],
									a[1],
									a[3],
									a[4],
									a[6],
									a[2],
									a[5],
									};
			return b;
		}

		/// <summary>
		/// 火力大百科のコメントに含まれる不正な語句を修正する
		/// </summary>
		/// <param name="text">変換前文字列</param>
		/// <returns>変換後文字列</returns>
		public static string ReplaceBadWord(string text)
		{
			// アンパサンド記号を文字実体参照に置き換える
			var b = text.Replace("&", "&amp;");

			// ダブル文字実体参照を文字実体参照に置き換える
			b = b.Replace("&amp;amp;", "&amp;");

			// Escaping every '&' and then collapsing "&amp;amp;" leaves existing "&amp;" as it
			// was. For example, "a&b&amp;c" becomes "a&amp;b&amp;c".
			return b;
		}

		/// <summary>
		/// BiliBiliのコメントをニコニココメント形式に変換する
		/// </summary>
		/// <param name="datas">BiliBiliコメント</param>
		/// <returns>ニコニココメント</returns>
		public static string ConvertBiliToNico(XmlNodeList datas)
		{
			/*
			 Bilibiliのコメントは下記のような仕様です。
        
             <p> = parameter
             p[0] = 00:02:55.889 = offset
             p[1] = show mode = 位置
             p[2] = 字の大きさ
             p[3] = 文字の色
             p[4] = timestap = コメントした時間
             p[5] = チャットID
             正確に言うとchatrowidか……ニコニコで言うコメント番号
             p[6] = user id = ユーザーのハッシュID
			*/
			XmlDocument e2 = new XmlDocument();
			// The chat elements are collected under a single packet root, so the result is one
			// well-formed XML document.
			var ename = e2.CreateElement("packet");
			e2.AppendChild(ename);
			
			foreach (System.Xml.XmlNode n in datas)
			{
				// A node without a p attribute gives "" here, because Get_NamedItem swallows the
				// failure. The split result then has only one field.
				string c = Get_NamedItem(n.Attributes.GetNamedItem("p"));
				char[] cp = { ',' };
				string[] p = c.Split(cp);

				// ひまたん vpos 10ms
				// BiliBili vpos 1ms
				double t;
				// p[0] is in seconds and is stored as hundredths. For example, "175.889" becomes
				// 17588 after truncation. A row whose time does not parse is skipped.
				bool isp = double.TryParse(p[0], out t);
				if (!isp) continue;
				int k = (int)(t * 100);
				string vpos = k.ToString();

				// mode
				string c2 = ""; // row
				// Only modes 4 and 5 add a position keyword. Every other mode is left with the
				// default position.
				switch (p[1])
				{
					case "4":
						c2 += "shita ";
						break;
					case "5":
						c2 += "ue ";
						break;
				}

				//フォントサイズ
				int f;
				// 25 is treated as normal size: smaller adds "small", larger adds "big". A size
				// that does not parse skips the whole row.
				bool isf = int.TryParse(p[2], out f);
				if (!isf) continue;
				if (f < 25) c2 += "small ";
				else if (f > 25) c2 += "big ";

				// 色
				if (p[3] != "16777215")
				{
					int co;
					bool isco = int.TryParse(p[3], out co);
					if (!isco) continue;
					// The decimal colour becomes unpadded lowercase hex. For example, 16711680
					// gives "#ff0000", while 255 gives "#ff". ConvertMail later pads the short
					// form to "0000ff".
					string  co_16 = "#" + Convert.ToString(co, 16);
					c2 += co_16;
				}

				// 時間
				string date = p[4];
				
				// ユーザーのハッシュID
				string uid = p[6];

				// The attributes use the field meanings listed above: p[4] becomes date, p[5]
				// becomes no and p[6] becomes user_id. The element text is the source node's text.
				var chat = e2.CreateElement("chat");
				chat.SetAttribute("vpos", vpos);
				chat.SetAttribute("date", date);
				chat.SetAttribute("mail", c2);
				chat.SetAttribute("no", p[5]);
				chat.SetAttribute("user_id", uid);
				chat.InnerText = n.InnerText;
				ename.AppendChild(chat);
			}

			// Serialised through Get_RawString, so the XML declaration says utf-8.
			return Get_RawString(e2);
		}

		/// <summary>
		/// mail プロパティの内容を解釈して、 CommentData の各プロパティを決定する
		/// 仕様はコメントする時に入力する文字を変更する
		/// </summary>
		/// <param name="cd">コメントデータ</param>
		/// <param name="mail">mailプロパティ</param>
		public static void ConvertMail(CommentData cd, string mail)
		{

			// mail が空 or 184 なら何もしない
			if (string.IsNullOrWhiteSpace(mail))
			{
				// An empty or "184" mail leaves every property of cd unchanged.
				return;
			}
			if (mail == "184")
			{
				return;
			}

			int i4;

			// Looks for "ue" that is not part of "blue". If the first match follows "bl", the last
			// match is checked instead. For example, "blue ue" still sets the top position, while
			// "blue" alone does not.
			i4 = mail.IndexOf("ue", System.StringComparison.OrdinalIgnoreCase);
			if (i4 > -1)
			{
				if (i4 < 2 || mail.Substring(i4 - 2, 2) != "bl")
				{
					cd.tate_pos = 1;
				}
				else
				{
					i4 = mail.LastIndexOf("ue", System.StringComparison.OrdinalIgnoreCase);
					if (i4 < 2 || mail.Substring(i4 - 2, 2) != "bl")
					{
						cd.tate_pos = 1;
					}
				}
			}
			// Later checks overwrite earlier ones. So with "ue shita naka", the naka (middle)
			// value wins for tate_pos; the same holds for the left/right/centre keys.
			if (0 <= mail.IndexOf("top", System.StringComparison.OrdinalIgnoreCase))
			{
				cd.tate_pos = 1;
			}
			if (0 <= mail.IndexOf("shita", System.StringComparison.OrdinalIgnoreCase))
			{
				cd.tate_pos = 2;
			}
			if (0 <= mail.IndexOf("bottom", System.StringComparison.OrdinalIgnoreCase))
			{
				cd.tate_pos = 2;
			}
			if (0 <= mail.IndexOf("naka", System.StringComparison.OrdinalIgnoreCase))
			{
				cd.tate_pos = 3;
			}
			if (0 <= mail.IndexOf("middle", System.StringComparison.OrdinalIgnoreCase))
			{
				cd.tate_pos = 3;
			}
			if (0 <= mail.IndexOf("hidari", System.StringComparison.OrdinalIgnoreCase))
			{
				cd.yoko_pos = 1;
			}
			if (0 <= mail.IndexOf("left", System.StringComparison.OrdinalIgnoreCase))
			{
				cd.yoko_pos = 1;
			}
			if (0 <= mail.IndexOf("migi", System.StringComparison.OrdinalIgnoreCase))
			{
				cd.yoko_pos = 2;
			}
			if (0 <= mail.IndexOf("right", System.StringComparison.OrdinalIgnoreCase))
			{
				cd.yoko_pos = 2;
			}
			if (0 <= mail.IndexOf("chu", System.StringComparison.OrdinalIgnoreCase))
			{
				cd.yoko_pos = 3;
			}
			if (0 <= mail.IndexOf("center", System.StringComparison.OrdinalIgnoreCase))
			{
				cd.yoko_pos = 3;
			}
			// "big" takes priority when both size keywords are present.
			if (0 <= mail.IndexOf("big", System.StringComparison.OrdinalIgnoreCase))
			{
				cd.size = 1;
			}
			else if (0 <= mail.IndexOf("small", System.StringComparison.OrdinalIgnoreCase))
			{
				cd.size = 2;
			}

            // Named colours are tested in a fixed order, and the first match returns at once. So
            // "red" beats "blue", and a named colour always wins over a "#" code.
            if (0 <= mail.IndexOf("red", System.StringComparison.OrdinalIgnoreCase))
            {
                cd.IsColor = true;
                cd.r = 255; cd.g = 0; cd.b = 0;
                return;
            }
            else if (0 <= mail.IndexOf("pink", System.StringComparison.OrdinalIgnoreCase))
            {
                cd.IsColor = true;
                cd.r = 255; cd.g = 128; cd.b = 128;
                return;
            }
            else if (0 <= mail.IndexOf("orange", System.StringComparison.OrdinalIgnoreCase))
            {
                cd.IsColor = true;
                cd.r = 255; cd.g = 192; cd.b = 0;
                return;
            }
			else if (0 <= mail.IndexOf("yellow", System.StringComparison.OrdinalIgnoreCase))
			{
				cd.IsColor = true;
				cd.r = 255; cd.g = 255; cd.b = 0;
				return;
			}
			else if (0 <= mail.IndexOf("green", System.StringComparison.OrdinalIgnoreCase))
			{
				cd.IsColor = true;
				cd.r = 0; cd.g = 128; cd.b = 0;
				return;
			}
			else if (0 <= mail.IndexOf("cyan", System.StringComparison.OrdinalIgnoreCase))
			{
				cd.IsColor = true;
				cd.r = 0; cd.g = 255; cd.b = 255;
				return;
			}
			else if (0 <= mail.IndexOf("blue", System.StringComparison.OrdinalIgnoreCase))
			{
				cd.IsColor = true;
				cd.r = 0; cd.g = 0; cd.b = 255;
				return;
			}
			else if (0 <= mail.IndexOf("purple", System.StringComparison.OrdinalIgnoreCase))
			{
				cd.IsColor = true;
				cd.r = 128; cd.g = 0; cd.b = 128;
				return;
			}

            if (0 <= mail.IndexOf("black", System.StringComparison.OrdinalIgnoreCase))
            {
                cd.IsColor = true;
                cd.r = 0; cd.g = 0; cd.b = 0;
                return;
            }

            if (0 <= mail.IndexOf("white", System.StringComparison.OrdinalIgnoreCase))
            {
                cd.IsColor = true;
                cd.r = 255; cd.g = 255; cd.b = 255;
                return;
            }

			string s = "";

			// Only the last '#' is read. Up to six hex digits are taken after it, and a lone '#'
			// with no digits changes nothing.
			int r = mail.LastIndexOf("#", System.StringComparison.OrdinalIgnoreCase);
			if (0 <= r)
			{
				int j = r + 1;
				while (j < mail.Length && j <= r + 6 && System.Text.RegularExpressions.Regex.IsMatch(mail.Substring(j, 1), "[0-9a-fA-F]"))
				{
					j++;
				}
				if (j >= r + 2)
				{
					// Short codes are padded with leading zeros to six digits. For example, "#f80"
					// becomes "000f80", giving r=0x00, g=0x0f and b=0x80.
					for (int l = j; l < r + 7; l++)
					{
						s += "0";
					}
					if (r + 1 < mail.Length)
					{
						s += mail.Substring(r + 1, j - r - 1);
					}
					// If a conversion throws, IsColor is never set, and the colour fields stay as
					// they were before the failing channel.
					try
					{
						cd.r = Convert.ToByte(s.Substring(0, 2), 16);
						cd.g = Convert.ToByte(s.Substring(2, 2), 16);
						cd.b = Convert.ToByte(s.Substring(4, 2), 16);
						cd.IsColor = true;
					}
					catch { }
				}
			}
		}
        #endregion

        #region 各種文字列動作メソッド

        public static void SortKeyword(string keyword)
		{
			// The keyword is URL-encoded, so spaces and symbols survive as a query value.
			string movieId = System.Net.WebUtility.UrlEncode(keyword);

			try
			{
				// Any exception from starting the process is swallowed, so the caller gets no sign
				// that nothing opened.
				Process.Start(server_hima + "?sort=&keyword=" + movieId);
			}
			catch (Exception)
			{

			}
		}

		#endregion

		#region メモリーリークしそうなメソッドから借りてきた


		/// <summary>
		/// 動画情報を取得する
		/// </summary>
		/// <returns></returns>
		public static async Task<XmlDocument> GetMovieInfoAsync(string id)
		{
			// A fetch failure is swallowed and leaves movieInfo empty, which returns an empty
			// XmlDocument below.
			string movieInfo = "";

			try
			{
				movieInfo = await global::CommentTools.Cometan.hima_GetMovieInfoAsync(id);
			}
			catch
			{

			}

			var xmlDocument = new XmlDocument();
			if (string.IsNullOrWhiteSpace(movieInfo))
			{
				return xmlDocument;
			}
			else 
			{
				// Control characters are removed and bare '&' is escaped before parsing, because
				// LoadXml rejects both.
				movieInfo = eraseCntrlChars(movieInfo);
			}

			movieInfo = ReplaceBadWord(movieInfo);

			try
			{
				// A null resolver stops LoadXml from fetching any external DTD or entity the text
				// refers to.
				xmlDocument.XmlResolver = null;
				// A parse failure leaves the document empty instead of throwing, so callers must
				// check whether it has content.
				xmlDocument.LoadXml(movieInfo);
			}
			catch
			{
				// 動画情報が取得できなかった
			}

			return xmlDocument;
		}

		#endregion

        #region メソッド

        /// <summary>
        /// ノード名から属性値を取り出す
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static string Get_NamedItem(XmlNode node)
        {
            string r = "";
            try
            {
                // node is usually an attribute from GetNamedItem. When it is null, the exception
                // is caught and "" is returned.
                r = node.Value;
            }
            catch
            {

            }
            return r;
        }

        /// <summary>
        /// XML DOM を 文字列に変換する
        /// </summary>
        /// <param name="dom"></param>
        /// <returns></returns>
        private static string Get_RawString(XmlDocument dom)
        {
            // The writer's UTF-8 Encoding makes Save write encoding="utf-8" in the declaration,
            // instead of the utf-16 that a plain StringWriter would give.
            Utf8StringWriter sw = new Utf8StringWriter();
            var s = "";

            dom.Save(sw);
            s = sw.ToString();
            sw.Close();

            return s;
        }

		#endregion
	}

    /// <summary>
    /// utf-8固定のStringWriter
    /// </summary>
    public class Utf8StringWriter : StringWriter
    {
        /// <summary>
        /// Only the Encoding report changes. The text is still kept as a .NET string in memory.
        /// </summary>
        public override System.Text.Encoding Encoding
        {
            get
            {
                return System.Text.Encoding.UTF8;
            }
        }
    }
}

/*
 * Talks to a comment server through HTTP form posts and turns its replies into CommentData lists.
 * CommentSearch posts a file name or id and returns the raw reply. GetCommentID parses that reply
 * into a comma-joined group id list, and DownloadComment posts those ids to fetch the comments;
 * CommentGet chains the three in that order. DownloadXml then parses the chat elements, decoding
 * each mail attribute through ConvertMail and each vpos through ConvertVpos, and SortList orders
 * the entries by time. SendComment posts a new comment, while SortAmazon and SortKeyword open
 * search pages built from a file name in the default browser.
 */
using System;
using System.Net;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using System.Diagnostics;
using System.Xml.Xsl;
using System.Linq;

namespace Cometan
{
    public class LoadComment
    {
        //アマゾン検索
        public void SortAmazon(string keyword)
        {
            var enc = Encoding.GetEncoding("UTF-8");
            // Only the file name, without folder or extension, is searched: "[Group] Show 第2話.mp4"
            // yields "[Group] Show 第2話", which the steps below reduce to " Show ".
            string fileName = System.IO.Path.GetFileNameWithoutExtension(keyword);
            //文字検索
            int end;
            string AmazonSearch = fileName;

            //#
            int inde = AmazonSearch.IndexOf("#", 0);
            // Only the first '#' is tested, and the text is cut just before it when a digit
            // follows; the break makes the loop run at most once. Char.IsDigit also accepts
            // full-width digits, so "Show #１" becomes "Show ".
            while (inde > -1 && inde + 1 < AmazonSearch.Length && Char.IsDigit(AmazonSearch[inde + 1]))
            {
                AmazonSearch = AmazonSearch.Substring(0, inde);
                break;
            }

            //＃
            inde = AmazonSearch.IndexOf("＃", 0);
            while (inde > -1 && inde + 1 < AmazonSearch.Length && Char.IsDigit(AmazonSearch[inde + 1]))
            {
                AmazonSearch = AmazonSearch.Substring(0, inde);
                break;
            }

            //第
            inde = AmazonSearch.IndexOf("第", 0);
            // The same cut applies to 第 followed by a digit, which drops episode text such as
            // "第2話".
            while (inde > -1 && inde + 1 < AmazonSearch.Length && Char.IsDigit(AmazonSearch[inde + 1]))
            {
                AmazonSearch = AmazonSearch.Substring(0, inde);
                break;
            }

            //[***]
            inde = AmazonSearch.IndexOf("[", 0);
            if (inde > -1)
            {
                // The closing bracket is searched from the opening one, so only the first
                // bracketed span is removed; "a]b[c]" becomes "a]b".
                end = AmazonSearch.IndexOf("]", inde);
                if (end > inde)
                {
                    AmazonSearch = AmazonSearch.Remove(inde, end - inde + 1);
                }
            }

            //【***】
            inde = AmazonSearch.IndexOf("【", 0);
            // Each bracket kind is handled once, in this fixed order, so a second span of the same
            // kind stays in the search text.
            if (inde > -1)
            {
                end = AmazonSearch.IndexOf("】", inde);
                if (end > inde)
                {
                    AmazonSearch = AmazonSearch.Remove(inde, end - inde + 1);
                }
            }

            //(***)
            inde = AmazonSearch.IndexOf("(", 0);
            if (inde > -1)
            {
                end = AmazonSearch.IndexOf(")", inde);
                if (end > inde)
                {
                    AmazonSearch = AmazonSearch.Remove(inde, end - inde + 1);
                }
            }

            //（***）
            inde = AmazonSearch.IndexOf("（", 0);
            if (inde > -1)
            {
                end = AmazonSearch.IndexOf("）", inde);
                if (end > inde)
                {
                    AmazonSearch = AmazonSearch.Remove(inde, end - inde + 1);
                }
            }


            // The cleaned title is percent-encoded as UTF-8 so that Japanese text and spaces
            // survive in the query string.
            AmazonSearch = HttpUtility.UrlEncode(AmazonSearch, enc);

            try
            {
                // Process.Start hands the URL to the shell, which opens it in the default browser.
                // Any failure is swallowed, so the caller sees nothing.
                System.Diagnostics.Process.Start("http://www.amazon.co.jp/gp/search?ie=UTF8&keywords=" + AmazonSearch + "&index=dvd&linkCode=ur2&camp=247&tag=YOUR_ASSOCIATE_TAG&creative=1211");
            }
            catch { }
        }

        public void SortKeyword(string server, string keyword)
        {
            var enc = Encoding.GetEncoding("UTF-8");
            string fileName = System.IO.Path.GetFileNameWithoutExtension(keyword);
            // Again only the file name without path or extension is used. It is URL-encoded as
            // UTF-8 and appended, after an empty sort parameter, to the given server address.
            fileName = HttpUtility.UrlEncode(fileName, enc);

            try
            {
                System.Diagnostics.Process.Start(server + "?sort=&keyword=" + fileName);
            }
            catch { }
        }


        /// <summary>
        /// Runs the full fetch: it searches the server for the name, collects the group ids while
        /// storing the movie id in get_id, then downloads up to limit comments for those groups.
        /// When the search fails or finds no id, GetCommentID gives null, DownloadComment then
        /// returns null, and get_id keeps its incoming value.
        /// </summary>
        public string CommentGet(ref string get_id, string server, int limit, string name, Boolean Isid)
        {
            string response = CommentSearch(server, name, Isid);
            string IDs = GetCommentID(ref get_id, response);
            return DownloadComment(server, limit, IDs);
        }

        /// <summary>
        /// Skips the search step, for callers that already hold a comma-joined group id list.
        /// </summary>
        public string CommentGet2(string server, int limit, string IDs)
        {
            return DownloadComment(server, limit, IDs);
        }

        public string CommentGroupIDGet(string server, string name, bool Isid)
        {
            string response = CommentSearch(server, name, Isid);
            return GetCommentGroupID(response);
        }

        /// <summary>
        /// Returns null when the reply is missing or has no "id" text. Otherwise it returns the
        /// reply itself, with the same quote spacing GetCommentID applies, left unparsed.
        /// </summary>
        public string GetCommentGroupID(string response)
        {
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }
            if (!response.Contains("id"))
            {
                return null;
            }

            // A space is put after every quote and then removed again after '=', which leaves a
            // space only after closing quotes. So id="1"name="x" becomes id="1" name="x" and
            // run-together attributes can be parsed.
            response = response.Replace("\"", "\" ");
            response = response.Replace("=\" ", "=\"");

            return response;
        }


        //XMLデータを格納
        public void DownloadXml(string str, ref List<CommentData> cd)
        {
            // Starts at the current count so new entries are appended after any already in the
            // list; i always indexes the element just added.
            int i = cd.Count;

            if (!(string.IsNullOrEmpty(str)))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                // Control characters other than '\n' are stripped first, since XML 1.0 does not
                // allow most of them. LoadXml still throws on malformed text, and nothing here
                // catches it; an empty or null str adds nothing.
                xmlDoc.LoadXml(eraseCntrlChars(str));

                // Child elements not named chat are skipped.
                foreach (XmlElement chat in xmlDoc.DocumentElement)
                {
                    if (chat.LocalName == "chat")
                    {
                        cd.Add(new CommentData());

                        // GetAttribute gives an empty string for a missing attribute, which
                        // ConvertMail treats as no formatting and ConvertVpos as zero.
                        ConvertMail(cd[i], chat.GetAttribute("mail"));
                        cd[i].vpos = ConvertVpos(chat.GetAttribute("vpos"));
                        cd[i].id = chat.GetAttribute("user_id");
                        cd[i].comment = chat.InnerText;
                        i++;
                    }
                }
            }
        }


        /// <summary>
        /// Cuts the text to the span that runs from the first "&lt;chat" (or "&lt;CHAT" when no
        /// lowercase one exists) through the end of the last "&lt;/chat&gt;" or "&lt;/CHAT&gt;".
        /// This drops any wrapper around the chat elements.
        /// </summary>
        public string AbstXml(string str)
        {
            string res = "";

            int s = str.IndexOf("<chat");

            if (s < 0)
            {
                s = str.IndexOf("<CHAT");
            }
            // With no opening tag at all, the text is kept from its start.
            if (s < 0)
            {
                s = 0;
            }

            str = str.Substring(s);

            int len = str.LastIndexOf("</chat>");
            if (len < 0)
            {
                len = str.LastIndexOf("</CHAT>");
            }

            // Adding 7, the length of "</chat>", keeps the closing tag: for "<chat>a</chat>x", len
            // is 7 and the result is "<chat>a</chat>". When no closing tag is found, the rest of
            // the text is returned as is.
            if (len > 1)
            {
                res = str.Substring(0, len + 7);
            }
            else
            {
                res = str;
            }

            return res;
        }

        public void SortList(ref List<CommentData> res)
        {
            // Orders the comments by ascending vpos, using the difference in milliseconds cast to
            // int. List.Sort is not stable, so comments with the same vpos may change order.
            res.Sort((a, e) =>
            (int)((a.vpos) - (e.vpos)).TotalMilliseconds);
        }

        //vpos変換
        public TimeSpan ConvertVpos(string vpos)
        {
            long raw;
            // The parsed value is multiplied by 10 and used as milliseconds, so "150" becomes
            // 1,500 ms. Values above 8639900 are capped there (86,399,000 ms), negative values
            // pass through, and text that is empty or not numeric gives zero.
            if (Int64.TryParse(vpos, out raw))
            {
                raw = (raw > 8639900) ? 8639900 : raw;
            }
            else
            {
                raw = 0;
            }

            return new TimeSpan(0, 0, 0, 0, (int)raw * 10);
        }

        /// <summary>
        /// Copies the text while skipping characters 0x00–0x1F and 0x7F except '\n', so tabs and
        /// '\r' are removed too: "a\tb\r\nc" becomes "ab\nc".
        /// </summary>
        public string eraseCntrlChars(string text)
        {
            StringBuilder work = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                string retu = text.Substring(i, 1);
                char c = retu[0];
                if ((c >= 0x00 && c <= 0x1f) || c == 0x7f)
                {
                    if (c != '\n')
                    {
                        continue;
                    }
                }
                work.Append(retu);
            }

            if (work.Length > 0)
            {
                text = work.ToString();
            }
            return text;
        }

        /// <summary>
        /// Posts a comment to the server as form fields. It returns silently when the server or id
        /// is missing and on any network error, so the caller gets no sign of failure.
        /// </summary>
        public void SendComment(string server, string id, double vpos, string comment, string command)
        {
            if (string.IsNullOrEmpty(server))
            {
                return;
            }
            if (string.IsNullOrEmpty(id))
            {
                return;
            }

            Stream inStream = null;
            StreamReader sr = null;


            try
            {
                //body
                string body = "mode=comment";
                var enc = Encoding.GetEncoding("UTF-8");

                body += "&id=" + id;
                // vpos is divided by 10 and truncated, the reverse of the ×10 in ConvertVpos:
                // 12,345 becomes 1234.
                body += "&vpos=" + ((int)(vpos / 10)).ToString();
                body += "&adddate=" + (Cometan2.UnixEpochTime.now() / 1000).ToString();

                // The mail commands and comment text are URL-encoded, which keeps them within
                // ASCII for the byte conversion below; id is appended as given.
                body += "&mail=" + HttpUtility.UrlEncode(command, enc);
                body += "&comment=" + HttpUtility.UrlEncode(comment, enc);

                byte[] b = System.Text.Encoding.ASCII.GetBytes(body);



                //request
                WebRequest req = WebRequest.Create(server);

                req.Method = "POST";
                // A 5000 ms timeout bounds the request; a timeout throws, and the catch below
                // swallows it.
                req.Timeout = 5000;
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = b.Length;


                //送信
                inStream = req.GetRequestStream();
                inStream.Write(b, 0, b.Length);
                inStream.Close();

                // The response is fetched only to complete the exchange and is closed unread.
                WebResponse webres = req.GetResponse();
                webres.Close();
            }
            catch
            {
                return;
            }
            finally
            {
                if (inStream != null)
                {
                    inStream.Close();
                }
                if (sr != null)
                {
                    sr.Close();
                }
            }
        }

        /// <summary>
        /// Posts a search and returns the whole reply decoded as UTF-8, or null on missing
        /// arguments or any failure. With Isid the name is sent unencoded as an id for commentList;
        /// otherwise it is URL-encoded as a filename for mySourceSearch.
        /// </summary>
        public string CommentSearch(string server, string name, Boolean Isid)
        {
            if (string.IsNullOrEmpty(server))
            {
                return null;
            }
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            Stream inStream = null;
            StreamReader sr = null;


            try
            {
                //body
                string body = "";
                var enc = Encoding.GetEncoding("UTF-8");

                if (Isid)
                {
                    body += "mode=commentList&id=" + name;
                }
                else
                {
                    body += "mode=mySourceSearch";
                    body += "&filename=" + HttpUtility.UrlEncode(name, enc);
                }

                body += "&ver=20100220";

                byte[] b = System.Text.Encoding.ASCII.GetBytes(body);



                //request
                WebRequest req = WebRequest.Create(server);

                req.Method = "POST";
                req.Timeout = 5000;
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = b.Length;


                //送信
                inStream = req.GetRequestStream();
                inStream.Write(b, 0, b.Length);
                inStream.Close();

                WebResponse webres = req.GetResponse();
                Stream resStream = webres.GetResponseStream();

                sr = new StreamReader(resStream, enc);
                string result = sr.ReadToEnd();
                sr.Close();

                return result;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (inStream != null)
                {
                    inStream.Close();
                }
                if (sr != null)
                {
                    sr.Close();
                }
            }
        }




        //コメント取得
        public string DownloadComment(string server, int limit, string str_id)
        {
            // Fetches up to limit comments, starting at 0, for the comma-joined group ids in
            // str_id. It returns null on missing arguments but an empty string on any failure, and
            // DownloadXml treats both as no comments.
            if (string.IsNullOrEmpty(server))
            {
                return null;
            }
            if (string.IsNullOrEmpty(str_id))
            {
                return null;
            }

            try
            {
                System.Net.WebClient wc = new System.Net.WebClient();
                // A null Proxy makes WebClient connect directly instead of going through the
                // system proxy.
                wc.Proxy = null;

                System.Collections.Specialized.NameValueCollection postParams = new System.Collections.Specialized.NameValueCollection();
                postParams.Add("mode", "comment");
                postParams.Add("format", "nico");
                postParams.Add("id", "0");
                postParams.Add("limit", limit.ToString());
                postParams.Add("start", "0");
                postParams.Add("group_id", str_id);
                postParams.Add("ver", "20100220");

                byte[] responseBody = wc.UploadValues(server, postParams);
                wc.Dispose();

                string dat = Encoding.UTF8.GetString(responseBody);

                // The reply is decoded as UTF-8 and has its control characters stripped before
                // callers parse it.
                return eraseCntrlChars(dat);
            }
            catch
            {
                return "";
            }
        }


        //レスポンスからIDを取得
        public string GetCommentID(ref string str_id, string response)
        {
            // Returns null when there is no reply or no "id" in it, so a failed search flows
            // through as null.
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }
            if (!response.Contains("id"))
            {
                return null;
            }

            string final_str = "";

            // Same spacing fix as in GetCommentGroupID. It is needed because LoadXml rejects
            // attributes with no whitespace between them.
            response = response.Replace("\"", "\" ");
            response = response.Replace("=\" ", "=\"");

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(response);
            }
            catch (XmlException)
            {
                // A reply that is still not well-formed XML yields null instead of an exception.
                return null;
            }

            // Each movie element overwrites str_id, so the last one wins. Each group id is
            // appended with a trailing comma.
            foreach (XmlElement data in xmlDoc.DocumentElement)
            {
                if (data.LocalName == "movie")
                {
                    str_id = data.GetAttribute("id");
                }

                if (data.LocalName == "group")
                {
                    final_str += data.GetAttribute("id") + ",";
                }
            }

            if (!(string.IsNullOrEmpty(final_str)))
            {
                // Drops the final comma, so groups 3 and 7 give "3,7". With no group elements the
                // result is an empty string, not null.
                final_str = final_str.Substring(0, final_str.Length - 1);
            }

            return final_str;
        }



        //文字から数値に変換
        public void ConvertMail(CommentData cd, string mail)
        {
            //アスキーアート対策
            cd.command = mail;

            // command is stored before any check, so the raw mail text is kept even when nothing
            // below is recognized. Blank mail leaves the other fields as they were.
            if (String.IsNullOrWhiteSpace(mail))
            {
                return;
            }

            //特別なコメント
            if (mail == "184")
            {
                // Mail equal to "184" alone gets no formatting; in "184 red" the words are still
                // read.
                return;
            }


            //数値変換ここから
            System.StringComparison ic
                = System.StringComparison.OrdinalIgnoreCase;

            //投稿位置
            int inde = mail.IndexOf("ue", ic);
            // "ue" counts unless it is preceded by "bl", as in "blue". If the first match is
            // inside "blue", the last match is tried: "blue ue" finds index 2 first, then 5, and
            // sets position 1. A match at index 1 sets nothing.
            if (inde == 0 || (inde > 1 && mail.Substring(inde - 2, 2) != "bl"))
            {
                cd.position = 1;//ue
            }
            else
            {
                //Lastue
                inde = mail.LastIndexOf("ue", ic);
                if (inde == 0 || (inde > 1 && mail.Substring(inde - 2, 2) != "bl"))
                {
                    cd.position = 1;//ue
                }
            }

            //top
            if (0 <= mail.IndexOf("top", ic))
            {
                // The later checks override earlier ones, so the last keyword in this list that is
                // found wins: "ue shita naka" ends as 3.
                cd.position = 1;
            }
            //shita
            if (0 <= mail.IndexOf("shita", ic))
            {
                cd.position = 2;
            }
            //bottom
            if (0 <= mail.IndexOf("bottom", ic))
            {
                cd.position = 2;
            }
            //naka
            if (0 <= mail.IndexOf("naka", ic))
            {
                cd.position = 3;
            }
            //middle
            if (0 <= mail.IndexOf("middle", ic))
            {
                cd.position = 3;
            }

            //投稿位置(横位置)
            //hidari
            if (0 > mail.IndexOf("hidari", ic))
            {
                //left
                if (0 > mail.IndexOf("left", ic))
                {

                }
                else
                {
                    // hidari or left gives 1, migi or right gives 2, and chu or center gives 3.
                    // Later groups override earlier ones, so "left right" gives 2.
                    cd.yoko_position = 1;
                }
            }
            else
            {
                cd.yoko_position = 1;
            }

            //migi
            if (0 > mail.IndexOf("migi", ic))
            {
                //right
                if (0 > mail.IndexOf("right", ic))
                {

                }
                else
                {
                    cd.yoko_position = 2;
                }
            }
            else
            {
                cd.yoko_position = 2;
            }

            //naka
            if (0 > mail.IndexOf("chu", ic))
            {
                //center
                if (0 > mail.IndexOf("center", ic))
                {

                }
                else
                {
                    cd.yoko_position = 3;
                }
            }
            else
            {
                cd.yoko_position = 3;
            }

            //コメントの大きさ
            if (0 > mail.IndexOf("big", ic))
            {
                // big gives size 1 and wins over small, which gives 2; with neither, size is left
                // unchanged.
                if (0 <= mail.IndexOf("small", ic))
                {
                    cd.size = 2;
                }
            }
            else
            {
                cd.size = 1;
            }


            //コメントの色付け
            if (0 > mail.IndexOf("white", ic))
            {
                // Colour names are tested in a fixed order, and the first one found sets num_brush
                // from 0 (white) to 9 (black), so "white red" gives 0. Matching is by plain
                // substring, so any word containing a name counts as that name.
                if (0 > mail.IndexOf("red", ic))
                {
                    if (0 > mail.IndexOf("pink", ic))
                    {
                        if (0 > mail.IndexOf("orange", ic))
                        {
                            if (0 > mail.IndexOf("yellow", ic))
                            {
                                if (0 > mail.IndexOf("green", ic))
                                {
                                    if (0 > mail.IndexOf("cyan", ic))
                                    {
                                        if (0 > mail.IndexOf("blue", ic))
                                        {
                                            if (0 > mail.IndexOf("purple", ic))
                                            {
                                                if (0 > mail.IndexOf("black", ic))
                                                {

                                                    //ここから先は色指定
                                                    inde = mail.LastIndexOf("#", ic);
                                                    if (0 > inde)
                                                    {
                                                        // A "#" code is read only when no colour name
                                                        // matches, and it is taken from the last "#" in
                                                        // mail. With no "#", the colour is left unset.
                                                        return;
                                                    }


                                                    //#の後の16進数(最大6文字)
                                                    int fend = inde + 1;
                                                    // fend stops at the first non-hex character or after
                                                    // six digits, whichever comes first: "#12345678"
                                                    // stops at index 7, six digits in.
                                                    for (; fend < mail.Length; fend++)
                                                    {
                                                        if (fend > inde + 6)
                                                        {
                                                            break;
                                                        }
                                                        if (!Regex.IsMatch(mail.Substring(fend, 1), "[0-9a-fA-F]"))
                                                        {
                                                            break;
                                                        }
                                                    }

                                                    if (fend < inde + 2)
                                                    {
                                                        // No hex digit right after the "#" means there is no
                                                        // code.
                                                        return;
                                                    }



                                                    string COLORCODE = "#";
                                                    // Pads on the left with one zero per missing digit
                                                    // so the code always has six: "#f0" gets four zeros
                                                    // and becomes "#0000f0".
                                                    for (int i = fend; i < inde + 7; i++)
                                                    {
                                                        COLORCODE += "0";
                                                    }
                                                    if (inde + 1 < mail.Length)
                                                    {
                                                        COLORCODE += mail.Substring(inde + 1, fend - inde - 1);
                                                    }

                                                    cd.colorcode = COLORCODE;



                                                }
                                                else
                                                {
                                                    cd.num_brush = 9;//black
                                                }
                                            }
                                            else
                                            {
                                                cd.num_brush = 8;//purple
                                            }
                                        }
                                        else
                                        {
                                            cd.num_brush = 7;//blue
                                        }
                                    }
                                    else
                                    {
                                        cd.num_brush = 6;//cyan
                                    }
                                }
                                else
                                {
                                    cd.num_brush = 5;//green
                                }
                            }
                            else
                            {
                                cd.num_brush = 4;//yellow
                            }
                        }
                        else
                        {
                            cd.num_brush = 3;//orange
                        }
                    }
                    else
                    {
                        cd.num_brush = 2;//pink
                    }
                }
                else
                {
                    cd.num_brush = 1;//red
                }
            }
            else
            {
                cd.num_brush = 0;//white
            }

            return;
        }
    }



}

/*
 * Fetches and posts a video's comments over HTTP and turns the fetched text into chat XML. GetMomo
 * and SendMomo first request the playback page with the shared cookie container, so any cookies it
 * sets go with the form POST that follows. That POST either reads comments (getcomm) or puts one
 * (sendComment). The fetched text has one comment per line, with fields split by "<>". TextToXml
 * wraps the converted lines in a packet element, and WriteText saves the result as UTF-8.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Web;
using System.IO;

namespace Cometan
{
    public class Momo_Comment
    {
        /// <summary>
        /// Returns the raw comment text, or null when getcomm's request fails; exceptions from the
        /// page request in getURL are not caught here.
        /// </summary>
        public string GetMomo(string id, string token)
        {
            string url = getURL(url_ref, id, cookies);
            return getcomm(url, id);
        }

        public void SendMomo(string id, string token, double vpos, string opt, string comm)
        {
            string url = getURL(url_ref, id, cookies);
            sendComment(url, id, vpos, opt, comm);
        }

        /// <summary>
        /// Shared by every request, so cookies set by the page request are sent with the later
        /// POSTs.
        /// </summary>
        CookieContainer cookies = new CookieContainer();
        string url_ref = "http://momovideo.net/mediaview/playback/";
        string url_post_ref = "http://comment.momovideo.net/COMMENT/"; 
        string url_post=    "http://comment.momovideo.net/COMMENT/";

        /// <summary>
        /// Posts one comment. A network or server error is passed on to the caller, as getURL's
        /// are.
        /// </summary>
        private void sendComment(string url,string id,double vpos,string opt,string comm)
        {
            //////////////////////////////////////////////////
            // POST送信する文字列を作成
            //////////////////////////////////////////////////
            System.IO.Stream reqStream = null;
            System.IO.StreamReader sr = null;
            try
            {
                System.Text.Encoding enc = System.Text.Encoding.GetEncoding("UTF-8");
                // Only comment and command are URL-encoded; id goes in as given. URL-encoded text
                // is ASCII, which is why the body is converted with ASCII below.
                string comm_encode = "comment=" + System.Web.HttpUtility.UrlEncode(comm, enc);
                string toUrl = comm_encode + "&command=" + System.Web.HttpUtility.UrlEncode(opt, enc)
                            + "&commentId=" + id;

                // vpos is divided by 1000 and rounded up: 12345 gives 12.345, then 13; 12000 stays
                // 12.
                int _vpos = (int)Math.Ceiling(vpos / 1000);
                toUrl += "&vpos=" + _vpos.ToString();

                toUrl += "&service=putCommentData";

                //文字列をByte型の配列に格納
                byte[] val = System.Text.Encoding.ASCII.GetBytes(toUrl);

                /////////////////////////////////////////////
                // HttpWebRequest 準備
                /////////////////////////////////////////////
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url_post);
                req.CookieContainer = cookies;
                req.Method = "POST";
                // Limit in milliseconds, so getting the stream or the response waits at most five
                // seconds.
                req.Timeout = 5000;
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = val.Length;

                //リクエストストリームを取得して書き込む
                reqStream = req.GetRequestStream();
                reqStream.Write(val, 0, val.Length);
                reqStream.Close();

                /////////////////////////////////////////////
                // HttpWebResponse 取得
                /////////////////////////////////////////////
                HttpWebResponse res = (HttpWebResponse)req.GetResponse();
                // The body is not read; getting a response without an exception is all that counts
                // as success.
                res.Close();
            }
            finally
            {
                if (reqStream != null) reqStream.Close();
                if (sr != null) sr.Close();
            }
        }

        /// <summary>
        /// Sends a GET for url plus id so that the page's cookies land in a_cookies. The body is
        /// not read, and the result is always an empty string.
        /// </summary>
        private string getURL(string url, string id, CookieContainer a_cookies)
        {
            //URLのみのリクエストの生成
            System.Net.HttpWebRequest req_url = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url + id);
            req_url.CookieContainer = a_cookies;

            System.Net.WebResponse res_url = req_url.GetResponse();
            Stream st = res_url.GetResponseStream();

            StreamReader sr = new StreamReader(st);

            sr.Close();

            //レスポンスを閉じる
            st.Close();

            return "";
        }




        private string getcomm(string URL, string id)
        {
            System.IO.Stream reqStream = null;
            System.IO.StreamReader sr = null;
            try
            {
                System.Text.Encoding enc = System.Text.Encoding.GetEncoding("UTF-8");
                //Byte型の配列に格納
                string toUrl = "commentId=" + id
                           + "&service=getCommentData";
                byte[] val = System.Text.Encoding.ASCII.GetBytes(toUrl);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url_post_ref);
                req.CookieContainer = cookies;
                req.Method = "POST";
                req.Timeout = 5000;
                req.ContentType = "application/x-www-form-urlencoded";
                //配列の長さをContent-Lengthヘッダの値に設定
                req.ContentLength = val.Length;

                //reqStreamにストリームを取得
                reqStream = req.GetRequestStream();
                reqStream.Write(val, 0, val.Length);
                //開いたストリームを閉じる
                reqStream.Close();

                //WebResponseオブジェクトの設定
                WebResponse res = req.GetResponse();

                //サーバーからの応答を受信するためのStreamReaderを作成
                System.IO.Stream resStream = res.GetResponseStream();
                // The reply is decoded as UTF-8 whatever charset the server declares.
                sr = new System.IO.StreamReader(resStream, enc);

                //末尾まで読み込む
                string resText = sr.ReadToEnd();
                //閉じる
                sr.Close();

                return resText;
            }
            catch
            {
                // Any exception from the request or the read gives null instead of propagating,
                // unlike sendComment.
                return null;
            }
            finally
            {
                //閉じる
                if (reqStream != null) reqStream.Close();
                if (sr != null) sr.Close();
            }
        }

        public string TextToXml(string text)
        {
            // コメントファイル書き込み用
            if (text == "NG")
            {
                // A reply of exactly "NG" is treated as having no comments.
                return null;
            }

            if (!string.IsNullOrEmpty(text))
            {
                string str = "<packet>";//Xml構文部分を開きタグ用

                using (StringReader isr = new StringReader(text))
                {
                    string input;
                    // Peek returns -1 only at the end, so every line, including the last, is
                    // converted; lines that give no chat add nothing.
                    while (isr.Peek() > -1)
                    {
                        input = isr.ReadLine();
                        str += LineToXml(input);
                    }

                }
                str += "</packet>"; //Xml構文部分を閉じるタグ

                return str;
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Splits a line on "&lt;&gt;" into user, date, vpos, comment and mail. The text after the
        /// last separator is the next field, and fields missing after it stay empty. A line
        /// without a quoted comment gives no chat element.
        /// </summary>
        private string LineToXml(string line)
        {
            // For u1<>2012/01/01 10:00<>12.5<>"hi"<>184 the fields become user u1, that date, vpos
            // 12.5, the comment "hi" with its quotes, and mail 184.
            string[] ss = new string[5] { "", "", "", "", "" };//<>で区切る
            for (int i = 0; i < 5; i++)
            {
                int k = line.IndexOf("<>");
                // A separator at position 0 ends an empty field.
                if (k >= 0)
                {
                    ss[i] = line.Substring(0, k);
                    line = line.Substring(k + 2);
                }
                else
                {
                    ss[i] = line;
                    line = "";
                }
            }

            // A blank line or one with too few fields has no comment to keep.
            if (ss[3].Length < 2)
            {
                return "";
            }

            //file_lineからXml用に1行コピーを抽出
            string str = "<chat mail=\"" + System.Security.SecurityElement.Escape(ss[4])+"\" ";//mail

            // vpos is the field times 100, truncated: "12.5" gives 1250, "1.239" gives 123, and
            // text that is not a number gives 0.
            str += "vpos=\"" + double_JtoC(ss[2]).ToString() + "\" ";//vpos

            // The date becomes Unix seconds through DateToS, or 0 if it does not parse.
            str += "date=\"" + DateToS(ss[1]) + "\" ";//date

            str += "user_id=\"" + System.Security.SecurityElement.Escape(ss[0]) + "\">";//ユーザー名

            // Strips the first and last characters of the comment field, which are assumed to be
            // quotes; the text is escaped for XML.
            str += System.Security.SecurityElement.Escape(ss[3].Substring(1, ss[3].Length - 2));

            str += "</chat>";

            return str;
        }

        //日時文字列を時間に
        private string DateToS(string datestr)
        {
            DateTime dt;
            // TryParse uses the current culture; a time with no offset is taken as local and
            // converted to UTC before the seconds are counted.
            if (DateTime.TryParse(datestr, out dt))
            {
                // Integer division drops the milliseconds: 10500 ms gives 10.
                long d= JavaScriptTime.DateTimeToJavaScriptTimeStamp(dt)/1000;
                return d.ToString();
            }
            else
            {
                return "0";
            }
        }

        private long double_JtoC(string d_str)
        {
            double conv;
            if (isDouble(d_str))
            {
                // NumberStyles.Any allows signs, thousands separators and currency symbols, and
                // isDouble uses the same style, so whatever passes the check also parses here.
                conv = double.Parse(d_str, System.Globalization.NumberStyles.Any);
                conv = conv * 100;
                return (long)conv;
            }
            else
            {
                return 0;
            }
        }
        private bool isDouble(string input)
        {
            double d;
            // true - 正常な形式
            // false - 不正な形式
            return double.TryParse(input, System.Globalization.NumberStyles.Any, null, out d);
        }

        public void WriteText(string filename, string str)
        {
            System.Text.Encoding enc = System.Text.Encoding.GetEncoding("UTF-8");
            // Converts and writes in one step, replacing any existing file.
            System.IO.File.WriteAllText(filename, TextToXml(str), enc);
        }

        private class JavaScriptTime
        {
            //1970/01/01 00:00:00 のTicks
            public const long JavaScriptEPOCHTicks = 621355968000000000;
            //DateTimeをJavaScriptのタイムスタンプに
            public static long DateTimeToJavaScriptTimeStamp(DateTime value)
            {
                // Ticks are 100 ns, so dividing the difference by 10000 gives milliseconds: one
                // second after the epoch is 10,000,000 ticks, which gives 1000.
                return (value.ToUniversalTime().Ticks - JavaScriptEPOCHTicks) / 10000;//millisecond
            }
        }

    }
}

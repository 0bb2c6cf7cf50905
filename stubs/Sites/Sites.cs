// Stand-in for the comment sites the plug-ins, momo and CommentTools talk to (nico, nosub, saymove,
// momo, himado) and for the update and version pages (updates.example, downloads.example), so that
// their code runs here. Not those sites: an HTTP proxy on loopback that answers every request itself.
// Point the client at it as its proxy (http_proxy, or defaultProxy in a .config); https requests come
// as CONNECT and are answered over TLS with the certificate site.pfx, which the client must trust.
// It keeps the movies of a data file (sites.xml) and every comment posted to it; sign-in accepts only
// the account in that file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;

namespace Sites
{
    /// <summary>
    /// A loopback HTTP proxy that answers every request from its own state: the movies of the data
    /// file and one comment list per key, shared by all connections. Each connection is served on
    /// its own thread, and Handle runs under a lock on this object, so the comment lists and the
    /// session set are only read or changed by one request at a time. Sign-in is checked against
    /// one account and one password taken from the root element's attributes.
    /// </summary>
    public class Server
    {
        /// <summary>
        /// One comment. no is its 1-based place in its list; vpos is the play time in hundredths of
        /// a second; date is Unix seconds; times is date as "yyyy-MM-dd HH:mm:ss" at UTC+9, filled
        /// when read from the data file or posted through nosub.
        /// </summary>
        class C { public int no; public long vpos, date; public string mail = "", user = "", text = "", times = ""; }
        /// <summary>
        /// Form holds the query fields, then the body fields over them, so a body field wins over a
        /// query field of the same name. F gives "" for a missing field, never null.
        /// </summary>
        class Req { public string Method, Host, Path, Query = "", Body = ""; public Dictionary<string, string> Form, Cookies = new Dictionary<string, string>(); public string F(string k) { string v; return Form.TryGetValue(k, out v) ? v : ""; } }
        /// <summary>
        /// The defaults make a plain 200 HTML page; the status line in Serve knows only 200, 302
        /// and 404.
        /// </summary>
        class Res { public int Code = 200; public string Type = "text/html", Body = ""; public List<string> Headers = new List<string>(); }

        /// <summary>
        /// Handed to the client by getflv as its message server; requests to it are routed by host
        /// and path to NicoMessage.
        /// </summary>
        const string MsUrl = "http://msg.nicovideo.jp/10/api/";
        /// <summary>
        /// The +9 hour offset used to turn Unix seconds into the times text and back.
        /// </summary>
        static readonly TimeSpan Jst = TimeSpan.FromHours(9);
        readonly XmlElement data;
        readonly List<XmlElement> movies;
        /// <summary>
        /// Keyed "site:id" as Key builds it, or "himado:" plus a group id. The lists grow as
        /// comments are posted and are never saved.
        /// </summary>
        readonly Dictionary<string, List<C>> comments = new Dictionary<string, List<C>>();
        /// <summary>
        /// Session tokens from every site share this one set, so SignedIn accepts any issued token
        /// under whatever cookie name it is asked for.
        /// </summary>
        readonly HashSet<string> sessions = new HashSet<string>();
        readonly TcpListener listener;
        public X509Certificate2 Certificate { get; private set; }
        public int Port { get; private set; }

        public static void Main(string[] args)
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            // The first argument is the port (8089 when absent) and the second the data file
            // (sites.xml beside the program when absent); a port that is not a number throws here.
            var s = Start(args.Length > 0 ? int.Parse(args[0]) : 8089, args.Length > 1 ? args[1] : Path.Combine(dir, "sites.xml"));
            Console.WriteLine("sites stand-in: proxy http://127.0.0.1:" + s.Port + "/ certificate " + s.Certificate.Thumbprint);
            // The listener threads are background threads, so Main sleeps forever to keep the
            // process alive.
            System.Threading.Thread.Sleep(Timeout.Infinite);
        }

        public static Server Start(int port, string dataFile)
        {
            return new Server(port, dataFile);
        }

        /// <summary>
        /// The data and comments are loaded and the certificate read before the listener starts, so
        /// no request can arrive before the state is ready.
        /// </summary>
        Server(int port, string dataFile)
        {
            var doc = new XmlDocument();
            doc.Load(dataFile);
            data = doc.DocumentElement;
            movies = data.GetElementsByTagName("movie").Cast<XmlElement>().ToList();
            foreach (var m in movies)
            {
                // Every group element's comments are loaded under "himado:" plus its id. Each
                // himado movie has no list of its own, so Himado always reaches comments through
                // its groups.
                foreach (XmlElement g in m.GetElementsByTagName("group")) Load(g, "himado:" + g.GetAttribute("id"));
                // Two movies with the same key, such as nico movies sharing a thread, end up with
                // only the later movie's comments, as Load replaces the list.
                if (m.GetAttribute("site") != "himado") Load(m, Key(m));
            }
            // site.pfx is looked for in the data file's folder and opened with an empty password.
            Certificate = new X509Certificate2(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), "site.pfx"), "");
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            // Read back from the listener, so a port of 0 reports the port the system chose.
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new System.Threading.Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop() { listener.Stop(); }

        /// <summary>
        /// Only direct child elements named c are read, numbered 1, 2, 3 in file order. A missing
        /// or non-numeric date or vpos throws and stops the server from starting. For example,
        /// date="0" gives times "1970-01-01 09:00:00".
        /// </summary>
        void Load(XmlElement parent, string key)
        {
            var list = comments[key] = new List<C>();
            foreach (XmlNode n in parent.ChildNodes)
            {
                var e = n as XmlElement;
                if (e == null || e.Name != "c") continue;
                long date = long.Parse(e.GetAttribute("date"));
                list.Add(new C { no = list.Count + 1, vpos = long.Parse(e.GetAttribute("vpos")), date = date, mail = e.GetAttribute("mail"), user = e.GetAttribute("user"), text = e.InnerText, times = DateTimeOffset.FromUnixTimeSeconds(date).ToOffset(Jst).ToString("yyyy-MM-dd HH:mm:ss") });
            }
        }

        // The comment list of a movie: nico by thread, nosub by its first player, the others by id.
        static string Key(XmlElement m)
        {
            // For example, a nico movie with id="sm1" and no thread attribute gives "nico:sm1",
            // and a nosub movie with players="p1 p2" gives "nosub:p1".
            var site = m.GetAttribute("site");
            if (site == "nico") return "nico:" + Thread(m);
            if (site == "nosub") return "nosub:" + m.GetAttribute("players").Split(' ')[0];
            return site + ":" + m.GetAttribute("id");
        }

        /// <summary>
        /// A nico movie without a thread attribute uses its id as its thread; the code treats only
        /// those movies as needing a thread key.
        /// </summary>
        static string Thread(XmlElement m) { return m.HasAttribute("thread") ? m.GetAttribute("thread") : m.GetAttribute("id"); }

        /// <summary>
        /// The first movie matching both site and id, or null.
        /// </summary>
        XmlElement Movie(string site, string id) { return movies.FirstOrDefault(m => m.GetAttribute("site") == site && m.GetAttribute("id") == id); }

        /// <summary>
        /// null for a key that was never loaded; posts to such keys are refused.
        /// </summary>
        List<C> List(string key) { List<C> l; return comments.TryGetValue(key, out l) ? l : null; }

        static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

        /// <summary>
        /// A 32-bit FNV-1a style hash over each UTF-16 char, given as 8 lowercase hex digits.
        /// Because it depends only on its input, the thread keys, post keys and tickets handed out
        /// are checked by hashing again rather than by storing them.
        /// </summary>
        static string Hash(string s)
        {
            uint h = 2166136261;
            foreach (var ch in s) { h = (h ^ ch) * 16777619; }
            return h.ToString("x8");
        }

        /// <summary>
        /// Escapes the five XML special characters; null becomes "".
        /// </summary>
        static string E(string s) { return SecurityElement.Escape(s ?? ""); }

        static Res Page(string body, string type = "text/html") { return new Res { Body = body, Type = type }; }

        /// <summary>
        /// Adding the 302 status and Location to a given Res keeps any Set-Cookie headers already
        /// put on it.
        /// </summary>
        static Res Redirect(string to, Res r = null) { r = r ?? new Res(); r.Code = 302; r.Headers.Add("Location: " + to); return r; }

        static Res NotFound() { return new Res { Code = 404, Body = "not found" }; }

        // ------------------------------------------------------------------ proxy and HTTP
        void Accept()
        {
            // Ends when Stop makes AcceptTcpClient throw; each connection gets its own background
            // thread.
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); } catch { return; }
                new System.Threading.Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// One request per connection: the reply always says Connection: close and the client is
        /// disposed after it. Any exception, including one thrown inside Handle, is only logged,
        /// and the connection closes with no reply.
        /// </summary>
        void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    Stream s = client.GetStream();
                    var head = ReadHead(s);
                    var first = head[0].Split(' ');
                    string host = null;
                    // For https the client first sends CONNECT host:port. The host is kept from
                    // it, the tunnel is granted, TLS is set up with the site certificate, and the
                    // real request head is read from the encrypted stream.
                    if (first[0] == "CONNECT")
                    {
                        host = first[1].Split(':')[0];
                        var ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                        s.Write(ok, 0, ok.Length);
                        var ssl = new SslStream(s);
                        ssl.AuthenticateAsServer(Certificate);
                        s = ssl;
                        head = ReadHead(s);
                        first = head[0].Split(' ');
                    }
                    var q = new Req { Method = first[0], Host = host };
                    var target = first[1];
                    // A plain http request through a proxy names the full URL; its host wins over
                    // any Host header and only the path and query are kept.
                    if (target.StartsWith("http://")) { var u = new Uri(target); q.Host = u.Host; target = u.PathAndQuery; }
                    int len = 0;
                    bool expect = false;
                    foreach (var line in head.Skip(1))
                    {
                        // A header line without a colon makes Substring throw, which ends the
                        // connection through the catch below.
                        int i = line.IndexOf(':');
                        var name = line.Substring(0, i).Trim().ToLowerInvariant();
                        var value = line.Substring(i + 1).Trim();
                        if (name == "host" && q.Host == null) q.Host = value.Split(':')[0];
                        if (name == "content-length") len = int.Parse(value);
                        if (name == "expect") expect = true;
                        // Each "name=value" pair of a Cookie header is split at its first '=';
                        // pairs without '=' are skipped, and a later pair overwrites an earlier
                        // one with the same name.
                        if (name == "cookie") foreach (var c in value.Split(';')) { var kv = c.Trim().Split(new[] { '=' }, 2); if (kv.Length == 2) q.Cookies[kv[0]] = kv[1]; }
                    }
                    // A client that sent Expect waits for 100 Continue before it sends the body,
                    // so this must go out before the body is read.
                    if (expect) { var cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"); s.Write(cont, 0, cont.Length); }
                    var body = new byte[len];
                    // Reads until Content-Length bytes arrive; if the stream ends early the rest
                    // of the buffer stays zero bytes.
                    for (int read = 0; read < len;) { int n = s.Read(body, read, len - read); if (n <= 0) break; read += n; }
                    q.Body = Encoding.UTF8.GetString(body);
                    int qm = target.IndexOf('?');
                    q.Path = qm < 0 ? target : target.Substring(0, qm);
                    if (qm >= 0) q.Query = target.Substring(qm + 1);
                    q.Form = Parse(q.Query);
                    // Body fields are read even for GET; with no body Parse adds nothing.
                    foreach (var kv in Parse(q.Body)) q.Form[kv.Key] = kv.Value;
                    Res r;
                    // Serialises every handler, as the comment lists, sessions and XML nodes are
                    // shared across connection threads.
                    lock (this) { r = Handle(q); }
                    var bytes = Encoding.UTF8.GetBytes(r.Body);
                    var sb = new StringBuilder();
                    sb.Append("HTTP/1.1 " + r.Code + (r.Code == 200 ? " OK" : r.Code == 302 ? " Found" : " Not Found") + "\r\n");
                    sb.Append("Content-Type: " + r.Type + "; charset=UTF-8\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n");
                    foreach (var h in r.Headers) sb.Append(h + "\r\n");
                    sb.Append("\r\n");
                    var hb = Encoding.ASCII.GetBytes(sb.ToString());
                    s.Write(hb, 0, hb.Length);
                    s.Write(bytes, 0, bytes.Length);
                    s.Flush();
                }
            }
            catch (Exception e) { Console.Error.WriteLine("sites stand-in: " + e.Message); }
        }

        /// <summary>
        /// Reads one byte at a time so that nothing past the blank line is taken from the stream,
        /// leaving the body for Serve to read. CR bytes are dropped, LF ends a line, an empty line
        /// ends the head, and end of stream before that throws.
        /// </summary>
        static List<string> ReadHead(Stream s)
        {
            var lines = new List<string>();
            var line = new List<byte>();
            while (true)
            {
                int b = s.ReadByte();
                if (b < 0) throw new IOException("connection closed");
                if (b != '\n') { if (b != '\r') line.Add((byte)b); continue; }
                if (line.Count == 0) return lines;
                lines.Add(Encoding.ASCII.GetString(line.ToArray()));
                line.Clear();
            }
        }

        /// <summary>
        /// Splits at '&amp;' and then at the first '='; a field with an empty name is dropped and
        /// one without '=' gets "". For example "a=1&amp;b&amp;=x&amp;c=p%26q+r" gives a="1", b="",
        /// c="p&amp;q r", as UrlDecode also turns '+' into a space.
        /// </summary>
        static Dictionary<string, string> Parse(string s)
        {
            var d = new Dictionary<string, string>();
            foreach (var p in s.Split('&'))
            {
                var kv = p.Split(new[] { '=' }, 2);
                if (kv[0].Length > 0) d[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
            }
            return d;
        }

        Res Handle(Req q)
        {
            // Routes by host only; an unknown host gets 404.
            switch (q.Host)
            {
                case "secure.nicovideo.jp": case "www.nicovideo.jp": case "flapi.nicovideo.jp": case "msg.nicovideo.jp": case "ext.nicovideo.jp": case "i.nicovideo.jp": return Nico(q);
                case "www.nosub.tv": return Nosub(q);
                case "say-move.org": case "comment.saymove.org": return Saymove(q);
                case "momovideo.net": case "comment.momovideo.net": return Momo(q);
                case "himado.in": return Himado(q);
                case "updates.example":
                    // The plug-in list is each plugin element's name attribute immediately
                    // followed by its version attribute, with nothing between them.
                    if (q.Path == "/cp/cp_update.html") return Page("<html><body><ul>" + string.Concat(data.GetElementsByTagName("plugin").Cast<XmlElement>().Select(p => "<li>" + p.GetAttribute("name") + p.GetAttribute("version") + "</li>")) + "</ul></body></html>");
                    return Page("<html><body>Cometan2 " + data.GetAttribute("latest") + "</body></html>");
                case "downloads.example":
                    // Only the zip named after the root's latest attribute exists; with
                    // latest="2.5" that is "/cometan2.5.zip". Its body is the two bytes "PK", not
                    // a real archive.
                    return q.Path == "/cometan" + data.GetAttribute("latest") + ".zip" ? Page("PK", "application/zip") : NotFound();
            }
            return NotFound();
        }

        bool SignedIn(Req q, string cookie) { string t; return q.Cookies.TryGetValue(cookie, out t) && sessions.Contains(t); }

        string NewSession() { var t = Guid.NewGuid().ToString("N"); sessions.Add(t); return t; }

        bool Account(string name, string password) { return name == data.GetAttribute("account") && password == data.GetAttribute("password"); }

        // ------------------------------------------------------------------ nico
        Res Nico(Req q)
        {
            var user = data.GetAttribute("user_id");
            bool signedIn = SignedIn(q, "user_session");
            // Matched on host and path together; getthumbinfo has a variable path, so it is
            // checked after this switch.
            switch (q.Host + q.Path)
            {
                case "secure.nicovideo.jp/secure/login":
                    // A good mail and password sets a user_session cookie for all nicovideo.jp
                    // hosts; anything else is sent back to login_form with message=cant_login.
                    if (q.Method == "POST" && Account(q.F("mail"), q.F("password")))
                    {
                        var r = new Res();
                        r.Headers.Add("Set-Cookie: user_session=" + NewSession() + "; domain=.nicovideo.jp; path=/");
                        return Redirect("http://www.nicovideo.jp/", r);
                    }
                    return Redirect("https://secure.nicovideo.jp/secure/login_form?message=cant_login");
                case "secure.nicovideo.jp/secure/login_form": return Page("<html><body>login: " + E(q.F("message")) + "</body></html>");
                case "www.nicovideo.jp/": return Page("<html><body>niconico</body></html>");
                case "flapi.nicovideo.jp/api/getflv":
                    {
                        // closed=1 tells the client it is not signed in.
                        if (!signedIn) return Page("closed=1&done=true", "text/plain");
                        var v = q.F("v");
                        var m = Movie("nico", v);
                        if (m == null) return Page("error=invalid_v1&done=true", "text/plain");
                        var len = m.GetAttribute("length").Split(':');
                        // length must be "minutes:seconds"; for example "3:25" gives l=205.
                        var ret = "thread_id=" + Thread(m) + "&l=" + (int.Parse(len[0]) * 60 + int.Parse(len[1]));
                        if (m.HasAttribute("video")) ret += "&url=" + WebUtility.UrlEncode(m.GetAttribute("video"));
                        return Page(ret + "&ms=" + WebUtility.UrlEncode(MsUrl) + "&user_id=" + user + "&done=true", "text/plain");
                    }
                case "flapi.nicovideo.jp/api/getthreadkey":
                    {
                        var m = Movie("nico", q.F("thread"));
                        // Movie is looked up by id, so only movies whose thread is their id are
                        // found; movies with a thread attribute, unknown threads and signed-out
                        // callers get an empty reply.
                        if (!signedIn || m == null || m.HasAttribute("thread")) return Page("", "text/plain");
                        return Page("threadkey=" + Hash("threadkey" + q.F("thread")) + "&force_184=1", "text/plain");
                    }
                case "flapi.nicovideo.jp/api/getpostkey/":
                    if (!signedIn) return Page("postkey=", "text/plain");
                    // block_no must be the block the next comment falls in, which NicoMessage
                    // works out as (count + 1) / 100: with 198 comments the next is number 199,
                    // block 1; with 199 it is number 200, block 2.
                    return Page("postkey=" + Hash("postkey" + q.F("thread") + "/" + q.F("block_no") + "/" + user), "text/plain");
                case "msg.nicovideo.jp/10/api/": return NicoMessage(q);
                case "i.nicovideo.jp/v3/video.array":
                    {
                        var m = Movie("nico", q.F("v"));
                        if (m == null) return Page("<?xml version=\"1.0\" encoding=\"UTF-8\"?><nicovideo_video_response status=\"fail\"/>", "text/xml");
                        return Page("<?xml version=\"1.0\" encoding=\"UTF-8\"?><nicovideo_video_response status=\"ok\"><count>1</count><video_info><video><id>" + E(m.GetAttribute("id")) + "</id><title>" + E(m.GetAttribute("title")) + "</title><description>" + E(m.GetAttribute("description")) + "</description></video></video_info></nicovideo_video_response>", "text/xml");
                    }
            }
            if (q.Host == "ext.nicovideo.jp" && q.Path.StartsWith("/api/getthumbinfo/"))
            {
                // 18 is the length of "/api/getthumbinfo/", so the rest of the path is the movie
                // id.
                var m = Movie("nico", q.Path.Substring(18));
                if (m == null) return Page("<?xml version=\"1.0\" encoding=\"UTF-8\"?><nicovideo_thumb_response status=\"fail\"><error><code>NOT_FOUND</code><description>not found or invalid</description></error></nicovideo_thumb_response>", "text/xml");
                var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><nicovideo_thumb_response status=\"ok\"><thumb>");
                sb.Append("<video_id>" + E(m.GetAttribute("id")) + "</video_id><title>" + E(m.GetAttribute("title")) + "</title><description>" + E(m.GetAttribute("description")) + "</description>");
                sb.Append("<thumbnail_url>" + E(m.GetAttribute("thumb")) + "</thumbnail_url><first_retrieve>" + E(m.GetAttribute("date")) + "</first_retrieve><length>" + E(m.GetAttribute("length")) + "</length>");
                sb.Append("<view_counter>" + E(m.GetAttribute("views")) + "</view_counter><comment_num>" + List(Key(m)).Count + "</comment_num><tags domain=\"jp\">");
                foreach (var t in m.GetAttribute("tags").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) sb.Append("<tag>" + E(t) + "</tag>");
                sb.Append("</tags><user_id>" + E(m.GetAttribute("user_id")) + "</user_id><user_nickname>" + E(m.GetAttribute("user")) + "</user_nickname></thumb></nicovideo_thumb_response>");
                return Page(sb.ToString(), "text/xml");
            }
            return NotFound();
        }

        // The message server: a packet of thread and thread_leaves asks for comments, a chat posts one.
        Res NicoMessage(Req q)
        {
            var doc = new XmlDocument();
            doc.LoadXml(q.Body);
            var root = doc.DocumentElement;
            if (root.Name == "chat")
            {
                var thread = root.GetAttribute("thread");
                var list = List("nico:" + thread);
                int status = 1;
                // A post needs the ticket given out with the thread and the post key for the block
                // of the number it will get. Posts to an unknown thread or with a wrong key get
                // status 1 and change nothing.
                if (list != null && root.GetAttribute("ticket") == Hash("ticket" + thread)
                    && root.GetAttribute("postkey") == Hash("postkey" + thread + "/" + (list.Count + 1) / 100 + "/" + root.GetAttribute("user_id")))
                {
                    // The comment's number is its place in the list, and its date is the server's
                    // time, not the client's.
                    list.Add(new C { no = list.Count + 1, vpos = long.Parse(root.GetAttribute("vpos")), date = Now(), mail = root.GetAttribute("mail"), user = root.GetAttribute("user_id"), text = root.InnerText });
                    status = 0;
                }
                return Page("<packet><chat_result thread=\"" + E(thread) + "\" status=\"" + status + "\"" + (status == 0 ? " no=\"" + list.Count + "\"" : "") + "/></packet>", "text/xml");
            }
            var th = (XmlElement)root.GetElementsByTagName("thread")[0];
            var leaves = root.GetElementsByTagName("thread_leaves")[0];
            var t = th.GetAttribute("thread");
            var l = List("nico:" + t);
            // Comment lists under "nico:" come only from nico movies, so a found list always has a
            // movie here.
            var m = movies.FirstOrDefault(x => x.GetAttribute("site") == "nico" && Thread(x) == t);
            // resultcode 1 means no such thread; 11 means a thread whose movie has no thread
            // attribute was asked for without the right threadkey.
            if (l == null || (!m.HasAttribute("thread") && th.GetAttribute("threadkey") != Hash("threadkey" + t)))
                return Page("<packet><thread resultcode=\"" + (l == null ? 1 : 11) + "\" thread=\"" + E(t) + "\"/></packet>", "text/xml");
            // The last comma-separated number of thread_leaves caps how many comments are sent,
            // for example "0-10:100,250" gives 250; without thread_leaves the cap is 1000.
            int max = leaves == null ? 1000 : int.Parse(leaves.InnerText.Split(',').Last());
            var sb = new StringBuilder("<packet><thread resultcode=\"0\" thread=\"" + E(t) + "\" last_res=\"" + l.Count + "\" ticket=\"" + Hash("ticket" + t) + "\" revision=\"1\" server_time=\"" + Now() + "\"/>");
            sb.Append("<leaf thread=\"" + E(t) + "\" count=\"" + l.Count + "\"/>");
            // Sends the newest max comments in list order, oldest first; a cap above the count
            // sends them all.
            foreach (var c in l.Skip(Math.Max(0, l.Count - max)))
                sb.Append("<chat thread=\"" + E(t) + "\" no=\"" + c.no + "\" vpos=\"" + c.vpos + "\" date=\"" + c.date + "\"" + (c.mail != "" ? " mail=\"" + E(c.mail) + "\"" : "") + " user_id=\"" + E(c.user) + "\">" + E(c.text) + "</chat>");
            return Page(sb.Append("</packet>").ToString(), "text/xml");
        }

        // ------------------------------------------------------------------ nosub
        Res Nosub(Req q)
        {
            // A GET sets a test cookie; the POST must bring it back and name the account in log
            // and pwd before the logged-in cookie is set and the client is sent to redirect_to.
            if (q.Path == "/wp-login.php")
            {
                var r = new Res { Body = "<html><body><form name=\"loginform\" action=\"wp-login.php\" method=\"post\"></form></body></html>" };
                if (q.Method != "POST") { r.Headers.Add("Set-Cookie: wordpress_test_cookie=WP+Cookie+check; path=/"); return r; }
                if (!q.Cookies.ContainsKey("wordpress_test_cookie")) { r.Body = "<html><body>Cookies are blocked.</body></html>"; return r; }
                if (!Account(q.F("log"), q.F("pwd"))) { r.Body = "<html><body><div id=\"login_error\">ERROR: incorrect</div></body></html>"; return r; }
                r.Headers.Add("Set-Cookie: wordpress_logged_in=" + NewSession() + "; path=/");
                return Redirect(q.F("redirect_to"), r);
            }
            if (q.Path == "/wp-admin/admin-ajax.php")
            {
                var list = List("nosub:" + q.F("playerID"));
                // Each comment's mail words pick its size (big 37, small 15, else 25), its color
                // (a "#" word read as hex, else 16777215) and its mode (ue 5, shita 4, else 1).
                // For example "big #ff0000" gives fontsize 37, color 16711680, mode 1. playTime is
                // vpos in seconds, so 1234 gives 12.34.
                if (q.F("action") == "mukio_load" && list != null)
                {
                    var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><information>");
                    foreach (var c in list)
                    {
                        var a = (c.mail + "  ").Split(' ');
                        sb.Append("<data><playTime>" + (c.vpos / 100.0).ToString(System.Globalization.CultureInfo.InvariantCulture) + "</playTime><message fontsize=\"" + (a.Contains("big") ? 37 : a.Contains("small") ? 15 : 25)
                            + "\" color=\"" + (a.FirstOrDefault(x => x.StartsWith("#")) is string h ? Convert.ToInt32(h.Substring(1), 16) : 16777215) + "\" mode=\"" + (a.Contains("ue") ? 5 : a.Contains("shita") ? 4 : 1) + "\">" + c.text + "</message><times>" + c.times + "</times></data>");
                    }
                    return Page(sb.Append("</information>").ToString(), "text/xml");
                }
                // Posting needs a list for playerID and the logged-in cookie; any other action or
                // a refusal answers "0".
                if (q.F("action") == "mukio_submit" && list != null && SignedIn(q, "wordpress_logged_in"))
                {
                    int size = int.Parse(q.F("fontsize")), mode = int.Parse(q.F("mode"));
                    // The reverse of the load mapping: fontsize 37, mode 5 and color 255 give "big
                    // ue #0000ff", and fontsize 25, mode 1 and color 16777215 give "". fontsize,
                    // mode and color must be whole numbers or the request throws.
                    var mail = (size > 25 ? "big " : size < 25 ? "small " : "") + (mode == 5 ? "ue " : mode == 4 ? "shita " : "") + (q.F("color") != "16777215" ? "#" + int.Parse(q.F("color")).ToString("x6") : "");
                    var times = q.F("date");
                    // date is read as local time at UTC+9 and kept both as Unix seconds and as the
                    // text sent, and playTime "12.34" becomes vpos 1234.
                    var date = new DateTimeOffset(DateTime.ParseExact(times, "yyyy-MM-dd HH:mm:ss", null), Jst).ToUnixTimeSeconds();
                    list.Add(new C { no = list.Count + 1, vpos = (long)Math.Round(double.Parse(q.F("playTime"), System.Globalization.CultureInfo.InvariantCulture) * 100), date = date, times = times, mail = mail.Trim(), user = "", text = q.F("message") });
                    return Page("1", "text/plain");
                }
                return Page("0", "text/plain");
            }
            if (q.Path == "/" && q.Form.ContainsKey("s"))
            {
                var s = q.F("s");
                var sb = new StringBuilder("<html><body><h1><span>Search : " + E(s) + "</span></h1><ul>");
                // The title search is a plain substring match over nosub movies.
                foreach (var m in movies.Where(x => x.GetAttribute("site") == "nosub" && x.GetAttribute("title").Contains(s)))
                    sb.Append("<li><div class=\"title\"><a href=\"http://www.nosub.tv/watch/" + m.GetAttribute("id") + ".html\">" + E(m.GetAttribute("title")) + "</a></div><img src=\"" + E(m.GetAttribute("thumb")) + "\" /></li>");
                return Page(sb.Append("</ul></body></html>").ToString());
            }
            if (q.Path == "/") return Page("<html><body>nosub</body></html>");
            if (q.Path.StartsWith("/watch/") && q.Path.EndsWith(".html"))
            {
                // Strips "/watch/" (7 characters) and ".html" (5 more), so "/watch/abc.html" gives
                // the id "abc".
                var m = Movie("nosub", q.Path.Substring(7, q.Path.Length - 12));
                if (m == null) return NotFound();
                var sb = new StringBuilder("<html><body><h1 class=\"title\">" + E(m.GetAttribute("title")) + "</h1>");
                sb.Append("<div class=\"user\"><a href=\"http://www.nosub.tv/author/" + E(m.GetAttribute("user")) + "\">" + E(m.GetAttribute("user")) + "</a></div>");
                sb.Append("<div class=\"time\">" + E(m.GetAttribute("date")) + "</div><div class=\"view\">" + E(m.GetAttribute("views")) + "</div>");
                sb.Append("<div class=\"content_single\">" + E(m.GetAttribute("description")) + "</div>");
                foreach (var p in m.GetAttribute("players").Split(' ')) sb.Append("<embed src=\"http://www.nosub.tv/player.swf?cid=" + p + "\" />");
                sb.Append("<div class=\"single_tag\">");
                foreach (var t in m.GetAttribute("tags").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) sb.Append("<a href=\"http://www.nosub.tv/watch/tag/" + E(t) + "\">" + E(t) + "</a> ");
                return Page(sb.Append("</div></body></html>").ToString());
            }
            return NotFound();
        }

        // ------------------------------------------------------------------ saymove
        Res Saymove(Req q)
        {
            // The page shows the data file's fields, and the comment count is the live size of the
            // movie's list.
            if (q.Host == "say-move.org" && q.Path == "/comeplay.php")
            {
                var m = Movie("saymove", q.F("comeid"));
                if (m == null) return NotFound();
                var sb = new StringBuilder("<html><head><meta property=\"og:title\" content=\"" + E(m.GetAttribute("title")) + "\">");
                sb.Append("<meta property=\"og:image\" content=\"" + E(m.GetAttribute("thumb")) + "\"></head><body>");
                sb.Append("<div><b>登録:</b>" + E(m.GetAttribute("date")) + " <b>再生:</b>" + E(m.GetAttribute("views")) + " <b>コメント:</b>" + List(Key(m)).Count + "件 <b></b></div>");
                sb.Append("<p id=\"setumei_txt\">" + E(m.GetAttribute("description")) + "</p>");
                sb.Append("<div><b>登録タグ:</b><span class=\"tags\">");
                foreach (var t in m.GetAttribute("tags").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) sb.Append("<a href=\"comesearch.php?q=" + E(t) + "\">" + E(t) + "</a> ");
                return Page(sb.Append("<input type=\"button\" value=\"edit\" /></span></div></body></html>").ToString());
            }
            // Anyone may post here with no sign-in; vpos and date are taken from the client as
            // given, and the poster is always "guest".
            if (q.Host == "comment.saymove.org" && q.Path == "/xmlkaki.php" && q.Method == "POST")
            {
                var list = List("saymove:" + q.F("comeid"));
                if (list == null) return Page("NG", "text/plain");
                list.Add(new C { no = list.Count + 1, vpos = long.Parse(q.F("vpos")), date = long.Parse(q.F("date")), mail = q.F("mail"), user = "guest", text = q.F("comebun") });
                return Page("OK", "text/plain");
            }
            var parts = q.Path.Split('/');
            // Comment files live at "/bucket/id.xml", where bucket is the id rounded down to a
            // thousand, so id 12345 must be asked for as "/12000/12345.xml". The id is only parsed
            // as a number once a list for it exists.
            if (q.Host == "comment.saymove.org" && parts.Length == 3 && parts[2].EndsWith(".xml"))
            {
                var id = parts[2].Substring(0, parts[2].Length - 4);
                var list = List("saymove:" + id);
                if (list == null || parts[1] != (int.Parse(id) / 1000 * 1000).ToString()) return NotFound();
                var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><packet>");
                foreach (var c in list) sb.Append("<chat no=\"" + c.no + "\" vpos=\"" + c.vpos + "\" date=\"" + c.date + "\" mail=\"" + E(c.mail) + "\" id=\"" + E(c.user) + "\">" + E(c.text) + "</chat>");
                return Page(sb.Append("</packet>").ToString(), "text/xml");
            }
            return NotFound();
        }

        // ------------------------------------------------------------------ momo
        Res Momo(Req q)
        {
            // 20 is the length of "/mediaview/playback/". Opening a playback page is itself the
            // sign-in: it sets a fresh momo_session cookie with no account check.
            if (q.Host == "momovideo.net" && q.Path.StartsWith("/mediaview/playback/"))
            {
                var m = Movie("momo", q.Path.Substring(20));
                if (m == null) return NotFound();
                var r = Page("<html><head><script>var player = { mediaTitle:     '" + E(m.GetAttribute("title")) + "',\n //thumbnailUrl:   '" + E(m.GetAttribute("thumb")) + "',\n};</script></head><body>"
                    + "<div><b>ユーザ：</b><a href=\"http://momovideo.net/user/" + E(m.GetAttribute("user")) + "\"><span class=\"name\">" + E(m.GetAttribute("user")) + "</span></a></div>"
                    + "<div><b>登録日時：</b>" + E(m.GetAttribute("date")) + "&nbsp;<b>総閲覧数：</b>" + E(m.GetAttribute("views")) + "&nbsp;<b>コメント数：</b>" + List(Key(m)).Count + "&nbsp;</div>"
                    + "<div><b>更新日時：</b>" + E(m.GetAttribute("date")) + "&nbsp;<b></b>" + E(m.GetAttribute("description")) + "</div>"
                    + "<div><a href=\"#\">タグの編集</a>" + string.Concat(m.GetAttribute("tags").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(t => "<a href=\"http://momovideo.net/lists/search/video/tagword/" + E(t) + "\">" + E(t) + "</a>")) + "<div></div></div></body></html>");
                r.Headers.Add("Set-Cookie: momo_session=" + NewSession() + "; domain=.momovideo.net; path=/");
                return r;
            }
            if (q.Host == "comment.momovideo.net" && q.Path == "/COMMENT/")
            {
                var list = List("momo:" + q.F("commentId"));
                // Both services need a list for commentId and a momo_session issued by this
                // server.
                if (list == null || !SignedIn(q, "momo_session")) return Page("NG", "text/plain");
                if (q.F("service") == "getCommentData")
                    return Page(string.Join("\n", list.Select(c => c.user + "<>" + c.date + "<>" + c.vpos / 100 + "<>\"" + c.text + "\"<>" + c.mail)), "text/plain");
                if (q.F("service") == "putCommentData")
                {
                    // The client sends whole seconds, which are stored as hundredths; the poster's
                    // name is the hash of their session token, so one session always shows one
                    // name.
                    list.Add(new C { no = list.Count + 1, vpos = long.Parse(q.F("vpos")) * 100, date = Now(), mail = q.F("command"), user = Hash(q.Cookies["momo_session"]), text = q.F("comment") });
                    return Page("OK", "text/plain");
                }
            }
            return NotFound();
        }

        // ------------------------------------------------------------------ himado
        static string B36(long v) { var s = ""; do { s = "0123456789abcdefghijklmnopqrstuvwxyz"[(int)(v % 36)] + s; v /= 36; } while (v > 0); return s; }

        Res Himado(Req q)
        {
            var mode = q.F("mode");
            if (q.Path != "/") return NotFound();
            if (mode == "movie")
            {
                var m = Movie("himado", q.F("id"));
                if (m == null) return NotFound();
                // A himado movie's comment count is the sum over its groups.
                int count = m.GetElementsByTagName("group").Cast<XmlElement>().Sum(g => List("himado:" + g.GetAttribute("id")).Count);
                return Page("<?xml version=\"1.0\" encoding=\"UTF-8\"?><movie><title>" + E(m.GetAttribute("title")) + "</title><number>" + E(m.GetAttribute("number")) + "</number><sub_title>" + E(m.GetAttribute("sub_title"))
                    + "</sub_title><img_small_url>" + E(m.GetAttribute("thumb")) + "</img_small_url><add_date>" + E(m.GetAttribute("date")) + "</add_date><total_view_cnt>" + E(m.GetAttribute("views"))
                    + "</total_view_cnt><comment_cnt>" + count + "</comment_cnt><author_comment>" + E(m.GetAttribute("description")) + "</author_comment><movie_time>" + E(m.GetAttribute("length"))
                    + "</movie_time><delete_reson></delete_reson><user_nickname>" + E(m.GetAttribute("user")) + "</user_nickname><user_page>http://himado.in/?user=" + E(m.GetAttribute("user"))
                    + "</user_page><author_tag>" + E(m.GetAttribute("tags").Replace(' ', '\n')) + "</author_tag><user_tag>" + E(m.GetAttribute("user_tags").Replace(' ', '\n')) + "</user_tag></movie>", "text/xml");
            }
            if (mode == "commentList" || mode == "mySourceSearch")
            {
                var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><result>");
                foreach (var m in movies.Where(x => x.GetAttribute("site") == "himado"))
                {
                    // commentList picks every group of the movie with the given id; mySourceSearch
                    // picks groups, in any himado movie, whose source equals filename. Movies with
                    // no picked group are left out.
                    var groups = m.GetElementsByTagName("group").Cast<XmlElement>().Where(g => mode == "commentList" ? m.GetAttribute("id") == q.F("id") : g.GetAttribute("source") == q.F("filename")).ToList();
                    if (groups.Count == 0) continue;
                    sb.Append("<movie id=\"" + E(m.GetAttribute("id")) + "\" title=\"" + E(m.GetAttribute("title")) + "\"/>");
                    foreach (var g in groups)
                        sb.Append("<group id=\"" + E(g.GetAttribute("id")) + "\" last_res=\"" + List("himado:" + g.GetAttribute("id")).Count + "\" rate=\"0\" source=\"" + E(g.GetAttribute("source")) + "\" official=\"0\"/>");
                }
                return Page(sb.Append("</result>").ToString(), "text/xml");
            }
            if (mode == "comment" && q.Method == "POST")
            {
                var m = Movie("himado", q.F("id"));
                if (m == null) return Page("NG", "text/plain");
                // A posted comment always goes to the movie's first group, with the client's vpos
                // and adddate and the poster "guest".
                var list = List("himado:" + ((XmlElement)m.GetElementsByTagName("group")[0]).GetAttribute("id"));
                list.Add(new C { no = list.Count + 1, vpos = long.Parse(q.F("vpos")), date = long.Parse(q.F("adddate")), mail = q.F("mail"), user = "guest", text = q.F("comment") });
                return Page("OK", "text/plain");
            }
            if (mode == "comment")
            {
                var ids = q.F("group_id").Split(',');
                // key must equal the sum of the group ids times 1367, modulo 211: group_id "3,4"
                // needs key "74" (7 × 1367 = 9569, 9569 mod 211 = 74). A wrong key gives an empty
                // packet; a non-numeric id throws.
                if (q.F("key") != (ids.Sum(int.Parse) * 1367 % 211).ToString()) return Page("<packet/>", "text/xml");
                // Comments of all asked groups are merged and sorted by date, with unknown groups
                // adding none; the newest limit of them are sent, so limit must be a number.
                var all = ids.SelectMany(g => (List("himado:" + g) ?? new List<C>()).Select(c => new { g, c })).OrderBy(x => x.c.date).ToList();
                var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><packet>");
                foreach (var x in all.Skip(Math.Max(0, all.Count - int.Parse(q.F("limit")))))
                {
                    if (q.F("format") == "nico")
                        sb.Append("<chat thread=\"" + x.g + "\" no=\"" + x.c.no + "\" vpos=\"" + x.c.vpos + "\" date=\"" + x.c.date + "\" mail=\"" + E(x.c.mail) + "\" user_id=\"" + E(x.c.user) + "\">" + E(x.c.text) + "</chat>");
                    else
                        sb.Append("<chat p=\"" + B36(x.c.vpos) + "," + B36(x.c.date) + "," + B36(x.c.no) + "," + E(x.c.user) + ",0," + x.g + "," + E(x.c.mail) + "\">" + E(x.c.text) + "</chat>");
                }
                return Page(sb.Append("</packet>").ToString(), "text/xml");
            }
            return NotFound();
        }
    }
}

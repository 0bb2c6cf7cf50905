/*
 * Runs the plug-ins, momo and CommentTools' himado functions against a local HTTP server loaded
 * from sites.xml, checking sign-in, posting, fetching comments and movie info. SitesFixture starts
 * that server once for the "sites" collection, routes every WebRequest through it as a proxy and
 * sets the time zone before any test runs. Tests in the collection share the server and the
 * comments stored on it, so several tests read a count just before posting and compare against
 * that count rather than a fixed number.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using CommentPlugin;
using CommentTools;
using Xunit;

namespace Tests
{
    using Cometan = CommentTools.Cometan;

    /// <summary>Starts the sites' stand-in (stubs/Sites) and points every request at it, in Japan's time zone.</summary>
    public class SitesFixture : IDisposable
    {
        public readonly Sites.Server Server;

        public SitesFixture()
        {
            // Clearing the cached data makes TimeZoneInfo read TZ again instead of keeping the
            // zone it already loaded, so local times and Unix dates convert in that zone.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            Server = Sites.Server.Start(0, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sites.xml"));
            // Every request made through WebRequest goes through the local server as its proxy, so
            // the plug-ins keep their own site URLs and still reach it.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Server.Port + "/");
            // HTTPS is accepted only when the certificate's hash string equals the server
            // certificate's thumbprint; any other certificate fails validation.
            ServicePointManager.ServerCertificateValidationCallback = (s, cert, chain, errors) => cert.GetCertHashString() == Server.Certificate.Thumbprint;
        }

        /// <summary>
        /// Stops the server once every test class in the collection has finished.
        /// </summary>
        public void Dispose() { Server.Stop(); }
    }

    /// <summary>
    /// Classes marked Collection("sites") share one SitesFixture and run one after another, not in
    /// parallel.
    /// </summary>
    [CollectionDefinition("sites")]
    public class SitesCollection : ICollectionFixture<SitesFixture> { }

    /// <summary>The plug-ins, momo and CommentTools (himado) against the sites' stand-in.</summary>
    [Collection("sites")]
    public class SitesTests
    {
        const string Account = "user@example.com", Password = "se&cret +1";

        /// <summary>The plug-in as the program makes it: found in the plug-in folder and created by PluginHost.</summary>
        static CommentIPlugin Plugin(string name, string password = Password)
        {
            // The plug-in folder is found relative to the test output, inside the program's Debug
            // build output.
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../005_Cometan2/src/Cometan2/bin/Debug/net48/CommentPlugin");
            // Single throws if no plug-in, or more than one, has this viewName.
            var plugin = Cometan2.PluginHost.FindPlugin(folder).Select(p => p.CreateInstance()).Single(p => p.viewName == name);
            plugin.account = Account;
            plugin.password = password;
            return plugin;
        }

        static XmlDocument Xml(string s) { var d = new XmlDocument(); d.LoadXml(s); return d; }

        /// <summary>
        /// A posted comment is read back as the last chat of the packet.
        /// </summary>
        static XmlElement Last(string packet) { var chats = Xml(packet).GetElementsByTagName("chat"); return (XmlElement)chats[chats.Count - 1]; }

        static string Text(XmlDocument d, string tag) { return d.GetElementsByTagName(tag)[0].InnerText; }

        [Fact]
        public async Task NicoSignsInThenPostsAndGetsBackOnMovieAndChannelThreads()
        {
            // A wrong password leaves isLogin false, and a comment fetch then gives an empty
            // string instead of a packet.
            var refused = Plugin("nico", "wrong");
            await refused.LoginAsync();
            Assert.False(refused.isLogin);
            Assert.Equal("", await refused.GetCommentAsync("9", 1000));

            var nico = Plugin("nico");
            // A plain number, a ten-digit number and an sm id are each posted to and read back,
            // covering the different thread kinds.
            foreach (var id in new[] { "9", "1340000000", "sm12345678" })
            {
                // The count taken before the post gives the expected no of the new comment, since
                // the threads are shared between tests.
                var before = Xml(await nico.GetCommentAsync(id, 1000)).GetElementsByTagName("chat").Count;
                await nico.PostCommentAsync(id, "nico " + id, "shita", 1234);
                var chat = Last(await nico.GetCommentAsync(id, 1000));
                Assert.Equal("nico " + id, chat.InnerText);
                Assert.Equal((before + 1).ToString(), chat.GetAttribute("no"));
                Assert.Equal("1234", chat.GetAttribute("vpos"));
                Assert.Equal("shita", chat.GetAttribute("mail"));
                Assert.Equal("1001", chat.GetAttribute("user_id"));
            }
            Assert.True(nico.isLogin);
            // A post to a movie the site does not have fails, and the caller learns of it.
            await Assert.ThrowsAsync<System.Collections.Generic.KeyNotFoundException>(() => nico.PostCommentAsync("8", "lost", "", 0));
        }

        [Fact]
        public async Task NicoMovieInfoJoinsThumbInfoAndDescription()
        {
            var nico = Plugin("nico");
            var count = Xml(await nico.GetCommentAsync("9", 1000)).GetElementsByTagName("chat").Count;
            var info = await nico.GetMovieInfoAsync("9");
            Assert.Equal("First movie", Text(info, "title"));
            // comment_cnt must match the chats just fetched, so the info has to reflect comments
            // already on the server.
            Assert.Equal(count.ToString(), Text(info, "comment_cnt"));
            // movie_time is given as minutes and seconds, 5:19.
            Assert.Equal("5:19", Text(info, "movie_time"));
            Assert.Equal("http://www.nicovideo.jp/user/4", Text(info, "user_page"));
            Assert.Equal(new[] { "music", "vocaloid" }, info.GetElementsByTagName("tag").Cast<XmlNode>().Select(n => n.InnerText));
            Assert.Equal("An old song.", Text(info, "author_comment"));
        }

        [Fact]
        public async Task NicoCommentsAreEmptyWhenGetflvRepeatsAKey()
        {
            // sm10's file link, once the whole answer is decoded, carries a second ms field.
            Assert.Equal("", await Plugin("nico").GetCommentAsync("10", 1000));
        }

        [Fact]
        public async Task NosubSignsInThenPostsAndGetsBack()
        {
            var refused = Plugin("nosub", "wrong");
            await refused.LoginAsync();
            Assert.False(refused.isLogin);

            var nosub = Plugin("nosub");
            // The text carries angle brackets, an ampersand and a plus to check that they survive
            // the post and come back as plain text.
            await nosub.PostCommentAsync("101", "nosub <post> & 1+1", "big shita blue", 12345);
            Assert.True(nosub.isLogin);
            var chat = Last(await nosub.GetCommentAsync("101", 1000));
            Assert.Equal("nosub <post> & 1+1", chat.InnerText);
            // The colour name blue comes back as #0000ff, while big and shita stay as they were
            // sent.
            Assert.Equal("big shita #0000ff", chat.GetAttribute("mail"));
            // vpos 12345 comes back as 12340: the last digit is lost, so this site keeps positions
            // in tenths of a second.
            Assert.Equal("12340", chat.GetAttribute("vpos"));
            // The stored date must be the current Unix time, no more than a minute old.
            Assert.InRange(long.Parse(chat.GetAttribute("date")), DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1);
        }

        [Fact]
        public async Task NosubMovieInfoReadsThePageAndTheSearch()
        {
            var info = await Plugin("nosub").GetMovieInfoAsync("101");
            Assert.Equal("Nosub movie", Text(info, "title"));
            Assert.Equal("http://www.nosub.tv/image/156x96/101.jpg", Text(info, "img_small_url"));
            Assert.Equal("poster", Text(info, "user_nickname"));
            Assert.Equal("340", Text(info, "total_view_cnt"));
            Assert.Equal(new[] { "drama", "english" }, info.GetElementsByTagName("tag").Cast<XmlNode>().Select(n => n.InnerText));
        }

        [Fact]
        public async Task NosubCommentsAreEmptyWhenAPlayerAnswersWithoutXml()
        {
            // Movie 102's description names a player the site does not know; its answer is "0".
            Assert.Equal("", await Plugin("nosub").GetCommentAsync("102", 1000));
        }

        [Fact]
        public async Task SaymovePostsAndGetsBackAndCountsInMovieInfo()
        {
            var saymove = Plugin("saymove");
            // The post comes back under user_id guest, not under the account name set on the
            // plug-in.
            await saymove.PostCommentAsync("12345", "say post", "ue", 400);
            var packet = await saymove.GetCommentAsync("12345", 1000);
            var chat = Last(packet);
            Assert.Equal("say post", chat.InnerText);
            Assert.Equal("guest", chat.GetAttribute("user_id"));
            Assert.Equal("400", chat.GetAttribute("vpos"));
            var info = await saymove.GetMovieInfoAsync("12345");
            // comment_cnt must equal the number of chats just fetched, the new post included.
            Assert.Equal(Xml(packet).GetElementsByTagName("chat").Count.ToString(), Text(info, "comment_cnt"));
            Assert.Equal("Saymove movie +1", Text(info, "title"));
            Assert.Equal(new[] { "game", "talk" }, info.GetElementsByTagName("tag").Cast<XmlNode>().Select(n => n.InnerText));
        }

        [Fact]
        public async Task MomoPostsAndGetsBackAndReadsMovieInfo()
        {
            await momo.Momo.PostCommentAsync("77", 1234, "red", "momo post", 10000);
            var packet = await momo.Momo.GetCommentAsync("77", 10000);
            var chat = Last(packet);
            Assert.Equal("momo post", chat.InnerText);
            // vpos 1234 comes back as 1300: the site keeps whole seconds, and 12.34 s is stored as
            // 13 s.
            Assert.Equal("1300", chat.GetAttribute("vpos"));
            Assert.Equal("red", chat.GetAttribute("mail"));
            // PageToXml turns the fetched page into the info elements the plug-ins also return:
            // title, thumbnail, counts, author and tags.
            var info = momo.Momo.PageToXml(await momo.Momo.GetPageAsync("77", 10000));
            Assert.Equal("Momo & movie", Text(info, "title"));
            Assert.Equal("http://thumb.example/m77.jpg?w=156&h=96", Text(info, "img_small_url"));
            Assert.Equal(Xml(packet).GetElementsByTagName("chat").Count.ToString(), Text(info, "comment_cnt"));
            Assert.Equal("momouser", Text(info, "user_nickname"));
            Assert.Equal("A momo clip.", Text(info, "author_comment"));
            Assert.Equal(new[] { "cat", "dog" }, info.GetElementsByTagName("tag").Cast<XmlNode>().Select(n => n.InnerText));
        }

        [Fact]
        public async Task MomoCommentsOfAnEmptyAnswerAreEmpty()
        {
            // Movie 78 answers with nothing, and GetCommentAsync gives an empty string instead of
            // an empty packet.
            Assert.Equal("", await momo.Momo.GetCommentAsync("78", 10000));
        }

        [Fact]
        public async Task HimadoFindsGroupsPostsAndGetsBack()
        {
            var byFile = await Cometan.hima_GetGroupFromMovieNameAsync("ep1_op.mp4");
            Assert.Equal("500", Cometan.hima_GetMovieId(byFile));
            Assert.Equal(new[] { "102" }, Cometan.hima_GetGroupIds(byFile).Select(g => g.id));

            await Cometan.hima_PostCommentAsync("500", 3000, "ue", "hima post");
            // The lookup by file name found only group 102, while after the post the lookup by id
            // lists 101 and 102.
            var groups = Cometan.hima_GetGroupIds(await Cometan.hima_GetGroupFromMovieIdAsync("500"));
            Assert.Equal(new[] { "101", "102" }, groups.Select(g => g.id));
            // Each group id is paired with its last_res, and the fetch must return exactly that
            // many chats in total.
            var packet = await Cometan.hima_GetCommentAsync(groups.Select(g => g.id).ToArray(), groups.Select(g => int.Parse(g.last_res)).ToArray(), true, 5000);
            var chats = Xml(packet).GetElementsByTagName("chat").Cast<XmlElement>().ToList();
            Assert.Equal(groups.Sum(g => int.Parse(g.last_res)), chats.Count);
            // The p attribute is comma-separated; field 5 names the group the post went to and
            // field 6 holds its mail.
            var p = chats.Single(c => c.InnerText == "hima post").GetAttribute("p").Split(',');
            Assert.Equal(new[] { "2bc", "101", "ue" }, new[] { p[0], p[5], p[6] });
            // The program's load in group mode 3 takes every group; nicoMode asks for the nico format.
            Assert.Equal(chats.Count, Xml(await new Cometan2.CommentTools().CommentGetAsync(5000, "500", true, 0, 3, false)).GetElementsByTagName("chat").Count);
            // Asking for group 101 alone with the nico format on gives chats that carry a thread
            // attribute naming that group.
            Assert.Equal("101", Last(await Cometan.hima_GetCommentAsync(new[] { "101" }, new int[0], false, 5000, true)).GetAttribute("thread"));
            // A post the site fails (movie 501 has no comment group) fails for the caller too.
            await Assert.ThrowsAsync<WebException>(() => Cometan.hima_PostCommentAsync("501", 3000, "ue", "lost"));

            var info = Xml(await Cometan.hima_GetMovieInfoAsync("500"));
            Assert.Equal("Himado movie", Text(info, "title"));
            // comment_cnt counts the comments of every group, the same total as the chats fetched
            // above.
            Assert.Equal(chats.Count.ToString(), Text(info, "comment_cnt"));
            Assert.Equal("Episode 1", Text(info, "sub_title"));
        }
    }
}

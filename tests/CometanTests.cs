/*
 * Checks how Momo_Comment.TextToXml turns "<>"-separated comment lines into chat elements, and
 * that Niconico_Comment returns its connections when many requests run in a row. The network tests
 * join the "sites" collection so that SitesFixture's proxy is in place.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using Xunit;

namespace Tests
{
    /// <summary>The older version's classes (005_Cometan2/src/Cometan), compiled into Cometan2.exe.</summary>
    public class CometanTests
    {
        /// <summary>
        /// Parses the XML that TextToXml returns and picks the chat element at the given index, so
        /// tests read the attributes the way the program reads them.
        /// </summary>
        static XmlElement MomoChat(string text, int index = 0)
        {
            var doc = new XmlDocument();
            doc.LoadXml(new Cometan.Momo_Comment().TextToXml(text));
            return (XmlElement)doc.GetElementsByTagName("chat")[index];
        }

        [Fact]
        public void MomoLineWithAnEmptyUserKeepsEveryField()
        {
            // The empty first field still counts, so the later fields stay in place: 12 seconds
            // becomes vpos 1200, and the quotes round the text are dropped.
            var chat = MomoChat("<>1367715600<>12<>\"hi\"<>red");
            Assert.Equal("", chat.GetAttribute("user_id"));
            Assert.Equal("1200", chat.GetAttribute("vpos"));
            Assert.Equal("hi", chat.InnerText);
            Assert.Equal("red", chat.GetAttribute("mail"));
        }

        [Fact]
        public void MomoBlankOrShortLinesGiveNoChat()
        {
            // The blank line and the two-field line "m2<>0" give no chat, so index 1 is the third
            // line's comment and nothing follows it.
            var chat = MomoChat("m1<>0<>3<>\"cute\"<>\n\nm2<>0\nm3<>0<>4<>\"dog\"", 1);
            Assert.Equal("dog", chat.InnerText);
            Assert.Null(chat.NextSibling);
        }

        [Fact]
        public void MomoCommentWithMarkupStaysText()
        {
            // Only the outer quotes of the text field are removed; inner quotes, angle brackets
            // and the ampersand stay as text, and a quote in the user field is kept.
            var chat = MomoChat("m\"1<>0<>3<>\"a <b> & \"c\"\"<>ue");
            Assert.Equal("a <b> & \"c\"", chat.InnerText);
            Assert.Equal("m\"1", chat.GetAttribute("user_id"));
        }
    }

    /// <summary>The older nico client against the sites' stand-in.</summary>
    [Collection("sites")]
    public class CometanSitesTests
    {
        // Many more requests than the connection limit to one host (2): each must give its connection back.
        [Fact]
        public void NicoLoginsReleaseTheirConnections()
        {
            var nc = new Cometan.Niconico_Comment();
            // The ten logins run one after another on a worker task; if a response kept its
            // connection, a later login would wait for a free one and the 30-second Wait would
            // return false.
            var run = Task.Run(() => { for (int i = 0; i < 10; i++) Assert.True(nc.Login("user@example.com", "se&cret +1")); });
            Assert.True(run.Wait(30000));
        }

        [Fact]
        public void NicoMessagePostsReleaseTheirConnections()
        {
            var nc = new Cometan.Niconico_Comment();
            // Each post must get resultcode 0 back, ten in a row, on the same pattern as the
            // logins.
            var run = Task.Run(() => { for (int i = 0; i < 10; i++) Assert.Contains("resultcode=\"0\"", nc.HttpPosts("http://msg.nicovideo.jp/10/api/", "<packet><thread thread=\"1173108780\" /></packet>", new CookieContainer())); });
            Assert.True(run.Wait(30000));
        }
    }
}

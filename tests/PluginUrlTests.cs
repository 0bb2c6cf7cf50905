/*
 * Checks the movie, tag and search URLs each plug-in builds, calling through CommentIPlugin as the
 * host does, plus momo's static URL helpers and saymove's answer to an id that is not a number.
 */
using CommentPlugin;
using Xunit;

namespace Tests
{
    /// <summary>The plug-ins' URL helpers, called through the interface as the host calls them.</summary>
    public class PluginUrlTests
    {
        [Fact]
        public void NicoPrefixesSmUpToNineCharacters()
        {
            CommentIPlugin plugin = new nico.INico();
            // A bare nine-digit id gets the sm prefix, while an id that already starts with
            // letters, such as so12345678, is used as given.
            Assert.Equal("http://www.nicovideo.jp/watch/sm123456789", plugin.MovieURL("123456789"));
            Assert.Equal("http://www.nicovideo.jp/watch/so12345678", plugin.MovieURL("so12345678"));
            Assert.Equal("http://www.nicovideo.jp/tag/anime", plugin.TagURL("anime"));
            Assert.Equal("http://www.nicovideo.jp/search/cat", plugin.SearchURL("cat"));
        }

        [Fact]
        public void NosubUrls()
        {
            CommentIPlugin plugin = new nosub.INosub();
            Assert.Equal("http://www.nosub.tv/watch/123.html", plugin.MovieURL("123"));
            Assert.Equal("http://www.nosub.tv/watch/tag/anime", plugin.TagURL("anime"));
            // Search goes to the site root with the word in the s query, not to a search path like
            // tags do.
            Assert.Equal("http://www.nosub.tv/?s=cat", plugin.SearchURL("cat"));
        }

        [Fact]
        public void SaymoveUrls()
        {
            CommentIPlugin plugin = new saymove.ISaymove();
            Assert.Equal("http://say-move.org/comeplay.php?comeid=42", plugin.MovieURL("42"));
            Assert.Equal("http://say-move.org/comesearch.php?q=anime&mode=tag&p=1", plugin.TagURL("anime"));
            // Tag and search both use comesearch.php, tag with mode=tag and search with the sort
            // and empty filter fields.
            Assert.Equal("http://say-move.org/comesearch.php?q=cat&sort=comedate&genre=&sitei=&mode=&p=1", plugin.SearchURL("cat"));
        }

        [Fact]
        public async System.Threading.Tasks.Task SaymoveCommentsOfANonNumberIdAreAnEmptyPacket()
        {
            CommentIPlugin plugin = new saymove.ISaymove();
            // An id that is not a number gives an empty packet element, not an empty string.
            Assert.Equal("<packet/>", await plugin.GetCommentAsync("abc", 1000));
        }

        [Fact]
        public void MomoUrls()
        {
            Assert.Equal("http://momovideo.net/mediaview/playback/77", momo.Momo.GetMovieURL("77"));
            Assert.Equal("http://momovideo.net/lists/search/video/tagword/anime&mode=tag&p=1", momo.Momo.GetTagURL("anime"));
            // GetSearchURL gives exactly the same search URL as the saymove plug-in.
            Assert.Equal("http://say-move.org/comesearch.php?q=cat&sort=comedate&genre=&sitei=&mode=&p=1", momo.Momo.GetSearchURL("cat"));
        }
    }
}

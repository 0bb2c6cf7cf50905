using System.Drawing;
using System.Threading.Tasks;
using System.Xml;

namespace CommentPlugin
{
    /// <summary>
    /// What the host asks of a comment-site plug-in. PluginHost finds the implementations by this
    /// interface's name in the DLLs of the folder CommentPlugin\ beside the executable.
    /// </summary>
    public interface CommentIPlugin
    {
        string viewName { get; }
        string fileTag { get; }
        string siteURL { get; }
        string siteName { get; }
        bool isAppend { get; set; }
        bool canAppend { get; }
        int limit { get; set; }
        bool canLimit { get; }
        double timeout { get; set; }
        bool isLogin { get; set; }
        bool needLogin { get; }
        bool needCaptcha { get; }
        bool needCaptcha_Get { get; }
        bool needCaptcha_Post { get; }
        bool needCaptcha_MovieInfo { get; }
        string account { get; set; }
        string password { get; set; }

        string MovieURL(string MovieId);
        string TagURL(string TagName);
        string SearchURL(string Keyword);
        Task<string> LoginAsync(string code = null);
        Task<string> GetCommentAsync(string MovieId, int Limit);
        Task<string> PostCommentAsync(string MovieId, string comment, string mail, long vpos);
        Task<XmlDocument> GetMovieInfoAsync(string MovieId);
        Task<string> CheckUpdateAsync();
        Task<Bitmap> GetCaptchaAsync();
        Task<string> DebugAsync(string arg);
    }
}

// A short example host: does Cometan2's part around the comment plug-ins (PluginHost), momo and
// CommentTools (himado), one job per run, and prints what their code returns. Run it against the
// sites' stand-in (stubs/Sites); App.config names the proxy, the plug-in folder and the account.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Cometan2;
using CommentPlugin;
using CommentTools;

namespace Example
{
    using Cometan = CommentTools.Cometan;

    static class Program
    {
        const string Usage = "usage: Example <nico|nosub|saymove> <list|urls|login|comments|post|info|update|debug> [id|account password|arg] [vpos mail comment]\n"
            + "       Example momo <urls|comments|post|info> <id> [vpos mail comment]\n"
            + "       Example himado <info|group-id|group-file|comments|post> <id|file name|group,group [last_res,last_res]> [vpos mail comment]";

        static int Main(string[] args)
        {
            // Site and job are both required. Exit code 2 marks bad usage, 1 a failure and 0
            // success.
            if (args.Length < 2) { Console.Error.WriteLine(Usage); return 2; }
            var set = ConfigurationManager.AppSettings;
            // Every HTTPS connection of the process passes through this check. A certificate
            // without policy errors is accepted, and one with errors only when its hash string
            // equals the trustedCertificate setting.
            ServicePointManager.ServerCertificateValidationCallback = (s, cert, chain, errors) => errors == SslPolicyErrors.None || cert.GetCertHashString() == set["trustedCertificate"];
            // Result blocks until Run ends and wraps any exception in an AggregateException;
            // GetBaseException reaches the innermost exception, so its own message is printed.
            try { Console.WriteLine(Run(args).Result); return 0; }
            catch (Exception e) { Console.Error.WriteLine(e.GetBaseException().Message); return 1; }
        }

        static async Task<string> Run(string[] a)
        {
            // a[2] is an id, a file name, a group list or an account, depending on the job; when
            // it is absent, id is empty.
            string site = a[0], job = a[1], id = a.Length > 2 ? a[2] : "";
            // Only post reads a[3] as vpos, because for himado comments a[3] is the last_res list,
            // which long.Parse would reject.
            long vpos = a.Length > 3 && job == "post" ? long.Parse(a[3]) : 0;
            string mail = a.Length > 4 ? a[4] : "", comment = a.Length > 5 ? a[5] : "";
            if (site == "momo")
            {
                switch (job)
                {
                    case "urls": return momo.Momo.GetMovieURL(id) + "\n" + momo.Momo.GetTagURL(id) + "\n" + momo.Momo.GetSearchURL(id);
                    case "comments": return await momo.Momo.GetCommentAsync(id, 10000);
                    case "post": await momo.Momo.PostCommentAsync(id, vpos, mail, comment, 10000); return "posted";
                    case "info": return momo.Momo.PageToXml(await momo.Momo.GetPageAsync(id, 10000)).OuterXml;
                }
            }
            else if (site == "himado")
            {
                switch (job)
                {
                    case "info": return await Cometan.hima_GetMovieInfoAsync(id);
                    case "group-id": return Groups(await Cometan.hima_GetGroupFromMovieIdAsync(id));
                    case "group-file": return Groups(await Cometan.hima_GetGroupFromMovieNameAsync(id));
                    case "comments":
                        // last_res values come comma-separated, so "12,40" gives {12, 40}. With
                        // none given, an empty array and false are passed. Group ids in id are
                        // split the same way.
                        var res = a.Length > 3 ? a[3].Split(',').Select(int.Parse).ToArray() : new int[0];
                        return await Cometan.hima_GetCommentAsync(id.Split(','), res, res.Length > 0, 5000);
                    case "post": await Cometan.hima_PostCommentAsync(id, vpos, mail, comment); return "posted";
                }
            }
            else
            {
                var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["pluginFolder"]);
                var infos = PluginHost.FindPlugin(folder);
                // list creates an instance of every plug-in found only to read its siteName.
                if (job == "list") return string.Join("\n", infos.Select(i => i.className + " in " + Path.GetFileName(i.filePath) + ": " + i.CreateInstance().siteName));
                // The site argument is matched against viewName, not siteName, and null instances
                // are passed over.
                var plugin = infos.Select(i => i.CreateInstance()).FirstOrDefault(p => p != null && p.viewName == site);
                if (plugin == null) return "no plug-in " + site + " in " + folder;
                // For login with both account and password given, they come from a[2] and a[3];
                // any other case uses the configured account and password.
                plugin.account = a.Length > 3 && job == "login" ? a[2] : ConfigurationManager.AppSettings["account"];
                plugin.password = a.Length > 3 && job == "login" ? a[3] : ConfigurationManager.AppSettings["password"];
                switch (job)
                {
                    case "urls": return plugin.MovieURL(id) + "\n" + plugin.TagURL(id) + "\n" + plugin.SearchURL(id);
                    case "login": await plugin.LoginAsync(); return "isLogin=" + plugin.isLogin;
                    case "comments": return await plugin.GetCommentAsync(id, plugin.limit);
                    case "post": return "posted: \"" + await plugin.PostCommentAsync(id, comment, mail, vpos) + "\"";
                    case "info": return (await plugin.GetMovieInfoAsync(id)).OuterXml;
                    case "debug": return (await plugin.DebugAsync(id)) ?? "(null)";
                    case "update":
                        // As the program's update check: a numeric version is compared with the update page.
                        var version = await plugin.CheckUpdateAsync();
                        // The page is searched for viewName followed by digits. For example,
                        // viewName abc and page text abc12 give latest 12, and version 10 then
                        // reports an update. If either side is not an integer, it reports up to
                        // date.
                        var m = Regex.Match(await Cometan.GetPlgPageAsync(), plugin.viewName + "[0-9]+");
                        var latest = m.Success ? m.Value.Substring(plugin.viewName.Length) : "";
                        int v, l;
                        return "version " + version + ", update page " + latest + (int.TryParse(version, out v) && int.TryParse(latest, out l) && l > v ? ": update available" : ": up to date");
                }
            }
            // A job not handled in its site's switch falls out of it and reaches here, so the
            // usage text is printed with exit code 0.
            return Usage;
        }

        static string Groups(System.Xml.XmlDocument doc)
        {
            // One line for the movie id, then one line per group with its id, last_res, rate,
            // source and official values.
            return "movie " + Cometan.hima_GetMovieId(doc) + string.Concat(Cometan.hima_GetGroupIds(doc).Select(g => "\ngroup " + g.id + " last_res " + g.last_res + " rate " + g.rate + " source " + g.source + " official " + g.official));
        }
    }
}

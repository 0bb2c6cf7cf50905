using System.Threading.Tasks;
using System.Xml;

namespace CommentTools.Himado
{
    public static class HimaUnit
    {
        /// <summary>
        /// Joins the comment answers of several groups into one document: the first answer that
        /// loads as XML is the base, and the root's children of each later one are appended to
        /// its root. Null slots and answers that do not load are skipped; if none loads, "".
        /// </summary>
        public static Task<string> UnitFile(string[] files)
        {
            XmlDocument ret = null;
            foreach (string file in files)
            {
                if (string.IsNullOrEmpty(file)) continue;
                XmlDocument doc = new XmlDocument();
                try { doc.LoadXml(file); }
                catch { continue; }
                if (ret == null) ret = doc;
                else foreach (XmlNode node in doc.DocumentElement.ChildNodes) ret.DocumentElement.AppendChild(ret.ImportNode(node, true));
            }
            return Task.FromResult(ret == null ? "" : ret.OuterXml);
        }
    }
}

/*
 * Reads and writes XML filter lists of ids, words and commands, saves comment data with extra
 * timing and bookmark metadata, and stores a binary status object. Every loader goes through
 * ReadNGXml. When the file is missing, ReadNGXml creates a root-only file and returns null. It
 * also returns null when parsing fails, so the loaders then return empty collections. Writers
 * build text and hand it to WriteText, which can merge shift, advance and bookmark elements into
 * comment XML before writing. Status reads fall back to a fresh SaveStatus when the file is
 * missing or cannot be deserialized, and status write errors are swallowed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Threading.Tasks;
using System.Runtime.Serialization.Formatters.Binary;

namespace Cometan2
{
   public class FileEdit
   {
      /// <summary>
      /// Element names for the filter file: the root, plus one entry name each for ids, words and
      /// commands. The loaders look these up at any depth.
      /// </summary>
      public const string root_tag = "NG";
      public const string id_tag = "a";
      public const string word_tag = "b";
      public const string opt_tag = "c";

      /// <summary>
      /// Element names that WriteText adds under the root of saved comment XML.
      /// </summary>
      public const string shift_tag = "shift";
      public const string adv_tag = "advs";
      public const string book_tag = "mark";

      /// <summary>
      /// Attribute names for the advance and bookmark elements.
      /// </summary>
      public const string vpos_at = "v";
      public const string shfit_at = "s";
      public const string mark_at = "n";

      /// <summary>
      /// Builds a root element with one child per id, each carrying an "id" attribute. Duplicates
      /// are kept.
      /// </summary>
      public static void WriteNGID(string filename, List<string> ids)
      {

         XmlDocument doc = new XmlDocument();
         XmlElement root = doc.CreateElement(root_tag);

         doc.AppendChild(root);

         // XmlDocument is not thread-safe, so every append runs under a lock. Child order follows
         // thread scheduling rather than the order of the list.
         Parallel.ForEach(ids, (id) =>
         {
            lock (doc)
            {
               lock (root)
               {
                  XmlElement ele = doc.CreateElement(id_tag);
                  ele.SetAttribute("id", id);
                  root.AppendChild(ele);
               }
            }
         });
         // With comm left false, WriteText writes this text exactly as given.
         string data = ToStringXml(doc);
         WriteText(filename, data);
      }


      //XMLのデータを出力
      public static string ToStringXml(XmlDocument doc)
      {
         // Saving to a TextWriter makes the XML declaration use that writer's encoding.
         Utf8StringWriter u = new Utf8StringWriter();
         doc.Save(u);
         string st = u.ToString();
         u.Close();
         return st;
      }

      //NGIDを取得
      public static List<string> LoadNGID(string filename)
      {
         List<string> ids = new List<string>();
         XmlDocument doc = null;
         doc = ReadNGXml(filename);

         if (doc != null)
         {
            XmlNodeList node = doc.GetElementsByTagName(id_tag);

            if (node.Count > 0)
            {
               // Entries are read in parallel, and List<T> is not thread-safe, so adds are locked.
               // The resulting order is not fixed. Blank ids are skipped.
               Parallel.ForEach( node.Cast<XmlNode>(), (n) =>
               {
                  string id = CommentTools.Get_NamedItem(n.Attributes.GetNamedItem("id"));
                  if (!string.IsNullOrWhiteSpace(id))
                  {
                        lock (ids)
                        {
                           ids.Add(id);
                        }
                  }
               }
               );
            }
         }
         return ids;
      }

      //「マジにしたくないけど…」というワードを取得
      public static NGWord LoadNGWord(string filename)
      {
         NGWord nword = new NGWord();
         XmlDocument doc = null;
         doc = ReadNGXml(filename);

         if (doc != null)
         {
            XmlNodeList node = doc.GetElementsByTagName(word_tag);

            if (node.Count > 0)
            {
               // Each word entry gives its text and a regex flag. Only the exact text "1" marks a
               // regex; any other value, or a missing attribute, means a plain word. Unlike ids,
               // blank words are not filtered out.
               Parallel.ForEach(node.Cast<XmlNode>(), (n) =>
                  {
                     string word = CommentTools.Get_NamedItem(n.Attributes.GetNamedItem("word"));
                     string regs = CommentTools.Get_NamedItem(n.Attributes.GetNamedItem("regex"));
                     if (regs == "1")
                     {
                        lock (nword)
                        {
                           nword.Add(word, true);
                        }
                     }
                     else
                     {
                        lock (nword)
                        {
                           nword.Add(word, false);
                        }
                     }
                  }
               );
            }
         }
         return nword;
      }

      //コマンドを取得
      public static NGCommand LoadNGCommand(string filename)
      {
         NGCommand ncmd = new NGCommand();
         XmlDocument doc = null;
         doc = ReadNGXml(filename);

         if (doc != null)
         {
            XmlNodeList node = doc.GetElementsByTagName(opt_tag);

            if (node.Count > 0)
            {
               // Command entries are handled the same way as word entries: "1" in the regex
               // attribute means a regex, anything else means a plain command.
               Parallel.ForEach(node.Cast<XmlNode>(),(n)=>
                  {
                     string comm = CommentTools.Get_NamedItem(n.Attributes.GetNamedItem("command"));
                     string regs = CommentTools.Get_NamedItem(n.Attributes.GetNamedItem("regex"));
                     if (regs == "1")
                     {
                        lock (ncmd)
                        {
                           ncmd.Add(comm, true);
                        }
                     }
                     else
                     {
                        lock (ncmd)
                        {
                           ncmd.Add(comm, false);
                        }
                     }
                  }
               );
            }
         }
         return ncmd;
      }

      //NGファイルを読み込む
      public static XmlDocument ReadNGXml(string filename)
      {
         // On first use a missing file is created as an empty root, and null is returned. Later
         // loads parse that file and find no entries.
         if (!File.Exists(filename))
         {
            WriteText(filename, "<" + FileEdit.root_tag + "></" + FileEdit.root_tag + ">");
            return null;
         }
         else
         {
            string rt;
            rt = File.ReadAllText(filename);
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while parsing.
            doc.XmlResolver = null;
            try
            {
               doc.LoadXml(rt);
               return doc;
            }
            catch
            {
               // Parse errors are swallowed. The unreadable file is left untouched, and callers
               // get empty results.
               return null;
            }
         }
      }

      /// <summary>
      /// Always overwrites the file with str, written as UTF-8 (Encoding.UTF8 adds a byte order
      /// mark). When comm is true and str parses as XML, shift, advance and bookmark data are
      /// merged into the root first.
      /// </summary>
      public static void WriteText(
         string filename, 
         string str, 
         int shift=0, 
         List<AdvanceShift> advs =null, 
         List<BookMark> BookMarks=null, 
         bool comm=false)
      {
         if (comm)
         {
            //コメントを保存する場合の処理
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
               // On a parse failure DocumentElement stays null, so the raw text is saved
               // unchanged.
               doc.LoadXml(str);
            }
            catch { }

            //XMLでなければそのまま保存する
            if (doc.DocumentElement != null)
            {
               var nd = doc.GetElementsByTagName(FileEdit.shift_tag);
               // Only the first shift element is used: it is created if absent, otherwise its text
               // is replaced.
               if (nd.Count == 0)
               {
                  var ele = doc.CreateElement(FileEdit.shift_tag);
                  ele.InnerText = shift.ToString();
                  doc.DocumentElement.AppendChild(ele);
               }
               else
               {
                  nd[0].InnerText = shift.ToString();
               }

               //VPOS遅延を記録する
               //0:1000だけは要らないけど、その後の状態に干渉するデータは出力する必要がある
               string s_v = "";
               string s_s = "";
               if (advs != null)
               {
                  for (int i = 0; i < advs.Count; i++)
                  {
                     // Positions are stored as truncated hundredths of a second, joined by commas
                     // into two parallel lists. For example, 12.345 s becomes 1234, and two
                     // entries give v="1234,5000" and s="300,-200". A null or empty list still
                     // writes the element, with empty attributes.
                     s_v += ((int)(advs[i].Position.TotalMilliseconds / 10)).ToString();
                     s_s += advs[i].Shift.ToString();

                     if (i < advs.Count - 1)
                     {
                        s_v += ",";
                        s_s += ",";
                     }
                  }
               }
               {
                  var nd1 = doc.GetElementsByTagName(FileEdit.adv_tag);
                  if (nd1.Count == 0)
                  {
                     var ele = doc.CreateElement(FileEdit.adv_tag);
                     ele.SetAttribute(FileEdit.vpos_at, s_v);
                     ele.SetAttribute(FileEdit.shfit_at, s_s);
                     doc.DocumentElement.AppendChild(ele);
                  }
                  else
                  {
                     // Appending an attribute whose name is already on the element replaces the
                     // old one, so re-saving updates the values in place.
                     nd1[0].Attributes.Append(CreateAttribute(doc, FileEdit.vpos_at, s_v));
                     nd1[0].Attributes.Append(CreateAttribute(doc, FileEdit.shfit_at, s_s));
                  }
               }

               //しおり情報を記録
               string s_v2 = "";
               string s_s2 = "";
               if (BookMarks != null)
               {
                  for (int i = 0; i < BookMarks.Count; i++)
                  {
                     s_v2 += ((int)(BookMarks[i].Position.TotalMilliseconds / 10)).ToString();
                     // Names are URL-encoded so that a comma inside a name cannot split the list:
                     // "a,b" becomes "a%2Cb", and spaces become "+".
                     s_s2 += System.Net.WebUtility.UrlEncode(BookMarks[i].name);

                     if (i < BookMarks.Count - 1)
                     {
                        s_v2 += ",";
                        s_s2 += ",";
                     }
                  }
               }
               {
                  // Bookmark positions go in the element text, and the encoded names go in an
                  // attribute.
                  var nd2 = doc.GetElementsByTagName(FileEdit.book_tag);
                  if (nd2.Count == 0)
                  {
                     var ele = doc.CreateElement(FileEdit.book_tag);
                     ele.InnerText = s_v2;
                     ele.SetAttribute(FileEdit.mark_at, s_s2);
                     doc.DocumentElement.AppendChild(ele);
                  }
                  else
                  {
                     nd2[0].InnerText = s_v2;
                     nd2[0].Attributes.Append(CreateAttribute(doc, FileEdit.mark_at, s_s2));
                  }
               }
               // The merged document replaces the input text, which is what gets written.
               str = doc.OuterXml;
            }
         }

         Encoding enc = Encoding.UTF8;
         File.WriteAllText(filename, str, enc);
      }

      private static XmlAttribute CreateAttribute(XmlDocument doc, string name, string val)
      {
         XmlAttribute atr = doc.CreateAttribute(name);
         atr.Value = val;
         return atr;
      }

      //ステータスを読み込む
      public static SaveStatus ReadStatus(string filename)
      {
         SaveStatus st;
         if (!File.Exists(filename))
         {
            // A missing file or any read or cast failure yields a default SaveStatus.
            return new SaveStatus();
         }
         try
         {
            using (FileStream fs = new FileStream(filename, FileMode.Open))
            {
               BinaryFormatter formatter = new BinaryFormatter();
               st = (SaveStatus)formatter.Deserialize(fs);
               return st;
            }
         }
         catch
         {
            return new SaveStatus();
         }
      }

      //ステータスを書き出す
      public static void WriteStatus(string filename, SaveStatus st)
      {
         try
         {
            // FileMode.Create truncates an existing file. Any failure is ignored, so the previous
            // status may be lost or left partly written.
            using (FileStream fs = new FileStream(filename, FileMode.Create))
            {
               BinaryFormatter formatter = new BinaryFormatter();
               formatter.Serialize(fs, st);
            }
         }
         catch
         {

         }
      }

   }



}

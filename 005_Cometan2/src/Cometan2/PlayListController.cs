/*
 * Manages the plugin's settings file playlist.xml and the playlist XML files it names. The
 * settings file holds a root element with folder entries and a lastxml entry naming the last
 * playlist file. LoadFolders, LoadLastList and ReLastXml read or update that file, and each calls
 * MakeSettingXml to create it when it is missing. Playlist files hold a root element of file
 * entries: the text of each entry is a movie path and its use attribute is 1 or 0. ReadPlayList
 * and PlayListToXml convert these files to and from PlayList. Directory arguments are joined to
 * file names by plain concatenation, so they must end with a path separator.
 */
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace Cometan2
{
	public class CopyPlayInfoData
	{
		public List<PlayInfo> list;
	}

	/// <summary>
	/// Pairs a PlayList with its file path, a date string and an edit flag. count is taken from
	/// playlist.List when playlist is assigned and does not follow later changes to that list.
	/// </summary>
	public class ListList
	{
		public PlayList playlist
		{
			get { return playlistd; }
			set
			{
				playlistd = value;
				count = playlistd.List.Count;
			}
		}
		private PlayList playlistd = new PlayList();

		public string filepath { get; set; }
		public string date { get; set; }
		public bool isEdit { get; set; }
		public int count { get; set; }
	}

	public class PlayListController
	{

		// [Main]Plugin/Comecho-Danmaku/
		private const string SETTING_FILE = "playlist.xml";
		private const string ROOT = "root";
		private const string FOLDER = "folder";
		private const string LASTXML = "lastxml";
		private const string FILE = "file";
		private const string ATT_USE = "use";
		private const string ATT_MOVIE = "movie";
		/// <summary>
		/// Static, so the directory passed to the most recent constructor call is shared by every
		/// instance. LoadFolders builds its default folder from it.
		/// </summary>
		private static string plugin_dir;
		public string last_Xml = "";



		public PlayListController(string dir)
		{
			plugin_dir = dir;
		}

		/// <summary>
		/// Creates the directory if it is absent and returns the same path, so callers can use the
		/// result as an existing folder.
		/// </summary>
		public static string PlayListFolder(string dir)
		{
			if (!System.IO.Directory.Exists(dir))
			{
				System.IO.Directory.CreateDirectory(dir);
			}
			return dir;
		}

		/// <summary>
		/// Compares the extension case-insensitively against a fixed set. GetExtension keeps the
		/// leading dot, so "clip.MP4" gives ".mp4" and returns true. A path with no extension gives
		/// an empty string and returns false.
		/// </summary>
		public static bool IsMovieFile(string path)
		{
			switch (System.IO.Path.GetExtension(path).ToLowerInvariant())
			{
				case ".avi":
				case ".flv":
				case ".m2ts":
				case ".mkv":
				case ".mp4":
				case ".mpeg":
				case ".mpg":
				case ".swf":
				case ".ts":
				case ".wmv":
					return true;

			}
			return false;
		}

		/// <summary>
		/// 新しいプレイリストを生成（root生成）
		/// </summary>
		public static XmlDocument NewPlayList()
		{
			// Both playlist files and the settings file start from this document, since they share
			// the same root element name.
			XmlDocument xmlDoc = new XmlDocument();
			XmlElement root = xmlDoc.CreateElement(ROOT);

			xmlDoc.AppendChild(root);
			return xmlDoc;
		}

		public static string ToStringXml(XmlDocument doc)
		{
			var texts = new Utf8StringWriter();
			doc.Save(texts);

			string str = texts.ToString();
			texts.Close();

			return str;
		}

		/// <summary>
		/// フォルダ一覧を取得
		/// </summary>
		/// <param name="dir">[Main]Plugin/Comecho-Danmaku/</param>
		public List<string> LoadFolders(string dir)
		{
			List<string> list = new List<string>();

			//設定XMLがなければデフォルトのフォルダのみ返す
			if (!File.Exists(dir + SETTING_FILE))
			{
				//設定XML作成
				MakeSettingXml(dir, "");
				// The default folder is built from plugin_dir, which the constructor set, not from
				// the dir argument.
				string folder = PlayListFolder(plugin_dir + "playlist");
				list.Add(folder);
				return list;
			}

			//設定XML読み込み
			XmlDocument doc = new XmlDocument();
			// A settings file that is unreadable or malformed is not rewritten; only the default
			// folder is returned.
			try { doc.LoadXml(File.ReadAllText(dir + SETTING_FILE)); }
			catch
			{
				string folder = PlayListFolder(plugin_dir + "playlist");
				list.Add(folder);
				return list;
			}
			XmlNodeList XMLNodeList = doc.GetElementsByTagName(FOLDER);

			//nodeがなければデフォルトのフォルダのみ返す
			if (XMLNodeList.Count == 0)
			{
				string folder = PlayListFolder(plugin_dir + "playlist");
				list.Add(folder);
				return list;
			}
			//フォルダ一覧を取得
			foreach (XmlNode xnd in XMLNodeList)
			{
				string s = xnd.InnerText;
				// Blank entries are skipped, so a file whose folder entries are all blank yields
				// an empty list rather than the default folder.
				if (s != null && !string.IsNullOrWhiteSpace(s))
				{
					list.Add(xnd.InnerText);
				}
			}
			return list;
		}

		/// <summary>
		///  最後のプレイリスト読み込み
		/// </summary>
		/// <param name="dir">[Main]Plugin/Comecho-Danmaku/</param>
		/// <returns>最後に起動していたプレイリストの名前リスト</returns>
		public List<string> LoadLastList(string dir)
		{
			List<string> list = new List<string>();

			//設定XMLがなければ何もしないで返す
			if (!File.Exists(dir + SETTING_FILE))
			{
				//設定XML作成
				MakeSettingXml(dir, "");
				return list;
			}

			//設定XML読み込み
			XmlDocument doc = new XmlDocument();
			// Any read or parse failure yields an empty list.
			try { doc.LoadXml(File.ReadAllText(dir + SETTING_FILE)); }
			catch { return list; }
			XmlNodeList XMLNodeList = doc.GetElementsByTagName(LASTXML);

			//nodeがなければ何もしないで返す
			if (XMLNodeList.Count == 0) return list;

			//最後のプレイリスト読み込み
			PlayList pl = ReadPlayList(XMLNodeList[0].InnerText);

			// Only the first lastxml element is used. last_Xml is set even when that playlist file
			// is missing or unreadable; ReadPlayList then returns an empty PlayList and the name
			// list comes back empty.
			last_Xml = XMLNodeList[0].InnerText;
			// With its default all=false, ListNames keeps only the entries whose use flag is true.
			list = ListNames(pl);
			return list;
		}

		/// <summary>
		/// プレイリスト(XML)を読み込みPlayListに返す
		/// </summary>
		/// <param name="filename">フルパス</param>
		public static PlayList ReadPlayList(string filename)
		{
			// A missing or unparsable file gives an empty PlayList rather than an exception.
			PlayList pl = new PlayList();
			if (!File.Exists(filename)) return pl;

			XmlDocument doc = new XmlDocument();
			try { doc.LoadXml(File.ReadAllText(filename)); }
			catch { return pl; }
			// GetElementsByTagName searches at every depth, so file elements are found wherever
			// they sit in the document.
			XmlNodeList XMLNodeList = doc.GetElementsByTagName(FILE);

			foreach (XmlNode xnd in XMLNodeList)
			{
				if (string.IsNullOrWhiteSpace(xnd.InnerText)) continue;
				var playinfo = new PlayInfo(xnd.InnerText);

				string buf = CommentTools.Get_NamedItem(xnd.Attributes.GetNamedItem(ATT_USE));
				// Only the exact text "1" counts as in use; any other value gives false.
				playinfo.use = (buf == "1" ? true : false);
				pl.List.Add(playinfo);
			}
			return pl;
		}

		/// <summary>
		/// プレイリストをXMLに変換
		/// </summary>
		public static XmlDocument PlayListToXml(PlayList list)
		{
			// Does the reverse of ReadPlayList. Each item becomes a file element, in list order,
			// with the movie path as its text and use written as 1 or 0.
			XmlDocument doc = NewPlayList();
			foreach (var item in list.List)
			{
				XmlElement file = doc.CreateElement(FILE);
				file.InnerText = item.movie;
				string use_str = (item.use ? "1" : "0");
				file.SetAttribute(ATT_USE, use_str);

				doc.DocumentElement.AppendChild(file);
			}
			return doc;
		}

		/// <summary>
		/// 設定XMLに最後に開いた時のファイル名を書き込む場所
		/// </summary>
		/// <param name="dir">[Main]Plugin/Comecho-Danmaku/</param>
		public void ReLastXml(string dir, string last_xml)
		{
			//設定XML読み込み
			XmlDocument xmlDoc = new XmlDocument();
			// File.ReadAllText throws for a missing file, so the catch handles both a missing and
			// a malformed settings file.
			try
			{
				string text = File.ReadAllText(dir + SETTING_FILE);
				xmlDoc.LoadXml(text);
			}
			catch
			{
				//設定XMLがなければ新しいXMLデータを作成、読めなければそのまま
				if (!File.Exists(dir + SETTING_FILE)) MakeSettingXml(dir, last_xml);
				// A settings file that exists but cannot be parsed is left untouched, and last_xml
				// is not saved.
				return;
			}
			//読み込み成功なら設定XML編集
			XmlNodeList XMLNodeList = xmlDoc.GetElementsByTagName(FOLDER);
			//nodeがなければデフォルトのフォルダを追加
			if (XMLNodeList.Count == 0)
			{
				// If the settings file has no folder entry, the default dir + "playlist" folder is
				// added and that directory is created.
				var folderNode = xmlDoc.CreateElement(FOLDER);
				string folder = PlayListFolder(dir + "playlist");
				folderNode.InnerText = folder;
				xmlDoc.DocumentElement.AppendChild(folderNode);
			}

			//最後に開いた時のファイル編集
			XmlNodeList XMLNodeList2 = xmlDoc.GetElementsByTagName(LASTXML);
			//あれば編集
			if (XMLNodeList2.Count > 0)
			{
				// Only the first lastxml element is updated; any others stay as they are.
				XMLNodeList2[0].InnerText = last_xml;
			}
			//なければノードを追加
			else
			{
				var add_node = xmlDoc.CreateElement(LASTXML);
				add_node.InnerText = last_xml;
				xmlDoc.DocumentElement.AppendChild(add_node);
			}

			// The whole edited document is written back, so other elements in the file are kept.
			FileEdit.WriteText(dir + SETTING_FILE, FileEdit.ToStringXml(xmlDoc));
		}

		/// <summary>
		/// 新規で設定XML作成したときの場所
		/// </summary>
		/// <param name="dir">[Main]Plugin/Comecho-Danmaku/</param>
		public void MakeSettingXml(string dir, string last_xml)
		{
			// Overwrites the settings file with one folder entry for dir + "playlist", which is
			// created on disk, and one lastxml entry holding last_xml.
			XmlDocument doc = NewPlayList();
			var node = doc.CreateElement(FOLDER);
			string folder = PlayListFolder(dir + "playlist");

			node.InnerText = folder;
			doc.DocumentElement.AppendChild(node);

			//最後のプレイリストのファイル設定
			var last_node = doc.CreateElement(LASTXML);
			last_node.InnerText = last_xml;
			doc.DocumentElement.AppendChild(last_node);

			FileEdit.WriteText(dir + SETTING_FILE, FileEdit.ToStringXml(doc));
		}

		/// <summary>
		/// Keeps list order. Example: entries a (use), b (not in use) and c (use) give [a, c], or
		/// [a, b, c] with all=true.
		/// </summary>
		public static List<string> ListNames(PlayList list, bool all = false)
		{
			List<string> name_List = new List<string>();
			for (int t = 0; t < list.List.Count; ++t)
			{
				if (all) name_List.Add(list.List[t].movie);
				else
				{
					if (list.List[t].use)
						name_List.Add(list.List[t].movie);
				}
			}
			return name_List;
		}

		/// <summary>
		/// 存在しているならばそのインデックスを返す
		/// </summary>
		public static int ContainFile(List<string> list, string current_file)
		{
			// Returns the index of the first case-insensitive match, so "C:\A.mp4" matches
			// "c:\a.mp4". A null, empty or non-matching list gives -1.
			if (list == null) return -1;
			if (list.Count == 0) return -1;
			for (int k = 0; k < list.Count; ++k)
			{
				if (string.Compare(list[k], current_file, true) == 0)
				{
					return k;
				}
			}
			return -1;
		}

		/// <summary>
		/// File dialog filter written as label|patterns pairs. The video patterns are the same
		/// extensions that IsMovieFile accepts.
		/// </summary>
		public static string Filter_Init = "動画ファイル|*.avi;*.flv;*.m2ts;*.mkv;*.mp4;"
			+ "*.mpeg;*.mpg;*.swf;*.ts;*.wmv|"
			+ "すべてのファイル|*.*";
	}

	/// <summary>
	/// 再生リストのクラス
	/// </summary>
	public class PlayList
	{
		public List<PlayInfo> List;

		public PlayList()
		{
			List = new List<PlayInfo>();
		}
	}

	public class PlayInfo
	{
		public bool use
		{
			get;
			set;
		}
		/// <summary>
		/// ファイルのフルパス
		/// </summary>
		public string movie
		{
			get;
			set;
		}

		/// <summary>
		/// New entries start with use set to true, so ListNames includes them until use is set to
		/// false.
		/// </summary>
		public PlayInfo(string path)
		{
			use = true;
			movie = path;
		}
	}

}

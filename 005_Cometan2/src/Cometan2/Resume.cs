/*
 * Keeps resume data for each file (playback position, range, aspect, volume and last-used time) in
 * a dictionary keyed by file path. The constructor loads it from resume.xml and WriteXml saves it.
 * AddFile and AddFileRenew stamp entries with UnixEpochTime.now(); that time orders both
 * GetHistory and the entries kept on save. The getters index the dictionary directly, so callers
 * check IsContainFile first, because an absent path throws KeyNotFoundException. Keys use the
 * default case-sensitive comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace Cometan2
{
	public class Resume
	{
		// [Main]Plugin/Comecho-Danmaku/
		private const string SETTING_FILE = "resume.xml";
		private const string ROOT = "root";
		private const string FILE = "file";
		private const string ATT_LAST_SEC = "sec";
		private const string ATT_DATE = "date";
		private const string ATT_VPOS = "vpos";
		private const string ATT_START = "start";
		private const string ATT_END = "end";
		private const string ATT_ASPECT = "aspect";
		private const string ATT_VOLUME = "volume";

		/// <summary>
		/// A value of -1 in range_start, range_end, aspect_num or volume means no value is stored.
		/// </summary>
		public class ResumeNode
		{
			public int vpos;
			public double volume;
			public int range_start;
			public int range_end;
			public int aspect_num;
			public long date;
		}
		private Dictionary<string, ResumeNode> Nodes_ = new Dictionary<string, ResumeNode>();
		public Dictionary<string, ResumeNode> Nodes { get { return Nodes_; } }


		/// <summary>
		/// A missing file is created as an empty root and a malformed one is ignored; in both cases
		/// Nodes starts empty.
		/// </summary>
		public Resume(string dir)
		{

			XmlDocument doc = xmlRead(dir);
			if (doc != null)
			{
				xmlAnalyze(doc);
			}
		}


		public string[] GetHistory(int count)
		{
			var str_list = new List<string>();
			// For a count of 1 or more, at most count paths are returned, newest date first.
			// Example: dates 30, 10 and 20 with count 2 give the paths dated 30 and 20.
			var order = Nodes_.OrderByDescending(kvp => kvp.Value.date);
			int i = 0;

			foreach (var kvp in order)
			{
				str_list.Add(kvp.Key);
				if (++i >= count) break;
				if (i >= Nodes_.Count) break;
			}

			return str_list.ToArray();
		}
		/// <summary>
		/// Every stored value of an existing entry is overwritten, so optional arguments that are
		/// left out reset those fields to -1 instead of keeping the older values.
		/// </summary>
		public void AddFile(string filepath, int vpos, int start = -1, int end = -1, int aspect = -1, double volume = -1)
		{

			if (Nodes_.ContainsKey(filepath))
			{
				Nodes_[filepath].date = UnixEpochTime.now();
				Nodes_[filepath].vpos = vpos;
				Nodes_[filepath].volume = volume;
				Nodes_[filepath].range_start = start;
				Nodes_[filepath].range_end = end;
				Nodes_[filepath].aspect_num = aspect;
				return;
			}
			var resumeNode = new ResumeNode();
			resumeNode.date = UnixEpochTime.now();
			resumeNode.vpos = vpos;
			resumeNode.volume = volume;
			resumeNode.range_start = start;
			resumeNode.range_end = end;
			resumeNode.aspect_num = aspect;
			Nodes_.Add(filepath, resumeNode);
		}


		/// <summary>
		/// For an existing entry, only the time is refreshed and the position and settings are
		/// kept. A new entry starts at vpos 0 with every other value at -1.
		/// </summary>
		public void AddFileRenew(string filepath)
		{

			if (Nodes_.ContainsKey(filepath))
			{
				Nodes_[filepath].date = UnixEpochTime.now();
				return;
			}
			var resumeNode = new ResumeNode();
			resumeNode.date = UnixEpochTime.now();
			resumeNode.vpos = 0;
			resumeNode.volume = -1;
			resumeNode.range_start = -1;
			resumeNode.range_end = -1;
			resumeNode.aspect_num = -1;
			Nodes_.Add(filepath, resumeNode);
		}


		public void DellFile(string filePath)
		{
			if (Nodes_.ContainsKey(filePath)) Nodes_.Remove(filePath);
		}


		public bool IsContainFile(string filepath)
		{
			return Nodes_.ContainsKey(filepath);
		}


		public int GetVpos(string filepath)
		{
			return Nodes_[filepath].vpos;
		}


		public int GetStartRange(string filepath)
		{
			return Nodes_[filepath].range_start;
		}


		public int GetEndRange(string filepath)
		{
			return Nodes_[filepath].range_end;
		}
		public int GetAspect(string filepath)
		{
			return Nodes_[filepath].aspect_num;
		}


		public double GetVolume(string filepath)
		{
			return Nodes_[filepath].volume;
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
		/// Rebuilds resume.xml from scratch, writing at most max entries (for a max of 1 or more),
		/// newest first. Older entries stay in Nodes but are left out of the file.
		/// </summary>
		public void WriteXml(string dir, int max)
		{
			XmlDocument doc = new XmlDocument();

			var root = doc.CreateElement(ROOT);
			var root2 = doc.AppendChild(root);

			if (Nodes_.Values.Count == 0)
			{
				FileEdit.WriteText(dir + SETTING_FILE, ToStringXml(doc));
				return;
			}
			//履歴は日付の新しい順にmax件まで保存
			var order = Nodes_.OrderByDescending(kvp => kvp.Value.date);
			int i = 0;


			foreach (KeyValuePair<string, ResumeNode> kvp in order)
			{
				XmlElement file = doc.CreateElement(FILE);
				file.InnerText = kvp.Key;
				file.SetAttribute(ATT_DATE, kvp.Value.date.ToString());
				file.SetAttribute(ATT_VPOS, kvp.Value.vpos.ToString());
				// Range and aspect values of 0 or less, and volumes below 0, are not written, so
				// they read back as -1 after reloading. For example, a range_start of 0 is omitted
				// and returns as -1.
				if (kvp.Value.range_start > 0) file.SetAttribute(ATT_START, kvp.Value.range_start.ToString());
				if (kvp.Value.range_end > 0) file.SetAttribute(ATT_END, kvp.Value.range_end.ToString());
				if (kvp.Value.aspect_num > 0) file.SetAttribute(ATT_ASPECT, kvp.Value.aspect_num.ToString());
				if (kvp.Value.volume >= 0) file.SetAttribute(ATT_VOLUME, kvp.Value.volume.ToString());
				root.AppendChild(file);
				if (++i >= max) break;
				if (i >= Nodes_.Count) break;
			}
			FileEdit.WriteText(dir + SETTING_FILE, ToStringXml(doc));

		}

		private void xmlAnalyze(XmlDocument b)
		{
			XmlNodeList XMLNodeList = b.GetElementsByTagName(FILE);

			if (XMLNodeList.Count == 0) return;
			//履歴からフォームに入力
			foreach (XmlNode xnd in XMLNodeList)
			{
				int vpos;
				int start;
				int end;
				int aspect;
				double volume;
				long date;
				bool is_vpos = false;

				// A vpos attribute is used as it is. Otherwise a sec attribute is multiplied by
				// 100, so sec="12" gives vpos 1200. With neither attribute the position is 0.
				if (int.TryParse(CommentTools.Get_NamedItem(xnd.Attributes.GetNamedItem(ATT_VPOS)), out vpos))
				{
					is_vpos = true;
				}
				else if (int.TryParse(CommentTools.Get_NamedItem(xnd.Attributes.GetNamedItem(ATT_LAST_SEC)), out vpos))
				{
					vpos *= 100;
				}
				else vpos = 0;

				if (!int.TryParse(CommentTools.Get_NamedItem(xnd.Attributes.GetNamedItem(ATT_ASPECT)), out aspect)) aspect = -1;
				if (!double.TryParse(CommentTools.Get_NamedItem(xnd.Attributes.GetNamedItem(ATT_VOLUME)), out volume)) volume = -1;
				// An entry without a readable date gets the load time, so it counts as just used.
				if (!long.TryParse(CommentTools.Get_NamedItem(xnd.Attributes.GetNamedItem(ATT_DATE)), out date)) date = UnixEpochTime.now();
				if (int.TryParse(CommentTools.Get_NamedItem(xnd.Attributes.GetNamedItem(ATT_START)), out start))
				{
					// start and end follow the position's scale. They are multiplied by 100 only
					// when no vpos attribute was read, so start="5" in an entry that has only sec
					// becomes 500.
					if (!is_vpos)
						start *= 100;
				}
				else start = -1;
				if (int.TryParse(CommentTools.Get_NamedItem(xnd.Attributes.GetNamedItem(ATT_END)), out end))
				{
					if (!is_vpos)
						end *= 100;
				}
				else end = -1;


				Nodes_.Add(xnd.InnerText, new ResumeNode
				{
					vpos = vpos,
					date = date,
					range_start = start,
					range_end = end,
					aspect_num = aspect,
					volume = volume,
				});
			}
		}

		/// <summary>
		/// Returns null when the file was just created or cannot be parsed, and the constructor
		/// then skips analysis. A read error while loading the file is not caught here.
		/// </summary>
		private static XmlDocument xmlRead(string dir)
		{
			if (!System.IO.File.Exists(dir + SETTING_FILE))
			{
				FileEdit.WriteText(dir + SETTING_FILE, "<root></root>", 0);
				return null;
			}
			string s = System.IO.File.ReadAllText(dir + SETTING_FILE);

			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(s);
				return doc;
			}
			catch
			{
				return null;
			}
		}
	}
}

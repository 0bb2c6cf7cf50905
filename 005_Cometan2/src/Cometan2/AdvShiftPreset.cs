/*
 * Loads named lists of advance shifts from an XML file when constructed, keeps them in the public
 * presets list, and rewrites the whole file from that list whenever a preset is added or deleted.
 * Each advs element holds a name attribute plus two comma-separated attributes, positions in 10 ms
 * units and integer shifts, paired by index. A missing file or one that fails to read or parse
 * leaves the list empty. SetPreset and AddPreset hand out and store the caller's list objects
 * themselves, so edits to them change the held presets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;

namespace Cometan2 {
	public struct AdvPreset {
		public string name;
		public List<AdvanceShift> advs;
		public void advsCopy(List<AdvanceShift> src) {
		}
	}
	public class AdvShiftPreset {
		private const string SECT_ROOT = "root";
		private const string SECT_ADVS = "advs";
		private const string PARAM_NAME = "n";
		private const string PARAM_POSITION = "v";
		private const string PARAM_SHIFT = "s";

		public List<AdvPreset> presets;
		private string presetPath = "";

		public AdvShiftPreset(string path) {
			presets = new List<AdvPreset>();
			this.presetPath = path;
			if(!File.Exists(presetPath))
				return;
			XmlDocument xDoc = new XmlDocument();
			try {
				string xml = File.ReadAllText(presetPath);
				xDoc.LoadXml(xml);
			}catch {
				return;
			}
			XmlNodeList xNodes = xDoc.GetElementsByTagName(SECT_ADVS);
			if(xNodes.Count == 0)
				return;
			foreach(XmlNode n in xNodes) {
				AdvPreset p = new AdvPreset();
				p.advs = new List<AdvanceShift>();
				// The n, v and s attributes are read from each advs element wherever it sits in
				// the document, not only under root.
				p.name = CommentTools.Get_NamedItem(n.Attributes.GetNamedItem(PARAM_NAME));
				string tmp = CommentTools.Get_NamedItem(n.Attributes.GetNamedItem(PARAM_POSITION));
				// If the attribute text is empty, Split yields one empty element, which TryParse
				// rejects, so the preset ends up with no shifts.
				string[] times = tmp.Split(',');
				tmp = CommentTools.Get_NamedItem(n.Attributes.GetNamedItem(PARAM_SHIFT));
				string[] shifts = tmp.Split(',');
				for(int i = 0; i < times.Length; i++) {
					AdvanceShift adv = new AdvanceShift();
					int num;
					// Entries whose position fails to parse are skipped, but shifts are still
					// matched by the original index, so the other pairs keep their alignment.
					if(int.TryParse(times[i], out num)) {
						// Positions are stored in hundredths of a second: "150" becomes 1500 ms.
						adv.Position = new TimeSpan(0, 0, 0, 0, num * 10);
						if(shifts.Length > i) {
							// A shift that fails to parse becomes 0, because TryParse sets its out
							// value to 0 on failure.
							int.TryParse(shifts[i], out num);
							adv.Shift = num;
						}
						p.advs.Add(adv);
					}
				}
				presets.Add(p);
			}
		}
		/// <summary>
		/// AddPreset does not check for duplicate names, so callers use this first.
		/// </summary>
		public bool SameName(string name) {
			List<string> tmp = presets.ConvertAll<string>(x => {
				return x.name;
			});
			return tmp.Contains(name);
		}

		public void AddPreset(string name, List<AdvanceShift> advs) {
			AdvPreset tmp = new AdvPreset() {
				name = name,
				advs = advs
			};
			presets.Add(tmp);
			FileEdit.WriteText(presetPath, outputXml());
		}
		public List<AdvanceShift> SetPreset(string name) {
			foreach(AdvPreset p in presets) {
				if(p.name == name) {
					return p.advs;
				}
			}
			return null;
		}
		/// <summary>
		/// Only the first preset with a matching name is removed, and the file is rewritten as
		/// AddPreset does.
		/// </summary>
		public void DelPreset(string name) {
			foreach(AdvPreset p in presets) {
				if(p.name == name) {
					// Returning straight after Remove keeps the foreach from moving on over a list
					// that has just changed.
					presets.Remove(p);
					FileEdit.WriteText(presetPath, outputXml());
					return;
				}
			}
		}

		private static XmlDocument createXml() {
			XmlDocument xDoc = new XmlDocument();
			XmlElement root = xDoc.CreateElement(SECT_ROOT);
			xDoc.AppendChild(root);
			return xDoc;
		}

		private string outputXml() {
			XmlDocument xDoc = createXml();
			foreach(AdvPreset p in presets) {
				XmlElement advs = xDoc.CreateElement(SECT_ADVS);
				advs.SetAttribute(PARAM_NAME, p.name);
				string pos = "",shifts = "";
				for(int i = 0; i < p.advs.Count ; i++) {
					var adv = p.advs[i];
					// Milliseconds are truncated to 10 ms units, so 1234 ms is written as 123 and
					// reads back as 1230 ms.
					pos += ((int)(adv.Position.TotalMilliseconds/10)).ToString();
					shifts += adv.Shift.ToString();
					if(i < p.advs.Count - 1){
						pos += ",";
						shifts += ",";
					}
				}
				advs.SetAttribute(PARAM_POSITION, pos);
				advs.SetAttribute(PARAM_SHIFT, shifts);
				xDoc.DocumentElement.AppendChild(advs);
			}
			return FileEdit.ToStringXml(xDoc);
		}
	}

}

/*
 * Turns comment XML held in current_xml into CommentData entries in cd, merges newly fetched XML
 * into it, writes it back to disk next to the video or into a save folder, and handles the telop,
 * message and media-click controls of the window. LoadComments detects the format and dispatches.
 * A chat layout is parsed directly. A base/c/d layout is either loaded directly or first rewritten
 * into chat XML and loaded again. A chatid/d layout goes through CommentTools.ConvertBiliToNico
 * and is loaded again. The methods share current_xml, cd, shareNG, shift_time, bookMarks and
 * advShifts. AutoSave encodes the server and comment id into the file name, and
 * GetCommentIdFromFileName reads them back.
 */
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using System.Windows.Controls;
using System.Collections.Concurrent;
using System.Windows.Markup;
using CommentPlugin;



namespace Cometan2 {
    public partial class MainWindow : Window, IComponentConnector {

        /// <summary>
        /// Appends to current_xml the chats from b that come after the last chat already held, and
        /// returns the merged XML. The anchor is matched by its date and no attributes. If either
        /// document has no chat elements, the other one is returned as it is.
        /// </summary>
        private string MergeComments(string b) {
            b = CommentTools.eraseCntrlChars(b);
            XmlDocument xmlDocument = new XmlDocument();
            try {
                // A parse failure leaves the document empty, so the chat count below is 0 and b is
                // returned in place of current_xml.
                xmlDocument.LoadXml(current_xml);
            }
            catch {
            }
            XmlNodeList xmlNodeLists = xmlDocument.GetElementsByTagName("chat");
            if (xmlNodeLists.Count == 0) {
                return b;
            }
            XmlDocument xmlDocument1 = new XmlDocument();
            try {
                xmlDocument1.LoadXml(b);
            }
            catch {
            }
            XmlNodeList xmlNodeLists1 = xmlDocument1.GetElementsByTagName("chat");
            if (xmlNodeLists1.Count == 0) {
                return current_xml;
            }
            XmlElement documentElement = xmlDocument.DocumentElement;
            // The last chat of the current document is the anchor. Its date and no pair is what is
            // searched for in b.
            XmlNode item = xmlNodeLists[xmlNodeLists.Count - 1];
            string str = CommentTools.Get_NamedItem(item.Attributes.GetNamedItem("date"));
            string str1 = CommentTools.Get_NamedItem(item.Attributes.GetNamedItem("no"));
            // Without a date there is nothing to anchor on, so b replaces the current XML
            // entirely.
            if (string.IsNullOrWhiteSpace(str)) {
                return b;
            }
            int num = xmlNodeLists1.Count - 1;
            // Scans b from the end for the anchor and stops one past it. Example: b's chats have
            // no 3, 4, 5, 6, 7 and the anchor is no 5 with the same date, found at index 2, so num
            // becomes 3. If no chat matches, the loop ends with num at -1.
            while (num >= 0) {
                if (str != CommentTools.Get_NamedItem(xmlNodeLists1[num].Attributes.GetNamedItem("date")) || !(str1 == CommentTools.Get_NamedItem(xmlNodeLists1[num].Attributes.GetNamedItem("no")))) {
                    num--;
                }
                else {
                    num++;
                    break;
                }
            }
            // The anchor was b's last chat, so b brings nothing new.
            if (num >= xmlNodeLists1.Count) {
                return current_xml;
            }
            // No match leaves num at -1. Clamping it to 0 appends every chat of b.
            num = (num < 0 ? 0 : num);
            for (int i = num; i < xmlNodeLists1.Count; i++) {
                // ImportNode is required because the nodes belong to the other XmlDocument, and
                // AppendChild rejects a node from a different document.
                XmlNode xmlNodes = xmlDocument.ImportNode(xmlNodeLists1[i], true);
                documentElement.AppendChild(xmlNodes);
            }
            return xmlDocument.OuterXml;
        }


        /// <summary>
        /// Writes current_xml, shift_time, advShifts and bookMarks to an .xml file named after the
        /// current source file. It does nothing unless auto-save is on, comments are loaded and the
        /// source file exists. The written path is kept in current_commPath.
        /// </summary>
        public void AutoSave() {
            if (!status.auto_Save) {
                return;
            }
            if (string.IsNullOrWhiteSpace(current_xml)) {
                return;
            }
            List<CommentData> commentData = cd;
            if (commentData == null) {
                return;
            }
            if (cd.Count < 1) {
                return;
            }
            // The output name is derived from the source file, so a missing source file stops the
            // save.
            if (!File.Exists(current_source)) {
                return;
            }
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(current_source);
            string str = "";
            // save_mode 0 saves beside the video. Any other value uses the configured save folder.
            if (status.save_mode == 0) {
                str = Path.GetDirectoryName(current_source);
            }
            else {
                str = status.save_Folder;
            }
            // The id typed into the com window takes precedence over current_id. With neither, the
            // file keeps the plain video name.
            string text = (com != null ? com.tb_id.Text : "");
            if (!string.IsNullOrEmpty(text) || !string.IsNullOrWhiteSpace(current_id)) {
                string str1 = (!string.IsNullOrEmpty(text) ? text : current_id);
                int num = current_server;
                // Example: source C:\v\movie.mp4 with save_mode 0, server 0 and id 123 gives
                // C:\v\movie_hima123.xml. Plugin servers use plugins[current_server - 1].fileTag
                // in place of hima, which matches the index-plus-one prefix
                // GetCommentIdFromFileName returns.
                if (num == 0) {
                    fileNameWithoutExtension = string.Concat(fileNameWithoutExtension, "_hima", str1);
                }
                else {
                    fileNameWithoutExtension = string.Format("{0}_{1}{2}", fileNameWithoutExtension, plugins[current_server - 1].fileTag, str1);
                }
            }
            // The directory and name are joined with a backslash, not Path.Combine. The shift,
            // advance shifts, bookmarks and saveShift flag are handed to FileEdit.WriteText
            // together with the XML.
            FileEdit.WriteText(str + "\\" + fileNameWithoutExtension + ".xml", current_xml, shift_time, advShifts, bookMarks, status.saveShift);
            current_commPath = str + "\\" + fileNameWithoutExtension + ".xml";
        }


        /// <summary>
        /// Parses current_xml into cd. When b is true it first reads the shift, mark and advs
        /// metadata. is_nico_convert marks XML this class has just generated, so control-character
        /// erasing is skipped. Some formats rewrite current_xml and call this method again.
        /// </summary>
        private void LoadComments(bool b, bool is_nico_convert = false) {
            if (string.IsNullOrEmpty(current_xml)) {
                return;
            }
            XmlDocument xmlDocument = new XmlDocument();
            if (!is_nico_convert) {
                // The erase rewrites current_xml itself, not only the copy that is parsed.
                current_xml = CommentTools.eraseCntrlChars(current_xml);
            }
            try {
                xmlDocument.LoadXml(current_xml);
            }
            catch {
                // Unparsable XML is ignored silently, and cd is left as it was.
                return;
            }
            if (b) {
                int num = 0;
                XmlNodeList xmlNodeLists = xmlDocument.GetElementsByTagName("shift");
                if (xmlNodeLists.Count > 0) {
                    int.TryParse(xmlNodeLists[0].InnerText, out num);
                }
                // shift_time is overwritten even when no shift element exists. In that case it
                // resets to 0, because a failed or skipped TryParse leaves num at 0.
                shift_time = num;
                if (com != null) {
                    com.tb_shift.Text = num.ToString();
                }
                XmlNodeList xmlNodeLists1 = xmlDocument.GetElementsByTagName("mark");
                if (xmlNodeLists1.Count > 0) {
                    bool flag = false;
                    // The first mark element holds comma-separated positions as its text, and the
                    // matching names as the comma-separated n attribute.
                    string[] strArrays = xmlNodeLists1[0].InnerText.Split(new char[] { ',' });
                    string str = CommentTools.Get_NamedItem(xmlNodeLists1[0].Attributes.GetNamedItem("n"));
                    string[] strArrays1 = str.Split(new char[] { ',' });
                    int num1 = 0;
                    while (num1 < strArrays.Length) {
                        if (int.TryParse(strArrays[num1], out int num2)) {
                            if (!flag) {
                                // bookMarks is replaced only once a position parses. A mark
                                // element with no valid numbers keeps the existing list.
                                flag = true; bookMarks = new List<BookMark>();
                            }
                            // Positions are in units of 10 ms. For example, 150 becomes 1.5
                            // seconds.
                            TimeSpan timeSpan = new TimeSpan(0, 0, 0, 0, num2 * 10);
                            string str1 = "";
                            if (strArrays1.Length > num1) {
                                // Names are URL-decoded and paired by index. A position without a
                                // name gets an empty name.
                                str1 = WebUtility.UrlDecode(strArrays1[num1]);
                            }
                            bookMarks.Add(new BookMark() { Position = timeSpan, name = str1 });
                        }
                        num1++;
                    }
                }
                XmlNodeList xmlNodeLists2 = xmlDocument.GetElementsByTagName("advs");
                if (xmlNodeLists2.Count > 0) {
                    // The advs element carries positions in attribute v and shift values in
                    // attribute s, both comma-separated and paired by index.
                    string str2 = CommentTools.Get_NamedItem(xmlNodeLists2[0].Attributes.GetNamedItem("v"));
                    string str3 = CommentTools.Get_NamedItem(xmlNodeLists2[0].Attributes.GetNamedItem("s"));
                    string[] strArrays2 = str2.Split(new char[] { ',' });
                    string[] strArrays3 = str3.Split(new char[] { ',' });
                    for (int i = 0; i < strArrays2.Length; i++) {
                        AdvanceShift advanceShift = new AdvanceShift();
                        if (int.TryParse(strArrays2[i], out int num3)) {
                            advanceShift.Position = new TimeSpan(0, 0, 0, 0, num3 * 10);
                            if (strArrays3.Length > i) {
                                // A failed parse of the shift sets num3 to 0, so a bad s entry
                                // gives shift 0. A missing s entry leaves Shift at its default.
                                int.TryParse(strArrays3[i], out num3);
                                advanceShift.Shift = num3;
                            }
                            // Entries are appended to advShifts, which is not cleared here.
                            advShifts.Add(advanceShift);
                        }
                    }
                }
            }
            // Format dispatch: chat elements first, then base elements, and last a document with
            // chatid.
            XmlNodeList xmlNodeLists3 = xmlDocument.GetElementsByTagName("chat");
            if (xmlNodeLists3.Count <= 0) {
                XmlNodeList xmlNodeLists4 = xmlDocument.GetElementsByTagName("base");
                if (xmlNodeLists4.Count <= 0) {
                    XmlNodeList xmlNodeLists5 = xmlDocument.GetElementsByTagName("chatid");
                    if (xmlNodeLists5.Count > 0) {
                        XmlNodeList xmlNodeLists6 = xmlDocument.GetElementsByTagName("d");
                        // The converted chat XML replaces current_xml and is loaded again with
                        // metadata reading on and the control-character erase skipped.
                        current_xml = CommentTools.ConvertBiliToNico(xmlNodeLists6);
                        LoadComments(true, true);
                    }
                }
                else {
                    XmlNodeList xmlNodeLists7 = xmlDocument.GetElementsByTagName("c");
                    // The single-base layout. With no c elements there is nothing to load.
                    if (xmlNodeLists4.Count == 1) {
                        if (xmlNodeLists7.Count <= 0) {
                            return;
                        }
                        // When down_mode is nonzero or metadata is being read, the comments go
                        // straight into cd. Otherwise the XML is first rewritten into chat form
                        // and reloaded.
                        if (status.down_mode != 0 || b) {
                            LoadCommentData(xmlDocument, xmlNodeLists4, xmlNodeLists7);
                        }
                        else {
                            ConvertToChatXml(xmlDocument, xmlNodeLists4, xmlNodeLists7);
                        }
                        return;
                    }
                    // More than one base uses the multi-base variants, which key users by p[6] as
                    // well as p[2].
                    if (xmlNodeLists4.Count <= 1 || xmlNodeLists7.Count <= 0) {
                        return;
                    }
                    if (status.down_mode != 0 || b) {
                        LoadMultiBaseCommentData(xmlDocument, xmlNodeLists4, xmlNodeLists7);
                    }
                    else {
                        ConvertMultiBaseToChatXml(xmlDocument, xmlNodeLists4, xmlNodeLists7);
                    }
                }
            }
            else {
                // shareNG holds per-user score totals only for the base layouts, so it is cleared
                // for chat XML.
                shareNG = null;
                // Chats are parsed in parallel, so they reach cd in arbitrary order. SortList
                // afterwards restores the order.
                Parallel.ForEach<XmlNode>(xmlNodeLists3.Cast<XmlNode>(), keySelectorAndElementSelector => {
                    CommentData commentDatum = new CommentData();
                    commentDatum.comment = WebUtility.HtmlDecode(keySelectorAndElementSelector.InnerText);
                    string str = CommentTools.Get_NamedItem(keySelectorAndElementSelector.Attributes.GetNamedItem("p"));
                    // A chat without p is the plug-ins' layout (vpos, date, mail, user_id, ...).
                    if (str == "") { AddCommentLIst(keySelectorAndElementSelector); return; }
                    // The p fields by index are 0 vpos, 1 date, 2 id, 3 score, 4 command/mail and
                    // 5 no. The numeric fields are decoded with NToInt using 36.
                    string[] strArrays = CommentTools.ConvertP(str);
                    commentDatum.id = strArrays[2];
                    commentDatum.vpos2 = CommentTools.NToInt(strArrays[0], 36);
                    commentDatum.date = UnixEpochTime.FromUnixTime(CommentTools.NToInt(strArrays[1], 36));
                    commentDatum.score = CommentTools.NToInt(strArrays[3], 36);
                    // ng starts out equal to the score.
                    commentDatum.ng = commentDatum.score;
                    commentDatum.command = strArrays[4];
                    CommentTools.ConvertMail(commentDatum, strArrays[4]);
                    commentDatum.no = CommentTools.NToInt(strArrays[5], 36);
                    commentDatum.enter = CountLineBreaks(commentDatum.comment);
                    // List<T> is not thread-safe, so adds from the parallel workers are serialized
                    // on cd.
                    lock (cd) {
                        cd.Add(commentDatum);
                    }
                });
                xmlDocument = null;
                xmlNodeLists3 = null;
                // This sort by vpos2, date and no gives a deterministic order after the parallel
                // load.
                SortList();
            }
        }


        /// <summary>
        /// Rewrites a single-base layout into packet/chat XML in current_xml, then reloads it. The
        /// chats carry user_id, score, vpos, date, no and mail attributes and no p attribute, so
        /// the chat branch of LoadComments routes them to AddCommentLIst.
        /// </summary>
        private void ConvertToChatXml(XmlDocument a, XmlNodeList llist, XmlNodeList list) {
            XmlNodeList xmlNodeLists = a.GetElementsByTagName("d");

            XmlDocument xmlDocument = new XmlDocument();
            XmlElement xmlElement = xmlDocument.CreateElement("packet");
            xmlDocument.AppendChild(xmlElement);

            // Maps p[2] of each d element to its p[1]. This is later written out as the chat's
            // user_id.
            Dictionary<string, string> shareUID = new Dictionary<string, string>();
            if (xmlNodeLists.Count > 0) {
                Parallel.ForEach<XmlNode>(xmlNodeLists.Cast<XmlNode>(), item => {
                    string[] strArrays = CommentTools.ConvertP(CommentTools.Get_NamedItem(item.Attributes.GetNamedItem("p")));
                    lock (shareUID) {
                        shareUID.Add(strArrays[2], strArrays[1]);
                    }
                });
            }
            xmlNodeLists = null;
            long num = 0L;
            // The d attribute of the first base is the reference value that each comment's date
            // offset is subtracted from.
            string str = CommentTools.Get_NamedItem(llist[0].Attributes.GetNamedItem("d"));
            num = CommentTools.NToInt(str, 36);
            foreach (XmlElement xmlElement1 in list) {
                XmlElement xmlElement2 = xmlDocument.CreateElement("chat");
                xmlElement2.InnerText = xmlElement1.InnerText;
                // Comments with blank text are dropped.
                if (string.IsNullOrWhiteSpace(xmlElement2.InnerText)) {
                    continue;
                }
                string str1 = CommentTools.Get_NamedItem(xmlElement1.Attributes.GetNamedItem("p"));
                string[] strArrays1 = CommentTools.ConvertP(str1);
                if (shareUID.ContainsKey(strArrays1[2])) {
                    xmlElement2.SetAttribute("user_id", shareUID[strArrays1[2]]);
                    int num1 = CommentTools.NToInt(strArrays1[3], 36);
                    // The score is written only for comments whose user is known, scaled by
                    // NGConvertRate. For example, rate 2 and raw score 3 give 6.
                    xmlElement2.SetAttribute("score", string.Format("{0}", status.NGConvertRate * num1));
                }
                int vpos;
                try {
                    vpos = CommentTools.NToInt(strArrays1[0], 36);
                }
                catch {
                    // An unreadable vpos becomes 0 rather than dropping the comment.
                    vpos = 0;
                }
                xmlElement2.SetAttribute("vpos", string.Format("{0}", vpos));
                int num2 = 0;
                try {
                    num2 = CommentTools.NToInt(strArrays1[1], 36);
                }
                catch {
                }
                // Example: base d decodes to 1000 and the comment's p[1] decodes to 40, so date is
                // 960. An unreadable p[1] leaves the offset at 0, so date equals the base value.
                xmlElement2.SetAttribute("date", string.Format("{0}", num - num2));
                int num3 = 0;
                try {
                    num3 = CommentTools.NToInt(strArrays1[5], 36);
                }
                catch {
                }
                xmlElement2.SetAttribute("no", string.Format("{0}", num3));
                // Apostrophes are stripped from the command before it is stored as mail.
                string str2 = strArrays1[4].Replace("'", "");
                xmlElement2.SetAttribute("mail", str2);
                xmlElement.AppendChild(xmlElement2);
            }
            current_xml = xmlDocument.OuterXml;
            shareUID.Clear();
            a = null;
            xmlDocument = null;
            list = null;
            // b is false so the shift, mark and advs metadata are not read again. true skips the
            // control-character erase on this generated XML.
            LoadComments(false, true);
        }

        /// <summary>
        /// Same conversion as ConvertToChatXml for documents with several base elements. User
        /// lookup is keyed by p[6] concatenated with p[2], so equal ids under different bases stay
        /// apart.
        /// </summary>
        private void ConvertMultiBaseToChatXml(XmlDocument a, XmlNodeList llist, XmlNodeList list) {
            XmlNodeList xmlNodeLists = a.GetElementsByTagName("d");

            XmlDocument xmlDocument = new XmlDocument();
            XmlElement xmlElement = xmlDocument.CreateElement("packet");
            xmlDocument.AppendChild(xmlElement);

            Dictionary<string, string> shareUID = new Dictionary<string, string>();
            if (xmlNodeLists.Count > 0) {
                Parallel.ForEach<XmlNode>(xmlNodeLists.Cast<XmlNode>(), item => {
                    string[] strArrays = CommentTools.ConvertP(CommentTools.Get_NamedItem(item.Attributes.GetNamedItem("p")));
                    lock (shareUID) {
                        // Example: p[6] "a" and p[2] "3" give the key "a3".
                        shareUID.Add(strArrays[6] + strArrays[2], strArrays[1]);
                    }
                });
            }
            xmlNodeLists = null;
            long num = 0L;
            // Only the first base's d is used as the date reference for every comment.
            string str = CommentTools.Get_NamedItem(llist[0].Attributes.GetNamedItem("d"));
            num = CommentTools.NToInt(str, 36);
            foreach (XmlElement xmlElement1 in list) {
                XmlElement xmlElement2 = xmlDocument.CreateElement("chat");
                xmlElement2.InnerText = xmlElement1.InnerText;
                if (string.IsNullOrWhiteSpace(xmlElement2.InnerText)) {
                    continue;
                }
                string str1 = CommentTools.Get_NamedItem(xmlElement1.Attributes.GetNamedItem("p"));
                string[] strArrays1 = CommentTools.ConvertP(str1);
                if (shareUID.ContainsKey(strArrays1[6] + strArrays1[2])) {
                    xmlElement2.SetAttribute("user_id", shareUID[strArrays1[6] + strArrays1[2]]);
                    int num1 = CommentTools.NToInt(strArrays1[3], 36);
                    xmlElement2.SetAttribute("score", string.Format("{0}", status.NGConvertRate * num1));
                }
                int vpos;
                try {
                    vpos = CommentTools.NToInt(strArrays1[0], 36);
                }
                catch {
                    vpos = 0;
                }
                xmlElement2.SetAttribute("vpos", string.Format("{0}", vpos));
                int num2 = 0;
                try {
                    num2 = CommentTools.NToInt(strArrays1[1], 36);
                }
                catch {
                }
                xmlElement2.SetAttribute("date", string.Format("{0}", num - num2));
                int num3 = 0;
                try {
                    num3 = CommentTools.NToInt(strArrays1[5], 36);
                }
                catch {
                }
                xmlElement2.SetAttribute("no", string.Format("{0}", num3));
                string str2 = strArrays1[4].Replace("'", "");
                xmlElement2.SetAttribute("mail", str2);
                xmlElement.AppendChild(xmlElement2);
            }
            current_xml = xmlDocument.OuterXml;
            shareUID.Clear();
            a = null;
            xmlDocument = null;
            list = null;
            LoadComments(false, true);
        }


        /// <summary>
        /// Creates an attribute owned by doc with the given value. It is not attached to any
        /// element.
        /// </summary>
        private static XmlAttribute CreateXmlAttribute(XmlDocument doc, string name, string value) {
            XmlAttribute xmlAttribute = doc.CreateAttribute(name);
            xmlAttribute.Value = value;
            return xmlAttribute;
        }
        /// <summary>
        /// Loads a single-base layout directly into cd without rewriting current_xml. It also
        /// builds shareNG, the per-user sum of positive scores, and publishes it when done.
        /// </summary>
        private void LoadCommentData(XmlDocument a, XmlNodeList llist, XmlNodeList list) {
            XmlNodeList xmlNodeLists = a.GetElementsByTagName("d");

            Dictionary<string, string> shareUID = new Dictionary<string, string>();
            Dictionary<string, int> shareNG = new Dictionary<string, int>();
            int total = xmlNodeLists.Count;
            int count = 0;
            if (total > count) {
                // Builds the p[2] to p[1] user map from the d elements in parallel, with adds
                // serialized by the lock.
                Parallel.ForEach<XmlNode>(xmlNodeLists.Cast<XmlNode>(), item => {
                    string[] strArrays = CommentTools.ConvertP(CommentTools.Get_NamedItem(item.Attributes.GetNamedItem("p")));
                    lock (shareUID) {
                        shareUID.Add(strArrays[2], strArrays[1]);
                    }
                });
            }

            xmlNodeLists = null;
            long num = 0L;
            string str = CommentTools.Get_NamedItem(llist[0].Attributes.GetNamedItem("d"));
            num = CommentTools.NToInt(str, 36);
            foreach (XmlElement xmlElement in list) {
                string str1;
                try {
                    // The comment text is HTML-decoded. A decode failure turns it into an empty
                    // string, and the comment is then skipped as blank.
                    str1 = WebUtility.HtmlDecode(xmlElement.InnerText);
                }
                catch {
                    str1 = "";
                }
                if (string.IsNullOrWhiteSpace(str1)) {
                    continue;
                }
                CommentData commentDatum = new CommentData();
                {
                    commentDatum.comment = str1;
                    string str2 = CommentTools.Get_NamedItem(xmlElement.Attributes.GetNamedItem("p"));
                    string[] strArrays = CommentTools.ConvertP(str2);
                    // Only comments whose p[2] is in the map get an id, and only positive scores
                    // are recorded.
                    if (shareUID.ContainsKey(strArrays[2])) {
                        commentDatum.id = shareUID[strArrays[2]];
                        int num1 = CommentTools.NToInt(strArrays[3], 36);
                        if (num1 > 0) {
                            commentDatum.score = num1;
                            commentDatum.ng = num1;
                            if (shareNG.ContainsKey(commentDatum.id)) {
                                // Example: user u1 with comments scored 3 and 5 ends with a total
                                // of 8.
                                shareNG[commentDatum.id] += num1;
                            }
                            else {
                                shareNG.Add(commentDatum.id, num1);
                            }
                        }
                    }
                    try {
                        int num2 = CommentTools.NToInt(strArrays[0], 36);
                        // A comment whose vpos cannot be decoded is dropped entirely.
                        commentDatum.time = CommentTools.ConvertVpos2(num2);
                    }
                    catch {
                        continue;
                    }
                    int num3 = 0;
                    try {
                        num3 = CommentTools.NToInt(strArrays[1], 36);
                        // The date is the base reference minus the offset in p[1], read as Unix
                        // time. A failure drops the comment.
                        commentDatum.date = UnixEpochTime.FromUnixTime(num - num3);
                    }
                    catch {
                        continue;
                    }
                    string str3 = strArrays[4].Replace("'", "");
                    commentDatum.command = str3;
                    CommentTools.ConvertMail(commentDatum, str3);
                    int num4 = 0;
                    try {
                        // An unreadable no leaves the default value instead of dropping the
                        // comment.
                        num4 = CommentTools.NToInt(strArrays[5], 36);
                        commentDatum.no = num4;
                    }
                    catch {
                    }
                    commentDatum.enter = CountLineBreaks(commentDatum.comment);
                    // This loop runs sequentially, so cd is added to without a lock here.
                    cd.Add(commentDatum);
                }
            }
            // The field is replaced only after every comment is processed, so it never sees a
            // half-built table.
            this.shareNG = shareNG;
            shareUID.Clear();
            a = null;
            list = null;
            SortList();
        }

        /// <summary>
        /// Multi-base counterpart of LoadCommentData. The only difference is the p[6] plus p[2]
        /// user key, and the date reference still comes from the first base.
        /// </summary>
        private void LoadMultiBaseCommentData(XmlDocument a, XmlNodeList llist, XmlNodeList list) {
            XmlNodeList xmlNodeLists = a.GetElementsByTagName("d");

            Dictionary<string, string> shareUID = new Dictionary<string, string>();
            Dictionary<string, int> shareNG = new Dictionary<string, int>();

            int total = xmlNodeLists.Count;
            int count = 0;
            if (total > count) {
                Parallel.ForEach<XmlNode>(xmlNodeLists.Cast<XmlNode>(), item => {
                    string[] strArrays = CommentTools.ConvertP(CommentTools.Get_NamedItem(item.Attributes.GetNamedItem("p")));
                    lock (shareUID) {
                        shareUID.Add(strArrays[6] + strArrays[2], strArrays[1]);
                    }
                });
            }

            xmlNodeLists = null;

            long num = 0L;
            string str = CommentTools.Get_NamedItem(llist[0].Attributes.GetNamedItem("d"));
            num = CommentTools.NToInt(str, 36);
            foreach (XmlElement xmlElement in list) {
                string str1;
                try {
                    str1 = WebUtility.HtmlDecode(xmlElement.InnerText);
                }
                catch {
                    str1 = "";
                }
                if (string.IsNullOrWhiteSpace(str1)) {
                    continue;
                }
                CommentData commentDatum = new CommentData();
                {
                    commentDatum.comment = str1;
                    string str2 = CommentTools.Get_NamedItem(xmlElement.Attributes.GetNamedItem("p"));
                    string[] strArrays = CommentTools.ConvertP(str2);
                    // The combined key keeps users with the same p[2] under different bases apart.
                    if (shareUID.ContainsKey(strArrays[6] + strArrays[2])) {
                        commentDatum.id = shareUID[strArrays[6] + strArrays[2]];
                        int num1 = CommentTools.NToInt(strArrays[3], 36);
                        if (num1 > 0) {
                            commentDatum.score = num1;
                            commentDatum.ng = num1;
                            if (shareNG.ContainsKey(commentDatum.id)) {
                                shareNG[commentDatum.id] += num1;
                            }
                            else {
                                shareNG.Add(commentDatum.id, num1);
                            }
                        }
                    }
                    try {
                        int num2 = CommentTools.NToInt(strArrays[0], 36);
                        commentDatum.time = CommentTools.ConvertVpos2(num2);
                    }
                    catch {
                        continue;
                    }
                    int num3 = 0;
                    try {
                        num3 = CommentTools.NToInt(strArrays[1], 36);
                        commentDatum.date = UnixEpochTime.FromUnixTime(num - num3);
                    }
                    catch {
                        continue;
                    }
                    string str3 = strArrays[4].Replace("'", "");
                    commentDatum.command = str3;
                    CommentTools.ConvertMail(commentDatum, str3);
                    int num4 = 0;
                    try {
                        num4 = CommentTools.NToInt(strArrays[5], 36);
                        commentDatum.no = num4;
                    }
                    catch {
                    }
                    commentDatum.enter = CountLineBreaks(commentDatum.comment);
                    cd.Add(commentDatum);
                }
            }
            // Publishes the finished per-user totals.
            this.shareNG = shareNG;
            shareUID.Clear();
            a = null;
            list = null;

            SortList();
        }

        /// <summary>
        /// Orders cd by vpos2, then date, then no. Comments equal on all three may end up in any
        /// order, because List.Sort is not stable.
        /// </summary>
        public void SortList() {
            this.cd.Sort((CommentData a, CommentData n) => {
                if (a.vpos2 != n.vpos2) {
                    return a.vpos2.CompareTo(n.vpos2);
                }
                if (a.date != n.date) {
                    return a.date.CompareTo(n.date);
                }
                return a.no.CompareTo(n.no);
            });
        }

        /// <summary>
        /// Orders bookmarks by position. Equal positions keep no guaranteed order.
        /// </summary>
        public void SortBookMark() {
            bookMarks.Sort((BookMark a, BookMark b) => {
                return a.Position.CompareTo(b.Position);
            });
        }

        /// <summary>
        /// Orders advance shifts by position so they can be read in playback order.
        /// </summary>
        public void SortAdvShift() {
            advShifts.Sort((AdvanceShift a, AdvanceShift b) => {
                return a.Position.CompareTo(b.Position);
            });
        }

        /// <summary>
        /// Counts '\n' characters in b, stopping once the count passes 10, so the result is at most
        /// 11. Example: "a\nb\nc" gives 2. '\r' is not counted.
        /// </summary>
        private byte CountLineBreaks(string b) {
            byte num = 0;
            string str = b;
            for (int i = 0; i < str.Length; i++) {
                char chr = str[i];
                if (chr != '\n') {
                    continue;
                }
                num = (byte)(num + 1);
                if (num > 10) {
                    break;
                }
            }
            return num;
        }

        /// <summary>
        /// Recovers the server-and-id string from a file name written by AutoSave. The first
        /// character is the server index: 0 for the built-in _hima tag, i + 1 for plugins[i]. It
        /// returns an empty string when nothing matches or the name is shorter than 5 characters.
        /// </summary>
        private string GetCommentIdFromFileName(string b) {
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(b);
            b = fileNameWithoutExtension;
            string str = "";
            if (b.Length >= 5) {
                Match match = Regex.Match(b, "_hima[0-9]+");
                if (match.Success) {
                    // Substring(5) drops "_hima". For example, movie_hima123 gives "0123".
                    string str1 = match.Value.Substring(5);
                    return string.Concat("0", str1);
                }
                if (plugins != null) {
                    // Plugin tags are tried in array order, and the first match wins.
                    for (int i = 0; i < plugins.Length; i++) {
                        string fileTag = plugins[i].fileTag;
                        match = Regex.Match(b, "_" + fileTag + "[0-9]+");
                        if (match.Success) {
                            // Example: with plugins[0].fileTag "xx", movie_xx456 gives "1456".
                            return string.Concat((i + 1).ToString(), match.Value.Substring(fileTag.Length + 1));
                        }
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// The five TelopMode handlers set the telop mode and rebuild the comment canvas only when
        /// the mode actually changes.
        /// </summary>
        private void TelopMode0_Click(object b, RoutedEventArgs e) {
            if (status.telop_mode == 0) {
                return;
            }
            status.telop_mode = 0;
            SetupCommentCanvas();
        }

        private void TelopMode1_Click(object b, RoutedEventArgs e) {
            if (status.telop_mode == 1) {
                return;
            }
            status.telop_mode = 1;
            SetupCommentCanvas();
        }

        private void TelopMode4_Click(object b, RoutedEventArgs e) {
            if (status.telop_mode == 4) {
                return;
            }
            status.telop_mode = 4;
            SetupCommentCanvas();
        }

        private void TelopMode2_Click(object b, RoutedEventArgs e) {
            if (status.telop_mode == 2) {
                return;
            }
            status.telop_mode = 2;
            SetupCommentCanvas();
        }

        private void TelopMode3_Click(object b, RoutedEventArgs e) {
            if (status.telop_mode == 3) {
                return;
            }
            status.telop_mode = 3;
            SetupCommentCanvas();
        }

        /// <summary>
        /// Flips the telop display. Turning it off clears the canvas at once. The button glyph and
        /// a short status message reflect the new state.
        /// </summary>
        private void ToggleTelop() {
            if (status.IsBullet) {
                activeCanvas.Children.Clear();
                btn_comment.Content = "\ue006";
                this.ShowMessage("Telop Off", false);
            }
            else {
                btn_comment.Content = "N";
                ShowMessage("Telop On", false);
            }
            // The flag is flipped last, after the branches above have read the old state.
            status.IsBullet = !status.IsBullet;
        }

        /// <summary>
        /// Shows b in the status label for one timer period. It does nothing when the label or the
        /// canvas is missing. is_Webdings chooses the symbol font instead of Meiryo.
        /// </summary>
        private void ShowMessage(string b, bool is_Webdings) {
            System.Windows.Controls.Label label = activeStatusLabel;
            if (label != null) {
                if (activeCanvas == null) {
                    return;
                }
                System.Windows.Threading.DispatcherTimer dispatcherTimer = timer_message;
                // The timer is stopped before it is started again, so a new message restarts the
                // countdown.
                if (dispatcherTimer != null)
                    dispatcherTimer.Stop();
                if (is_Webdings) {
                    activeStatusLabel.FontFamily = new System.Windows.Media.FontFamily("Webdings");
                }
                else {
                    activeStatusLabel.FontFamily = new System.Windows.Media.FontFamily("Meiryo");
                }
                activeStatusLabel.Visibility = Visibility.Visible;
                activeStatusLabel.Content = b;
                timer_message.Start();
            }
        }

        /// <summary>
        /// Hides the status label and stops the timer, so each message is shown for a single tick.
        /// </summary>
        private void MessageTimer_Tick(object b, EventArgs e) {
            DispatcherTimer dispatcherTimer = timer_message;
            if (dispatcherTimer != null)
                dispatcherTimer.Stop();
            if (activeStatusLabel != null)
                activeStatusLabel.Visibility = Visibility.Collapsed;
        }

        private void MinimizeWindow() {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Visible becomes Collapsed. Both Hidden and Collapsed become Visible.
        /// </summary>
        public static Visibility ChangeVisble(Visibility current) {
            if (current == Visibility.Visible) {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        private static Visibility ToVisibility(bool b) {
            if (b) {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Preview events tunnel before the bubbling MouseLeftButtonDown. So the window position
        /// recorded here is the one from before any drag, and Media_MouseLeftButtonDown compares
        /// against it.
        /// </summary>
        private void Media_PreviewMouseLeftButtonDown(object b, System.Windows.Input.MouseButtonEventArgs e) {
            pressWindowPos = new System.Windows.Point(Left, Top);
            IsMediaPressed = true;
            pressMousePos = e.GetPosition((System.Windows.IInputElement)grid_media);
        }


        /// <summary>
        /// Runs only while the side panel is shown. Hiding the sort box and the grid and focusing
        /// the window pulls keyboard focus away from them, and then they are shown again.
        /// </summary>
        private void RefreshSortList() {
            DockPanel dockPanel = dockPanel_side;
            Visibility visibility = (dockPanel != null ? dockPanel.Visibility : Visibility.Collapsed);
            if (visibility != Visibility.Visible) {
                return;
            }
            dataGrid.UnselectAllCells();
            tb_sortList.Focusable = false;
            tb_sortList.Visibility = Visibility.Collapsed;
            dataGrid.Visibility = Visibility.Collapsed;
            mainWindow.Focus();
            tb_sortList.UpdateLayout();
            dataGrid.UpdateLayout();
            tb_sortList.Focusable = true;
            tb_sortList.Visibility = Visibility.Visible;
            dataGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Treats a left press on the media as a drag unless full screen or a comment drag is
        /// active. If the window ends up where it was, the press counts as a click: it toggles the
        /// chosen control bar, resumes playback and restarts the cursor-hide timer.
        /// </summary>
        private void Media_MouseLeftButtonDown(object b, System.Windows.Input.MouseButtonEventArgs e) {
            RefreshSortList();
            if (!IsFullScreen && !IsCommentDrag) {
                // DragMove returns only after the button is released, so the position check below
                // sees where the drag ended.
                DragMove();
            }
            // In full screen or maximized, the press marks a gesture instead.
            if (IsFullScreen || WindowState == WindowState.Maximized) {
                IsGesture = true;
            }
            // An unchanged window position means no drag happened. In full screen DragMove is
            // skipped, so this holds unless something else moved the window.
            if (pressWindowPos == new System.Windows.Point(Left, Top)) {
                if (status.ViewChange == 1) {
                    // ViewChange 1 enables toggling. ViewControl picks the control border or one
                    // of two seek bars, and 3 toggles nothing.
                    switch (status.ViewControl) {
                        case 0:
                        border_Ctrl.Visibility = ChangeVisble(border_Ctrl.Visibility);
                        break;
                        case 1:
                        stack_seekbar3.Visibility = ChangeVisble(stack_seekbar3.Visibility);
                        break;
                        case 2:
                        stack_seekbar2.Visibility = ChangeVisble(stack_seekbar2.Visibility);
                        break;
                        case 3:
                        break;
                        default:
                        break;
                    }
                }
                if (status.IsPause) {
                    PlayMedia();
                }
                // Restarting hodeTi after restoring the cursor gives the full delay again before
                // it is hidden.
                hodeTi.Stop();
                System.Windows.Input.Mouse.OverrideCursor = mouseCursor;
                hodeTi.Start();
            }
        }
    }


}

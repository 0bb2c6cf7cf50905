/*
 * Writes and reads the program's data files in fresh temporary folders and checks what comes back:
 * settings with a protected password, the resume list with legacy seconds entries and its size
 * limit, playlists and the last-list record, NG word, command and ID lists, shift presets, and
 * comment files carrying shift, advanced shifts and bookmarks. Each test builds its own folder, so
 * no two tests share a file. A few small helpers are checked as well: the next-version file name,
 * reading digits in a given base, and swapping episode marks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Cometan2;
using Xunit;

namespace Tests
{
    /// <summary>The program's files (settings, resume, playlists, NG lists, presets, comment files)
    /// through FileEdit and the classes the program calls.</summary>
    public class ModelTests
    {
        /// <summary>
        /// Returns a new unique folder under the temp path, ending in a separator because callers
        /// append file names by plain concatenation.
        /// </summary>
        static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cometan2-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void SettingsRoundTripKeepsValuesAndTheProtectedPassword()
        {
            string cfg = NewDir() + "Cometan21.0.cfg";
            var st = new SaveStatus();
            st.IsManyBoot = true;
            st.telop_size = 12;
            st.comm_cols[0] = 6;
            // The account's bytes come from Protect, and the next line checks that they are not
            // simply the UTF-8 text of the password.
            st.pluginsAccount.Add("nico", new KeyValuePair<string, byte[]>("me", SaveStatus.Protect("pässword")));
            Assert.NotEqual("pässword", System.Text.Encoding.UTF8.GetString(st.pluginsAccount["nico"].Value));
            FileEdit.WriteStatus(cfg, st);

            // As MainWindow loads it: a fresh status takes a copy of the file's.
            var status = new SaveStatus();
            // ReadStatus builds a status from the file, and Copy moves its values into the fresh
            // object.
            status.Copy(FileEdit.ReadStatus(cfg));
            Assert.Equal(12, status.telop_size);
            Assert.Equal(6, status.comm_cols[0]);
            Assert.Equal("me", status.pluginsAccount["nico"].Key);
            Assert.Equal("pässword", SaveStatus.Unprotect(status.pluginsAccount["nico"].Value));
            // The copy owns its arrays and dictionaries, as OptionWindow's edits rely on.
            status.comm_cols[0] = 0;
            // Changing the copy must leave the written status st as it was.
            status.pluginAdd.Add("x", true);
            Assert.Equal(6, st.comm_cols[0]);
            Assert.Empty(st.pluginAdd);

            // As App reads it: only IsManyBoot.
            var app = new SaveStatus();
            // CopyIsManyBoot takes just that flag; telop_size keeps the default of a new
            // SaveStatus.
            app.CopyIsManyBoot(FileEdit.ReadStatus(cfg));
            Assert.True(app.IsManyBoot);
            Assert.Equal(new SaveStatus().telop_size, app.telop_size);
        }

        [Fact]
        public void MissingOrBrokenSettingsFileGivesDefaults()
        {
            string dir = NewDir();
            File.WriteAllText(dir + "broken.cfg", "not a settings file");
            // A missing file and a file that is not a settings file must give the same defaults:
            // seven columns in order 0 to 6, no nico captcha entry, no accounts and IsManyBoot
            // false.
            foreach (SaveStatus st in new[] { FileEdit.ReadStatus(dir + "missing.cfg"), FileEdit.ReadStatus(dir + "broken.cfg") })
            {
                Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6 }, st.comm_cols);
                Assert.Equal(7, st.comm_visible.Length);
                Assert.Equal(7, st.comm_width.Length);
                Assert.False(st.pluginCapcha.ContainsKey("nico"));
                Assert.Empty(st.pluginsAccount);
                Assert.False(st.IsManyBoot);
            }
        }

        [Fact]
        public void ResumeReadsLegacySecondsListsNewestFirstAndTrimsToResumeMax()
        {
            string dir = NewDir();
            // The first entry uses the legacy sec and start attributes in seconds, and its date 0
            // makes it older than every other entry.
            string xml = "<root><file sec=\"12\" start=\"3\" date=\"0\">old.mp4</file>";
            // Adds 101 entries, f0 to f100, with dates 1 to 101 and vpos equal to the index, so
            // f100 is the newest.
            for (int i = 0; i <= 100; i++)
                xml += "<file date=\"" + (i + 1) + "\" vpos=\"" + i + "\" volume=\"0.5\">f" + i + ".mp4</file>";
            File.WriteAllText(dir + "resume.xml", xml + "</root>");

            var resume = new Resume(dir);
            // Legacy seconds are scaled to hundredths: sec 12 gives vpos 1200 and start 3 gives
            // 300; with no end value the end range is -1.
            Assert.Equal(1200, resume.GetVpos("old.mp4"));
            Assert.Equal(300, resume.GetStartRange("old.mp4"));
            Assert.Equal(-1, resume.GetEndRange("old.mp4"));
            Assert.Equal(0.5, resume.GetVolume("f3.mp4"));
            // 500 is read back as the vpos and 2 as the aspect; no volume is given, so the volume
            // reads back as -1.
            resume.AddFile("new.mp4", 500, -1, -1, 2);
            // History is ordered by date, newest first: the file just added, then f100 with date
            // 101.
            Assert.Equal(new[] { "new.mp4", "f100.mp4" }, resume.GetHistory(2));
            // With 103 entries in all, writing with ResumeMax.nums(0) keeps 100 and drops the
            // oldest, among them old.mp4 (date 0) and f0 (date 1).
            resume.WriteXml(dir, ResumeMax.nums(0));

            var again = new Resume(dir);
            Assert.Equal(100, again.Nodes.Count);
            Assert.False(again.IsContainFile("old.mp4"));
            Assert.False(again.IsContainFile("f0.mp4"));
            Assert.Equal(500, again.GetVpos("new.mp4"));
            Assert.Equal(2, again.GetAspect("new.mp4"));
            Assert.Equal(-1, again.GetVolume("new.mp4"));
            Assert.Equal(1000, ResumeMax.nums(7));
        }

        [Fact]
        public void MissingResumeFileIsCreatedEmpty()
        {
            string dir = NewDir();
            // A Resume on a folder without resume.xml starts with no nodes and writes an empty
            // root element to disk.
            Assert.Empty(new Resume(dir).Nodes);
            Assert.Equal("<root></root>", File.ReadAllText(dir + "resume.xml"));
        }

        [Fact]
        public void PlaylistIndexAndPlaylistFileRoundTrip()
        {
            string dir = NewDir();
            var ctrl = new PlayListController(dir);
            // LoadFolders on a new folder creates the playlist subfolder and lists it, and with no
            // recorded list LoadLastList is empty.
            Assert.Equal(new[] { dir + "playlist" }, ctrl.LoadFolders(dir));
            Assert.True(Directory.Exists(dir + "playlist"));
            Assert.Empty(ctrl.LoadLastList(dir));

            // As PlayListWindow saves a list and MainWindow records it at exit.
            var pl = new PlayList();
            pl.List.Add(new PlayInfo("/movies/a.mp4"));
            // b.mp4 is saved with use set to false, which decides what LoadLastList returns
            // further down.
            pl.List.Add(new PlayInfo("/movies/b.mp4") { use = false });
            string file = dir + "playlist/list.xml";
            // ToStringXml gives the text with the UTF-8 declaration that the last assertion
            // checks, and WriteText stores that text unchanged.
            FileEdit.WriteText(file, PlayListController.ToStringXml(PlayListController.PlayListToXml(pl)), 0, null, null, false);
            ctrl.last_Xml = file;
            // ReLastXml records which list file was last open, so that a later controller restores
            // last_Xml from it.
            ctrl.ReLastXml(dir, ctrl.last_Xml);

            var next = new PlayListController(dir);
            Assert.Equal(new[] { dir + "playlist" }, next.LoadFolders(dir));
            // LoadLastList returns only entries whose use is set, so b.mp4 is left out, while
            // ListNames with true returns both.
            Assert.Equal(new[] { "/movies/a.mp4" }, next.LoadLastList(dir));
            Assert.Equal(file, next.last_Xml);
            Assert.Equal(new[] { "/movies/a.mp4", "/movies/b.mp4" }, PlayListController.ListNames(PlayListController.ReadPlayList(file), true));
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", File.ReadAllText(file));
        }

        [Fact]
        public void NgFilesGiveIdsWordsAndCommandsAndSkipABadRegex()
        {
            string dir = NewDir();
            // Each NG file mixes a plain entry, a valid regex and a pattern that does not compile;
            // the broken pattern is dropped and the load goes on.
            File.WriteAllText(dir + "NGWord.xml", "<NG><b word=\"spam\" regex=\"0\"/><b word=\"^w+$\" regex=\"1\"/><b word=\"(bad\" regex=\"1\"/></NG>");
            File.WriteAllText(dir + "NGCommand.xml", "<NG><c command=\"big\"/><c command=\"^red\" regex=\"1\"/><c command=\"[\" regex=\"1\"/></NG>");

            NGWord word = FileEdit.LoadNGWord(dir + "NGWord.xml");
            // Plain words and regexes go to separate lists: "spam" goes to words, "^w+$" goes to
            // regexs, and "(bad" goes to neither.
            Assert.Equal(new[] { "spam" }, word.words);
            Assert.Single(word.regexs);
            // A plain word matches anywhere in the text, as "spam" inside "no spam here" shows.
            Assert.True(NGWord.IsNG("no spam here", word.words, word.regexs));
            Assert.True(NGWord.IsNG("wwww", word.words, word.regexs));
            Assert.False(NGWord.IsNG("fine", word.words, word.regexs));

            NGCommand cmd = FileEdit.LoadNGCommand(dir + "NGCommand.xml");
            Assert.Equal(new[] { "big" }, cmd.command);
            // "red shita" matches the regex ^red, while "ue blue" matches neither the plain "big"
            // nor ^red.
            Assert.True(NGCommand.IsNG("red shita", cmd.command, cmd.regexs));
            Assert.False(NGCommand.IsNG("ue blue", cmd.command, cmd.regexs));

            // IDs: a missing file is created empty; an emptied list is saved empty.
            Assert.Empty(FileEdit.LoadNGID(dir + "NGID.xml"));
            Assert.Equal("<NG></NG>", File.ReadAllText(dir + "NGID.xml"));
            FileEdit.WriteNGID(dir + "NGID.xml", new List<string> { "id1", "id2" });
            // The IDs are sorted before the comparison, so the check does not depend on the order
            // LoadNGID returns them in.
            Assert.Equal(new[] { "id1", "id2" }, FileEdit.LoadNGID(dir + "NGID.xml").OrderBy(s => s));
            // Writing an empty list must clear the file instead of leaving the old IDs in it.
            FileEdit.WriteNGID(dir + "NGID.xml", new List<string>());
            Assert.Empty(FileEdit.LoadNGID(dir + "NGID.xml"));
        }

        [Fact]
        public void AdvancedShiftPresetIsSavedAndReadBack()
        {
            string path = NewDir() + "advspreset.xml";
            // A preset file that does not exist gives an empty preset list.
            var presets = new AdvShiftPreset(path);
            Assert.Empty(presets.presets);
            // AddPreset saves at once, which is why a new AdvShiftPreset on the same path can read
            // the preset back.
            presets.AddPreset("op", new List<AdvanceShift> {
                new AdvanceShift { Position = TimeSpan.FromMilliseconds(1234), Shift = 50 },
                new AdvanceShift { Position = TimeSpan.FromSeconds(90), Shift = -20 } });

            var read = new AdvShiftPreset(path);
            Assert.True(read.SameName("op"));
            List<AdvanceShift> advs = read.SetPreset("op");
            // Positions are kept in hundredths of a second: 1234 ms comes back as 1230 ms, while
            // 90 s stays exact.
            Assert.Equal(new[] { TimeSpan.FromMilliseconds(1230), TimeSpan.FromSeconds(90) }, advs.Select(a => a.Position));
            Assert.Equal(new[] { 50, -20 }, advs.Select(a => a.Shift));
            // An unknown preset name gives null, not an empty list.
            Assert.Null(read.SetPreset("ed"));

            // A deleted preset stays deleted after a restart.
            read.DelPreset("op");
            Assert.False(new AdvShiftPreset(path).SameName("op"));
        }

        [Fact]
        public void UpdateCheckAsksForTheVersionAfterThisOne()
        {
            // Cometan2.exe carries 1.0.0; the update page's file for the next release is 1.0.1.
            Assert.Equal("cometan1.0.1.zip", new Cometan2.Version().NextVersion());
        }

        [Fact]
        public void CommentFileIsWrittenWithShiftAdvancedShiftsAndBookmarks()
        {
            string file = NewDir() + "movie_hima1.xml";
            var advs = new List<AdvanceShift> {
                new AdvanceShift { Position = TimeSpan.FromSeconds(1), Shift = 10 },
                new AdvanceShift { Position = TimeSpan.FromMilliseconds(2505), Shift = -5 } };
            var marks = new List<BookMark> {
                new BookMark { Position = TimeSpan.FromSeconds(3), name = "a b" },
                new BookMark { Position = TimeSpan.FromSeconds(4), name = "c,d" } };
            // The text already holds a shift of 9; with comm true, WriteText replaces it with the
            // argument 150 and adds the advs and mark elements.
            FileEdit.WriteText(file, "<packet><chat vpos=\"100\">hi</chat><shift>9</shift></packet>", 150, advs, marks, true);

            var doc = new XmlDocument();
            doc.Load(file);
            Assert.Equal("hi", doc.GetElementsByTagName("chat")[0].InnerText);
            Assert.Equal(1, doc.GetElementsByTagName("shift").Count);
            Assert.Equal("150", doc.GetElementsByTagName("shift")[0].InnerText);
            XmlElement adv = (XmlElement)doc.GetElementsByTagName("advs")[0];
            // Positions become hundredths: 1 s is 100 and 2505 ms is 250, dropping the half
            // hundredth; the shifts follow in the same order.
            Assert.Equal("100,250", adv.GetAttribute("v"));
            Assert.Equal("10,-5", adv.GetAttribute("s"));
            XmlElement mark = (XmlElement)doc.GetElementsByTagName("mark")[0];
            Assert.Equal("300,400", mark.InnerText);
            // Bookmark names are URL-encoded, so the space becomes + and the comma %2C, which
            // leaves plain commas free to separate the names.
            Assert.Equal("a+b,c%2Cd", mark.GetAttribute("n"));

            // Without comm, or with comm and text that is no XML, the text is written as it is.
            FileEdit.WriteText(file, "plain", 150, advs, marks, false);
            Assert.Equal("plain", File.ReadAllText(file));
            FileEdit.WriteText(file, "<packet>", 150, advs, marks, true);
            Assert.Equal("<packet>", File.ReadAllText(file));
        }

        [Fact]
        public void NToLongReadsDigitsPast32Bits()
        {
            // Seven z digits in base 36 are 36^7 - 1 = 78364164095, beyond the 32-bit int range,
            // so the value has to be built up in a long.
            Assert.Equal(78364164095L, Cometan2.CommentTools.NToLong("zzzzzzz", 36));
        }

        [Fact]
        public void ReplaceWordSwapsEpisodeMarks()
        {
            // Each # before a number becomes 第, and 第3話 turns back into #3話, so the swap works in
            // both directions.
            Assert.Equal("ep第12 第12", ReplaceWord.Replace("ep#12 #12"));
            Assert.Equal("#3話", ReplaceWord.Replace("第3話"));
            // Text with no episode number, even a single space, gives null instead of the text
            // itself.
            Assert.Null(ReplaceWord.Replace("no number"));
            Assert.Null(ReplaceWord.Replace(" "));
        }
    }
}

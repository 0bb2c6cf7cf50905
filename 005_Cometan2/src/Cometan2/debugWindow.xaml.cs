/*
 * Runs a diagnostic window over the MainWindow instance handed to its constructor, reading that
 * window's player, NG lists, comment collection cd, status and plugins. The tb_debug text box does
 * double duty: it takes typed keywords that reveal hidden debug controls, and it receives every
 * listing the buttons produce. The list buttons either dump NG entries or filter cd by ID, comment
 * text or command text into bracketed rows with a header. Window_Loaded fills the plugin combo box
 * in the same order as Window.plugins, and btn_cp_Click relies on that order to pick a plugin by
 * index and show its DebugAsync result.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

using CommentPlugin;

namespace Cometan2
{
    /// <summary>
    /// debugWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class debugWindow : Window
    {
        /// <summary>
        /// The owning main window, set once in the constructor; every handler reads its data
        /// through this field.
        /// </summary>
        private MainWindow Window;
        private bool isLoaded;

        public debugWindow(MainWindow m)
        {
            InitializeComponent();
            Window = m;
        }

        private async void btn_clear_Click(object sender, RoutedEventArgs e)
        {
            // Debug checks the typed keyword before the box is cleared, so it has to run first;
            // the box is then emptied whether or not a keyword matched.
            Debug();
            tb_debug.Text = "";
        }

        void tb_debug_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void Debug()
        {
            // Only the exact texts "debug" and "mdebug" change anything: "debug" shows the plugin
            // debug panel, and "mdebug" also shows btn_debug. Any other text returns early and
            // leaves the box as typed.
            if (tb_debug.Text == "debug")
            {
                gp_cpdebug.Visibility = Visibility.Visible;
            }
            else if (tb_debug.Text == "mdebug")
            {
                btn_debug.Visibility = Visibility.Visible;
                gp_cpdebug.Visibility = Visibility.Visible;
            }
            else
            {
                return;
            }
            tb_debug.Text = "";
        }

        private void setCommand(string[] comm)
        {
            // Writes each entry followed by a newline, replacing the box contents. For {"a","b"}
            // the box holds "a\nb\n".
            string str = "";
            foreach (string co in comm)
            {
                string command = co;
                str += command + "\n";
            }
            tb_debug.Text = str;
        }

        private async void btn_debug_Click(object sender, RoutedEventArgs e)
        {
            // Appends the player's audio track count and then its current track as two lines,
            // using show.
            show(Window.player.CountAudioTrack);
            show(Window.player.CurrentAudioTrack);
        }

        public void show(object obj)
        {
            // A null value adds nothing, not even an empty line.
            if (obj == null)
                return;
            tb_debug.Text += obj.ToString() + "\n";
        }

        private void btn_viewNGWord_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            // The button stays disabled while the list is written into the box, and it is
            // re-enabled when the loops finish.
            b.IsEnabled = false;
            tb_debug.Text = "";
            // Plain NG words are listed first, then the regex entries, with one line per entry.
            foreach (var word in Window.ngword.words)
                show(word);
            foreach (var word in Window.ngword.regexs)
                show(word);
            b.IsEnabled = true;
        }

        private void btn_viewNGID_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            b.IsEnabled = false;
            tb_debug.Text = "";
            foreach (var word in Window.ngid)
                show(word);
            b.IsEnabled = true;
        }

        private void btn_viewNGOpt_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            b.IsEnabled = false;
            tb_debug.Text = "";
            foreach (var word in Window.ngopt.command)
                show(word);
            foreach (var word in Window.ngopt.regexs)
                show(word);
            b.IsEnabled = true;
        }

        private void btn_listID_Click(object sender, RoutedEventArgs e)
        {
            tb_debug.Text = "";
            // The box has already been cleared, so a missing or empty cd, or a blank ID, leaves an
            // empty output with the button untouched.
            if (Window.cd == null || Window.cd.Count == 0 || string.IsNullOrWhiteSpace(tb_ID.Text))
                return;
            Button b = (Button)sender;
            b.IsEnabled = false;
            string str = "";
            int iTotalNG = 0;
            int targetCommentsCount = 0;
            foreach (var data in Window.cd)
            {
                // The ID must match exactly, with case and whitespace counting.
                if (tb_ID.Text == data.id)
                {
                    ++targetCommentsCount;
                    str += "[" + data.time.ToString(@"hh\:mm\:ss") + "]";
                    str += "[" + data.date.ToString(@"yy/MM/dd HH\:mm\:ss") + "]";
                    str += "[" + data.id + "]";
                    str += "[" + data.command + "]";
                    str += "[" + data.comment + "]";
                    str += "[" + data.score + "]";
                    // A negative score that is lower than the running total replaces it, and any
                    // other score is added. For scores 3, -5, 2 the total goes 3, -5, -3. For -5
                    // then -2 it goes -5, -7, because -2 is not below -5.
                    if (data.score < 0 && data.score < iTotalNG)
                        iTotalNG = data.score;
                    else
                        iTotalNG += data.score;
                    str += "\n";
                }
            }
            string strNGScore;
            // A negative result is labelled as the maximum NG score, and zero or above as the NG
            // total. Both headers give the match count and the column order of the rows.
            if (iTotalNG < 0)
                strNGScore = "[対象コメント数]" + targetCommentsCount.ToString() + "\n[最大NGスコア]" + iTotalNG.ToString() + "\n[時間][投稿日時][ID][コマンド][コメント][NG]\n";
            else
                strNGScore = "[対象コメント数]" + targetCommentsCount.ToString() + "\n[合計NG]" + iTotalNG.ToString() + "\n[時間][投稿日時][ID][コマンド][コメント][NG]\n";
            tb_debug.Text = strNGScore + str;
            b.IsEnabled = true;
        }

        private void btn_listWord_Click(object sender, RoutedEventArgs e)
        {
            tb_debug.Text = "";
            if (Window.cd == null || Window.cd.Count == 0 || string.IsNullOrWhiteSpace(tb_Word.Text))
                return;
            Button b = (Button)sender;
            b.IsEnabled = false;
            string str = "";
            int targetCommentsCount = 0;
            // A checked box treats the input as a regular expression, and an unchecked one does a
            // case-sensitive substring search.
            if (chk_RegWord.IsChecked.Value)
            {
                Regex r;
                try
                {
                    // The Regex constructor throws on an invalid pattern. The catch re-enables the
                    // button and returns, leaving the box empty.
                    r = new Regex(tb_Word.Text);
                }
                catch
                {
                    b.IsEnabled = true;
                    return;
                }

                foreach (var data in Window.cd)
                {
                    if (r.IsMatch(data.comment))
                    {
                        ++targetCommentsCount;
                        str += "[" + data.time.ToString(@"hh\:mm\:ss") + "]";
                        str += "[" + data.date.ToString(@"yy/MM/dd HH\:mm\:ss") + "]";
                        str += "[" + data.id + "]";
                        str += "[" + data.command + "]";
                        str += "[" + data.comment + "]";
                        str += "[" + data.score + "]";
                        str += "\n";
                    }
                }
            }
            else
            {
                foreach (var data in Window.cd)
                {
                    if (data.comment.Contains(tb_Word.Text))
                    {
                        ++targetCommentsCount;
                        str += "[" + data.time.ToString(@"hh\:mm\:ss") + "]";
                        str += "[" + data.date.ToString(@"yy/MM/dd HH\:mm\:ss") + "]";
                        str += "[" + data.id + "]";
                        str += "[" + data.command + "]";
                        str += "[" + data.comment + "]";
                        str += "[" + data.score + "]";
                        str += "\n";
                    }
                }
            }
            // Only the match count and the column header go first here; no score is summed for
            // word matches.
            string strNGScore = "[対象コメント数]" + targetCommentsCount.ToString() + "\n[時間][投稿日時][ID][コマンド][コメント][NG]\n";
            tb_debug.Text = strNGScore + str;
            b.IsEnabled = true;
        }

        private void btn_listOpt_Click(object sender, RoutedEventArgs e)
        {
            tb_debug.Text = "";
            if (Window.cd == null || Window.cd.Count == 0 || string.IsNullOrWhiteSpace(tb_Opt.Text))
                return;
            Button b = (Button)sender;
            b.IsEnabled = false;
            string str = "";
            int targetCommentsCount = 0;
            if (chk_RegOpt.IsChecked.Value)
            {
                Regex r;
                try
                {
                    r = new Regex(tb_Opt.Text);
                }
                catch
                {
                    b.IsEnabled = true;
                    return;
                }

                foreach (var data in Window.cd)
                {
                    // Comments with a blank command are skipped before the pattern is applied, so
                    // they never match even a pattern that accepts empty text.
                    if (!string.IsNullOrWhiteSpace(data.command) && r.IsMatch(data.command))
                    {
                        ++targetCommentsCount;
                        str += "[" + data.time.ToString(@"hh\:mm\:ss") + "]";
                        str += "[" + data.date.ToString(@"yy/MM/dd HH\:mm\:ss") + "]";
                        str += "[" + data.id + "]";
                        str += "[" + data.command + "]";
                        str += "[" + data.comment + "]";
                        str += "[" + data.score + "]";
                        str += "\n";
                    }
                }
            }
            else
            {
                foreach (var data in Window.cd)
                {
                    // The same blank-command guard holds for the substring search, so an empty or
                    // whitespace command never counts as a match.
                    if (!string.IsNullOrWhiteSpace(data.command) && data.command.Contains(tb_Opt.Text))
                    {
                        ++targetCommentsCount;
                        str += "[" + data.time.ToString(@"hh\:mm\:ss") + "]";
                        str += "[" + data.date.ToString(@"yy/MM/dd HH\:mm\:ss") + "]";
                        str += "[" + data.id + "]";
                        str += "[" + data.command + "]";
                        str += "[" + data.comment + "]";
                        str += "[" + data.score + "]";
                        str += "\n";
                    }
                }
            }
            // Uses the same header layout as the word search, with the match count first.
            string strNGScore = "[対象コメント数]" + targetCommentsCount.ToString() + "\n[時間][投稿日時][ID][コマンド][コメント][NG]\n";
            tb_debug.Text = strNGScore + str;
            b.IsEnabled = true;
        }

        private void DebugTest(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// ＯＳＫを立ち上げる
        /// </summary>
        private void ShowOSK()
        {
            // The keyboard is launched only when the main window's status enables it.
            if (Window.status.IsOSK)
            {
                try
                {
                    // Launches the touch keyboard from a fixed path. Any exception from starting
                    // the process is swallowed, so a missing executable does not interrupt focus
                    // handling.
                    Process.Start(@"C:\Program Files\Common Files\microsoft shared\ink\TabTip.exe");
                }
                catch { }
            }
        }

        /// <summary>
        /// テキストボックスフォーカス時にＯＳＫを立ち上げる
        /// </summary>
        private void GotKeyboardFocus_OSK(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Hooked to keyboard focus on the text boxes, so each focus gain may try to launch the
            // keyboard again.
            ShowOSK();
        }

        private async void btn_cp_Click(object sender, RoutedEventArgs e)
        {
            // The combo index maps straight onto Window.plugins because Window_Loaded added the
            // items in array order. An empty combo gives -1, which returns early.
            int index = this.comb_cp.SelectedIndex;
            var arg = tb_cp_arg.Text;
            if (Window.plugins == null || index < 0)
                return;
            var plugin = Window.plugins[index];
            // The plugin's debug text replaces the whole box once the async call completes.
            string infomation = await plugin.DebugAsync(arg);
            tb_debug.Text = infomation;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With no plugins the combo stays empty, and btn_cp_Click then returns at its index
            // check.
            if (Window.plugins == null || Window.plugins.Length == 0)
                return;
            foreach (var plugin in Window.plugins)
            {
                var item = new ComboBoxItem();
                item.Content = plugin.viewName;
                comb_cp.Items.Add(item);
            }
            // Selecting the first item means the plugin button works without the user choosing
            // from the list.
            comb_cp.SelectedIndex = 0;
        }
    }
}

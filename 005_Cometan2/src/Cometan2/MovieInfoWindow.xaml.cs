/*
 * Shows details of the main window's current movie. On load it reads two HTML wrapper files from
 * the app directory, or creates them, then SetMovieInfo fetches an XML description and copies its
 * fields into text blocks, tag links and two embedded browsers. Server 0 is fetched through
 * CommentTools, and any other server n through plugins[n - 1]. Window size, position and the
 * thumbnail switch live in the main window's status object; they are read when the window opens
 * and written back when it closes or the menu changes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Controls;
using System.Xml;

namespace Cometan2
{
	public partial class MovieInfoWindow
	{
		/// <summary>
		/// File names appended to the app directory that replace st_html and ed_html; Window_Loaded
		/// writes a missing file from the defaults below.
		/// </summary>
		private const string movieInfo_start = "movieInfo_start.html";
		private const string movieInfo_end = "movieInfo_end.html";


		private MainWindow mainWin;
		/// <summary>
		/// Wrappers around the author comment: st_html opens a dark page with white text and
		/// ed_html closes it.
		/// </summary>
		string st_html = "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\"></head><body style=\"background-color: rgb(54, 54, 54);  \"><font color=\"#ffffff\">";
		string ed_html = "</font></body></html>";
		/// <summary>
		/// The encoded thumbnail URL goes between s1_html or s2_html and e1_html; s1_html centres
		/// the image and also makes the empty page, and s2_html aligns it left for plugin servers.
		/// </summary>
		string s1_html = "<html><body style=\"background-color: rgb(0, 0, 0); overflow: hidden;  margin-left:auto;margin-right:auto;\" ><div align=\"center\"><img width=\"196\" src=\"";
		string s2_html = "<html><body style=\"background-color: rgb(0, 0, 0); overflow: hidden; margin-left:0;margin-right:auto;margin-top:0;\" ><img width=\"196\" width=\"144\" src=\"";
		string e1_html = "\"/></body></html>";

		public MovieInfoWindow(MainWindow m)
		{
			this.InitializeComponent();
			this.mainWin = m;

			double getSize_x = mainWin.status.movieInfoSize.Width;
			double getSize_y = mainWin.status.movieInfoSize.Height;
			// A zero width or height means no size was stored, so 780 by 480 is used.
			if (getSize_x == 0 || getSize_y == 0)
			{
				this.Width = 780;
				this.Height = 480;
			}
			else
			{
				this.Width = getSize_x;
				this.Height = getSize_y;
			}

			this.Left = mainWin.status.InfoPos.X;
			this.Top = mainWin.status.InfoPos.Y;

			// Runs after size and position are set, since its checks use both.
			ResetPosition();
		}
		/// <summary>
		/// Builds one box around all screens, starting from the first screen's size at 0,0; left
		/// and top can go below zero for screens left of or above it. The window is then moved back
		/// only if it lies wholly outside that box.
		/// </summary>
		private void ResetPosition()
		{
			foreach (System.Windows.Forms.Screen f in System.Windows.Forms.Screen.AllScreens)
			{

				double scrl = 0;
				double scrr = System.Windows.Forms.Screen.AllScreens[0].Bounds.Width;
				double scrt = 0;
				double scrb = System.Windows.Forms.Screen.AllScreens[0].Bounds.Height;

				foreach (System.Windows.Forms.Screen scr in System.Windows.Forms.Screen.AllScreens)
				{
					if (scr.Bounds.Left < scrl)
					{
						scrl = scr.Bounds.Left;
					}
					else if (scr.Bounds.Left + scr.Bounds.Width > scrr)
					{
						scrr = scr.Bounds.Left + scr.Bounds.Width;
					}
					if (scr.Bounds.Top < scrt)
					{
						scrt = scr.Bounds.Top;
					}
					else if (scr.Bounds.Top + scr.Bounds.Height > scrb)
					{
						scrb = scr.Bounds.Top + scr.Bounds.Height;
					}
				}
				// Left <= scrl - Width means the right edge is at or left of the box; with scrl
				// -1920, Width 780 and Left -3000, -3000 <= -2700, so Left becomes -1920.
				if (this.Left <= scrl - this.Width)
				{
					this.Left = scrl;
				}
				if (this.Left >= scrr)
				{
					this.Left = scrr - this.Width;
				}
				if (this.Top <= scrt - this.Height)
				{
					this.Top = scrt;

				}
				if (this.Top >= scrb)
				{
					this.Top = scrb - this.Height;
				}
			}
		}
		#region kyoui
		/// <summary>
		/// The wrapper files are read before SetMovieInfo so the author comment uses them.
		/// </summary>
		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			string start_filepath = mainWin.App_Dir + movieInfo_start;
			string end_filepath = mainWin.App_Dir + movieInfo_end;

			if (System.IO.File.Exists(start_filepath))
			{
				st_html = System.IO.File.ReadAllText(start_filepath);
			}
			else
			{
				// Writes the built-in default to the file, so later loads read it back.
				FileEdit.WriteText(start_filepath, st_html);
			}
			if (System.IO.File.Exists(end_filepath))
			{
				ed_html = System.IO.File.ReadAllText(end_filepath);
			}
			else
			{
				FileEdit.WriteText(end_filepath, ed_html);
			}

			await SetMovieInfo();
		}
		/// <summary>
		/// With no current id, or when loading is blocked, a new unfilled MovieInfo is used, and
		/// every field below is still overwritten, so nothing from an earlier movie remains.
		/// </summary>
		public async Task SetMovieInfo()
		{
			MovieInfo info = new MovieInfo();
			this.tb_server.Text = "";
			if (!string.IsNullOrWhiteSpace(mainWin.current_id))
			{
				bool canLoad = true;
				if (mainWin.current_server > 0)
				{
					CommentPlugin.CommentIPlugin plugin = mainWin.plugins[mainWin.current_server - 1];
					// The verification window opens first; info is fetched only if isLogin is true
					// once LoadVdWindow returns.
					if (plugin.needCaptcha && plugin.needCaptcha_MovieInfo && !plugin.isLogin)
					{
						mainWin.LoadVdWindow(mainWin.current_server - 1);
						canLoad = plugin.isLogin;
					}
				}
				if (canLoad)
				{
					info = await SetMInfo(mainWin.current_server, mainWin.current_id);
				}
			}
			// Site name and link depend only on server and id, so they are set even when no info
			// was fetched.
			SetMovieUrl(mainWin.current_server, mainWin.current_id);

			// Without a title, the movie URL is shown as the link text.
			if (!string.IsNullOrWhiteSpace(info.movie_title))
			{
				this.tb_movieTitle.Text = WebUtility.HtmlDecode(info.movie_title);

			}
			else
			{
				this.tb_movieTitle.Text = WebUtility.HtmlDecode(info.movie_url);
			}
			// new Uri throws on an empty or relative string, which leaves the link with no target.
			try
			{
				this.link_movieTitle.NavigateUri = new Uri(info.movie_url);
			}
			catch
			{
				this.link_movieTitle.NavigateUri = null;
			}

			this.tb_author.Text = WebUtility.HtmlDecode(info.author_nickName);
			// The author link gets a target only when a nickname is shown.
			if (!string.IsNullOrEmpty(info.author_nickName))
			{
				try
				{
					this.link_author.NavigateUri = new Uri(info.author_page);
				}
				catch
				{
					this.link_author.NavigateUri = null;
				}
			}
			else
			{
				this.link_author.NavigateUri = null;
			}
			this.tb_date.Text = WebUtility.HtmlDecode(info.add_date);
			this.tb_viewCount.Text = WebUtility.HtmlDecode(info.view_count);
			this.tb_commCount.Text = WebUtility.HtmlDecode(info.comment_count);
			this.tb_time.Text = WebUtility.HtmlDecode(info.movie_length);

			SetAuthorComment(info.author_comment);

			this.tb_reson.Text = WebUtility.HtmlDecode(info.delete_reson);

			this.wrap_tag.Children.Clear();
			if (info.tags != null)
			{
				for (int i = 0; i < info.tags.Length; i++)
				{
					// Each tag becomes a link to that server's tag search page.
					textHyperLink ti = new textHyperLink(info.tags[i], GetTagUrl(info.server, info.tags[i]));
					this.wrap_tag.Children.Add(ti);
				}
			}
			// If no URL exists or thumbnails are turned off, the browser gets the empty black
			// page, so an earlier thumbnail does not stay visible.
			if (!string.IsNullOrWhiteSpace(info.thumnail_url) && !mainWin.status.thumbedOff)
			{
				try
				{
					string n_html = "";
					switch (mainWin.current_server)
					{
						case 0:
							// HtmlEncode keeps a quote in the URL from closing the src attribute.
							n_html = s1_html + WebUtility.HtmlEncode(info.thumnail_url) + e1_html;
							break;
						default:
							n_html = s2_html + WebUtility.HtmlEncode(info.thumnail_url) + e1_html;
							break;
					}
					this.br_thumb.NavigateToString(n_html);
				}
				catch
				{
					this.br_thumb.NavigateToString(s1_html + "" + e1_html);
				}
			}
			else
			{
				this.br_thumb.NavigateToString(s1_html + "" + e1_html);
			}
		}
		/// <summary>
		/// Fetches the XML and maps it with SetMI. Server 0 also reads tags from author_tag and
		/// user_tag and turns newlines in the comment into &lt;br/&gt;; plugins read each tag
		/// element.
		/// </summary>
		private async Task<MovieInfo> SetMInfo(int server, string movieId)
		{
			MovieInfo info = new MovieInfo();
			info.server = server;
			XmlDocument xml;
			switch (server)
			{
				case 0:
					xml = await CommentTools.GetMovieInfoAsync(movieId);
					info.movie_url = "http://himado.in/" + movieId;
					SetMI(xml, info);
					// Runs after SetMI has encoded the comment, so the inserted <br/> tags stay
					// markup.
					info.author_comment = info.author_comment.Replace("\n", "<br/>");
					info.tags = GetAuthorUserTags(xml);
					break;
				default:
					CommentPlugin.CommentIPlugin plugin = mainWin.plugins[server - 1];
					info.movie_url = plugin.MovieURL(movieId);
					xml = await plugin.GetMovieInfoAsync(movieId);
					SetMI(xml, info);
					info.tags = GetTags(xml);
					break;
			}

			return info;
		}

		private void SetMovieUrl(int server, string movieId)
		{
			// Without an id there is no site to name, so the name and link are cleared.
			if (string.IsNullOrWhiteSpace(movieId))
			{
				this.tb_server.Text = "";
				this.link_server.NavigateUri = null;
			}
			else
			{
				string gotSiteURL = "";
				string gotSiteName = "";
				switch (server)
				{
					case 0:
						gotSiteName = "ひまわり動画";
						gotSiteURL = "http://himado.in/";
						break;
					default:
						CommentPlugin.CommentIPlugin plugin = mainWin.plugins[server - 1];
						gotSiteName = plugin.siteName;
						gotSiteURL = plugin.siteURL;
						break;
				}

				this.tb_server.Text = gotSiteName;

				try
				{
					this.link_server.NavigateUri = new Uri(gotSiteURL);
				}
				catch
				{
					this.link_server.NavigateUri = null;
				}
			}
		}

		/// <summary>
		/// Joins title, number and sub_title with spaces and skips blank parts: title A, number 3
		/// and a blank sub_title give "A 3".
		/// </summary>
		private static void SetMI(XmlDocument xml, MovieInfo info)
		{
			string title = GetInfo(xml, "title");
			string number = GetInfo(xml, "number");
			string subTitle = GetInfo(xml, "sub_title");
			info.movie_title = title;
			if (!string.IsNullOrWhiteSpace(number)) { info.movie_title += " " + number; }
			if (!string.IsNullOrWhiteSpace(subTitle)) { info.movie_title += " " + subTitle; }
			info.thumnail_url = GetInfo(xml, "img_small_url");
			info.add_date = GetInfo(xml, "add_date");
			info.view_count = GetInfo(xml, "total_view_cnt");
			info.comment_count = GetInfo(xml, "comment_cnt");
			// The author comment is shown as HTML, so the remote text is decoded as the other fields
			// are and then encoded, before himado's line breaks become <br/>.
			info.author_comment = WebUtility.HtmlEncode(WebUtility.HtmlDecode(GetInfo(xml, "author_comment")));

			string movieTime = GetInfo(xml, "movie_time");
			int movieLength;
			// movie_time in whole seconds becomes hh:mm:ss, so 3725 gives 01:02:05; text that is
			// not a number is kept as it is.
			if (int.TryParse(movieTime, out movieLength))
			{
				TimeSpan tse = new TimeSpan(0, 0, movieLength);
				info.movie_length = tse.ToString(@"hh\:mm\:ss");
			}
			else
			{
				info.movie_length = movieTime;
			}
			info.delete_reson = GetInfo(xml, "delete_reson");
			info.author_nickName = GetInfo(xml, "user_nickname");
			info.author_page = GetInfo(xml, "user_page");
		}

		/// <summary>
		/// Returns the text of the first element with that name anywhere in the document, or "" if
		/// there is none, so a missing field never gives null.
		/// </summary>
		private static string GetInfo(XmlDocument xml, string tag)
		{
			XmlNodeList nodes = xml.GetElementsByTagName(tag);
			if (nodes.Count > 0)
			{
				return nodes[0].InnerText;
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Takes every tag element in document order; with none, the array is empty.
		/// </summary>
		private static string[] GetTags(XmlDocument xml)
		{
			List<string> tag = new List<string>();
			XmlNodeList tagNodeList = xml.GetElementsByTagName("tag");
			if (tagNodeList.Count > 0)
			{
				foreach (XmlNode tagNode in tagNodeList)
				{
					tag.Add(tagNode.InnerText);
				}
			}
			return tag.ToArray();
		}

		/// <summary>
		/// Reads only the first author_tag and user_tag elements and splits each on newlines,
		/// putting author tags first; blank lines are kept as empty entries, so "a\n\nb" gives
		/// three.
		/// </summary>
		private static string[] GetAuthorUserTags(XmlDocument xml)
		{
			List<string> tag = new List<string>();
			XmlNodeList authorTagNodeList = xml.GetElementsByTagName("author_tag");
			if (authorTagNodeList.Count > 0)
			{
				string[] author_tags = authorTagNodeList[0].InnerText.Split('\n');
				foreach (string author_tag in author_tags)
				{
					tag.Add(author_tag);
				}
			}
			XmlNodeList userTagNodeList = xml.GetElementsByTagName("user_tag");
			if (userTagNodeList.Count > 0)
			{
				string[] user_tag = userTagNodeList[0].InnerText.Split('\n');
				foreach (string utag in user_tag)
				{
					tag.Add(utag);
				}
			}
			return tag.ToArray();
		}

		private string GetTagUrl(int server, string tag)
		{
			switch (server)
			{
				case 0:
					// The tag is URL-encoded into a keyword search; plugins build their own tag
					// URL.
					return "http://himado.in/?keyword=" + WebUtility.UrlEncode(tag) + "&mode=search";
				default:
					CommentPlugin.CommentIPlugin plugin = mainWin.plugins[server - 1];
					return plugin.TagURL(tag);
			}
		}



		private void SetAuthorComment(string comment)
		{
			// The comment goes between the wrappers as it is, so any markup in it renders.
			this.br_comment.NavigateToString(st_html + comment + ed_html);
		}

		private void Link_click(object sender, RoutedEventArgs e)
		{
			// A null NavigateUri or a failed start throws here, and the empty catch swallows it,
			// so a click never breaks the window.
			Hyperlink target_Hyperlink = (Hyperlink)sender;
			try
			{
				// Only web links are handed to the shell.
				if (target_Hyperlink.NavigateUri.Scheme == Uri.UriSchemeHttp || target_Hyperlink.NavigateUri.Scheme == Uri.UriSchemeHttps)
				{
					System.Diagnostics.Process.Start(target_Hyperlink.NavigateUri.ToString());
				}
			}
			catch
			{
			}
		}


		private void window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}
		private void window_Closed(object sender, EventArgs e)
		{
			// Saves position and size for the constructor of the next window.
			mainWin.status.InfoPos = new Point(this.Left, this.Top);
			mainWin.status.movieInfoSize.Width = this.Width;
			mainWin.status.movieInfoSize.Height = this.Height;
		}



		private void html_Navigating(object sender, NavigatingCancelEventArgs e)
		{
			try
			{
				// Only web links are handed to the shell; other links are cancelled unopened. The
				// page set by NavigateToString comes with no Uri and goes on.
				if (e.Uri.Scheme == Uri.UriSchemeHttp || e.Uri.Scheme == Uri.UriSchemeHttps)
				{
					System.Diagnostics.Process.Start(e.Uri.ToString());
				}
				// Every navigation that has a Uri is cancelled, so the browsers only show pages
				// set in code.
				e.Cancel = true;
			}
			catch
			{
			}
		}

		private void context_Opened(object sender, RoutedEventArgs e)
		{
			// Syncs the check mark with the stored setting each time the menu opens.
			this.menu_thumb.IsChecked = mainWin.status.thumbedOff;
		}

		private void Menu_thumb_Checked(object sender, RoutedEventArgs e)
		{
			// The new setting takes effect the next time SetMovieInfo runs.
			mainWin.status.thumbedOff = true;
		}
		private void Menu_thumb_Unchecked(object sender, RoutedEventArgs e)
		{
			mainWin.status.thumbedOff = false;
		}
		#endregion
	}
}

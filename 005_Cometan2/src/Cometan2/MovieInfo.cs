/*
 * Plain record of one movie's details: counts, dates and length are kept as text, server as a
 * number and tags as an array.
 */
namespace Cometan2
{
	/// <summary>
	/// MovieInfoWindow が表示する動画情報
	/// </summary>
	public class MovieInfo
	{
		public int server;
		public string movie_url;
		public string movie_title;
		public string thumnail_url;
		public string add_date;
		public string view_count;
		public string comment_count;
		public string movie_length;
		public string author_comment;
		public string author_nickName;
		public string author_page;
		public string delete_reson;
		public string[] tags;
	}
}

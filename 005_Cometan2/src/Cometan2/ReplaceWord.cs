/*
 * Swaps a numbered marker between two forms. Every "#" followed by digits becomes "第" with the
 * same digits. Only when no "#" form is present does every "第" followed by digits become "#".
 * Blank input, input with neither form, or an exception gives null.
 */
using System;
using System.Text.RegularExpressions;

namespace Cometan2
{
	public static class ReplaceWord
	{
		public static string Replace(string source)
		{
			//置換前文字
			var before_str = @"#[0-9]+";
			var after_str = "";
			if (string.IsNullOrWhiteSpace(source)) return null;
			string str = source;
			try
			{
				var matches = Regex.Matches(source, before_str);

				if (matches.Count > 0)
				{
					foreach (Match match in matches)
					{
						after_str = match.Value;
						after_str = after_str.Replace("#", "第");
						str = str.Replace(match.Value, after_str);
					}
					return str;
				}
				matches = Regex.Matches(source, @"第[0-9]+");
				if (matches.Count > 0)
				{
					foreach (Match match in matches)
					{
						after_str = match.Value;
						after_str = after_str.Replace("第", "#");
						str = str.Replace(match.Value, after_str);
					}
					return str;
				}
			}
			catch
			{
				return null;
			}
			return null;
		}
	}
}

/*
 * One teacher note from a detail page, a header name plus comment text, parsed by regex and
 * rendered as a three-cell table row whose first cell carries a red lead such as NEW: or DEL:.
 */
using UtilityLib;
using System.Text;

namespace StudentProgressTracker
{
    public class Note
	{
		public string Name { get; set; }
		public string Comment { get; set; }

		public Note() { }

		public Note(string src)
		{
			Name = src.GetMatchString(@"<span class=GradeDetailTextHeader>(?<name>.*?)</span>");
			Comment = src.GetMatchString(@"<p class=GradeDetailText>(?<comment>.*?)</p>");
		}

		public bool IsSameAs(Note old)
		{
			return this.Name.IsEqual(old.Name) && this.Comment.IsEqual(old.Comment);
		}

		/// <summary>
		/// Returns an empty string when the comments match; names are not compared.
		/// </summary>
		public string GetDifference(Note old)
		{
			if (!this.Comment.IsEqual(old.Comment))
			{
				return string.Format("[{0}] {1} - {2}", Name, old.Comment, Comment);
			}
			return string.Empty;
		}

		public string GetHtml(string lead)
		{
			var sb = new StringBuilder();
			sb.AppendFormat("<tr><td><font color=red>{0}</font><td>{1}<td>{2}</tr>", lead, Name, Comment);
			return sb.ToString();
		}
	}
}

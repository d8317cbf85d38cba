/*
 * Holds one grading-period cell of a course: its header name, the grade text shown in the summary,
 * the link to its detail page and, once downloaded, the parsed Detail. Exclude starts true and is
 * cleared by Grades.Process only for the cycles it selects. Excluded cycles always compare as
 * unchanged, so only selected cycles can produce a difference report.
 */
using System.Text;
using UtilityLib;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace StudentProgressTracker
{
	public class Cycle
	{
		[XmlIgnore()]
		public Course Parent { get; private set; }

		public string Name { get; set; }
		public string Text { get; set; }
		[XmlIgnore()]
		public string Link { get; set; }
		public Detail Detail { get; set; }
		public bool Exclude { get; set; }
		public Cycle()
		{
			this.Exclude = true;
		}

        public Cycle(Course parent, string name, string text, string link)
            : this()
		{
			this.Parent = parent;
			this.Name = name;
			this.Text = text;
			this.Link = link;
		}

		public void Process(string src)
		{
			this.Detail = new Detail(this, src);
		}

		public void PopulateParent(Course parent)
		{
			this.Parent = parent;
			if (this.Detail != null)
				this.Detail.PopulateParent(this);
		}

		public bool IsSameAs(Cycle old)
		{
			if (this.Exclude || (old != null && old.Exclude))
				return true;
			// Two cycles without details count as the same even if their grade text differs; the
			// text is only compared once both sides have a detail.
			if (this.Detail == null && old.Detail == null)
				return true;
			if (((this.Detail == null && old.Detail != null) || (this.Detail != null && old.Detail == null)) || !this.Text.IsEqual(old.Text))
				return false;
			return this.Detail.IsSameAs(old.Detail);
		}

		public string GetDifference(Cycle old)
		{
			if (this.IsSameAs(old))
				return string.Empty;

			var sb = new StringBuilder();

			// Parent supplies the course name and period, so after deserialization PopulateParent
			// must have run before this is called.
			sb.AppendFormat("<h3>{0} - {1} (Period {2})\n", this.Name, this.Parent.CourseName, this.Parent.Period);
			if (this.Detail == null && old.Detail != null)
			{
                sb.Append("- OLD</h3>\n");
                sb.AppendFormat("{0}", old.Detail.GetHtml());
            }
			else if (this.Detail != null && old.Detail == null)
			{
                sb.Append("- NEW</h3>\n");
				sb.AppendFormat("{0}", this.Detail.GetHtml());
			}
			else
			{
				if (this.Detail.Average != old.Detail.Average)
				{
					sb.AppendFormat("- Current Average: <span class=change>{0} &rarr; {1}</span></h3>\n", old.Detail.Average, this.Detail.Average);
				}
				else
				{
					sb.AppendFormat("- Current Average: {0}</h3>\n", this.Detail.Average);
				}
				sb.AppendFormat("{0}", this.Detail.GetDifference(old.Detail));
			}
            return sb.ToString();
        }

		public string GetHtml()
		{
			var sb = new StringBuilder();
			if (this.Detail != null)
				sb.AppendFormat("{0}", this.Detail.GetHtml());
			return sb.ToString();
		}
	}
}

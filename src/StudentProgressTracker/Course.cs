/*
 * Represents one row of the grade summary table: teacher, course name, period and one Cycle for
 * each remaining column. Courses are built by Grades.Process or rebuilt by XML deserialization.
 * After deserialization, PopulateParent must be called to restore the parent links, which are not
 * serialized. The difference methods compare cycles by index and produce either a summary table
 * row or the per-cycle detail reports.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UtilityLib;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Linq;
using System.Xml.Serialization;

namespace StudentProgressTracker
{
	public class Course
	{
		[XmlIgnore()]
		public Grades Parent { get; private set; }

		public string TeacherName { get; set; }
		public string CourseName { get; set; }
		public string Period { get; set; }
		public List<Cycle> Cycles { get; set; }

		public Course() { }

		public Course(Grades parent, List<string> cells)
		{
			this.Parent = parent;
			this.TeacherName = cells[0].RemoveAllTags();
			this.CourseName = cells[1].RemoveAllTags();
            this.Period = cells[2].RemoveAllTags();
            this.Cycles = new List<Cycle>();
			for (int cnt = 3; cnt < cells.Count; cnt++)
			{
                // Cells from index 3 onward are cycles, named from the parent's header at the same
                // index, so the parent's Headers must already be filled before a course row is
                // parsed.
                this.Cycles.Add(new Cycle(this, this.Parent.Headers[cnt], cells[cnt].RemoveAllTags(), cells[cnt].GetUrl()));
			}
		}

		public void PopulateParent(Grades parent)
		{
			this.Parent = parent;
			foreach (var cycle in this.Cycles)
				cycle.PopulateParent(this);
		}

		public bool IsSameAs(Course old)
		{
			if (old == null || this.Cycles.Count != old.Cycles.Count)
				return false;
			for (int cnt = 0; cnt < this.Cycles.Count; cnt++)
				if (!this.Cycles[cnt].IsSameAs(old.Cycles[cnt]))
					return false;
			return true;
        }

        public string GetDifferenceInSummary(Course old)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("<tr><td>{0}<td>{1}<td>{2}", this.TeacherName, this.CourseName, this.Period);
            for (int cnt = 0; cnt < this.Cycles.Count; cnt++)
			{
                // A cycle with no counterpart is shown in red; this happens when the course is new
                // (old is null) or the old row had fewer columns. A changed text is shown as old →
                // new.
                if (old == null || cnt >= old.Cycles.Count)
				{
					sb.AppendFormat("<td><font color=red>{0}</font>", this.Cycles[cnt].Text.ToHtml());
				}
				else if (!this.Cycles[cnt].Text.IsEqual(old.Cycles[cnt].Text))
				{
					sb.AppendFormat("<td><span class=change>{0} &rarr; {1}</span>", old.Cycles[cnt].Text.ToHtml(), this.Cycles[cnt].Text.ToHtml());
				}
				else
				{
					sb.AppendFormat("<td>{0}", this.Cycles[cnt].Text.ToHtml());
				}
			}
            sb.AppendFormat("</tr>");
            return sb.ToString();
        }

		public string GetDifferenceInDetails(Course old)
		{
			// For a null old course this check is skipped, and the loop writes every cycle as new.
			if (old != null && this.IsSameAs(old))
				return string.Empty;

			var sb = new StringBuilder();

			for (int cnt = 0; cnt < this.Cycles.Count; cnt++)
			{
				if (old == null || cnt >= old.Cycles.Count)
				{
					sb.AppendFormat("<td><font color=red>{0}</font>", this.Cycles[cnt].Text.ToHtml());
				}
				else if (!this.Cycles[cnt].IsSameAs(old.Cycles[cnt]))
				{
					sb.AppendFormat("{0}", this.Cycles[cnt].GetDifference(old.Cycles[cnt]));
				}
			}
			return sb.ToString();
		}

		public string GetHtml()
		{
			var sb = new StringBuilder();
			sb.AppendFormat("<tr><td>{0}<td>{1}<td>{2}", this.TeacherName, this.CourseName, this.Period);
			for (int cnt = 0; cnt < this.Cycles.Count; cnt++)
			{
					sb.AppendFormat("<td>{0}", this.Cycles[cnt].Text.ToHtml());
			}
			sb.AppendFormat("</tr>");
			return sb.ToString();
		}
	}
}

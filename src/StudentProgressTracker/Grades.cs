/*
 * Top of the parsed grade data. It parses the summary page into student name, school name, column
 * headers and one Course per table row, and selects which cycles get their detail pages. Process
 * clears Exclude on the cycles it selects and returns them in selection order. Snapshots are
 * compared either by position (IsSameAs) or by matching courses on course name and period. They
 * are rendered as a full HTML report or as summary and detail difference reports, and
 * PopulateParent restores the parent chain after XML loading.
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
	public class Grades
	{
		[XmlIgnore()]
		public Student Parent { get; private set; }

		public string Id { get; set; }
		public string StudentName { get; set; }
		public string SchoolName { get; set; }
		public List<string> Headers { get; set; }
		public List<Course> Courses { get; set; }

		public Grades() { }
		public Grades(Student parent) { Parent = parent; }

		public List<Cycle> Process(string src)
		{
            Courses = new List<Course>();

			this.StudentName = src.GetMatchString("<span class=StudentName>(?<name>.*?)</span>");
            this.SchoolName = src.GetMatchString(@"<div class=StudentHeader><span.*?</span> \((?<name>.*?)\)</div>");
            string table = src.GetMatchString(@"<table.*?class=DataTable.*?>(?<table>.*?)</table>").Replace("&nbsp;", "");
			List<string> rows =table.GetMatchesStringList(@"<tr.*?>.*?</tr>");
			foreach (string line in rows)
			{
				List<string> cells = line.GetMatchesStringList(@"<t[h|d].*?>(?<text>.*?)</t[h|d]>");
                // The first row becomes Headers and must come before any course, because Course
                // reads its cycle names from Headers.
                if (Headers == null)
                {
                    Headers = cells;
                }
                else
                {
                    this.Courses.Add(new Course(this, cells));
                }
            }

            List<Cycle> lastCycles = new List<Cycle>();
            int totalCycle = 0;
            int maxCycle = this.Courses.Max(x => x.Cycles.Count);
            // Columns are walked from the last cycle backwards, so the most recent cycles are
            // selected first.
            for (int cycleIndex = maxCycle - 1; cycleIndex >= 0; cycleIndex--)
            {
                bool firstCycle = true;
                for (int courseIndex = 0; courseIndex < this.Courses.Count; courseIndex++)
                {
                    // Scanning of this column stops at the first course with fewer cycles, so
                    // later courses are skipped for this column.
                    if (this.Courses[courseIndex].Cycles.Count <= cycleIndex)
                        break;
                    if (!string.IsNullOrEmpty(this.Courses[courseIndex].Cycles[cycleIndex].Link))
                    {
                        // With a positive DownloadCycles limit, each column whose name starts with
                        // "Cycle" is counted once, at its first linked course; other columns are
                        // taken without counting. Example with limit 2 and columns Cycle 4, Cycle
                        // 3, Cycle 2 read backwards: Cycle 4 brings the count to 1 and Cycle 3 to
                        // 2. Cycle 2 brings it to 3, which passes the limit, so both loops stop
                        // and only the first two columns are returned.
                        if (Settings.Options.Instance.DownloadCycles > 0)
                        {
                            if (firstCycle && this.Courses[courseIndex].Cycles[cycleIndex].Name.StartsWith("Cycle"))
                            {
                                totalCycle++;
                                firstCycle = false;
                            }
                            if (totalCycle > Settings.Options.Instance.DownloadCycles)
                                break;
                        }
                        this.Courses[courseIndex].Cycles[cycleIndex].Exclude = false;
                        lastCycles.Add(this.Courses[courseIndex].Cycles[cycleIndex]);
                    }
                }
                // This also ends the outer loop once the limit is passed. With a limit of 0 the
                // count stays 0 and never passes it, so every linked cycle is taken.
                if (totalCycle > Settings.Options.Instance.DownloadCycles)
                    break;
            }
            return lastCycles;
		}

		public void PopulateParent(Student parent)
		{
			this.Parent = parent;
			foreach (var course in this.Courses)
				course.PopulateParent(this);
		}

		public bool IsSameAs(Grades old)
		{
			if (this.Courses.Count != old.Courses.Count)
				return false;
			for (int cnt = 0; cnt < this.Courses.Count; cnt++)
				if (!this.Courses[cnt].IsSameAs(old.Courses[cnt]))
					return false;
			return true;
        }

        public string GetDifferenceInSummary(Grades old)
        {
            var sb = new StringBuilder();

            sb.AppendFormat("<h1>{0} ({1})</h1>\n", this.StudentName, this.SchoolName);

			sb.Append("<table border=1 cellborder=1 cellpadding=5 cellspacing=0>\n");
            sb.AppendFormat("<tr><td><b>{0}</tr>\n", string.Join("<td><b>", Headers));
			for (int cnt = 0; cnt < this.Courses.Count; cnt++)
			{
				// Courses are matched on name and period rather than position. A course with no
				// match gets a null old course, which makes all its cycle cells red.
				Course oldCourse = old.Courses.SingleOrDefault(x => x.CourseName == this.Courses[cnt].CourseName && x.Period == this.Courses[cnt].Period);
				sb.AppendFormat("{0}\n", this.Courses[cnt].GetDifferenceInSummary(oldCourse));
			}
			sb.Append("</table>\n");

            return sb.ToString();
        }

		public string GetDifferenceInDetails(Grades old)
		{
			var sb = new StringBuilder();
			for (int cnt = 0; cnt < this.Courses.Count; cnt++)
			{
				Course oldCourse = old.Courses.SingleOrDefault(x => x.CourseName == this.Courses[cnt].CourseName && x.Period == this.Courses[cnt].Period);
				if (!this.Courses[cnt].IsSameAs(oldCourse))
					sb.AppendFormat("{0}", this.Courses[cnt].GetDifferenceInDetails(oldCourse));
			}

			return sb.ToString();
		}

		public string GetHtml(bool includingDetail = true)
		{
			var sb = new StringBuilder();
			sb.AppendFormat("<h1>{0} ({1})</h1>\n", this.StudentName, this.SchoolName);
			sb.Append("<table border=1 cellborder=1 cellpadding=5 cellspacing=0>\n");
			sb.AppendFormat("<tr><td><b>{0}</tr>\n", string.Join("<td><b>", Headers));
			for (int cnt = 0; cnt < this.Courses.Count; cnt++)
			{
				sb.AppendFormat("{0}\n", this.Courses[cnt].GetHtml());
			}
			sb.Append("</table>\n");

            if (includingDetail)
            {
                // Detail sections are written cycle by cycle across all courses, bounded by the
                // first course's cycle count.
                int maxCycle = this.Courses[0].Cycles.Count;
                for (int cycleIndex = 0; cycleIndex < maxCycle; cycleIndex++)
                {
                    for (int courseIndex = 0; courseIndex < this.Courses.Count; courseIndex++)
                    {
                        if (this.Courses[courseIndex].Cycles.Count <= cycleIndex)
                            break;
                        if (this.Courses[courseIndex].Cycles[cycleIndex].Detail != null)
                            sb.AppendFormat("{0}", this.Courses[courseIndex].Cycles[cycleIndex].GetHtml());
                    }
                }
            }
			return sb.ToString();
		}
	}
}

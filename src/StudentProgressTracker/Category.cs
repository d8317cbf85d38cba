/*
 * Parses one grade category out of a detail page and renders it either as a plain HTML table or as
 * a change report against an earlier snapshot. The category is a span naming it with its weight,
 * followed by a table of assignments. The constructor turns the first table row into headers and
 * every later row into a Task, then removes the final row and keeps it as the category average.
 * IsSameAs compares tasks by position, but GetDifference pairs them by Task.Id, so reordered rows
 * are not reported as changes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UtilityLib;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Linq;

namespace StudentProgressTracker
{
	public class Category
	{
		public string Name { get; set; }
		public int Weight { get; set; }
		public List<string> Headers { get; set; }
		public List<Task> Tasks { get; set; }
		public double Average { get; set; }

		/// <summary>
		/// Key that Detail.GetDifference uses to pair categories across snapshots; for example,
		/// Name "Homework" with Weight 30 gives "Homework - 30".
		/// </summary>
		public string Id
		{
			get
			{
				return string.Format("{0} - {1}", this.Name, this.Weight);
			}
		}

		public Category() { }

		public Category(string src)
		{
			this.Name = src.GetMatchString(@"<span class=CategoryName>(?<name>.*?) - .*?%</span>");
			this.Weight =src.GetMatchString(@"<span class=CategoryName>.*? - (?<weight>.*?)%</span>").ToInt(0);

			Tasks = new List<Task>();
			var rows = src.GetMatchesStringList(@"<tr.*?>.*?</tr>");
			foreach (string line in rows)
			{
				var cells = line.GetMatchesStringList(@"<t[h|d].*?>(?<text>.*?)</t[h|d]>");
				// Rows with six cells are cut to five so that every Task gets the same five
				// columns, which it reads by index.
				if (cells.Count == 6)
					cells = cells.Take(5).ToList();
				if (Headers == null)
				{
					Headers = cells;
				}
				else
				{
					Tasks.Add(new Task(cells));
				}
			}
			// The last parsed row holds the category average in its grade column, so it is read
			// into Average and then removed from the task list.
			this.Average = Tasks[Tasks.Count - 1].Grade.ToDouble(0);
			Tasks.RemoveAt(Tasks.Count - 1);
		}

		public bool IsSameAs(Category old)
		{
			if (old == null || this.Tasks.Count != old.Tasks.Count)
				return false;
			for (int cnt = 0; cnt < this.Tasks.Count; cnt++)
				if (!this.Tasks[cnt].IsSameAs(old.Tasks[cnt]))
					return false;
			if (this.Average != old.Average)
				return false;
			return true;
		}

		public string GetDifference(Category old)
		{
			if (this.IsSameAs(old))
				return string.Empty;

			var oldTasks = old.Tasks.ToList();

			var sb = new StringBuilder();
			sb.AppendFormat("<p>{0} - {1}% - <b>Average: ", this.Name, this.Weight);
			if (this.Average != old.Average)
			{
                sb.AppendFormat("<span class=change>{0} &rarr; {1}</span></b>\n", old.Average, this.Average);
			}
			else
			{
                sb.AppendFormat("{0}</b>\n", this.Average);
			}
			sb.Append("<table border=1 cellborder=1 cellpadding=5 cellspacing=0>\n");
			sb.AppendFormat("<tr><td><b>{0}</tr>\n", string.Join("<td><b>", Headers));
			for (int cnt = 0; cnt < this.Tasks.Count; cnt++)
			{
				var id = this.Tasks[cnt].Id;
				// Tasks are paired by Name plus Assigned date, and each matched old task is
				// removed from the copy, so whatever remains after the loop is reported as
				// deleted.
				var oldTask = oldTasks.FirstOrDefault(x => x.Id == id);
				if (oldTask != null)
				{
					if (!this.Tasks[cnt].IsSameAs(oldTask))
						sb.AppendFormat("  {0}\n", this.Tasks[cnt].GetDifference(oldTask));
					oldTasks.Remove(oldTask);
				}
				else
				{
                    sb.AppendFormat("{0}\n", this.Tasks[cnt].GetHtml("<font color=red>NEW:</font> "));
				}
			}
			foreach (var task in oldTasks)
				sb.AppendFormat("{0}\n", task.GetHtml("<font color=red>DEL:</font> "));
			sb.AppendFormat("</table>");
			return sb.ToString();
		}

		public string GetHtml()
		{
			var sb = new StringBuilder();
			sb.AppendFormat("<p>{0} - {1}%\n", this.Name, this.Weight);
			sb.Append("<table border=1 cellborder=1 cellpadding=5 cellspacing=0>\n");
			sb.AppendFormat("<tr><td>{0}</tr>\n",  string.Join("<td>", Headers));
			if (Tasks != null)
			{
				foreach (var task in this.Tasks)
					sb.AppendFormat("{0}\n", task.GetHtml(null));
			}
			sb.AppendFormat("<tr><td colspan=3><b>Average<td colspan=2><b>{0}</tr>\n", Average);
			sb.AppendFormat("</table>");
			return sb.ToString();
		}
	}
}

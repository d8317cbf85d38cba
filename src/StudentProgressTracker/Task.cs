/*
 * One assignment row of a category table, built from five cells in the order name, assigned date,
 * due date, grade, note. Id joins name and assigned date and is how Category.GetDifference pairs
 * tasks across snapshots. As a result, only due date, grade and note can show as changed in a CHG
 * row.
 */
using System;
using System.Collections.Generic;
using UtilityLib;
using System.Xml.Serialization;
using System.Text;

namespace StudentProgressTracker
{
	public class Task
	{
		public string Name { get; set; }
		public string Assigned { get; set; }
		public string Due { get; set; }
		public string Grade { get; set; }
		public string Note { get; set; }
		[XmlIgnore()]
		public string Id
		{
			get
			{
				return string.Format("{0} {1}", this.Name, this.Assigned);
			}
		}

		public Task() { }

		/// <summary>
		/// The list must hold at least five cells; Category cuts six-cell rows to five before
		/// calling this.
		/// </summary>
		public Task(List<string> list)
		{
			this.Name = list[0].Replace("&amp;", "&");
			this.Assigned = list[1];
			this.Due = list[2];
			this.Grade = list[3];
			this.Note = list[4].Trim();
		}

		public bool IsSameAs(Task task)
		{
			return this.Name.IsEqual(task.Name) && this.Assigned.IsEqual(task.Assigned) && this.Due.IsEqual(task.Due) && this.Grade.IsEqual(task.Grade) && this.Note.IsEqual(task.Note);
		}

		public string GetDifference(Task old)
		{
			if (this.IsSameAs(old))
				return string.Empty;

			var sb = new StringBuilder();

			var due = this.Due;
			if (!this.Due.IsEqual(old.Due))
			{
				due = string.Format("<span class=change>{0} &rarr; {1}</span>", old.Due, this.Due);
			}
			var grade = this.Grade;
			if (!this.Grade.IsEqual(old.Grade))
			{
				grade = string.Format("<span class=change>{0} &rarr; {1}</span>", old.Grade, this.Grade);
			}
			var note = this.Note;
			if (!this.Note.IsEqual(old.Note))
			{
				note = string.Format("<span class=change>{0} &rarr; {1}</span>", old.Note, this.Note);
			}
			sb.AppendFormat("<tr><td><font color=red>CHG:</font> {0}<td>{1}<td>{2}<td>{3}<td>{4}</tr>", Name, Assigned, due.ToHtml(), grade.ToHtml(), note.ToHtml());
			return sb.ToString();
		}

		public string GetHtml(string lead)
		{
			var sb = new StringBuilder();
			// Format item 5 is the lead, placed in front of the name: "NEW: " or "DEL: " markup
			// from Category, or null, which formats as nothing.
			sb.AppendFormat("<tr><td>{5}{0}<td>{1}<td>{2}<td>{3}<td>{4}</tr>", this.Name, this.Assigned, this.Due.ToHtml(), this.Grade.ToHtml(), this.Note.ToHtml(), lead);
			return sb.ToString();
		}
	}
}

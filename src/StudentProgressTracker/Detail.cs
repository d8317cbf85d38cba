/*
 * Parses a cycle's detail page into its name, current average, weighted categories with their
 * tasks, and teacher notes. It renders the result as HTML or as a change report against an earlier
 * Detail. IsSameAs walks categories and notes by position. GetDifference instead pairs categories
 * by Category.Id and notes by name, then lists unmatched new entries and leftover old ones
 * separately. GetHtml reads the parent cycle's name, so Parent must be set, either by the
 * constructor or by PopulateParent after loading from XML.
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
	public class Detail
	{
		[XmlIgnore()]
		public Cycle Parent { get; private set; }

        public string Name { get; set; }
		public double Average { get; set; }
		public List<Category> Categories { get; set; }
		public List<Note> Notes { get; set; }

		public Detail() { }

		public Detail(Cycle parent, string src)
		{
            this.Parent = parent;
			Categories = new List<Category>();
			
            this.Name = src.GetMatchString(@"<h3 class=ClassName>(?<name>.*?)</h3>");
            this.Average = src.GetMatchString(@"<p class=CurrentAverage>Current Average: (?<average>.*?)</p>").ToDouble(0);

            // Each match runs from a category name span to the end of the next table, which gives
            // Category's constructor exactly one category and its table.
            List<string> catList = src.GetMatchesStringList(@"<span class=CategoryName>.*?<table.*?</table>");
            foreach (string cat in catList)
            {
                this.Categories.Add(new Category(cat));
            }

            this.Notes = new List<Note>();
			// A note is a header span immediately followed by a text paragraph; each such pair
			// becomes one Note.
			List<string> noteList = src.GetMatchesStringList(@"<span class=GradeDetailTextHeader>.*?</span><p class=GradeDetailText>.*?</p>");
			foreach (string noteDetail in noteList)
			{
				this.Notes.Add(new Note(noteDetail));
			}
		}

		public void PopulateParent(Cycle parent)
		{
			this.Parent = parent;
		}

		public bool IsSameAs(Detail old)
		{
			if (this.Categories.Count != old.Categories.Count)
				return false;
			if (this.Notes.Count != old.Notes.Count)
				return false;
			for (int cnt = 0; cnt < this.Categories.Count; cnt++)
				if (!this.Categories[cnt].IsSameAs(old.Categories[cnt]))
					return false;
			for (int cnt = 0; cnt < this.Notes.Count; cnt++)
				if (!this.Notes[cnt].IsSameAs(old.Notes[cnt]))
					return false;
			return true;
		}

		public string GetDifference(Detail old)
		{
			if (this.IsSameAs(old))
				return string.Empty;

			var sb = new StringBuilder();

			var oldCategories = old.Categories.ToList();
			for (int cnt = 0; cnt < this.Categories.Count; cnt++)
			{
				var id = this.Categories[cnt].Id;
				// SingleOrDefault throws InvalidOperationException when two old categories share
				// an Id. Matched categories are removed from the copy, so those left after the
				// loop are the ones that disappeared and are listed under OLD.
				var oldCat = oldCategories.SingleOrDefault(x => x.Id == id);
				if (oldCat != null)
				{
					if (!this.Categories[cnt].IsSameAs(oldCat))
						sb.AppendFormat("{0}", this.Categories[cnt].GetDifference(oldCat));
					oldCategories.Remove(oldCat);
				}
				else
				{
					sb.Append("<br>NEW:\n");
					sb.AppendFormat("{0}", this.Categories[cnt].GetHtml());
				}
			}
			if (oldCategories.Count > 0)
			{
				sb.Append("<br>OLD:\n");
				foreach(var cat in oldCategories)
					sb.AppendFormat("{0}", cat.GetHtml());
			}

			sb.AppendFormat("<table>\n");
			var oldNotes = old.Notes.ToList();
			for (int cnt = 0; cnt < this.Notes.Count; cnt++)
			{
				var oldNote = oldNotes.SingleOrDefault(x => x.Name == this.Notes[cnt].Name);
				if (oldNote != null)
				{
					// For a matched note only a changed comment is reported; an unchanged note
					// writes nothing.
					if (oldNote.Comment != this.Notes[cnt].Comment)
					{
						sb.AppendFormat("<tr><td>{0}<td><span class=change>{1} &rarr; {2}</span></tr>\n", this.Notes[cnt].Name, oldNote.Comment, this.Notes[cnt].Comment);
					}
					oldNotes.Remove(oldNote);
				}
				else
				{
					sb.AppendFormat("{0}", this.Notes[cnt].GetHtml("NEW: "));
				}
			}
			if (oldNotes.Count > 0)
			{
				foreach (var note in oldNotes)
					sb.AppendFormat("{0}", note.GetHtml("DEL: "));
			}
			sb.AppendFormat("</table>\n");

			return sb.ToString();
		}

		public string GetHtml()
		{
			var sb = new StringBuilder();
			sb.AppendFormat("<p><b>{0} - {1}</b>\n", this.Parent.Name, this.Name);
			sb.AppendFormat("<br>Current Average: {0}\n", this.Average);
			if (Categories != null)
			{
				foreach (var cat in this.Categories)
					sb.AppendFormat("{0}\n", cat.GetHtml());
			}
			if (Notes != null && Notes.Count > 0)
			{
				sb.AppendFormat("<table>\n");
				foreach (var note in this.Notes)
					sb.AppendFormat("{0}\n", note.GetHtml(null));
				sb.AppendFormat("</table>\n");
			}
			return sb.ToString();
		}
	}
}

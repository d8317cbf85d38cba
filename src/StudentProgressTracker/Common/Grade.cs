/*
 * Turns the HTML of a student list page into a Family snapshot of Student objects, each owning a
 * Grades object, and saves or loads that snapshot as an XML file named from a timestamp.
 * Comparisons pair the students of two snapshots by Id and hand equality, summary and detail HTML
 * to Grades. Parent links are left out of the XML, so Load must call PopulateParent to relink each
 * Student and its Grades before GetDifference, which reads old.Parent.TimeStamp. GetNextStudent
 * gives the order in which the monitoring run visits students.
 */
using StudentProgressTracker.Settings;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using UtilityLib;

namespace StudentProgressTracker
{
    public class Family
    {
        public DateTime TimeStamp { get; set; }

        public List<Student> Students { get; set; }

        public int NumberOfCycles { get; set; }

        /// <summary>
        /// Load creates an empty instance through this constructor before filling it from XML, so
        /// it must stay parameterless.
        /// </summary>
        public Family() { }

        /// <summary>
        /// Builds a new snapshot stamped with the local time of parsing, with NumberOfCycles fixed
        /// at 10, and adds one Student for each string returned for the DailySummary link pattern,
        /// in page order. A page with no such links gives an empty Students list, not null.
        /// </summary>
        public Family(string src)
        {
            this.NumberOfCycles = 10;
            this.TimeStamp = System.DateTime.Now;
            this.Students = new List<Student>();
            var strLst = src.GetMatchesStringList("<a href=\"DailySummary.aspx\\?student_id=.*?</a>");

            foreach (var line in strLst)
            {
                this.Students.Add(new Student(this, line));
            }
        }

        public string GetNames()
        {
            // Two students named Ann and Ben give "Ann and Ben"; an empty list gives an empty
            // string.
            return string.Join(" and ", this.Students.Select(x => x.FirstName));
        }

        /// <summary>
        /// Passing null starts the walk and passing the current student steps forward. IndexOf
        /// compares references, so st must be an object from this list. With three students, index
        /// 2 gives 2 &lt; 2 false and returns null, which the caller treats as the end of the run.
        /// A student that is not in the list gives -1 and restarts at index 0.
        /// </summary>
        public Student GetNextStudent(Student st)
        {
            if (this.Students.Count == 0)
            {
                return null;
            }
            else if (st == null)
            {
                return this.Students[0];
            }
            else
            {
                var i = this.Students.IndexOf(st);
                return i < this.Students.Count - 1 ? this.Students[i + 1] : null;
            }
        }

        /// <summary>
        /// Only students of this snapshot are checked, so a student present only in old does not
        /// count as a change. A student missing from old makes the result false. An empty Students
        /// list gives true.
        /// </summary>
        public bool IsSameAs(Family old)
        {
            for (int i = 0; i < this.Students.Count; i++)
            {
                var oldStudent = old.Students.FirstOrDefault(x => x.Id == this.Students[i].Id);
                if (oldStudent == null || this.Students[i].IsSameAs(oldStudent) == false)
                {
                    return false;
                }
            }

            return true;
        }

        public string GetDifference(Family old)
        {
            // With no reference snapshot the report is the full HTML of every student.
            if (old == null) return this.GetHtml();

            var sb = new StringBuilder();
            for (int i = 0; i < this.Students.Count; i++)
            {
                var oldStudent = old.Students.FirstOrDefault(x => x.Id == this.Students[i].Id);
                // A student with no match in old is treated as new and shown in full. Each
                // student's block ends with a newline.
                sb.AppendFormat("{0}\n", oldStudent == null ? this.Students[i].GetHtml() : this.Students[i].GetDifference(oldStudent));
            }
            return sb.ToString();
        }

        public string GetHtml(bool includingDetail = true)
        {
            var sb = new StringBuilder();
            foreach (var student in this.Students)
            {
                sb.Append(student.GetHtml(includingDetail));
            }
            return sb.ToString();
        }

        public void SaveXml()
        {
            SaveXmlTo(GetFileName());
        }

        public void SaveXmlTo(string fileName)
        {
            this.XmlSerialize(fileName);
        }

        public static string GetFileName()
        {
            return GetFileName(System.DateTime.Now);
        }

        /// <summary>
        /// The path is LocalFolder plus FileNamePrefix, dt formatted with DateTimeFormat, and
        /// ".xml". Two times that format to the same text map to one file, so a later SaveXml
        /// overwrites the earlier snapshot.
        /// </summary>
        public static string GetFileName(DateTime dt)
        {
            return Path.Combine(Options.Instance.LocalFolder,
                string.Format("{0}{1}.xml", Options.Instance.FileNamePrefix,
                dt.ToString(Options.Instance.DateTimeFormat)));
        }

        public static Family Load(string fileName)
        {
            // A null, empty or nonexistent path gives null, which callers use to mean there is no
            // reference snapshot.
            if (string.IsNullOrEmpty(fileName) || File.Exists(fileName) == false) return null;

            var f = new Family();
            f.XmlDeserialize(fileName);
            // The argument is ignored; each Student gets this Family as parent.
            f.PopulateParent(null);

            // A snapshot whose XML has no timestamp takes the file's last write time, so report
            // subjects and "since" lines still show a real time.
            if (f.TimeStamp == DateTime.MinValue)
            {
                var fi = new FileInfo(fileName);
                f.TimeStamp = fi.LastWriteTime;
            }

            return f;
        }

        public void PopulateParent(object parent)
        {
            foreach (var student in this.Students)
            {
                student.PopulateParent(this);
            }
        }

        /// <summary>
        /// This finds a file only if a snapshot was saved under the same formatted name as the
        /// present moment.
        /// </summary>
        public static Family LoadCurrent()
        {
            return Load(GetFileName());
        }
    }

    public class Student
    {
        /// <summary>
        /// Kept out of XML because it points back to the containing Family; PopulateParent restores
        /// it after loading.
        /// </summary>
        [XmlIgnore]
        public Family Parent { get; private set; }
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Grades Grades { get; set; }

        public Student() { }

        /// <summary>
        /// The pattern takes the id from the query string and splits link text of the form "Last,
        /// First". If it fails, Id and both names stay null, but Grades is still created.
        /// </summary>
        public Student(Family parent, string src)
        {
            this.Parent = parent;
            var m = src.GetMatch("<a href=\"DailySummary.aspx\\?student_id=(?<id>.*?)\">(?<lastName>.*?), (?<firstName>.*?)</a>");
            if (m.Success)
            {
                this.Id = m.Groups["id"].Captures[0].Value;
                this.LastName = m.Groups["lastName"].Captures[0].Value.Trim();
                this.FirstName = m.Groups["firstName"].Captures[0].Value.Trim();
            }

            this.Grades = new Grades(this);
        }

        public bool IsSameAs(Student old)
        {
            return this.Grades.IsSameAs(old.Grades);
        }

        public string GetDifference(Student old)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("{0}\n", this.Grades.GetDifferenceInSummary(old.Grades));
            if (IsSameAs(old) == false)
            {
                // old.Parent must be set, which Load does for snapshots read from disk.
                sb.AppendFormat("<p><h2>Details of changes for {0} since {1}</h2>\n", this.FirstName, old.Parent.TimeStamp.ToString("ddd MMM d, yyyy HH:mm"));
                sb.AppendFormat("{0}\n", this.Grades.GetDifferenceInDetails(old.Grades));
            }
            else
            {
                sb.AppendFormat("<p><h2>No changes detected for {0} since {1}</h2>\n", this.FirstName, old.Parent.TimeStamp.ToString("ddd MMM d, yyyy HH:mm"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Called after deserialization to restore the back-links that Parent's XmlIgnore drops.
        /// </summary>
        public void PopulateParent(Family parent)
        {
            this.Parent = parent;
            this.Grades.PopulateParent(this);
        }

        public string GetHtml(bool includingDetail = true)
        {
            return this.Grades.GetHtml(includingDetail);
        }
    }
}

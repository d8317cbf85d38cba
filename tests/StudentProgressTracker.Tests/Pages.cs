/*
 * Supplies tiny HTML pages shaped like the site's student list, grade table and cycle detail, and
 * a helper that reads a whole family from them. ReadFamily sets the shared DownloadCycles and
 * walks the students with GetNextStudent from null until null. For each student it processes the
 * grade table, then processes every returned cycle with the same cycle page, so all students and
 * cycles get identical data. Optional arguments let a test swap in one altered page and compare
 * the result with an unaltered read.
 */
using StudentProgressTracker.Settings;
using Xunit;

// The tests set Options.Instance.DownloadCycles, which all of them share
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StudentProgressTracker.Tests
{
    /// <summary>
    /// Small Home Access pages, as the browser serializes them, and a family read from them
    /// in the order the monitoring run reads them.
    /// </summary>
    internal static class Pages
    {
        /// <summary>
        /// Two students with ids 101 and 102, each given as link text in "Last, First" form.
        /// </summary>
        public const string StudentList =
            "<div><a href=\"DailySummary.aspx?student_id=101\">Smith, Anna</a>\n" +
            "<a href=\"DailySummary.aspx?student_id=102\">Smith, Ben</a></div>";

        /// <summary>
        /// Two courses with three linked cells: Math Cycle 1 and Cycle 2, and English Cycle 1.
        /// English's Cycle 2 is plain text, and both Exam 1 cells are empty, one of them as
        /// &amp;nbsp;.
        /// </summary>
        public const string GradeTable =
            "<div class=StudentHeader><span class=StudentName>Anna Smith</span> (Lincoln High)</div>\n" +
            "<table class=DataTable>\n" +
            "<tr><th>Teacher</th><th>Course</th><th>Period</th><th>Cycle 1</th><th>Cycle 2</th><th>Exam 1</th></tr>\n" +
            "<tr><td>Jones</td><td>Math</td><td>1</td><td><a href=\"?data=m1&amp;s=1\">91</a></td><td><a href=\"?data=m2\">88</a></td><td>&nbsp;</td></tr>\n" +
            "<tr><td>Lee</td><td>English</td><td>2</td><td><a href=\"?data=e1\">85</a></td><td>79</td><td></td></tr>\n" +
            "</table>";

        /// <summary>
        /// One course page with two categories, each ending in an Average row. The Tests average is
        /// "N/A", and the teacher note follows the tables.
        /// </summary>
        public const string CyclePage =
            "<h3 class=ClassName>Math</h3>\n<p class=CurrentAverage>Current Average: 87.50</p>\n" +
            "<span class=CategoryName>Homework - 40%</span>\n<table>\n" +
            "<tr><th>Assignment</th><th>Assigned</th><th>Due</th><th>Grade</th><th>Note</th></tr>\n" +
            "<tr><td>HW 1 &amp; 2</td><td>09/01</td><td>09/03</td><td>90</td><td> </td></tr>\n" +
            "<tr><td>HW 3</td><td>09/05</td><td>09/07</td><td>85</td><td>late</td></tr>\n" +
            "<tr><td>Average</td><td></td><td></td><td>87.50</td><td></td></tr>\n</table>\n" +
            "<span class=CategoryName>Tests - 60%</span>\n<table>\n" +
            "<tr><th>Assignment</th><th>Assigned</th><th>Due</th><th>Grade</th><th>Note</th></tr>\n" +
            "<tr><td>Test 1</td><td>09/10</td><td>09/10</td><td>88</td><td></td></tr>\n" +
            "<tr><td>Average</td><td></td><td></td><td>N/A</td><td></td></tr>\n</table>\n" +
            "<span class=GradeDetailTextHeader>Teacher Note</span><p class=GradeDetailText>Good work</p>";

        /// <summary>
        /// The default downloadCycles of 1 means each student processes exactly one cycle page.
        /// </summary>
        public static Family ReadFamily(string cyclePage = CyclePage, int downloadCycles = 1,
            string gradeTable = GradeTable, string studentList = StudentList)
        {
            // Grade-table reads follow this shared setting, so it is set before any student is
            // read.
            Options.Instance.DownloadCycles = downloadCycles;
            var family = new Family(studentList);
            for (var student = family.GetNextStudent(null); student != null; student = family.GetNextStudent(student))
            {
                foreach (var cycle in student.Grades.Process(gradeTable))
                {
                    cycle.Process(cyclePage);
                }
            }
            return family;
        }
    }
}

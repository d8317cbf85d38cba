/*
 * Exercises the monitoring pipeline on small fixed pages, from the student list through the grade
 * table to one cycle's details. It then checks snapshots, change reports, the full report, mail
 * sending and options persistence. Several tests change the shared Options.Instance, so
 * DownloadCycles is set before every grade-table read. The SMTP test runs a tiny server on a
 * loopback port in a background task. The options test puts back any existing options file so the
 * user's own settings survive.
 */
using StudentProgressTracker.Settings;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace StudentProgressTracker.Tests
{
    public class JobTests
    {
        [Fact]
        public void MonitoringRunReadsStudentsGradeTableAndCyclePage()
        {
            // The family parses the two student links; GetNextStudent(null) starts the walk, and
            // it returns null after the last student.
            var family = new Family(Pages.StudentList);
            Assert.Equal("Anna and Ben", family.GetNames());
            var student = family.GetNextStudent(null);
            Assert.Equal("101", student.Id);
            Assert.Equal("102", family.GetNextStudent(student).Id);
            Assert.Null(family.GetNextStudent(family.Students[1]));

            // With DownloadCycles 1, the grade-table read returns only the Math Cycle 2 link.
            Options.Instance.DownloadCycles = 1;
            var cycles = student.Grades.Process(Pages.GradeTable);
            Assert.Equal("Anna Smith", student.Grades.StudentName);
            Assert.Equal("Lincoln High", student.Grades.SchoolName);
            Assert.Equal(new[] { "Math", "English" }, student.Grades.Courses.Select(x => x.CourseName));
            Assert.Equal("Math Cycle 2 ?data=m2", string.Join(",", cycles.Select(x => x.Parent.CourseName + " " + x.Name + " " + x.Link)));

            // With 0, every linked cell comes back: m2, then m1 with its "&amp;" decoded, then e1.
            // English's Cycle 2 cell has no link and is absent.
            Options.Instance.DownloadCycles = 0;
            cycles = family.GetNextStudent(student).Grades.Process(Pages.GradeTable);
            Assert.Equal(new[] { "?data=m2", "?data=m1&s=1", "?data=e1" }, cycles.Select(x => x.Link));

            // Reading the cycle page turns "87.50" into 87.5, drops the "%" from category ids,
            // decodes "&amp;" in task names and makes the teacher note the single note.
            cycles[0].Process(Pages.CyclePage);
            var detail = cycles[0].Detail;
            Assert.Equal("Math", detail.Name);
            Assert.Equal(87.5, detail.Average);
            Assert.Equal(new[] { "Homework - 40", "Tests - 60" }, detail.Categories.Select(x => x.Id));
            Assert.Equal(87.5, detail.Categories[0].Average);
            Assert.Equal(new[] { "HW 1 & 2", "HW 3" }, detail.Categories[0].Tasks.Select(x => x.Name));
            Assert.Equal("late", detail.Categories[0].Tasks[1].Note);
            Assert.Equal("Good work", detail.Notes.Single().Comment);
        }

        [Fact]
        public void SnapshotLoadsBackWithItsParents()
        {
            var family = Pages.ReadFamily();
            // The 85 grade on the cycle page becomes 80, so the two families differ in one task of
            // every cycle.
            var changed = Pages.ReadFamily(Pages.CyclePage.Replace(">85<", ">80<"));
            // GetTempFileName creates an empty file, which the finally block deletes even when an
            // assertion fails.
            var fileName = Path.GetTempFileName();
            try
            {
                family.SaveXmlTo(fileName);
                var loaded = Family.Load(fileName);

                // Comparing in both directions checks that the reloaded family works on either
                // side of GetDifference exactly as the original does.
                Assert.Equal(family.TimeStamp, loaded.TimeStamp);
                Assert.Equal(family.GetHtml(), loaded.GetHtml());
                Assert.Equal(family.GetDifference(changed), loaded.GetDifference(changed));
                Assert.Equal(changed.GetDifference(family), changed.GetDifference(loaded));
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        [Fact]
        public void CompareMarksEachChange()
        {
            var old = Pages.ReadFamily();
            // Three edits: a grade goes from 90 to 95, a task is renamed, and the note changes.
            var page = Pages.CyclePage
                .Replace("<td>90</td>", "<td>95</td>")
                .Replace("<tr><td>HW 3</td>", "<tr><td>HW 4</td>")
                .Replace("Good work", "Great work");

            var diff = Pages.ReadFamily(page).GetDifference(old);

            // A changed value shows as "old &rarr; new" in a change span, and the renamed task
            // shows as one NEW entry and one DEL entry.
            Assert.Contains("<span class=change>90 &rarr; 95</span>", diff);
            Assert.Contains("NEW:</font> HW 4", diff);
            Assert.Contains("DEL:</font> HW 3", diff);
            Assert.Contains("<span class=change>Good work &rarr; Great work</span>", diff);
            Assert.Contains("Details of changes for Anna", diff);
            // Comparing a family with an identical read reports no changes.
            Assert.Contains("No changes detected for", Pages.ReadFamily().GetDifference(old));

            // A student added at the top of the list is reported whole; the others keep their pairs
            var grown = Pages.ReadFamily(studentList: Pages.StudentList.Replace("<div>", "<div><a href=\"DailySummary.aspx?student_id=100\">Smith, Cara</a>\n"));
            // One extra student makes the families differ as a whole, even though each original
            // student's pages are unchanged.
            Assert.False(grown.IsSameAs(old));
            diff = grown.GetDifference(old);
            Assert.DoesNotContain("for Cara", diff);
            Assert.Contains("No changes detected for Anna", diff);

            // A new cycle column shows as new in each student's summary and details
            var table = Pages.GradeTable.Replace("Exam 1</th>", "Exam 1</th><th>Cycle 3</th>")
                .Replace("<td>&nbsp;</td>", "<td>&nbsp;</td><td>93</td>").Replace("<td></td></tr>", "<td></td><td>77</td></tr>");
            // The Cycle 3 column adds 93 for Math in both students, since they read the same
            // table. Four red cells are two students times two places, the summary and the
            // details.
            Assert.Equal(4, Regex.Matches(Pages.ReadFamily(gradeTable: table).GetDifference(old), "<td><font color=red>93</font>").Count);

            // Two courses of the same name are told apart by their periods
            var sameNames = Pages.GradeTable.Replace("English", "Math");
            // Renaming English to Math gives two Math courses in periods 1 and 2, and the 85 in
            // the second course's Cycle 1 cell must still be paired with that same course.
            diff = Pages.ReadFamily(gradeTable: sameNames.Replace(">85<", ">80<")).GetDifference(Pages.ReadFamily(gradeTable: sameNames));
            Assert.Contains("<span class=change>85 &rarr; 80</span>", diff);
        }

        [Fact]
        public void ViewIsTheWholeReport()
        {
            // A null argument gives the whole report with nothing to compare: the empty Exam cell
            // renders as &nbsp; and 87.50 renders as 87.5.
            var html = Pages.ReadFamily().GetDifference(null);

            Assert.Contains("<h1>Anna Smith (Lincoln High)</h1>", html);
            Assert.Contains("<tr><td>Lee<td>English<td>2<td>85<td>79<td>&nbsp;</tr>", html);
            Assert.Contains("<p><b>Cycle 2 - Math</b>\n<br>Current Average: 87.5", html);
            Assert.Contains("<tr><td>HW 3<td>09/05<td>09/07<td>85<td>late</tr>", html);
        }

        [Fact]
        public async System.Threading.Tasks.Task EmailBySmtpArrivesWithSubjectAndHtmlBody()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The server runs on another task because Send blocks until the whole conversation
            // ends.
            var received = System.Threading.Tasks.Task.Run(() => ReceiveMail(listener));
            var email = new EmailSetup
            {
                SmtpServer = "127.0.0.1",
                SmtpPort = ((IPEndPoint)listener.LocalEndpoint).Port,
                EnableSsl = false,
                UserName = "parent@family.example",
                ToEmails = "mom@family.example,dad@family.example",
            };
            // The body is the embedded report template with both placeholders filled, so the test
            // also covers reading the resource.
            var html = Properties.Resources.ReportTemplate.Replace("$HEADER$", "Progress Report").Replace("$BODY$", "<b>HW 3</b>");

            // Send returns false after showing a message box on failure, so true means the server
            // accepted the mail.
            Assert.True(email.Send(html, "Progress Report"));

            listener.Stop();
            var mail = await received;
            // The comma-separated ToEmails must turn into two separate RCPT TO commands.
            Assert.Contains("RCPT TO:<mom@family.example>", mail);
            Assert.Contains("RCPT TO:<dad@family.example>", mail);
            Assert.Contains("Subject: Progress Report", mail);
            Assert.Contains("Content-Type: text/html", mail);
            Assert.Contains("<b>HW 3</b>", mail);
        }

        // A minimal SMTP server: takes one mail and returns the whole conversation from the client
        private static string ReceiveMail(TcpListener listener)
        {
            var log = new StringBuilder();
            using (var client = listener.AcceptTcpClient())
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
            {
                // SmtpClient waits for this greeting before it sends EHLO.
                writer.WriteLine("220 localhost");
                for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    log.AppendLine(line);
                    // After DATA, the lines up to the lone "." form the message; they are logged
                    // without a reply to each line.
                    if (line.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 go ahead");
                        for (line = reader.ReadLine(); line != "."; line = reader.ReadLine())
                        {
                            log.AppendLine(line);
                        }
                    }
                    // Every command, including EHLO and the end of the data, gets "250 OK".
                    // Because that EHLO reply lists no extensions, the client attempts neither
                    // authentication nor TLS.
                    writer.WriteLine(line.StartsWith("QUIT") ? "221 bye" : "250 OK");
                    // Leaving the loop on QUIT lets the using blocks close the connection and the
                    // log be returned.
                    if (line.StartsWith("QUIT")) break;
                }
            }
            return log.ToString();
        }

        [Fact]
        public void GmailCommandCarriesEscapedValues()
        {
            var email = new EmailSetup { ToEmails = "mom@family.example" };

            // In the expected result, "@" becomes %40, spaces %20, "+" %2B and "&" %26, so the
            // body text stays whole inside a single parameter.
            var url = email.GetGmailCommand("Press Ctrl+V & send", "Report for Anna");

            Assert.Equal("https://mail.google.com/mail/?view=cm&fs=1&to=mom%40family.example"
                + "&su=Report%20for%20Anna&body=Press%20Ctrl%2BV%20%26%20send", url);
        }

        [Fact]
        public void OptionsAreSavedAndLoadedBack()
        {
            // The real options file in the user's application-data folder is used, so its bytes
            // are kept here and restored, or the file removed, afterwards.
            var saved = File.Exists(Options.FileName) ? File.ReadAllBytes(Options.FileName) : null;
            try
            {
                // Load returns a new object, so these edits leave Options.Instance untouched.
                var options = Options.Load();
                options.HomeAccessUserName = "parent";
                options.LoginOnStart = false;
                options.EmailSetup.ToEmails = "mom@family.example";
                options.Save();

                var loaded = Options.Load();
                Assert.Equal("parent", loaded.HomeAccessUserName);
                Assert.False(loaded.LoginOnStart);
                Assert.Equal("mom@family.example", loaded.EmailSetup.ToEmails);
                // A property the test never set comes back with its default, showing that defaults
                // survive the round trip.
                Assert.Equal(options.DateTimeFormat, loaded.DateTimeFormat);
            }
            finally
            {
                if (saved == null) File.Delete(Options.FileName);
                else File.WriteAllBytes(Options.FileName, saved);
            }
        }
    }
}

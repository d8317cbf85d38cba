/*
 * Uses xUnit facts to check three things. Pages without matching markup yield null, empty strings,
 * zero and empty lists. Grade numbers parse to the same values under a German thread culture.
 * History file names built from times sort in time order as plain strings.
 */
using StudentProgressTracker.Settings;
using System;
using System.Globalization;
using System.Threading;
using Xunit;

namespace StudentProgressTracker.Tests
{
    public class RuleTests
    {
        [Fact]
        public void PageWithoutMatchesGivesEmptyValues()
        {
            Assert.Null(new Family("<p>Session expired</p>").GetNextStudent(null));

            var detail = new Detail(null, "<p>Session expired</p>");
            Assert.Equal(string.Empty, detail.Name);
            Assert.Equal(0, detail.Average);
            Assert.Empty(detail.Categories);
            Assert.Empty(detail.Notes);

            // With downloadCycles set to 0, the cycle cells checked here come back with empty Link
            // and Text.
            var courses = Pages.ReadFamily(downloadCycles: 0).Students[0].Grades.Courses;
            Assert.Equal(string.Empty, courses[1].Cycles[1].Link);
            Assert.Equal(string.Empty, courses[0].Cycles[2].Text);
        }

        [Fact]
        public void GradesReadAsNumbersInAnyCultureAndNonNumbersAsDefault()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so culture-dependent parsing of a
            // period-decimal grade would not give 87.5.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var detail = new Detail(null, Pages.CyclePage);
                Assert.Equal(87.5, detail.Average);
                Assert.Equal(87.5, detail.Categories[0].Average);
                Assert.Equal(40, detail.Categories[0].Weight);
                // A category grade that is not a number reads as the default 0.
                Assert.Equal(0, detail.Categories[1].Average);
            }
            finally
            {
                // Restoring in finally keeps the thread culture for later tests even when an
                // assertion throws.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void HistoryFileNamesSortByTime()
        {
            var names = new[]
            {
                Family.GetFileName(new DateTime(2026, 9, 30, 18, 5, 0)),
                Family.GetFileName(new DateTime(2026, 10, 1, 7, 45, 0)),
                Family.GetFileName(new DateTime(2026, 10, 1, 19, 0, 0)),
            };

            // The first pair crosses a month boundary and the second differs only by hour, so the
            // date and time parts must both order as text.
            Assert.True(string.CompareOrdinal(names[0], names[1]) < 0);
            Assert.True(names[1].CompareTo(names[2]) < 0);
            // Names are paths under the configured local folder.
            Assert.StartsWith(Options.Instance.LocalFolder, names[0]);
        }
    }
}

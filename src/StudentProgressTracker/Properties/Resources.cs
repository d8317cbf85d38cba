using System.IO;

namespace StudentProgressTracker.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// The report page, with $HEADER$ and $BODY$ to fill in.
        /// </summary>
        internal static string ReportTemplate
        {
            get
            {
                // Read from the embedded resource on every access. The name must match the
                // assembly's resource path exactly.
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("StudentProgressTracker.Properties.ReportTemplate.htm"))
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}

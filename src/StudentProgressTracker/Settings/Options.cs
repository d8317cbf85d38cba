/*
 * Keeps every user option as public read/write properties that round-trip through an XML file in
 * the user's application-data folder. Instance loads once on first read and then stays in the
 * static field, while Load returns a separate object on each call. An edited copy therefore takes
 * effect only once it is assigned to Instance. Load starts from the constructor's defaults and
 * overlays the saved file, and Save creates the folder first because it may not exist yet.
 */
using System;
using System.IO;
using UtilityLib;

namespace StudentProgressTracker.Settings
{
    /// <summary>
    /// The user's options, kept in StudentProgressTracker\Options.xml in the application-data folder.
    /// </summary>
    public class Options
    {
        /// <summary>
        /// Shared by every reader of Instance; it is null until the first read or an assignment.
        /// </summary>
        private static Options _instance;

        public static Options Instance
        {
            // The first read loads from disk and later reads return the same object, so edits made
            // through Instance are seen everywhere even before they are saved.
            get { return _instance ?? (_instance = Load()); }
            internal set { _instance = value; }
        }

        public static string FileName
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "StudentProgressTracker", "Options.xml");
            }
        }

        public string InitialUrl { get; set; }
        public string StudentListUrl { get; set; }
        public string ProgressUrl { get; set; }
        public string HomeAccessUserName { get; set; }
        public string HomeAccessPassword { get; set; }
        public bool LoginOnStart { get; set; }
        public string LocalFolder { get; set; }
        public string FileNamePrefix { get; set; }
        public string DateTimeFormat { get; set; }
        public bool SaveReportToLocalFolder { get; set; }
        public bool CompareRefFile { get; set; }
        public int DownloadCycles { get; set; }
        public string OnlineHelpUrl { get; set; }
        public string CheckForUpdateUrl { get; set; }
        public bool IsSetup { get; set; }
        public EmailSetup EmailSetup { get; set; }

        /// <summary>
        /// A first run with no saved file uses exactly these values, and a saved file that lacks an
        /// element keeps that element's value from here.
        /// </summary>
        public Options()
        {
            this.InitialUrl = string.Empty;
            this.StudentListUrl = string.Empty;
            this.ProgressUrl = string.Empty;
            this.LoginOnStart = true;
            this.LocalFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "StudentProgressTracker");
            this.FileNamePrefix = "Progress_";
            this.DateTimeFormat = "yyyy-MM-dd_HHmm";
            this.SaveReportToLocalFolder = true;
            this.CompareRefFile = true;
            this.DownloadCycles = 2;
            this.OnlineHelpUrl = "http://tracker.example/help/";
            this.CheckForUpdateUrl = "http://tracker.example/version.txt";
            this.EmailSetup = new EmailSetup();
        }

        /// <summary>
        /// The saved options, or the defaults where none are saved yet.
        /// </summary>
        public static Options Load()
        {
            // The defaults come first, so a missing file yields them unchanged and a present file
            // replaces them with what it holds.
            var options = new Options();
            if (File.Exists(FileName))
            {
                options.XmlDeserialize(FileName);
            }
            return options;
        }

        public void Save()
        {
            // The StreamWriter behind XmlSerialize cannot create a missing folder, so the folder
            // is made first; CreateDirectory does nothing if it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            this.XmlSerialize(FileName);
        }

        public string GetFileFolder()
        {
            // Creates the report folder on demand, so callers can write into the returned path at
            // once.
            Directory.CreateDirectory(this.LocalFolder);
            return this.LocalFolder;
        }
    }
}

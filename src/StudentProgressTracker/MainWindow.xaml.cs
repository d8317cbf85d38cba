/*
 * Hosts browser tabs and drives an automatic scrape. While monitoring is on, each DownloadComplete
 * event calls ProcessContent, which reads the URL to decide what the page is and where to go next:
 * the student list, then each student's daily summary, progress page and cycle pages. That moves
 * _family, _student and _cycles forward one page load at a time. When no student is left, the
 * snapshot is saved as XML, compared with the reference chosen in cmbRef, and written as an HTML
 * report opened in a new tab; email then goes out by SMTP or through a webmail compose tab. Window
 * placement is kept in the current user's registry between runs.
 */
using Microsoft.Win32;
using mshtml;
using StudentProgressTracker.Settings;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using UtilityLib;
using WebBrowserLib;
using System.Diagnostics;

namespace StudentProgressTracker
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Divider entry in cmbRef; choosing it restores the previous selection.
        /// </summary>
        private const string c_separators = "----------";
 
        /// <summary>
        /// Created once by the static constructor; the instance constructor is private.
        /// </summary>
        public static MainWindow Instance{ get; private set; }
        /// <summary>
        /// Snapshot being built by the current run or last reported; _family0 is the reference
        /// snapshot, which may be null.
        /// </summary>
        private Family _family;
        private Family _family0;
        /// <summary>
        /// Student whose pages are being scraped; _cycles holds that student's cycle pages still to
        /// fetch, taken from the front.
        /// </summary>
        private Student _student;
        /// <summary>
        /// The monitoring tab; StartChecking replaces it if its tab has been closed.
        /// </summary>
        private WebBrowserCtrl _webCtrl;
        private List<Cycle> _cycles;

        private bool _monitorEnabled;
        private bool _loggedinOnStart;
        /// <summary>
        /// Last valid cmbRef index, used to undo a choice of the divider or a cancelled Browse.
        /// </summary>
        private int _selectedIndex;

        static MainWindow()
        {
            MainWindow.Instance = new MainWindow();
        }

        private MainWindow()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowPlacement.SetPlacement(this, Reg.CurrentUser.GetValue<string>("WindowLocation"));
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            Reg.CurrentUser.SetValue("WindowLocation", WindowPlacement.GetPlacement(this));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Email stays disabled until a second tab, such as a report, exists.
            this.mnuEmail.IsEnabled = false;

            this.FetchHistoryFiles();
            this.tabControl.SelectionChanged += tabControl_SelectionChanged;
            // The first tab loads the login page with events hooked and becomes the monitoring
            // control.
            this.AddWebBrowserTab(Options.Instance.InitialUrl, true);
            _webCtrl = this.CurrentWebCtrl;

            if (Options.Instance.IsSetup == false)
            {
                var wizard = new Wizard.WizardWindow() { Owner = this };
                wizard.ShowDialog();
            }
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps Back and Forward in step with the tab just selected; a tab that holds no
            // browser leaves them unchanged.
            if (this.CurrentWebCtrl == null) return;

            this.btnBack.IsEnabled = this.CurrentWebCtrl.WebBrowser.CanGoBack;
            this.btnForward.IsEnabled = this.CurrentWebCtrl.WebBrowser.CanGoForward;
        }

        /// <summary>
        /// Only tabs created with hookupEvent get DownloadComplete, so only they can drive
        /// monitoring, auto-login and the report-to-webmail handoff. Title and command state events
        /// follow the same switch.
        /// </summary>
        private void AddWebBrowserTab(string url, bool hookupEvent, string header = "Wait...")
        {
            var tabItem = new CloseableTabItem { MaxLength = 30, Title = header };
            this.tabControl.Items.Add(tabItem);

            var webCtrl = new WebBrowserCtrl();
            tabItem.Content = webCtrl;
            // Tag links the control back to its tab, so the title handler can rename the tab and
            // StartChecking can tell whether the monitoring tab is still open.
            webCtrl.Tag = tabItem;

            if (hookupEvent)
            {
                webCtrl.DownloadComplete += webCtrl_DownloadComplete;
                webCtrl.TitleChange += webCtrl_TitleChange;
                webCtrl.CommandStateChange += webCtrl_CommandStateChange;
            }
            webCtrl.Navigate(url);
            this.tabControl.SelectedItem = tabItem;
            this.mnuEmail.IsEnabled = this.tabControl.Items.Count > 1;
        }

        private void mnuLogin_Click(object sender, RoutedEventArgs e)
        {
            LoginToHomeAccess(this.CurrentWebCtrl);
        }

        private void mnuView_Click(object sender, RoutedEventArgs e)
        {
            this.ViewFile();
        }

        private void mnuCompare_Click(object sender, RoutedEventArgs e)
        {
            this.CompareFiles();
        }

        private void mnuEmail_Click(object sender, RoutedEventArgs e)
        {
            SendEmail(this.CurrentWebCtrl);
        }

        /// <summary>
        /// Rebuilds the report from saved files without scraping: the reference comes from cmbRef
        /// and the new snapshot is the file named for the current time, which is null if none was
        /// saved under that name.
        /// </summary>
        private void mnuTest_Click(object sender, RoutedEventArgs e)
        {
            _family0 = Family.Load(string.Format("{0}", this.cmbRef.SelectedItem));
            _family = Family.LoadCurrent();
            if (Options.Instance.EmailSetup.IsWebMailByGoogle)
            {
                this.PrepareDiffDocument(_family0, _family);
            }
            else
            {
                this.SendEmailBySMTP();
            }
        }

        private void mnuExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void mnuOptions_Click(object sender, RoutedEventArgs e)
        {
            ShowOptionsWindow();
        }

        public void ShowOptionsWindow()
        {
            var wnd = new OptionsWindow() { Owner = this };
            wnd.ShowDialog();
        }

        /// <summary>
        /// Both dialogs must be accepted. If the second file cannot be loaded, nothing is shown.
        /// The report tab is unhooked, so it never starts the webmail handoff.
        /// </summary>
        private void CompareFiles()
        {
            string file0 = null;
            string file1 = null;

            var dlg = new OpenFileDialog();
            dlg.Title = "Open first (old) file";
            dlg.DefaultExt = ".xml";
            dlg.Filter = "Xml Files (*.xml)|*.xml|All Files (*.*)|*.*";
            if (dlg.ShowDialog(this).Value == true)
            {
                file0 = dlg.FileName;

                dlg.Title = "Open second (new) file";
                if (dlg.ShowDialog(this).Value == true)
                {
                    file1 = dlg.FileName;
                    this.PrepareDiffDocument(Family.Load(file0), Family.Load(file1), false);
                }
            }
        }

        private void ViewFile()
        {
            var dlg = new OpenFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "Xml Files (*.xml)|*.xml|All Files (*.*)|*.*";
            if (dlg.ShowDialog(this).Value == true)
            {
                // A null reference makes the report show every student in full.
                this.PrepareDiffDocument(null, Family.Load(dlg.FileName), false);
            }
        }

        private void StartChecking_Click(object sender, RoutedEventArgs e)
        {
            this.StartChecking = true;
        }

        private void CancelChecking_Click(object sender, RoutedEventArgs e)
        {
            this.StartChecking = false;
        }

        /// <summary>
        /// Null when no tab is selected or when the selected tab's content is not a WebBrowserCtrl.
        /// </summary>
        public WebBrowserCtrl CurrentWebCtrl
        { 
            get
            {
                if (this.tabControl.SelectedItem == null)
                {
                    return null;
                }
                else
                {
                    return (this.tabControl.SelectedItem as TabItem).Content as WebBrowserCtrl;
                }
            }
        }

        private void GoHome_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentWebCtrl == null) return;
            this.CurrentWebCtrl.Navigate(Options.Instance.StudentListUrl);
        }

        private void GoBack_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentWebCtrl != null && this.CurrentWebCtrl.WebBrowser.CanGoBack)
            {
                this.CurrentWebCtrl.WebBrowser.GoBack();
            }
        }

        private void GoForward_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentWebCtrl != null && this.CurrentWebCtrl.WebBrowser.CanGoForward)
            {
                this.CurrentWebCtrl.WebBrowser.GoForward();
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentWebCtrl == null) return;
            this.CurrentWebCtrl.WebBrowser.Refresh();
        }

        private void cmbRef_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Browse opens a file dialog. A path already listed, compared without case, is
            // selected instead of added. Setting SelectedItem raises this handler again, and that
            // call records the new index.
            if (cmbRef.SelectedItem.Equals("Browse..."))
            {
                var dlg = new OpenFileDialog();
                dlg.DefaultExt = ".xml";
                dlg.Filter = "Xml Files (*.xml)|*.xml|All Files (*.*)|*.*";
                if (dlg.ShowDialog(this).Value)
                {
                    foreach (var item in cmbRef.Items)
                    {
                        if (dlg.FileName.Equals(item.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            cmbRef.SelectedItem = item;
                            return;
                        }
                    }
                    // New paths go to index 1, just after the empty entry at index 0.
                    cmbRef.Items.Insert(1, dlg.FileName);
                    cmbRef.SelectedItem = dlg.FileName;
                }
                else
                {
                    cmbRef.SelectedIndex = _selectedIndex;
                }
            }
            else if (cmbRef.SelectedItem.Equals(c_separators))
            {
                cmbRef.SelectedIndex = _selectedIndex;
            }
            _selectedIndex = cmbRef.SelectedIndex;
        }

        /// <summary>
        /// Fills cmbRef with an empty entry, every saved snapshot, the divider and Browse. The file
        /// suggested as reference is the last one, by descending string order, whose full path
        /// sorts at or before today's snapshot name. It is the latest snapshot up to today only if
        /// DateTimeFormat sorts in time order as text.
        /// </summary>
        private void FetchHistoryFiles()
        {
            var files = Directory.GetFiles(Options.Instance.GetFileFolder(),
                Options.Instance.FileNamePrefix + "*.xml");
            var refFile = Family.GetFileName(DateTime.Today);
            var suggestedRefFile = files.OrderByDescending(x => x).FirstOrDefault(x => x.CompareTo(refFile) <= 0);

            cmbRef.Items.Add("");
            foreach (var file in files)
            {
                cmbRef.Items.Add(file);
                if (file == suggestedRefFile)
                {
                    cmbRef.SelectedItem = file;
                }
            }
            cmbRef.Items.Add(c_separators);
            cmbRef.Items.Add("Browse...");
        }

        /// <summary>
        /// Setting true enables monitoring, optionally loads the reference from cmbRef, and then
        /// starts the run according to where the monitoring tab is. If closed, a new tab's load
        /// starts it. On the student list, processing starts now. On the login page it logs in.
        /// Anywhere else it goes to the login page. Setting false only clears the flag, so later
        /// page loads stop driving the run.
        /// </summary>
        private bool StartChecking
        {
            set 
            {
                if (value)
                {
                    _monitorEnabled = true;

                    if (Options.Instance.CompareRefFile)
                    {
                        _family0 = Family.Load(string.Format("{0}", this.cmbRef.SelectedItem));
                    }

                    // The first tab runs the monitoring; once closed, a new one takes its place
                    var webCtrl = _webCtrl;
                    if (!this.tabControl.Items.Contains(webCtrl.Tag))
                    {
                        this.AddWebBrowserTab(Options.Instance.InitialUrl, true);
                        _webCtrl = this.CurrentWebCtrl;
                    }
                    else if (webCtrl.Url.StartsWith(Options.Instance.StudentListUrl))
                    {
                        ProcessContent(webCtrl);
                    }
                    else if (webCtrl.Url.StartsWith(Options.Instance.InitialUrl))
                    {
                        LoginToHomeAccess(webCtrl);
                    }
                    else
                    {
                        webCtrl.Navigate(Options.Instance.InitialUrl);
                    }
                }
                else
                {
                    _monitorEnabled = false;
                }
            }
        }

        /// <summary>
        /// Drives the monitoring run, one loaded page at a time: login, student list, each student's
        /// grade table and cycle pages, and at the end the snapshot and its report.
        /// </summary>
        private void ProcessContent(WebBrowserCtrl webCtrl)
        {
            var url = webCtrl.Url;
            var html = webCtrl.WebBrowser.Document.Body.OuterHtml;

            // Each student starts on their daily summary page, then goes on to the progress page.
            if (_student != null && url.EndsWith("student_id=" + _student.Id))
            {
                webCtrl.Navigate(Options.Instance.ProgressUrl);
            }
            else if (_student != null && url == Options.Instance.ProgressUrl)
            {
                // Grades.Process parses the progress page and returns the cycle pages still to
                // fetch. webCtrl_DownloadComplete navigates to the first one after this returns.
                // An empty list moves straight to the next student.
                _cycles = _student.Grades.Process(html);
                if (_cycles.Count == 0) OpenStudent(webCtrl, _family.GetNextStudent(_student));
            }
            else if (_cycles != null && _cycles.Count > 0 && url.StartsWith(Options.Instance.ProgressUrl))
            {
                _cycles[0].Process(html);
                _cycles.RemoveAt(0);
                if (_cycles.Count == 0) OpenStudent(webCtrl, _family.GetNextStudent(_student));
            }
            else if (url.StartsWith(Options.Instance.StudentListUrl))
            {
                // The student list starts a new snapshot, replacing _family. A list with no
                // students finishes the run at once.
                _family = new Family(html);
                OpenStudent(webCtrl, _family.GetNextStudent(null));
            }
            else if (url.StartsWith(Options.Instance.InitialUrl))
            {
                LoginToHomeAccess(webCtrl);
            }
        }

        /// <summary>
        /// A student opens their daily summary page. A null student ends the run: monitoring stops,
        /// the snapshot is saved, and the report is built. With webmail sending, the report tab is
        /// hooked so that its file load starts the webmail handoff. Otherwise the tab is unhooked
        /// and SMTP is used if sending is on.
        /// </summary>
        private void OpenStudent(WebBrowserCtrl webCtrl, Student student)
        {
            _student = student;
            _cycles = null;
            if (student != null)
            {
                this.tbName.Text = student.FirstName;
                // The relative URI replaces the last path segment of StudentListUrl with
                // DailySummary.aspx and the student's id.
                webCtrl.Navigate(new Uri(new Uri(Options.Instance.StudentListUrl), "DailySummary.aspx?student_id=" + student.Id).ToString());
                return;
            }

            this.StartChecking = false;
            this.tbName.Text = this.tbStatus.Text = string.Empty;
            _family.SaveXml();
            var email = Options.Instance.EmailSetup;
            if (email.IsSendEmail && email.IsWebMailByGoogle)
            {
                this.PrepareDiffDocument(_family0, _family);
            }
            else
            {
                this.PrepareDiffDocument(_family0, _family, false);
                if (email.IsSendEmail) this.SendEmailBySMTP();
            }
        }

        /// <summary>
        /// Only acts on a tab showing the login page. The three markup strings identify the user
        /// name, password and submit inputs to Login.
        /// </summary>
        private void LoginToHomeAccess(WebBrowserCtrl webCtrl)
        {
            if (webCtrl != null && webCtrl.Url.StartsWith(Options.Instance.InitialUrl))
            {
                webCtrl.Login(Options.Instance.HomeAccessUserName, Options.Instance.HomeAccessPassword,
                    "<input name=\"ctl00$plnMain$txtLogin\"", 
                    "<input name=\"ctl00$plnMain$txtPassword\"", 
                    "<input name=\"ctl00$plnMain$Submit1\"");
            }
        }

        /// <summary>
        /// Sets _family and _family0 so that a later email sends the same pair. The report name is
        /// the prefix, the new timestamp, "_" and the old timestamp when a reference exists, and
        /// ".htm", so the same pair overwrites its report. A null f1 does nothing.
        /// </summary>
        private void PrepareDiffDocument(Family f0, Family f1, bool hookupEvent = true)
        {
            if (f1 != null)
            {
                _family = f1;
                _family0 = f0;

                var subject = GetSubject(f0, f1);
                var body = f1.GetDifference(f0);
                var template = Properties.Resources.ReportTemplate;

                var html = template.Replace("$HEADER$", subject).Replace("$BODY$", body);
                var fileName = string.Format("{0}{1}{2}.htm", Options.Instance.FileNamePrefix, f1.TimeStamp.ToString(Options.Instance.DateTimeFormat),
                    (f0 == null ? "" : "_" + f0.TimeStamp.ToString(Options.Instance.DateTimeFormat)));
                var filePath = Path.Combine(Options.Instance.SaveReportToLocalFolder ? Options.Instance.LocalFolder : Path.GetTempPath(), fileName);
                File.WriteAllText(filePath, html);

                AddWebBrowserTab(filePath, hookupEvent, subject);
            }
        }

        private void SendEmail(WebBrowserCtrl webCtrl)
        {
            if (Options.Instance.EmailSetup.IsWebMailByGoogle)
            {
                SendEmailByGmail(webCtrl);
            }
            else
            {
                SendEmailBySMTP();
            }
        }

        /// <summary>
        /// Selects and copies the whole current document to the clipboard, because the report is
        /// sent as pasted content. It then opens an unhooked compose tab with a short body, so that
        /// tab's load cannot start the handoff again.
        /// </summary>
        private void SendEmailByGmail(WebBrowserCtrl webCtrl)
        {
            if (webCtrl == null) return;
            ((IHTMLDocument2)webCtrl.HTMLDocument2).execCommand("SelectAll", false, 0);
            ((IHTMLDocument2)webCtrl.HTMLDocument2).execCommand("Copy", false, 0);

            var body = "Result is too long to be directly transfered into email body, but it has been copied to the clipboard. Please press Ctrl+V to paste it into email body.";
            var subject = GetSubject(_family0, _family);
            var url = Options.Instance.EmailSetup.GetGmailCommand(body, subject);
            this.AddWebBrowserTab(url, false, subject);
        }

        private void SendEmailBySMTP()
        {
            // Does nothing before any snapshot exists. The confirmation appears only when Send
            // returns true.
            if (_family == null) return;

            var subject = GetSubject(_family0, _family);
            var body = _family.GetDifference(_family0);
            var template = Properties.Resources.ReportTemplate;

            var html = template.Replace("$HEADER$", subject).Replace("$BODY$", body);
            if (Options.Instance.EmailSetup.Send(html, subject))
            {
                MessageBox.Show(this, string.Format("The results have been sent to {0} by email.",
                    Options.Instance.EmailSetup.ToEmails), "Email Sent",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

         /// <summary>
         /// Names come from the new snapshot. With a reference, the subject gives both timestamps;
         /// without one, it reads "as of" the new time.
         /// </summary>
         private string GetSubject(Family f0, Family f1)
        {
            if (f1 == null) return null;

            var subject = string.Format("Progress Report for {0} ", f1.GetNames());
            if (f0 != null)
            {
                subject += string.Format("from {0:ddd MMM d, yyyy HH:mm} to {1:ddd MMM d, yyyy HH:mm}",
                        f0.TimeStamp, f1.TimeStamp);
            }
            else
            {
                subject += string.Format("as of {0:ddd MMM d, yyyy HH:mm}", f1.TimeStamp);
            }
            return subject;
        }

        private void webCtrl_CommandStateChange(object sender, CommandStateChangeEventArgs e)
        {
            var webCtrl = sender as WebBrowserCtrl;
            this.btnBack.IsEnabled = webCtrl.WebBrowser.CanGoBack;
            this.btnForward.IsEnabled = webCtrl.WebBrowser.CanGoForward;
        }

        private void webCtrl_TitleChange(object sender, TitleChangeEventArgs e)
        {
            var webCtrl = sender as WebBrowserCtrl;
            var tabItem = webCtrl.Tag as CloseableTabItem;
            tabItem.Title = e.Text;
        }

        /// <summary>
        /// Runs in order: a single auto-login on the first login page load when LoginOnStart is
        /// set, then one monitoring step, then navigation to the next pending cycle. Finally the
        /// report handoff or webmail sign-in runs.
        /// </summary>
        private void webCtrl_DownloadComplete(object sender, DownloadCompleteEventArgs e)
        {
            var webCtrl = sender as WebBrowserCtrl;

            // Login on start-up only once
            if (e.Url == Options.Instance.InitialUrl && _loggedinOnStart == false && Options.Instance.LoginOnStart)
            {
                _loggedinOnStart = true;
                LoginToHomeAccess(webCtrl);
            }

            if (_monitorEnabled)
            {
                ProcessContent(webCtrl);

                // Runs after ProcessContent has removed the processed cycle, so the head is the
                // next page to fetch. This also covers the list Grades.Process has just returned.
                if (_cycles != null && _cycles.Count > 0)
                {
                    this.tbStatus.Text = string.Format("Loading {0} {1}...", _cycles[0].Name, _cycles[0].Parent.CourseName);
                    webCtrl.Navigate(Options.Instance.ProgressUrl + _cycles[0].Link);
                }
            }

            // Only hooked tabs reach here, so this matches the report opened at the end of a
            // webmail run.
            if (e.Url.StartsWith("file://"))
            {
                SendEmailByGmail(webCtrl);
            }
            else if (e.Url.StartsWith("https://accounts.google.com/ServiceLogin?service=mail") && Options.Instance.EmailSetup.IsWebMailByGoogle)
            {
                webCtrl.LoginToGmail(Options.Instance.EmailSetup.UserName, Options.Instance.EmailSetup.Password);
            }
        }

        private void mnuAbout_Click(object sender, RoutedEventArgs e)
        {
            var wnd = new AboutWindow() { Owner = this };
            wnd.ShowDialog();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Writes the toolbar width to the console and changes nothing in the window.
            Console.WriteLine(toolBar1.ActualWidth);
        }

        private void mnuOnlineHelp_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Options.Instance.OnlineHelpUrl);
        }

        private void mnuCheckForUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Update checking is handed to CheckForUpdate with the configured URL.
            var checker = new CheckForUpdate(Options.Instance.CheckForUpdateUrl);
            checker.StartChecking();
        }
    }
}

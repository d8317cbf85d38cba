/*
 * Hosts the Windows Forms browser inside a WPF control through a WindowsFormsHost and turns its
 * events into three simpler ones. Page loads raise DownloadComplete only for the top-level page,
 * and title changes raise TitleChange with the new title. Changes to back and to forward
 * availability both raise the same data-less CommandStateChange, so listeners read the browser
 * state themselves. Login finds inputs on the loaded page by attributes parsed from tag strings,
 * so it works only once a page's document exists.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace WebBrowserLib
{
    public class DownloadCompleteEventArgs : EventArgs
    {
        public string Url { get; set; }
    }

    public class TitleChangeEventArgs : EventArgs
    {
        public string Text { get; set; }
    }

    public class CommandStateChangeEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A WPF control hosting the Windows Forms web browser (Internet Explorer).
    /// </summary>
    public class WebBrowserCtrl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Exposed so callers can reach browser features that this control does not wrap.
        /// </summary>
        public WebBrowser WebBrowser { get; private set; }

        public event EventHandler<DownloadCompleteEventArgs> DownloadComplete;
        public event EventHandler<TitleChangeEventArgs> TitleChange;
        public event EventHandler<CommandStateChangeEventArgs> CommandStateChange;

        public WebBrowserCtrl()
        {
            // With script errors suppressed, faults in page scripts do not open dialogs.
            this.WebBrowser = new WebBrowser { ScriptErrorsSuppressed = true };
            this.WebBrowser.DocumentCompleted += (sender, e) =>
            {
                // Frames complete on their own; only the top-level page counts
                if (e.Url == this.WebBrowser.Url && this.DownloadComplete != null)
                {
                    // The Url passed along is read from the browser at the moment the event is
                    // raised.
                    this.DownloadComplete(this, new DownloadCompleteEventArgs { Url = this.Url });
                }
            };
            this.WebBrowser.DocumentTitleChanged += (sender, e) =>
            {
                if (this.TitleChange != null)
                {
                    this.TitleChange(this, new TitleChangeEventArgs { Text = this.WebBrowser.DocumentTitle });
                }
            };
            this.WebBrowser.CanGoBackChanged += OnCommandStateChange;
            this.WebBrowser.CanGoForwardChanged += OnCommandStateChange;
            this.Content = new WindowsFormsHost { Child = this.WebBrowser };
        }

        private void OnCommandStateChange(object sender, EventArgs e)
        {
            if (this.CommandStateChange != null)
            {
                this.CommandStateChange(this, new CommandStateChangeEventArgs());
            }
        }

        public string Url
        {
            // Gives empty text instead of null before any navigation.
            get { return this.WebBrowser.Url == null ? string.Empty : this.WebBrowser.Url.ToString(); }
        }

        public object HTMLDocument2
        {
            // Returns the underlying COM document, which callers cast to a DOM interface to run
            // commands on the page.
            get { return this.WebBrowser.Document.DomDocument; }
        }

        public void Navigate(string url)
        {
            this.WebBrowser.Navigate(url);
        }

        /// <summary>
        /// Fills in and submits a login form. Each tag is the start of an input's HTML as the page
        /// writes it, such as &lt;input name="txtLogin"; the input whose attributes match is used.
        /// </summary>
        public void Login(string userName, string password, string userTag, string passwordTag, string submitTag)
        {
            var user = FindInput(userTag);
            var pass = FindInput(passwordTag);
            var submit = FindInput(submitTag);
            // If any of the three inputs is missing, the page is left untouched rather than partly
            // filled.
            if (user == null || pass == null || submit == null) return;

            // Setting the value attribute fills the field, and clicking the submit input posts the
            // form the way a user's click would.
            user.SetAttribute("value", userName);
            pass.SetAttribute("value", password);
            submit.InvokeMember("click");
        }

        public void LoginToGmail(string userName, string password)
        {
            Login(userName, password, "<input name=\"Email\"", "<input name=\"Passwd\"", "<input name=\"signIn\"");
        }

        private HtmlElement FindInput(string tag)
        {
            // Takes each name="value" pair from the tag and ignores the element name, so '<input
            // name="Email"' yields the one pair name=Email. Values must be in double quotes to be
            // picked up.
            var attributes = Regex.Matches(tag, "(?<name>[\\w-]+)=\"(?<value>.*?)\"").Cast<Match>();
            // Picks the first input whose attributes equal every pair; a tag with no pairs matches
            // the first input on the page.
            return this.WebBrowser.Document.GetElementsByTagName("input").Cast<HtmlElement>().FirstOrDefault(input =>
                attributes.All(a => input.GetAttribute(a.Groups["name"].Value) == a.Groups["value"].Value));
        }
    }
}

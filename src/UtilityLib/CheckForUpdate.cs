/*
 * Fetches a version text from a url in the background and compares it with the running program's
 * version. StartChecking returns at once. The completion handler builds one message for each
 * outcome (download error, unreadable text, newer version, or not newer), then disposes the client
 * and shows the message. The comparison uses System.Version, so the numbers compare field by
 * field.
 */
using System;
using System.Net;
using System.Windows;

namespace UtilityLib
{
    /// <summary>
    /// Reads the newest version number at a url in the background and tells the user how it stands.
    /// </summary>
    public class CheckForUpdate
    {
        private readonly string _url;

        public CheckForUpdate(string url)
        {
            _url = url;
        }

        public void StartChecking()
        {
            var client = new WebClient();
            client.DownloadStringCompleted += (sender, e) =>
            {
                Version latest;
                string message;
                // Result may only be read when Error is null, so the error case is checked first.
                if (e.Error != null)
                {
                    message = "Could not check for update: " + e.Error.Message;
                }
                else if (Version.TryParse(e.Result.Trim(), out latest) == false)
                {
                    message = "Could not check for update: no version number at " + _url;
                }
                else if (latest > new Version(Misc.ProductVersion))
                {
                    message = string.Format("A newer version, {0}, is available. You have {1}.", latest, Misc.ProductVersion);
                }
                else
                {
                    message = string.Format("You have the latest version, {0}.", Misc.ProductVersion);
                }
                client.Dispose();
                MessageBox.Show(message, "Check for Update", MessageBoxButton.OK, MessageBoxImage.Information);
            };
            // WebClient raises the completed event on the synchronization context that called this
            // method, so when called from the UI thread the message box also appears on the UI
            // thread.
            client.DownloadStringAsync(new Uri(_url));
        }
    }
}

/*
 * Builds a tab header from a text block and a close button laid side by side. Setting Title stores
 * the full text, shows a shortened copy in the header and puts the full text in the tooltip. The
 * button removes the tab from whatever items control holds it.
 */
using System.Windows;
using System.Windows.Controls;

namespace UtilityLib
{
    /// <summary>
    /// A tab whose header shows its title, cut to MaxLength characters, and a button that closes it.
    /// </summary>
    public class CloseableTabItem : TabItem
    {
        private readonly TextBlock _header = new TextBlock();
        private string _title;

        public int MaxLength { get; set; }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                // MaxLength takes effect only if it is set before Title. With MaxLength 10, a
                // 25-character title shows its first 10 characters; with 0 or less, the title
                // shows whole.
                _header.Text = value != null && MaxLength > 0 && value.Length > MaxLength ? value.Substring(0, MaxLength) : value;
                this.ToolTip = value;
            }
        }

        public CloseableTabItem()
        {
            var btnClose = new Button { Content = "x", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0) };
            // The owning items control is looked up at click time, so the tab must be inside one
            // by then.
            btnClose.Click += (sender, e) => ItemsControl.ItemsControlFromItemContainer(this).Items.Remove(this);

            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_header);
            panel.Children.Add(btnClose);
            this.Header = panel;
        }
    }
}

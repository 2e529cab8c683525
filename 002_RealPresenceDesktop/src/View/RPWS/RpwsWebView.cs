using System;
using System.Windows;
using System.Windows.Controls;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.View.SideBarInCall;

namespace RealPresenceDesktop.View.RPWS
{
    /// <summary>
    /// Web view of a web meeting: the meeting page (its sidebar, chat, participants and received
    /// content) in a browser control. The page talks to the client through callback
    /// (window.external), the client to the page through scripts.
    /// </summary>
    public class RpwsWebView : UserControl
    {
        /// <summary>
        /// Object the meeting page calls (window.external.HandleJavaScriptMethod).
        /// </summary>
        public JavaScriptCallbackClass callback;

        /// <summary>
        /// Set once the page has joined the meeting.
        /// </summary>
        public bool isWeBrowserLoadCompleted = false;

        private readonly WebBrowser _browser;
        private bool _navigated = false;

        public RpwsWebView()
        {
            callback = new JavaScriptCallbackClass();
            _browser = new WebBrowser();
            _browser.ObjectForScripting = callback;
            this.Content = _browser;
            this.Loaded += new RoutedEventHandler(RpwsWebView_Loaded);

            // The page loads hidden in the video area while the call is set up; once it has
            // joined, it is shown there (content only call) or moved to the sidebar.
            this.Visibility = Visibility.Hidden;
            WPFWindow window = ViewUtils.WPFWindow();
            if (window != null)
            {
                window.videoGridCell.Children.Add(this);
            }
        }

        public WebBrowser RpwsWebBrowserContent
        {
            get { return _browser; }
        }

        // The page is opened the first time the view is placed in a window, since the browser
        // control needs its window to navigate.
        private void RpwsWebView_Loaded(object sender, RoutedEventArgs e)
        {
            if (_navigated || App.CallCommand == null)
            {
                return;
            }

            string url = App.CallCommand.GetWidgetUrl();
            if (string.IsNullOrEmpty(url))
            {
                LogManager.Error("RpwsWebView::no SIP access point, the meeting page is not opened.");
                return;
            }

            _navigated = true;
            LogManager.Debug("RpwsWebView::open the meeting page");
            _browser.Navigate(new Uri(url));
        }
    }
}

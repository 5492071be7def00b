// Stand-in for ExtendedWebBrowser2, the extended WebBrowser control, which has no engine under
// Mono. It loads pages for real (files, and http through WebRequest), keeps the history, raises
// the events that the extended control raises and draws the page's address and its text.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ExtendedWebBrowser2
{
    public struct MSG
    {
        public IntPtr hwnd;
        public int message;
        public IntPtr wParam;
        public IntPtr lParam;
    }

    public interface IOleControl
    {
        int OnMnemonic(ref MSG pMsg);
    }

    public class BrowserExtendedFileDownloadEventArgs : CancelEventArgs
    {
        public bool IsChildWindow { get; set; }
    }

    public class BrowserExtendedNavigateErrorEventArgs : EventArgs
    {
        public Uri Url { get; set; }
        public int StatusCode { get; set; }
    }

    public class ExtendedWebBrowser : Control
    {
        const int ErrorFileNotFound = unchecked((int)0x80070002);
        const int ErrorCannotConnect = unchecked((int)0x800C0005);

        class OleControl : IOleControl
        {
            // The stand-in has no page input: the key is taken and nothing happens.
            public int OnMnemonic(ref MSG pMsg)
            {
                return 0;
            }
        }

        readonly List<Uri> history = new List<Uri>();
        int current = -1;
        string page = "";

        public bool IsWebBrowserContextMenuEnabled { get; set; }
        public bool WebBrowserShortcutsEnabled { get; set; }
        public object ActiveXInstance { get; } = new OleControl();

        public event WebBrowserNavigatingEventHandler Navigating;
        public event WebBrowserNavigatedEventHandler Navigated;
        public event WebBrowserDocumentCompletedEventHandler DocumentCompleted;
        public event CancelEventHandler NewWindow;
        public event EventHandler<BrowserExtendedFileDownloadEventArgs> FileDownload;
        public event EventHandler<BrowserExtendedNavigateErrorEventArgs> NavigateError;

        public Uri Url
        {
            get { return current < 0 ? null : history[current]; }
        }

        public ExtendedWebBrowser()
        {
            BackColor = Color.White;
        }

        public void Navigate(string urlString)
        {
            Uri url;
            if (!Uri.TryCreate(urlString, UriKind.Absolute, out url) || !(url.IsFile || url.Scheme.StartsWith(Uri.UriSchemeHttp)))
                if (!Uri.TryCreate("http://" + urlString, UriKind.Absolute, out url))
                    return;
            if (Open(url))
            {
                history.RemoveRange(current + 1, history.Count - current - 1);
                history.Add(url);
                Show(history.Count - 1);
            }
        }

        public void Navigate(string urlString, bool newWindow)
        {
            CancelEventArgs e = new CancelEventArgs();
            if (newWindow && NewWindow != null)
                NewWindow(this, e);
            if (!e.Cancel)
                Navigate(urlString);
        }

        public bool GoBack()
        {
            return Go(current - 1);
        }

        public bool GoForward()
        {
            return Go(current + 1);
        }

        public new void Refresh()
        {
            if (current >= 0 && Load(Url))
                Show(current);
        }

        public void Stop()
        {
            // Pages load synchronously: no load is ever in progress here.
        }

        bool Go(int index)
        {
            if (index < 0 || index >= history.Count)
                return false;
            if (Open(history[index]))
                Show(index);
            return true;
        }

        bool Open(Uri url)
        {
            WebBrowserNavigatingEventArgs e = new WebBrowserNavigatingEventArgs(url, "");
            if (Navigating != null)
                Navigating(this, e);
            return !e.Cancel && Load(url);
        }

        bool Load(Uri url)
        {
            try
            {
                using (WebResponse response = WebRequest.Create(url).GetResponse())
                {
                    string type = url.IsFile ? Path.GetExtension(url.LocalPath) : response.ContentType;
                    if (!Regex.IsMatch(type, "htm|text/plain|^\\.txt$", RegexOptions.IgnoreCase))
                    {
                        BrowserExtendedFileDownloadEventArgs download = new BrowserExtendedFileDownloadEventArgs();
                        if (FileDownload != null)
                            FileDownload(this, download);
                        if (download.Cancel)
                            return false;
                    }
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        page = Regex.Replace(reader.ReadToEnd(), "<script.*?</script>|<[^>]*>", "", RegexOptions.Singleline);
                }
                return true;
            }
            catch (WebException ex)
            {
                HttpWebResponse http = ex.Response as HttpWebResponse;
                BrowserExtendedNavigateErrorEventArgs e = new BrowserExtendedNavigateErrorEventArgs();
                e.Url = url;
                e.StatusCode = http != null ? (int)http.StatusCode : url.IsFile ? ErrorFileNotFound : ErrorCannotConnect;
                if (NavigateError != null)
                    NavigateError(this, e);
                return false;
            }
        }

        void Show(int index)
        {
            current = index;
            if (Navigated != null)
                Navigated(this, new WebBrowserNavigatedEventArgs(Url));
            if (DocumentCompleted != null)
                DocumentCompleted(this, new WebBrowserDocumentCompletedEventArgs(Url));
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            TextRenderer.DrawText(e.Graphics, Url + "\n\n" + page, Font, ClientRectangle, ForeColor, TextFormatFlags.WordBreak);
        }
    }
}

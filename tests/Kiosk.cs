using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace SydeTix.Tests
{
    /// <summary>
    /// FormMain as Program creates it, with Config.Path set to the output folder. A WinForms timer
    /// closes the message boxes that it shows and hands the settings dialog to Settings.
    /// </summary>
    public sealed class Kiosk : IDisposable
    {
        public static readonly string Folder = Path.GetDirectoryName(typeof(FormMain).Assembly.Location) + Path.DirectorySeparatorChar;
        public static Action<FormSettings> Settings;
        public readonly FormMain Form;
        readonly System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();

        public Kiosk() : this(Folder)
        {
        }

        public Kiosk(string folder)
        {
            closer.Interval = 100;
            closer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    if (form is FormSettings)
                        Settings((FormSettings)form);
                    else if (!(form is FormMain))
                        form.Close();
            };
            closer.Start();
            File.Delete(Folder + "SydeTix.log");
            Config.Path = folder;
            try
            {
                Form = new FormMain();
            }
            catch
            {
                closer.Dispose();
                throw;
            }
            Form.Show();
            Pump(300);
        }

        public void Dispose()
        {
            closer.Dispose();
            Form.Close();
            Form.Dispose();
            Config.NewConfig(null);
        }

        public static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public object Call(string method, params object[] args)
        {
            return typeof(FormMain).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(Form, args);
        }

        /// <summary>
        /// A click on the form's own surface (toolbar and keyboard), at the form's coordinates.
        /// </summary>
        public void Click(int x, int y)
        {
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
            Call("OnMouseDown", e);
            Call("OnMouseUp", e);
        }

        public void Navigate(string address)
        {
            Form.webBrowser.Navigate(address);
        }

        public string Url
        {
            get { return Form.webBrowser.Url.AbsoluteUri; }
        }

        public static string Log()
        {
            using (FileStream stream = new FileStream(Folder + "SydeTix.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(stream).ReadToEnd();
        }
    }

    /// <summary>
    /// A local web server: "missing" answers 404, a .zip is a download, anything else a page.
    /// </summary>
    public static class Server
    {
        public static readonly string Url = Start();

        static string Start()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    string path = context.Request.Url.AbsolutePath;
                    context.Response.StatusCode = path.Contains("missing") ? 404 : 200;
                    context.Response.ContentType = path.EndsWith(".zip") ? "application/octet-stream" : "text/html";
                    byte[] body = System.Text.Encoding.UTF8.GetBytes("<p>" + path + "</p>");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return url;
        }
    }
}

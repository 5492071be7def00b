/*
 * Runs a borderless browser window whose constructor configures logging, checks a HASP key,
 * optionally starts an idle timer, disables task keys, builds the controls and skin, and opens the
 * configured home page. Each navigation goes through the access list before it loads. New windows
 * and top-level downloads are cancelled, and failed loads are redirected to a configured error
 * page that carries an encoded status. Clicks and navigations set the shared wasClicked flag, and
 * each timer tick clears it, sending the browser home when nothing happened in between. Several
 * handlers repeat the HASP login and only warn about a trial version when it fails.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ExtendedWebBrowser2;
using Aladdin.HASP;
using System.IO;
using System.Runtime.InteropServices;
using log4net.Config;

namespace SydeTix
{
    public class FormMain : Form
    {
        public static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(FormMain));

        /// <summary>
        /// Called with true in the constructor and false in FormMain_FormClosed, so task keys stay
        /// disabled for the window's lifetime.
        /// </summary>
        [DllImport("hookkey.dll")]
        public static extern bool DisableTaskKeys(bool bDisable, bool bBeep);

        private Skin skin;

        /// <summary>
        /// Activity flag that MouseDown and Navigating set, and that timerCallback reads and clears
        /// on a thread-pool thread.
        /// </summary>
        private bool wasClicked;
        
        /// <summary>
        /// Stays null when the configured Timeout is zero or negative.
        /// </summary>
        private System.Threading.Timer timer;

        public Toolbar toolbar = null;
        public Keyboard keyboard = null;
        public Clock clock = null;

        /// <summary>
        /// Its items are loaded only if it is non-null at the end of the constructor, which is
        /// after the skin has loaded.
        /// </summary>
        public ContextMenu BrowserContextMenu = null;
        
        /// <summary>
        /// Decides, URL by URL, whether webBrowser_Navigating lets a navigation proceed.
        /// </summary>
        private AccessLists accesslist;

        public System.ComponentModel.IContainer components = null;
        public MyTextBox tbURL;
        public ExtendedWebBrowser webBrowser;
#region Constructor
        public FormMain()
        {
            MessageBox.Show(Config.Path);
            // Config.Path is joined to the file name with no separator, so it has to end with one.
            XmlConfigurator.Configure(new FileInfo(Config.Path + "log4net_cfg.xml"));
            log.Info("загружаемся");
#region Check license
            // A failed login only shows a warning, and startup continues either way.
            HaspFeature feature = HaspFeature.ProgNumDefault;
            string vendorCode =
                "<HASP_VENDOR_CODE>";

            Hasp hasp = new Hasp(feature);

            byte[] vendorCodeBytes = System.Text.Encoding.Default.GetBytes(vendorCode);

            HaspStatus retStatus = hasp.Login(vendorCodeBytes);

            if (retStatus != HaspStatus.StatusOk)
            {
                MessageBox.Show("Внимание!!!\nВы пользуйтесь пробной версией продукта", "Предупреждение", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            
            // The session is closed straight after the check, so no key session outlives this
            // block.
            hasp.Logout();
            hasp.Dispose();
#endregion
            // The first tick comes after one minute, then every Timeout minutes: with Timeout 5
            // the period is 300000 ms.
            if (Config.Instance.Timeout > 0)
            {
                timer = new System.Threading.Timer(timerCallback, null, 60000, Config.Instance.Timeout * 60000);
            }

            DisableTaskKeys(true, false);

            // This has to run before the skin and Navigate calls, because it creates webBrowser
            // and tbURL.
            InitializeComponent();
            skin = new Skin(this);
            skin.Load(Config.Instance.GetSkinPath());
            accesslist = new AccessLists();
            webBrowser.Navigate(Config.Instance.GetHomePage());

            if (BrowserContextMenu != null)
                BrowserContextMenu.LoadItems();
        }
#endregion

        #region FormMain Event
        /// <summary>
        /// Runs on a thread-pool thread, so Navigate is marshalled with BeginInvoke, which needs a
        /// window handle. Going home fires Navigating, which sets the flag again, so the next tick
        /// only clears it.
        /// </summary>
        private void timerCallback(object state)
        {
            if (!wasClicked)
            {
                if (IsHandleCreated)
                    BeginInvoke((MethodInvoker)(() => webBrowser.Navigate(Config.Instance.GetHomePage())));
            }
            wasClicked = false;
        }

        private void FormMain_Paint(object sender, PaintEventArgs e)
        {
            skin.Paint(e);
        }

        /// <summary>
        /// A mouse press counts as activity for the idle timer.
        /// </summary>
        private void FormMain_MouseDown(object sender, MouseEventArgs e)
        {
            wasClicked = true;
            skin.MouseDown(e);
        }

        private void FormMain_MouseUp(object sender, MouseEventArgs e)
        {
            skin.MouseUp(e);
        }

        #endregion

        #region Message
        /// <summary>
        /// Delivers a key message to the focused target: the address box, or else the browser's
        /// ActiveX control through IOleControl.OnMnemonic with a MSG aimed at the browser's handle.
        /// </summary>
        public void SendMessage(ref Message msg)
        {
            if (tbURL.Focused)
            {                
                tbURL.SendMessage(ref msg);
                // WParam is treated as the typed character, so a carriage return (13) triggers
                // navigation to the address text.
                tbURL_KeyPress(tbURL, new KeyPressEventArgs((char)msg.WParam));
            }
            else 
            {
                MSG message = new MSG();

                message.hwnd = this.webBrowser.Handle;
                message.message = msg.Msg;
                message.wParam = msg.WParam;
                message.lParam = msg.LParam;                
                IOleControl Ioc = (IOleControl)this.webBrowser.ActiveXInstance;
                Ioc.OnMnemonic(ref message);
            }
            return;
        }
        
        #endregion

        #region WebBrowser Event
        /// <summary>
        /// Downloads from child windows are left alone, while the others are cancelled and logged.
        /// </summary>
        private void webBrowser_FileDownload(object sender, BrowserExtendedFileDownloadEventArgs e)
        {
            if (!e.IsChildWindow)
            {                    
                e.Cancel = true;      
                log.Info("Попытка скачать файл");
                HaspFeature feature = HaspFeature.ProgNumDefault;
                string vendorCode =
                    "<HASP_VENDOR_CODE>";

                Hasp hasp = new Hasp(feature);

                byte[] vendorCodeBytes = System.Text.Encoding.Default.GetBytes(vendorCode);

                HaspStatus retStatus = hasp.Login(vendorCodeBytes);

                if (retStatus != HaspStatus.StatusOk)
                {
                    MessageBox.Show("Внимание!!!\nВы пользуйтесь пробной версией продукта", "Предупреждение", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                
                hasp.Logout();
                hasp.Dispose();
            }
        }

        /// <summary>
        /// Every navigation counts as activity. It is cancelled when the access list rejects the
        /// URL, and it is logged either way.
        /// </summary>
        private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            wasClicked = true;
            e.Cancel = !(accesslist.Check(e.Url));
            if (!e.Cancel)
                log.Info("Страница: " + e.Url.AbsoluteUri);
            else
                log.Info("Отказано в доступе: " + e.Url.AbsoluteUri);
            HaspFeature feature = HaspFeature.ProgNumDefault;
            string vendorCode =
                "<HASP_VENDOR_CODE>";

            Hasp hasp = new Hasp(feature);

            byte[] vendorCodeBytes = System.Text.Encoding.Default.GetBytes(vendorCode);

            HaspStatus retStatus = hasp.Login(vendorCodeBytes);

            // On a failed login the warning shows only when Random.Next() is divisible by 3, which
            // is about one navigation in three.
            if (retStatus != HaspStatus.StatusOk)
            {
                Random rnd = new Random();
                if (rnd.Next() % 3 == 0)
                    MessageBox.Show("Внимание!!!\nВы пользуйтесь пробной версией продукта", "Предупреждение", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            
            hasp.Logout();
            hasp.Dispose();
        }

        /// <summary>
        /// Enter sends the typed text as it stands to the browser. Marking the key handled keeps
        /// the character out of the box.
        /// </summary>
        private void tbURL_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Enter)
            {
                webBrowser.Navigate(tbURL.Text);
                e.Handled = true;
            }
        }

        /// <summary>
        /// KeyPreview lets the form see keys first. F8 edits a clone of the configuration, which
        /// replaces the active one and is saved only on OK.
        /// </summary>
        private void FormMain_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F8) //F8 - Настройки
            {
                e.Handled = true;
                FormSettings frm = new FormSettings(this, Config.GetClone());
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    Config.NewConfig((Config)frm.propertyGrid1.SelectedObject);
                    Config.Instance.Save();
                }
            }
            
            // Swallowing Alt+F4 stops that shortcut from closing the window.
            if (e.KeyCode == Keys.F4 && e.Alt)
                e.Handled = true;
        }

        private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            if (e.Url.IsFile)
                tbURL.Text = Path.GetFileName(e.Url.AbsolutePath);
            else
                tbURL.Text = e.Url.AbsoluteUri;
        }

        /// <summary>
        /// Pop-up windows are always cancelled.
        /// </summary>
        private void webBrowser_NewWindow(object sender, CancelEventArgs e)
        {
            log.Info("Новое окно заблокировано");
            e.Cancel = true;
        }

        /// <summary>
        /// A status with all 0x80070000 bits set sends flag 0 and its low 16 bits, so 0x80070005
        /// gives "?0,5". Any other status is sent whole with flag 1, so 404 gives "?1,404".
        /// </summary>
        private void webBrowser_NavigateError(object sender, BrowserExtendedNavigateErrorEventArgs e)
        {            
            char hresult = '1';
            int errStatCode = 0;
            if ((e.StatusCode & 0x80070000) == 0x80070000)
            {
                hresult = '0';
                errStatCode = e.StatusCode & 0xFFFF;
            }
            else
            {
                hresult = '1';
                errStatCode = e.StatusCode;
            }
            webBrowser.Navigate(Config.Instance.GetErrorPage() + "?" + hresult + "," + errStatCode.ToString());
            log.Info("Невозможно отобразить страницу: " + e.Url.AbsoluteUri);
            HaspFeature feature = HaspFeature.ProgNumDefault;
            string vendorCode =
                "<HASP_VENDOR_CODE>";

            Hasp hasp = new Hasp(feature);

            byte[] vendorCodeBytes = System.Text.Encoding.Default.GetBytes(vendorCode);

            HaspStatus retStatus = hasp.Login(vendorCodeBytes);

            if (retStatus != HaspStatus.StatusOk)
            {
                MessageBox.Show("Внимание!!!\nВы пользуйтесь пробной версией продукта", "Предупреждение", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            
            hasp.Logout();
            hasp.Dispose();
        }

        /// <summary>
        /// Turns task keys back on, undoing the constructor's call.
        /// </summary>
        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            DisableTaskKeys(false, false);
        }

        /// <summary>
        /// Repeats the address display from webBrowser_Navigated once the document has finished
        /// loading.
        /// </summary>
        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (e.Url.IsFile)
                tbURL.Text = Path.GetFileName(e.Url.AbsolutePath);
            else
                tbURL.Text = e.Url.AbsoluteUri;
        }
        #endregion

        #region Designer
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The browser's own context menu and shortcuts are switched off, and the form has no
        /// border. All event handlers in this class are wired up here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.webBrowser = new ExtendedWebBrowser();
            this.tbURL = new MyTextBox();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser.Location = new System.Drawing.Point(12, 31);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(215, 58);
            this.webBrowser.TabIndex = 1;
            this.webBrowser.WebBrowserShortcutsEnabled = false;
            this.webBrowser.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.webBrowser_Navigated);
            this.webBrowser.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.webBrowser_Navigating);
            this.webBrowser.FileDownload += new System.EventHandler<BrowserExtendedFileDownloadEventArgs>(this.webBrowser_FileDownload);
            this.webBrowser.NewWindow += new System.ComponentModel.CancelEventHandler(this.webBrowser_NewWindow);
            this.webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
            this.webBrowser.NavigateError += new System.EventHandler<BrowserExtendedNavigateErrorEventArgs>(this.webBrowser_NavigateError);
            // 
            // tbURL
            // 
            this.tbURL.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbURL.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.tbURL.Location = new System.Drawing.Point(12, 12);
            this.tbURL.Name = "tbURL";
            this.tbURL.Size = new System.Drawing.Size(215, 13);
            this.tbURL.TabIndex = 0;
            this.tbURL.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbURL_KeyPress);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(240, 102);
            this.Controls.Add(this.webBrowser);
            this.Controls.Add(this.tbURL);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.KeyPreview = true;
            this.Name = "FormMain";
            this.Text = "SydeTix";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMain_FormClosed);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.FormMain_Paint);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseUp);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyDown);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseDown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}

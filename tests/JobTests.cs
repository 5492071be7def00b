using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SydeTix.Tests
{
    /// <summary>
    /// One test for each thing the kiosk does, through FormMain and its own mouse and key handling.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Start_OpensTheHomePageInTheSkinsWindow()
        {
            using (Kiosk kiosk = new Kiosk())
            {
                Assert.Equal(new Size(1024, 768), kiosk.Form.Size);
                Assert.Equal(Config.Instance.GetHomePage(), kiosk.Url);
                Assert.Equal("index.html", kiosk.Form.tbURL.Text);
                Assert.Contains("загружаемся", Kiosk.Log());
            }
        }

        [Fact]
        public void Skin_PlacesTheControlsAndTheClockShowsTheTime()
        {
            using (Kiosk kiosk = new Kiosk())
            {
                Assert.Equal(new Rectangle(290, 12, 580, kiosk.Form.tbURL.Height), kiosk.Form.tbURL.Bounds);
                Assert.Equal(new Rectangle(0, 40, 1024, 488), kiosk.Form.webBrowser.Bounds);
                Kiosk.Pump(2500);
                Assert.Equal(DateTime.Now.ToShortTimeString(), kiosk.Form.clock.label.Text);
            }
        }

        [Fact]
        public void AddressBox_EnterAndGoOpenTheAddress()
        {
            using (Kiosk kiosk = new Kiosk())
            {
                kiosk.Form.tbURL.Text = Server.Url + "entered";
                typeof(Control).GetMethod("OnKeyPress", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(kiosk.Form.tbURL, new object[] { new KeyPressEventArgs('\r') });
                Assert.Equal(Server.Url + "entered", kiosk.Url);
                Assert.Equal(Server.Url + "entered", kiosk.Form.tbURL.Text);

                kiosk.Form.tbURL.Text = Server.Url.Substring("http://".Length) + "go";
                kiosk.Click(900, 20);
                Assert.Equal(Server.Url + "go", kiosk.Url);
            }
        }

        [Fact]
        public void Toolbar_ButtonsMoveInTheHistoryAndOpenTheSettingsPages()
        {
            using (Kiosk kiosk = new Kiosk())
            {
                Config.Instance.SearchPage = Server.Url + "search";
                Config.Instance.EmailPage = Server.Url + "email";
                kiosk.Navigate(Server.Url + "a");
                kiosk.Navigate(Server.Url + "b");
                kiosk.Click(20, 20);
                Assert.Equal(Server.Url + "a", kiosk.Url);
                kiosk.Click(60, 20);
                Assert.Equal(Server.Url + "b", kiosk.Url);
                kiosk.Click(100, 20);
                kiosk.Click(140, 20);
                Assert.Equal(Server.Url + "b", kiosk.Url);
                kiosk.Click(220, 20);
                Assert.Equal(Server.Url + "search", kiosk.Url);
                kiosk.Click(260, 20);
                Assert.Equal(Server.Url + "email", kiosk.Url);
                kiosk.Click(180, 20);
                Assert.Equal(Config.Instance.GetHomePage(), kiosk.Url);
            }
        }

        [Fact]
        public void KeyboardButton_HidesTheKeyboardAndTheBrowserGrowsIntoItsPlace()
        {
            using (Kiosk kiosk = new Kiosk())
            {
                kiosk.Click(940, 20);
                Assert.False(kiosk.Form.keyboard.Visible);
                Assert.Equal(768 - 40, kiosk.Form.webBrowser.Height);
                Assert.Equal(Color.Empty.ToArgb(), Paint(kiosk).GetPixel(500, 700).ToArgb());
                kiosk.Click(940, 20);
                Assert.True(kiosk.Form.keyboard.Visible);
                Assert.Equal(528 - 40, kiosk.Form.webBrowser.Height);
                Assert.Equal(Color.FromArgb(200, 200, 200), Paint(kiosk).GetPixel(500, 700));
                // A hidden keyboard takes no clicks: the close key's place is the browser's then.
                kiosk.Click(720, 744);
                Assert.False(kiosk.Form.keyboard.Visible);
                kiosk.Click(720, 744);
                Assert.False(kiosk.Form.keyboard.Visible);
            }
        }

        static Bitmap Paint(Kiosk kiosk)
        {
            Bitmap bitmap = new Bitmap(1024, 768);
            using (Graphics graphics = Graphics.FromImage(bitmap))
                kiosk.Call("OnPaint", new PaintEventArgs(graphics, new Rectangle(0, 0, 1024, 768)));
            return bitmap;
        }

        [Fact]
        public void OnScreenKeyboard_TypesIntoTheAddressBox()
        {
            using (Kiosk kiosk = new Kiosk())
            {
                kiosk.Form.tbURL.Focus();
                kiosk.Form.tbURL.Text = Server.Url + "k";
                kiosk.Form.tbURL.SelectionStart = kiosk.Form.tbURL.Text.Length;
                kiosk.Click(120, 648);              // a
                kiosk.Click(60, 696);               // Shift
                kiosk.Click(390, 696);              // b
                kiosk.Click(45, 648);               // Caps Lock
                kiosk.Click(270, 696);              // c
                kiosk.Click(45, 648);
                kiosk.Click(60, 744);               // раскладка
                kiosk.Click(60, 600);               // й
                Assert.Equal(Server.Url + "kaBCй", kiosk.Form.tbURL.Text);
                kiosk.Click(60, 744);
                kiosk.Click(820, 552);              // Backspace
                kiosk.Click(120, 648);
                Assert.Equal(Server.Url + "kaBCa", kiosk.Form.tbURL.Text);
                kiosk.Click(805, 648);              // Enter
                Assert.Equal(Server.Url + "kaBCa", kiosk.Url);
            }
        }

        [Fact]
        public void AccessLists_RefuseListedSitesAndAllowOnlyTheAllowedOnes()
        {
            using (Kiosk kiosk = new Kiosk())
            {
                Config.Instance.DeniedSites = "denied.test; other.test";
                kiosk.Navigate("http://denied.test/");
                kiosk.Navigate("http://www.other.test/");
                Assert.Equal(Config.Instance.GetHomePage(), kiosk.Url);
                Assert.Contains("Отказано в доступе: http://denied.test/", Kiosk.Log());
                Assert.Contains("Отказано в доступе: http://www.other.test/", Kiosk.Log());

                Config.Instance.AllowedSites = "127.0.0.1";
                kiosk.Navigate(Server.Url.Replace("127.0.0.1", "localhost") + "refused");
                Assert.Equal(Config.Instance.GetHomePage(), kiosk.Url);
                kiosk.Navigate(Server.Url + "allowed");
                Assert.Equal(Server.Url + "allowed", kiosk.Url);
                Assert.Contains("Страница: " + Server.Url + "allowed", Kiosk.Log());
                kiosk.Click(180, 20);
                Assert.Equal(Config.Instance.GetHomePage(), kiosk.Url);
            }
        }

        [Fact]
        public void NavigationErrors_LeadToTheErrorPageWithTheirCode()
        {
            using (Kiosk kiosk = new Kiosk())
            {
                kiosk.Navigate(Server.Url + "missing");
                Assert.Equal(Config.Instance.GetErrorPage() + "?1,404", kiosk.Url);
                Assert.Contains("Невозможно отобразить страницу: " + Server.Url + "missing", Kiosk.Log());
                kiosk.Navigate(Kiosk.Folder + "html/none.html");
                Assert.Equal(Config.Instance.GetErrorPage() + "?0,2", kiosk.Url);
            }
        }

        [Fact]
        public void Download_IsCancelledAndLogged()
        {
            using (Kiosk kiosk = new Kiosk())
            {
                kiosk.Navigate(Server.Url + "file.zip");
                Assert.Equal(Config.Instance.GetHomePage(), kiosk.Url);
                Assert.Contains("Попытка скачать файл", Kiosk.Log());
            }
        }

        [Fact]
        public void NewWindow_IsRefusedAndLogged()
        {
            using (Kiosk kiosk = new Kiosk())
            {
                kiosk.Form.webBrowser.Navigate(Server.Url + "popup", true);
                Assert.Equal(Config.Instance.GetHomePage(), kiosk.Url);
                Assert.Contains("Новое окно заблокировано", Kiosk.Log());
            }
        }

        [Fact]
        public void IdleReturn_SendsTheBrowserHomeUnlessThereWasAClick()
        {
            using (Kiosk kiosk = new Kiosk())
            {
                kiosk.Navigate(Server.Url + "idle");
                kiosk.Call("timerCallback", (object)null);
                kiosk.Click(500, 300);
                kiosk.Call("timerCallback", (object)null);
                Kiosk.Pump(200);
                Assert.Equal(Server.Url + "idle", kiosk.Url);
                kiosk.Call("timerCallback", (object)null);
                Kiosk.Pump(200);
                Assert.Equal(Config.Instance.GetHomePage(), kiosk.Url);
            }
        }

        [Fact]
        public void F8_OkSavesTheChangedSettingsAndCancelLeavesThem()
        {
            string saved = File.ReadAllText(Kiosk.Folder + "config.xml");
            try
            {
                using (Kiosk kiosk = new Kiosk())
                {
                    Kiosk.Settings = dialog =>
                    {
                        ((Config)dialog.propertyGrid1.SelectedObject).Timeout = 7;
                        dialog.CancelButton.PerformClick();
                    };
                    kiosk.Call("OnKeyDown", new KeyEventArgs(Keys.F8));
                    Assert.Equal(5, Config.Instance.Timeout);

                    Kiosk.Settings = dialog =>
                    {
                        ((Config)dialog.propertyGrid1.SelectedObject).Timeout = 7;
                        dialog.AcceptButton.PerformClick();
                    };
                    kiosk.Call("OnKeyDown", new KeyEventArgs(Keys.F8));
                    Assert.Equal(7, Config.Instance.Timeout);
                    Assert.Contains("<Timeout>7</Timeout>", File.ReadAllText(Kiosk.Folder + "config.xml"));
                }
            }
            finally
            {
                File.WriteAllText(Kiosk.Folder + "config.xml", saved);
            }
        }

        [Fact]
        public void AltF4_DoesNotCloseTheWindow()
        {
            using (Kiosk kiosk = new Kiosk())
            {
                KeyEventArgs e = new KeyEventArgs(Keys.F4 | Keys.Alt);
                kiosk.Call("OnKeyDown", e);
                Assert.True(e.Handled);
            }
        }

        [Fact]
        public void ContextMenu_ItemsDoTheirToolbarActions()
        {
            using (Kiosk kiosk = new Kiosk())
            {
                Assert.Same(kiosk.Form.BrowserContextMenu, kiosk.Form.webBrowser.ContextMenu);
                kiosk.Navigate(Server.Url + "menu");
                kiosk.Form.BrowserContextMenu.MenuItems[0].PerformClick();
                Assert.Equal(Config.Instance.GetHomePage(), kiosk.Url);
                kiosk.Form.BrowserContextMenu.MenuItems[1].PerformClick();
                Assert.Equal(Server.Url + "menu", kiosk.Url);
            }
        }

        [Fact]
        public void MissingSettingsOrSkin_ThrowFileNotFoundForProgramsCatch()
        {
            string empty = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(empty + "skins/default");
            try
            {
                Assert.Throws<FileNotFoundException>(() => new Kiosk(empty));
                File.Copy(Kiosk.Folder + "config.xml", empty + "config.xml");
                Assert.Throws<FileNotFoundException>(() => new Kiosk(empty));
            }
            finally
            {
                Config.NewConfig(null);
                Directory.Delete(empty, true);
            }
        }
    }
}

/*
 * Builds a touch-style browser skin from an XML file. Skin.Load reads the window size and the URL
 * box and browser areas, then creates a Toolbar, an on-screen Keyboard, a Clock and a context menu
 * from child elements, each loading images relative to the skin folder. The form hands painting
 * and mouse events to Skin, which passes them to the toolbar and, only while it is shown, to the
 * keyboard. Both hit-test clicks against button rectangles from the XML, draw a patch cut from a
 * pressed image over the hit button, and run an action: toolbar buttons drive the web browser, and
 * keyboard keys go to the form's SendMessage as key messages. Changing the keyboard's visibility
 * calls Skin.Resize, so the browser ends at the keyboard's top edge.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SydeTix
{
    #region Оболочка
    /// <summary>
    /// Links the form's events to the toolbar and keyboard. Load must run before Paint, MouseDown,
    /// MouseUp or Resize, because those dereference the toolbar and keyboard that Load creates.
    /// </summary>
    public class Skin
    {
        /// <summary>
        /// The form whose controls and toolbar, keyboard, clock and context menu fields Load fills
        /// in.
        /// </summary>
        public FormMain Form;
        /// <summary>
        /// Папка файла оболочки, с разделителем в конце
        /// </summary>
        public string SkinFilePath;
        /// <summary>
        /// Область браузера без клавиатуры
        /// </summary>
        private Rectangle browserBounds;

        public Skin(FormMain form)
        {
            this.Form = form;
        }

        /// <summary>
        /// Загрузка оболочки из XML-файла
        /// </summary>
        /// <param name="path">Полный путь к файлу оболочки</param>
        public void Load(string path)
        {
            // Set first, because the Toolbar and Keyboard constructors below prefix their image
            // file names with this folder.
            SkinFilePath = System.IO.Path.GetDirectoryName(path) + System.IO.Path.DirectorySeparatorChar;
            XmlDocument doc = new XmlDocument();
            // A missing file or malformed XML throws here, before the form is touched. A missing
            // attribute or child element throws NullReferenceException later, and a non-numeric
            // value throws FormatException.
            doc.Load(path);
            XmlElement root = doc.DocumentElement;

            Form.StartPosition = FormStartPosition.Manual;
            // The window sits at the primary screen's top-left corner and takes the skin's w and h
            // as its size. The Manual start position keeps the form from picking its own location.
            Form.Bounds = new Rectangle(Screen.PrimaryScreen.Bounds.Location,
                new Size(int.Parse(root.Attributes["w"].Value), int.Parse(root.Attributes["h"].Value)));
            Form.tbURL.Bounds = GetBounds(root["url"]);
            browserBounds = GetBounds(root["browser"]);

            // Order matters: the keyboard must exist before the Resize call below, which reads
            // Form.keyboard.Visible and Location.
            Form.toolbar = new Toolbar(this, root["toolbar"]);
            Form.keyboard = new Keyboard(this, root["keyboard"]);
            Form.clock = new Clock(this, root["clock"]);
            // The menu only stores its XML node here; its items are created by
            // ContextMenu.LoadItems.
            Form.BrowserContextMenu = new ContextMenu(this, root["menu"]);
            // Applies the browser area once, now that the keyboard's starting visibility and
            // position are known.
            Resize();
        }

        /// <summary>
        /// Reads the x, y, w and h attributes as integers. A missing attribute makes the indexer
        /// return null, and .Value then throws.
        /// </summary>
        private static Rectangle GetBounds(XmlElement node)
        {
            return new Rectangle(
                int.Parse(node.Attributes["x"].Value),
                int.Parse(node.Attributes["y"].Value),
                int.Parse(node.Attributes["w"].Value),
                int.Parse(node.Attributes["h"].Value));
        }

        /// <summary>
        /// Браузер занимает свою область до верха видимой клавиатуры
        /// </summary>
        public void Resize()
        {
            // Starts from the stored area on every call, so hiding the keyboard restores the full
            // height. Example: a browser at y=40 with h=700 and a keyboard at y=500 gives a height
            // of 460.
            Rectangle bounds = browserBounds;
            if (Form.keyboard.Visible)
                bounds.Height = Form.keyboard.Location.Y - bounds.Y;
            Form.webBrowser.Bounds = bounds;
            // Invalidate makes the form repaint, so the toolbar and, if shown, the keyboard are
            // drawn again through Paint.
            Form.Invalidate();
        }

        /// <summary>
        /// The toolbar is drawn before the keyboard, so where the two overlap the keyboard ends up
        /// on top.
        /// </summary>
        public void Paint(PaintEventArgs e)
        {
            Form.toolbar.Paint(e);
            if (Form.keyboard.Visible)
                Form.keyboard.Paint(e);
        }

        /// <summary>
        /// The two handlers hit-test independently, so a point inside both areas can trigger a
        /// toolbar action and a key at once.
        /// </summary>
        public void MouseDown(MouseEventArgs e)
        {
            Form.toolbar.MouseDown(e);
            if (Form.keyboard.Visible)
                Form.keyboard.MouseDown(e);
        }

        /// <summary>
        /// Keyboard.MouseUp is skipped while the keyboard is hidden, but Toolbar.MouseUp always
        /// repaints the whole bar in its normal state.
        /// </summary>
        public void MouseUp(MouseEventArgs e)
        {
            Form.toolbar.MouseUp(e);
            if (Form.keyboard.Visible)
                Form.keyboard.MouseUp(e);
        }
    }

    /// <summary>
    /// Контекстное меню браузера: пункты выполняют действия кнопок панели инструментов
    /// </summary>
    public class ContextMenu : System.Windows.Forms.ContextMenu
    {
        private Skin skin;
        private XmlElement node;

        /// <summary>
        /// Only stores the XML node; no items exist until LoadItems runs.
        /// </summary>
        public ContextMenu(Skin s, XmlElement node)
        {
            this.skin = s;
            this.node = node;
        }

        public void LoadItems()
        {
            // Each child node becomes one menu item: its text attribute is the caption and its
            // type attribute is a TBButtonType number. A missing attribute throws
            // NullReferenceException.
            foreach (XmlNode xn in node.ChildNodes)
            {
                // Declared inside the loop, so each anonymous delegate captures its own copy.
                // Coords stays empty because Toolbar.DoAction only switches on Type.
                TBButton btn = default(TBButton);
                btn.Type = (TBButtonType)int.Parse(xn.Attributes["type"].Value);
                MenuItems.Add(xn.Attributes["text"].Value, delegate { skin.Form.toolbar.DoAction(btn); });
            }
            // Assigns this menu to the browser control's ContextMenu property.
            skin.Form.webBrowser.ContextMenu = this;
        }
    }
    #endregion

    #region Клавиатура 
    /// <summary>
    /// The members are the integers used in the type attribute of the keyboard XML, counted from
    /// Undefined = 0. Reordering them changes the meaning of existing skin files.
    /// </summary>
    public enum KBButtonType : byte
    {
        Undefined,
        Keyboard,
        CloseKeyboard,
        Shift,
        CapsLock,
        LayoutSwicth,
        Enter,
        Left,
        Right,
        Up,
        Down,
        Backspace,
        Insert,
        Home,
        PageUp,
        Del,
        End,
        PageDown
    }
    /// <summary>
    /// Coords is relative to the keyboard's Location and is also the source rectangle in the
    /// keyboard images. VirtualCode and ScanCode are used only for Keyboard-type keys, which
    /// DoAction translates into a character.
    /// </summary>
    public struct KBButton
    {
        public Rectangle Coords;
        public KBButtonType Type;
        public short VirtualCode;
        public short ScanCode;
    }
    /// <summary>
    /// The on-screen keyboard is drawn from four image pairs: imgEng, imgEngCaps, imgRus and
    /// imgRusCaps. The layout index and the Shift and CapsLock flags choose the pair, and the mouse
    /// handlers swap patches of it over the hit key.
    /// </summary>
    public class Keyboard
    {
        /// <summary>
        /// Координаты и размеры клавиатуры
        /// </summary>
        public Point Location;
        public Size Size;
        /// <summary>
        /// Фоновые изображения клавиатуры
        /// </summary>
        public Image[] imgEng;
        public Image[] imgEngCaps;
        public Image[] imgRus;
        public Image[] imgRusCaps;

        private Skin skin;
        /// <summary>
        /// Holds all keys in XML order. Hit-testing takes the first match, so where rectangles
        /// overlap the earlier element wins.
        /// </summary>
        private List<KBButton> btnsList;
        /// <summary>
        /// btnCaps, btnsShift and btnLayout keep copies of the special keys so Paint can redraw
        /// their highlight without searching the list. btnsShiftCount counts how many of the two
        /// Shift slots are filled.
        /// </summary>
        private KBButton btnCaps;
        private KBButton[] btnsShift;
        private byte btnsShiftCount;
        private KBButton btnLayout;
        /// <summary>
        /// The key last hit by MouseDown. MouseUp uses it to restore that key's patch, and a Type
        /// of Undefined means there is nothing to restore.
        /// </summary>
        private KBButton currentBtnPressed;
        /// <summary>
        /// Always 0 or 1. It selects the image set in currentImage and the layout loaded when the
        /// layout key is pressed.
        /// </summary>
        private int language;
        /// <summary>
        /// Both flags toggle on click. Shift also clears itself when the next other key is
        /// released.
        /// </summary>
        private bool capsLockPressed;
        private bool shiftPressed;

        #region DLLImPort функции для работы с клавиатурой
        /// <summary>
        /// DoAction uses ToUnicodeEx with GetKeyboardLayout and GetKeyboardState to turn a key into
        /// a character. MouseDown calls LoadKeyboardLayout when the layout changes.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern Int32 ToAsciiEx(Int32 uVirtKey,
            Int32 uScanCode,
            Byte[] lpKeyState,
            ref Char lpChar,
            Int32 uFlags,
            IntPtr dwhkl);
        [System.Runtime.InteropServices.DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern Int32 ToUnicodeEx(
            Int32 wVirtKey,
            Int32 wScanCode,
            Byte[] lpKeyState,
            ref Char lpChar,
            Int32 size,
            Int32 uFlags,
            IntPtr dwhkl);

        [System.Runtime.InteropServices.DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern IntPtr GetKeyboardLayout(int idThread);

        [System.Runtime.InteropServices.DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool GetKeyboardState(byte[] b);

        [System.Runtime.InteropServices.DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern IntPtr LoadKeyboardLayout(string pwszKLID, int Flags);
        #endregion

        /// <summary>
        /// Видимость клавиатуры
        /// </summary>
        bool visible = true;
        /// <summary>
        /// The setter calls Skin.Resize on every assignment, even when the value is unchanged. The
        /// field starts as true without going through the setter, so the keyboard is shown after
        /// Load, and the Resize call at the end of Load applies that.
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set {
                visible = value;
                // Ужимаем окно браузера
                this.skin.Resize();
            }
        }
        /// <summary>
        /// Конструктор клавиатуры
        /// </summary>
        /// <param name="s">Указатель на "оболочку" клавиатуры</param>
        /// <param name="node">Указатель на XML-узел описания клавиатуры</param>
        public Keyboard(Skin s, XmlElement node)
        {
            // Сохраняем указатель на оболочку
            this.skin = s;

            // Вытаскиваем координаты и размеры
            this.Location = new Point(int.Parse(node.Attributes["x"].Value), int.Parse(node.Attributes["y"].Value));
            this.Size = new Size(int.Parse(node.Attributes["w"].Value), int.Parse(node.Attributes["h"].Value));

            // Создаем изображения
            imgEng = new Image[2];
            imgEngCaps = new Image[2];
            imgRus = new Image[2];
            imgRusCaps = new Image[2];

            // Загружаем изображения клавиатуры
            imgEng[0] = Image.FromFile(skin.SkinFilePath + node.Attributes["k1"].Value);
            // Each attribute with a p suffix names the pressed counterpart of the picture loaded
            // just before it. All eight attributes are required, and a missing attribute or file
            // throws and aborts Load.
            imgEng[1] = Image.FromFile(skin.SkinFilePath + node.Attributes["k1p"].Value);
            imgEngCaps[0] = Image.FromFile(skin.SkinFilePath + node.Attributes["k2"].Value);
            imgEngCaps[1] = Image.FromFile(skin.SkinFilePath + node.Attributes["k2p"].Value);
            imgRus[0] = Image.FromFile(skin.SkinFilePath + node.Attributes["k3"].Value);
            imgRus[1] = Image.FromFile(skin.SkinFilePath + node.Attributes["k3p"].Value);
            imgRusCaps[0] = Image.FromFile(skin.SkinFilePath + node.Attributes["k4"].Value);
            imgRusCaps[1] = Image.FromFile(skin.SkinFilePath + node.Attributes["k4p"].Value);

            // The capacity matches the number of child nodes, and each child node is read as one
            // key.
            this.btnsList = new List<KBButton>(node.ChildNodes.Count);
            this.btnCaps = default(KBButton);
            this.btnsShift = new KBButton[2];
            this.btnsShiftCount = 0;
            this.btnLayout = default(KBButton);
            // Заносим в список информацию об активных областях на клавиатуре
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                XmlNode xn = node.ChildNodes[i];
                KBButton btn = default(KBButton);
                btn.Coords = new Rectangle(
                                int.Parse(xn.Attributes["x"].Value),
                                int.Parse(xn.Attributes["y"].Value),
                                int.Parse(xn.Attributes["w"].Value),
                                int.Parse(xn.Attributes["h"].Value));
                btn.Type = (KBButtonType)int.Parse(xn.Attributes["type"].Value);
                // If vc or sc is missing, the attribute indexer returns null and the resulting
                // NullReferenceException sets both codes to zero. If vc parses but sc is missing,
                // vc is zeroed too. A non-numeric value raises FormatException, which is not
                // caught.
                try
                {
                    btn.VirtualCode = short.Parse(xn.Attributes["vc"].Value);
                    btn.ScanCode = short.Parse(xn.Attributes["sc"].Value);
                }
                catch (NullReferenceException)
                {
                    btn.VirtualCode = 0;
                    btn.ScanCode = 0;
                }
                this.btnsList.Add(btn);

                // A later CapsLock or LayoutSwicth key replaces an earlier one. Only the first two
                // Shift keys get a highlight, although every Shift key stays in btnsList and still
                // works.
                if (btn.Type == KBButtonType.CapsLock)
                {
                    this.btnCaps = btn;
                }
                else if (btn.Type == KBButtonType.Shift)
                {
                    if (btnsShiftCount < 2)
                    {
                        this.btnsShift[btnsShiftCount] = btn;
                        btnsShiftCount++;
                    }
                }
                else if (btn.Type == KBButtonType.LayoutSwicth)
                {
                    this.btnLayout = btn;
                }

            }
        }
        /// <summary>
        /// Отрисовка клавиатуры
        /// </summary>
        public void Paint(PaintEventArgs e)
        {
            // Draws the whole keyboard from the current image set, then covers each active Shift
            // and CapsLock key with its patch from imgEng[1], whatever the language.
            e.Graphics.DrawImage(currentImage[0], new Rectangle(Location, Size));

            if (shiftPressed == true)
            {
                for (int i = 0; i < btnsShiftCount; i++)
                {
                    e.Graphics.DrawImage(imgEng[1], new Rectangle(
                                                                  this.Location.X + btnsShift[i].Coords.X,
                                                                  this.Location.Y + btnsShift[i].Coords.Y,
                                                                  btnsShift[i].Coords.Width,
                                                                  btnsShift[i].Coords.Height),
                                                                  btnsShift[i].Coords,
                                                                  GraphicsUnit.Pixel);
                }
            }
            if (capsLockPressed == true)
            {
                e.Graphics.DrawImage(imgEng[1], new Rectangle(
                                                              this.Location.X + btnCaps.Coords.X,
                                                              this.Location.Y + btnCaps.Coords.Y,
                                                              btnCaps.Coords.Width,
                                                              btnCaps.Coords.Height),
                                                              btnCaps.Coords, GraphicsUnit.Pixel);
            }
        }
        /// <summary>
        /// Обработчик события нажатия кнопки мыши
        /// </summary>
        public void MouseDown(MouseEventArgs e)
        {
            // Converts the click to coordinates relative to the keyboard. The test uses strict
            // comparisons, so a click on a key's leftmost column or top row of pixels hits
            // nothing.
            int BTNMOUSEX = e.X - this.Location.X;
            int BTNMOUSEY = e.Y - this.Location.Y;
            foreach (KBButton btn in btnsList)
            {
                if(BTNMOUSEX>btn.Coords.X && BTNMOUSEX<btn.Coords.X+btn.Coords.Width && BTNMOUSEY>btn.Coords.Y && BTNMOUSEY<btn.Coords.Y+btn.Coords.Height)
                {
                    // Stored before any branch, so MouseUp knows which key to restore, including
                    // CapsLock and Shift.
                    this.currentBtnPressed = btn;
                    System.Drawing.Graphics gr;
                    // Draws directly onto the form outside a paint cycle. Every branch below
                    // disposes this Graphics before leaving the loop.
                    gr = this.skin.Form.CreateGraphics();
                    // если нажата кнопки CapsLock
                    if (btn.Type == KBButtonType.CapsLock)
                    {

                        // Toggles CapsLock and repaints the whole keyboard so the image set and
                        // the key highlight change together. The break skips DoAction and the
                        // pressed patch, because Paint's highlight already marks the key.
                        if (this.capsLockPressed == true)
                        {
                            this.capsLockPressed = false;
                        }
                        else
                        {
                            this.capsLockPressed = true;
                        }
                        Paint(new PaintEventArgs(gr, new Rectangle(Location, Size)));
                        gr.Dispose();
                        break;

                    }
                    // если нажата кнопка Shift
                    if (btn.Type == KBButtonType.Shift)
                    {
                        // Shift toggles the same way, so clicking it again before any other key
                        // cancels it.
                        if (this.shiftPressed == true)
                        {
                            this.shiftPressed = false;
                        }
                        else
                        {
                            this.shiftPressed = true;
                        }
                        Paint(new PaintEventArgs(gr, new Rectangle(Location, Size)));
                        gr.Dispose();
                        break;
                    }
                    // если нажата кнопка смены клавиатуры 
                    if (btn.Type == KBButtonType.LayoutSwicth)
                    {
                        // Flips the index between 0 and 1, loads the layout ID paired with it, and
                        // repaints with the other image set. Unlike CapsLock and Shift, this
                        // branch falls through, so the key also gets the pressed patch.
                        this.language = (this.language == 0) ? 1 : 0;

                        if (this.language == 0)
                        { LoadKeyboardLayout("00000409", 1); }
                        else if (this.language == 1)
                        { LoadKeyboardLayout("00000419", 1); }
                        Paint(new PaintEventArgs(gr, new Rectangle(Location, Size)));
                    }

                    // Отрабатываем любое нажатие кнопки
                    DoAction(btn);
                    // Covers only this key's rectangle with the pressed picture of the set now in
                    // use. MouseUp paints the matching rest picture back.
                    gr.DrawImage(currentImage[1], new Rectangle(Location.X + btn.Coords.X, Location.Y + btn.Coords.Y, btn.Coords.Width, btn.Coords.Height), btn.Coords, GraphicsUnit.Pixel);
                    gr.Dispose();
                    break;
                }
            }
        }
        /// <summary>
        /// Обработчик события отпуска кнопки мыши
        /// </summary>
        public void MouseUp(MouseEventArgs e)
        {
            // Does nothing when no key is recorded. Otherwise the recorded key's patch is restored
            // even if the mouse was released somewhere else.
            if (currentBtnPressed.Type != KBButtonType.Undefined)
            {
                Graphics gr = this.skin.Form.CreateGraphics();
                // A CapsLock or Shift that has just been switched on keeps its highlight. The
                // record is cleared so a later MouseUp does not erase the highlight.
                if ((this.currentBtnPressed.Type == KBButtonType.CapsLock && this.capsLockPressed == true) || (this.currentBtnPressed.Type == KBButtonType.Shift && this.shiftPressed == true))
                {
                    this.currentBtnPressed.Type=KBButtonType.Undefined;
                    gr.Dispose();
                    return;
                }
                // Shift works once: releasing any other key while Shift is on turns it off and
                // repaints the keyboard in the unshifted set. Example: Shift then a letter gives
                // one capital, since DoAction ran while Shift was still on, and the next letter is
                // lowercase.
                if ((currentBtnPressed.Type != KBButtonType.CapsLock) && (currentBtnPressed.Type != KBButtonType.Shift) && (shiftPressed == true))
                {
                    this.shiftPressed = false;
                    Paint(new PaintEventArgs(gr, new Rectangle(Location, Size)));
                }
                // Restores the recorded key's patch from the rest picture of the current set.
                gr.DrawImage(currentImage[0],
                    new Rectangle(Location.X + currentBtnPressed.Coords.X, 
                    Location.Y + currentBtnPressed.Coords.Y, 
                    currentBtnPressed.Coords.Width, 
                    currentBtnPressed.Coords.Height),
                    currentBtnPressed.Coords, 
                    GraphicsUnit.Pixel);
                gr.Dispose();
            }
        }
        /// <summary>
        /// Изображение клавиатуры
        /// </summary>
        private Image[] currentImage
        {
            // The Caps images are chosen when exactly one of Shift and CapsLock is on. With both
            // on they cancel out and the lowercase set is used.
            get
            {
                Image[] img = default(Image[]);

                if (this.language == 0)
                {
                    if ((shiftPressed == true) && (this.capsLockPressed == false))
                    {
                        img = imgEngCaps;
                    }
                    else if ((shiftPressed == false) && (this.capsLockPressed == true))
                    {
                        img = imgEngCaps;
                    }
                    else
                    {
                        img = imgEng;
                    }
                }
                else if (this.language == 1)
                {
                    if ((shiftPressed == true) && (this.capsLockPressed == false))
                    {
                        img = imgRusCaps;
                    }
                    else if ((shiftPressed == false) && (this.capsLockPressed == true))
                    {
                        img = imgRusCaps;
                    }
                    else
                    {
                        img = imgRus;
                    }
                }

                return img;
            }
        }
        /// <summary>
        /// Действие при нажатии кнопки на клавиатуру
        /// </summary>
        /// <param name="btn">Кнопка</param>
        public void DoAction(KBButton btn)
        {
            // Builds one Message, sets only Msg, WParam and LParam, and passes it by reference to
            // the form's SendMessage; a case that sends several messages reuses it.
            Message msg = default(Message);
            switch (btn.Type)
            {
                // Enter is sent with the same message code, 0x102, that the Keyboard case uses for
                // a translated character. The arrow, Insert, Home, End and page keys use 0x100
                // with only the virtual key code.
                case KBButtonType.Enter:
                    msg.Msg = 0x0102;
                    msg.WParam = new IntPtr((byte)System.Windows.Forms.Keys.Enter);
                    skin.Form.SendMessage(ref msg);
                    break;
                case KBButtonType.Left:
                    msg.Msg = 0x100;
                    msg.WParam = new IntPtr((byte)System.Windows.Forms.Keys.Left);
                    skin.Form.SendMessage(ref msg);
                    break;
                case KBButtonType.Down:
                    msg.Msg = 0x100;
                    msg.WParam = new IntPtr((byte)System.Windows.Forms.Keys.Down);
                    skin.Form.SendMessage(ref msg);
                    break;
                case KBButtonType.Up:
                    msg.Msg = 0x100;
                    msg.WParam = new IntPtr((byte)System.Windows.Forms.Keys.Up);
                    skin.Form.SendMessage(ref msg);
                    break;
                case KBButtonType.Right:
                    msg.Msg = 0x100;
                    msg.WParam = new IntPtr((byte)System.Windows.Forms.Keys.Right);
                    skin.Form.SendMessage(ref msg);
                    break;
                // Backspace sends three messages in order: 0x100, then 0x102 carrying the key code
                // with LParam zero, then 0x101. The first and last use the same LParam value.
                case KBButtonType.Backspace:
                    msg.Msg = 0x100;
                    msg.WParam = new IntPtr((byte)System.Windows.Forms.Keys.Back);
                    msg.LParam = new IntPtr(917505);
                    skin.Form.SendMessage(ref msg);
                    msg.Msg = 0x102;
                    msg.WParam = new IntPtr((byte)System.Windows.Forms.Keys.Back);
                    msg.LParam = IntPtr.Zero;
                    skin.Form.SendMessage(ref msg);
                    msg.Msg = 0x101;
                    msg.WParam = new IntPtr((byte)System.Windows.Forms.Keys.Back);
                    msg.LParam = new IntPtr(917505);
                    skin.Form.SendMessage(ref msg);
                    break;
                case KBButtonType.Del:
                    // Del is built from other messages: a Right key message followed by the same
                    // three-message sequence as Backspace.
                    msg.Msg = 0x100;
                    msg.WParam = new IntPtr((byte)System.Windows.Forms.Keys.Right);
                    skin.Form.SendMessage(ref msg);
                    msg.Msg = 0x100;
                    msg.WParam = new IntPtr((byte)System.Windows.Forms.Keys.Back);
                    msg.LParam = new IntPtr(917505);
                    skin.Form.SendMessage(ref msg);
                    msg.Msg = 0x102;
                    msg.WParam = new IntPtr((byte)System.Windows.Forms.Keys.Back);
                    msg.LParam = IntPtr.Zero;
                    skin.Form.SendMessage(ref msg);
                    msg.Msg = 0x101;
                    msg.WParam = new IntPtr((byte)System.Windows.Forms.Keys.Back);
                    msg.LParam = new IntPtr(917505);
                    skin.Form.SendMessage(ref msg);
                    break;
                case KBButtonType.Insert:
                    msg.Msg = 0x100;
                    msg.WParam = new IntPtr((byte)System.Windows.Forms.Keys.Insert);
                    skin.Form.SendMessage(ref msg);
                    break;
                case KBButtonType.Home:
                    msg.Msg = 0x100;
                    msg.WParam = new IntPtr((byte)System.Windows.Forms.Keys.Home);
                    skin.Form.SendMessage(ref msg);
                    break;
                case KBButtonType.PageUp:
                    msg.Msg = 0x100;
                    msg.WParam = new IntPtr((byte)System.Windows.Forms.Keys.PageUp);
                    skin.Form.SendMessage(ref msg);
                    break;
                case KBButtonType.End:
                    msg.Msg = 0x100;
                    msg.WParam = new IntPtr((byte)System.Windows.Forms.Keys.End);
                    skin.Form.SendMessage(ref msg);
                    break;
                case KBButtonType.PageDown:
                    msg.Msg = 0x100;
                    msg.WParam = new IntPtr((byte)System.Windows.Forms.Keys.PageDown);
                    skin.Form.SendMessage(ref msg);
                    break;
                case KBButtonType.Keyboard:
                    // Reads the current thread's layout and the real key state, so modifiers
                    // already held are included, then translates the key's virtual and scan codes
                    // into one character.
                    IntPtr layout = GetKeyboardLayout(0);
                    Byte[] keyState = new Byte[256];
                    GetKeyboardState(keyState);

                    //set shift state for char to upper case
                    if ((this.shiftPressed == true && this.capsLockPressed == false) || (this.capsLockPressed == true && this.shiftPressed == false))
                    { keyState[(int)Keys.ShiftKey] = (byte)(keyState[(int)Keys.ShiftKey] | 0x80); }

                    char ch = new char();
                    // The buffer holds one character. The call's return value is ignored, so ch is
                    // sent whatever the call reports.
                    ToUnicodeEx(btn.VirtualCode, btn.ScanCode, keyState, ref ch, 1, 0, layout);
                    msg.Msg = 0x102;
                    msg.WParam = new IntPtr((int)ch);
                    msg.LParam = IntPtr.Zero;
                    skin.Form.SendMessage(ref msg);
                    break;
                case KBButtonType.CloseKeyboard:
                    // Pauses briefly before toggling; the Visible setter then resizes the browser.
                    // MouseDown still draws this key's pressed patch afterwards.
                    System.Threading.Thread.Sleep(100);
                    this.Visible = !this.Visible;
                    break;
                default:
                    break;
            }
        }
    }
    #endregion

    #region Панель инструментов
    /// <summary>
    /// The members are the numbers used in the type attribute of toolbar and menu XML elements,
    /// counted from Undefined = 0.
    /// </summary>
    public enum TBButtonType:byte
    {
        Undefined,
        Back,
        Forward,
        Go,
        Home,
        Keyboard,
        Refresh,
        Stop,
        Search,
        Email
    }
    /// <summary>
    /// Coords is relative to the toolbar and is also the source rectangle in ImagePressed.
    /// </summary>
    public struct TBButton
    {
        public Rectangle Coords;
        public TBButtonType Type;
    }
    /// <summary>
    /// Draws one normal image for the whole bar. On a press it covers the hit button's rectangle
    /// with the pressed image, and it restores the whole bar on release.
    /// </summary>
    public class Toolbar
    {
        public Point Location;
		public Size Size;
        public Image ImageNormal;
        public Image ImagePressed;

		private Skin skin;
        private List<TBButton> btnsList;

        public Toolbar(Skin s, XmlElement node)
		{
			this.skin=s;
			// Reads the position, the size, the normal and pressed image files relative to
			// SkinFilePath, and one button per child node with x, y, w, h and type. Any missing
			// attribute throws.
			Location = new Point(int.Parse(node.Attributes["x"].Value), int.Parse(node.Attributes["y"].Value));
			Size=new Size(Int32.Parse(node.Attributes["w"].Value), 
                        Int32.Parse(node.Attributes["h"].Value));

			// Создаем изображения
            ImageNormal = Image.FromFile(skin.SkinFilePath + node.Attributes["normal"].Value);
            ImagePressed = Image.FromFile(skin.SkinFilePath + node.Attributes["pressed"].Value);

            btnsList = new List<TBButton>(node.ChildNodes.Count);
			for (int i=0; i< node.ChildNodes.Count; i++)
			{
				XmlNode xn = node.ChildNodes[i];
				TBButton btn = default(TBButton);
                btn.Coords = new Rectangle(
								Int32.Parse(xn.Attributes["x"].Value),
								Int32.Parse(xn.Attributes["y"].Value),
								Int32.Parse(xn.Attributes["w"].Value),
								Int32.Parse(xn.Attributes["h"].Value));
				btn.Type=(TBButtonType)Int32.Parse(xn.Attributes["type"].Value);
				btnsList.Add(btn);
			}
		}
        /// <summary>
        /// Отрисока панели инструментов
        /// </summary>
        public void Paint(PaintEventArgs e)
        {
            // Only the normal image is drawn here; a pressed look exists only between MouseDown
            // and MouseUp.
            e.Graphics.DrawImage(this.ImageNormal, new Rectangle(Location, Size));
        }
        /// <summary>
        /// Обработчик события нажатия кнопки мыши
        /// </summary>
        public void MouseDown(MouseEventArgs e)
        {
            // Uses the same strict hit test as the keyboard, and the first matching button wins.
            int BTNMOUSEX = e.X - this.Location.X;
            int BTNMOUSEY = e.Y - this.Location.Y;
            foreach (TBButton btn in btnsList)
            {
                if (BTNMOUSEX > btn.Coords.X && BTNMOUSEX < btn.Coords.X + btn.Coords.Width && BTNMOUSEY > btn.Coords.Y && BTNMOUSEY < btn.Coords.Y + btn.Coords.Height)
                {
                    System.Drawing.Graphics gr;
                    gr = this.skin.Form.CreateGraphics();
                    // The pressed patch is drawn and its Graphics disposed before DoAction runs.
                    gr.DrawImage(this.ImagePressed, new Rectangle(this.Location.X + btn.Coords.X, this.Location.Y + btn.Coords.Y, btn.Coords.Width, btn.Coords.Height), btn.Coords, GraphicsUnit.Pixel);
                    gr.Dispose();
                     // Отрабатываем любое нажатие кнопки
                    DoAction(btn);
                    break;
                }
            }

        }
        /// <summary>
        /// Обработчик события отпуска кнопки мыши
        /// </summary>
        public void MouseUp(MouseEventArgs e)
        {
            // Repaints the whole bar in its normal state on every release, whether or not a button
            // was hit.
            Graphics gr = this.skin.Form.CreateGraphics();
            gr.DrawImage(this.ImageNormal, new Rectangle(Location, Size));
            gr.Dispose();
        }
        /// <summary>
        /// Действие при нажатии кнопоки панели инструментов
        /// </summary>
        public void DoAction(TBButton btn)
        {
            // Shared by toolbar clicks and context menu items, which pass only Type; Coords is
            // never read here.
            switch (btn.Type)
            {
                // ->
                case TBButtonType.Forward:
                    skin.Form.webBrowser.GoForward();
                    break;
                // repeat
                case TBButtonType.Refresh:
                    skin.Form.webBrowser.Refresh();
                    break;
                // go
                case TBButtonType.Go:
                    // Go navigates to the URL box's current text.
                    skin.Form.webBrowser.Navigate(skin.Form.tbURL.Text);
                    break;
                // <-
                case TBButtonType.Back:
                    skin.Form.webBrowser.GoBack();
                    break;
                // house
                case TBButtonType.Home:
                    // Home, Search and Email read their addresses from Config.Instance at the
                    // moment of the click.
                    skin.Form.webBrowser.Navigate(Config.Instance.GetHomePage());
                    break;
                // x
                case TBButtonType.Stop:
                    skin.Form.webBrowser.Stop();
                    break;
                // keyboard
                case TBButtonType.Keyboard:
                    // Uses the same pause as the keyboard's own close key before toggling, and the
                    // Visible setter then resizes the browser.
                    System.Threading.Thread.Sleep(100);
                    skin.Form.keyboard.Visible = !skin.Form.keyboard.Visible;
                    break;
                case TBButtonType.Search:
                    skin.Form.webBrowser.Navigate(Config.Instance.GetSearchPage());
                    break;
                case TBButtonType.Email:
                    skin.Form.webBrowser.Navigate(Config.Instance.GetEmailPage());
                    break;
                default:
                    break;
            }
        }
    }
    #endregion

}

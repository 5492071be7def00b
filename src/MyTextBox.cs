using System.Windows.Forms;

namespace SydeTix
{
    /// <summary>
    /// Адресная строка, принимающая сообщения экранной клавиатуры
    /// </summary>
    public class MyTextBox : TextBox
    {
        public void SendMessage(ref Message msg)
        {
            WndProc(ref msg);
        }
    }
}

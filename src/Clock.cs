/*
 * Shows the current short time in a bold label placed on the skin's form, with position, size and
 * colour read from an XML element. A thread-pool timer fires after two seconds and then every
 * second. Because it runs off the UI thread, its callback hands the text to the form's thread
 * through Invoke and the SetLabelText delegate.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Threading;
using System.Drawing;

namespace SydeTix
{
    public class Clock
    {
        public delegate void SetLabelTextDelegate(string text);
        Skin skin;
        public Point Location;
        public Size Size;
        public Label label;
        System.Threading.Timer timer;
        public SetLabelTextDelegate SetLabelText;

        public Clock(Skin s, XmlElement node)
        {
            this.skin = s;

            label = new Label();
            label.AutoSize = false;
            label.Location = new System.Drawing.Point(int.Parse(node.Attributes["x"].Value), int.Parse(node.Attributes["y"].Value));
            label.Size = new System.Drawing.Size(int.Parse(node.Attributes["w"].Value), int.Parse(node.Attributes["h"].Value));
            label.Name = "label";
            label.TabIndex = 2;
            label.Text = "";
            // The colour attribute is parsed as an integer and its alpha is forced to 255, so for
            // example 0 gives opaque black.
            label.ForeColor = Color.FromArgb(255, Color.FromArgb(int.Parse(node.Attributes["color"].Value)));
            label.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));

            skin.Form.SuspendLayout();
            skin.Form.Controls.Add(label);
            
            skin.Form.ResumeLayout(false);
            SetLabelText = new SetLabelTextDelegate(SetLabelTextMethod);

            timer = new System.Threading.Timer(new TimerCallback(TimerCallback), label, 2000, 1000);
        }

        

        /// <summary>
        /// Runs on a thread-pool thread with the label passed as state; Invoke blocks until the UI
        /// thread has set the text.
        /// </summary>
        void TimerCallback(object label)
        {
            try
            {
                (label as Label).Invoke(this.SetLabelText, DateTime.Now.ToShortTimeString());
            }
            catch (InvalidOperationException)
            {
                //Интерфейс не создан
            }

        }

        public void SetLabelTextMethod(string text)
        {
            label.Text = text;
        }

    }
}

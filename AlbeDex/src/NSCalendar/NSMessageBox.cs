using System.Windows.Forms;

namespace NSCalendar
{
    /// <summary>
    /// MessageBox replacement: shows NSMessageBoxForm modally, its text and caption passed through
    /// the translator trans while that is set and enabled.
    /// </summary>
    public static class NSMessageBox
    {
        public static NSTranslator trans;

        public static DialogResult Show(string text)
        {
            return Show(text, "");
        }

        public static DialogResult Show(string text, string caption)
        {
            return Show(text, caption, MessageBoxButtons.OK);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            return Show(text, caption, buttons, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            if (trans != null && trans.Enabled)
            {
                text = trans.Translate(text);
                caption = trans.Translate(caption);
            }
            using (NSMessageBoxForm f = new NSMessageBoxForm())
            {
                f.Design(text, caption, buttons, icon, defaultButton);
                return f.ShowDialog();
            }
        }
    }
}

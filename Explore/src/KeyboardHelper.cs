using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// Application-wide message filter that reports key presses, with the modifier keys held at
    /// the time, to whoever listens on Key. It never consumes a message.
    /// </summary>
    public class KeyboardHelper : IMessageFilter
    {
        private const int WM_KEYDOWN = 0x100;
        private const int WM_SYSKEYDOWN = 0x104;

        public delegate void KeyHandler(int key, bool ctrl, bool alt, bool shift);

        public event KeyHandler Key;

        public bool PreFilterMessage(ref Message m)
        {
            if ((m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN) && Key != null)
            {
                Keys modifiers = Control.ModifierKeys;
                Key((int)m.WParam, (modifiers & Keys.Control) != 0, (modifiers & Keys.Alt) != 0, (modifiers & Keys.Shift) != 0);
            }
            return false;
        }
    }
}

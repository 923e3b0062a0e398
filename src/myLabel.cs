/*
 * A Label that reports itself transparent to mouse hit-testing.
 */
using System.Windows.Forms;

namespace DorroTro
{
    // Creation of a transparent label
    public class myLabel : System.Windows.Forms.Label
    {
        private const int HTTRANSPARENT = -1;
        private const int WM_NCHITTEST = 0x0084;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_NCHITTEST) // https://msdn.microsoft.com/en-us/library/windows/desktop/ms645618(v=vs.85).aspx
            {
                // This tells Windows to send the mouse input to the window beneath the label.
                m.Result = (System.IntPtr)HTTRANSPARENT;
            }
            else
            {
                base.WndProc(ref m);
            }
        }
    }
}

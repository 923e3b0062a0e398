using System.Drawing;
using System.Windows.Forms;

namespace DorroTro
{
	// The game's Flash control, which lets the hit tests of the Game's drag area through to the Game
	public class myAxShockwaveFlash : AxShockwaveFlashObjects.AxShockwaveFlash
	{
		private const int HTTRANSPARENT = -1;
		private const int WM_NCHITTEST = 0x0084;

		protected override void WndProc(ref Message m)
		{
			Game game = this.Parent as Game;
			if (m.Msg == WM_NCHITTEST && game != null && game.dragEnabled)
			{
				// LParam holds the point in screen coordinates, x in the low word and y in the high
				int lParam = unchecked((int)m.LParam.ToInt64());
				Point p = this.PointToClient(new Point((short)lParam, (short)(lParam >> 16)));
				if (new Rectangle(game.dragX, game.dragY, game.dragW, game.dragH).Contains(p))
				{
					m.Result = (System.IntPtr)HTTRANSPARENT;
					return;
				}
			}
			base.WndProc(ref m);
		}
	}
}

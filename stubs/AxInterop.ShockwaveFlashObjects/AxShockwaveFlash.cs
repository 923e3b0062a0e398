// Stand-in for Flash Player's ActiveX interop (AxInterop.ShockwaveFlashObjects); it plays no Flash.
// Its movie is a text file of FSCommands, one "command args" a line, raised every 500 ms while it
// plays; a missing file is a movie that sends nothing. It paints the movie's path and FlashVars.
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace AxShockwaveFlashObjects
{
	public delegate void _IShockwaveFlashEvents_FSCommandEventHandler(object sender, _IShockwaveFlashEvents_FSCommandEvent e);

	public class _IShockwaveFlashEvents_FSCommandEvent
	{
		public string command;
		public string args;

		public _IShockwaveFlashEvents_FSCommandEvent(string command, string args)
		{
			this.command = command;
			this.args = args;
		}
	}

	public class AxShockwaveFlash : Control, ISupportInitialize
	{
		private Timer timer = new Timer();
		private string movie = "";
		private string[] lines = new string[0];
		private int next = 0;

		public event _IShockwaveFlashEvents_FSCommandEventHandler FSCommand;
		public AxHost.State OcxState { get; set; }
		public string FlashVars { get; set; }

		public AxShockwaveFlash()
		{
			this.timer.Interval = 500;
			this.timer.Tick += new EventHandler(this.timer_Tick);
		}

		public void BeginInit() { }
		public void EndInit() { }

		public void LoadMovie(int layer, string url)
		{
			this.movie = url;
			this.lines = File.Exists(url) ? File.ReadAllLines(url) : new string[0];
			this.next = 0;
			this.Invalidate();
		}

		public void Play() { this.timer.Start(); }
		public void Stop() { this.timer.Stop(); }

		private void timer_Tick(object sender, EventArgs e)
		{
			if (this.next >= this.lines.Length)
			{
				this.timer.Stop();
				return;
			}
			string[] parts = this.lines[this.next++].Split(new char[] { ' ' }, 2);
			if (this.FSCommand != null)
			{
				this.FSCommand(this, new _IShockwaveFlashEvents_FSCommandEvent(parts[0], parts.Length > 1 ? parts[1] : ""));
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			TextRenderer.DrawText(e.Graphics, this.movie + "\n" + this.FlashVars, this.Font, this.ClientRectangle, this.ForeColor, TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.timer.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}

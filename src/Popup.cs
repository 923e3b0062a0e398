/*
 * A fixed dialog with a title, a message and an OK button that closes it. When built with
 * exitOnClose true, its FormClosed handler ends the whole application however the dialog is
 * closed, whether by OK, by Enter or by the close box.
 */
using System;
using System.Windows.Forms;

namespace DorroTro
{
	public class Popup : System.Windows.Forms.Form
	{
		private bool exitOnClose;

		//constructor
		public Popup(string title, string message, bool exitOnClose)
		{
			this.exitOnClose = exitOnClose;
			Label text = new Label();
			text.Location = new System.Drawing.Point(12, 12);
			text.Size = new System.Drawing.Size(296, 60);
			text.Text = message;
			Button ok = new Button();
			ok.Location = new System.Drawing.Point(233, 78);
			ok.Text = "OK";
			ok.Click += new System.EventHandler(this.ok_Click);

			// As AcceptButton, OK is also pressed by the Enter key.
			this.AcceptButton = ok;
			this.ClientSize = new System.Drawing.Size(320, 112);
			this.Controls.Add(text);
			this.Controls.Add(ok);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = title;
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Popup_FormClosed);
		}

		private void ok_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void Popup_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			// the game may be hidden behind this popup, so closing it ends the program
			if (this.exitOnClose)
			{
				// Application.Exit closes every open form, so a hidden game window goes too.
				Application.Exit();
			}
		}
	}
}

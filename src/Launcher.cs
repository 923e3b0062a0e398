/*
 * Shows a small fixed "Loading..." window and, in its constructor, reads four saved strings from
 * the current user's registry key. When the window is first shown, it passes those strings, the
 * program folder, an application-data folder and the version to a new Game, which also gets this
 * Launcher, and then hides itself. saveOpts writes two of the strings back under the same key for
 * the constructor to read at the next start.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DorroTro
{
	public class Launcher : System.Windows.Forms.Form
	{
		// the settings that the game stores, kept for the next start
		private const string settingsKey = @"Software\DorroTro";
		private myLabel status;
		private string opts = "";
		private string opts2 = "";
		private string trr = "";
		public string flashInstaller = "";

		//constructor
		public Launcher()
		{
			this.status = new DorroTro.myLabel();
			this.status.Dock = System.Windows.Forms.DockStyle.Fill;
			this.status.Text = "Loading...";
			this.status.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.ClientSize = new System.Drawing.Size(240, 80);
			this.Controls.Add(this.status);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "DorroTro";
			this.Shown += new System.EventHandler(this.Launcher_Shown);

			// CreateSubKey opens the key or creates it, so on a first start every GetValue falls
			// back to "".
			RegistryKey key = Registry.CurrentUser.CreateSubKey(settingsKey);
			this.opts = (string)key.GetValue("opts", "");
			this.opts2 = (string)key.GetValue("opts2", "");
			this.trr = (string)key.GetValue("trr", "");
			this.flashInstaller = (string)key.GetValue("flashInstaller", "");
			key.Close();
		}

		private void Launcher_Shown(object sender, System.EventArgs e)
		{
			// the movie RSCX0S1.rsc lies beside the program
			Version v = typeof(Launcher).Assembly.GetName().Version;
			string fDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DorroTro");
			Game game = new Game(this, Application.StartupPath, fDataPath, v.Major + "." + v.Minor, v.Build.ToString(), this.trr, this.opts, this.opts2);
			this.Hide();
			game.Show();
		}

		/// <summary>
		/// Only opts and opts2 are written, and this instance's fields keep their old values, so
		/// new options take effect at the next start.
		/// </summary>
		public void saveOpts(string opts, string opts2)
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(settingsKey);
			key.SetValue("opts", opts);
			key.SetValue("opts2", opts2);
			key.Close();
		}
	}
}

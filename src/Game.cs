/*
 * Hosts a Flash movie in a borderless, fixed-size window that is scaled down to fit the screen's
 * working area or scaled up for a high DPI display. The constructor sizes the form, builds
 * FlashVars from the version data, the physical addresses of adapters that are up and two stored
 * option strings, then loads and plays the movie and starts a five-second timer. Any FSCommand
 * from the movie stops that timer; if none arrives in time, the tick handler reports that Flash
 * Player is required. Through FSCommands the movie can quit or minimize the window, set drag
 * positions and send new option strings, which the launcher saves.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;
using System.Net.NetworkInformation;

namespace DorroTro
{
	public class Game : System.Windows.Forms.Form
	{
		private myAxShockwaveFlash axFlash;
		private System.Windows.Forms.Timer flashCheck;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private Launcher launcher;
		const int WM_NCHITTEST = 0x84;
		const int HTCLIENT = 0x1;
		const int HTCAPTION = 0x2;
		const int WS_MINIMIZEBOX = 0x20000;
		const int CS_DBLCLKS = 0x8;

		/// <summary>
		/// The FSCommand handler sets dragEnabled, dragX and dragY; the X positions are multiplied
		/// by scaleFactor so they match the scaled movie.
		/// </summary>
		public bool dragEnabled = false;
		public int dragX = 0;
		public int dragY = 0;
		public int dragW = 277;
		public int dragH = 55;
		/// <summary>
		/// Ratio applied to the 1026x770 base size. It stays 1.0 when the working area is at least
		/// 770 pixels tall and the DPI is 96 or lower.
		/// </summary>
		public double scaleFactor = 1.0;
		
		/// <summary>
		/// base.WndProc runs first so the real hit-test result is known. Only a client-area result
		/// is turned into caption, which lets a press in the client area drag the borderless
		/// window.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			// let the client area act as the caption so the window can be dragged
			switch (m.Msg)
			{
				case WM_NCHITTEST:
					base.WndProc(ref m);
					if ((int)m.Result == HTCLIENT)
					{
						m.Result = (IntPtr)HTCAPTION;
					}
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		/// <summary>
		/// A borderless form gets no minimize box by default, so this style is added back;
		/// CS_DBLCLKS lets the window class receive double-click messages.
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				// enable the minimize box and double clicks on the borderless window
				CreateParams cp = base.CreateParams;
				
				cp.Style |= WS_MINIMIZEBOX;
				cp.ClassStyle |= CS_DBLCLKS;

				return cp;
			}
		}
		
		private string basePath = "";
		private string opts = "";
		private string opts2 = "";
		
		//constructor
		public Game(Launcher launcherInstance, string resPath, string fDataPath, string version, string build, string trr, string opt1, string opt2)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// scale for high and/or low dpi environments
			int formWidth = 1026;
			int formHeight = 770;
			Rectangle screenSize = Screen.FromControl(this).WorkingArea;
			int maxHeight = screenSize.Height;
			// Example: with a working area 720 pixels tall, scaleFactor is 720/770 ≈ 0.935, so the
			// width becomes floor(1026*0.935) = 959 and the height becomes 720.
			if(maxHeight < formHeight)
			{
				this.scaleFactor = (double)maxHeight/formHeight;
				formWidth = (int)Math.Floor(formWidth*this.scaleFactor);
				formHeight = maxHeight;
			}
			else
			{
				// explicitly check default dpi in case font sizes on the form are too small
				float dpiVal = 96;
				Graphics g = CreateGraphics();
				try
				{
					dpiVal = g.DpiY;
				}
				finally
				{
					g.Dispose();
				}
				// Example: at 120 DPI with a 1040-pixel working area, dpiFactor is 1.25 and
				// fitFactor is about 1.35. The smaller value, 1.25, is used, giving a 1282x962
				// form.
				if(dpiVal > 96)
				{
					// scale form up by the dpi factor as far as the form fits on screen
					double fitFactor = (double)maxHeight/formHeight;
					double dpiFactor = dpiVal/96.0;
					if(fitFactor >= dpiFactor)
					{
						this.scaleFactor = dpiFactor;
					}
					else
					{
						this.scaleFactor = fitFactor;
					}
					formWidth = (int)Math.Floor(formWidth*this.scaleFactor);
					formHeight = (int)Math.Floor(formHeight*this.scaleFactor);
				}
			}

			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Game));
			this.axFlash = new DorroTro.myAxShockwaveFlash();
			((System.ComponentModel.ISupportInitialize)(this.axFlash)).BeginInit();
			this.SuspendLayout();
			// 
			// axFlash
			// 
			this.axFlash.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.axFlash.Enabled = true;
			this.axFlash.Location = new System.Drawing.Point(0, 0);
			this.axFlash.Name = "axFlash";
			this.axFlash.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axFlash.OcxState")));
			this.axFlash.Size = new System.Drawing.Size(formWidth, formHeight);
			this.axFlash.TabIndex = 0;
			this.axFlash.FSCommand += new AxShockwaveFlashObjects._IShockwaveFlashEvents_FSCommandEventHandler(this.axFlash_FSCommand);

			//
			// Game
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			// Setting the minimum and maximum to the same size as ClientSize keeps the window at
			// that one size.
			this.MaximumSize = new System.Drawing.Size(formWidth, formHeight);
			this.MinimumSize = new System.Drawing.Size(formWidth, formHeight);
			this.ClientSize = new System.Drawing.Size(formWidth, formHeight);
			this.Controls.Add(this.axFlash);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "Game";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "DorroTro";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Game_FormClosed);
			((System.ComponentModel.ISupportInitialize)(this.axFlash)).EndInit();
			this.ResumeLayout(false);
			CenterToScreen();

			this.launcher = launcherInstance;
			this.basePath = resPath;
			this.opts = opt1;
			this.opts2 = opt2;

			// Builds a bracketed list of quoted addresses, for example ["A1B2C3D4E5F6","..."].
			// Adapters that are down, or whose address is empty or equal to the listed value, are
			// skipped. The list is escaped before it goes into FlashVars.
			String macs = "[";
			foreach(NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
			{
				if(nic.OperationalStatus == OperationalStatus.Up)
				{
					String address = nic.GetPhysicalAddress().ToString();
					if(address != "" && address != "00000000000000E0")
					{
						if(macs != "[")
						{
							macs += ",";
						}
						macs += "\"" + address + "\"";
					}
				}
			}
			macs += "]";
			macs = Uri.EscapeUriString(macs);

			this.axFlash.FlashVars = "client_version=" + version + "&client_build=" + build + "&xmc=" + macs +
				"&fdatapath=" + fDataPath + "&trr=" + trr + this.getOpts();
			// The movie is loaded into level 0 from the resource folder and then started.
			this.axFlash.LoadMovie(0, resPath + @"\RSCX0S1.rsc");
			this.axFlash.Play();
			// If the movie sends no FSCommand within the 5000 ms interval, flashCheck_Tick treats
			// Flash as missing.
			this.flashCheck.Enabled = true;
		}

		// build the options parameter
		private String getOpts()
		{
			String[] optValues = this.opts == "" ? new String[0] : this.opts.Split(',');
			// opts2 is not checked for emptiness, because splitting "" gives a single empty entry,
			// so mi_user is still "".
			String[] opt2Values = this.opts2.Split(',');
			// Options are read by position. Missing ig_/go_ entries default to "1" and missing mi_
			// entries to "". An empty string holds no entries, so every ig_/go_ entry gets "1".
			return "&ig_titantron=" + (optValues.Length > 0 ? optValues[0] : "1") +
				"&ig_xmusic=" + (optValues.Length > 1 ? optValues[1] : "1") +
				"&ig_popups=" + (optValues.Length > 2 ? optValues[2] : "1") +
				"&ig_dclick=" + (optValues.Length > 3 ? optValues[3] : "1") +
				"&ig_cdialogs=" + (optValues.Length > 4 ? optValues[4] : "1") +
				"&ig_seffects=" + (optValues.Length > 5 ? optValues[5] : "1") +
				"&go_seffects=" + (optValues.Length > 6 ? optValues[6] : "1") +
				"&go_xmusic=" + (optValues.Length > 7 ? optValues[7] : "1") +
				"&go_dclick=" + (optValues.Length > 8 ? optValues[8] : "1") +
				"&go_tmode=" + (optValues.Length > 9 ? optValues[9] : "1") +
				"&go_svids=" + (optValues.Length > 10 ? optValues[10] : "1") +
				"&mi_user=" + (opt2Values.Length > 0 ? opt2Values[0] : "") +
				"&mi_pass=" + (opt2Values.Length > 1 ? opt2Values[1] : "") +
				"&mi_dgame=" + (opt2Values.Length > 2 ? opt2Values[2] : "") +
				"&mi_dtrade=" + (opt2Values.Length > 3 ? opt2Values[3] : "");
		}
		
		/// <summary>
		/// Both strings are always saved together, so either an "opts" or an "opts2" command stores
		/// the full pair.
		/// </summary>
		private void saveOpts()
		{
			this.launcher.saveOpts(this.opts, this.opts2);
		}

		private void axFlash_FSCommand(object sender, AxShockwaveFlashObjects._IShockwaveFlashEvents_FSCommandEvent e)
		{
			// Any command from the movie, known or not, proves the player is running, so the check
			// timer is stopped before the switch. Commands and arguments that are not matched fall
			// through with no effect.
			flashCheck.Enabled = false;
			switch(e.command)
			{
				case "cmds":
					switch(e.args)
					{
						case "quit":
							Application.Exit();
							break;
						case "minimize":
							this.WindowState = FormWindowState.Minimized;
							break;
					}
					break;
				case "drag":
					switch(e.args)
					{
						case "hide":
							this.dragEnabled = false;
							break;
						case "center":
							// Example: with scaleFactor 1.25, "center" gives dragX = floor(607.5)
							// = 607 and "right" gives floor(932.5) = 932.
							this.dragX = (int)Math.Floor(486*this.scaleFactor);
							this.dragY = 0;
							this.dragEnabled = true;
							break;
						case "right":
							this.dragX = (int)Math.Floor(746*this.scaleFactor);
							this.dragY = 0;
							this.dragEnabled = true;
							break;
					}
					break;
				case "opts":
					// The raw comma-separated string replaces the stored value, and the stored
					// pair is then saved right away.
					this.opts = e.args;
					this.saveOpts();
					break;
				case "opts2":
					this.opts2 = e.args;
					this.saveOpts();
					break;
			}
		}

		/// <summary>
		/// Closing this window ends the application instead of only this form.
		/// </summary>
		private void Game_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			Application.Exit();
		}

		private void flashCheck_Tick(object sender, System.EventArgs e)
		{
			// The timer disables itself first, so the popup is shown only once.
			flashCheck.Enabled = false;
			
			Popup pop = new Popup("Flash Player required", "This application requires Flash Player version 11 or higher installed. Please install it and relaunch", true);
			pop.Show();
			this.Hide();
			this.axFlash.Stop();
			// The installer is started only if the launcher holds a non-empty path.
			if(this.launcher.flashInstaller != "") { Process.Start(this.launcher.flashInstaller); }
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					// components owns the flashCheck timer, so disposing it also releases the
					// timer.
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Creates the check timer inside the components container. The 284x262 size and the other
		/// form settings made here are replaced later by the constructor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Game));
			this.flashCheck = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// flashCheck
			// 
			this.flashCheck.Interval = 5000;
			this.flashCheck.Tick += new System.EventHandler(this.flashCheck_Tick);

			//
			// Game
			//
			this.ClientSize = new System.Drawing.Size(284, 262);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Game";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}
	}
}

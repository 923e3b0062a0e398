/*
 * Drives Launcher, Game, Popup and the program's entry point on a real message loop, with each
 * test getting its own temporary folder and an empty settings key. Movies are text files of
 * FSCommand lines, raised one every 500 ms, so the tests pump messages until an effect appears or
 * a deadline passes. Hit tests are checked by sending a WM_NCHITTEST message straight to a
 * control's WndProc.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AxShockwaveFlashObjects;
using DorroTro;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs under Xvfb with a window manager and MONO_IOMAP=all (see README.md); settings are cleared before each test.
public class GameTests : IDisposable
{
	private const string settingsKey = @"Software\DorroTro";
	/// <summary>
	/// xUnit builds a new instance for each test, so each test writes into a folder of its own.
	/// </summary>
	private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

	public GameTests()
	{
		// With false, a missing key raises no error.
		Registry.CurrentUser.DeleteSubKeyTree(settingsKey, false);
	}

	public void Dispose()
	{
		// Closes forms a test left open, so the next test's OpenForm finds none of them.
		Application.Exit();
		Directory.Delete(dir, true);
	}

	/// <summary>
	/// DoEvents every 20 ms lets timers and Shown handlers run on this thread. The final check
	/// counts a condition that turned true on the last pass, and a false result proves nothing
	/// happened within ms.
	/// </summary>
	private static bool PumpUntil(Func<bool> condition, int ms)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!condition() && watch.ElapsedMilliseconds < ms)
		{
			Application.DoEvents();
			System.Threading.Thread.Sleep(20);
		}
		return condition();
	}

	private static T OpenForm<T>() where T : Form
	{
		return Application.OpenForms.OfType<T>().FirstOrDefault();
	}

	// Shows a Launcher as Program does and returns the Game it starts.
	private static Game Start()
	{
		Launcher launcher = new Launcher();
		launcher.Show();
		// Launcher builds the Game in its Shown handler and then hides itself, so the test waits
		// for both.
		Assert.True(PumpUntil(() => OpenForm<Game>() != null && !launcher.Visible, 5000));
		return OpenForm<Game>();
	}

	// Starts a Game on a movie of the given FSCommands, joined to a Launcher as Launcher joins it.
	private Game Play(params string[] movie)
	{
		File.WriteAllLines(Path.Combine(dir, "RSCX0S1.rsc"), movie);
		// The program and data folders are both dir, so the Game loads the movie written there.
		// The empty strings match a first start.
		Game game = new Game(new Launcher(), dir, dir, "1.0", "0", "", "", "");
		game.Show();
		return game;
	}

	private static string FlashVars(Game game)
	{
		return game.Controls.OfType<AxShockwaveFlash>().Single().FlashVars;
	}

	private static int HitTest(Control control, Point client)
	{
		Point p = control.PointToScreen(client);
		// The screen point is packed with y in the high word and x in the low word; x is masked so
		// a negative x cannot spill into y. For example, (300, 200) gives 13107500.
		object[] args = { Message.Create(control.Handle, 0x84, IntPtr.Zero, (IntPtr)((p.Y << 16) | (p.X & 0xFFFF))) };
		// WndProc is protected, so it is called by reflection, and the ref Message comes back in
		// args[0].
		typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, args);
		return (int)((Message)args[0]).Result;
	}

	private static string Setting(string name)
	{
		using (RegistryKey key = Registry.CurrentUser.CreateSubKey(settingsKey))
		{
			return (string)key.GetValue(name, "");
		}
	}

	[Fact]
	public void ProgramWritesOnlyMissingInteropLibrariesDeletesTheOldExeAndRunsTheGame()
	{
		string built = AppDomain.CurrentDomain.BaseDirectory;
		// The copy runs from dir, so it writes its libraries there instead of into the build
		// output.
		File.Copy(Path.Combine(built, "DorroTro.exe"), Path.Combine(dir, "DorroTro.exe"));
		File.WriteAllText(Path.Combine(dir, "DorroTro.exe.old"), "");
		// The existing library, holding "kept", must survive, while the missing AxInterop library
		// must appear with the built bytes.
		File.WriteAllText(Path.Combine(dir, "Interop.ShockwaveFlashObjects.dll"), "kept");
		// The stored opts2 value "ran" proves the game ran, and "cmds quit" lets the process end
		// on its own.
		File.WriteAllLines(Path.Combine(dir, "RSCX0S1.rsc"), new[] { "opts2 ran", "cmds quit" });

		Process program = Process.Start(new ProcessStartInfo("mono", "DorroTro.exe") { WorkingDirectory = dir, UseShellExecute = false });
		Assert.True(program.WaitForExit(30000));
		Assert.Equal(File.ReadAllBytes(Path.Combine(built, "AxInterop.ShockwaveFlashObjects.dll")), File.ReadAllBytes(Path.Combine(dir, "AxInterop.ShockwaveFlashObjects.dll")));
		Assert.Equal("kept", File.ReadAllText(Path.Combine(dir, "Interop.ShockwaveFlashObjects.dll")));
		Assert.False(File.Exists(Path.Combine(dir, "DorroTro.exe.old")));
		Assert.Equal("ran", Setting("opts2"));
	}

	[Fact]
	public void ProgramThatCannotWriteTheInteropLibrariesSaysWhy()
	{
		// A folder in the library's place can't be written, as a read-only folder can't (root writes through read-only rights).
		Directory.CreateDirectory(Path.Combine(dir, "AxInterop.ShockwaveFlashObjects.dll"));
		string shown = null, current = Environment.CurrentDirectory;
		// The entry point is run with dir as the current folder, which is restored afterwards.
		Environment.CurrentDirectory = dir;
		// Main runs on a thread of its own, whose message loop holds no quit left by other tests.
		System.Threading.Thread main = new System.Threading.Thread(() =>
		{
			// This timer ticks on the new thread's message loop once Main starts it. It records
			// the first Popup's title and closes it so that Main can return.
			Timer watch = new Timer { Interval = 100, Enabled = true };
			watch.Tick += (sender, e) => { Popup popup = OpenForm<Popup>(); if (popup != null) { watch.Stop(); shown = popup.Text; popup.Close(); } };
			typeof(Launcher).Assembly.EntryPoint.Invoke(null, null);
		});
		main.Start();
		Assert.True(main.Join(10000));
		Environment.CurrentDirectory = current;
		Assert.Equal("Unable to start", shown);
	}

	[Fact]
	public void MovieCommandsReachTheGameAndTheNextStartPassesTheStoredOptions()
	{
		// opts2 comes last, so waiting for it means all four commands have run.
		Game game = Play("drag right", "cmds minimize", "opts 0,1,0", "opts2 me,pw");
		Assert.True(PumpUntil(() => Setting("opts2") == "me,pw", 5000));
		Assert.True(game.dragEnabled);
		// "drag right" puts the area's left edge at 746 scaled and floored.
		Assert.Equal((int)Math.Floor(746 * game.scaleFactor), game.dragX);
		Assert.Equal(FormWindowState.Minimized, game.WindowState);
		Assert.Equal("0,1,0", Setting("opts"));
		// Since the movie sent commands, no popup may appear within 5 s.
		Assert.False(PumpUntil(() => OpenForm<Popup>() != null, 5000));

		Application.Exit();
		string flashVars = FlashVars(Start());
		// "0,1,0" sets titantron, xmusic and popups in that order, and dclick keeps its default of
		// 1.
		Assert.Contains("&ig_titantron=0&ig_xmusic=1&ig_popups=0&ig_dclick=1&", flashVars);
		Assert.Contains("&mi_user=me&mi_pass=pw&mi_dgame=&mi_dtrade=", flashVars);
	}

	[Fact]
	public void FirstStartShowsTheCentredGameWithDefaultOptionsAndClosingItEndsTheProgram()
	{
		Game game = Start();
		Assert.Equal(new Size(1026, 770), game.MaximumSize);
		Assert.Equal(FormBorderStyle.None, game.FormBorderStyle);
		Rectangle screen = Screen.FromControl(game).WorkingArea;
		// A tolerance of ±1 allows for rounding when the window is centred.
		Assert.InRange(game.Left - (screen.Width - game.Width) / 2, -1, 1);
		Assert.InRange(game.Top - (screen.Height - game.Height) / 2, -1, 1);
		Assert.Contains("client_version=1.0&client_build=0&", FlashVars(game));
		Assert.Contains("&trr=&ig_titantron=1&ig_xmusic=1&ig_popups=1&ig_dclick=1&ig_cdialogs=1&ig_seffects=1&go_seffects=1&go_xmusic=1&go_dclick=1&go_tmode=1&go_svids=1&mi_user=&", FlashVars(game));

		game.Close();
		Assert.Empty(Application.OpenForms);
	}

	[Fact]
	public void MovieThatSendsNothingForFiveSecondsShowsFlashPlayerRequiredAndClosingItEndsTheProgram()
	{
		string installer = Path.Combine(dir, "install.sh");
		// The script touches "$0.ran", so the test can see that it ran.
		File.WriteAllText(installer, "#!/bin/sh\ntouch \"$0.ran\"\n");
		Process.Start("chmod", "+x " + installer).WaitForExit();
		Registry.CurrentUser.CreateSubKey(settingsKey).SetValue("flashInstaller", installer);
		Game game = Play();
		// The popup must not appear by 4.5 s but must appear by 7.5 s, which brackets the
		// five-second wait.
		Assert.False(PumpUntil(() => OpenForm<Popup>() != null, 4500));
		Assert.True(PumpUntil(() => OpenForm<Popup>() != null, 3000));
		Assert.Equal("Flash Player required", OpenForm<Popup>().Text);
		Assert.False(game.Visible);
		Assert.True(PumpUntil(() => File.Exists(installer + ".ran"), 5000));

		OpenForm<Popup>().Close();
		Assert.Empty(Application.OpenForms);
	}

	[Fact]
	public void DragAreaPassesHitTestsThroughUntilHidden()
	{
		Game game = Play("drag center", "drag hide");
		Control flash = game.Controls[0];
		Assert.True(PumpUntil(() => game.dragEnabled, 3000));
		// These points lie 5 px either side of the drag area's left and lower edges; only the
		// inner point returns HTTRANSPARENT (-1).
		Assert.Equal(-1, HitTest(flash, new Point(game.dragX + 5, game.dragH - 5)));
		Assert.NotEqual(-1, HitTest(flash, new Point(game.dragX - 5, 5)));
		Assert.NotEqual(-1, HitTest(flash, new Point(game.dragX + 5, game.dragH + 5)));
		// After "drag hide", the same inner point is handled normally.
		Assert.True(PumpUntil(() => !game.dragEnabled, 3000));
		Assert.NotEqual(-1, HitTest(flash, new Point(game.dragX + 5, 5)));
	}

	[Fact]
	public void SDFileGivesOnlyANonEmptyPathALeadingBackslash()
	{
		// A non-empty path gains a leading backslash, while an empty one stays empty.
		Assert.Equal(@"\a\b", new SDFile("f", "rsc", @"a\b", false, "").Path);
		Assert.Equal("", new SDFile("f", "rsc", "", false, "").Path);
	}

	[Fact]
	public void myLabelPassesMouseInputThrough()
	{
		// Reading Handle inside HitTest creates the label's window, so the label needs no parent.
		Assert.Equal(-1, HitTest(new myLabel(), new Point(1, 1)));
	}
}

/*
 * Starts the tray program with Running and checks each job through the drive state file, the tray
 * menu, icon and tooltip, and the balloons shown. Start-up switches, the machine value and the
 * registry power-management flag decide whether anything runs at all. Menu item 1 ejects, item 2
 * toggles power, item 5 must lead to StartLumiere being reported, and the state watch picks up
 * power changes made outside the program. Each balloon check first records UOPT.clew so that
 * NextBalloon waits for a newer balloon, not the one already showing.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Sony.PELVOVAN.Utility.OPS.Tests
{
	/// <summary>The jobs of the tray program, run from Main with the host stand-ins.</summary>
	public class ProgramTests
	{
		/// <summary>
		/// Turns the confirmation off so menu item 2 acts at once.
		/// </summary>
		static void NoPrompt()
		{
			Setting.SaveClewSetting();
		}

		[Fact]
		public void StartPowersACutDriveAndOpensAutoPowerOffWithOff()
		{
			using (Running uopt = new Running("/OFF", "power=0"))
			{
				Assert.Equal(1, Drive.Get("power"));
				Assert.True(uopt.Shows(true));
				Assert.True(uopt.State.isUOPTopen);
				// The tag is read again once the power is on, so the 30 s wait starts.
				Assert.True(Ui.WaitUntil(() => uopt.Timer("timerUOPT").Enabled, 15000));
			}
		}

		[Fact]
		public void MainStartsNothingForABadSwitchAnotherMachineOrPowerManagementOff()
		{
			using (new SavedKey(Ui.SettingKey))
			{
				// Each start must end within 5 s without powering the drive or leaving a UOPT
				// form: no switch, an unknown switch, machine=2, and SPMEnable=0.
				var starts = new[]
				{
					new { Args = new string[0], Drive = "machine=1", SPMEnable = 1 },
					new { Args = new[] { "/X" }, Drive = "machine=1", SPMEnable = 1 },
					new { Args = new[] { "/OFF" }, Drive = "machine=2", SPMEnable = 1 },
					new { Args = new[] { "/OFF" }, Drive = "machine=1", SPMEnable = 0 },
				};
				foreach (var start in starts)
				{
					Drive.Reset("power=0", start.Drive);
					using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Ui.SettingKey))
						key.SetValue("SPMEnable", start.SPMEnable);
					// Collected before each start so the mutex of the previous start is gone.
					GC.Collect();
					GC.WaitForPendingFinalizers();
					Thread main = new Thread(() => Running.Main(start.Args));
					main.Start();
					string what = string.Join(" ", start.Args) + " " + start.Drive + " SPMEnable=" + start.SPMEnable;
					Assert.True(main.Join(5000), what);
					Assert.Equal(0, Drive.Get("power"));
					Assert.Empty(Application.OpenForms.OfType<UOPT>());
				}
			}
		}

		[Fact]
		public void EjectOpensTheTray()
		{
			using (Running uopt = new Running("/ON"))
			{
				uopt.Click(1);
				Assert.True(Ui.WaitUntil(() => Drive.Get("tray") == 1));
			}
		}

		[Fact]
		public void PowerOffAsksFirstThenCutsThePower()
		{
			using (Running uopt = new Running("/ON"))
			{
				BalloonClew before = UOPT.clew;
				// No NoPrompt here, so the click opens the prompt and the power stays on until OK.
				uopt.Click(2);
				CutOffPowerClew prompt = Ui.OpenForm<CutOffPowerClew>();
				Assert.NotNull(prompt);
				Assert.Equal(1, Drive.Get("power"));
				Ui.Run(prompt, () =>
				{
					// Ticking this stores that the prompt is not wanted again, which
					// ReadClewSetting reports as false below.
					Ui.Field<CheckBox>(prompt, "checkBoxNextClew").Checked = true;
					Ui.Field<Button>(prompt, "buttonOK").PerformClick();
				});

				Assert.Equal(StringTable.CLEW_CUTOFF, Running.NextBalloon(before));
				Assert.Equal(0, Drive.Get("power"));
				Assert.True(uopt.Shows(false));
				Assert.False(Setting.ReadClewSetting());
			}
		}

		[Fact]
		public void PowerOffKeepsThePowerOfADriveInUse()
		{
			// busy=1 marks the drive as in use, so the cut is refused with the CLEW_CDPLAYING
			// notice.
			using (Running uopt = new Running("/ON", "busy=1"))
			{
				NoPrompt();
				BalloonClew before = UOPT.clew;
				uopt.Click(2);

				Assert.Equal(StringTable.CLEW_CDPLAYING, Running.NextBalloon(before));
				Assert.Equal(1, Drive.Get("power"));
				Assert.True(uopt.Shows(true));
			}
		}

		[Fact]
		public void PowerOnRestoresThePowerAndClosesAutoPowerOff()
		{
			using (Running uopt = new Running("/OFF"))
			{
				NoPrompt();
				BalloonClew before = UOPT.clew;
				uopt.Click(2);
				Assert.Equal(StringTable.CLEW_CUTOFF, Running.NextBalloon(before));
				Assert.Equal(0, Drive.Get("power"));
				Assert.True(Running.BalloonGone());
				before = UOPT.clew;

				// A second click of item 2 powers the drive back on and also closes auto power
				// off.
				uopt.Click(2);
				Assert.Equal(StringTable.CLEW_PUTON, Running.NextBalloon(before));
				Assert.Equal(1, Drive.Get("power"));
				Assert.True(uopt.Shows(true));
				Assert.False(uopt.State.isUOPTopen);
			}
		}

		/// <summary>
		/// libc descriptor calls that point this process's stderr, descriptor 2, at a temp file
		/// while item 5 runs.
		/// </summary>
		[DllImport("libc")] static extern int dup(int fd);
		[DllImport("libc")] static extern int dup2(int fd, int fd2);
		[DllImport("libc")] static extern int open(string path, int flags, int mode);
		[DllImport("libc")] static extern int close(int fd);

		[Fact]
		public void SettingsPowerStartsThePowerSettingsProgram()
		{
			string log = Path.GetTempFileName();
			using (Running uopt = new Running("/ON"))
			{
				// A copy of the real stderr is kept for restoring. Text written to descriptor 2
				// during the click lands in the log.
				int stderr = dup(2);
				int file = open(log, 0x241 /* O_WRONLY | O_CREAT | O_TRUNC */, 0x1a4);
				dup2(file, 2);
				try
				{
					uopt.Click(5);
					// The result of this wait is ignored; the assertion after the program closes
					// decides.
					Ui.WaitUntil(() => File.ReadAllText(log).Contains("StartLumiere"));
				}
				finally
				{
					// stderr is put back before the copies are closed, so later output reaches the
					// real stream again.
					dup2(stderr, 2);
					close(file);
					close(stderr);
				}
			}
			Assert.Contains("StartLumiere called", File.ReadAllText(log));
			File.Delete(log);
		}

		[Fact]
		public void PowerCutAndRestoredFromOutsideIsShown()
		{
			using (Running uopt = new Running("/ON"))
			{
				BalloonClew before = UOPT.clew;
				Drive.Set("power", 0);
				// The state watch must notice a change made outside the program; 12 s leaves room
				// for its polling.
				Assert.Equal(StringTable.CLEW_CUTOFF, Running.NextBalloon(before, 12000));
				Assert.True(uopt.Shows(false));

				before = UOPT.clew;
				Drive.Set("power", 1);
				Assert.Equal(StringTable.CLEW_PUTON, Running.NextBalloon(before, 12000));
				Assert.True(uopt.Shows(true));
			}
		}

		[Fact]
		public void BalloonFadesInStaysAndFadesOutUnlessNoticesAreOff()
		{
			using (Running uopt = new Running("/ON"))
			{
				NoPrompt();
				// Four seconds at clarity 50: opacity must peak between 0.5 and 0.57, and the
				// balloon must be gone 3 to 8 s after showing.
				Setting.SaveNoticeSetting(4, 50);
				BalloonClew before = UOPT.clew;
				uopt.Click(2);
				Assert.NotNull(Running.NextBalloon(before));
				BalloonClew clew = UOPT.clew;
				DateTime shown = DateTime.Now;

				double peak = 0;
				// Polls every 50 ms, keeping the highest opacity seen, until the balloon is hidden
				// or disposed.
				Assert.True(Ui.WaitUntil(() => { peak = Math.Max(peak, clew.Opacity); return clew.IsDisposed || !clew.Visible; }, 12000));
				double seconds = (DateTime.Now - shown).TotalSeconds;
				Assert.InRange(peak, 0.5, 0.57);
				Assert.InRange(seconds, 3, 8);

				// With notices off, the next click still powers the drive on, but no balloon may
				// appear within 2 s.
				Setting.SaveBalloonSetting(false);
				before = UOPT.clew;
				uopt.Click(2);
				Assert.True(Ui.WaitUntil(() => Drive.Get("power") == 1));
				Assert.Null(Running.NextBalloon(before, 2000));
			}
		}

		[Fact]
		public void TrayIconShowsOnceTheDesktopIsUp()
		{
			using (Running uopt = new Running("/ON", "desktop=0"))
			{
				// The icon stays hidden while desktop is 0 and shows once it turns 1.
				Thread.Sleep(1500);
				Assert.False(uopt.Icon.Visible);
				Drive.Set("desktop", 1);
				Assert.True(Ui.WaitUntil(() => uopt.Icon.Visible));
			}
		}
	}
}

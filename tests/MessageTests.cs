/*
 * Starts the tray program through Running, pushes window messages into it with the uopt-send
 * process, and watches the drive state file, DriverState fields and timers for the result. A
 * second call of Main hands its switch to the running instance. An idle drive started with /OFF
 * loses power after about 30 s unless media is in. Session and power messages stop or restart the
 * wait and the watch timers. Checks poll with Ui.WaitUntil because the program acts on its own
 * thread.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

namespace Sony.PELVOVAN.Utility.OPS.Tests
{
	/// <summary>The jobs driven by messages into the running program, sent with stubs/lib/uopt-send.</summary>
	public class MessageTests
	{
		/// <summary>
		/// Runs uopt-send directly, without a shell, passing the message and wParam as two
		/// arguments; it waits for exit and fails on a non-zero exit code.
		/// </summary>
		static void Send(int message, int wParam)
		{
			using (Process send = Process.Start(new ProcessStartInfo("uopt-send", message + " " + wParam) { UseShellExecute = false }))
			{
				send.WaitForExit();
				Assert.Equal(0, send.ExitCode);
			}
		}

		static void CutByMenu(Running uopt)
		{
			// Turns off the confirmation prompt so the click cuts power at once instead of waiting
			// on a CutOffPowerClew.
			Setting.SaveClewSetting();
			uopt.Click(2);
			Assert.True(Ui.WaitUntil(() => Drive.Get("power") == 0));
			Assert.True(Running.BalloonGone());
		}

		[Fact]
		public void SecondStartHandsItsSwitchToTheRunningProgram()
		{
			using (Running uopt = new Running("/ON"))
			{
				CutByMenu(uopt);
				Running.Main("/OFF");
				// A second start with /OFF, while this instance runs, powers the drive and reopens
				// auto power off in the running program.
				Assert.True(Ui.WaitUntil(() => uopt.State.isUOPTopen && Drive.Get("power") == 1));
				Assert.True(Running.BalloonGone());

				Running.Main("/ON");
				Assert.True(Ui.WaitUntil(() => !uopt.State.isUOPTopen));

				CutByMenu(uopt);
				// /HaltAll ends the running program, and the drive cut just before is powered
				// again.
				Running.Main("/HaltAll");
				Assert.True(uopt.Ended(5000));
				Assert.Equal(1, Drive.Get("power"));
			}
		}

		[Fact]
		public void AutoPowerOffCutsAnIdleDriveAfterTheWait()
		{
			using (Running uopt = new Running("/OFF"))
			{
				DateTime start = DateTime.Now;
				BalloonClew before = UOPT.clew;
				Assert.True(Ui.WaitUntil(() => Drive.Get("power") == 0, 45000));
				// About 30 s of wait plus polling and start-up slack; under 29 s would mean the
				// wait was cut short.
				Assert.InRange((DateTime.Now - start).TotalSeconds, 29, 40);
				Assert.Equal(StringTable.CLEW_CUTOFF, Running.NextBalloon(before));
				Assert.True(uopt.Shows(false));
			}
		}

		[Fact]
		public void AutoPowerOffKeepsThePowerWithMediaIn()
		{
			using (Running uopt = new Running("/OFF", "media=1"))
			{
				// Longer than the 30 s wait, so a cut would already have happened.
				Thread.Sleep(35000);
				Assert.Equal(1, Drive.Get("power"));
				Assert.False(uopt.State.isPowerCutOff);
			}
		}

		[Fact]
		public void AutoPowerOffNeverStartsItsWaitWithTheTrayOpenOrWhenStartedWithOn()
		{
			foreach (var start in new[] { new[] { "/OFF", "tray=1" }, new[] { "/ON", "tray=0" } })
			{
				using (Running uopt = new Running(start[0], start[1]))
				{
					Assert.False(Ui.WaitUntil(() => uopt.Timer("timerUOPT").Enabled, 3000), string.Join(" ", start));
					Assert.Equal(1, Drive.Get("power"));
				}
			}
		}

		[Fact]
		public void MediaArrivalAndRemovalAreReadAgain()
		{
			using (Running uopt = new Running("/ON", "tray=1"))
			{
				Assert.True(uopt.State.isNoMedia);
				Drive.Set("media", 1);
				// The file changes before each message, so the drive read that the message prompts
				// already sees the new media flag.
				Send(537, 32768);
				Assert.True(Ui.WaitUntil(() => !uopt.State.isNoMedia));

				Drive.Set("media", 0);
				Send(537, 32772);
				Assert.True(Ui.WaitUntil(() => uopt.State.isNoMedia));
			}
		}

		[Fact]
		public void SessionChangesStopTheWaitAndReadTheMediaAgain()
		{
			using (Running uopt = new Running("/OFF"))
			{
				Assert.True(Ui.WaitUntil(() => uopt.Timer("timerUOPT").Enabled));
				Send(UOPTMessage.WM_WTSSESSION_CHANGE, UOPTMessage.WTS_SESSION_LOGOFF);
				Assert.True(Ui.WaitUntil(() => !uopt.State.isLogOn && !uopt.Timer("timerUOPT").Enabled));
				// After logoff the wait must stay off, not restart a moment later.
				Assert.False(Ui.WaitUntil(() => uopt.Timer("timerUOPT").Enabled, 2000));

				Drive.Set("media", 1);
				Send(UOPTMessage.WM_WTSSESSION_CHANGE, UOPTMessage.WTS_SESSION_UNLOCK);
				Assert.True(Ui.WaitUntil(() => uopt.State.isLogOn && !uopt.State.isNoMedia));

				Send(UOPTMessage.WM_WTSSESSION_CHANGE, UOPTMessage.WTS_CONSOLE_DISCONNECT);
				Drive.Set("media", 0);
				// While the console is disconnected, an unlock does not read the media again; only
				// the later console connect does.
				Send(UOPTMessage.WM_WTSSESSION_CHANGE, UOPTMessage.WTS_SESSION_UNLOCK);
				Assert.False(Ui.WaitUntil(() => uopt.State.isNoMedia, 2000));

				Send(UOPTMessage.WM_WTSSESSION_CHANGE, UOPTMessage.WTS_CONSOLE_CONNECT);
				Assert.True(Ui.WaitUntil(() => uopt.State.isNoMedia));
			}
		}

		[Fact]
		public void PowerBroadcastsReadTheACStateAndStopAndRestartTheWatch()
		{
			string[] timers = { "timerUOPT", "timerStateWatch", "timerMediaState", "timerCheckCDPower" };
			using (Running uopt = new Running("/OFF"))
			{
				Assert.True(uopt.State.isAConline);
				Drive.Set("ac", 0);
				Send(UOPTMessage.WM_POWERBROADCAST, UOPTMessage.PBT_APMPOWERSTATUSCHANGE);
				Assert.True(Ui.WaitUntil(() => !uopt.State.isAConline));

				Setting.SaveClewSetting();
				// A 10 s notice keeps the balloon on screen when the suspend arrives.
				Setting.SaveNoticeSetting(10, 20);
				BalloonClew before = UOPT.clew;
				uopt.Click(2);
				Assert.NotNull(Running.NextBalloon(before));
				BalloonClew clew = UOPT.clew;
				Send(UOPTMessage.WM_POWERBROADCAST, UOPTMessage.PBT_APMSUSPEND);
				Assert.True(Ui.WaitUntil(() => timers.All(t => !uopt.Timer(t).Enabled) && UOPT.clew == null && !clew.Visible));

				Send(UOPTMessage.WM_POWERBROADCAST, UOPTMessage.PBT_APMRESUMESUSPEND);
				// Resume restarts the state and power watches; timerUOPT and timerMediaState are
				// not checked here.
				Assert.True(Ui.WaitUntil(() => uopt.Timer("timerStateWatch").Enabled && uopt.Timer("timerCheckCDPower").Enabled));

				// A suspend that is asked for and then refused (PBT_APMQUERYSUSPENDFAILED, 2).
				Send(UOPTMessage.WM_POWERBROADCAST, UOPTMessage.PBT_APMQUERYSUSPEND);
				Assert.True(Ui.WaitUntil(() => !uopt.Timer("timerStateWatch").Enabled));
				Send(UOPTMessage.WM_POWERBROADCAST, 2);
				Assert.True(Ui.WaitUntil(() => uopt.Timer("timerStateWatch").Enabled && uopt.Timer("timerCheckCDPower").Enabled));
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

// One program, one registry and one stand-in drive: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Sony.PELVOVAN.Utility.OPS.Tests
{
	/// <summary>Puts a registry key's values back as they were, and deletes the key if it was not there.</summary>
	sealed class SavedKey : IDisposable
	{
		readonly string path;
		readonly Dictionary<string, Tuple<object, RegistryValueKind>> values;

		public SavedKey(string path)
		{
			this.path = path;
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
			{
				values = key?.GetValueNames().ToDictionary(n => n, n => Tuple.Create(key.GetValue(n), key.GetValueKind(n)));
			}
		}

		public void Dispose()
		{
			// Under Mono, closing one handle of a key (its own delayed save included) can void
			// another open handle of the same key; a restore that meets that is done again.
			try
			{
				Restore();
			}
			catch (IOException)
			{
				Restore();
			}
		}

		void Restore()
		{
			if (values == null)
			{
				Registry.LocalMachine.DeleteSubKeyTree(path, false);
				return;
			}
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
			{
				foreach (string name in key.GetValueNames().Where(n => !values.ContainsKey(n)))
					key.DeleteValue(name);
				foreach (var value in values)
					key.SetValue(value.Key, value.Value.Item1, value.Value.Item2);
			}
		}
	}

	static class Ui
	{
		public const string SettingKey = @"Software\Sony Corporation\SonyPowerCfg";

		public static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		/// <summary>Polls until the condition holds; false when it never did within the time.</summary>
		public static bool WaitUntil(Func<bool> condition, int milliseconds = 5000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (!condition())
			{
				if (DateTime.Now > end)
					return false;
				Thread.Sleep(50);
			}
			return true;
		}

		public static T OpenForm<T>() where T : Form
		{
			T form = null;
			WaitUntil(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible)) != null);
			return form;
		}

		/// <summary>Runs the action on the form's UI thread, without waiting for a dialog it opens.</summary>
		public static void Post(Control control, Action action)
		{
			control.BeginInvoke(action);
		}

		public static void Run(Control control, Action action)
		{
			control.Invoke(action);
		}
	}
}

namespace Sony.PELVOVAN.Utility.OPS.Tests
{
	/// <summary>The stand-in drive's state file (stubs/drive.h), named by UOPT_DRIVE_FILE.</summary>
	static class Drive
	{
		static string File => Environment.GetEnvironmentVariable("UOPT_DRIVE_FILE");

		/// <summary>Writes a supported machine on AC with the drive powered, tray closed and no media, then the given "key=value"s.</summary>
		public static void Reset(params string[] settings)
		{
			System.IO.File.WriteAllLines(File, new[] { "power=1", "tray=0", "media=0", "busy=0", "ac=1", "machine=1", "lang=1033", "desktop=1" }.Concat(settings));
		}

		public static void Set(string key, int value)
		{
			System.IO.File.WriteAllLines(File, System.IO.File.ReadAllLines(File).Where(l => !l.StartsWith(key + "=")).Concat(new[] { key + "=" + value }));
		}

		public static int Get(string key)
		{
			return int.Parse(System.IO.File.ReadAllLines(File).Last(l => l.StartsWith(key + "=")).Substring(key.Length + 1));
		}
	}

	/// <summary>UOPT started through its own Main, on a thread of its own, as a user starts it.</summary>
	sealed class Running : IDisposable
	{
		public readonly UOPT Form;
		readonly Thread main;
		readonly SavedKey settings = new SavedKey(Ui.SettingKey);

		public Running(string option, params string[] drive)
		{
			Drive.Reset(drive);
			// Short balloons: under Mono a balloon that replaces one still on screen stays open,
			// modal and unseen, and the program can't close any more; so a test lets each go first.
			Setting.SaveNoticeSetting(1, 90);
			// An earlier run's mutex is gone only once collected; the first start of a process does not see one.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			UOPT.isStartup = true;
			main = new Thread(() => Main(option));
			main.Start();
			UOPT form = null;
			Assert(Ui.WaitUntil(() => (form = Application.OpenForms.OfType<UOPT>().FirstOrDefault()) != null
			                          && Ui.Field<System.Timers.Timer>(form, "timerStateWatch").Enabled), "UOPT did not start");
			Form = form;
		}

		static void Assert(bool condition, string message)
		{
			if (!condition)
				throw new Xunit.Sdk.XunitException(message);
		}

		/// <summary>Calls UOPT's Main; while an instance runs, this takes the second-start branch.</summary>
		public static void Main(params string[] args)
		{
			typeof(UOPT).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
		}

		public bool Ended(int milliseconds) => main.Join(milliseconds);

		public DriverState State => Ui.Field<DriverState>(Form, "driverState");
		public NotifyIcon Icon => Ui.Field<NotifyIcon>(Form, "notifyIconUOPT");
		public System.Timers.Timer Timer(string name) => Ui.Field<System.Timers.Timer>(Form, name);
		public MenuItem Item(int number) => Ui.Field<MenuItem>(Form, "menuItem" + number);

		/// <summary>Clicks a tray menu item; a dialog it opens stays open.</summary>
		public void Click(int number) => Ui.Post(Form, () => Item(number).PerformClick());

		/// <summary>True when menu, icon and tooltip show the given power state.</summary>
		public bool Shows(bool powered)
		{
			return Item(2).Text == (powered ? StringTable.MENU_POWEROFF : StringTable.MENU_POWERON)
			       && Icon.Icon == Ui.Field<System.Drawing.Icon>(Form, powered ? "mTrayIconPutOn" : "mTrayIconCutOff")
			       && Icon.Text == (powered ? StringTable.TIP_PUTON : StringTable.TIP_CUTOFF);
		}

		/// <summary>Waits for a balloon newer than the one given and returns its text, or null.</summary>
		public static string NextBalloon(BalloonClew before, int milliseconds = 5000)
		{
			BalloonClew clew = null;
			Ui.WaitUntil(() => (clew = UOPT.clew) != null && clew != before && Ui.Field<Label>(clew, "Clew").Text != "", milliseconds);
			return clew == null || clew == before ? null : Ui.Field<Label>(clew, "Clew").Text;
		}

		public static bool BalloonGone()
		{
			return Ui.WaitUntil(() => UOPT.clew == null || UOPT.clew.IsDisposed || !UOPT.clew.Visible, 15000);
		}

		public void Dispose()
		{
			// Under Mono an open balloon, modal on its own thread, disables the other forms, and a
			// disabled form does not close.
			BalloonGone();
			if (main.IsAlive)
				Ui.Post(Form, Form.Close);
			bool ended = main.Join(10000);
			// The process would end here; in the test process the closed form's timers would go on.
			foreach (string timer in new[] { "timerUOPT", "timerStateWatch", "timerMediaState", "timerCheckCDPower" })
				Timer(timer).Enabled = false;
			settings.Dispose();
			Assert(ended, "UOPT did not close");
		}
	}
}

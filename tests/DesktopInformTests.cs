/*
 * Opens the settings dialog through the tray program's menu, edits its controls on the dialog's
 * own UI thread, and reads back what Setting stored, with SavedKey restoring the registry key
 * afterwards. OK must store the new choices, while Cancel and a plain Close must store nothing.
 * Every path must clear DriverState.isDesktopInformOpen.
 */
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Sony.PELVOVAN.Utility.OPS.Tests
{
	public class DesktopInformTests
	{
		/// <summary>Opens the dialog through UOPT's Settings > Desktop item, on a UI thread of its own.</summary>
		static DesktopInform OpenFromMenu(out Thread menuThread)
		{
			// Loaded first because the dialog's Load and the expected labelTime text both read
			// StringTable.
			StringTable.LoadStringResource();
			menuThread = new Thread(() =>
			{
				UOPT uopt = new UOPT();
				// Never started, so its power check must not run on in the test process.
				Ui.Field<System.Timers.Timer>(uopt, "timerCheckCDPower").Enabled = false;
				// The tests expect this thread to end once the dialog closes, and check that with
				// Join.
				Ui.Field<MenuItem>(uopt, "menuItem6").PerformClick();
				uopt.Dispose();
			});
			menuThread.Start();
			return Ui.OpenForm<DesktopInform>();
		}

		static void Stored(out bool enabled, out int time, out int clarity)
		{
			enabled = Setting.ReadBalloonSetting();
			Setting.ReadNoticeSetting(out time, out clarity);
		}

		[Fact]
		public void OkStoresWhatWasChosen()
		{
			using (new SavedKey(Ui.SettingKey))
			{
				Setting.SaveBalloonSetting(true);
				// A time of 7 equals the designer value, so the label assertion below relies on
				// the explicit label update in Load rather than on ValueChanged.
				Setting.SaveNoticeSetting(7, 20);
				Thread menuThread;
				DesktopInform dialog = OpenFromMenu(out menuThread);
				Assert.True(DriverState.isDesktopInformOpen);

				Ui.Run(dialog, () =>
				{
					Assert.Equal(7, Ui.Field<TrackBar>(dialog, "trackBarTime").Value);
					Assert.Equal("7" + StringTable.COM_SECOND, Ui.Field<Label>(dialog, "labelTime").Text);
					Ui.Field<CheckBox>(dialog, "checkBoxEnable").Checked = false;
					Ui.Field<TrackBar>(dialog, "trackBarTime").Value = 15;
					Ui.Field<TrackBar>(dialog, "trackBarClarity").Value = 60;
					Ui.Field<Button>(dialog, "buttonOK").PerformClick();
				});
				Assert.True(menuThread.Join(5000));

				bool enabled;
				int time, clarity;
				Stored(out enabled, out time, out clarity);
				Assert.Equal(new object[] { false, 15, 60 }, new object[] { enabled, time, clarity });
				Assert.False(DriverState.isDesktopInformOpen);
			}
		}

		[Fact]
		public void CancelAndCloseStoreNothingAndLetTheMenuOpenItAgain()
		{
			using (new SavedKey(Ui.SettingKey))
			{
				Setting.SaveBalloonSetting(true);
				Setting.SaveNoticeSetting(9, 30);
				// The same edits and preview are repeated for the Cancel button and for Close().
				// The stored values must still be the ones saved above.
				foreach (string way in new[] { "buttonCancel", "close" })
				{
					Thread menuThread;
					DesktopInform dialog = OpenFromMenu(out menuThread);
					Ui.Run(dialog, () =>
					{
						Ui.Field<CheckBox>(dialog, "checkBoxEnable").Checked = false;
						Ui.Field<TrackBar>(dialog, "trackBarTime").Value = 30;
						Ui.Field<Button>(dialog, "buttonPreview").PerformClick();
					});
					BalloonClew preview = Ui.OpenForm<BalloonClew>();
					// The preview carries the unsaved 30, while the store keeps 9.
					Assert.Equal(30, Ui.Field<int>(preview, "noticeTime"));
					Ui.Run(dialog, () =>
					{
						if (way == "close")
							dialog.Close();
						else
							Ui.Field<Button>(dialog, way).PerformClick();
					});
					Assert.True(menuThread.Join(5000), way);
					Assert.False(DriverState.isDesktopInformOpen, way);
				}

				bool enabled;
				int time, clarity;
				Stored(out enabled, out time, out clarity);
				Assert.Equal(new object[] { true, 9, 30 }, new object[] { enabled, time, clarity });
			}
		}
	}
}

/*
 * Exercises Setting and StringTable against the local-machine registry. Each registry test wraps
 * its work in a SavedKey for the keys it touches. It then writes or deletes values under
 * Ui.SettingKey and checks what Setting reads back, and in one case what Setting writes back. The
 * tests need rights to create and delete keys under HKEY_LOCAL_MACHINE.
 */
using Microsoft.Win32;
using Xunit;

namespace Sony.PELVOVAN.Utility.OPS.Tests
{
	public class SettingTests
	{
		[Fact]
		public void LoadStringResourceFillsEveryField()
		{
			// LoadStringResource must run first. The loop then reads each public field as a static
			// string, and any field left null or empty names itself in the failure message.
			StringTable.LoadStringResource();

			foreach (var field in typeof(StringTable).GetFields())
				Assert.False(string.IsNullOrEmpty((string)field.GetValue(null)), field.Name);
			// FONT_SIZE holds text, so it is converted and expected to equal 9.
			Assert.Equal(9f, System.Convert.ToSingle(StringTable.FONT_SIZE));
		}

		[Fact]
		public void MissingValuesAreWrittenBackWithTheirDefaults()
		{
			using (new SavedKey(Ui.SettingKey))
			{
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Ui.SettingKey))
				{
					// DeleteValue with false skips values that are already absent, so the test
					// works from any starting state.
					foreach (string name in new[] { "IsBalloon", "IsDesktop", "NoticeTimeSetting", "NoticeClaritySetting" })
						key.DeleteValue(name, false);
				}

				// With the values gone, the reads yield their defaults: true, true, then 7 and 20.
				Assert.True(Setting.ReadClewSetting());
				Assert.True(Setting.ReadBalloonSetting());
				int time, clarity;
				Setting.ReadNoticeSetting(out time, out clarity);
				Assert.Equal(new[] { 7, 20 }, new[] { time, clarity });

				// The reads also store those defaults, with the booleans as the strings "True" and
				// the numbers as integers.
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Ui.SettingKey))
				{
					Assert.Equal("True", key.GetValue("IsBalloon"));
					Assert.Equal("True", key.GetValue("IsDesktop"));
					Assert.Equal(7, key.GetValue("NoticeTimeSetting"));
					Assert.Equal(20, key.GetValue("NoticeClaritySetting"));
				}
			}
		}

		[Fact]
		public void SavedSettingsReadBack()
		{
			using (new SavedKey(Ui.SettingKey))
			{
				// SaveClewSetting takes no argument, yet the value read afterwards is false.
				Assert.True(Setting.SaveClewSetting());
				Assert.False(Setting.ReadClewSetting());

				Assert.True(Setting.SaveBalloonSetting(false));
				Assert.False(Setting.ReadBalloonSetting());

				// 12 and 45 differ from the defaults 7 and 20, so reading them back shows the save
				// took effect.
				Setting.SaveNoticeSetting(12, 45);
				int time, clarity;
				Setting.ReadNoticeSetting(out time, out clarity);
				Assert.Equal(new[] { 12, 45 }, new[] { time, clarity });
			}
		}

		[Fact]
		public void VPMStateIsOneOnlyForOne()
		{
			using (new SavedKey(Ui.SettingKey))
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Ui.SettingKey))
			{
				// The integer 1 and the string "1" both count as 1. Any other value, or no value,
				// gives 0.
				key.SetValue("SPMEnable", 1);
				Assert.Equal(1, Setting.VPMState());
				key.SetValue("SPMEnable", "1");
				Assert.Equal(1, Setting.VPMState());
				key.SetValue("SPMEnable", 2);
				Assert.Equal(0, Setting.VPMState());
				key.DeleteValue("SPMEnable");
				Assert.Equal(0, Setting.VPMState());
			}
		}

		[Fact]
		public void ReadCDIDReturnsTheLastPartOfDevCdrom()
		{
			using (new SavedKey(Ui.SettingKey))
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Ui.SettingKey))
			{
				// Only the text after the last backslash is returned.
				key.SetValue("DevCdrom", @"USBSTOR\CdRom&Ven_A\7&abc&0&0");
				string instance;
				Assert.True(Setting.ReadCDID(out instance));
				Assert.Equal("7&abc&0&0", instance);
			}
		}

		[Fact]
		public void CurrentStateReadsTheCurrentPolicysFunc37()
		{
			using (new SavedKey(@"Control Panel\PowerCfg"))
			using (new SavedKey(Ui.SettingKey + @"\PowerPolicies"))
			{
				string ac, dc;
				// With no CurrentPowerPolicy value there is nothing to look up, so the read fails.
				Assert.False(Setting.CurrentState(out ac, out dc));

				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Control Panel\PowerCfg"))
					key.SetValue("CurrentPowerPolicy", "3");
				// The policy number alone is not enough; that policy's func37 key must exist too.
				Assert.False(Setting.CurrentState(out ac, out dc));

				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Ui.SettingKey + @"\PowerPolicies\3\func37"))
				{
					key.SetValue("param0", 1);
					key.SetValue("param1", 0);
				}
				// The func37 under policy 2 is a decoy. The result must come from policy 3, with
				// param0 as ac and param1 as dc, both returned as strings.
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Ui.SettingKey + @"\PowerPolicies\2\func37"))
					key.SetValue("param0", 9);

				Assert.True(Setting.CurrentState(out ac, out dc));
				Assert.Equal(new[] { "1", "0" }, new[] { ac, dc });
			}
		}
	}
}

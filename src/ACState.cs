/*
 * Reports whether the machine runs on AC power by asking the Windows GetSystemPowerStatus function
 * to fill a struct that mirrors the native layout.
 */
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Sony.PELVOVAN.Utility.OPS
{
	/// <summary>
	/// ACState の概要の説明です。
	/// </summary>
	public class ACState
	{
		[StructLayout(LayoutKind.Explicit)]public struct SystemPowerStatus
		{
			[FieldOffset(0)]
			public byte ACLineStatus;
			[FieldOffset(1)]
			public byte batteryFlag;
			[FieldOffset(2)]
			public byte batteryLifePercent;
			[FieldOffset(3)]
			public byte reserved1;
			[FieldOffset(4)]
			public int batteryLifeTime;
			[FieldOffset(8)]
			public int batteryFullLifeTime;
		} 

		[DllImport("kernel32.dll")] 
		internal static extern bool GetSystemPowerStatus(
			ref SystemPowerStatus systemPowerStatus);

		public bool GetACLineState()
		{
			bool flagIsACOn = true;
			SystemPowerStatus powerStatus = new SystemPowerStatus();
			
			// A failed call is treated as AC online; after success only ACLineStatus 1 means
			// online, so 0 and the unknown code 255 both give false.
			if (!GetSystemPowerStatus(ref powerStatus))
			{
				flagIsACOn = true;
				return flagIsACOn;
			}
			
			if (powerStatus.ACLineStatus == 1)
			{
				flagIsACOn = true;
			}
			else
			{
				flagIsACOn = false;
			}

			return flagIsACOn;
		}
	}
}

using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Collections;

namespace Sony.PELVOVAN.Utility.OPS
{
	/// <summary>
	/// CD クラス の概要の説明です。
	/// </summary>
	public class CDControl
	{
		#region Constants

		/// <summary>
		/// Request codes for the driver call: 54 reads the power state and 53 sets it.
		/// </summary>
		private const int CALLDRIVER_GET_CD_POWER = 54;
		private const int CALLDRIVER_SET_CD_POWER = 53;

		private const int OPERATE_SUCCEED = 1;
		private const int OPERATE_ERROR = 0;
		#endregion

		#region DllImport

		[DllImport("KoralCommonDll.dll")]
		static extern bool KoralSuCallDriver(int nType, ref int nReturn);

		[DllImport("kernel32.dll", EntryPoint = "GetLogicalDriveStrings") ]
		internal static extern uint GetLogicalDriveStrings(uint nBufferLength, IntPtr lpBuffer);

		[ DllImport("kernel32.dll", EntryPoint = "GetDriveType", CharSet=CharSet.Unicode) ]    
		internal static extern uint GetDriveType(string lpRootPathName);

		[DllImport("winmm.dll", EntryPoint = "mciSendString", CharSet = CharSet.Unicode )]
		static extern int CDdoor(string lpstrCommand, string lpstrReturnString, int uReturnLength, IntPtr hwndCallback);

		[DllImport("KoralCommonDll.dll", CharSet = CharSet.Unicode)]
		static extern int CDdoorIsOpen(string cdTag);
		
		[DllImport("winmm.dll", EntryPoint = "mciSendString", CharSet = CharSet.Unicode)]
		protected static extern int MciSendString(string lpstrCommand, StringBuilder lpstrReturnString,int uReturnLength,IntPtr hwndCallback);

		[DllImport("KoralCommonDll.dll")]
		static extern bool GetCDID (ref int vid, ref int pid);
		#endregion
        
		#region Use driver "KoralSuCallDriver"
		/// <summary>
		/// Get CD power state
		/// </summary>
		public bool GetCDPower()
		{
			int i = 1;
			
			bool isCutOff ;

			// Reports cut off only when the call succeeds and returns 0. A failed call reports the
			// drive as powered.
			if(KoralSuCallDriver(CALLDRIVER_GET_CD_POWER, ref i))
			{
				if(i == OPERATE_ERROR)
				{
					isCutOff = true;
				}
				else
				{
					isCutOff = false;
				}
			}
			else
			{
				isCutOff = false;
			}

			return isCutOff;
		}

		/// <summary>
		/// Power off CD.
		/// </summary>
		public bool CutOffCDPower()
		{
			// 0 requests power off and 1 requests power on. The result says only whether the
			// driver call succeeded.
			int cutpower = OPERATE_ERROR;

			return KoralSuCallDriver(CALLDRIVER_SET_CD_POWER,  ref cutpower);
		}

		/// <summary>
		/// Power on CD.
		/// </summary>
		public bool PutOnCDPower()
		{
			int putpower = OPERATE_SUCCEED;
			return KoralSuCallDriver(CALLDRIVER_SET_CD_POWER, ref putpower);
		}

		#endregion
		#region Public Methods
		/// <summary>
		/// Get a CD list currently connected to this PC.
		/// </summary>
		private static ArrayList GetCDList()
		{
			// 5 is the GetDriveType code for CD-ROM drives.
			uint cdType = 5;
			// The first call with length 0 returns the needed size. The second fills a buffer of
			// null-separated roots such as "D:\".
			uint strlen = GetLogicalDriveStrings(0, IntPtr.Zero);
			IntPtr lpBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)strlen);
            
			strlen = GetLogicalDriveStrings(strlen, lpBuffer);
			string str = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(lpBuffer, (int)strlen);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(lpBuffer);

			string[] drivelist = str.Split('\0');
			ArrayList al = new ArrayList();
			for (int i= 0; i< drivelist.Length;i++)
			{
				if (drivelist[i]!= null)
				{
					uint driveType = GetDriveType(drivelist[i]);
					if (driveType == cdType)
					{
						al.Add(drivelist[i]);
					}
				}
			}
			return al;
		}

		/// <summary>
		/// Open the CD/DVD door.
		/// </summary>
		public bool CDdoorOpen()
		{
			string cdTag;
			if (GetCDTag(out cdTag))
			{
				// Opens an MCI alias, ejects and waits, then closes the alias so the next open can
				// reuse the name "cd".
				CDdoor("open " + cdTag + "/ type  cdaudio  alias  cd", "0", 0, IntPtr.Zero);
				CDdoor("set cd door open wait", "", 255, IntPtr.Zero);
				CDdoor("close cd", "0", 0, IntPtr.Zero);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Check whether the CD/DVD door is open.
		/// </summary>
		public bool GetCDdoorState(string cdTag)
		{
			// An empty tag reports the door as open.
			bool result = true;
			int driveState = -1;

			// if there is no tag, return true because no media.
			if (cdTag == "")
			{
				return result;
			}

			// CDdoorIsOpen returns greater than 0 when door opens.
			driveState = CDdoorIsOpen( ("//./" + cdTag) );
			
			if ( driveState > 0)
			{
				// CD-door is open
				result = true;
			}
			else
			{
				// CD-door is closed.
				result = false;
			}               
			return result;
		}

		private StringBuilder GetStringBuilder()
		{
			// Pre-filled with spaces so Length gives MCI a nonzero reply buffer. A fresh builder
			// is used for each command.
			return new StringBuilder(
				"                                                                    "+
				"                                                                    "+
				"                                                                    "+
				"          ");
		}

		/// <summary>
		/// Strips padding and control characters so the MCI reply parses with Convert.ToBoolean,
		/// e.g. "true" followed by nulls becomes "true".
		/// </summary>
		private string FixString(string BadString)
		{
			string result = "";
			string TempResult = "";
			for(int ii = 0;ii<BadString.Length;ii++)
			{
				TempResult = BadString.Substring(ii, 1);

				char TheCharAsASCII = TempResult[0];

				// Keep only characters 33 - 122
				if ((TheCharAsASCII > 32) && (TheCharAsASCII < 123))
				{
					result = result + TempResult;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns true when there is no media in the drive.
		/// </summary>
		public bool GetMediaState(string cdTag)
		{
			bool MediaState = false;

			// No drive tag
			if (cdTag == "")
			{
				MediaState = true;
			}
			else
			{
				StringBuilder  lpszRet;
				string MyCommand;
				string HasMedia = "";

				lpszRet = GetStringBuilder();
				MyCommand = "open " + cdTag + "\\ type cdaudio alias cd";

				// MCI returns 0 on success. If open fails, MediaState stays false and the method
				// reports no media.
				if (MciSendString(MyCommand, lpszRet, lpszRet.Length, new System.IntPtr(0)) == 0)
				{
					// Now tell the CD Device to see if the CD has media attached.
					lpszRet = GetStringBuilder();
					MyCommand = "status cd media present";
					if (MciSendString(MyCommand, lpszRet, lpszRet.Length, new System.IntPtr(0)) == 0)
					{
						HasMedia = lpszRet.ToString().Trim();
					}
					// Close The CD Device
					lpszRet = GetStringBuilder();
					MyCommand = "close cd";
					MciSendString(MyCommand, lpszRet, lpszRet.Length, new System.IntPtr(0));
					if ( HasMedia != "" )
					{
						// A reply other than "true" or "false" throws FormatException to the
						// caller, after the device is closed.
						MediaState = System.Convert.ToBoolean(FixString(HasMedia));
					}
				}
			}
			// If the MediaState is True, then it has no media.
			// cdTag is empty or CD control Error
			return(!(MediaState));
		}

		/// <summary>
		/// Get the drive letter of the optical drive.
		/// </summary>
		public bool GetCDTag(out string cdTag)
		{
			// Searches the USB enum key for the drive's VID and PID, formatted as four lowercase
			// hex digits, e.g. 0x1A becomes "001a".
			cdTag = "";
			
			RegistryKey keyUSB = null;
			RegistryKey keyMounteddevices = null;
			bool result = false;

			int vid=0, pid=0;
			try
			{
				if(GetCDID( ref vid, ref pid)) 
				{
					string sVid = vid.ToString("x4");
					string sPid = pid.ToString("x4");

					string lastkey = "Vid_" + sVid + "&Pid_" + sPid;

					//Get Optical Drive Instance
					keyUSB = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\USB\\" + lastkey);
			
					if ( keyUSB != null)
					{
						// Get SubKeyNames
						string[] Sbkeys = keyUSB.GetSubKeyNames();
						if (Sbkeys.Length > 0)
						{
							foreach (string driveinstance in Sbkeys)
							{
								// Get CD Drive nubmer
								ArrayList cdlist = GetCDList();
								if (cdlist.Count != 0)
								{
									if (keyMounteddevices == null)
									{
										keyMounteddevices = Registry.LocalMachine.OpenSubKey("SYSTEM\\MountedDevices");
									}
									foreach ( string i in cdlist)
									{
										// The drive root "E:\" becomes "E:". Its MountedDevices
										// value is UTF-16 text split on '#', and the
										// second-to-last segment names the device instance.
										byte[] bytelist = keyMounteddevices.GetValue("\\DosDevices\\" + i.Remove(2,1)) as byte[];
										if (bytelist == null)
										{
											continue;
										}
										string  ss  = System.Text.Encoding.Unicode.GetString(bytelist);                
										string[] sr;
										sr = ss.Split('#');
                                    
										// A drive with no value, or with fewer than two
										// segments, is skipped and the next one is tried.
										if (sr.Length > 1 && driveinstance + "&0" == sr[sr.Length-2])
										{									
											cdTag = i.Remove(2,1);
											result = true;
											break;
										}
									}
									// Stops at the first USB instance that matches a drive letter.
									if (cdTag != "")
									{
										break;
									}
								}
							}
						}
					}
				}
			}
			catch
			{
				result = false;
			}

			// Closed after the try so the keys are released on both the success and the failure
			// path.
			if (keyUSB != null)
			{
				keyUSB.Close();
			}
			if (keyMounteddevices != null)
			{
				keyMounteddevices.Close();
			}
			return result;
		}

		/// <summary>
		/// Get the device instance of the optical drive.
		/// </summary>
		public bool GetCDInstance(out string cdInstance)
		{
			// Same search as GetCDTag, but returns the matching instance segment, i.e. the subkey
			// name plus "&0".
			cdInstance = "";
			RegistryKey keyUSB = null;
			RegistryKey keyMounteddevices = null;
			bool result = false;

			int vid=0, pid=0;
			try
			{
				if(GetCDID( ref vid, ref pid)) 
				{
					string sVid = vid.ToString("x4");
					string sPid = pid.ToString("x4");

					string lastkey = "Vid_" + sVid + "&Pid_" + sPid;

					//Get Optical Drive Instance
					keyUSB = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\USB\\" + lastkey);
			
					if ( keyUSB != null)
					{
						// Get SubKeyNames
						string[] Sbkeys = keyUSB.GetSubKeyNames();
						if (Sbkeys.Length > 0)
						{
							foreach (string driveinstance in Sbkeys)
							{
								// Get CD Drive nubmer
								ArrayList cdlist = GetCDList();
								if (cdlist.Count != 0)
								{
									if (keyMounteddevices == null)
									{
										keyMounteddevices = Registry.LocalMachine.OpenSubKey("SYSTEM\\MountedDevices");
									}
									foreach ( string i in cdlist)
									{
										byte[] bytelist = keyMounteddevices.GetValue("\\DosDevices\\" + i.Remove(2,1)) as byte[];
										if (bytelist == null)
										{
											continue;
										}
										string  ss  = System.Text.Encoding.Unicode.GetString(bytelist);                
										string[] sr;
										sr = ss.Split('#');
                                    
										if (sr.Length > 1 && driveinstance + "&0" == sr[sr.Length-2])
										{
											cdInstance = sr[sr.Length-2];
											result = true;
											break;
										}
									}
									if (cdInstance != "")
									{
										break;
									}
								}
							}
						}
					}
				}
			}
			catch
			{
				result = false;
			}

			if (keyUSB != null)
			{
				keyUSB.Close();
			}
			if (keyMounteddevices != null)
			{
				keyMounteddevices.Close();
			}
			return result;
		}
		#endregion
	}
}

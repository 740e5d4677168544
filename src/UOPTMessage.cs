namespace Sony.PELVOVAN.Utility.OPS
{
	/// <summary>
	/// Win32 window messages and their wParam codes that UOPT.WndProc handles.
	/// </summary>
	public class UOPTMessage
	{
		public const int WM_WTSSESSION_CHANGE = 0x02B1;
		public const int WTS_CONSOLE_CONNECT = 1;
		public const int WTS_CONSOLE_DISCONNECT = 2;
		public const int WTS_SESSION_LOGOFF = 6;
		public const int WTS_SESSION_UNLOCK = 8;

		public const int WM_POWERBROADCAST = 0x0218;
		public const int PBT_APMQUERYSUSPEND = 0;
		public const int PBT_APMSUSPEND = 4;
		public const int PBT_APMRESUMESUSPEND = 7;
		public const int PBT_APMPOWERSTATUSCHANGE = 10;
	}
}

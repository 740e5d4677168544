/*
 * Runs a hidden, tray-only form that manages power to the optical drive: while UOPT mode is open
 * it cuts power once the drive is empty with its door closed, and it puts power back on request,
 * showing the state in the tray icon, menu and balloons. Main lets only the process that creates
 * the named mutex run the form; a later launch forwards its /OFF, /ON or /HaltAll argument to that
 * window as message 510. WndProc turns device-change, session and power-broadcast messages into
 * driverState flags and timer switches. The System.Timers timers raise Elapsed on pool threads and
 * share driverState, cdInstance and the static fields with the UI thread; timerStateWatch arms
 * timerUOPT, which does the eject and cut-off.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.PELVOVAN.Utility.OPS
{
	public class UOPT : System.Windows.Forms.Form
	{
        private const string ICON_CLOSE   = @"Close.ico";
        private const string ICON_CUT_OFF = @"CutOff.ico";
        private const string ICON_PUT_ON  = @"PutOn.ico";

		private System.Drawing.Icon mTrayIconPutOn;
        private System.Drawing.Icon mTrayIconCutOff;
        private System.Drawing.Icon mTrayIconClose;

		/// <summary>
		/// Performs the cut-off 30 s after being armed; timerStateWatch enables it while the door
		/// is closed and the tick disables it again after one pass.
		/// </summary>
		private System.Timers.Timer timerUOPT;
		private System.Windows.Forms.NotifyIcon notifyIconUOPT;
		private System.Windows.Forms.ContextMenu contextMenuUOPT;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.MenuItem menuItem6;
        private System.Timers.Timer timerStateWatch;
		private System.Timers.Timer timerMediaState;
		private System.ComponentModel.IContainer components;
		private System.Timers.Timer timerCheckCDPower;

        private DriverState driverState;
        /// <summary>
        /// Static so that BalloonClewThread can close the balloon it replaces and SystemSleep can
        /// close the one showing; it is written from several threads.
        /// </summary>
        public static BalloonClew clew;		

		/// <summary>
		/// True until the first PowerItemChange call, which clears it without showing a balloon, so
		/// the state set up in UOPT_Load appears silently.
		/// </summary>
		public static bool isStartup = true;
        /// <summary>
        /// Set in Main from the startup argument: /OFF gives true, and UOPT_Load then opens UOPT
        /// mode; /ON and /HaltAll give false.
        /// </summary>
        public static bool parameter = false;
		public static int currentPowerState = 0;
		/// <summary>
		/// Chooses the balloon that BalloonClewThread passes to BalloonClew: 0 after a cut-off, 1
		/// after power is put on, 2 when the eject returned 2. It is read when the thread runs, so
		/// a later write before that shows the newer content.
		/// </summary>
		public static int balloonClewContent = 0;
        /// <summary>
        /// A Windows Forms timer, so its Tick runs on the UI thread; UOPT_Load starts it when
        /// IsDeskTop returns false, and it polls each second until IsDeskTop turns true.
        /// </summary>
        private System.Windows.Forms.Timer timerNotifyIcon;

        #region Import from DLL

        /// <summary>
        /// Return value 2 means the eject was not possible; callers treat every other value as
        /// success and then cut the power.
        /// </summary>
        [DllImport(@"KoralCommonDll.dll", CharSet=CharSet.Unicode)]
        private static extern int CMcdEject(string cdInstance,
                                            string cdTag);

        [DllImport(@"KoralCommonDll.dll")]
        private static extern bool StartLumiere();

        [DllImport(@"KoralCommonDll.dll")]
        private static extern void VESEjectCD();

        [DllImport(@"user32.dll", CharSet = CharSet.Unicode)]
        public static extern System.IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("User32.Dll")]
        private static extern int SendMessage(int hWnd, int Msg, int wParam, int lParam);

        [DllImport(@"KoralCommonDll.dll")]
        private static extern bool BeginCallDriver();

        [DllImport(@"KoralCommonDll.dll")]
        private static extern int GetMachineSpInfo();

        [DllImport(@"KoralCommonDll.dll")]
        static extern bool DllGetUserDefaultUILang(ref Int32 intLangID);

        /// <summary>
        /// UOPT_Load registers with flag 0, which limits notifications to this session;
        /// UOPT_Closing unregisters the same handle.
        /// </summary>
        [DllImport(@"WtsApi32.dll")]
        static internal extern bool WTSRegisterSessionNotification(IntPtr hWnd, Int32 dwFlags);

        [DllImport(@"KoralCommonDll.dll")]
        private static extern void WriteCDID();

        [DllImport(@"KoralCommonDll.dll")]
        private static extern bool IsDeskTop();

        [DllImport(@"KoralCommonDll.dll")]
        private static extern bool ReleaseDriveHandle([MarshalAs(UnmanagedType.LPTStr)]string szDriveName);
        
        [DllImport("WtsApi32.dll", CharSet = CharSet.Ansi)]
        static internal extern bool WTSUnRegisterSessionNotification(IntPtr hWnd);

        [DllImport(@"KoralCommonDll.dll")]
        private static extern bool EndCallDriver();

        #endregion Import from DLL

        /// <summary>
        /// Drive instance found once and then reused; empty means not looked up yet. CDPowerChange
        /// on the UI thread and timerUOPT_Tick on a pool thread both fill and read it.
        /// </summary>
        private string cdInstance = "";
        /// <summary>
        /// Cleared by a console disconnect and set again by a console connect; while it is false a
        /// session unlock does not mark the user as logged on.
        /// </summary>
        private bool connect = true;

        /// <summary>
        /// Both start signalled. Each tick's check also resets its event, in one step, and the tick
        /// sets it at the end.
        /// A tick that fires while the previous one is still running sees the event unset and
        /// returns at once.
        /// </summary>
        private System.Threading.AutoResetEvent m_MediaEvent = new System.Threading.AutoResetEvent(true);
        private System.Threading.AutoResetEvent m_StateEvent = new System.Threading.AutoResetEvent(true);

		/// <summary>
		/// Loads the string table before MenuInit reads it, then icons, controls and the
		/// DriverState. Any exception is swallowed, so a failure leaves the form with only what was
		/// set up before it.
		/// </summary>
		public UOPT()
		{
			try
			{

				StringTable.LoadStringResource();

				System.Resources.ResourceManager resManager = new System.Resources.ResourceManager("Sony.PELVOVAN.Utility.OPS.UOPTIcon", this.GetType().Assembly);
				mTrayIconPutOn  = (System.Drawing.Icon)resManager.GetObject(ICON_PUT_ON);
				mTrayIconCutOff = (System.Drawing.Icon)resManager.GetObject(ICON_CUT_OFF);
				mTrayIconClose  = (System.Drawing.Icon)resManager.GetObject(ICON_CLOSE);
              
                // Initialize
                InitializeComponent();

                // Create Driver State instance.
                driverState = new DriverState();    

				notifyIconUOPT.Icon = mTrayIconPutOn;
                notifyIconUOPT.Text = StringTable.TIP_PUTON;

				// Set before MenuInit, which closes UOPT mode only when this is false.
				driverState.isAdministrator = true;

				MenuInit();

				this.ShowInTaskbar = false;
				this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			}
			catch
			{/* Do nothing */}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Intervals: timerUOPT 30 s, timerStateWatch and timerMediaState 1 s, timerCheckCDPower 10
		/// s, timerNotifyIcon 1 s. Only timerCheckCDPower is enabled here; the others are switched
		/// on later by UOPT_Load, WndProc or timerStateWatch.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UOPT));
			this.timerUOPT = new System.Timers.Timer();
			this.timerStateWatch = new System.Timers.Timer();
			this.timerMediaState = new System.Timers.Timer();
			this.notifyIconUOPT = new System.Windows.Forms.NotifyIcon(this.components);
			this.contextMenuUOPT = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.timerCheckCDPower = new System.Timers.Timer();
            this.timerNotifyIcon = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timerUOPT
            // 
            this.timerUOPT.Interval = 30000;
            this.timerUOPT.Enabled = false;
            this.timerUOPT.Elapsed += new System.Timers.ElapsedEventHandler(this.timerUOPT_Tick);
            // 
            // timerStateWatch
            // 
            this.timerStateWatch.Interval = 1000;
            this.timerStateWatch.Enabled = false;
            this.timerStateWatch.Elapsed += new System.Timers.ElapsedEventHandler(this.timerStateWatch_Tick);
            // 
            // timerMediaState
            // 
            this.timerMediaState.Interval = 1000;
            this.timerMediaState.Enabled = false;
            this.timerMediaState.Elapsed += new System.Timers.ElapsedEventHandler(this.timerMediaState_Tick);
            // 
            // notifyIconUOPT
            // 
            this.notifyIconUOPT.ContextMenu = this.contextMenuUOPT;
            resources.ApplyResources(this.notifyIconUOPT, "notifyIconUOPT");
            // 
            // contextMenuUOPT
            //         
            this.contextMenuUOPT.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1,
            this.menuItem2,
            this.menuItem3});
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            resources.ApplyResources(this.menuItem1, "menuItem1");
            this.menuItem1.Click += new System.EventHandler(this.Eject);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 1;
            resources.ApplyResources(this.menuItem2, "menuItem2");
            this.menuItem2.Click += new System.EventHandler(this.CDPowerChange);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 2;
            this.menuItem3.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem5,
            this.menuItem6});
            resources.ApplyResources(this.menuItem3, "menuItem3");
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 0;
            resources.ApplyResources(this.menuItem5, "menuItem5");
            this.menuItem5.Click += new System.EventHandler(this.ShowForm);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 1;
            resources.ApplyResources(this.menuItem6, "menuItem6");
            this.menuItem6.Click += new System.EventHandler(this.menuItemDesktop_Click);
            // 
            // timerCheckCDPower
            // 
            this.timerCheckCDPower.Enabled = true;
            this.timerCheckCDPower.Interval = 10000;
            this.timerCheckCDPower.Elapsed += new System.Timers.ElapsedEventHandler(this.timerCheckCDPower_Tick);
            // 
            // timerNotifyIcon
            // 
            this.timerNotifyIcon.Interval = 1000;
            this.timerNotifyIcon.Tick += new System.EventHandler(this.timerNotifyIcon_Tick);
            // 
            // UOPT
            // 
            resources.ApplyResources(this, "$this");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UOPT";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.UOPT_Closing);
            this.Load += new System.EventHandler(this.UOPT_Load);
            this.ResumeLayout(false);

		}
		#endregion

		public void MenuInit()
		{
            this.menuItem1.Text = StringTable.MENU_EJECT;
            this.menuItem2.Text = StringTable.MENU_POWEROFF;
            this.menuItem3.Text = StringTable.MENU_SETTING;
            this.menuItem5.Text = StringTable.MENU_POWER;
            this.menuItem6.Text = StringTable.MENU_DESKTOP;

			if(!driverState.isAdministrator)
			{
				UOPTClose();				
			}
		}

		#region UOPT Driver State
        
        /// <summary>
        /// Process UOPT close function
        /// </summary>
		public void UOPTClose()
		{
			// Only flips the flag that timerStateWatch and timerUOPT_Tick read, so closing the
			// mode stops future automatic cut-offs but does not restore power.
			driverState.isUOPTopen = false;
		}
		
        /// <summary>
        /// Process UOPT open function.
        /// </summary>
		public void UOPTOpen()
		{
			driverState.isUOPTopen = true;
		}

        #endregion UOPT Driver State

		//  Event handler of power cut off/put on Menu Item click.
		public void CDPowerChange(object sender, System.EventArgs e)
		{
			// 2 = eject not possible
			int ret = 2;

			CutOffPowerClew cutOffClew = new CutOffPowerClew();

			// Do CD Power on.
			if(driverState.isPowerCutOff)
			{
				// A manual power-on also closes UOPT mode, so timerStateWatch stops arming
				// timerUOPT and the drive stays powered until a /OFF command reopens the mode.
				driverState.PutOnPower();
				PowerItemChange();

				Setting.SaveInitiativePowerOff(false);
				UOPTClose();
			}
			else
			{// Do CD power off.
				// While DriverState.isCutOffClewOpen is set the cut-off branch is skipped; it is
				// set before ShowDialog, so a second click during the dialog does nothing.
				if(!DriverState.isCutOffClewOpen)
				{
					if(Setting.ReadClewSetting())
					{
						DriverState.isCutOffClewOpen = true;
						// The dialog's result is not checked: once it closes, the cut-off attempt
						// goes ahead.
						cutOffClew.ShowDialog();
						cutOffClew.Dispose();
					}

					CDControl cdControl = new CDControl();
					// The instance is looked up once: first through CDControl, then, if that gives
					// nothing, from the DevCdrom registry value via Setting.ReadCDID.
					if(cdInstance == "")
					{
						string instance = "";
						cdControl.GetCDInstance(out instance);

						if(instance == "")
						{
							Setting.ReadCDID(out cdInstance);
						}
						else
						{
							cdInstance = instance;
						}
					}

					// Get CD tag and eject.
					if(cdInstance != "")
					{
						string cdTag    = "";
						cdControl.GetCDTag(out cdTag);

						try
						{
							// The last two characters of the instance are dropped, so XYZ01
							// becomes XYZ; a one-character instance makes Remove throw, the catch
							// keeps ret at 2 and the not-possible balloon follows.
							ret = CMcdEject(cdInstance.Remove(cdInstance.Length - 2, 2),
											cdTag);
						}
						catch
						{
							/* Do nothing. */
						}
					}

					if(ret == 2)
					{
						balloonClewContent = 2;
						System.Threading.Thread balloonThread = new System.Threading.Thread(new System.Threading.ThreadStart(BalloonClewThread));
						balloonThread.Start();
					}
					else
					{
						driverState.CutOffPower();
						PowerItemChange();

						// Marks this cut-off as requested here; a manual power-on and WndProc
						// commands 1 and 2 store false again.
						Setting.SaveInitiativePowerOff(true);
					}

				}// if(!driverState.isCutOffClewOpen)
			}
		}

		public void ShowForm(object sender, System.EventArgs e)
		{
            StartLumiere();
		}

		public void Eject(object sender, System.EventArgs e)
		{
            VESEjectCD();
		}


		/// <summary>
		/// Check startup argument /ON, /OFF or /HaltAll.
		/// Decide startup execute file already running or not.
		/// </summary>
		/// <param name="args"></param>
		[STAThread]
		static void Main(string[] args) 
		{
            // Taken with initial ownership; createNew is true only in the process that creates the
            // mutex, which holds it until ReleaseMutex after the form closes.
            bool createNew;
			System.Threading.Mutex instance = new System.Threading.Mutex(true, "UOPTmutex" ,out createNew);

            bool haltAll = false;

            try
            {
                // Only the three known arguments go on. With no argument args[0] throws and the
                // outer catch ends Main quietly.
                if ((args[0] != "/OFF") && (args[0] != "/ON") && (args[0] != "/HaltAll"))
                {
                    return;
                }

                #region Thread CulrureInfo Change
                Int32 langID = 0;
                if (DllGetUserDefaultUILang(ref langID) == true)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(langID);
                }
                #endregion

                if (createNew == true)
                {
                    BeginCallDriver();

                    // The form runs only when GetMachineSpInfo and Setting.VPMState both return 1;
                    // otherwise the first process just releases the mutex and calls EndCallDriver.
                    int machine = GetMachineSpInfo();

                    int vpmState = Setting.VPMState();

                    // Supported machine type with power management enabled.
                    if ((machine == 1)
                     && (vpmState == 1))
                    {
                        // Check UOPT Mode.
                        if (args.Length > 0)
                        {
                            if (args[0] == "/OFF")
                            {
                                parameter = true;
                            }
                            else
                            {
                                parameter = false;
                            }

                            // /HaltAll in the first process starts no form; it goes straight to
                            // releasing the mutex.
                            if (args[0] == "/HaltAll")
                            {
                                haltAll = true;
                            }
                        }
                        else
                        {
                            parameter = false;
                        }

                        // Run UOPT unless halting.
                        if (haltAll == false)
                        {
                            CDControl cdControl = new CDControl();

                            string cdTag = "";
                            // If GetCDTag reports failure, power is cut before the form exists;
                            // UOPT_Load later puts it back on if CheckDriverState reports it cut.
                            if (!cdControl.GetCDTag(out cdTag))
                            {
                                cdControl.CutOffCDPower();
                            }

                            System.Windows.Forms.Application.EnableVisualStyles();
                            System.Windows.Forms.Application.DoEvents();
                            System.Windows.Forms.Application.Run(new UOPT());
                        }
                    }

                    instance.ReleaseMutex();

                    EndCallDriver();
                }
                else
                {
                    // A second process never runs the form: it maps /OFF to command 1, /ON to 2
                    // and /HaltAll to 3 and sends it as message 510 to the window titled UOPT.
                    if (args.Length > 0)
                    {
                        // Forward the command to the running instance.
                        switch (args[0])
                        {
                            case "/OFF":
                                {
                                    System.IntPtr hWnd = FindWindow(null, "UOPT");
                                    SendMessage(hWnd.ToInt32(), 510, 1, 0);
                                }
                                break;

                            case "/ON":
                                {
                                    System.IntPtr hWnd = FindWindow(null, "UOPT");
                                    SendMessage(hWnd.ToInt32(), 510, 2, 0);
                                }
                                break;

                            case "/HaltAll":
                                {
                                    System.IntPtr hWnd = FindWindow(null, "UOPT");
                                    SendMessage(hWnd.ToInt32(), 510, 3, 0);
                                }
                                break;

                            default:
                                {
                                    System.IntPtr hWnd = FindWindow(null, "UOPT");
                                    SendMessage(hWnd.ToInt32(), 510, 2, 0);
                                }
                                break;
                        }
                    }
                }
            }
            catch
            { }
		}

        /// <summary>
        /// The mode is closed and the initiative flag cleared, the tag and driver state read, any
        /// cut power restored and the tag reread, the UI set by a silent PowerItemChange, the mode
        /// chosen from parameter, and only then timerStateWatch started, so no cut-off is armed
        /// before power and mode are settled.
        /// </summary>
        private void UOPT_Load(object sender, System.EventArgs e)
		{
            try
            {
                this.Hide();

                WTSRegisterSessionNotification(this.Handle, 0);

                // Process UOPT close function
                UOPTClose();

                // Set initiative power-off false.
                Setting.SaveInitiativePowerOff(false);

                // Write CD ID.
                WriteCDID();

                CDControl cdControl = new CDControl();

                // Get CD tag.
                string cdTag = "";
                cdControl.GetCDTag(out cdTag);
                driverState.cdTag = cdTag;

                driverState.CheckDriverState();

                // For resume from Power-off.
                if (driverState.isPowerCutOff)
                {
                    driverState.PutOnPower();

                    // The drive has no tag while its power is cut: read it again now that it is on.
                    cdControl.GetCDTag(out cdTag);
                    driverState.cdTag = cdTag;
                }

                // Change Power items contents on Notify Icon and PopUp Menu.
                PowerItemChange();

                if (parameter)
	           	{
					UOPTOpen();
				}
				else
				{
					UOPTClose();
				}

                System.Windows.Forms.Application.DoEvents();

                // Check Pc is Desktop or NoteBook
                if (IsDeskTop())
                {
                    this.notifyIconUOPT.Visible = true;
                }
                else
                {
                    this.timerNotifyIcon.Enabled = true;
                }

                System.Windows.Forms.Application.DoEvents();
              
                // Run timer for watch CD tray state.
                this.timerStateWatch.Enabled = true;
            }
            catch
            { }
        }

		[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			try
			{
			    // Device change (537) and UOPT command (510) messages.
                if ((m.Msg == 537) || (m.Msg == 510))
				{
                    switch (m.WParam.ToInt32())
					{     
                        case 32768: // Insert Media
							if(driverState.isLogOn)
							{
								timerMediaState.Enabled = false;

								DriverState.isRemoveMedia = false;

								timerMediaState.Enabled = true;
							}
							break;

                        case 32772: // Media Remove                                
							if(driverState.isLogOn)
							{
								timerMediaState.Enabled = false;

								DriverState.isRemoveMedia = true;

								CDDoorTime = 0;

								timerMediaState.Enabled = true;
							}
							break;
						
						// Command 1 => UOPTOpen()
						case 1:
							// Command 1 restores any cut power before opening the mode;
							// timerStateWatch can then cut power again once the drive is empty and
							// its door closed.
							if(driverState.isAdministrator && (m.Msg == 510))
							{
								if(driverState.isPowerCutOff)
								{
									driverState.PutOnPower();
									PowerItemChange();

									Setting.SaveInitiativePowerOff(false);
								}
								UOPTOpen();
							}
							break;

						case 2: // Command 2 => UOPTClose()
							if(driverState.isAdministrator && (m.Msg == 510))
							{
								if(driverState.isPowerCutOff)
								{
									driverState.PutOnPower();
									PowerItemChange();

									Setting.SaveInitiativePowerOff(false);
								}
								UOPTClose();
							}
							break;

						case 3: // Command 3 => halt all
							if(m.Msg == 510)
							{
								// Power goes back on before Close, which ends Application.Run in
								// Main, so halting leaves the drive powered.
								driverState.PutOnPower();
								this.Close();
							}
							break;
					}// switch
					this.Invalidate();
				}

                //WM_WTSSESSION_CHANGE
				if(m.Msg == UOPTMessage.WM_WTSSESSION_CHANGE)
				{
                    switch (m.WParam.ToInt32())
					{
                        case UOPTMessage.WTS_SESSION_LOGOFF:
							// Logging off stops a pending cut-off, and with isLogOn false
							// timerStateWatch and the media cases do nothing.
							driverState.isLogOn = false;
							timerUOPT.Enabled = false;
							break;

                        case UOPTMessage.WTS_SESSION_UNLOCK://session  unlock
							if(connect)
							{
								driverState.isLogOn = true;
								timerMediaState.Enabled = false;

								DriverState.isRemoveMedia = false;

								timerMediaState.Enabled = true;
							}
							break;

                        case UOPTMessage.WTS_CONSOLE_CONNECT:
							driverState.isLogOn = true;
							connect = true;
							timerMediaState.Enabled = false;

							DriverState.isRemoveMedia = false;

							timerMediaState.Enabled = true;
							break;

                        case UOPTMessage.WTS_CONSOLE_DISCONNECT:
							connect = false;
							break;
					}
					this.Invalidate();
				}

                //Status Change
                if (m.Msg == UOPTMessage.WM_POWERBROADCAST)
                {
                    switch (m.WParam.ToInt32())
                    {
                        /// Power source change to AC to Battery or Battery to AC.
                        case UOPTMessage.PBT_APMPOWERSTATUSCHANGE:  
                            if(driverState.isLogOn && driverState.isUOPTopen)
                            {
                                driverState.CheckACState();
                            }
                            break;

                        /// Enter standby status.
                        case UOPTMessage.PBT_APMQUERYSUSPEND:
                        // Both messages stop every System.Timers timer and close the balloon.
                        // Resume, or a refused suspend, restarts only the watch and power-check
                        // timers. The state watch re-enables timerUOPT, and media events
                        // re-enable timerMediaState.
                        case UOPTMessage.PBT_APMSUSPEND:
                            SystemSleep();
                            break;

                        /// Resume from standby status.
                        case UOPTMessage.PBT_APMRESUMESUSPEND:
                        case 18: // PBT_APMRESUMEAUTOMATIC
                        case 2: // PBT_APMQUERYSUSPENDFAILED
                            SystemResume();
                            break;
                    }
                    this.Invalidate();
                }

                // Pass through others message to WndProc.
				base.WndProc(ref m);
			}
			catch
			{
                /* Do nothing*/
			}
		}

		/// <summary>
		/// Runs on a pool thread about 30 s after timerStateWatch armed it. Media and door are
		/// checked again, and the cut-off needs all four conditions: no media, door closed, power
		/// on, mode open.
		/// </summary>
		private void timerUOPT_Tick(object sender, System.Timers.ElapsedEventArgs e)
		{
            // 2 = eject not possible
            int ret = 2;

			try
			{
				// Get CD tag.
				CDControl cdControl = new CDControl();

				string cdTag = "";
				cdControl.GetCDTag(out cdTag);
				driverState.cdTag = cdTag;

				driverState.CheckCDMedia();
				driverState.CheckCDdoor();

				if(driverState.isNoMedia
				   && (!driverState.isCDdoorOpen) 
				   && (!driverState.isPowerCutOff)
				   && driverState.isUOPTopen)
				{
					// Unlike CDPowerChange there is no registry fallback: if CDControl finds no
					// instance the eject is skipped, ret stays 2 and power stays on.
					if(cdInstance == "")
					{
						string instance = "";
						cdControl.GetCDInstance(out instance);
						cdInstance = instance;
					}

					if(cdInstance != "")
					{
						int count = 0;
						// Up to 10 attempts, each after a 200 ms sleep, so about 2 s of waiting
						// before giving up on return value 2.
						while(ret == 2 && count < 10)
						{
							count += 1;
							System.Threading.Thread.Sleep(200);

							ret = CMcdEject(cdInstance.Remove(cdInstance.Length - 2, 2), 
								            cdTag);
						}
					}

                    if (ret != 2)
					{
						if (driverState.CutOffPower())
						{
							PowerItemChange();
						}
					}
				}

				// A pass that completes disables the timer whatever the outcome; timerStateWatch
				// re-arms it while the door stays closed.
				timerUOPT.Enabled = false;
			}
			catch
			{
				/* Do nothing*/
			}
		}


		/// <summary>
		/// Watch CD Tray State timer
		/// </summary>
        private void timerStateWatch_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // m_StateCounter counts skipped ticks and is reset only here. From the sixth skip
                // on (old values 0 to 4 fail the test), a skip that finds the door open sets the
                // event and zeroes the counter, so the next tick runs even while an earlier one is
                // busy.
                if (!this.m_StateEvent.WaitOne(0, false))
                {
                    if (this.m_StateCounter++ > 4)
                    {
                        if (driverState.isCDdoorOpen)
                        {
                            this.m_StateEvent.Set();
                            this.m_StateCounter = 0;
                        }
                    }
   
                    // This early return skips the Set at the end, so the event stays unset until
                    // the running tick finishes or the forced Set above.
                    return;
                }
                else
                {
                    if (driverState.isLogOn)
                    {
                        if (!driverState.isPowerCutOff && driverState.isUOPTopen)
                        {
                            if (driverState.isCDdoorOpen)
                            {
                                // With the door open, CheckCDdoor runs only when m_StateCounter2
                                // passes 9, so every tenth tick, about 10 s at the 1 s interval.
                                this.m_StateCounter2++;
                                if (this.m_StateCounter2 > 9)
                                {
                                    driverState.CheckCDdoor();
                                    this.m_StateCounter2 = 0;
                                }

                                // Once the door reads closed, the handle for the drive named by
                                // the tag is released and the count starts over.
                                if (!driverState.isCDdoorOpen)
                                {
                                    string szDrive = "";
                                    CDControl cdControl = new CDControl();

                                    cdControl.GetCDTag(out szDrive);
                                    try
                                    {
                                        ReleaseDriveHandle(szDrive);
                                    }
                                    catch
                                    { }
                                    this.m_StateCounter2 = 0;
                                }
                            }
                            else
                            {
                                this.m_StateCounter2 = 0;
                            }

                            // Arms timerUOPT only while the door is closed, so a door left open
                            // keeps the cut-off from being attempted.
                            timerUOPT.Enabled = !driverState.isCDdoorOpen;
                        }
                        else
                        {
                            timerUOPT.Enabled = false;
                        }
                    }
                }
            }
            catch
            { }

            // Reached after the normal path and after a caught exception, letting the next tick
            // through.
            this.m_StateEvent.Set();
        }

		/// <summary>
		/// Check CD media state timer
		/// </summary>
		private void timerMediaState_Tick(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				if(!this.m_MediaEvent.WaitOne(0, false))
				{
					return;
				}
				else
				{
					/// if insert media
					if(!DriverState.isRemoveMedia)
					{
						timerMediaState.Enabled = false;
						CDDoorTime = 0;
						driverState.CheckCDMedia();
					}
					else
					{//else Remove media
						// After a removal the check waits until driverState reports the door open
						// or CDDoorTime passes 4; with the door closed the first five ticks count
						// it from 0 up to 5 and the sixth, about 6 s after the removal, runs the
						// check.
						if(driverState.isCDdoorOpen || CDDoorTime > 4)
						{
							timerMediaState.Enabled = false;
							CDDoorTime = 0;
							driverState.CheckCDMedia();
						}
						else
						{
							CDDoorTime += 1;
						}
					}
				}
			}
			catch
			{
				timerMediaState.Enabled = false;
			}

			this.m_MediaEvent.Set();
		}
		
		/// <summary>
		/// Change Power items contents on Notify Icon and PopUp Menu.
		/// </summary>
		public void PowerItemChange()
		{
			// Called on the UI thread and also from timerUOPT_Tick and timerCheckCDPower_Tick on
			// pool threads. Updates the second menu item, tray icon and tooltip, and shows a
			// balloon unless this is the first call or ReadBalloonSetting returns false.
			if(driverState.isPowerCutOff)
			{
                this.menuItem2.Text = StringTable.MENU_POWERON;
				notifyIconUOPT.Icon = mTrayIconCutOff;

                notifyIconUOPT.Text = StringTable.TIP_CUTOFF;

				System.Windows.Forms.Application.DoEvents();

				// 0 = CD power off
				currentPowerState = 0;

				// Show Cut off or Put on balloon clew.
				if(!isStartup)
				{
					// Read notification setting.
					if(Setting.ReadBalloonSetting())
					{
						balloonClewContent = 0;
						System.Threading.Thread balloonThread = new System.Threading.Thread(new System.Threading.ThreadStart(BalloonClewThread));
						balloonThread.Start();
					}
				}
				else
				{
					isStartup = false;
				}
			}
			else
			{
                this.menuItem2.Text = StringTable.MENU_POWEROFF;
				notifyIconUOPT.Icon = mTrayIconPutOn;

                notifyIconUOPT.Text = StringTable.TIP_PUTON;

				System.Windows.Forms.Application.DoEvents();

				// 1 = CD power on
				currentPowerState = 1;

				// Show Cut off or Put on balloon clew.
				if(!isStartup)
				{
					// Read notification setting.
					if(Setting.ReadBalloonSetting())
					{
						balloonClewContent = 1;

						System.Threading.Thread balloonThread = new System.Threading.Thread(new System.Threading.ThreadStart(BalloonClewThread));
						balloonThread.Start();
					}
					isStartup = false;
				}
				else
				{
					isStartup = false;
				}
			}
        }

        private void menuItemDesktop_Click(object sender, EventArgs e)
        {
            if (DriverState.isDesktopInformOpen == false)
            {
                DesktopInform desktopInformWindow = new DesktopInform();
                 DriverState.isDesktopInformOpen = true;
                desktopInformWindow.ShowDialog();
                desktopInformWindow.Dispose();
            }
        }


        private void UOPT_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            WTSUnRegisterSessionNotification(this.Handle);
        }

        private void timerCheckCDPower_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Every 10 s the power state is read again; only a change from the value held
                // before the check updates the menu and icon and may show a balloon.
                bool beforeState = driverState.isPowerCutOff;

                // Get CD Power state.
                driverState.CheckCDPower();

                // Alwary check and change Meun Item on Notify Icon.
                if (beforeState != driverState.isPowerCutOff)
                {
                    PowerItemChange();
                }
            }
            catch
            { }
        }

        private void SystemSleep()
        {
            // Only the System.Timers timers are stopped; timerNotifyIcon is a Forms timer and is
            // left as it is.
            this.timerUOPT.Enabled = false;
            this.timerStateWatch.Enabled = false;
            this.timerMediaState.Enabled = false;
            this.timerCheckCDPower.Enabled = false;
            
            // Check clew already exist or not.
            if (clew != null)
            {
                clew.Close();
                clew = null;
            }
        }

        private void SystemResume()
        {
            this.timerStateWatch.Enabled = true;
            this.timerCheckCDPower.Enabled = true;
        }

        private void BalloonClewThread()
        {
            // Runs on its own thread: any earlier balloon is closed first, then the new one blocks
            // this thread in ShowDialog until it closes.
            if (clew != null)
            {
                clew.Close();
                clew = null;
            }

            clew = new BalloonClew(balloonClewContent);
            clew.ShowDialog();
        }

        private void timerNotifyIcon_Tick(object sender, EventArgs e)
        {
            if (IsDeskTop())
            {
                // This Tick runs on the UI thread, so the one-second sleep holds the UI thread
                // before the icon is shown; the timer then stops.
                System.Threading.Thread.Sleep(1000);
                this.notifyIconUOPT.Visible = true;
                this.timerNotifyIcon.Enabled = false;
            }
        }

        #region Const for UOPT Form

        /// <summary>
        /// Ticks of timerMediaState since a media removal; WndProc and the media tick reset it to
        /// 0.
        /// </summary>
        private int CDDoorTime =             0;

        private int m_StateCounter =         0;
        private int m_StateCounter2 =        0;

        #endregion const for UOPT Form
    }
}

/*
 * Keeps a snapshot of drive power, media, door and AC state in instance fields; each Check or
 * power method builds a new CDControl or ACState, queries it, and overwrites the matching field.
 * Door and media queries use m_cdTag, which a caller sets through cdTag; while it is empty the
 * door reads as open. The public static flags are shared by every instance and track open windows
 * and a pending media removal.
 */
using System.Windows.Forms;

namespace Sony.PELVOVAN.Utility.OPS
{
	/// <summary>
	/// DriverState の概要の説明です。
	/// </summary>
	public class DriverState
	{
		private bool m_isNoMedia;
		private bool m_isAConline;
		private bool m_isPowerCutOff;
		private bool m_isCDdoorOpen;
		/// <summary>
		/// These two start true, unlike the other flags, which start false.
		/// </summary>
		private bool m_isUOPTopen = true;
		private bool m_isLogOn = true;
		private bool m_isAdministrator;
		private string m_cdTag = "";

		public static bool isBalloonClewOpen;
		public static bool isDesktopInformOpen;
		public static bool isRemoveMedia;
		public static bool isCutOffClewOpen; 

		public bool isNoMedia
		{
			get
			{
				return m_isNoMedia;
			}
			set
			{
				m_isNoMedia = value;
			}
		}

		public bool isAConline
		{
			get
			{
				return m_isAConline;
			}
			set
			{
				m_isAConline = value;
			}
		}

		public bool isPowerCutOff
		{
			get
			{
				return m_isPowerCutOff;
			}
			set
			{
				m_isPowerCutOff = value;
			}
		}

		public bool isCDdoorOpen
		{
			get
			{
				return m_isCDdoorOpen;
			}
			set
			{
				m_isCDdoorOpen = value;
			}
		}

		public bool isUOPTopen
		{
			get
			{
				return m_isUOPTopen ;
			}
			set
			{
				m_isUOPTopen = value;
			}
		}

		public bool isLogOn
		{
			get
			{
				return m_isLogOn;
			}
			set
			{
				m_isLogOn = value;
			}
		}

		public bool isAdministrator
		{
			get
			{
				// The getter returns true whatever was assigned.
				return true;
			}
			set
			{
				m_isAdministrator = value;
			}
		}

		public string cdTag
		{
			get
			{
				return m_cdTag;
			}
			set
			{
				m_cdTag = value;
			}
		}

      
		/// <summary>
		/// consider CD/DVD power state and media state at one time
		/// </summary>
		public void CheckDriverState()
		{
			CDControl cdControl = new CDControl();
			ACState acState = new ACState();

			m_isPowerCutOff = cdControl.GetCDPower();

			// A drive with its power cut is recorded as having no media without being queried.
			if(m_isPowerCutOff == true)
			{
				m_isNoMedia = true;
			}
			else
			{
				m_isNoMedia = cdControl.GetMediaState(m_cdTag);
			}

			m_isCDdoorOpen = cdControl.GetCDdoorState(m_cdTag);
			m_isAConline = acState.GetACLineState();
		}

		/// <summary>
		/// consider AC state only
		/// </summary>
		public void CheckACState()
		{
			ACState acState = new ACState();
			m_isAConline = acState.GetACLineState();
		}
		
		
		/// <summary>
		/// Set CD/DVD power
		/// </summary>
		public bool PutOnPower()
		{
			CDControl cdControl = new CDControl();

			if (cdControl.PutOnCDPower() == true)
			{
				m_isPowerCutOff = false;
				return true;
			}
			else
			{
				// A failed power-on is recorded as cut off, whatever the drive's real state.
				m_isPowerCutOff = true;
				return false;
			}
		}

		/// <summary>
		/// Set CD/DVD power
		/// </summary>
		public bool CutOffPower()
		{
			CDControl cdControl = new CDControl();
			if (cdControl.CutOffCDPower() == true)
			{
				m_isPowerCutOff = true;
				return true;
			}
			else
			{
				// Likewise a failed cut-off is recorded as powered on.
				m_isPowerCutOff = false;
				return false;
			}
		}
		
		/// <summary>
		/// Check CD/DVD Power
		/// </summary>
		public void CheckCDPower()
		{
			CDControl cdControl = new CDControl();
			m_isPowerCutOff = cdControl.GetCDPower();
		}

		/// <summary>
		/// Check CD/DVD Door
		/// </summary>
		public void CheckCDdoor()
		{
			// Any exception from the door query is swallowed, so m_isCDdoorOpen keeps its previous
			// value.
			try
			{
				CDControl cdControl = new CDControl();
				m_isCDdoorOpen = cdControl.GetCDdoorState(m_cdTag);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Open CD/DVD Door
		/// </summary>
		public void EjectCDdoor()
		{
			CDControl cdControl = new CDControl();
			cdControl.CDdoorOpen();
		}

		/// <summary>
		/// Check CD/DVD Media State
		/// </summary>
		public void CheckCDMedia()
		{
			CDControl cdControl = new CDControl();

			// This reads the door state from the last CheckCDdoor or CheckDriverState, so that
			// call should come first; a pending removal with the door closed just clears the flag
			// and leaves m_isNoMedia unchanged.
			if (isRemoveMedia && !m_isCDdoorOpen)
			{
				isRemoveMedia = false;
				return;
			}

			isRemoveMedia = false;

			if(m_isPowerCutOff == true)
			{
				m_isNoMedia = true;
			}
			else
			{
				m_isNoMedia = cdControl.GetMediaState(m_cdTag);
			}
		}
	}
}

/*
 * Holds every localized UI string and the font family and size as public static fields that forms
 * read directly. LoadStringResource fills them from the resources embedded under this class's full
 * name, with ResourceManager picking the set for the current UI culture and falling back to the
 * neutral one. Until it runs, each field is string.Empty; a key absent from every set becomes null
 * instead. Each field takes the value of the resource key of the same name.
 */
using System;
using System.Reflection;
using System.Resources;

namespace Sony.PELVOVAN.Utility.OPS
{
	/// <summary>
	/// StringTable の概要の説明です。
	/// </summary>
	public class StringTable
	{
		/// <summary>
		/// Title used by BalloonClew and CutOffPowerClew for their windows.
		/// </summary>
		public static string SETTING_DLG_TITLE = string.Empty;
		public static string OPT_DLG_TITLE = string.Empty;

		/// <summary>
		/// Label, checkbox and button texts of CutOffPowerClew.
		/// </summary>
		public static string CUTOFF_DLG_LABEL = string.Empty;
		public static string CUTOFF_DLG_CHECKBOX = string.Empty;
		public static string CUTOFF_DLG_OK = string.Empty;

		public static string ALERT_DLG_TITLE = string.Empty;
		public static string ALERT_DLG_ENABLE = string.Empty;
		public static string ALERT_DLG_DURATION	= string.Empty;
		public static string ALERT_DLG_DURATION_LABEL1 = string.Empty;
		public static string ALERT_DLG_DURATION_LABEL2 = string.Empty;
		public static string ALERT_DLG_DURATION_3S = string.Empty;
		public static string ALERT_DLG_DURATION_15S = string.Empty;
		public static string ALERT_DLG_DURATION_30S = string.Empty;
		public static string ALERT_DLG_TRANS = string.Empty;
		public static string ALERT_DLG_TRANS_LABEL1	= string.Empty;
		public static string ALERT_DLG_TRANS_LABEL2 = string.Empty;
		public static string ALERT_DLG_OK = string.Empty;
		public static string ALERT_DLG_PREVIEW = string.Empty;
		public static string ALERT_DLG_CANCEL = string.Empty;
		public static string COM_SECOND = string.Empty;

		public static string TIP_CUTOFF = string.Empty;
		public static string TIP_PUTON = string.Empty;
		/// <summary>
		/// BalloonClew picks one of these by its content code: 0 and any unknown code use
		/// CLEW_CUTOFF, 1 uses CLEW_PUTON, 2 uses CLEW_CDPLAYING.
		/// </summary>
		public static string CLEW_CUTOFF = string.Empty;
		public static string CLEW_PUTON = string.Empty;
		public static string CLEW_CDPLAYING = string.Empty;

		public static string MENU_EJECT	= string.Empty;
		public static string MENU_POWEROFF = string.Empty;
		public static string MENU_POWERON = string.Empty;
		public static string MENU_SETTING = string.Empty;
		public static string MENU_POWER = string.Empty;
		public static string MENU_DESKTOP = string.Empty;

        /// <summary>
        /// Applied to controls at Load in place of the designer fonts.
        /// </summary>
        public static string FONT_FAMILY = string.Empty;
        /// <summary>
        /// Kept as text and parsed by each form with Convert.ToSingle, so it must hold a number
        /// such as "9" in the current culture's format.
        /// </summary>
        public static string FONT_SIZE = string.Empty;

		//************************************************************************
		// Function    :	LoadStringResource
		// Description :	Load String Resource according to Enviroment CurrentUICulture
        // Return      :	void
        //************************************************************************
		public static void LoadStringResource()
		{
            // Constructing ResourceManager does not read resources; a missing resource set
            // surfaces as an exception from the first GetString call.
            try
            {
                // Load specific language resource
                ResourceManager resourceStrings = new ResourceManager("Sony.PELVOVAN.Utility.OPS.StringTable", Assembly.GetExecutingAssembly());

                // Get specific language string and initialize
                SETTING_DLG_TITLE = resourceStrings.GetString("SETTING_DLG_TITLE");
                // Assignments run in order, so after an exception the fields already assigned keep
                // their new values and the rest keep their old ones.
                OPT_DLG_TITLE = resourceStrings.GetString("OPT_DLG_TITLE");

                CUTOFF_DLG_LABEL = resourceStrings.GetString("CUTOFF_DLG_LABEL");
                CUTOFF_DLG_CHECKBOX = resourceStrings.GetString("CUTOFF_DLG_CHECKBOX");
                CUTOFF_DLG_OK = resourceStrings.GetString("CUTOFF_DLG_OK");

                ALERT_DLG_TITLE = resourceStrings.GetString("ALERT_DLG_TITLE");
                ALERT_DLG_ENABLE = resourceStrings.GetString("ALERT_DLG_ENABLE");
                ALERT_DLG_DURATION = resourceStrings.GetString("ALERT_DLG_DURATION");
                ALERT_DLG_DURATION_LABEL1 = resourceStrings.GetString("ALERT_DLG_DURATION_LABEL1");
                ALERT_DLG_DURATION_LABEL2 = resourceStrings.GetString("ALERT_DLG_DURATION_LABEL2");
                ALERT_DLG_DURATION_3S = resourceStrings.GetString("ALERT_DLG_DURATION_3S");
                ALERT_DLG_DURATION_15S = resourceStrings.GetString("ALERT_DLG_DURATION_15S");
                ALERT_DLG_DURATION_30S = resourceStrings.GetString("ALERT_DLG_DURATION_30S");
                ALERT_DLG_TRANS = resourceStrings.GetString("ALERT_DLG_TRANS");
                ALERT_DLG_TRANS_LABEL1 = resourceStrings.GetString("ALERT_DLG_TRANS_LABEL1");
                ALERT_DLG_TRANS_LABEL2 = resourceStrings.GetString("ALERT_DLG_TRANS_LABEL2");
                ALERT_DLG_OK = resourceStrings.GetString("ALERT_DLG_OK");
                ALERT_DLG_PREVIEW = resourceStrings.GetString("ALERT_DLG_PREVIEW");
                ALERT_DLG_CANCEL = resourceStrings.GetString("ALERT_DLG_CANCEL");
                COM_SECOND = resourceStrings.GetString("COM_SECOND");

                TIP_CUTOFF = resourceStrings.GetString("TIP_CUTOFF");
                TIP_PUTON = resourceStrings.GetString("TIP_PUTON");
                CLEW_CUTOFF = resourceStrings.GetString("CLEW_CUTOFF");
                CLEW_PUTON = resourceStrings.GetString("CLEW_PUTON");
                CLEW_CDPLAYING = resourceStrings.GetString("CLEW_CDPLAYING");

                MENU_EJECT = resourceStrings.GetString("MENU_EJECT");
                MENU_POWEROFF = resourceStrings.GetString("MENU_POWEROFF");
                MENU_POWERON = resourceStrings.GetString("MENU_POWERON");
                MENU_SETTING = resourceStrings.GetString("MENU_SETTING");
                MENU_POWER = resourceStrings.GetString("MENU_POWER");
                MENU_DESKTOP = resourceStrings.GetString("MENU_DESKTOP");

                // Passed as the family name to new Font; an unknown name makes the Font fall back
                // to a default family rather than fail.
                FONT_FAMILY = resourceStrings.GetString("FONT_FAMILY");
                FONT_SIZE = resourceStrings.GetString("FONT_SIZE");
            }
            catch (Exception e)
            {
                // The error is only written to the console and not rethrown, so the caller
                // continues with whatever strings were loaded.
                Console.WriteLine("StringTable Error :" + e.Message);
            }
		}
	}
}

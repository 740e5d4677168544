/*
 * Keeps the utility's own flags and numbers as values under one key in the local-machine registry
 * hive, and reads power-policy and drive entries stored beside them. The flag and notice readers
 * create a missing key or value with its default and return that default, so the first read leaves
 * the value in place for later ones. Every method opens its own key rather than keeping one, so
 * nothing is cached and the methods can be called in any order. The boolean readers turn any
 * exception into true, the boolean savers return false on failure, and the notice methods let
 * exceptions reach the caller.
 */
using System;

using Microsoft.Win32;
using System.Windows.Forms;

namespace Sony.PELVOVAN.Utility.OPS
{
    public class Setting
    {
        /// <summary>
        /// Path under HKEY_LOCAL_MACHINE shared by most methods here. OpenSubKey with write access
        /// and CreateSubKey both ask to write, so these calls can throw when the process may not
        /// write to that hive.
        /// </summary>
        private const string REGEDIT_SETTING_PATH		 = @"software\Sony Corporation\SonyPowerCfg";
        private const string REGEDIT_SETTING_NAME		 = @"UOPTTimeSetting";
        /// <summary>
        /// Read by ReadClewSetting, which creates it as true when absent; SaveClewSetting only ever
        /// writes false to it.
        /// </summary>
        private const string CLEW_SETTING_NAME			 = @"IsBalloon";
        private const string BALLOON_SETTING_NAME        = "IsDesktop";

        private const int DEFAULT_TIME = 30000;

        /// <summary>
        /// Returns whether the warning dialog should be shown. A bool passed to SetValue is stored
        /// as its text, True or False, which Convert.ToBoolean parses back; for example a stored
        /// False returns false. A missing key, a missing value or any exception all give true.
        /// </summary>
        public static bool ReadClewSetting()
        {
            RegistryKey regKeyForRead = null;
            RegistryKey regKeyForWrite = null;

            try
            {
                // Opened writable so that a missing value can be written back on the same handle
                // further down.
                regKeyForRead = Registry.LocalMachine.OpenSubKey(REGEDIT_SETTING_PATH, true);

                if (regKeyForRead == null)
                {
                    regKeyForWrite = Registry.LocalMachine.CreateSubKey(REGEDIT_SETTING_PATH);
                    if (regKeyForWrite == null)
                    {
                        return true;
                    }

                    regKeyForWrite.SetValue(CLEW_SETTING_NAME, true);
                    return true;
                }

                //read the regedit.
                if (regKeyForRead.GetValue(CLEW_SETTING_NAME) == null)
                {
                    regKeyForRead.SetValue(CLEW_SETTING_NAME, true);
                    return true;
                }
                else
                {
                    return Convert.ToBoolean(regKeyForRead.GetValue(CLEW_SETTING_NAME));
                }
            }
            catch
            {
                // Also covers unreadable text: a stored yes makes Convert.ToBoolean throw
                // FormatException, so the result is true.
                return true;
            }
            finally
            {
                if (regKeyForRead != null)
                {
                    regKeyForRead.Close();
                }
                if (regKeyForWrite != null)
                {
                    regKeyForWrite.Close();
                }
            }
        }

        /// <summary>
        /// Turns the warning off by writing false, after which CDPowerChange skips the dialog. On
        /// an exception its full text, stack trace included, is shown in a message box and false is
        /// returned.
        /// </summary>
        public static bool SaveClewSetting()
        {
            RegistryKey regKeyForWrite = null;

            try
            {
                regKeyForWrite = Registry.LocalMachine.CreateSubKey(REGEDIT_SETTING_PATH);
                if (regKeyForWrite != null)
                {
                    regKeyForWrite.SetValue(CLEW_SETTING_NAME, false);
                }
                regKeyForWrite.Close();

                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(Convert.ToString(e));

                if (regKeyForWrite != null)
                {
                    regKeyForWrite.Close();
                }

                return false;
            }

        }

        /// <summary>
        /// Returns the two notice values, writing the defaults 7 and 20 for any that is missing; on
        /// a fresh key both are written and 7 and 20 come back, while a stored 15 for the first is
        /// returned as is. Ints are stored as DWORD values. There is no try block, so a registry
        /// error or an unconvertible value throws to the caller.
        /// </summary>
        public static void ReadNoticeSetting(out int noticeTime, out int noticeClarity)
        {
            RegistryKey regKeyForWrite = null;

            regKeyForWrite = Registry.LocalMachine.CreateSubKey(REGEDIT_SETTING_PATH);
            if (regKeyForWrite != null)
            {
                if (regKeyForWrite.GetValue("NoticeTimeSetting") == null)
                {
                    regKeyForWrite.SetValue("NoticeTimeSetting", 7);
                    noticeTime = 7;
                }
                else
                {
                    noticeTime = Convert.ToInt32(regKeyForWrite.GetValue("NoticeTimeSetting"));
                }

                if (regKeyForWrite.GetValue("NoticeClaritySetting") == null)
                {
                    regKeyForWrite.SetValue("NoticeClaritySetting", 20);
                    noticeClarity = 20;
                }
                else
                {
                    noticeClarity = Convert.ToInt32(regKeyForWrite.GetValue("NoticeClaritySetting"));
                }
            }
            else
            {
                noticeTime = 7;
                noticeClarity = 20;
            }

            if (regKeyForWrite != null)
            {
                regKeyForWrite.Close();
            }

        }

        /// <summary>
        /// Stores both numbers as given, with no range check, overwriting earlier values; nothing
        /// is written if the key cannot be created, and errors reach the caller.
        /// </summary>
        public static void SaveNoticeSetting(int noticeTime, int noticeClarity)
        {
            RegistryKey regKeyForWrite = null;

            regKeyForWrite = Registry.LocalMachine.CreateSubKey(REGEDIT_SETTING_PATH);
            if (regKeyForWrite != null)
            {
                regKeyForWrite.SetValue("NoticeTimeSetting", noticeTime);
                regKeyForWrite.SetValue("NoticeClaritySetting", noticeClarity);
                regKeyForWrite.Close();
            }

        }

        /// <summary>
        /// Same pattern as ReadClewSetting for the IsDesktop value: true for a missing key, a
        /// missing value or any exception, else the parsed stored text. PowerItemChange shows its
        /// balloon only when this returns true.
        /// </summary>
        public static bool ReadBalloonSetting()
        {
            RegistryKey regKeyForRead = null;
            RegistryKey regKeyForWrite = null;

            try
            {
                regKeyForRead = Registry.LocalMachine.OpenSubKey(REGEDIT_SETTING_PATH, true);

                if (regKeyForRead == null)
                {
                    regKeyForWrite = Registry.LocalMachine.CreateSubKey(REGEDIT_SETTING_PATH);
                    if (regKeyForWrite == null)
                    {
                        return true;
                    }

                    regKeyForWrite.SetValue(BALLOON_SETTING_NAME, true);
                    return true;
                }

                //read the regedit.
                if (regKeyForRead.GetValue(BALLOON_SETTING_NAME) == null)
                {
                    regKeyForRead.SetValue(BALLOON_SETTING_NAME, true);
                    return true;
                }
                else
                {
                    return Convert.ToBoolean(regKeyForRead.GetValue(BALLOON_SETTING_NAME));
                }
            }
            catch
            {
                return true;
            }
            finally
            {
                if (regKeyForRead != null)
                {
                    regKeyForRead.Close();
                }
                if (regKeyForWrite != null)
                {
                    regKeyForWrite.Close();
                }
            }
        }

        public static bool SaveBalloonSetting(bool state)
        {
            RegistryKey regKeyForWrite = null;

            try
            {
                regKeyForWrite = Registry.LocalMachine.CreateSubKey(REGEDIT_SETTING_PATH);
                if (regKeyForWrite != null)
                {
                    regKeyForWrite.SetValue(BALLOON_SETTING_NAME, state);
                }
                regKeyForWrite.Close();

                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(Convert.ToString(e));

                if (regKeyForWrite != null)
                {
                    regKeyForWrite.Close();
                }

                return false;
            }

        }

        /// <summary>
        /// Records whether the current power cut came from this program. Errors are silent here,
        /// with false returned, and the calls in UOPT ignore the result.
        /// </summary>
        public static bool SaveInitiativePowerOff(bool state)
        {
            RegistryKey regKeyForWrite = null;

            try
            {
                regKeyForWrite = Registry.LocalMachine.CreateSubKey(REGEDIT_SETTING_PATH);
                if (regKeyForWrite != null)
                {
                    regKeyForWrite.SetValue("InitiativePowerOff", state);
                }
                regKeyForWrite.Close();

                return true;
            }
            catch
            {
                if (regKeyForWrite != null)
                {
                    regKeyForWrite.Close();
                }

                return false;
            }

        }

        /// <summary>
        /// Reads the active policy name from Control Panel\PowerCfg, then param0 and param1 under
        /// PowerPolicies\name\func37 beneath the setting key; a policy of 3 leads to
        /// PowerPolicies\3\func37. True comes back only when both keys open and both values exist.
        /// A missing value makes GetValue return null and ToString throw, so the catch returns
        /// false, possibly with acState already filled.
        /// </summary>
        public static bool CurrentState(out string acState, out string dcState)
        {
            bool stateOk = false;
            acState = "";
            dcState = "";

            string currentPowerPolicy = string.Empty;
            string keyPath            = string.Empty;
            RegistryKey regKeyForRead = null;

            try
            {
                regKeyForRead = Registry.LocalMachine.OpenSubKey(@"Control Panel\PowerCfg", false);
                if (regKeyForRead != null)
                {
                    currentPowerPolicy = regKeyForRead.GetValue("CurrentPowerPolicy").ToString();

                    keyPath = @"Software\Sony Corporation\SonyPowerCfg\PowerPolicies\" + currentPowerPolicy + @"\func37";
                    regKeyForRead.Close();
                    regKeyForRead = null;

                    regKeyForRead = Registry.LocalMachine.OpenSubKey(keyPath, false);
                    if (regKeyForRead != null)
                    {
                        acState = regKeyForRead.GetValue("param0").ToString();
                        dcState = regKeyForRead.GetValue("param1").ToString();
                        regKeyForRead.Close();
                        regKeyForRead = null;

                        stateOk = true;
                    }
                }
            }
            catch
            {
                if (regKeyForRead != null)
                {
                    regKeyForRead.Close();
                }
            }

            return stateOk;
        }

        /// <summary>
        /// Returns 1 only when SPMEnable reads as the text 1, which a DWORD 1 or a string 1 both
        /// give; any other value, a missing key, or a missing value (its null ToString throws)
        /// gives 0. Main runs the form only when this is 1.
        /// </summary>
        public static int VPMState()
        {
            int state = 0;
            string keyValue = string.Empty;
            RegistryKey regKeyForRead = null;

            try
            {
                regKeyForRead = Registry.LocalMachine.OpenSubKey(@"Software\Sony Corporation\SonyPowerCfg",
                                                                 false);
                if (regKeyForRead != null)
                {
                    keyValue = regKeyForRead.GetValue("SPMEnable").ToString();

                    if ("1" == keyValue)
                    {
                        state = 1;
                    }

                    regKeyForRead.Close();
                }
            }
            catch
            {
                state = 0;

                if (regKeyForRead != null)
                {
                    regKeyForRead.Close();
                }
            }

            return state;
        }

        /// <summary>
        /// Keeps the part of DevCdrom after its last backslash, so X\Y\Z gives Z and a value with
        /// no backslash is returned whole. An empty value still returns true with an empty
        /// instance; a missing one throws inside and returns false.
        /// </summary>
        public static bool ReadCDID(out string cdInstance)
        {
            bool isOK = false;
            cdInstance = "";

            string keyValue = string.Empty;
            RegistryKey regKeyForRead = null;

            try
            {
                regKeyForRead = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Sony Corporation\SonyPowerCfg",
                                                                 false);
                if (regKeyForRead != null)
                {
                    keyValue = regKeyForRead.GetValue("DevCdrom").ToString();

                    string[] values = keyValue.Split('\\');
                    cdInstance = values[values.Length - 1];

                    isOK = true;
                    regKeyForRead.Close();
                }
            }
            catch
            {
                if (regKeyForRead != null)
                {
                    regKeyForRead.Close();
                }
            }

            return isOK;
        }
    }
}

/*
 * Makes sure Windows Media Player has an extension entry for a file extension, and creates one for
 * the current user when none exists. Regist first looks for the key under the machine-wide
 * Multimedia path, then under the per-user MediaPlayer path. Only if both are absent does it write
 * a per-user key with Permissions and Runtime set to 1.
 */
using Microsoft.Win32;
using System;

namespace Cometan2
{
    public static class checkRegistry
    {
        const string addKey1 = @"Software\Microsoft\Multimedia\WMPlayer\Extensions\";
        const string addKey2 = @"Software\Microsoft\MediaPlayer\Player\Extensions\";
        const string PERMISSIONS = "Permissions";
        const string RUNTIME = "Runtime";

        /// <summary>
        /// Opens the key read-only only to learn whether it exists and disposes it at once; a null
        /// key name ends in false.
        /// </summary>
        static bool CheckRegedit(string key, bool hklm)
        {
            RegistryKey regist = null;
            try
            {
                if (hklm)
                {
                    regist = Registry.LocalMachine.OpenSubKey(key);
                }
                else
                {
                    regist = Registry.CurrentUser.OpenSubKey(key);
                }

                if (regist != null)
                {
                    regist.Dispose();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.ArgumentNullException)
            {
                if (regist != null)
                    regist.Dispose();
                return false;
            }
        }
        public static void Regist(string ext)
        {
            if (CheckRegedit(addKey1 + ext, true)) { return; }

            if (CheckRegedit(addKey2 + ext, false)) { return; }

            try
            {
                // CreateSubKey also opens an existing key; any failure while creating or writing
                // is swallowed, leaving the extension unregistered.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(addKey2 + ext))
                {
                    key.SetValue(PERMISSIONS, 1);
                    key.SetValue(RUNTIME, 1);
                }
            }
            catch
            {
            }
        }
    }
}

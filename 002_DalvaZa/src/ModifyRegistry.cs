using System;
using Microsoft.Win32;

namespace DalvaZa
{
    /// <summary>
    /// The product's registry values (MachineGUI, LicenseKey, LicenseKeyEmailNotificationService),
    /// kept under the current user's Software\DalvaZa key for the program and the engine alike.
    /// </summary>
    class ModifyRegistry
    {
        private const string SubKey = "Software\\DalvaZa";

        internal ModifyRegistry()
        {
        }

        internal ModifyRegistry(object owner)
        {
        }

        internal string Read(string KeyName)
        {
            using (RegistryKey sk = Registry.CurrentUser.OpenSubKey(SubKey))
            {
                if (sk == null)
                {
                    return null;
                }

                object value = sk.GetValue(KeyName);

                return value == null ? null : value.ToString();
            }
        }

        internal bool Write(string KeyName, string Value)
        {
            using (RegistryKey sk = Registry.CurrentUser.CreateSubKey(SubKey))
            {
                sk.SetValue(KeyName, Value);
            }

            return true;
        }
    }
}

using System;
using Microsoft.Win32;

namespace Rennonex
{
    public static class RegistryManager
    {
        /// <summary>
        /// Creates the key when missing. DWord values are stored as numbers, so true becomes 1.
        /// </summary>
        public static void SetValue(RegistryKey root, string subKey, string name, object value, RegistryValueKind kind)
        {
            using (RegistryKey key = root.CreateSubKey(subKey))
            {
                key.SetValue(name, kind == RegistryValueKind.DWord ? Convert.ToInt32(value) : value, kind);
            }
        }
    }
}

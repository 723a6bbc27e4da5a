using Microsoft.Win32;
using System.Security.Principal;

namespace DeleteRegistry
{
    class Program
    {
        static void Main(string[] args)
        {
            RegistryKey rkLocal = Registry.CurrentUser.OpenSubKey(@"Software\Quataza", true);
            if (rkLocal == null)
                return;
            string[] subkeyNames = rkLocal.GetValueNames();
            foreach (string subName in subkeyNames)
            {
                RegistryKey subKey = rkLocal.OpenSubKey(subName);
                rkLocal.DeleteValue(subName);
            }
        }

    }
}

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
            string[] valueNames = rkLocal.GetValueNames();
            foreach (string valueName in valueNames)
            {
                RegistryKey subKey = rkLocal.OpenSubKey(valueName);
                rkLocal.DeleteValue(valueName);
            }
        }

    }
}

/*
 * Stores one string in the current user's registry under SOFTWARE\VB and VBA Program
 * Settings\SimXUltra\REG, with the value name "REG".
 */
using Microsoft.Win32;

namespace SimPlatesUltra.Core.Utilities.Unlock
{
    public class RegistryStorage
    {
        public static string LoadConfetti()
        {
            return GetRegistryKey().GetValue( "REG", string.Empty ).ToString();
        }

        public static void SaveConfetti( string confetti )
        {
            GetRegistryKey().SetValue( "REG", confetti );
        }

        /// <summary>
        /// CreateSubKey opens each level or creates it if missing, so a load before any save gives
        /// an empty string rather than failing.
        /// </summary>
        private static RegistryKey GetRegistryKey()
        {
            return
                Registry.CurrentUser.CreateSubKey( "SOFTWARE" ).CreateSubKey( "VB and VBA Program Settings" ).
                    CreateSubKey( "SimXUltra" ).
                    CreateSubKey( "REG" );
        }
    }
}

using System.Text.RegularExpressions;
using RegistrationCheck;

namespace SimPlatesUltra.Core.Utilities.Unlock
{
    /// <summary>
    /// Registration state. A code is saved with RegistryStorage only when the registration check
    /// accepts it, and the saved code is checked again at start and at each new session.
    /// </summary>
    public static class UnlockManager
    {
        public const string PurchaseUrl = "http://www.chartviewer.example/buy.htm";
        public const string UpdateAppUrl = "http://www.chartviewer.example/download.htm";

        /// <summary>
        /// A text holds a code when "CONFETTI:" is followed by the code; the unlock form hands the
        /// pasted code over that way, so an empty paste or an ordinary page holds none.
        /// </summary>
        private static readonly Regex confettiPattern = new Regex(@"CONFETTI:\s*([^\s<]+)");

        private static readonly AppInfo appInfo = new AppInfo();
        private static bool? isUnlocked;

        public static AppInfo AppInfo
        {
            get { return appInfo; }
        }

        public static bool ApplicationIsUnlocked
        {
            get
            {
                if (isUnlocked == null)
                {
                    isUnlocked = RegistrationCodeCheck.IsValid(RegistryStorage.LoadConfetti());
                }
                return isUnlocked.Value;
            }
        }

        /// <summary>
        /// The saved code is checked again on the next read of ApplicationIsUnlocked.
        /// </summary>
        public static void ResetSession()
        {
            isUnlocked = null;
        }

        public static bool TextContainsConfetti(string text)
        {
            return confettiPattern.IsMatch(text ?? string.Empty);
        }

        public static bool TryUnlockWithTextThatContainsConfetti(string text)
        {
            Match match = confettiPattern.Match(text ?? string.Empty);
            if (!match.Success || !RegistrationCodeCheck.IsValid(match.Groups[1].Value))
            {
                return false;
            }
            RegistryStorage.SaveConfetti(match.Groups[1].Value);
            ResetSession();
            return true;
        }
    }
}

/*
 * Keeps one shared current user role and exposes it as enable flags and WPF visibilities.
 * Administrator access is granted by checking a six-digit time-based one-time code, and the role
 * is then set from the result.
 */
using Seltevik.Localization;
using OtpNet;
using System;
using System.Windows;

namespace Seltevik.App.Services
{
    public class AccessService
    {
        /// <summary>
        /// Shared by all callers, so GetAdminChallange draws from it only under a lock.
        /// </summary>
        private static readonly Random getrandom = new Random();
        public static AccessService Default { get; } = new AccessService();

        public UserRole Role { get; set; }
        /// <summary>
        /// These comparisons rely on UserRole ordering higher roles above lower ones.
        /// </summary>
        public bool OperatorEnabled { get => Role >= UserRole.Operator; }
        public bool SupervisorEnabled { get => Role >= UserRole.Supervisor; }
        public bool AdminEnabled { get => Role >= UserRole.Administrator; }

        public Visibility OperatorVisible { get => Role >= UserRole.Operator ? Visibility.Visible : Visibility.Collapsed; }
        public Visibility SupervisorVisible { get => Role >= UserRole.Supervisor ? Visibility.Visible : Visibility.Collapsed; }
        public Visibility AdminVisible { get => Role >= UserRole.Administrator ? Visibility.Visible : Visibility.Collapsed; }

        private AccessService()
        {
            Role = UserRole.Operator;
        }

        public int GetAdminChallange()
        {
            lock (getrandom)
            {
                // Next excludes its upper bound, so the first two digits are 0–8 and the last two
                // 1–4. For example, draws 3,7,2,4 give 3724, and a leading 0 gives a value below
                // 1000.
                int result = getrandom.Next(0, 9);
                for (int i = 1; i < 4; i++)
                {
                    result *= 10;
                    if (i < 2)
                        result += getrandom.Next(0, 9);
                    else
                        result += getrandom.Next(1, 5);
                }
                return result;
            }
        }

        public void GetTemporaryAccess(int challange, int result)
        {
            // Zero-padded to six digits to match the TOTP code length, so 4217 becomes "004217".
            string compareResult = $"{result:000000}";

            var key = "REPLACEWITHTOTPSECRETPLACEHOLDER";
            var keyBytes = OtpNet.Base32Encoding.ToBytes(key);
            // The verification window of one step on each side also accepts codes from the
            // previous and next 30-second periods.
            var totp = new Totp(keyBytes);

            // Testwert für den aktuellen 30-Sekunden-Zeitraum berechnen
            var isValid = totp.VerifyTotp(compareResult, out _, new VerificationWindow(1, 1));

            // A failed check sets Operator even if the role was Supervisor before.
            if (isValid)
                Role = UserRole.Administrator;
            else
                Role = UserRole.Operator;
        }
    }
}

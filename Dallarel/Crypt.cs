using System;
using System.Security.Cryptography;
using System.Text;

namespace Vellanex.Dallarel
{
    /// <summary>
    /// Reversible encryption of the saved passwords with the Windows data protection, for the
    /// machine or for the current user. An empty text stays empty.
    /// </summary>
    public static class Crypt
    {
        private static DataProtectionScope Scope(bool machine)
        {
            return machine ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser;
        }

        public static string Encrypt(this string text, bool machine)
        {
            if (String.IsNullOrEmpty(text))
                return "";
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, Scope(machine)));
        }

        public static string Decrypt(this string text, bool machine)
        {
            if (String.IsNullOrEmpty(text))
                return "";
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), null, Scope(machine)));
        }
    }
}

using System;
using System.Security.Cryptography;
using System.Text;

namespace SharpReader.Util {
	/// <summary>
	/// Protects the stored feed and proxy passwords for the current user. The result is base64, so
	/// it can be kept in the XML settings; null stays null.
	/// </summary>
	public class Encryption {
		private static readonly byte[] ENTROPY = Encoding.UTF8.GetBytes("SharpReader");

		public static string Encrypt(string s) {
			if (s == null)
				return null;
			return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(s), ENTROPY, DataProtectionScope.CurrentUser));
		}

		public static string Decrypt(string s) {
			if (s == null)
				return null;
			return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(s), ENTROPY, DataProtectionScope.CurrentUser));
		}
	}
}

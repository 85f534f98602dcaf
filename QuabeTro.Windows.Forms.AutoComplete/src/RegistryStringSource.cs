using System;
using System.Collections;
using Microsoft.Win32;

namespace QuabeTro.Windows.Forms.AutoComplete
{
	/// <summary>
	/// The default string source: a list of strings per namespace, kept in the user's
	/// profile under HKEY_CURRENT_USER\<see cref="Common.RegistrySubkeyName"/>\Strings,
	/// one multi-string value per namespace. All sources of one namespace share the list.
	/// </summary>
	internal sealed class RegistryStringSource : IStringSource
	{
		private const string StringsSubkeyName = Common.RegistrySubkeyName + "\\Strings";

		private static readonly Hashtable _Lists = new Hashtable();

		private readonly string _Namespace;

		public RegistryStringSource(string @namespace)
		{
			if (@namespace == null) {
				@namespace = "";
			}
			_Namespace = @namespace;
		}

		/// <summary>
		/// Reads the stored strings of the namespace.
		/// </summary>
		public void Load()
		{
			ArrayList strings = new ArrayList();
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(StringsSubkeyName)) {
				if (key != null) {
					string[] values = key.GetValue(_Namespace) as string[];
					if (values != null) {
						strings.AddRange(values);
					}
				}
			}
			lock (_Lists) {
				_Lists[_Namespace] = strings;
			}
		}

		/// <summary>
		/// Writes the strings of the namespace.
		/// </summary>
		public void Save()
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(StringsSubkeyName)) {
				key.SetValue(_Namespace, (string[])Strings.ToArray(typeof(string)), RegistryValueKind.MultiString);
			}
		}

		public void AddString(string s)
		{
			if (s == null) {
				return;
			}
			s = s.Trim();
			if (s.Length > 0 && !Strings.Contains(s)) {
				Strings.Add(s);
			}
		}

		public void RemoveString(string s)
		{
			Strings.Remove(s);
		}

		public int Count {
			get {
				return Strings.Count;
			}
		}

		public string this[int index] {
			get {
				return (string)Strings[index];
			}
		}

		// The list is read on first use, so that a Save before any Load keeps the stored strings.
		private ArrayList Strings {
			get {
				lock (_Lists) {
					if (!_Lists.Contains(_Namespace)) {
						Load();
					}
					return (ArrayList)_Lists[_Namespace];
				}
			}
		}
	}
}

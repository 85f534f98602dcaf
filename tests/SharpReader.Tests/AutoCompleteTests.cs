/*
 * Tests the autocomplete extender on a real, shown WinForms form, running on an STA thread as
 * WinForms controls expect. Each test builds a form with two text boxes and configures a
 * FormManager for the first box. It then checks the TextBox's own AutoCompleteMode,
 * AutoCompleteSource and AutoCompleteCustomSource. Moving focus from the second box into the first
 * is how the tests make the manager offer strings, and moving focus away is how they make it
 * validate and store typed text. Strings kept by namespace go to the current user's registry under
 * names made unique per run. TearDown releases the manager and form after every test.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;
using QuabeTro.Windows.Forms.AutoComplete;

namespace SharpReader.Tests
{
	// The AutoComplete library as a program uses it: a FormManager extending a TextBox on a shown Form.
	[TestFixture, Apartment(System.Threading.ApartmentState.STA)]
	public class AutoCompleteTests
	{
		/// <summary>
		/// In-memory IStringSource: Load and Save do nothing, so nothing outlives the test.
		/// AddString skips a zero-length string, throws on null through s.Length, and adds
		/// duplicates because StringCollection keeps them.
		/// </summary>
		private class ListSource : IStringSource
		{
			/// <summary>
			/// Public so a test can seed strings directly, without going through AddString.
			/// </summary>
			public StringCollection Strings = new StringCollection();
			public void Load() {}
			public void Save() {}
			public void AddString(string s) { if (s.Length > 0) Strings.Add(s); }
			public void RemoveString(string s) { Strings.Remove(s); }
			public int Count { get { return Strings.Count; } }
			public string this[int index] { get { return Strings[index]; } }
		}

		/// <summary>
		/// Recreated by every Open and released by Close; a test that calls Close and Open again
		/// works on the second set.
		/// </summary>
		private Form _form;
		private TextBox _textBox;
		private TextBox _other;
		private FormManager _formManager;

		// A form with two text boxes; setup sets the FormManager's properties between BeginInit and EndInit.
		private void Open(Action<FormManager, TextBox> setup)
		{
			_form = new Form();
			_textBox = new TextBox();
			_other = new TextBox();
			_form.Controls.Add(_textBox);
			_form.Controls.Add(_other);
			_formManager = new FormManager();
			((System.ComponentModel.ISupportInitialize)_formManager).BeginInit();
			// The setup delegate receives the manager and the box to extend; the other box is left
			// unconfigured on purpose for the negative checks.
			setup(_formManager, _textBox);
			_formManager.EndInit();
			// Showing the form and pumping pending messages gives the controls their handles
			// before tests read properties or move focus.
			_form.Show();
			Application.DoEvents();
		}

		[TearDown]
		public void Close()
		{
			// Close runs both as TearDown and from tests that reopen the form, and some tests
			// never open one, so the null check makes a repeated or needless call do nothing.
			if (_form != null) {
				_formManager.Dispose();
				_form.Dispose();
				_form = null;
			}
		}

		private static string Unique(string name)
		{
			// The "N" format is 32 hex digits without hyphens, e.g. "ns" followed by 32 digits, so
			// registry names from different runs never collide.
			return name + Guid.NewGuid().ToString("N");
		}

		private string[] Offered()
		{
			// Leaving and re-entering the box is the point where the tests expect the manager to
			// have loaded its strings; the result is a copy, so later changes to the source don't
			// alter it.
			_other.Focus();
			_textBox.Focus();
			string[] offered = new string[_textBox.AutoCompleteCustomSource.Count];
			_textBox.AutoCompleteCustomSource.CopyTo(offered, 0);
			return offered;
		}

		[Test]
		public void TextBoxOffersStringsOfCustomSourceWhileEnabled()
		{
			ListSource source = new ListSource();
			source.Strings.AddRange(new string[] { "alpha", "alpine" });
			// The two seeded strings are present before setup, so they are expected to be offered
			// from the start.
			Open((fm, tb) => fm.SetStringSource(tb, source));

			Assert.AreEqual(AutoCompleteMode.Suggest, _textBox.AutoCompleteMode);
			Assert.AreEqual(AutoCompleteSource.CustomSource, _textBox.AutoCompleteSource);
			_textBox.Focus();
			// The source raises no change event, so the new string is expected to appear only
			// after the next keystroke.
			source.AddString("beta");
			// the next keystroke in the box offers it
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_textBox, new object[] { new KeyEventArgs(Keys.B) });
			// OnKeyDown is protected, which is why it is reached by reflection; the added string
			// is expected after the seeded ones, in that order.
			Assert.That(_textBox.AutoCompleteCustomSource, Is.EqualTo(new[] { "alpha", "alpine", "beta" }));
			Assert.AreSame(source, _formManager.GetStringSource(_textBox));

			// Disabling is expected to switch autocomplete off entirely rather than just empty the
			// list.
			_formManager.SetEnabled(_textBox, false);
			Assert.AreEqual(AutoCompleteMode.None, _textBox.AutoCompleteMode);
		}

		[Test]
		public void ValidatedTextIsSavedInItsNamespaceAndOfferedByANewFormManager()
		{
			string ns = Unique("ns");
			Open((fm, tb) => fm.SetNamespace(tb, ns));
			_textBox.Focus();
			// The leading and trailing spaces are expected to be trimmed when the text is stored.
			_textBox.Text = "  typed text ";
			// Leaving the box validates it, which is what stores the text.
			_other.Focus();

			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Common.RegistrySubkeyName + "\\Strings")) {
				// The stored value is read back as a string array, i.e. a multi-string registry
				// value named after the namespace.
				Assert.AreEqual(new[] { "typed text" }, key.GetValue(ns));
			}
			// A fresh FormManager must find the string in the registry, since nothing else
			// survives Close.
			Close();
			Open((fm, tb) => fm.SetNamespace(tb, ns));
			Assert.AreEqual(new[] { "typed text" }, Offered());
		}

		[Test]
		public void UpdateStringSourceThrowsForAControlThatIsNotExtended()
		{
			Open((fm, tb) => fm.SetNamespace(tb, Unique("ns")));
			// _other was never given a namespace or source, so it counts as not extended.
			Assert.Throws<InvalidOperationException>(() => _formManager.UpdateStringSource(_other));
			Assert.Throws<ArgumentNullException>(() => _formManager.UpdateStringSource(null));
		}

		[Test]
		public void DataBoundSourceOffersTheColumnValues()
		{
			DataTable table = new DataTable("Feeds");
			table.Columns.Add("Name");
			table.Rows.Add("gadgets");
			table.Rows.Add("garden");
			Open((fm, tb) => fm.SetStringSource(tb, table, "Name"));

			Assert.AreEqual(new[] { "gadgets", "garden" }, Offered());
			// An unknown column is expected to fail at once, when the source is set, not later
			// when strings are read.
			Assert.Throws<ArgumentException>(() => _formManager.SetStringSource(_other, table, "NoSuchColumn"));
		}

		[Test]
		public void StringSourceHelperReplacesAndReadsTheStoredStrings()
		{
			string ns = Unique("ns");
			Open((fm, tb) => fm.SetNamespace(tb, ns));
			_textBox.Text = "old";
			// Stores "old" first, so SaveStrings below has to replace an existing list rather than
			// fill an empty one.
			_formManager.UpdateStringSource(_textBox);
			// The text is split into one string per line; after reopening, LoadStrings is expected
			// to join them again with CR LF.
			StringSourceHelper.SaveStrings((IStringSource)_formManager.GetStringSource(_textBox), "one\r\ntwo");
			Close();

			Open((fm, tb) => fm.SetNamespace(tb, ns));
			Assert.AreEqual("one\r\ntwo", StringSourceHelper.LoadStrings((IStringSource)_formManager.GetStringSource(_textBox)));
		}

		[Test]
		public void UserSettingIsStoredAndDefaultsWhenAbsent()
		{
			string name = Unique("setting");
			// A GUID-based name cannot exist yet, so the default comes back before SetUserSetting
			// stores a value.
			Assert.AreEqual("default", Common.GetUserSetting(name, "default"));
			Common.SetUserSetting(name, "value");
			Assert.AreEqual("value", Common.GetUserSetting(name, "default"));
		}
	}
}

// Stand-in for the Windows shell's autocomplete object (the AutoComplete coclass and its
// IACList list interface), a host that Mono lacks: `new` on the COM class fails there.
// It hands the work on to Mono's own TextBox/ComboBox autocomplete (AutoCompleteMode,
// AutoCompleteSource.CustomSource, AutoCompleteCustomSource). Only AutoSuggest and
// AutoAppend have a counterpart there; the other option flags are ignored.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace QuabeTro.Windows.Forms.AutoComplete.Interop
{
	/// <summary>
	/// A list of autocomplete strings kept by the system.
	/// </summary>
	public interface IACList
	{
	}

	/// <summary>
	/// Gives an edit control (a TextBox, or a ComboBox's edit part) the suggestions of a list.
	/// </summary>
	public class AutoCompleteClass
	{
		// The object that currently serves each control: a later Init replaces an earlier one.
		private static readonly ConditionalWeakTable<Control, AutoCompleteClass> _Current = new ConditionalWeakTable<Control, AutoCompleteClass>();

		private Control _Control;
		private IEnumerable _List;
		private AutoCompleteOptions _Options;
		private bool _Enabled = true;

		/// <summary>
		/// Attaches the strings of <paramref name="punkACL"/> (an <see cref="IEnumerable"/> of strings)
		/// to the edit control <paramref name="hwndEdit"/>.
		/// </summary>
		public void Init(IntPtr hwndEdit, object punkACL, string pwszRegKeyPath, string pwszQuickComplete)
		{
			Control control = Control.FromHandle(hwndEdit);
			if (control == null) {
				control = Control.FromChildHandle(hwndEdit);
			}
			if (!(control is TextBox) && !(control is ComboBox)) {
				throw new ArgumentException("No TextBox or ComboBox has this handle.", "hwndEdit");
			}
			if (!(punkACL is IEnumerable)) {
				throw new ArgumentException("The list is not enumerable.", "punkACL");
			}
			
			_Control = control;
			_List = (IEnumerable)punkACL;
			AutoCompleteClass previous;
			if (_Current.TryGetValue(control, out previous)) {
				control.Enter -= new EventHandler(previous.ControlEnter);
				control.KeyDown -= new KeyEventHandler(previous.ControlKeyDown);
				_Current.Remove(control);
			}
			_Current.Add(control, this);
			control.Enter += new EventHandler(ControlEnter);
			control.KeyDown += new KeyEventHandler(ControlKeyDown);
			Apply();
		}

		public void SetOptions(AutoCompleteOptions dwFlag)
		{
			_Options = dwFlag;
			Apply();
		}

		public void Enable(int fEnable)
		{
			_Enabled = fEnable != 0;
			Apply();
		}

		// The strings may have changed since the last visit (a saved text, a new source).
		private void ControlEnter(object sender, EventArgs e)
		{
			Apply();
		}

		// As the shell's list is read again as the user types: strings added while the control
		// has the focus are offered from the next keystroke on.
		private void ControlKeyDown(object sender, KeyEventArgs e)
		{
			Apply();
		}

		private void Apply()
		{
			AutoCompleteClass current;
			if (_Control == null || !_Current.TryGetValue(_Control, out current) || current != this) {
				return;
			}
			
			AutoCompleteStringCollection strings = new AutoCompleteStringCollection();
			foreach (object s in _List) {
				if (s != null) {
					strings.Add(s.ToString());
				}
			}
			
			AutoCompleteMode mode = AutoCompleteMode.None;
			if (_Enabled) {
				bool suggest = (_Options & AutoCompleteOptions.AutoSuggest) != 0;
				bool append = (_Options & AutoCompleteOptions.AutoAppend) != 0;
				if (suggest && append) {
					mode = AutoCompleteMode.SuggestAppend;
				}
				else if (suggest) {
					mode = AutoCompleteMode.Suggest;
				}
				else if (append) {
					mode = AutoCompleteMode.Append;
				}
			}
			
			if (_Control is TextBox) {
				TextBox textBox = (TextBox)_Control;
				textBox.AutoCompleteCustomSource = strings;
				textBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
				textBox.AutoCompleteMode = mode;
			}
			else {
				ComboBox comboBox = (ComboBox)_Control;
				comboBox.AutoCompleteCustomSource = strings;
				comboBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
				comboBox.AutoCompleteMode = mode;
			}
		}
	}
}

/*
 * Holds the main window's saved layout: size, position, splitter and column widths, tree state and
 * panel visibility. Also lists four ways of moving between items, two of them limited to unread
 * ones.
 */
using System.Drawing;

namespace SharpReader.Settings {
	/// <summary>
	/// Summary description for FormState.
	/// </summary>
	public struct FormState {
		public Size Size;
		public Point Location;
		public int TreeViewWidth;
		public int ListViewHeight;
		public int DateColWidth;
		public int SubjectColWidth;
		public int AuthorColWidth;
		public int FlagColWidth;
		public string TreeState;
		public bool ShowFeedProps;
		public bool ShowFilter;
	}

	public enum MoveType
	{
		Next = 0,
		Previous = 1,
		NextUnread = 2,
		PreviousUnread = 3
	}}

/*
 * The Win32 RECT layout with left, top, right and bottom edges, passed to IOleObject.DoVerb.
 */
namespace SharpReader.Util {
	#region COM Definitions
	struct RECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}
	#endregion
}

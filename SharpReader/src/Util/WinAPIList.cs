using System;
using System.Runtime.InteropServices;

namespace SharpReader.Util {
	/// <summary>
	/// The structure and constant definitions used in communication between
	/// listview and windows.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	internal struct POINT
	{
		public int x;
		public int y;
	}

	/// <summary>
	/// Filled in by LVM_SUBITEMHITTEST: pt is the input, and flags, iItem and iSubItem come back.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	internal struct LV_HITTESTINFO
	{
		public POINT      pt;
		public ListViewHitTestFlags  flags;
		public int        iItem;
		public int        iSubItem;
	}

	/// <summary>
	/// The field order must match the native LVITEM, since the struct is passed by reference.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	internal struct LV_ITEM
	{
		public ListViewItemFlags mask;
		public int iItem;
		public int iSubItem;
		public uint state;
		public uint stateMask;
		/// <summary>
		/// Must point to a buffer of cchTextMax characters when LVIF_TEXT is set for LVM_GETITEM.
		/// </summary>
		public IntPtr pszText;
		public int cchTextMax;
		public int iImage;
		/// <summary>
		/// Declared int, so it holds only 32 bits.
		/// </summary>
		public int lParam;
		public int iIndent;
	}

	/// <summary>
	/// The flags in the listview hit test system.
	/// </summary>
	public enum ListViewHitTestFlags
	{
		/// <summary>
		/// Bit values; a hit can set more than one.
		/// </summary>
		LVHT_NOWHERE = 0x0001,
		LVHT_ONITEMICON = 0x0002,
		LVHT_ONITEMLABEL = 0x0004,
		LVHT_ONITEMSTATEICON = 0x0008
	}

	/// <summary>
	/// Indicator flags for LVM_INSERTITEM and LVM_SETITEM
	/// </summary>
	public enum ListViewItemFlags
	{
		LVIF_TEXT = 0x0001,
		LVIF_IMAGE = 0x0002,
		LVIF_PARAM = 0x0004,
		LVIF_STATE = 0x0008,
		LVIF_INDENT = 0x0010,
		/// <summary>
		/// Not a field selector; it tells the control not to ask the owner for the text.
		/// </summary>
		LVIF_NORECOMPUTE = 0x0800
	}
}

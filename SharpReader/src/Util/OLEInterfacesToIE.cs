/*
 * Declares four OLE embedding interfaces (object, container, client site and advise sink) with
 * their standard interface IDs, so managed code can drive an embedded OLE object and answer its
 * callbacks. Most members use PreserveSig and return raw HRESULTs. Several parameters are typed
 * loosely as Object.
 */
using System;
using System.Runtime.InteropServices;

namespace SharpReader.Util {
	/// <summary>
	/// ComImport with this IID binds to the existing COM object's IOleObject; because the interface
	/// is IUnknown-based, declaration order is vtable order, and reordering or removing a member
	/// shifts every later call to the wrong slot.
	/// </summary>
	[ 
	ComImport(), 
	InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown), 
	ComVisible(true),
	Guid("00000112-0000-0000-C000-000000000046")
	]
	internal interface IOleObject
	{
	
		/// <summary>
		/// With PreserveSig the HRESULT comes back as the int result instead of becoming an
		/// exception, so callers must check it themselves (0 is S_OK).
		/// </summary>
		[PreserveSig]
		int SetClientSite
			( 
			[ In, MarshalAs(UnmanagedType.Interface) ]  IOleClientSite pClientSite 
			);
	
		[PreserveSig]
		int GetClientSite
			( 
			[MarshalAs(UnmanagedType.Interface)]out IOleClientSite site 
			);

		[PreserveSig]
		int SetHostNames
			(
			[ In,MarshalAs(UnmanagedType.LPWStr) ]  string szContainerApp,
			[ In,MarshalAs(UnmanagedType.LPWStr) ]  string szContainerObj
			);
	
		[PreserveSig]
		int Close
			( 
			[In, MarshalAs(UnmanagedType.U4)]uint dwSaveOption 
			);
	
		[PreserveSig]
		int SetMoniker
			(
			[In, MarshalAs(UnmanagedType.U4)]uint dwWhichMoniker,
			[ In, MarshalAs(UnmanagedType.Interface) ]Object pmk
			);
	
		[PreserveSig]
		int GetMoniker
			(
			[In, MarshalAs(UnmanagedType.U4)]uint dwAssign,
			[In, MarshalAs(UnmanagedType.U4)]uint dwWhichMoniker,  
			[MarshalAs(UnmanagedType.Interface)] out Object moniker
			);
	
		[PreserveSig]
		int InitFromData
			(
			[ In, MarshalAs(UnmanagedType.Interface) ] Object pDataObject ,
			[In,MarshalAs(UnmanagedType.Bool)]bool fCreation,
			[In, MarshalAs(UnmanagedType.U4)]uint dwReserved
			);
	
		[PreserveSig]
		int GetClipboardData
			(
			[In, MarshalAs(UnmanagedType.U4)]uint dwReserved,
			out Object data
			);
	
		/// <summary>
		/// lpmsg and hwndParent are passed through as raw pointers; IntPtr.Zero passes a null
		/// pointer.
		/// </summary>
		[PreserveSig]
		int DoVerb
			(
			[In, MarshalAs(UnmanagedType.I4)]int iVerb,
			[In]IntPtr lpmsg,
			[In, MarshalAs(UnmanagedType.Interface)]IOleClientSite pActiveSite,
			[In, MarshalAs(UnmanagedType.I4)]int lindex,
			[In]IntPtr hwndParent,
			[ In ]RECT lprcPosRect
			);
	
		[PreserveSig]
		int EnumVerbs
			(
			out Object e
			);
	
		[PreserveSig]
		int OleUpdate();

		[PreserveSig]
		int IsUpToDate();
	
		/// <summary>
		/// ref Guid: the caller supplies the Guid and receives the class ID in it.
		/// </summary>
		[PreserveSig]
		int GetUserClassID
			(
			[In, Out]ref Guid pClsid
			);
	
		[PreserveSig]
		int GetUserType
			(
			[In, MarshalAs(UnmanagedType.U4)]uint dwFormOfType,
			[MarshalAs(UnmanagedType.LPWStr)] out string userType
			);
	
		[PreserveSig]
		int SetExtent
			(
			[In, MarshalAs(UnmanagedType.U4)]uint dwDrawAspect,
			[ In ]Object pSizel
			);
	
		[PreserveSig]
		int GetExtent
			(
			[In,MarshalAs(UnmanagedType.U4)]uint dwDrawAspect,
			[Out]Object pSizel
			);
	
		/// <summary>
		/// The cookie returned here is the value Unadvise later takes to end this connection.
		/// </summary>
		[PreserveSig]
		int Advise
			(
			[ In, MarshalAs(UnmanagedType.Interface) ]IAdviseSink pAdvSink,
			out int cookie
			);
	
		[PreserveSig]
		int Unadvise
			(
			[ In, MarshalAs(UnmanagedType.U4) ]  int dwConnection
			);
	
		[PreserveSig]
		int EnumAdvise
			(
			out Object e
			);
	
		[PreserveSig]
		int GetMiscStatus
			(
			[In, MarshalAs(UnmanagedType.U4)]uint dwAspect,
			out int misc
			);
	
		[PreserveSig]
		int SetColorScheme
			(
			[ In ] Object pLogpal
			);

	}

	/// <summary>
	/// ParseDisplayName comes first because the native interface inherits it from
	/// IParseDisplayName; keeping it in that position keeps EnumObjects and LockContainer in their
	/// correct vtable slots.
	/// </summary>
	[ 
	InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown), 
	ComVisible(true),
	Guid("0000011B-0000-0000-C000-000000000046")
	]
	internal interface IOleContainer
	{

		//not fully defined
		[PreserveSig]
		int ParseDisplayName
			(
			[In, MarshalAs(UnmanagedType.Interface)]Object pbc,
			[In, MarshalAs(UnmanagedType.LPWStr)]string pszDisplayName,
			[Out, MarshalAs(UnmanagedType.LPArray)]int[] pchEaten,
			[Out, MarshalAs(UnmanagedType.LPArray)]Object[] ppmkOut
			);

		//defined in funcdef: ENUMOLECONTAINERS
		[PreserveSig]
		int EnumObjects
			(
			[In, MarshalAs(UnmanagedType.U4)]uint grfFlags,
			[Out, MarshalAs(UnmanagedType.LPArray)]Object[] ppenum
			);

		[PreserveSig]
		int LockContainer
			(
			[In, MarshalAs(UnmanagedType.Bool)]bool fLock
			);
	}

	/// <summary>
	/// The host side of embedding: the embedded object calls these six methods on its site, and
	/// each returns its HRESULT directly because of PreserveSig.
	/// </summary>
	[ 
	InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown), 
	ComVisible(true),
	Guid("00000118-0000-0000-C000-000000000046")
	]
	internal interface IOleClientSite
	{
		[PreserveSig]
		int SaveObject();

		[PreserveSig]
		int GetMoniker
			(
			[In, MarshalAs(UnmanagedType.U4)]uint dwAssign,
			[In, MarshalAs(UnmanagedType.U4)]uint dwWhichMoniker,  
			[ MarshalAs(UnmanagedType.Interface) ]out Object ppmk
			);

		/// <summary>
		/// Hands back the IOleContainer declared above, so the object can reach its container
		/// through the site.
		/// </summary>
		[PreserveSig]
		int GetContainer(out IOleContainer ppContainer);

		[PreserveSig]
		int ShowObject();

		[PreserveSig]
		int OnShowWindow
			(
			[In, MarshalAs(UnmanagedType.I4)]int fShow
			);

		[PreserveSig]
		int RequestNewObjectLayout();
	}

	/// <summary>
	/// The native IAdviseSink methods return nothing, which is why these are declared void and
	/// carry no PreserveSig.
	/// </summary>
	[ 
	InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown), 
	ComVisible( true ),
	GuidAttribute("0000010F-0000-0000-C000-000000000046") 
	]
	interface IAdviseSink
	{
		//not fully defined
		void OnDataChange
			( 
			[ In ] Object pFormatetc, 
			[ In ] Object pStgmed 
			); 

		//not fully defined
		void OnViewChange
			(
			[In, MarshalAs(UnmanagedType.U4)] int dwAspect, 
			[In, MarshalAs(UnmanagedType.I4)] int lindex
			);

		//not fully defined
		void OnRename
			(
			[ In, MarshalAs(UnmanagedType.Interface)]  UCOMIMoniker pmk
			);

		void OnSave();

		void OnClose();
	}
}

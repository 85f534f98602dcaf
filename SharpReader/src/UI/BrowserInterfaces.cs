using System.Security.Cryptography;

namespace SharpReader.UI {
	/// <summary>
	/// Called to request authentication for a site.
	/// </summary>
	public delegate string[] AuthenticationDelegate(string urlThatNeedsAuthentication);

	/// <summary>
	/// Options to pass to BrowserControl
	/// </summary>
	public enum BrowserOptions:uint
	{
		/// <summary>
		/// Bit flags that combine with OR; None sets no option.
		/// </summary>
		None				= 0,
		AlwaysOffline		= (1<<28), /* 0x10000000 */
		BackgroundSounds	= (1<<6),  /* 0x00000040 */
		DontRunActiveX		= (1<<9),  /* 0x00000200 */
		IgnoreCache			= (1<<13), /* 0x00002000 */
		IgnoreProxy			= (1<<14), /* 0x00004000 */
		Images				= (1<<4),  /* 0x00000010 */
		NoActiveXDownload	= (1<<10), /* 0x00000400 */
		NoBehaviours		= (1<<15), /* 0x00008000 */
		NoCharSets			= (1<<16), /* 0x00010000 */
		NoClientPull		= (1<<29), /* 0x20000000 */
		NoJava				= (1<<8),  /* 0x00000100 */
		NoFrameDownload		= (1<<19), /* 0x00080000 */
		NoScripts			= (1<<7),  /* 0x00000080 */
		/// <summary>
		/// Cast to uint because 1&lt;&lt;31 as int would be negative and does not convert to this
		/// uint enum.
		/// </summary>
		OfflineIfNotConnected = ((uint)1<<31), /* 0x80000000 */
		UTF8				= (1<<18), /* 0x00040000 */
		Videos				= (1<<5)  /* 0x00000020 */
	}	
}

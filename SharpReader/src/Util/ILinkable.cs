namespace SharpReader.Util
{
	/// <summary>
	/// Summary description for ILinkable.
	/// </summary>
	public interface ILinkable
	{
		/// <summary>
		/// Address to open for this object.
		/// </summary>
		string Link {get;}
	}
}

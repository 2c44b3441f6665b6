namespace TorneTo
{
	/// <summary>
	/// MotoWrapper for a part whose link class is named Torlalio (CyvaTec).
	/// </summary>
	public class TorlalioWrapper : MotoWrapper
	{
		public TorlalioWrapper() : base()
		{
			WrappedTypeName = "Torlalio";
		}
	}
}

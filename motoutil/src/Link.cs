using IMoto;

namespace Moto
{
	/// <summary>
	/// motoutil's link to the host: the loader serves what motoutil does not hold itself (Rsd).
	/// </summary>
	public class Link : IMoto.IMoto
	{
		internal static ILoader Loader { get; private set; }

		public void SetStatic(ILoader loader)
		{
			Loader = loader;
		}
	}

	/// <summary>
	/// The service back end as `Moto.Rsd.X` callers name it: forwards to the IRsd the loader serves.
	/// </summary>
	public static class Rsd
	{
		public static string GetCustomizationFileName(System.Collections.Generic.List<string> serialNumbers)
		{
			return Link.Loader.LoadInterface<IRsd>().GetCustomizationFileName(serialNumbers);
		}
	}
}

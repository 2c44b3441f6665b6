namespace MotoService
{
	/// <summary>The program's start.</summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			return 0;
		}
	}
}

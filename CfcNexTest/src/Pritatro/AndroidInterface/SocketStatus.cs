namespace Pritatro.AndroidInterface
{
	/// <summary>
	/// Results of the handset test app commands' Execute.
	/// </summary>
	public enum SocketStatus
	{
		Success = 0
	}
}

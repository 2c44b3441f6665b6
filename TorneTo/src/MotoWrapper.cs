/*
 * Forwards SetStatic, with its loader argument, to a type named "Moto" found by the base class.
 */
using IMoto;

namespace TorneTo
{
	public class MotoWrapper : Wrapper, IMoto.IMoto
	{
		private string TAG  { get { return GetType().FullName; } }

		public MotoWrapper() : base()
		{
			WrappedTypeName = "Moto";
		}

		public void SetStatic(IMoto.ILoader loader)
		{
			Invoke("SetStatic", loader );
		}
	}
}

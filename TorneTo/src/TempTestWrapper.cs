/*
 * Passes one object to the "Testing" method of a type named "TempTest" and returns its result
 * uncast.
 */
using IMoto;

namespace TorneTo
{
	public class TempTestWrapper : Wrapper, ITempTest
	{
		private string TAG { get { return GetType().FullName; } }

		public TempTestWrapper() : base()
		{
			WrappedTypeName = "TempTest";
		}

		public object Testing( object args )
		{
			return Invoke( "Testing", args );
		}
	}
}

using System.Security.Cryptography;
using System.Text;
using PBKDF2;
using Xunit;

namespace Tests
{
	public class Pbkdf2Tests
	{
		[Fact]
		public void HmacPseudoRandomFunctionGivesTheHmacOfItsInput()
		{
			// RFC 4231 test case 2: key "Jefe", data "what do ya want for nothing?"
			using (var prf = new HMACPseudoRandomFunction<HMACSHA256>(Encoding.ASCII.GetBytes("Jefe")))
			{
				byte[] mac = prf.Transform(Encoding.ASCII.GetBytes("what do ya want for nothing?"));
				Assert.Equal(32, prf.HashSize);
				Assert.Equal("5bdcc146bf60754e6a042426089575c75a003f089d2739839dec58b964ec3843",
					System.BitConverter.ToString(mac).Replace("-", "").ToLowerInvariant());
			}
		}
	}
}

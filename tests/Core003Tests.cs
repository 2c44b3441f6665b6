using PBKDF2;
using Xunit;

namespace Tests
{
	public class Core003Tests
	{
		[Fact]
		public void Pbkdf2HmacGivesTheKnownDerivedKeys()
		{
			// RFC 6070 case 2 (HMAC-SHA1, two iterations) and the SHA-256 form the lock-code step uses.
			Pbkdf2 pbkdf2 = new Pbkdf2();
			byte[] salt = System.Text.Encoding.ASCII.GetBytes("salt");
			Assert.Equal("EA6C014DC72D6F8CCD1ED92ACE1D41F0D8DE8957", pbkdf2.Pbkdf2HMAC("SHA1", "password", salt, 2));
			Assert.Equal("C5E478D59288C841AA530DB6845C4C8D962893A001CE4E11A4963873AA98134A", pbkdf2.Pbkdf2HMAC("SHA256", "password", salt, 4096));
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using IMoto;
using MotoService;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Each 002 wrapper family as the program reaches it: the loader hands out the wrapper, the
	/// wrapper forwards by name to its class in motoutil or motoequipment.
	/// </summary>
	public class MotoutilTests
	{
		private readonly Loader loader = new Loader(AppDomain.CurrentDomain.BaseDirectory);

		private static string TempPath(string name)
		{
			return Path.Combine(Path.GetTempPath(), "motoutil-tests-" + Guid.NewGuid().ToString("N"), name);
		}

		[Fact]
		public void LogWritesTheLogFile()
		{
			string logFile = TempPath("test.log");
			Moto.Logger.LogFilePath = logFile;
			ILog log = loader.LoadInterface<ILog>();
			Assert.Equal("LogWrapper", log.GetType().Name);
			log.Info("Tag", "written through the wrapper");
			log.Assert("Tag", false, "broken rule");
			((IDisposable)log).Dispose();
			string text = System.IO.File.ReadAllText(logFile);
			Assert.Contains("INFO  [Tag] written through the wrapper", text);
			Assert.Contains("ERROR [Tag] Assertion failed: broken rule", text);
		}

		[Fact]
		public void FileWritesReadsAndFindsFiles()
		{
			IFile file = loader.LoadInterface<IFile>();
			string folder = Path.GetDirectoryName(TempPath("x"));
			string path = file.PathJoin(file.PathJoin(folder, "sub"), "a.txt");
			file.WriteText(path, "hello");
			Assert.True(file.Exists(path));
			Assert.Equal("hello", file.ReadText(path));
			Assert.Equal(5L, file.FileSize(path));
			Assert.Equal(new[] { path }, file.FindFiles("*.txt", folder, true));
			Assert.Empty(file.FindFiles("*.txt", folder, false));
			file.Remove(folder);
			Assert.False(file.Exists(path));
		}

		[Fact]
		public void EveryWrapperFindsItsClass()
		{
			Type[] services =
			{
				typeof(ILog), typeof(IFile), typeof(IThread), typeof(ISecurity), typeof(IUser), typeof(ILocale),
				typeof(IGraphics), typeof(INet), typeof(IHealthCheck), typeof(IMessages), typeof(ICsvFile),
				typeof(ITimedCache), typeof(IDownloadRequest), typeof(ITestSet), typeof(ITestSetAgilent8960),
				typeof(ITestSetCMW500), typeof(IPowerSupply), typeof(IPowerSupply_Agilent), typeof(IPowerSupply_Keithley),
				typeof(IDMM), typeof(IDMM_34972A_34901A), typeof(IPowerMeterV3500)
			};
			Assert.All(services, service =>
			{
				object loaded = typeof(Loader).GetMethod("LoadInterface", Type.EmptyTypes).MakeGenericMethod(service).Invoke(loader, null);
				Assert.IsAssignableFrom<IWrapper>(loaded);
				Assert.NotNull(((IWrapper)loaded).UnWrap());
			});
		}

		[Fact]
		public void SecurityEncryptsDecryptsAndKeepsSecretCodes()
		{
			ISecurity security = loader.LoadInterface<ISecurity>();
			byte[] key = Encoding.ASCII.GetBytes("a key");
			MemoryStream encrypted = new MemoryStream();
			security.Encrypt(key, CryptoType.PLAIN, new MemoryStream(Encoding.ASCII.GetBytes("plain text")), encrypted);
			MemoryStream decrypted = new MemoryStream();
			security.Decrypt(key, CryptoType.PLAIN, new MemoryStream(encrypted.ToArray()), decrypted);
			Assert.Equal("plain text", Encoding.ASCII.GetString(decrypted.ToArray()));
			Assert.Equal("secret", security.DecryptString(security.EncryptString("secret")));
			Assert.Equal("TEXT", security.SecretCodeCheck(security.SecretCode("TEXT")));
			Assert.Equal(string.Empty, security.SecretCodeCheck("UNKNOWN"));
			DateTime date = new DateTime(2026, 12, 14, 5, 6, 7);
			Assert.Equal(date, security.SecretDateCodeCheck(security.SecretDateCode(date)));
			Assert.True(security.HashCheck("pw", security.Hash("pw")));
			Assert.False(security.HashCheck("other", security.Hash("pw")));
		}

		[Fact]
		public void TimedCacheEntriesExpire()
		{
			ITimedCache cache = loader.LoadInterface<ITimedCache>();
			Assert.NotSame(cache, loader.LoadInterface<ITimedCache>());
			cache.Add("short", "1", TimeSpan.FromMilliseconds(100));
			cache.Add("long", "2", TimeSpan.FromHours(1));
			Assert.True(cache.ContainsKey("short"));
			System.Threading.Thread.Sleep(200);
			Assert.False(cache.ContainsKey("short"));
			string value;
			Assert.True(cache.TryGetValue("long", out value));
			Assert.Equal("2", value);
			Assert.True(cache.Remove("long"));
			Assert.Equal(0, cache.Count);
		}

		[Fact]
		public void GraphicsBarcodeReadsBackAndImagesJoin()
		{
			IGraphics graphics = loader.LoadInterface<IGraphics>();
			System.Drawing.Bitmap barcode = (System.Drawing.Bitmap)graphics.Barcode("490154203237518");
			Assert.Equal("490154203237518", new ZXing.BarcodeReader().Decode(barcode).Text);
			System.Drawing.Image joined = graphics.JoinImages(new List<System.Drawing.Image> { barcode, barcode });
			Assert.Equal(barcode.Height * 2, joined.Height);
		}

		[Fact]
		public void ConvertCheckDigitAndPseudoEsn()
		{
			IConvert convert = loader.LoadInterface<IConvert>();
			Assert.Equal("490154203237518", convert.CalculateCheckDigit("49015420323751"));
			Assert.Equal("490154203237518", convert.CalculateCheckDigit("490154203237518"));
			Assert.Equal("A0000000002329", convert.CalculateCheckDigit("A0000000002329"));
			Assert.Equal("8051F1AB", convert.ToPEsn("A0000000002329"));
			Assert.Equal(SerialNumberType.MEID, convert.ToSerialNumberType("A0000000002329"));
			Assert.Equal(SerialNumberType.IMEI, convert.ToSerialNumberType("490154203237518"));
		}

		[Fact]
		public void LoaderServesHostServicesAndTheTestAppClient()
		{
			IAppOptions options = loader.LoadInterface<IAppOptions>("motoservice");
			options.Cache.Store("when", 5);
			Assert.Equal(5, loader.LoadInterface<IAppOptions>("motoservice").Cache.Read<int>("when"));
			Assert.False(loader.LoadInterface<ICache>().Contains("when"));
			Assert.IsType<Moto.Security>(loader.UnWrap(loader.LoadInterface<ISecurity>()));

			string state = TempPath("phone-state.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(state));
			System.IO.File.WriteAllText(state, "app:Audio:VOLUME=LEVEL=5\n");
			Phone.TestAppServer server = new Phone.TestAppServer(state, 0);
			server.Start();
			try
			{
				ICommServerClient client = loader.LoadInterface<ICommServerClient>();
				client.SetEndPoint("127.0.0.1:" + server.Port);
				client.Connect();
				Assert.Throws<InvalidOperationException>(() => client.SendCommand("START", string.Empty));
				client.SendCommand("START", "Audio");
				Assert.Equal("5", client.SendCommand("TELL Audio VOLUME")["LEVEL"]);
				((IDisposable)client).Dispose();
			}
			finally
			{
				server.Stop();
			}
		}
	}
}

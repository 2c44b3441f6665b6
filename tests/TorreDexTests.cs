using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using IMoto;
using MotoService;
using TorreDex;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 004's recipe steps as the start runs them: made by name, run on the program's Device and
	/// Cache, the operator's answers taken from an answers file, the web calls going through the
	/// loader to 001's IWeb and a web stand-in with this class's own records.
	/// </summary>
	public class TorreDexTests : IDisposable
	{
		const string Scrapped = "351234567890124", Active = "351234567890132", Dual = "351234567890140", NewBoard = "351234567890157";
		static readonly string WebData = Path.Combine(Path.GetTempPath(), "torredex-web-" + Guid.NewGuid().ToString("N") + ".xml");
		static readonly global::Web.WebServer Server = StartWeb();
		readonly Loader loader = new Loader(AppDomain.CurrentDomain.BaseDirectory);
		readonly string dir = Path.Combine(Path.GetTempPath(), "torredex-" + Guid.NewGuid().ToString("N"));
		readonly string webHost = Environment.GetEnvironmentVariable("CYVATEC_WEB_HOST");
		readonly string storage = Environment.GetEnvironmentVariable("MOTO_STORAGE");
		readonly Cache cache = new Cache();
		readonly Device device = new Device(1, 0);

		static global::Web.WebServer StartWeb()
		{
			File.WriteAllText(WebData, "<web>" +
				$"<warranty sn='{Scrapped}' status_code='SCR' swap_reference_number='{Active}' />" +
				$"<warranty sn='{Active}' status_code='ACT' dual_mode_serial_no='{Dual}' upd_date_processed='1/4/2010 8:26:35 AM' />" +
				$"<warranty sn='{Dual}' status_code='ACT' /><warranty sn='{NewBoard}' status_code='ACT' /></web>");
			var server = new global::Web.WebServer(WebData, Path.GetTempFileName(), 0);
			server.Start();
			return server;
		}

		public TorreDexTests()
		{
			Directory.CreateDirectory(dir);
			Environment.SetEnvironmentVariable("MOTO_ANSWERS", Path.Combine(dir, "answers.txt"));
			Environment.SetEnvironmentVariable("CYVATEC_WEB_HOST", "http://127.0.0.1:" + Server.Port);
			Environment.SetEnvironmentVariable("MOTO_STORAGE", Path.Combine(dir, "storage"));
			new Moto.Link().SetStatic(loader);
			new TorreDex.Link.Moto().SetStatic(loader);
			var web = new WebLink();
			web.LoadFrom(typeof(CyvaTec.Web).Assembly);
			web.SetStatic(loader);
			loader.LoadInterface<IWeb>().Login = new Login("tech1", "secret");
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("MOTO_ANSWERS", null);
			Environment.SetEnvironmentVariable("CYVATEC_WEB_HOST", webHost);
			Environment.SetEnvironmentVariable("MOTO_STORAGE", storage);
			Directory.Delete(dir, true);
		}

		class WebLink : TorneTo.MotoWrapper
		{
			public WebLink() { WrappedTypeName = "Torlalio"; }
		}

		StepResult Run(string step) => SetupTest.CreateTest(step, new DeviceManager()).Run(device, cache);

		void UseCaseIs(UseCase useCase) => cache.Store("useCaseData", new UseCaseData { UseCaseName = useCase, MSMarketName = "pritatro g" });

		[Fact]
		public void ScannedSerialNumberGetsItsCheckDigit()
		{
			UseCaseIs(UseCase.Pcb_Program);
			File.WriteAllText(Path.Combine(dir, "answers.txt"), "Enter Serial Number for Device 0=35123456789012\n");
			Assert.Equal(StepResult.Passed, Run("ScanSerialNumberSetup"));
			Assert.Equal("351234567890124", cache.Read<string>("serialNumber"));
		}

		[Fact]
		public void BoardSwapIsRefusedForAnAccountWithoutTheEnablementCode()
		{
			UseCaseIs(UseCase.BoardSwap);
			Assert.Contains("not enabled", Assert.Throws<NotSupportedException>(() => Run("ScanSerialNumberSetup")).Message);
		}

		[Fact]
		public void LookupFollowsAScrappedSerialNumberToTheActiveOneAndItsDual()
		{
			device.Data[DeviceDataType.SerialNumber] = Scrapped;
			Assert.Equal(StepResult.Success, Run("FindActiveSerialNumberSetup"));
			Assert.Equal(new[] { Active, Dual, "01-04-2010", "ACT" }, new[] { "serialNumber", "dualSerialNumber", "dateCode", "statusCode" }.Select(k => cache.Read<string>(k)));

			cache.Store("serialNumber", "359999999999999");
			Assert.ThrowsAny<Exception>(() => Run("FindActiveSerialNumberSetup"));
		}

		/// <summary>
		/// A board swap's new serial number: the same number as the incoming one stops; a new one is looked
		/// up, and where the old unit had a dual serial number and the new one has none, a second is asked for.
		/// </summary>
		[Fact]
		public void BoardSwapsNewSerialNumberDiffersFromTheOldAndGetsASecondWhereTheOldHadOne()
		{
			string answers = Path.Combine(dir, "answers.txt");
			File.WriteAllText(answers, "Please scan or type the incoming serial number=35123456789012\nPlease scan or type the new outgoing device serial number=" + Scrapped + "\n");
			Assert.Equal(StepResult.ErrorStop, Run("ScanNewSerialNumberSetup"));

			File.WriteAllText(answers, "Please scan or type the incoming serial number=35123456789012\nPlease scan or type the new outgoing device serial number=35123456789015\n" +
				"Please scan or type the new outgoing secondary device serial number=35123456789016\n");
			Assert.Equal(StepResult.Success, Run("ScanNewSerialNumberSetup"));
			cache.Store("dualSerialNumber", Dual);
			Assert.Equal(StepResult.Passed, Run("FindActiveNewSerialNumberSetup"));
			Assert.Equal(new[] { Scrapped, NewBoard, "351234567890165" }, new[] { "serialNumber", "transferSerialNumber", "transferDualMode" }.Select(k => cache.Read<string>(k)));
		}

		[Fact]
		public void BarcodesShowTheDualSerialNumberTheLookupFound()
		{
			device.Data[DeviceDataType.SerialNumber] = Active;
			device.Data[DeviceDataType.SERIAL_NUMBER_2] = Dual;
			Assert.Equal(StepResult.Success, Run("FindDeviceInfoSetup"));
			Assert.Equal(StepResult.Success, Run("DisplayBarcodeSetup"));
			string image = Path.Combine(Moto.File.CommonStorageDir, "Images", $"Device 1 Serial Number {Active}.png");
			using (Image shown = Image.FromFile(image))
			{
				Assert.Equal(Moto.Graphics.JoinImages(new List<Image> { Moto.Graphics.Barcode(Active), Moto.Graphics.Barcode(Dual) }).Size, shown.Size);
			}
		}

		static string Encrypted(string serialNumber)
		{
			using (MemoryStream output = new MemoryStream())
			{
				Moto.Security.Encrypt(System.Text.Encoding.ASCII.GetBytes("SERIAL_NUMBER_KEY_PLACEHOLDER"), CryptoType.PLAIN, new MemoryStream(Moto.Convert.AsciiToBytes(serialNumber + "|new")), output);
				return Moto.Convert.BytesToHex(output.ToArray());
			}
		}

		[Fact]
		public void SerialPoolHandsOutEachNumberOnceAndMarksItUsed()
		{
			string folder = Path.Combine(Moto.File.CommonStorageDir, "SerialNumbers", "PT2041");
			Directory.CreateDirectory(folder);
			File.WriteAllLines(Path.Combine(folder, "a.txt"), new[] { Active, Dual }.Select(Encrypted));
			loader.LoadInterface<ITempTest>().Testing(null);
			SerialNumberStorex pool = new SerialNumberStorex(Moto.File.PathJoin(Moto.File.CommonStorageDir, "SerialNumbers"));
			Assert.Equal(new[] { Active, Dual }, new[] { pool.FindNextSerialNumber("pt2041"), pool.FindNextSerialNumber("PT2041") });
			Assert.False(pool.SerialNumbersAvailable("PT2041"));
			Assert.Contains(Dual, Moto.File.ReadText(Path.Combine(Moto.File.CommonStorageDir, "SerialNumbers", "used.json")));
		}
	}
}

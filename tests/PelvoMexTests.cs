using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using IMoto;
using PelvoMex;
using Xunit;
using DialogResult = IMoto.DialogResult;

namespace Tests
{
	/// <summary>
	/// 005's jobs against the SRP stand-in, with the program's loader (motoutil's classes) behind
	/// PelvoMex's link; the user's answers and the program's exit are the test's.
	/// </summary>
	public class PelvoMexFixture : IDisposable
	{
		public readonly SRP.SrpServer Server;
		public readonly string Storage = Path.Combine(Path.GetTempPath(), "pelvomex-" + Guid.NewGuid().ToString("N"), "storage");
		public readonly TestUser User = new TestUser();
		public readonly Rsd Rsd;
		public readonly ILoader Loader;
		private AccountHandler account;

		public PelvoMexFixture()
		{
			Environment.SetEnvironmentVariable("MOTO_STORAGE", Storage);
			Moto.File.StorageDirName = Moto.File.StorageDirName;	// reads MOTO_STORAGE again
			Server = new SRP.SrpServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "srp-data"), Path.Combine(Storage, "..", "srp"));
			Server.Start(0);
			Environment.SetEnvironmentVariable(SRPOperationRest.BASE_URL_VARIABLE, Server.BaseUrl);
			Loader = new TestLoader(new MotoService.Loader(AppDomain.CurrentDomain.BaseDirectory), User);
			((IMoto.IMoto)Activator.CreateInstance(typeof(Rsd).Assembly.GetType("PelvoMex.Moto"), true)).SetStatic(Loader);
			Rsd = (Rsd)Loader.LoadInterface<IRsd>();
			// The station's shared firmware folder, a setting the program's login gives a new station.
			Configurations.SharedFirmwarePath = Path.Combine(Storage, "..", "SharedFirmwares");
		}

		/// <summary>
		/// Logs in and runs the update twice: first taking the new client, then declining it and
		/// taking the new matrices and data files.
		/// </summary>
		public AccountHandler Updated()
		{
			lock (this)
			{
				if (account == null)
				{
					account = new AccountHandler("tech1", "srp-tech1", false);
					string error;
					Assert.True(account.UserLogin(out error), error);
					User.Answer = title => DialogResult.Yes;
					account.CheckForUpdate(true);
					User.Answer = title => title.Contains("Installation") ? DialogResult.No : DialogResult.Yes;
					account.CheckForUpdate(true);
				}
				return account;
			}
		}

		public MotoService.Device Phone()
		{
			var device = new MotoService.Device(1, 0);
			device.Data[DeviceDataType.FingerPrint] = "pritatro/ptx/ptx:10/PTS30.2/2:user/release-keys";
			device.Data[DeviceDataType.RoCarrier] = "retbr";
			device.Data[DeviceDataType.SerialNumber] = "ZY224STAND";
			return device;
		}

		public void Dispose()
		{
			Server.Dispose();
		}
	}

	public class TestUser
	{
		public Func<string, DialogResult> Answer = title => DialogResult.No;
	}

	/// <summary>
	/// The program's loader, with the user's dialogs answered by the test, an exit that does not
	/// end the test run; large firmware goes through motoutil's download request.
	/// </summary>
	public class TestLoader : ILoader, IUser, IApp
	{
		private readonly ILoader loader;
		private readonly TestUser user;

		public TestLoader(ILoader loader, TestUser user)
		{
			this.loader = loader;
			this.user = user;
		}

		public T LoadInterface<T>()
		{
			return typeof(T) == typeof(IUser) || typeof(T) == typeof(IApp) ? (T)(object)this : loader.LoadInterface<T>();
		}

		public T LoadInterface<T>(string assemblyName) { return loader.LoadInterface<T>(assemblyName); }
		/// <summary>
		/// While 004's recipe creator does not build, one that names no CFC use case stands in for it
		/// (PhoneUpgradeLog logs every other use case as CIT).
		/// </summary>
		public List<T> LoadInterfaces<T>(List<string> assemblyNames)
		{
			List<T> loaded = loader.LoadInterfaces<T>(assemblyNames);
			return loaded.Count == 0 && typeof(T) == typeof(IRecipeCreator) ? new List<T> { (T)(object)new NoCfcRecipeCreator() } : loaded;
		}

		public object UnWrap(object wrapper) { return loader.UnWrap(wrapper); }

		public string Version { get { return "1.0.0"; } }
		public void Exit() { }
		public DialogResult YesNo(string prompt, string title) { return user.Answer(title); }
		public DialogResult Ok(string prompt, string title) { return DialogResult.OK; }
		public Login ShowLogin() { throw new NotSupportedException(); }
		public Login ShowLogin(string t, string p, string u, string pw, string o, string c) { throw new NotSupportedException(); }
		public KeyValuePair<Login, bool> ShowLoginChoice(string t, string p, string u, string pw, string d, string a, string c) { throw new NotSupportedException(); }
		public List<string> ShowChoices(List<string> c) { throw new NotSupportedException(); }
		public List<string> ShowChoices(List<string> c, string t, string p, string o, Action<SortedList<string, bool>> v) { throw new NotSupportedException(); }
		public List<string> ShowChoices(List<string> c, string t, string p, string o, string n, Action<SortedList<string, bool>> v) { throw new NotSupportedException(); }
		public List<string> ShowChoices(List<string> c, string t, string p, string o, string n, SortedList<string, System.Drawing.Image> i, Action<SortedList<string, bool>> v) { throw new NotSupportedException(); }
		public string ShowFolderDialog(string p) { throw new NotSupportedException(); }
		public string ShowFolderDialog(string p, string i) { throw new NotSupportedException(); }
		public string ShowFileDialog(string t, string f) { throw new NotSupportedException(); }
		public string ShowFileDialog(string t, string f, string i) { throw new NotSupportedException(); }
		public DialogResult YesNoCancel(string p, string t) { throw new NotSupportedException(); }
		public DialogResult OkCancel(string p, string t) { throw new NotSupportedException(); }
		public DialogResult RetryCancel(string p, string t) { throw new NotSupportedException(); }
		public string Input(string p, string t) { throw new NotSupportedException(); }
		public string Input(string p, string t, string d) { throw new NotSupportedException(); }
		public void ShowImage(string t, System.Drawing.Image i) { throw new NotSupportedException(); }
	}

	public class NoCfcRecipeCreator : IRecipeCreator
	{
		public string Name { get { return "none"; } }
		public List<UseCase> SupportedUseCases { get { return new List<UseCase>(); } }
		public List<string> SupportedSteps { get { return new List<string>(); } }
		public List<string> CreateRecipe(IDeviceManager d, UseCase u, int p, StepResultCallback s, DataCallback c, ICache o) { throw new NotSupportedException(); }
		public IRecipeStep CreateStep(string testName, ICache options) { throw new NotSupportedException(); }
	}

	public class PelvoMexTests : IClassFixture<PelvoMexFixture>
	{
		private readonly PelvoMexFixture fixture;

		public PelvoMexTests(PelvoMexFixture fixture)
		{
			this.fixture = fixture;
		}

		[Fact]
		public void LoginGivesTheStationsUseCasesAndAWrongPasswordIsRefused()
		{
			string error;
			var account = new AccountHandler("tech1", "srp-tech1", false);
			Assert.True(account.UserLogin(out error), error);
			Assert.Equal(new[] { UseCase.MotoServiceRSD, UseCase.Triage, UseCase.BlankFlash, UseCase.ReadDeviceInfo }, account.AllowedUseCases.ToArray());
			Assert.Equal("SHOP01", fixture.Rsd.GetStationDescriptor().ShopId);
			Assert.StartsWith("SHOP01-", fixture.Rsd.GetStationDescriptor().StationId);

			Assert.False(new AccountHandler("tech1", "wrong", false).UserLogin(out error));
			Assert.Equal("Invalid user name or password", error);
		}

		[Fact]
		public void NewClientAndMatricesAreDownloadedAndThePhoneFindsItsProfile()
		{
			fixture.Updated();
			Assert.True(File.Exists(Path.Combine(Configurations.TemporaryPath, "MotoServiceSetup.msi")));
			Assert.True(File.Exists(Path.Combine(Configurations.UpgradeMatrixPath, "Retail_PT2041.json.msu")));
			Assert.True(File.Exists(Path.Combine(Configurations.TriageMatrixPath, "Retail_PT2041.json.msu")));

			DeviceProfile profile = fixture.Rsd.LookupDeviceProfile(fixture.Phone());
			Assert.Equal("pritatro g8", profile.PhoneModel);
			Assert.Equal("PT2041-1", profile.PhoneName);
			string cfcFile = profile.CfcUseCases[UseCase.MotoServiceRSD].RecipeFile;
			Assert.Equal(Path.Combine(Configurations.CfcRecipePath, "PT2041_Retail.xml"), cfcFile);
			Assert.Contains("<CfcRecipe", File.ReadAllText(cfcFile));

			string cfc, firmware, bootloader;
			new PelvoMex.Phone(fixture.Phone()).GetCFCFileAndFirmware(UseCase.MotoServiceRSD, out cfc, out firmware, out bootloader);
			Assert.Equal(Path.Combine(Configurations.FirmwarePath, "PTX_PT30.2", "flashfile.xml"), firmware);
			Assert.True(SpinWait.SpinUntil(() => File.Exists(firmware), 10000));

			var triage = new TriageRecipeFile(profile.CitUseCases[UseCase.Triage].UseCaseData.RecipeFileName);
			Assert.Equal("4", triage.FileVersion);
			Assert.Equal(new[] { "Display", "Audio" }, triage.Tests.Select(test => test.Name));
			Assert.Equal(new[] { "NoDisplay", "Flicker" }, triage.Tests[0].ComplaintTypes);
		}

		[Fact]
		public void ARunsLogsAreWrittenAndUploaded()
		{
			AccountHandler account = fixture.Updated();
			var device = fixture.Phone();
			var stepInfo = new StepInfo("FlashSetup", "PT2041_Retail.xml", "Flash", "T1", "D1", "L2", "L1", 0, 0, 0, string.Empty, new UseCaseData());
			var log = new PhoneUpgradeLog(account, device);
			log.AddRecordToLog(new RsdLog(stepInfo, StepResult.Success, UseCase.Triage, true, "log1"), device);
			log.FinalizeLog();
			var xmlLog = new PhoneXmlLog(account, device, Configurations.PhoneLogPath);
			xmlLog.AddRecordToLog(new XmlLogRecord("PASS", UseCase.ReflashLite), device);
			xmlLog.FinalizeLog();

			string uploads = Path.Combine(fixture.Storage, "..", "srp", "logs", "Repairlog");
			Assert.True(SpinWait.SpinUntil(() => Directory.Exists(uploads) && Directory.GetFiles(uploads, "RSDNC_ZY224STAND_*_Log.json").Length > 0, 10000));
			string monthly = File.ReadAllText(Directory.GetFiles(Configurations.PhoneLogPath, "*_MS.txt").Single());
			Assert.Contains("ZY224STAND", monthly);
			Assert.Contains("<RESULT>PASS</RESULT>", File.ReadAllText(Directory.GetFiles(Configurations.PhoneLogPath, "PRITATRO_ZY224STAND_*.xml").Single()));

			// A last step that finds the phone not rooted logs it as not rooted.
			var rootCheck = new RsdLog(new StepInfo("VERIFY_ROOTED_STATUS", "PT2041_Retail.xml", "Root", "T2", "D2", "L2", "L1", 0, 0, 0, string.Empty, new UseCaseData()), StepResult.Success, UseCase.Triage, true, "log2");
			new PhoneUpgradeLog(account, device).AddRecordToLog(rootCheck, device);
			Assert.Equal("N", rootCheck.Rooted);
		}

		[Fact]
		public void TheSharingClientReadsItsOptions()
		{
			fixture.Updated();
			string appData = SharingClient.Instance.AppDataPath;
			Directory.CreateDirectory(Path.Combine(appData, "Matrices"));
			File.Copy(Path.Combine(Configurations.UpgradeMatrixPath, "Retail_PT2041.json.msu"), Path.Combine(appData, "Matrices", "Retail_PT2041.json.msu"), true);
			File.WriteAllText(Path.Combine(appData, "options.json"), "{\"UseCases\":\"" + fixture.Loader.LoadInterface<ISecurity>().EncryptString("MotoServiceRSD") + "\",\"RsdServerType\":\"Development\"}");

			Assert.Equal("Development", SharingClient.Instance.RsdServerType);
			Assert.True(SharingClient.Instance.IsFirmWareNeeded("PTX_PT30.2"));
			Assert.False(SharingClient.Instance.IsFirmWareNeeded("PT2041_Retail.xml"));
		}

		[Fact]
		public void TheMmRequestFormOpensShowingTheProcesses()
		{
			fixture.Rsd.ReportMmRequestProcess(new MMRequestProcess(0, "ZY224STAND", ProcessStatus.Downloaded, 1));
			MMRequestForm form = fixture.Rsd.ShowMmRequestProcesses();
			ListView list = form.Controls.OfType<ListView>().Single();
			Assert.Equal(new[] { "00001", "ZY224STAND", "00001", "Downloaded" }, list.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Take(4).Select(item => item.Text));
			form.Close();
			Assert.Null(fixture.Rsd.MmRequestProcessesForm);
		}
	}
}

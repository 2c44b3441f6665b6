using System;
using System.IO;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using PnPDeviceManagement;
using testcommandsharp;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 003's step families run through BaseTest.Execute against the phone stand-in's state file
	/// (PHONE_STATE, read by the native library stand-ins) and its interfaces (PNP_DEVICES).
	/// </summary>
	[Collection("PnP")]
	public class StepFamiliesTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "steps-" + Guid.NewGuid().ToString("N"));
		readonly string state;

		public StepFamiliesTests()
		{
			new EllaNo.Moto().SetStatic(new MotoService.Loader(AppDomain.CurrentDomain.BaseDirectory));
			Directory.CreateDirectory(dir);
			state = Path.Combine(dir, "phone-state.txt");
			Environment.SetEnvironmentVariable("PHONE_STATE", state);
			string devices = Path.Combine(dir, "pnpdevices.conf");
			File.WriteAllText(devices, "1 CSR standin-csr\n");
			Environment.SetEnvironmentVariable("PNP_DEVICES", devices);
			testcommandclass.MyManager = new PnPDeviceManager();
			testcommandclass.InitializePNPManager(1, null);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("PHONE_STATE", null);
			Directory.Delete(dir, true);
		}

		static int Run(BaseTest step)
		{
			ParametricDataStruct p = new ParametricDataStruct();
			return step.Execute("t", 1, null, ref p);
		}

		[Fact]
		public void CsrBluetoothAddressIsReadFromThePhonesChip()
		{
			File.WriteAllLines(state, new[] { "power=on", "csr:bd_address=0024BA5E0F11", "csr:firmware_version=8241" });
			CsrReadBDAddress read = new CsrReadBDAddress { CurrentPhoneIdentifiers = new PhoneIdentifiers() };
			Assert.Equal((int)CfcNexTestErrorCodes.Success, Run(read));
			Assert.Equal("0024BA5E0F11", read.CurrentPhoneIdentifiers.PhoneULMA1);
		}

		[Fact]
		public void StepsFailWithTheirOwnCodeWhenThePhoneAnswersWrong()
		{
			// A phone without a CSR chip: the address read fails and no address is recorded.
			File.WriteAllLines(state, new[] { "power=on" });
			CsrReadBDAddress read = new CsrReadBDAddress { CurrentPhoneIdentifiers = new PhoneIdentifiers() };
			Assert.Equal((int)CfcNexTestErrorCodes.CSRBDAddressReadFailed, Run(read));
			Assert.Equal(string.Empty, read.CurrentPhoneIdentifiers.PhoneULMA1);
		}
	}
}

using System;
using System.IO;
using System.Linq;
using CfcNexTest.Tests;
using PnPDeviceManagement;
using testcommandsharp;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 003's step families run by the test executive stand-in (stubs/NexTest) from a recipe, against
	/// the phone stand-in's state file (PHONE_STATE, read by the native library stand-ins) and its
	/// interfaces (PNP_DEVICES).
	/// </summary>
	[Collection("PnP")]
	public class StepFamiliesTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "steps-" + Guid.NewGuid().ToString("N"));
		readonly PnPDeviceManager previousManager = testcommandclass.MyManager;
		readonly string state;

		public StepFamiliesTests()
		{
			new EllaNo.Moto().SetStatic(new MotoService.Loader(AppDomain.CurrentDomain.BaseDirectory));
			Directory.CreateDirectory(dir);
			state = Path.Combine(dir, "phone-state.txt");
			Environment.SetEnvironmentVariable("PHONE_STATE", state);
		}

		public void Dispose()
		{
			testcommandclass.MyManager = previousManager;
			Environment.SetEnvironmentVariable("PHONE_STATE", null);
			Environment.SetEnvironmentVariable("PNP_DEVICES", null);
			Directory.Delete(dir, true);
		}

		/// <summary>Runs one step on port 1 and gives its result code as the executive prints it.</summary>
		string RunStep(string devices, string api)
		{
			string file = Path.Combine(dir, "pnpdevices.conf");
			File.WriteAllText(file, devices);
			Environment.SetEnvironmentVariable("PNP_DEVICES", file);
			testcommandclass.MyManager = new PnPDeviceManager();
			string recipe = Path.Combine(dir, "recipe.xml");
			File.WriteAllText(recipe, "<Recipe xmlns='http://www.pritatro.com/globaltest/nextest2010/cfcrecipe'><RecipeSections><MainEntry>" +
				$"<Test><TestName>STEP</TestName><ApiToExecute>{api}</ApiToExecute><PreConditionTestName /></Test></MainEntry></RecipeSections></Recipe>");
			StringWriter output = new StringWriter();
			NexTest.Host.Run(recipe, 1, output);
			return output.ToString().Split('\n').Single(l => l.StartsWith("STEP\t")).Split('\t')[1];
		}

		[Fact]
		public void CsrBluetoothAddressIsReadFromThePhonesChip()
		{
			File.WriteAllLines(state, new[] { "power=on", "csr:bd_address=0024BA5E0F11", "csr:firmware_version=8241" });
			Assert.Equal("0", RunStep("1 CSR standin-csr\n", "CfcNexTest.Tests.CsrReadBDAddress"));
			Assert.Equal("0", RunStep("1 CSR standin-csr\n", "CfcNexTest.Tests.CsrReadFirmwareVersion"));
		}

		[Fact]
		public void StepsFailWithTheirOwnCodeWhenThePhoneAnswersWrong()
		{
			// A phone without a CSR chip: the address read fails with the step's own code.
			File.WriteAllLines(state, new[] { "power=on" });
			Assert.Equal(((int)CfcNexTestErrorCodes.CSRBDAddressReadFailed).ToString(), RunStep("1 CSR standin-csr\n", "CfcNexTest.Tests.CsrReadBDAddress"));
		}
	}
}

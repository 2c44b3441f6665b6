using System;
using System.IO;
using System.Linq;
using PnPDeviceManagement;
using testcommandsharp;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The test executive stand-in (stubs/NexTest) running CFC recipes: the shipped example against
	/// the phone stand-in, the precondition rules, and a step that is not in the build.
	/// </summary>
	public class NexTestTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "nextest-" + Guid.NewGuid().ToString("N"));
		readonly PnPDeviceManager previousManager = testcommandclass.MyManager;
		Phone.TestCommandServer phone;

		public NexTestTests()
		{
			new EllaNo.Moto().SetStatic(new MotoService.Loader(AppDomain.CurrentDomain.BaseDirectory));
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			phone?.Stop();
			testcommandclass.MyManager = previousManager;
			Environment.SetEnvironmentVariable("PNP_DEVICES", null);
			Environment.SetEnvironmentVariable("VIRTUAL_MODE", null);
			Moto.File.StorageDirName = Moto.File.StorageDirName;
			Directory.Delete(dir, true);
		}

		string[] Run(string recipe, out bool passed)
		{
			StringWriter output = new StringWriter();
			passed = NexTest.Host.Run(recipe, 1, output);
			return output.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(l => l.Contains("\t") || l.StartsWith("equipment")).ToArray();
		}

		string Recipe(params string[] tests)
		{
			string file = Path.Combine(dir, "recipe.xml");
			File.WriteAllText(file, "<Recipe xmlns='http://www.pritatro.com/globaltest/nextest2010/cfcrecipe'><RecipeSections><MainEntry>" + string.Concat(tests) + "</MainEntry></RecipeSections></Recipe>");
			return file;
		}

		static string Test(string name, string api = "CfcNexTest.Tests.Delay", string precondition = "", string value = "") =>
			$"<Test><TestName>{name}</TestName><ApiToExecute>{api}</ApiToExecute><PreConditionTestName>{precondition}</PreConditionTestName><PreConditionValue>{value}</PreConditionValue>" +
			"<Parameters><TestParameter><ParamName>DelayTimeInMilliseconds</ParamName><Value>0</Value></TestParameter></Parameters></Test>";

		[Fact]
		public void ExampleRecipeRunsItsStepsAgainstThePhoneInOrder()
		{
			string state = Path.Combine(dir, "phone-state.txt");
			File.WriteAllLines(state, new[] { "serial=TST0001", "power=on", "seem:0226:1=083A85420015111101" });
			phone = new Phone.TestCommandServer(state, 0);
			phone.Start();
			string devices = Path.Combine(dir, "pnpdevices.conf");
			File.WriteAllText(devices, $"1 NETWORK 127.0.0.1:{phone.Port}\n");
			Environment.SetEnvironmentVariable("PNP_DEVICES", devices);
			testcommandclass.MyManager = new PnPDeviceManager();
			Environment.SetEnvironmentVariable("VIRTUAL_MODE", "YES");

			string[] lines = Run(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example.recipe"), out bool passed);
			Assert.True(passed, string.Join("\n", lines));
			Assert.Equal(new[] { "SET_PRODUCT_ATTRIBUTES\t0", "IS_DEVICE_CONNECTED\t0", "READ_IMEI\t0", "SETTLE\t0", "WAIT_FOR_UNPROGRAMMED_IMEI\tSKIP" },
				lines.Skip(2).Select(l => string.Join("\t", l.Split('\t').Take(2))));
			Assert.Equal(new[] { "equipment TCMD: OnLine", "equipment AUDIO: OnLine" }, lines.Take(2));
		}

		[Fact]
		public void StepRunsOnlyWhenItsPreconditionTestGaveThatValue()
		{
			string[] lines = Run(Recipe(Test("FIRST"), Test("WHEN_SKIPPED", precondition: "FIRST", value: "TestSkipped"),
				Test("WHEN_NOT_RUN", precondition: "LATER", value: "TestPassed"), Test("WHEN_PASSED", precondition: "first", value: "TestPassed"), Test("LATER")), out bool passed);
			Assert.True(passed);
			Assert.Equal(new[] { "FIRST\t0", "WHEN_SKIPPED\tSKIP", "WHEN_NOT_RUN\tSKIP", "WHEN_PASSED\t0", "LATER\t0" }, lines.Select(l => string.Join("\t", l.Split('\t').Take(2))));
		}

		[Fact]
		public void UnknownStepIsReportedAndTheRunGoesOn()
		{
			string[] lines = Run(Recipe(Test("MISSING", "CfcNexTest.Tests.NoSuchStep"), Test("NEXT")), out bool passed);
			Assert.False(passed);
			Assert.Equal(new[] { "MISSING\tUNKNOWN\tno step CfcNexTest.Tests.NoSuchStep in this build", "NEXT\t0" }, lines.Select(l => l.Split('\t').Length > 2 && l.Contains("UNKNOWN") ? l : string.Join("\t", l.Split('\t').Take(2))));
		}
	}
}

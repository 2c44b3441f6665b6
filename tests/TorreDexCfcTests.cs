using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CfcNexTest.DataAccess;
using IMoto;
using MotoService;
using TorreDex;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 004's steps that hand over to 003: the CFC order info, and the recipe creator's CfcTest steps.
	/// </summary>
	public class TorreDexCfcTests : IDisposable
	{
		readonly Loader loader = NexTest.Host.Link();
		readonly string dir = Path.Combine(Path.GetTempPath(), "torredex-cfc-" + Guid.NewGuid().ToString("N"));
		readonly Cache cache = new Cache();
		readonly Device device = new Device(1, 0);
		const string Active = "351234567890132", Dual = "351234567890140";

		public TorreDexCfcTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		[Fact]
		public void OrderInfoCarriesBothImeisTheSkuAndPcbProgramming()
		{
			cache.Store("useCaseData", new UseCaseData { UseCaseName = UseCase.Pcb_Program, MSMarketName = "pritatro g" });
			device.Model = "PT2041-4-DS";
			cache.Store("serialNumber", Active);
			cache.Store("dualSerialNumber", Dual);
			Assert.Equal(StepResult.Passed, SetupTest.CreateTest("SetOrderInfoSetup", null).Run(device, cache));
			Dictionary<string, string> unit = cache.Read<NexTestCfcDataToolkit>("orderInfo").UnitDataSet.GetRows().Single();
			Assert.Equal(new[] { Active, Dual, Active, "0000000000", "PT2041-4", "yes" }, new[] { "IMEI", "IMEI2", "MEID", "MSN", "SKU", "PCB_PROGRAMMING" }.Select(k => unit[k]));
			Assert.True(cache.Contains("phoneId"));
		}

		static string Test(string name, string delay, string more = "<PreConditionTestName />") =>
			$"<Test><TestName>{name}</TestName><ApiToExecute>CfcNexTest.Tests.Delay</ApiToExecute>{more}<Parameters><TestParameter><ParamName>DelayTimeInMilliseconds</ParamName><Value>{delay}</Value></TestParameter></Parameters></Test>";

		[Fact]
		public void RecipeRunsTheCfcTestsWithTheirSkipPreconditionAndRetryRules()
		{
			string recipe = Path.Combine(dir, "recipe.xml");
			File.WriteAllText(recipe, "<Recipe xmlns='http://www.pritatro.com/globaltest/nextest2010/cfcrecipe'><RecipeSections><MainEntry>" +
				Test("Wait", "0") + Test("Skipped", "0", "<PreConditionTestName /><Skip>true</Skip>") +
				Test("AfterWait", "0", "<PreConditionTestName>Wait</PreConditionTestName><PreConditionValue>TestPassed</PreConditionValue>") +
				Test("AfterSkipped", "0", "<PreConditionTestName>Skipped</PreConditionTestName><PreConditionValue>TestPassed</PreConditionValue>") +
				Test("Retried", "-2", "<MaxAttempts>3</MaxAttempts><StopOnFail>false</StopOnFail><PreConditionTestName />") + Test("Stopping", "-2") + Test("Unreadable", "soon") +
				"</MainEntry></RecipeSections></Recipe>");
			cache.Store("useCaseData", new UseCaseData { UseCaseName = UseCase.Program_Wifi_only, RecipeFileName = recipe });
			IRecipeCreator creator = loader.LoadInterfaces<IRecipeCreator>(new List<string> { "torredex" }).Single();
			List<string> steps = creator.CreateRecipe(new DeviceManager(), UseCase.Program_Wifi_only, 1, null, null, cache);
			Assert.Equal(new[] { "SetOrderInfoSetup", "Wait", "Skipped", "AfterWait", "AfterSkipped", "Retried", "Stopping", "Unreadable", "SetFactoryFlagsSetup" }, steps);
			cache.Store("orderInfo", new NexTestCfcDataToolkit());
			cache.Store("phoneId", new PhoneIdentifiers());
			List<StepResult> results = steps.Skip(1).Take(6).Select(s => creator.CreateStep(s, cache).Run(device, cache)).ToList();
			Assert.Equal(new List<StepResult> { StepResult.Success, StepResult.Skip, StepResult.Success, StepResult.Skip, StepResult.Warning, StepResult.ErrorStop }, results);
			Assert.Equal(7, cache.Read<int>("sequenceNumber"));
			// A parameter value the step can't take refuses the step instead of running it without that value.
			Assert.Throws<NotSupportedException>(() => creator.CreateStep("Unreadable", cache).Run(device, cache));
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IMoto;
using PelvoMex;
using TorneTo;

namespace MotoService
{
	/// <summary>
	/// The program's start: motoservice.exe [use case] [port]. Links every part to the loader and
	/// logs the start; given a use case it logs in (the user's login dialog, answered from
	/// MOTO_ANSWERS when unattended), brings the matrices up to date, reads the phone on the port,
	/// looks up its profile and the use case's CFC recipe, runs the recipe step by step and files
	/// the run's logs. Without a use case it lists the use cases the recipe creators support.
	/// </summary>
	public static class Program
	{
		private static string TAG { get { return "MotoService.Program"; } }

		private static int Main(string[] args)
		{
			UseCase? useCase = args.Length > 0 ? (UseCase)Enum.Parse(typeof(UseCase), args[0], true) : (UseCase?)null;
			int port = args.Length > 1 ? int.Parse(args[1]) : 1;

			Loader loader = new Loader(AppDomain.CurrentDomain.BaseDirectory);
			ILog log = loader.LoadInterface<ILog>();
			log.Info(TAG, string.Format("motoservice {0} started: use case {1}, port {2}", loader.LoadInterface<IApp>().Version, useCase.HasValue ? useCase.ToString() : "(none)", port));
			LinkParts(loader, log);

			ICache options = loader.LoadInterface<IAppOptions>().Cache;
			DeviceManager deviceManager = (DeviceManager)loader.LoadInterface<IDeviceManager>();
			IDevice device = deviceManager.GetDevice(port);
			List<IRecipeCreator> creators = loader.LoadInterfaces<IRecipeCreator>(new List<string> { "torredex" });
			if (!useCase.HasValue)
			{
				log.Info(TAG, creators.Count == 0 ? "No recipe creator in torredex" : "Use cases: " + string.Join(", ", creators.SelectMany(c => c.SupportedUseCases).Distinct()));
				return 0;
			}
			try
			{
				AccountHandler account = LogIn(loader, log);
				UseCaseData useCaseData = account != null ? LookUpPhone(loader, log, deviceManager, device, useCase.Value) : null;
				if (useCaseData == null)
				{
					return 1;
				}
				// The run's values (serial numbers, results) stay in the run; the options are kept from run to run.
				ICache run = new Cache((Cache)options);
				run.Store("useCaseData", useCaseData);
				return RunRecipe(log, account, creators, deviceManager, device, useCase.Value, run) ? 0 : 1;
			}
			catch (Exception e)
			{
				log.Error(TAG, string.Format("{0} stopped: {1}", useCase, e.Message));
				log.Debug(TAG, e.ToString());
				return 1;
			}
		}

		/// <summary>
		/// Hands the loader to each part's link: EllaNo.Moto (003), PelvoMex.Moto (005), 001's
		/// facade, a link of 004 if it has one, and motoutil's. The test executive links the parts
		/// it hosts with it too.
		/// </summary>
		public static void LinkParts(Loader loader, ILog log)
		{
			new Moto.Link().SetStatic(loader);
			foreach (string part in new[] { "CfcNexTest", "PelvoMex", "torredex" })
			{
				Link(loader, log, part, new MotoWrapper());
			}
			Link(loader, log, "CyvaTec", new TorlalioWrapper());
		}

		private static void Link(Loader loader, ILog log, string part, MotoWrapper link)
		{
			Assembly assembly = loader.LoadAssembly(part);
			if (assembly != null && link.Verify(assembly))
			{
				link.LoadFrom(assembly);
				link.SetStatic(loader);
				log.Debug(TAG, string.Format("Linked {0} ({1})", part, link.UnWrap().GetType().FullName));
			}
			else
			{
				log.Warning(TAG, "No link class in " + part);
			}
		}

		/// <summary>
		/// Logs in with the user's login (the dialog, or the answers file's "Login=user:password"),
		/// hands it to the web services and brings the client, matrices and data files up to date;
		/// null when none is given or it is refused. The test executive logs in with it too.
		/// </summary>
		public static AccountHandler LogIn(ILoader loader, ILog log)
		{
			Login login = loader.LoadInterface<IUser>().ShowLogin();
			if (login == null)
			{
				log.Error(TAG, "No login given");
				return null;
			}
			// The station's shared firmware folder is a setting of the program; a new station takes the default one.
			if (Configurations.SharedFirmwarePath == string.Empty)
			{
				Configurations.SharedFirmwarePath = Configurations.SharedFirmwarePath0;
			}
			AccountHandler account = new AccountHandler(login.UserName, login.Password, false);
			string error;
			if (!account.UserLogin(out error))
			{
				log.Error(TAG, string.Format("Login of '{0}' refused: {1}", login.UserName, error));
				return null;
			}
			loader.LoadInterface<IWeb>().Login = login;
			log.Info(TAG, string.Format("Logged in as {0} at station {1}", login.UserName, Configurations.StationDescriptor.StationId));
			account.CheckForUpdate(true);
			return account;
		}

		/// <summary>
		/// Reads the phone and looks up its profile in the matrices: its model and CFC recipe file
		/// (the use case's own, else the one the phone's service recipe names); null when the
		/// matrices have none for it.
		/// </summary>
		private static UseCaseData LookUpPhone(ILoader loader, ILog log, DeviceManager deviceManager, IDevice device, UseCase useCase)
		{
			deviceManager.ReadDeviceData(device, null);
			DeviceProfile profile = loader.LoadInterface<IRsd>().LookupDeviceProfile(device);
			DeviceProfile.CfcRecipe recipe;
			if (!profile.CfcUseCases.TryGetValue(useCase, out recipe) && (recipe = profile.CfcUseCases.Values.FirstOrDefault()) == null)
			{
				log.Error(TAG, string.Format("No CFC recipe for the phone {0} in the matrices", device));
				return null;
			}
			((Device)device).Model = profile.PhoneName;
			log.Info(TAG, string.Format("Phone {0}: {1} {2}, recipe {3}", device, profile.PhoneModel, profile.Carrier, recipe.RecipeFile));
			return new UseCaseData { UseCaseName = useCase, RecipeFileName = recipe.RecipeFile, DetectedModel = profile.PhoneModel, MSMarketName = profile.PhoneModel, ChannelId = profile.ChannelId, Technology = profile.Technology, RoCarrier = device.GetData(DeviceDataType.RoCarrier) };
		}

		/// <summary>
		/// Creates the use case's recipe with the first creator that supports it and runs its steps
		/// in order, printing each step's result and logging it in the phone's upgrade log; the run's
		/// result goes to its XML log. True when every step passed.
		/// </summary>
		private static bool RunRecipe(ILog log, AccountHandler account, List<IRecipeCreator> creators, IDeviceManager deviceManager, IDevice device, UseCase useCase, ICache options)
		{
			IRecipeCreator creator = creators.FirstOrDefault(c => c.SupportedUseCases.Contains(useCase));
			if (creator == null)
			{
				log.Error(TAG, "No recipe creator supports " + useCase);
				return false;
			}
			StepResultCallback stepResult = (info, result) => log.Info(TAG, string.Format("{0}: {1}", info.StepName, result));
			DataCallback data = (name, value) => log.Debug(TAG, string.Format("{0} = {1}", name, value));
			UseCaseData useCaseData = options.Read<UseCaseData>("useCaseData");
			PhoneUpgradeLog upgradeLog = new PhoneUpgradeLog(account, device);
			string logId = Guid.NewGuid().ToString("N");
			bool passed = true;
			List<string> steps = creator.CreateRecipe(deviceManager, useCase, device.PortNumber, stepResult, data, options);
			for (int i = 0; i < steps.Count; i++)
			{
				using (IRecipeStep step = creator.CreateStep(steps[i], options))
				{
					// A step that throws stops the run (a refusal, a cancelled prompt): its result is an error.
					string error = string.Empty;
					bool stop = false;
					StepResult result;
					try
					{
						result = step.Run(device, options);
					}
					catch (Exception e)
					{
						error = e.Message;
						result = StepResult.Error;
						stop = true;
					}
					Console.WriteLine("{0,-40} {1}{2}", steps[i], result, error == string.Empty ? string.Empty : ": " + error);
					passed &= result == StepResult.Passed || result == StepResult.Skip;
					stop |= result == StepResult.ErrorStop;
					StepInfo info = new StepInfo(steps[i], System.IO.Path.GetFileName(useCaseData.RecipeFileName), steps[i], string.Empty, string.Empty, string.Empty, string.Empty, step.HighLimit, step.LowLimit, step.TestValue, string.Empty, useCaseData) { ErrorMessage = error };
					upgradeLog.AddRecordToLog(new RsdLog(info, result, useCase, stop || i == steps.Count - 1, logId), device);
					if (stop)
					{
						break;
					}
				}
			}
			upgradeLog.FinalizeLog();
			PhoneXmlLog xmlLog = new PhoneXmlLog(account, device, Configurations.PhoneLogPath);
			xmlLog.AddRecordToLog(new XmlLogRecord(passed ? "PASS" : "FAIL", useCase), device);
			xmlLog.FinalizeLog();
			return passed;
		}

		/// <summary>
		/// 001's link is its facade class "Torlalio".
		/// </summary>
		private class TorlalioWrapper : MotoWrapper
		{
			public TorlalioWrapper()
			{
				WrappedTypeName = "Torlalio";
			}
		}
	}
}

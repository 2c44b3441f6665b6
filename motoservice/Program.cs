using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IMoto;
using TorneTo;

namespace MotoService
{
	/// <summary>
	/// The program's start: motoservice.exe [use case] [port]. Links every part to the loader,
	/// logs the start, reads the phone on the port and runs the use case's recipe step by step.
	/// Without a use case it lists the use cases the recipe creators support.
	/// </summary>
	internal static class Program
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
				return RunRecipe(log, creators, deviceManager, device, useCase.Value, options) ? 0 : 1;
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
		/// facade, a link of 004 if it has one, and motoutil's.
		/// </summary>
		private static void LinkParts(Loader loader, ILog log)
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
		/// Creates the use case's recipe with the first creator that supports it and runs its steps
		/// in order, printing each step's result; true when every step passed.
		/// </summary>
		private static bool RunRecipe(ILog log, List<IRecipeCreator> creators, IDeviceManager deviceManager, IDevice device, UseCase useCase, ICache options)
		{
			IRecipeCreator creator = creators.FirstOrDefault(c => c.SupportedUseCases.Contains(useCase));
			if (creator == null)
			{
				log.Error(TAG, "No recipe creator supports " + useCase);
				return false;
			}
			StepResultCallback stepResult = (info, result) => log.Info(TAG, string.Format("{0}: {1}", info.StepName, result));
			DataCallback data = (name, value) => log.Debug(TAG, string.Format("{0} = {1}", name, value));
			options.Store("useCaseData", new UseCaseData { UseCaseName = useCase });
			bool passed = true;
			foreach (string stepName in creator.CreateRecipe(deviceManager, useCase, device.PortNumber, stepResult, data, options))
			{
				using (IRecipeStep step = creator.CreateStep(stepName, options))
				{
					StepResult result = step.Run(device, options);
					Console.WriteLine("{0,-40} {1}", stepName, result);
					passed &= result == StepResult.Passed || result == StepResult.Skip;
					if (result == StepResult.ErrorStop)
					{
						break;
					}
				}
			}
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

using System;
using System.Collections.Generic;

namespace IMoto
{
	/// <summary>
	/// Builds the steps of a use case's recipe.
	/// </summary>
	public interface IRecipeCreator
	{
		string Name { get; }
		List<string> CreateRecipe(IDeviceManager deviceManager, UseCase useCase, int portNumber, StepResultCallback callback, DataCallback dataCallback, ICache options);
		List<UseCase> SupportedUseCases { get; }
		IRecipeStep CreateStep(string testName, ICache options);
		List<string> SupportedSteps { get; }
	}

	/// <summary>
	/// One step of a recipe, run on a device.
	/// </summary>
	public interface IRecipeStep : IDisposable
	{
		string Name { get; }
		StepResult Run(IDevice device, ICache cache);
		List<KeyValuePair<string, string>> Data { get; }
		List<KeyValuePair<StepInfo, StepResult>> SubResults { get; }
		SortedList<string, Action<ICache>> CleanupTasks { get; }
		StepResult Result { get; }
		DateTime Timestamp { get; }
		double HighLimit { get; }
		double LowLimit { get; }
		double TestValue { get; }
	}

	public interface ITempTest
	{
		object Testing(object args);
	}

	/// <summary>
	/// The phone's test-command channel. Its users call the implementing class directly.
	/// </summary>
	public interface ITestCommand
	{
	}

	/// <summary>
	/// The interface a test command connects on.
	/// </summary>
	public enum InterfaceType
	{
		DPP_PST,
	}

	/// <summary>
	/// The mode the phone runs in: normal (BP) or factory test (FTM).
	/// </summary>
	public enum Mode
	{
		BP,
		FTM,
	}

	/// <summary>
	/// The phone's network test-command sockets.
	/// </summary>
	public enum NetworkInterfaceType
	{
		SOCKET1,
		SOCKET2,
	}

	/// <summary>
	/// Factory flags kept on the phone.
	/// </summary>
	[Flags]
	public enum DeviceFlags
	{
		None = 0,
		FilePhoneHalt = 1,
	}

	/// <summary>
	/// The outcome of a step. Success and Passed, Failure and Failed are the same outcome under two
	/// names, so a step that returns either is logged the same way.
	/// </summary>
	public enum StepResult
	{
		None,
		NotTested,
		TestStarted,
		Passed,
		Success = Passed,
		Failed,
		Failure = Failed,
		Warning,
		AttentionNeeded,
		Skip,
		Cancelled,
		Error,
		ErrorStop,
	}

	/// <summary>
	/// What a step was and how it went, for the logs.
	/// </summary>
	public class StepInfo
	{
		public StepInfo(string stepName, string recipeName, string apiName, string testCode, string detailedCode, string level2Code, string level1Code,
			double highLimit, double lowLimit, double testValue, string textTestValue, UseCaseData useCaseData)
		{
			StepName = stepName;
			RecipeName = recipeName;
			ApiName = apiName;
			TestCode = testCode;
			DetailedCode = detailedCode;
			Level2Code = level2Code;
			Level1Code = level1Code;
			HighLimit = highLimit;
			LowLimit = lowLimit;
			TestValue = testValue;
			TextTestValue = textTestValue;
			UseCaseData = useCaseData;
			ErrorCode = string.Empty;
			ErrorMessage = string.Empty;
		}

		public string StepName { get; private set; }
		public string RecipeName { get; private set; }
		public string ApiName { get; private set; }
		public string TestCode { get; private set; }
		public string DetailedCode { get; private set; }
		public string Level2Code { get; private set; }
		public string Level1Code { get; private set; }
		public double HighLimit { get; private set; }
		public double LowLimit { get; private set; }
		public double TestValue { get; private set; }
		public string TextTestValue { get; private set; }
		public UseCaseData UseCaseData { get; set; }
		public string ErrorCode { get; set; }
		public string ErrorMessage { get; set; }
	}

	/// <summary>
	/// The settings a use case runs with on one device.
	/// </summary>
	public class UseCaseData
	{
		public UseCase UseCaseName { get; set; }
		public string RecipeFileName { get; set; } = string.Empty;
		public string DetectedModel { get; set; } = string.Empty;
		public string FlashFileName { get; set; } = string.Empty;
		public string LatestFlashVersion { get; set; } = string.Empty;
		public string BootloaderName { get; set; } = string.Empty;
		public string ChannelId { get; set; } = string.Empty;
		public string FSGCarrierId { get; set; } = string.Empty;
		public string RoCarrier { get; set; } = string.Empty;
		public string CarrierSKU { get; set; } = string.Empty;
		public string MSMarketName { get; set; } = string.Empty;
		public string Technology { get; set; } = string.Empty;
		public string UserCarrier { get; set; } = string.Empty;
		public string UserPhoneName { get; set; } = string.Empty;
		public string WorkOrder { get; set; } = string.Empty;
		public string HwTokenIp { get; set; } = string.Empty;
		public string CitStationType { get; set; } = string.Empty;
		public string AuditLevel { get; set; } = string.Empty;
	}

	/// <summary>
	/// The jobs the service offers; the server names them by these names.
	/// </summary>
	public enum UseCase
	{
		NotDefined,
		MotoServiceRSD,
		Triage,
		BatchProv,
		EnterpriseActivation,
		BlankFlash,
		ReadyToShipSoftwareUpdate,
		RadioOnlyUpdate,
		PartialFlash,
		CustomFlash,
		SerialNumberWrite,
		IMEIWrite,
		ReadBPI,
		ReadSIMLockStatus,
		LockSIM,
		SearchUpdate,
		RSDLite,
		Recovery,
		CallStateRetriever,
		MotoLockIMEI,
		CheckDevice,
		EnableResourceServices,
		DisableResourceServices,
		RebootPhone,
		FavoritesQueryDMandFlash,
		LockBootloader,
		ReadBarcode,
		ResetChip,
		NVBackupRestore,
		ResetCustomSoftwareStatusFlag,
		WriteBatteryAndPPR,
		ReadBatteryAndPPR,
		WriteAckMode,
		ReadAckMode,
		WriteMarketingColor,
		ReadMarketingColor,
		Activation,
		SetRegion,
		InhibitShutdownOnChargerRemoval,
		SecureWipeEmmc,
		DUTFileMounter,
		EraseUserData,
		UnlockBootloader,
		ReadDeviceInfo,
		WriteDeviceInfo,
		FactoryReset,
		ReadWarrantyStatus,
		WriteWarrantyStatus,
		ReadEsim,
		WriteEsim,
		DeviceDiagnostics,
		BoardSwap,
		RePackage_DirectID,
		Program_DirectID,
		Program_PCB_Self_Transfer,
		Eview_Program,
		Program_Wifi_only,
		Pcb_Program,
		Pcb_Program_eFuse_Patch,
		RDU_260_PREPERSO_PLAYLIST,
		RDU_1500_PREPERSO_PLAYLIST,
		RDU_260_June2018,
		RDU_1500_June2018,
		UPGRADE_PREPERSO_SEQUENCE_100_260,
		UPGRADE_PREPERSO_SEQUENCE_250_1500,
		RDU_260_PREPERSO_SEQUENCE,
		RDU_1500_PREPERSO_SEQUENCE,
		CloneRecovery,
		BlankPcbaCloneRecovery,
		Cit,
		EF_Recovery,
		ValidateSerialNumber,
		ProgramBarcode,
		ProgramSerialNumber,
		GenericFlash,
		RewritePropertyB,
		AmpMod,
		ProgramDualSerialNumber,
		WiFiOta,
		ReflashLite,
	}
}

using System;
using System.Collections.Generic;

namespace IMoto
{
	/// <summary>
	/// The service back end: the user's use cases, downloads, tokens, the station and device profiles.
	/// </summary>
	public interface IRsd
	{
		List<UseCase> AllowedUseCases();
		void DownloadFile(string path, bool unzip);
		string GetCustomizationFileName(List<string> serialNumbers);
		/// <summary>
		/// Returns the token; expire receives its lifetime in seconds, as text.
		/// </summary>
		string GetSOAToken(SOATokenType type, ref string expire);
		StationDescriptor GetStationDescriptor();
		DeviceProfile LookupDeviceProfile(IDevice device);
	}

	/// <summary>
	/// The corporate web services and the hardware security token.
	/// </summary>
	public interface IWeb
	{
		Login Login { get; set; }
		ServiceAccessType AccessType { get; set; }
		bool IsHardwareTokenValid();
		string TokenIp { get; }
		TokenInfo ValidateToken();
		SortedDictionary<string, string> WarrantyRequest(string serialNumber);
		SortedDictionary<string, string> WarrantyRequest(string serialNumber, string type);
		SortedList<UnlockCode.CodeType, UnlockCode> UnlockRequest(string serialNumber);
		string WhisperRequest(string serialNumber);
		byte[] PkiRequest(string serialNumber, string pkiType, string dhKey, string logId);
		byte[] DbsRequest(string clientRequestType, string newSerialNumber, string oldSerialNumber, string passwordChangeRequired, byte[] unsignedMessage, string logId);
		byte[] DbsRequest(string clientIpAddress, string mascId, string requestType, bool productiontype, string oldImei, string newImei, string passwordChangeReq, byte[] signedMessage, string logId, out string ServerId, out int nErrorCode, out string sErrorMessage);
		void ProcessLogUpdate(string serialNumber, string transactionId, bool passed);
		void UpdUpdate(string serialNumber, SortedList<UpdDataType, string> updates);
		void ServiceCentral(string workOrder, string serialNumber, string softwareVersionIn, string softwareVersionOut, string flexVersionIn, string flexVersionOut, DateTime testingTimestamp, DateTime softwareUpgradeTimestamp, StepResult testingResult, string testingNotes);
		SortedList<UnlockCode.CodeType, UnlockCode> BoardSwapRequest(string serialNumber);
		string PcbaSerialNumberRequest(string snType, string customer, string numberOfUlma, string gppdId, string buildType, string protocol, string boardAssembly, string trackId);
		void PcbaSuccessUpdate(string serialNumber, string snType, string status, string msl, string otksl, string servicePassCode);
		void PcbaSwapRequest(string clientIp, string serialNoIn, string serialNoOut, string serialNoType, string dualSerialNoIn, string dualSerialNoOut, string dualSerialNoType, string triSerialNoIn, string triSerialNoOut, string triSerialNoType, string repairDate, string iccId, string cit, string apc, string transModel, string custModel, string mktModel, string itemCode, string intelControlKey, bool validation);
		string PcbaSerialFetch(string serialNumber);
		void WeChat(string serialNo, string serialType, string dualSerialNo, string triSerialNo, string deviceModel, string deviceIds, string securityLevel, string attkPubKey, string brandName, string trackId);
		void Rsu(string serialNo, string soCModel, string suid, string receiptData, string sip, string deviceModel, string mnOperator, string trackId);
		string GpsRsu(string serialNumber, string trackID);
		void DualConnection(string serialNumber, string serialNumberDual, string trackId);
		TOKEN_ERROR TokenDecrypt(byte[] cipherText, ref byte[] clearText);
		TOKEN_ERROR TokenGenerateDBSRequest(int version, ref byte[] requestMsg, string userID, out string ipAddress, out string location, out string sourceType, out string benchId);
		TOKEN_ERROR TokenGenExtendFieldType1(int version, ref byte[] reqMsg, string userID, out string ipAddress, out string location, out string sourceType, out string benchId);
		TOKEN_ERROR TokenGenExtendFieldType2(int version, ref byte[] reqMsg, string userID, out string ipAddress, out string location, out string sourceType, out string benchId);
		int TokenGetExtendFieldLen(int clientAuthVersion);
		SortedList<string, string> TestWebServices(string serialNumber, bool serialNumberIsImei, bool uat, Login login);
	}

	/// <summary>
	/// The user's credentials for the web services.
	/// </summary>
	public class Login
	{
		public static readonly Login BlankLogin = new Login(string.Empty, string.Empty);

		public Login(string userName, string password)
		{
			UserName = userName;
			Password = password;
		}

		public string UserName { get; private set; }
		public string Password { get; private set; }
	}

	/// <summary>
	/// A code the web services hand out for a device.
	/// </summary>
	public class UnlockCode
	{
		/// <summary>
		/// AKey1/A_Key1 and AKey2/A_Key2 are the same keys under two spellings.
		/// </summary>
		public enum CodeType
		{
			APC,
			AKey1,
			A_Key1 = AKey1,
			AKey2,
			A_Key2 = AKey2,
			D_Key,
			E_Key,
			NewSerialNumber,
			EvolutionData,
			CustomerImei,
			IccId,
			ImcKey,
			UniversalLanMacAddress,
			WimaxMacAddress,
			WlanMacAddress,
			WlanMacAddress2,
			WlanMacAddress3,
			WlanMacAddress4,
			AttStrongAkey,
			AttWeakAkey,
			AttLgu,
			VerizonLgu,
			CdmaOneTime,
			GsmOneTime,
			ClearCode,
			Corporate,
			DirectID,
			GsmNetworkSubset,
			GsmServiceProvider,
			NetworkSubsidy,
			ServiceProgramming,
			SimlockAdvancedLock,
			SimlockBlobLock,
			SimlockSimpleLock,
			TrackId,
			ULMA1,
			Wlan,
			Wlan2,
			Wlan3,
			Wlan4,
		}

		public UnlockCode(CodeType type, string code)
		{
			Type = type;
			Code = code;
		}

		public CodeType Type { get; private set; }
		public string Code { get; private set; }
	}

	/// <summary>
	/// The items of a unit-data update.
	/// </summary>
	public enum UpdDataType
	{
		Imei,
		BarcodeImei,
		TrueImei_011,
		TrackId,
		Gbl,
		Gps,
		Icc,
		Mac,
		LockCode,
		Location,
		Temperature,
		ProcessIdReset,
		ProtectStartDate,
		SubsidyLockNwscloc,
		SubsidyLockIss,
		SubsidyLockGsmSubsidyLock,
		UPD_DATA_TYPE_FIXED_ID,
		UPD_DATA_TYPE_EPCS,
		UPD_DATA_TYPE_PIN,
		UPD_DATA_TYPE_MLTN,
		UPD_DATA_TYPE_TRCK,
	}

	/// <summary>
	/// Identifies the service station: shop, region, station and machine.
	/// </summary>
	public struct StationDescriptor
	{
		public static readonly StationDescriptor Empty = new StationDescriptor(string.Empty, string.Empty);

		private readonly string shopId;
		private readonly string regionCode;
		private readonly string stationId;
		private readonly string machineName;

		public StationDescriptor(string stationId, string machineName)
			: this(string.Empty, string.Empty, stationId, machineName)
		{
		}

		public StationDescriptor(string shopId, string regionCode, string stationId, string machineName)
		{
			this.shopId = shopId ?? string.Empty;
			this.regionCode = regionCode ?? string.Empty;
			this.stationId = stationId ?? string.Empty;
			this.machineName = machineName ?? string.Empty;
		}

		public string ShopId { get { return shopId ?? string.Empty; } }
		public string RegionCode { get { return regionCode ?? string.Empty; } }
		public string StationId { get { return stationId ?? string.Empty; } }
		public string MachineName { get { return machineName ?? string.Empty; } }

		/// <summary>
		/// The station's id as the web services know it.
		/// </summary>
		public string ToId()
		{
			return StationId;
		}

		public override string ToString()
		{
			return ToId();
		}

		public override bool Equals(object obj)
		{
			if (!(obj is StationDescriptor))
			{
				return false;
			}
			StationDescriptor other = (StationDescriptor)obj;
			return ShopId == other.ShopId && RegionCode == other.RegionCode && StationId == other.StationId && MachineName == other.MachineName;
		}

		public override int GetHashCode()
		{
			return (ShopId + "|" + RegionCode + "|" + StationId + "|" + MachineName).GetHashCode();
		}
	}

	/// <summary>
	/// A phone model's profile: names, carrier and the recipes of its use cases.
	/// </summary>
	public class DeviceProfile
	{
		public class CfcRecipe
		{
			public string RecipeFile { get; set; } = string.Empty;
		}

		public class CitRecipe
		{
			public UseCaseData UseCaseData { get; set; }
		}

		public string PhoneModel { get; set; } = string.Empty;
		public string PhoneName { get; set; } = string.Empty;
		public string Carrier { get; set; } = string.Empty;
		public string Technology { get; set; } = string.Empty;
		public string ChannelId { get; set; } = string.Empty;
		public SortedList<UseCase, CfcRecipe> CfcUseCases { get; set; } = new SortedList<UseCase, CfcRecipe>();
		public SortedList<UseCase, CitRecipe> CitUseCases { get; set; } = new SortedList<UseCase, CitRecipe>();
	}

	/// <summary>
	/// The state of one service the application depends on.
	/// </summary>
	public class HealthStatus
	{
		public HealthStatus(string name, StatusLevel level, string status, string message)
		{
			Name = name;
			Level = level;
			Status = status;
			Message = message;
		}

		public string Name { get; private set; }
		public StatusLevel Level { get; private set; }
		public string Status { get; private set; }
		public string Message { get; private set; }
	}

	public enum StatusLevel
	{
		OK,
		Error,
	}

	/// <summary>
	/// What the hardware token reports about itself.
	/// </summary>
	public class TokenInfo
	{
		public string HwDongleIp { get; set; } = string.Empty;
	}

	/// <summary>
	/// The result codes of the hardware token, in the token's own numbering (SUCCESS is 0).
	/// TE_NUM_TOKEN_ERROR stands for a code the token does not define.
	/// </summary>
	public enum TOKEN_ERROR
	{
		SUCCESS,
		INVALID_IP_FORMAT,
		MSG_BUF_SIZE_TOO_SMALL,
		SOCKET_NOT_OPEN,
		TLS_SRV_REFUSE_CON,
		TLS_COM_FAIL,
		TOKEN_OPEN_FAIL,
		TOKEN_INTERNAL_ERR,
		TOKEN_ID_MISMATCH,
		TOKEN_NOT_PRESENT,
		INVALID_VERSION,
		INVALID_MSG_FORMAT,
		INVALID_USER_ID,
		TOKEN_SIGN_ERR,
		TOKEN_KEY_NOT_FOUND,
		TOKEN_DECRYPT_FAILED,
		TOKEN_BLOCK_WRONG_SIZE,
		TOKEN_GEN_DATA_BLOCK_FAIL,
		TOKEN_EXPONENT_TOO_LARGE,
		TOKEN_TOO_MANY_DATABLOCKS,
		TOKEN_WRONG_DATABLOCK_TYPE,
		TE_NUM_TOKEN_ERROR,
	}

	/// <summary>
	/// How the web services are reached: from inside or from outside the corporate network.
	/// </summary>
	public enum ServiceAccessType
	{
		Internal,
		External,
		/// <summary>The name Web gives its default, inside the corporate network.</summary>
		Production = Internal,
	}

	public enum SOATokenType
	{
		Step_Up,
		Validation,
		NonRepudiation,
		DualConnection,
		Device_Info,
		Machine_Info,
		SameSN,
		Duel_SN,
		SNValidate,
		SWAP,
		Sync,
	}

	public enum SerialNumberType
	{
		IMEI,
		MEID,
		MSN,
	}

	public enum LogLevel
	{
		TRACE,
		DEBUG,
		INFO,
		WARN,
		ERROR,
	}

	/// <summary>
	/// The result of a back-end operation: SUCCESS, or FAILURE with the details in the error text.
	/// </summary>
	public enum ErrorCode
	{
		SUCCESS,
		FAILURE,
	}

	public enum CryptoType
	{
		PLAIN,
	}

	/// <summary>
	/// The button that closed a dialog of IUser; the values are those of the Windows Forms enum of
	/// the same name.
	/// </summary>
	public enum DialogResult
	{
		None = 0,
		OK = 1,
		Cancel = 2,
		Retry = 4,
		Yes = 6,
		No = 7,
	}
}

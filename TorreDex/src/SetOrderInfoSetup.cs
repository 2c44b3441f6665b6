/*
 * Builds a NexTestCfcDataToolkit order record from cached identifiers, use-case data and device
 * data, and stores it in the cache as orderInfo, along with a new PhoneIdentifiers as phoneId. A
 * single unit-data row collects serial numbers sorted into IMEI, MEID and MSN columns, plus unlock
 * codes, whisper, carrier and channel ids, SKU, date code and related fields. Download-set rows
 * then carry categories such as USIM count, SD card, bootloader file, carrier ids, CID, carrier
 * SKU, build id and the RSU values. RemoveEmptyEntries strips null values before most AddRow
 * calls. The step returns Failed only when customization data for a fetched serial number is
 * missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

using IMoto;
using Log = Moto.Log; using Security = Moto.Security;

using CfcNexTest.DataAccess;

namespace TorreDex
{
	public class SetOrderInfoSetup : SetupTest
	{
		private string TAG
		{
			get { return GetType().FullName; }
		}

		public override StepResult RunTest(IDevice device, ICache cache)
		{
			// When no serial is cached, this falls back to the device's own serial; that equality
			// later decides whether NewSerialNumber is reported.
			string serialNumber = cache.Read("serialNumber", device.SerialNumber);
			string dualSerialNumber = cache.Read("dualSerialNumber", String.Empty);
			string triSerialNumber = cache.Read("triSerialNumber", String.Empty);

			UseCaseData useCaseData = cache.Read<UseCaseData>("useCaseData");
			// When no code list is cached, an empty one is used, so no unlock-code columns are
			// written.
			SortedList<UnlockCode.CodeType, UnlockCode> codes = cache.Read("codes", new SortedList<UnlockCode.CodeType, UnlockCode>());
			string whisper = cache.Read("vector", String.Empty);

			// Get the data from the Data Access layer of the back-end
			NexTestCfcDataToolkit orderInfo = new NexTestCfcDataToolkit();

			// Order Info Tab - File Download Path
			if (useCaseData.FlashFileName != String.Empty)
			{
				// FileInfo splits the flash file path: a path ending in dir\flash.xml gives
				// FLASHFILE_NAME "flash.xml" and FLASHFILE_PATH the full path of dir.
				FileInfo filenameInfo = new FileInfo(useCaseData.FlashFileName);
				string xmlName = filenameInfo.Name;
				string xmlDirectory = filenameInfo.Directory.FullName;
				orderInfo.OrderInfo.KeyValueList.Add("FLASHFILE_NAME", xmlName);
				orderInfo.OrderInfo.KeyValueList.Add("FLASHFILE_PATH", xmlDirectory);
			}

			orderInfo.OrderInfo.KeyValueList.Add("PROGRAM_EFUSE", "YES");
			orderInfo.OrderInfo.KeyValueList.Add("DEVELOPER_EDITION", "no");
			// The unit row is filled throughout the method and added to UnitDataSet only near the
			// end, after null values are stripped; several keys are preceded by an AddColumn call
			// on UnitDataSet.
			Dictionary<string, string> unitData = orderInfo.UnitDataSet.NewRow();
			if (serialNumber != null && serialNumber.Trim() != string.Empty)
			{
				List<string> imeis = new List<string>();
				List<string> meids = new List<string>();
				string msn = string.Empty;

				// Store the serial number as appropriate
				SerialNumberType serialNumberType = Moto.Convert.ToSerialNumberType(serialNumber);
				// A primary serial of any type other than IMEI, MEID or MSN joins none of the
				// lists.
				if (serialNumberType == SerialNumberType.IMEI)
				{
					imeis.Add(serialNumber);
				}
				else if (serialNumberType == SerialNumberType.MEID)
				{
					meids.Add(serialNumber);
				}
				else if (serialNumberType == SerialNumberType.MSN)
				{
					msn = serialNumber;
				}
				// Dual and tertiary numbers count only when they are IMEI or MEID; any other type
				// is dropped.
				if (dualSerialNumber != null && dualSerialNumber.Trim() != string.Empty)
				{
					SerialNumberType dualSerialNumberType = Moto.Convert.ToSerialNumberType(dualSerialNumber);
					if (dualSerialNumberType == SerialNumberType.IMEI)
					{
						imeis.Add(dualSerialNumber);
					}
					else if (dualSerialNumberType == SerialNumberType.MEID)
					{
						meids.Add(dualSerialNumber);
					}
				}
				if (triSerialNumber != null && triSerialNumber.Trim() != string.Empty)
				{
					SerialNumberType triSerialNumberType = Moto.Convert.ToSerialNumberType(triSerialNumber);
					if (triSerialNumberType == SerialNumberType.IMEI)
					{
						imeis.Add(triSerialNumber);
					}
					else if (triSerialNumberType == SerialNumberType.MEID)
					{
						meids.Add(triSerialNumber);
					}
				}
				// Only one IMEI or MEID
				if ((imeis.Count + meids.Count) < 2)
				{
					// With fewer than two IMEI/MEID values in total, the primary serial fills both
					// columns whatever its type; for example, a lone MSN primary becomes IMEI,
					// MEID and MSN at once.
					unitData["IMEI"] = serialNumber;
					unitData["MEID"] = serialNumber;
					Log.Info(TAG, "IMEI is " +unitData["IMEI"] );                     
					Log.Info(TAG, "MEID is " + unitData["MEID"]);                   
				}
				// More than one IMEI or MEID
				else
				{
					// Example: a primary IMEI A and a dual IMEI B give IMEI A and IMEI2 B, and the
					// fallback below then fills MEID with A.
					if (imeis.Count > 0) {
						unitData["IMEI"] = imeis[0];
						Log.Info(TAG, "IMEI is " + unitData["IMEI"]);  
					}
					if (meids.Count > 0)
					{
						unitData["MEID"] = meids[0];
						Log.Info(TAG, "MEID is " + unitData["MEID"]);
					}
					if (imeis.Count > 1)
					{
						orderInfo.UnitDataSet.AddColumn("IMEI2");
						unitData["IMEI2"] = imeis[1];
						Log.Info(TAG, "IMEI2 is " + unitData["IMEI2"]);
					}
					if (meids.Count > 1)
					{
						orderInfo.UnitDataSet.AddColumn("MEID2");
						unitData["MEID2"] = meids[1];
						Log.Info(TAG, "MEID2 is " + unitData["MEID2"]);
					}
					// If we have an IMEI and no MEID for 1st mode, set MEID = IMEI
					if (imeis.Count > 0)
					{
						// MEID may be missing or empty at this point because this branch sets it
						// only when an MEID was found.
						if (!unitData.ContainsKey("MEID") || String.IsNullOrEmpty(unitData["MEID"]))
						{
							unitData["MEID"] = imeis[0];
							Log.Info(TAG, "MEID is " + unitData["MEID"]);
						}
					}
				}
				// Add MSN
				if (msn != string.Empty)
				{
					unitData["MSN"] = msn;

				}
				else
				{
					// When the primary serial is not MSN-typed, MSN is ten zeros.
					unitData["MSN"] = "0000000000";
				}

			}
			else if ((useCaseData.UseCaseName == UseCase.Eview_Program) || (useCaseData.UseCaseName == UseCase.Program_Wifi_only))
			{
				// When there is no serial, only these two use cases get zero-filled identifier
				// columns; any other use case leaves IMEI, MEID and MSN unset.
				unitData["IMEI"] = "000000000000000";
				unitData["MEID"] = "000000000000000";
				orderInfo.UnitDataSet.AddColumn("IMEI2");
				orderInfo.UnitDataSet.AddColumn("MEID2");
				unitData["IMEI2"] = "000000000000000";
				unitData["MEID2"] = "000000000000000";
				// Add MSN
				unitData["MSN"] = "0000000000";
			}
			

			// Order Info Tab - Change Serial Number Logic
			// Only add the New Serial Number column if SN is going to be changed
			// Will result in a more intuitive interface
			if (device.SerialNumber != serialNumber)
			{
				// NewSerialNumber is reported only when the device serial differs from the primary
				// number and from each non-blank dual and tertiary number; for example, a device
				// already showing the dual number adds nothing.
				if ((dualSerialNumber.Trim() == String.Empty) || (device.SerialNumber != dualSerialNumber))
				{
					// Don't attempt to set serial number if in there is a dual sn or fetched on device
					if ((triSerialNumber.Trim() == String.Empty) || (device.SerialNumber != triSerialNumber))
					{
						// Don't attempt to set serial number if in there is a tri sn or fetched on device
						Log.Info(TAG, "Setting serial number to " + serialNumber);
						Data.Add(new KeyValuePair<string,string>("NewSerialNumber", serialNumber));
					}
				}
			}

			// Order Info Tab - Unlock Codes
			foreach (UnlockCode code in codes.Values)
			{
				// Codes are applied in the list's key order. ServiceProgramming and VerizonLgu
				// both write SERVICE_PASSWORD, so whichever comes later wins.
				AddCodeToData(code, unitData);
			}


			// Order Info Tab - Simlock Whispering
			unitData["WHISPER"] = whisper;

			// Trac ID related packaging
			if (device.Data.ContainsKey(DeviceDataType.TracId) && device.Data[DeviceDataType.TracId] != String.Empty)
			{
				// This is written after the unlock codes, so a device track ID overrides a TrackId
				// code.
				unitData["TRACK_ID"] = device.Data[DeviceDataType.TracId];
				Log.Debug(TAG, "Using track ID: " + device.Data[DeviceDataType.TracId]);
			}

			// Channel ID - Provided by user input or config lookup
			if (useCaseData.ChannelId != String.Empty)
			{
				// The CHANNEL_ID, FSG_CARRIER_ID and RO_CARRIER columns are added only when their
				// use-case value is non-empty.
				orderInfo.UnitDataSet.AddColumn("CHANNEL_ID");
				unitData["CHANNEL_ID"] = useCaseData.ChannelId;
				Log.Debug(TAG, "Using channel ID: " + useCaseData.ChannelId);
			}
			else
			{
				Log.Debug(TAG, "No channel ID associated with this model");
			}

			// FSG Carrier ID
			if (useCaseData.FSGCarrierId != String.Empty)
			{
				orderInfo.UnitDataSet.AddColumn("FSG_CARRIER_ID");
				unitData["FSG_CARRIER_ID"] = useCaseData.FSGCarrierId;
				Log.Debug(TAG, "Using FSGCarrierID: " + useCaseData.FSGCarrierId);
			}
			else
			{
				Log.Debug(TAG, "No FSG Carrier ID associated with this model");
			}

			// Ro Carrier
			if (useCaseData.RoCarrier != String.Empty)
			{
				orderInfo.UnitDataSet.AddColumn("RO_CARRIER");
				unitData["RO_CARRIER"] = useCaseData.RoCarrier;
				Log.Debug(TAG, "Using RoCarrier: " + useCaseData.RoCarrier);
			}
			else
			{
				Log.Debug(TAG, "No RoCarrier associated with this model");
			}

			// Change Order Info Tab 'PERSONALIZED_FILE' by fetched phone info from RSD
			string fetchedSerialNumber = cache.Read("fetchedSerialNumber", string.Empty);
			// The list always holds two entries, the second possibly empty, and it is consulted
			// only when a primary fetched serial exists.
			string fetchedDualSerialNumber = cache.Read("fetchedDualSerialNumber", string.Empty);
			List<string> fetchedSnList = new List<string>();
			fetchedSnList.Add(fetchedSerialNumber);
			fetchedSnList.Add(fetchedDualSerialNumber);

			// Control Conditional Customization while packaging by Server
			// RSD will do this for us.
			if (fetchedSerialNumber != string.Empty)
			{
				Log.Debug(TAG, "Fetched serial number is " + fetchedSerialNumber);
				Log.Debug(TAG, "Fetched dual serial number is " + fetchedDualSerialNumber);
				// An empty file name fails the step before orderInfo is stored, so no new order
				// info reaches the cache.
				string fileName = Moto.Rsd.GetCustomizationFileName(fetchedSnList);
				if (fileName != String.Empty)
				{
					Log.Debug(TAG, "Customization data found at " + fileName);
					unitData["PERSONALIZED_FILE"] = fileName;
				}
				else
				{
					Log.Error(TAG, String.Format("Customization data of {0} is missing", fetchedSerialNumber));
					return StepResult.Failed;
				}
			}

			// PCB Programming
			orderInfo.UnitDataSet.AddColumn("PCB_PROGRAMMING");
			// The column is always added, but only the two PCB use cases set it to yes.
			if ((useCaseData.UseCaseName == UseCase.Pcb_Program) || (useCaseData.UseCaseName == UseCase.Pcb_Program_eFuse_Patch))
			{
				unitData["PCB_PROGRAMMING"] = "yes";
			}
			else
			{
				unitData["PCB_PROGRAMMING"] = "no";
			}

			// When no RSD log id is cached, this defaults to the literal UNKNOWN.
			string rsdLogId = cache.Read("rsdLogId", "UNKNOWN");
			orderInfo.UnitDataSet.AddColumn("RSD_LOG_ID");
			unitData["RSD_LOG_ID"] = rsdLogId;

			string sku = string.Empty;
			if (!string.IsNullOrEmpty(device.Model))
			{
				sku = device.Model.Trim();
			}
			// At most one SIM suffix and then one colour suffix are stripped, in that order:
			// "ABC-BL-DS" becomes "ABC", while "ABC-DS-BL" becomes "ABC-DS".
			if (sku.EndsWith("-DS", StringComparison.OrdinalIgnoreCase) ||
				sku.EndsWith(" DS", StringComparison.OrdinalIgnoreCase) ||
				sku.EndsWith("-SS", StringComparison.OrdinalIgnoreCase) ||
				sku.EndsWith(" SS", StringComparison.OrdinalIgnoreCase))
			{
				// Subtracting 3 from the length removes the suffix together with its dash or
				// space, and Trim drops any spaces left before it.
				sku = sku.Substring(0, sku.Length - 3).Trim();
			}
			if (sku.EndsWith("-BL", StringComparison.OrdinalIgnoreCase) ||
				sku.EndsWith("-WH", StringComparison.OrdinalIgnoreCase) ||
				sku.EndsWith("-SL", StringComparison.OrdinalIgnoreCase) ||
				sku.EndsWith("-GL", StringComparison.OrdinalIgnoreCase))
			{
				sku = sku.Substring(0, sku.Length - 3).Trim();
			}

			unitData["SKU"] = sku;
			Log.Debug(TAG, "Using SKU: " + sku);

			string dateCode = cache.Read("dateCode", string.Empty);
			if (dateCode == String.Empty)
			{
				// When no date code is cached, the current local date in MM-dd-yyyy form is used.
				dateCode = DateTime.Now.ToString("MM-dd-yyyy");
			}
			unitData["DATE_CODE"] = dateCode;
			Log.Debug(TAG, "Using DATE_CODE: " + dateCode);

			// Empty strings are not null, so UID1 and the other empty values below survive
			// RemoveEmptyEntries.
			unitData["UID1"] = string.Empty;

			if (device.Data.ContainsKey(DeviceDataType.XcvrModel))
			{
				orderInfo.UnitDataSet.AddColumn("XCVR_MODEL");
				string XcvrModel = device.Data[DeviceDataType.XcvrModel];
				unitData["XCVR_MODEL"] = XcvrModel;
				Log.Debug(TAG, "Using XCVR_MODEL: " + XcvrModel);
			}
			orderInfo.UnitDataSet.AddColumn("ALLOWABLE_XCVR_MODEL");
			unitData["ALLOWABLE_XCVR_MODEL"] = string.Empty;

			// Caclulate vzwKd if needed. This value does not save in device's cache.Store
			string vzwSubsidyKd = string.Empty;
			if (device.ModelDetails.ContainsKey("SecureDataTypes"))
			{
				Log.Debug(TAG, String.Format("ModelDetails[\"SecureDataTypes\"]: {0}", device.ModelDetails["SecureDataTypes"]));
				// The match ignores case, so "kdkey" also selects the GpsRsu calculation from the
				// serial number and the device track ID.
				if (String.Compare(device.ModelDetails["SecureDataTypes"], "KDKey", true) == 0)
				{
					vzwSubsidyKd = CyvaTec.GpsRsu(serialNumber, device.Data[DeviceDataType.TracId]);
				}
			}
			unitData["VZW_SUBSIDY_KD"] = vzwSubsidyKd;
			// Only whether the value is set gets logged, never the value itself.
			Log.Debug(TAG, "Using VZW_SUBSIDY_KD: " + (String.IsNullOrEmpty(vzwSubsidyKd) ? "<empty>" : "<set>"));

			RemoveEmptyEntries(unitData);
			orderInfo.UnitDataSet.AddRow(unitData);
			// Download File Download Path Tab

			Dictionary<string, string> programInfo = orderInfo.DownloadSet.NewRow();
			// The USIM and SD card rows are added on every run.
			programInfo["CATEGORY"] = "NUMBER_OF_USIM_CARDS";
			programInfo["VERSION"] = "1";

			RemoveEmptyEntries(programInfo);
			orderInfo.DownloadSet.AddRow(programInfo);

			Dictionary<string, string> cardInfo = orderInfo.DownloadSet.NewRow();
			cardInfo["CATEGORY"] = "SD_TFR_CARD";
			cardInfo["VERSION"] = "NO";
			cardInfo["COMMENT"] = "0";
			RemoveEmptyEntries(cardInfo);
			orderInfo.DownloadSet.AddRow(cardInfo);

			// If flash.xmlName is not empty and ends with .xml then we need to include it in the
			// file download path tab
			string bootloaderName = useCaseData.BootloaderName;
			if (bootloaderName != string.Empty)
			{
				// EndsWith here is case-sensitive, so a name ending in .XML takes the directory
				// branch.
				if (bootloaderName.EndsWith(".xml"))
				{
					programInfo = orderInfo.DownloadSet.NewRow();
					FileInfo fileInfo = new FileInfo(bootloaderName);
					programInfo["CATEGORY"] = "BOOTLOADERFILE";
					programInfo["FILE_PATH"] = fileInfo.Directory.FullName;
					programInfo["FILE_NAME"] = fileInfo.Name;
					RemoveEmptyEntries(programInfo);
					orderInfo.DownloadSet.AddRow(programInfo);
					Log.Debug(TAG, String.Format("Add row: {0} to NexTestCfcDataToolkit.DownloadSet table",
						programInfo.ToString()));
				}
				// If flash.xmlName is not empty and is a directory then we need copy the fist file
				// from the directory into the file download path tab
				else
				{
					// Any name without the .xml suffix is treated as a directory; a path that is
					// not an existing directory makes GetFiles throw, and the step ends with that
					// exception.
					string[] files = Directory.GetFiles(bootloaderName);
					if (files.Length > 0)
					{
						programInfo = orderInfo.DownloadSet.NewRow();

						// Only the first path GetFiles returns is used, and its MD5 hash from
						// Security.GetMD5Hash becomes VERSION.
						string filename = files[0];
						byte[] bytes = File.ReadAllBytes(filename);
						string version = Security.GetMD5Hash(bytes);
						FileInfo fileInfo = new FileInfo(filename);
						programInfo["CATEGORY"] = "ABOOT_SHIPMODE_FILE";
						programInfo["FILE_PATH"] = fileInfo.Directory.FullName;
						programInfo["FILE_NAME"] = fileInfo.Name;
						programInfo["VERSION"] = version;
						programInfo["COMMENT"] = "aboot";
						RemoveEmptyEntries(programInfo);
						orderInfo.DownloadSet.AddRow(programInfo);
						Log.Debug(TAG, String.Format("Add row: {0} to NexTestCfcDataToolkit.DownloadSet table",
						programInfo.ToString()));
					}
				}
			}
			// FSGCarrierId
			string fsgVersion;
			// When the value is absent, TryGetValue leaves fsgVersion null, and the operator
			// choice below checks for that; roCarrier works the same way.
			if (device.Data.TryGetValue(DeviceDataType.FsgVersion, out fsgVersion))
			{
				programInfo = orderInfo.DownloadSet.NewRow();
				programInfo["CATEGORY"] = "FSG_CARRIER_ID_DS";
				programInfo["COMMENT"] = fsgVersion;
				RemoveEmptyEntries(programInfo);
				orderInfo.DownloadSet.AddRow(programInfo);
				Log.Debug(TAG, "Using FSGVersion: " + fsgVersion);
			}
			//RO_CARRIER
			string roCarrier;
			// The device's RO carrier is sent under the CHANNEL_ID_DS category.
			if (device.Data.TryGetValue(DeviceDataType.RoCarrier, out roCarrier))
			{
				programInfo = orderInfo.DownloadSet.NewRow();
				programInfo["CATEGORY"] = "CHANNEL_ID_DS";
				programInfo["COMMENT"] = roCarrier;
				RemoveEmptyEntries(programInfo);
				orderInfo.DownloadSet.AddRow(programInfo);
				Log.Debug(TAG, "Using RoCarrier: " + roCarrier);
			}
			string cid;
			if (device.Data.TryGetValue(DeviceDataType.Cid, out cid))
			{
				programInfo = orderInfo.DownloadSet.NewRow();
				programInfo["CATEGORY"] = "CID_VALUE";
				programInfo["VERSION"] = cid;
				RemoveEmptyEntries(programInfo);
				orderInfo.DownloadSet.AddRow(programInfo);
				Log.Debug(TAG, "Using Cid: " + cid);
			}
			Log.Debug(TAG, useCaseData.ToString());
			string carrierSku = useCaseData.CarrierSKU;
			// A null or blank carrier SKU falls back to the stripped model SKU.
			if (carrierSku == null || carrierSku.Trim().Length == 0)
			{
				carrierSku = sku;
			}
			programInfo = orderInfo.DownloadSet.NewRow();
			programInfo["CATEGORY"] = "CARRIER_SKU";
			programInfo["VERSION"] = carrierSku;
			RemoveEmptyEntries(programInfo);
			orderInfo.DownloadSet.AddRow(programInfo);
			Log.Debug(TAG, "Using CARRIER_SKU: " + carrierSku);

			string swBuildDisplayId;
			if (device.Data.TryGetValue(DeviceDataType.McVer, out swBuildDisplayId))
			{

				programInfo = orderInfo.DownloadSet.NewRow();
				programInfo["CATEGORY"] = "SW_BUILD_DISPLAY_ID";
				programInfo["VERSION"] = swBuildDisplayId;
				RemoveEmptyEntries(programInfo);
				orderInfo.DownloadSet.AddRow(programInfo);
				Log.Debug(TAG, "Using SW_BUILD_DISPLAY_ID: " + swBuildDisplayId);
			}
			// Only the SIM suffix is stripped here; any colour suffix stays.
			string rsuDeviceModel = useCaseData.MSMarketName.Trim();
			if (rsuDeviceModel.EndsWith("-DS", StringComparison.OrdinalIgnoreCase) ||
				rsuDeviceModel.EndsWith(" DS", StringComparison.OrdinalIgnoreCase) ||
				rsuDeviceModel.EndsWith("-SS", StringComparison.OrdinalIgnoreCase) ||
				rsuDeviceModel.EndsWith(" SS", StringComparison.OrdinalIgnoreCase))
			{
				rsuDeviceModel = rsuDeviceModel.Substring(0, rsuDeviceModel.Length - 3).Trim();
			}

			programInfo = orderInfo.DownloadSet.NewRow();
			programInfo["CATEGORY"] = "RSU_DEVICE_MODEL";
			programInfo["VERSION"] = rsuDeviceModel;
			orderInfo.DownloadSet.AddRow(programInfo);
			Log.Debug(TAG, "Using RSU Device Model: " + rsuDeviceModel);

			string rsuOperator;


			// Contains is case-sensitive: the FSG version must include TMO in capitals and the RO
			// carrier must include tmo in lower case. For example, an FSG version of "tmo" alone
			// gives METROPCS, and so do absent values.
			if ((fsgVersion != null && fsgVersion.Contains("TMO")) ||
				(roCarrier != null && roCarrier.Contains("tmo")))
			{
				rsuOperator = "TMO";
			}
			else
			{
				rsuOperator = "METROPCS";
			}

			programInfo = orderInfo.DownloadSet.NewRow();
			programInfo["CATEGORY"] = "RSU_OPERATOR";
			programInfo["VERSION"] = rsuOperator;
			orderInfo.DownloadSet.AddRow(programInfo);
			Log.Debug(TAG, "Using RSU Operator: " + rsuOperator);

			string rsuSoc;
			// The SOC model and SIP rows are always sent with an empty VERSION.
			rsuSoc = string.Empty;
			programInfo = orderInfo.DownloadSet.NewRow();
			programInfo["CATEGORY"] = "RSU_SOC_MODEL";
			programInfo["VERSION"] = rsuSoc;
			orderInfo.DownloadSet.AddRow(programInfo);
			Log.Debug(TAG, "Using RSU Soc Model: " + rsuSoc);

			string rsuSip;
			rsuSip = string.Empty;
			programInfo = orderInfo.DownloadSet.NewRow();
			programInfo["CATEGORY"] = "RSU_SIP";
			programInfo["VERSION"] = rsuSip;
			orderInfo.DownloadSet.AddRow(programInfo);
			Log.Debug(TAG, "Using RSU SIP: " + rsuSip);

			// Factory kill is always enabled in the download set.
			programInfo = orderInfo.DownloadSet.NewRow();
			programInfo["CATEGORY"] = "ENABLE_FACTORY_KILL";
			programInfo["COMMENT"] = "true";
			orderInfo.DownloadSet.AddRow(programInfo);

			//ATTK file should be HW Model by Wechat team, We don't have Wechat in FSG, However, we should pass it if FSG has the row.
			string productModel;
			productModel = useCaseData.MSMarketName.Trim();
			if (productModel.EndsWith("-DS", StringComparison.OrdinalIgnoreCase) ||
				productModel.EndsWith(" DS", StringComparison.OrdinalIgnoreCase) ||
				productModel.EndsWith("-SS", StringComparison.OrdinalIgnoreCase) ||
				productModel.EndsWith(" SS", StringComparison.OrdinalIgnoreCase))
			{
				productModel = productModel.Substring(0, productModel.Length - 3).Trim();
			}
			// The ATTK row is added only when the trimmed, suffix-stripped market name is
			// non-empty.
			if (productModel.Length > 0)
			{
				programInfo = orderInfo.DownloadSet.NewRow();
				programInfo["CATEGORY"] = "ATTK_PRODUCT_MODEL";
				programInfo["VERSION"] = productModel;
				RemoveEmptyEntries(programInfo);
				orderInfo.DownloadSet.AddRow(programInfo);
				Log.Debug(TAG, "Using WechatAttkProductModel: " + productModel);
			}

			// Save order info into cache
			cache.Store("orderInfo", orderInfo);

			// Control Tracker data retrieved from cache during packaging FSG
			PhoneIdentifiers id = new PhoneIdentifiers();
			// A new PhoneIdentifiers replaces any earlier phoneId entry in the cache.
			cache.Store("phoneId", id);

			return StepResult.Passed;
		}

		/// <summary>
		/// Keys are collected first because removing from a Dictionary while enumerating its keys
		/// throws. Only null values are removed, so empty strings stay.
		/// </summary>
		private void RemoveEmptyEntries(Dictionary<string, string> values)
		{
			List<string> removeList = new List<string>();
			foreach (string key in values.Keys)
			{
				if (values[key] == null)
				{
					removeList.Add(key);
				}
			}
			foreach (string key in removeList)
			{
				values.Remove(key);
			}
		}

		/// <summary>
		/// Maps each unlock code type to its unit-data column. The listed unsupported types write
		/// nothing, and an unlisted type is reported through Log.Assert and also writes nothing.
		/// </summary>
		private void AddCodeToData(UnlockCode code, Dictionary<string, string> unitData)
		{
			switch (code.Type)
			{
				case UnlockCode.CodeType.AttStrongAkey:
					unitData["AKEY1"] = code.Code;
					break;
				case UnlockCode.CodeType.AttWeakAkey:
					unitData["AKEY2"] = code.Code;
					break;
				case UnlockCode.CodeType.CdmaOneTime:
					unitData["SUBSIDY_LOCK_CDMA_PASSWORD"] = code.Code;
					break;
				case UnlockCode.CodeType.GsmOneTime:
					unitData["SUBSIDY_LOCK_OTKSL_PASSWORD"] = code.Code;
					break;
				case UnlockCode.CodeType.ServiceProgramming:
					unitData["SERVICE_PASSWORD"] = code.Code;
					break;
				case UnlockCode.CodeType.TrackId:
					unitData["TRACK_ID"] = code.Code;
					break;
				case UnlockCode.CodeType.GsmNetworkSubset:
					unitData["SUBSIDY_LOCK_GSM_NWSCP"] = code.Code;
					break;
				case UnlockCode.CodeType.GsmServiceProvider:
					unitData["SUBSIDY_LOCK_GSM_SSCP"] = code.Code;
					break;
				case UnlockCode.CodeType.VerizonLgu:
					unitData["SERVICE_PASSWORD"] = code.Code;
					break;
				case UnlockCode.CodeType.SimlockBlobLock:
					unitData["INTEL_SECURITY_LOCK_CODE"] = code.Code;
					break;
				case UnlockCode.CodeType.ULMA1:
					unitData["ULMA1"] = code.Code;
					break;
				case UnlockCode.CodeType.Wlan:
					unitData["WLAN"] = code.Code;
					break;
				case UnlockCode.CodeType.Wlan2:
					unitData["WLAN2"] = code.Code;
					break;
				case UnlockCode.CodeType.Wlan3:
					unitData["WLAN3"] = code.Code;
					break;
				case UnlockCode.CodeType.Wlan4:
					unitData["WLAN4"] = code.Code;
					break;
				case UnlockCode.CodeType.ClearCode:
				case UnlockCode.CodeType.AttLgu:
				case UnlockCode.CodeType.Corporate:
				case UnlockCode.CodeType.SimlockSimpleLock:
				case UnlockCode.CodeType.NetworkSubsidy:
				case UnlockCode.CodeType.DirectID:
				case UnlockCode.CodeType.SimlockAdvancedLock:
					// Unsupported or no longer needed
					break;
				default:
					Log.Assert(TAG, false, "Unknown unlock code type: " + code.ToString());
					break;
			}
		}

	}
}

/*
 * Holds the order information and a fixed group of named tabular sets (options, versions,
 * downloads, unit data and others), plus any extra named sets, and converts the whole group
 * between three forms: a delimited item-list text, an ADO.NET DataSet, and a copy made by cloning
 * each set. The constructor first fills OrderInfo and every built-in set with an empty default
 * carrying its column list, so FromItemListString and FromDataSet only overwrite the sets they
 * find and the rest keep their default columns. Set names are the routing key throughout: the same
 * eleven names are matched exactly in FindDataSet, AddDataSet and FromItemListString, and other
 * names are kept in otherDataSet.
 */
using System;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CfcNexTest.DataAccess
{
	public class NexTestCfcDataToolkit
	{
		/// <summary>
		/// Field delimiter written by ToItemListString. FromItemListString does not read this
		/// field; it uses whichever single character follows the first "SEPARATOR" text in its
		/// input.
		/// </summary>
		public static string DEFAULT_SEPARATOR = ((char)2).ToString();

		/////////////////////////////////////////////////////////////////////////////////
		/////////////////////////////// OrderInfo ///////////////////////////////////////
		/////////////////////////////////////////////////////////////////////////////////

		public CfcKeyValueList OrderInfo { set; get; }

		/////////////////////////////////////////////////////////////////////////////////
		/////////////////////////////// [Option_Set] ///////////////////////////////////
		/////////////////////////////////////////////////////////////////////////////////

		public CfcDataSet OptionSet { set; get; }
		/////////////////////////////////////////////////////////////////////////////////
		/////////////////////////////// [Version_Set] ///////////////////////////////////
		/////////////////////////////////////////////////////////////////////////////////

		public CfcDataSet VersionSet { set; get; }
		/////////////////////////////////////////////////////////////////////////////////
		/////////////////////////////// [Download_Set] ///////////////////////////////////
		/////////////////////////////////////////////////////////////////////////////////

		public CfcDataSet DownloadSet { set; get; }
		/////////////////////////////////////////////////////////////////////////////////
		//////////////////////////// [Extended_Operation_Set] ///////////////////////////
		/////////////////////////////////////////////////////////////////////////////////

		public CfcDataSet ExtendedOperationSet { get; set; }

		/////////////////////////////////////////////////////////////////////////////////
		/////////////////////////////// [Unit_Data_Set] ///////////////////////////////////
		/////////////////////////////////////////////////////////////////////////////////

		public CfcDataSet UnitDataSet { set; get; }

		/////////////////////////////////////////////////////////////////////////////////
		/////////////////////////////// [Rework_Data_Set] ///////////////////////////////////
		/////////////////////////////////////////////////////////////////////////////////

		public CfcDataSet ReworkDataSet { set; get; }


		/////////////////////////////////////////////////////////////////////////////////
		/////////////////////////////// [Pki_Data_Set] ///////////////////////////////////
		/////////////////////////////////////////////////////////////////////////////////

		public CfcDataSet PkiDataSet { set; get; }

		/////////////////////////////////////////////////////////////////////////////////
		/////////////////////////// [Hardware_Equipment_Data_Set] ///////////////////////
		/////////////////////////////////////////////////////////////////////////////////

		public CfcDataSet HardwareEquipmentDataSet { set; get; }

		/////////////////////////////////////////////////////////////////////////////////
		/////////////////////////// [USB_Card_Data_Set]    //////////////////////////////
		/////////////////////////////////////////////////////////////////////////////////

		public CfcDataSet USBCardDataSet { set; get; }

		/////////////////////////////////////////////////////////////////////////////////
		/////////////////////////// [PC_Info_Data_Set]    //////////////////////////////
		/////////////////////////////////////////////////////////////////////////////////

		public CfcDataSet PCInfoDataSet { set; get; }

		/////////////////////////////////////////////////////////////////////////////////
		/////////////////////////// [Port_PathPrefix_Data_Set]    //////////////////////////////
		/////////////////////////////////////////////////////////////////////////////////

		public CfcDataSet PortPathPrefixDataSet { set; get; }

		/// <summary>
		/// Other DataSet
		/// </summary>

		public Dictionary<string, CfcDataSet> otherDataSet = new Dictionary<string, CfcDataSet> (10);

		/// <summary>
		/// constructor
		/// </summary>
		///
		public NexTestCfcDataToolkit ()
		{
			// Each call installs an empty default for one member, so after construction OrderInfo
			// and all eleven built-in sets are non-null and each set already has its column list;
			// the readers rely on this and replace only what their input contains.
			CreateDefaultOrderInfo ();
			CreateDefaultOptionSet ();
			CreateDefaultVersionSet ();
			CreateDefaultDownloadSet ();
			CreateDefaultExtendedOperationSet ();
			CreateDefaultUnitDataSet ();
			CreateDefaultReworkDataSet ();
			CreateDefaultPkiDataSet ();
			CreateHardwareEquipmentDataSet ();
			CreateUSBCardDataSet ();
			CreatePCInfoDataSet ();
			CreatePortPathPrefixDataSet ();
		}

		/// <summary>
		/// clone this class instance
		/// </summary>
		/// <returns></returns>
		///
		public NexTestCfcDataToolkit Clone ()
		{
			// The new instance's otherDataSet starts empty, so the loop below can Add every key
			// without a duplicate-key exception; all other defaults are overwritten by the clones.
			NexTestCfcDataToolkit newCdt = new NexTestCfcDataToolkit ();

			// Each member is copied through its own Clone(false); a null member here throws
			// NullReferenceException, so every set must be non-null before cloning.
			newCdt.OrderInfo = this.OrderInfo.Clone (false);
			newCdt.OptionSet = this.OptionSet.Clone (false);
			newCdt.VersionSet = this.VersionSet.Clone (false);
			newCdt.HardwareEquipmentDataSet = this.HardwareEquipmentDataSet.Clone (false);
			newCdt.USBCardDataSet = this.USBCardDataSet.Clone (false);
			newCdt.PCInfoDataSet = this.PCInfoDataSet.Clone (false);
			newCdt.PortPathPrefixDataSet = this.PortPathPrefixDataSet.Clone (false);
			newCdt.DownloadSet = this.DownloadSet.Clone (false);
			newCdt.ExtendedOperationSet = this.ExtendedOperationSet.Clone (false);
			newCdt.UnitDataSet = this.UnitDataSet.Clone (false);
			newCdt.ReworkDataSet = this.ReworkDataSet.Clone (false);
			newCdt.PkiDataSet = this.PkiDataSet.Clone (false);

			foreach (string key in this.otherDataSet.Keys)
			{
				newCdt.otherDataSet.Add (key, this.otherDataSet[key].Clone (false));
			}

			return newCdt;
		}

		/// <summary>
		/// find the DataSet according to the given name
		/// </summary>
		/// <param name="setname"></param>
		/// <returns></returns>
		///
		public CfcDataSet FindDataSet (string setname)
		{
			// Name matching is exact and case-sensitive.
			if (setname.Equals ("Option_Set"))
			{
				return OptionSet;
			}
			else if (setname.Equals ("Version_Set"))
			{
				return VersionSet;
			}
			else if (setname.Equals ("Download_Set"))
			{
				return DownloadSet;
			}
			else if (setname.Equals ("Extended_Operation_Set"))
			{
				return ExtendedOperationSet;
			}
			else if (setname.Equals ("Unit_Data_Set"))
			{
				return UnitDataSet;
			}
			else if (setname.Equals ("Rework_Data_Set"))
			{
				return ReworkDataSet;
			}
			else if (setname.Equals ("Pki_Data_Set"))
			{
				return PkiDataSet;
			}
			else if (setname.Equals ("Hardware_Equipment_Data_Set"))
			{
				return HardwareEquipmentDataSet;
			}
			else if (setname.Equals ("USB_Card_Data_Set"))
			{
				return USBCardDataSet;
			}
			else if (setname.Equals ("PC_Info_Data_Set"))
			{
				return PCInfoDataSet;
			}
			else if (setname.Equals ("Port_PathPrefix_Data_Set"))
			{
				return PortPathPrefixDataSet;
			}

			// Names outside the built-in list are looked up in otherDataSet; a name that was never
			// added throws KeyNotFoundException rather than returning null, and a null setname
			// already fails at the first Equals call.
			return otherDataSet[setname];

		}

		/// <summary>
		/// Routes a set to the property matching its Name, replacing whatever was there, including
		/// the constructor's default; any other name is stored in otherDataSet.
		/// </summary>
		public void AddDataSet (CfcDataSet dataset)
		{
			if (dataset.Name.Equals ("Option_Set"))
			{
				OptionSet = dataset;
			}
			else if (dataset.Name.Equals ("Version_Set"))
			{
				VersionSet = dataset;
			}

			else if (dataset.Name.Equals ("Download_Set"))
			{
				DownloadSet = dataset;
			}
			else if (dataset.Name.Equals ("Extended_Operation_Set"))
			{
				ExtendedOperationSet = dataset;
			}
			else if (dataset.Name.Equals ("Unit_Data_Set"))
			{
				UnitDataSet = dataset;
			}
			else if (dataset.Name.Equals ("Rework_Data_Set"))
			{
				ReworkDataSet = dataset;
			}
			else if (dataset.Name.Equals ("Pki_Data_Set"))
			{
				PkiDataSet = dataset;
			}
			else if (dataset.Name.Equals ("Hardware_Equipment_Data_Set"))
			{
				HardwareEquipmentDataSet = dataset;
			}
			else if (dataset.Name.Equals ("USB_Card_Data_Set"))
			{
				USBCardDataSet = dataset;
			}
			else if (dataset.Name.Equals ("PC_Info_Data_Set"))
			{
				PCInfoDataSet = dataset;
			}
			else if (dataset.Name.Equals ("Port_PathPrefix_Data_Set"))
			{
				PortPathPrefixDataSet = dataset;
			}
			else
			{
				// Remove before Add makes a second set with the same name replace the first
				// instead of throwing; Remove on a missing key just returns false.
				otherDataSet.Remove (dataset.Name);
				otherDataSet.Add (dataset.Name, dataset);
			}
		}

		/// <summary>
		/// Convert the whole data set to item list details
		/// </summary>
		/// <returns></returns>
		public string ToItemListString ()
		{
			// The text is built as blocks separated by CRLF: the order-info text or a bare
			// separator marker first, then each non-null built-in set in the fixed order below,
			// then the otherDataSet entries in the dictionary's enumeration order.
			StringBuilder sb = new StringBuilder ();
			if (OrderInfo != null)
			{
				sb.Append (OrderInfo.ToItemListString ());
			}
			else
			{

				// The marker is still written without order info because FromItemListString
				// returns an all-default toolkit when it finds no "SEPARATOR" text, and takes its
				// delimiter from the character right after it.
				sb.AppendFormat ("{0}{1}", "SEPARATOR", DEFAULT_SEPARATOR);
			}
			sb.Append ("\r\n");
			// Every known set is written, then the extra sets.
			CfcDataSet[] list = { OptionSet, VersionSet, DownloadSet, ExtendedOperationSet, UnitDataSet, ReworkDataSet, PkiDataSet, HardwareEquipmentDataSet, USBCardDataSet, PCInfoDataSet, PortPathPrefixDataSet
								};
			foreach (CfcDataSet dataset in list)
			{
				if (dataset != null)
				{
					sb.Append (dataset.ToItemListString (DEFAULT_SEPARATOR));
					sb.Append ("\r\n");
				}
			}

			if (otherDataSet != null)
			{
				foreach (string key in otherDataSet.Keys)
				{
					CfcDataSet dataset = otherDataSet[key];
					if (dataset != null)
					{
						sb.Append (dataset.ToItemListString (DEFAULT_SEPARATOR));
						sb.Append ("\r\n");
					}
				}
			}
			return sb.ToString ();
		}

		/// <summary>
		/// Parse the item list string to instance
		/// </summary>
		/// <param name="itemliststring"></param>
		/// <returns></returns>
		public static NexTestCfcDataToolkit FromItemListString (string itemliststring)
		{
			// The result starts from the default sets, so empty input, or input without a
			// "SEPARATOR" marker, yields a toolkit whose sets are all empty defaults.
			NexTestCfcDataToolkit cdt = new NexTestCfcDataToolkit ();
			if (string.IsNullOrEmpty (itemliststring))
			{
				return cdt;
			}
			int index = itemliststring.IndexOf ("SEPARATOR");
			if (index == -1)
			{
				return cdt;
			}
			// The delimiter is the one character right after the first "SEPARATOR"; for text from
			// ToItemListString this is DEFAULT_SEPARATOR. If "SEPARATOR" ends the string,
			// Substring throws ArgumentOutOfRangeException.
			string separator = itemliststring.Substring (index + "SEPARATOR".Length, 1);
			// Empty lines are dropped, so blank lines between blocks do not disturb the line
			// counting below.
			string[] linesplit = itemliststring.Split (new string[] { "\r\n" },
													   StringSplitOptions.RemoveEmptyEntries);

			// Number of lines still belonging to the last parsed set;
			// CfcDataSet.FromItemListString has already read them, so they must not be treated as
			// order info or set names.
			int datasetRemainLines = 0;
			foreach (string line in linesplit)
			{
				if (datasetRemainLines > 0)
				{
					datasetRemainLines--;
					continue;
				}

				string[] itemsplit = line.Split (new string[] { separator },
												StringSplitOptions.None);

				if (itemsplit[0].Equals ("SEPARATOR"))
				{
					continue;
				}

				// A line with exactly three fields is an order-info entry: field 0 is the key,
				// field 1 the value, field 2 is ignored; Remove then Add lets a later line with
				// the same key win. Lines that match neither this nor a set name are ignored.
				if (itemsplit.Length == 3)
				{
					cdt.OrderInfo.KeyValueList.Remove (itemsplit[0]);
					cdt.OrderInfo.KeyValueList.Add (itemsplit[0], itemsplit[1]);
				}
				else if (itemsplit[0].IndexOf ("_Set") != -1)
				{
					// The set is parsed from the whole text by its name, not from the lines that
					// follow, so this loop then skips the next RowCount + 1 lines; e.g. a set with
					// 2 rows skips the next 3 lines.
					CfcDataSet dataset = CfcDataSet.FromItemListString (itemsplit[0], separator, itemliststring);
					datasetRemainLines = dataset.RowCount + 1;
					// Known names replace the default property; other names reach otherDataSet
					// only when they end with "_Set", so a name that merely contains "_Set" is
					// parsed and skipped but kept nowhere.
					if (itemsplit[0].Equals ("Option_Set"))
					{
						cdt.OptionSet = dataset;
					}
					else if (itemsplit[0].Equals ("Version_Set"))
					{
						cdt.VersionSet = dataset;
					}
					else if (itemsplit[0].Equals ("Download_Set"))
					{
						cdt.DownloadSet = dataset;
					}
					else if (itemsplit[0].Equals ("Extended_Operation_Set"))
					{
						cdt.ExtendedOperationSet = dataset;
					}
					else if (itemsplit[0].Equals ("Unit_Data_Set"))
					{
						cdt.UnitDataSet = dataset;
					}
					else if (itemsplit[0].Equals ("Rework_Data_Set"))
					{
						cdt.ReworkDataSet = dataset;
					}
					else if (itemsplit[0].Equals ("Pki_Data_Set"))
					{
						cdt.PkiDataSet = dataset;
					}
					else if (itemsplit[0].Equals ("Hardware_Equipment_Data_Set"))
					{
						cdt.HardwareEquipmentDataSet = dataset;
					}
					else if (itemsplit[0].Equals ("USB_Card_Data_Set"))
					{
						cdt.USBCardDataSet = dataset;
					}
					else if (itemsplit[0].Equals ("PC_Info_Data_Set"))
					{
						cdt.PCInfoDataSet = dataset;
					}
					else if (itemsplit[0].Equals ("Port_PathPrefix_Data_Set"))
					{
						cdt.PortPathPrefixDataSet = dataset;
					}
					else if (itemsplit[0].EndsWith ("_Set"))
					{
						// Unlike AddDataSet this uses Add without Remove, so an extra set name
						// that appears twice in the text throws ArgumentException.
						cdt.otherDataSet.Add (itemsplit[0], dataset);
					}
				}
			}

			return cdt;
		}

		private void CreateDefaultOrderInfo ()
		{
			// Starts as an empty key/value list so FromItemListString can add entries to it
			// directly.
			OrderInfo = new CfcKeyValueList ();
		}

		private void CreateDefaultOptionSet ()
		{
			string[] columns = { "OPTION", "ALIAS", "VALUE", "COMMENT" };
			OptionSet = new CfcDataSet ("Option_Set", columns);
		}

		private void CreateDefaultVersionSet ()
		{
			string[] columns = { "COMPONENT", "CLEARCASE_LABEL", "VERSION" };
			VersionSet = new CfcDataSet ("Version_Set", columns);
		}

		private void CreateDefaultDownloadSet ()
		{
			string[] columns = { "CATEGORY", "TYPE", "FILE_PATH", "FILE_NAME", "VERSION", "COMMENT" };
			DownloadSet = new CfcDataSet ("Download_Set", columns);
		}

		private void CreateDefaultExtendedOperationSet ()
		{
			string[] columns = { "COMMAND", "PARAMETER", "FILE_PATH", "COMMENT" };
			ExtendedOperationSet = new CfcDataSet ("Extended_Operation_Set", columns);
		}

		private void CreateDefaultUnitDataSet ()
		{
			string[] columns = { "ACC_SERIAL_TYPE", "ACTIVE", "AKEY1", "AKEY2", "BARCODE", "DMEID", "ERROR", "ESN", "FAIL_TEST_CODE", "FAIL_TEST_RESULT", "FIXTURE_ID", "FOTA_ENABLED", "HOST", "IMEI", "INITIAL_PHONE_LOCK_CODE", "MEID", "MIN_1", "MIN_2", "MSN", "NUMBER_OF_RESULTS", "NEST_ID", "OLD_ESN", "OLD_IMEI", "OLD_TRACK_ID", "PALLET_ID", "PARAMETRIC_ID", "PASS_FAIL", "PESN", "PROCESS_CHECK_FLAG", "RECIPE_NAME", "RECIPE_REVISION", "SERVICE_PASSWORD", "SID_1", "SID_2", "SOC1", "SOC2", "SSDS_LD", "STATION_ID", "STATION_TYPE", "SUBSIDY_LOCK_CDMA_PASSWORD", "SUBSIDY_LOCK_GSM_NWSCP", "SUBSIDY_LOCK_GSM_SIM_GID1", "SUBSIDY_LOCK_GSM_SIM_GID2", "SUBSIDY_LOCK_GSM_SIM_SP_CODE", "SUBSIDY_LOCK_GSM_SSCP", "SUBSIDY_LOCK_OTKSL_PASSWORD", "TA", "TEST_DATETIME", "TOTAL_RECYCLE_TIME", "TOTAL_TEST_TIME", "TRACK_ID", "ULMA1", "ULMA2", "USER_DEFINED1", "USER_DEFINED2", "WLAN", "UID1", "UID2", "WHISPER", "WLAN2", "WLAN3", "WLAN4", "NFC_ID", "SIM", "CISCO_SERIAL_NUMBER", "CISCO_MAC_ADDRESS", "INTEL_SECURITY_LOCK_CODE", "PERSONALIZED_FILE", "DATE_CODE", "SKU", "PRE_PAIRED_MAC_ADDRESS", "AFX_MD5", "GSN", "ATTK_PUB_KEY", "ATTK_PUB_KEY_UID", "ATTK_BRAND_NAME", "ATTK_PRODUCT_MODEL", "ATTK_SECURITY_LEVEL", "ALIPAY_PUB_KEY", "ALIPAY_PUB_KEY_UID", "ALIPAY_PRODUCT_MODEL", "TRUSTONIC_RSU_DEVICE_KEY", "TRUSTONIC_RSU_DEVICE_MODEL", "TRUSTONIC_RSU_SIP", "TRUSTONIC_RSU_SOC_MODEL", "TRUSTONIC_RSU_UID", "TRUSTONIC_RSU_OPERATOR", "TRUSTONIC_RSU_COMMAND_SIGN_REQUEST", "SW_BUILD_DISPLAY_ID", "KEYBOX_FILENAME", "KEYMASTER_FILENAME", "WIDEVINE_FILENAME", "EVRITRA_PUB_KEY", "EVRITRA_PUB_KEY_UID", "EVRITRA_KEY_SECURITY_LEVEL", "EVRITRA_KEY_BRAND_NAME", "EVRITRA_KEY_PRODUCT_MODEL", "VZW_SUBSIDY_KD", "ESIM_EID"
				};
			UnitDataSet = new CfcDataSet ("Unit_Data_Set", columns);
		}

		private void CreateDefaultReworkDataSet ()
		{
			// Every column here also appears in the Unit_Data_Set column list.
			string[] columns = { "ESN", "IMEI", "INITIAL_PHONE_LOCK_CODE", "MEID", "SERVICE_PASSWORD",
								 "SUBSIDY_LOCK_CDMA_PASSWORD", "SUBSIDY_LOCK_GSM_NWSCP", "SUBSIDY_LOCK_GSM_SIM_GID1",
								 "SUBSIDY_LOCK_GSM_SIM_GID2", "SUBSIDY_LOCK_GSM_SIM_SP_CODE", "SUBSIDY_LOCK_GSM_SSCP",
								 "SUBSIDY_LOCK_OTKSL_PASSWORD", "TRACK_ID", "USER_DEFINED1", "USER_DEFINED2"
							   };

			ReworkDataSet = new CfcDataSet ("Rework_Data_Set", columns);
		}

		/// <summary>
		/// Creates the default PKI data set.
		/// </summary>
		private void CreateDefaultPkiDataSet ()
		{
			string[] columns = { "MUA_TYPE", "MUA_VALUE", "SERVER_ID", "COMMENT" };
			PkiDataSet = new CfcDataSet ("Pki_Data_Set", columns);
		}

		/// <summary>
		/// Creates Hardware Equipment data set.
		/// </summary>
		private void CreateHardwareEquipmentDataSet ()
		{
			string[] columns = { "EQUIPMENT", "VENDOR", "MODEL", "SERIAL_NUMBER", "TAG_1", "TAG_2", "TAG_3" };
			HardwareEquipmentDataSet = new CfcDataSet ("Hardware_Equipment_Data_Set", columns);
		}

		/// <summary>
		/// Creates USB Card data set.
		/// </summary>
		private void CreateUSBCardDataSet ()
		{
			string[] columns = { "EQUIPMENT", "VENDOR", "MODEL", "TAG_1", "TAG_2", "TAG_3", "TAG_4" };
			USBCardDataSet = new CfcDataSet ("USB_Card_Data_Set", columns);
		}

		/// <summary>
		/// Creates PC Info data set.
		/// </summary>
		private void CreatePCInfoDataSet ()
		{
			string[] columns = { "EQUIPMENT", "VENDOR", "MODEL", "Name", "SerialNumber", "Processor", "RAM", "TAG_1" };
			PCInfoDataSet = new CfcDataSet ("PC_Info_Data_Set", columns);
		}

		/// <summary>
		/// Creates Port PathPrefix data set.
		/// </summary>
		private void CreatePortPathPrefixDataSet ()
		{
			string[] columns = { "PORTNUMBER", "USB1","USB2", "TAG_1", "TAG_2", "TAG_3", "TAG_4" };
			PortPathPrefixDataSet = new CfcDataSet ("Port_PathPrefix_Data_Set", columns);
		}

		/// <summary>
		/// Constructs a NexTestCfcDataToolkit instance from a DataSet that includes possibly
		/// OrderInfo, Option_Set, Version_Set, Hardware_Equipment_Data_Set, USB_Card_Data_Set, PC_Info_Data_Set,
		/// Port_PathPrefix_Data_Set, Download_Set, Extended_Operation_Set,
		/// Unit_Data_Set, Rework_Data_Set, Pki_Data_Set Tables.
		/// </summary>
		/// <param name="set"></param>
		/// <returns></returns>

		public static NexTestCfcDataToolkit FromDataSet (DataSet set)
		{
			// DataTableCollection's string indexer returns null for a missing table, so each
			// absent table leaves the constructor's default in place; tables with other names are
			// ignored and otherDataSet stays empty.
			DataTable dt = set.Tables["OrderInfo"];
			NexTestCfcDataToolkit cdt = new NexTestCfcDataToolkit ();
			if (dt != null)
			{
				cdt.OrderInfo = CfcKeyValueList.FromDataTable (dt);
			}

			string dataSetName = "Option_Set";
			dt = set.Tables[dataSetName];
			if (dt != null)
			{
				cdt.OptionSet = CfcDataSet.FromDataTable (dt, dataSetName);
			}

			dataSetName = "Version_Set";
			dt = set.Tables[dataSetName];
			if (dt != null)
			{
				cdt.VersionSet = CfcDataSet.FromDataTable (dt, dataSetName);
			}
			dataSetName = "Hardware_Equipment_Data_Set";
			dt = set.Tables[dataSetName];
			if (dt != null)
			{
				cdt.HardwareEquipmentDataSet = CfcDataSet.FromDataTable (dt, dataSetName);
			}
			dataSetName = "USB_Card_Data_Set";
			dt = set.Tables[dataSetName];
			if (dt != null)
			{
				cdt.USBCardDataSet = CfcDataSet.FromDataTable (dt, dataSetName);
			}
			dataSetName = "PC_Info_Data_Set";
			dt = set.Tables[dataSetName];
			if (dt != null)
			{
				cdt.PCInfoDataSet = CfcDataSet.FromDataTable (dt, dataSetName);
			}

			dataSetName = "Port_PathPrefix_Data_Set";
			dt = set.Tables[dataSetName];
			if (dt != null)
			{
				cdt.PortPathPrefixDataSet = CfcDataSet.FromDataTable (dt, dataSetName);
			}

			dataSetName = "Download_Set";
			dt = set.Tables[dataSetName];
			if (dt != null)
			{
				cdt.DownloadSet = CfcDataSet.FromDataTable (dt, dataSetName);
			}

			dataSetName = "Extended_Operation_Set";
			dt = set.Tables[dataSetName];
			if (dt != null)
			{
				cdt.ExtendedOperationSet = CfcDataSet.FromDataTable (dt, dataSetName);
			}

			dataSetName = "Unit_Data_Set";
			dt = set.Tables[dataSetName];
			if (dt != null)
			{
				cdt.UnitDataSet = CfcDataSet.FromDataTable (dt, dataSetName);
			}

			dataSetName = "Rework_Data_Set";
			dt = set.Tables[dataSetName];
			if (dt != null)
			{
				cdt.ReworkDataSet = CfcDataSet.FromDataTable (dt, dataSetName);
			}

			dataSetName = "Pki_Data_Set";
			dt = set.Tables[dataSetName];
			if (dt != null)
			{
				cdt.PkiDataSet = CfcDataSet.FromDataTable (dt, dataSetName);
			}

			return cdt;
		}

		/// <summary>
		/// Generates a DataSet instance from NexTestCfcDataToolkit that includes
		/// OrderInfo, Option_Set, Version_Set, Download_Set, Extended_Operation_Set,
		/// Unit_Data_Set, Rework_Data_Set, Pki_Data_Set, Hardware_Equipment_Data_Set,
		/// USB_Card_Data_Set, PC_Info_Data_Set, Port_PathPrefix_Data_Set Tables.
		/// </summary>
		/// <returns></returns>
		public DataSet ToDataSet ()
		{

			// The order info becomes a table named "OrderInfo", the name FromDataSet looks for,
			// followed by the eleven built-in sets; otherDataSet entries are not included. Unlike
			// ToItemListString there are no null checks, so every member must be set.
			DataSet set = new DataSet ();
			set.Tables.Add (OrderInfo.ToDataTable ("OrderInfo"));
			set.Tables.Add (OptionSet.ToDataTable ());
			set.Tables.Add (VersionSet.ToDataTable ());
			set.Tables.Add (DownloadSet.ToDataTable ());
			set.Tables.Add (ExtendedOperationSet.ToDataTable ());
			set.Tables.Add (UnitDataSet.ToDataTable ());
			set.Tables.Add (ReworkDataSet.ToDataTable ());
			set.Tables.Add (PkiDataSet.ToDataTable ());
			set.Tables.Add (HardwareEquipmentDataSet.ToDataTable ());
			set.Tables.Add (USBCardDataSet.ToDataTable ());
			set.Tables.Add (PCInfoDataSet.ToDataTable ());
			set.Tables.Add (PortPathPrefixDataSet.ToDataTable ());

			return set;
		}
	}
}

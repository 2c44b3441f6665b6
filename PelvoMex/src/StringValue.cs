/*
 * Holds one software build entry of a phone's identification strings, with every field trimmed and
 * null fields turned into empty strings. During construction it registers itself in shared lookup
 * tables, so firmware/flex or fingerprint strings can later be mapped back to it, and it indexes
 * itself by config in the phone model. It also marks itself as latest when its config matches the
 * PhoneIdString's latest version. Later calls resolve per-use-case recipes by trying this entry's
 * own lookup first and then the model's defaults, and the matrix type decides whether upgrade
 * files or a triage recipe come back.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace PelvoMex
{
	public class StringValue
	{
		public string Config {get; private set;}
		public string Flex { get; private set;}
		public string Firmware { get; private set;}
		public string BlurVersion {get; private set;}
		public string FingerPrint {get; private set;}
		public string RoCarrier {get; private set;}
		public string ChannelId {get; private set;}
		public string FSGVersion {get; private set;}
		public string FSGCarrierId { get; private set; }
		public string BootLoader { get; private set; }
		public string CarrierSKU { get; private set; }
		public PhoneIdString PhoneIdString { get; private set; }
		public bool LatestVersion { get; set;}
		public Dictionary<string, Recipe> UsecaseToRecipeLookup { get; private set; }

		public StringValue(ConfigDef stringValue, PhoneIdString phoneIdString)
		{
			PhoneIdString = phoneIdString;
			// Each field is coalesced to empty and then trimmed, so the keys concatenated below
			// never contain null and stray whitespace cannot split one key into two.
			Config = (stringValue.config!=null ? stringValue.config : string.Empty).Trim();
			Flex = (stringValue.flex!=null ? stringValue.flex : string.Empty).Trim();
			Firmware = (stringValue.firmware!=null ? stringValue.firmware : string.Empty).Trim();
			BlurVersion = (stringValue.blur!=null ? stringValue.blur : string.Empty).Trim();
			FingerPrint = (stringValue.fingerPrint!=null ? stringValue.fingerPrint : string.Empty).Trim();
			RoCarrier = (stringValue.roCarrier!=null ? stringValue.roCarrier : string.Empty).Trim();
			ChannelId = (stringValue.channelID!=null ? stringValue.channelID : string.Empty).Trim();
			FSGCarrierId = (stringValue.fsgCarrierID!=null ? stringValue.fsgCarrierID : string.Empty).Trim();
			FSGVersion = (stringValue.fsgVersion!=null ? stringValue.fsgVersion : string.Empty).Trim();
			BootLoader = (stringValue.bootloader!=null ? stringValue.bootloader : string.Empty).Trim();
			CarrierSKU = (stringValue.carrierSKU!=null ? stringValue.carrierSKU : string.Empty).Trim();
			// An empty Config equals an empty LatestVersion here, whereas the check below also
			// needs a non-empty Config before it sets LatestStringValue.
			LatestVersion = phoneIdString.LatestVersion == Config;
			UsecaseToRecipeLookup = new Dictionary<string, Recipe>();
		
			if (Config != string.Empty && Config == PhoneIdString.LatestVersion)
			{
				PhoneIdString.LatestStringValue = this;
			}
			if (Configurations.SupportingLegacyDevices == "yes")
			{
				// The key is Flex plus Firmware in uppercase; for example, flex "ab" and firmware
				// "C1" give "ABC1". It is added only when legacy support is "yes" and the key is
				// non-empty, and an existing key is never replaced.
				string firmwareFlex = (Flex + Firmware).ToUpper();
				if(firmwareFlex.Length > 0)
				{
					Dictionary<string, StringValue> firmwareLookupTable = MatrixHandler.Instance.MatrixTypeToMatrixInfoLookup[PhoneIdString.PhoneModel.RootMatrix.MxType].FirmwareLookupTable;
					if (!firmwareLookupTable.ContainsKey(firmwareFlex))
					{
						firmwareLookupTable.Add(firmwareFlex, this);
					}
				}
			}
			// The fingerprint table receives up to three keys per entry. The first is the full
			// fingerprint+blur+roCarrier+FSG+bootloader string; the others are
			// fingerprint+blur+roCarrier and fingerprint+blur+FSG version, added only when those
			// parts are non-empty. For example, fingerprint "F", blur "b", roCarrier "r", FSG ""
			// and bootloader "x" give "FBRX" and "FBR". An earlier entry always keeps its key.
			string fingerPrintBlur = (FingerPrint+BlurVersion).ToUpper();
			string fingerPrintBlurVersionRoCarrierFSGBootLoader = fingerPrintBlur+(RoCarrier+FSGVersion+BootLoader).ToUpper();

			// When every part is empty, nothing is registered, including the shorter variants.
			if (fingerPrintBlurVersionRoCarrierFSGBootLoader.Length > 0)
			{
				Dictionary<string, StringValue> fingerprintLookupTable = MatrixHandler.Instance.MatrixTypeToMatrixInfoLookup [PhoneIdString.PhoneModel.RootMatrix.MxType].FingerprintLookupTable;
				if (!fingerprintLookupTable.ContainsKey(fingerPrintBlurVersionRoCarrierFSGBootLoader))
				{
					fingerprintLookupTable.Add(fingerPrintBlurVersionRoCarrierFSGBootLoader, this);
				}
				if (RoCarrier != string.Empty)
				{
					fingerPrintBlurVersionRoCarrierFSGBootLoader = fingerPrintBlur+ RoCarrier.ToUpper();
					if (!fingerprintLookupTable.ContainsKey(fingerPrintBlurVersionRoCarrierFSGBootLoader))
					{
						fingerprintLookupTable.Add(fingerPrintBlurVersionRoCarrierFSGBootLoader, this);
					}
				}
				if (FSGVersion != string.Empty)
				{
					fingerPrintBlurVersionRoCarrierFSGBootLoader = fingerPrintBlur + FSGVersion.ToUpper();
					if (!fingerprintLookupTable.ContainsKey(fingerPrintBlurVersionRoCarrierFSGBootLoader))
					{
						fingerprintLookupTable.Add(fingerPrintBlurVersionRoCarrierFSGBootLoader, this);
					}
				}
			}

            // Config is the per-model key. On a duplicate or missing config, the first entry is
            // kept, and the problem is logged only once the root matrix reports FullyParsed.
            if (Config.Length > 0)
			{
				if (!phoneIdString.PhoneModel.IdToStringStepLookup.ContainsKey(Config))
				{
					phoneIdString.PhoneModel.IdToStringStepLookup.Add(Config, this);
				}
				else if(PhoneIdString.PhoneModel.RootMatrix.FullyParsed)
				{
					Moto.Log.Error(TAG, string.Format("{0} = {1} is duplicated [PhoneModel {2}] [Carrier {3}]", "config", Config, phoneIdString.PhoneModel.Name, phoneIdString.PhoneModel.RootMatrix.InternalName));
				}
			}
			else if(PhoneIdString.PhoneModel.RootMatrix.FullyParsed)
			{
				Moto.Log.Error(TAG, string.Format("{0} entry is missing or empty [PhoneModel {1}] [Carrier {2}]", "config", phoneIdString.PhoneModel.Name, phoneIdString.PhoneModel.RootMatrix.InternalName));
			}
		}

		/// <summary>
		/// Joins the model's image, config and RF default file names to their configured parent
		/// directories, using empty when the model has none, and requests each download. The
		/// descriptor mixes this entry's config, channel, FSG carrier, SKU and roCarrier with
		/// firmware, flex and fingerprint+blur taken from the latest entry.
		/// </summary>
		public PhoneDescriptor GetPhoneInfo()
		{
			string modelImage = (PhoneIdString.PhoneModel.ModelImage != null) ? Path.Combine(Configurations.FileTypeInfos["DEVICEIMAGEFILE"].ParentDir, PhoneIdString.PhoneModel.ModelImage.FileName) : string.Empty;
			string modelconfig = (PhoneIdString.PhoneModel.ModelConfiguration != null) ? Path.Combine(Configurations.FileTypeInfos["DEVICECONFIGFILE"].ParentDir, PhoneIdString.PhoneModel.ModelConfiguration.FileName) : string.Empty;
			string rfdDefaultFile = (PhoneIdString.PhoneModel.ModelRfDefault != null) ? Path.Combine(Configurations.FileTypeInfos["RFDEFAULTFILE"].ParentDir, PhoneIdString.PhoneModel.ModelRfDefault.FileName) : string.Empty;
			Moto.Rsd.DownloadFile(modelImage, false);
			Moto.Rsd.DownloadFile(modelconfig, false);
			Moto.Rsd.DownloadFile(rfdDefaultFile, true);
			return new PhoneDescriptor(PhoneIdString.PhoneModel.RootMatrix.InternalName, PhoneIdString.PhoneModel.RootMatrix.CarrierCode, PhoneIdString.PhoneModel.MSMarketName,
				PhoneIdString.PhoneModel.Name, PhoneIdString.PhoneModel.Technology, modelImage, 
				modelconfig, Config, ChannelId, FSGCarrierId, PhoneIdString.LatestStringValue.Firmware, PhoneIdString.LatestStringValue.Flex,
				PhoneIdString.LatestStringValue.FingerPrint + PhoneIdString.LatestStringValue.BlurVersion,CarrierSKU, RoCarrier, rfdDefaultFile);
		}

		/// <summary>
		/// An upgrade is allowed when this entry is not the latest build, or when the model permits
		/// reinstalling the same software.
		/// </summary>
		public bool IsAllowedUpgrade()
		{
			return !LatestVersion || PhoneIdString.PhoneModel.SameSofwareUpdate;
		}

		/// <summary>
		/// Fills the outputs only for UPGRADE matrices (the ones Phone asks). Otherwise all three stay empty.
		/// </summary>
		public void GetCFCFileAndFirmware(IMoto.UseCase usecase, out string cfcFile, out string firmware, out string bootloader)
		{
			Recipe recipe = null;
			// Use cases are matched in lowercase, so recipe lookup keys must be lowercase to be
			// found.
			string usecaseStr = usecase.ToString().ToLower();
			cfcFile = string.Empty;
			firmware = string.Empty;
			bootloader = string.Empty;

			if (PhoneIdString.PhoneModel.RootMatrix.MxType == MatrixType.UPGRADE)
			{
				if (UsecaseToRecipeLookup.Count > 0)
				{
					UsecaseToRecipeLookup.TryGetValue(usecaseStr, out recipe);
				}
				if (recipe == null)
				{
					PhoneIdString.PhoneModel.DefaultUsecaseToRecipeLookup.TryGetValue(usecaseStr, out recipe);
				}
				if (recipe != null)
				{
					// CFCFILE and BOOTLOADERFILE overwrite their output, so the last such step
					// wins; step types not listed are ignored.
					foreach (Step step in recipe.Steps)
					{
						if (step.Type == "CFCFILE")
						{
							cfcFile = Path.Combine(Configurations.FileTypeInfos[step.Type].ParentDir, step.FileName);
						}
						else if (step.Type == "FASTBOOTFILE")
						{
							// FASTBOOTFILE prepends its path and XMLFILE appends "/name", so
							// either order gives the same result. Steps "x.xml" then "fw" give
							// "<dir>/fw/x.xml".
							firmware = Path.Combine(Configurations.FileTypeInfos[step.Type].ParentDir, step.FileName) + firmware;
						}
						else if (step.Type == "XMLFILE")
						{
							firmware = firmware + Path.DirectorySeparatorChar + step.FileName;
						}
						else if (step.Type == "BOOTLOADERFILE")
						{
							bootloader = Path.Combine(Configurations.FileTypeInfos[step.Type].ParentDir, step.FileName);
						}
					}
				}
				else
				{
					Moto.Log.Debug(TAG, string.Format("No {0} recipe associated with {1}:{2}[PhoneModel {3}] [Carrier {4}]", usecaseStr, Firmware, Flex, PhoneIdString.PhoneModel.Name, PhoneIdString.PhoneModel.RootMatrix.InternalName));					
				}
			}
		}

		/// <summary>
		/// Returns a recipe only for TRIAGE matrices, using the same lowercase lookup and fallback
		/// to model defaults as GetCFCFileAndFirmware. It returns null for other matrix types or
		/// when neither lookup holds the use case.
		/// </summary>
		public Recipe GetMototriageRecipe(IMoto.UseCase usecase)
		{
			Recipe recipe = null;
			string usecaseStr = usecase.ToString().ToLower();

			if (PhoneIdString.PhoneModel.RootMatrix.MxType == MatrixType.TRIAGE)
			{
				if (UsecaseToRecipeLookup.Count > 0)
				{
					UsecaseToRecipeLookup.TryGetValue(usecaseStr, out recipe);
				}

				if (recipe == null)
				{
					PhoneIdString.PhoneModel.DefaultUsecaseToRecipeLookup.TryGetValue(usecaseStr, out recipe);
				}
			}

			return recipe;
		}

		private string TAG { get { return GetType().FullName; } }
	}
}

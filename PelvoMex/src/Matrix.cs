using System;
using System.Linq;
using System.Collections.Generic;
using IMoto;

namespace PelvoMex
{
   public class Matrix
   {
      public string Carrier { get; private set; }
      public string InternalName { get; private set; }
      public string CarrierCode { get; private set; }
      public string Version { get; private set; }
      public string LastUpdated { get; private set; }
      public List<PhoneModel> PhoneModels { get; private set; }
      public bool Valid { get; private set; }
      public bool FullyParsed { get; private set; }

      public MatrixType MxType { get; private set; }

      private string TAG
      {
         get
         {
            return this.GetType().FullName;
         }
      }

      /// <summary>
      /// Builds a matrix only when its declared type matches the folder's type. On a mismatch,
      /// Valid is false and the other properties stay unset.
      /// </summary>
      public Matrix(MatrixDef matrix, MatrixType matrixType)
      {
         // A null type counts as empty. The comparison with the enum name is case-sensitive.
         string type = (matrix.matrixType == null ? string.Empty : matrix.matrixType).Trim();

         if (type != matrixType.ToString())
         {
            Moto.Log.Error(TAG, string.Format("This {0} matrix is in the folder of {1} matrices", type, matrixType.ToString()));
            Valid = false;
            return;
         }
         Valid = true;

         InternalName = (matrix.internalName == null ? string.Empty : matrix.internalName).Trim();
         Carrier = (matrix.carrier == null ? string.Empty : matrix.carrier).Trim();
         CarrierCode = (matrix.carrierCode == null ? string.Empty : matrix.carrierCode).Trim();
         Version = (matrix.version == null ? string.Empty : matrix.version).Trim();
         LastUpdated = (matrix.lastUpdated == null ? string.Empty : matrix.lastUpdated).Trim();

         // The lookup must already hold an entry for this type, or this throws.
         FullyParsed = MatrixHandler.Instance.MatrixTypeToMatrixInfoLookup[matrixType].FullyParsed;
         MxType = matrixType;

         // The carrier name stands in when no internal name is given. It then keys the lookups and
         // the log messages.
         if (InternalName == string.Empty)
         {
            InternalName = Carrier;
         }

         // FullyParsed, MxType and InternalName are set above because each PhoneModel reads them
         // from this matrix.
         PhoneModels = new List<PhoneModel>();
         if (matrix.phoneModels != null)
         {
            foreach (var model in matrix.phoneModels)
            {
               PhoneModel phoneModel = new PhoneModel(model, this);
               PhoneModels.Add(phoneModel);
            }
         }
         else
         {
            // A missing model list is fatal only for fully parsed matrices. Otherwise the list
            // stays empty and Valid stays true.
            if (FullyParsed)
            {
               Moto.Log.Error(TAG, string.Format("{0} entry is missing [Carrier {1}]", "phoneModels", InternalName));
               Valid = false;
               return;
            }
         }

         // Add matrix
         if (FullyParsed && MatrixHandler.Instance.MatrixTypeToMatrixInfoLookup[matrixType].DirectoryPath == Configurations.UpgradeMatrixPath)
         {
            // Only fully parsed matrices from the upgrade path are registered. Several matrices
            // can share one name, so each name maps to a list.
            if (MatrixHandler.Instance.CarrierToMatrixesLookup.ContainsKey(InternalName))
            {
               MatrixHandler.Instance.CarrierToMatrixesLookup[InternalName].Add(this);
            }
            else
            {
               MatrixHandler.Instance.CarrierToMatrixesLookup.Add(InternalName, new List<Matrix>() { this });

            }
         }
      }
   }

   public class PhoneModel
   {
      public string Name { get; private set; }
      public string Technology { get; private set; }
      public string MSMarketName { get; private set; }
      public bool SameSofwareUpdate { get; private set; }
      public PhoneIdString PhoneIdString { get; private set; }
      public RecipeGroup RecipeGroup { get; private set; }
      public FileEntry ModelImage { get; private set; }
      public FileEntry ModelConfiguration { get; private set; }
      public FileEntry ModelRfDefault { get; private set; }
      public Matrix RootMatrix { get; private set; }
      /// <summary>
      /// Static, so the allowed use cases are read once and shared by every model.
      /// </summary>
      public static List<UseCase> AllowedUsecase = Moto.Rsd.AllowedUseCases();
      public Dictionary<string, StringValue> IdToStringStepLookup { get; private set; }
      public Dictionary<string, Recipe> DefaultUsecaseToRecipeLookup { get; private set; }
      public bool Valid { get; private set; }

      private string TAG
      {
         get
         {
            return this.GetType().FullName;
         }
      }

      public PhoneModel(ModelDef model, Matrix matrix)
      {
         RootMatrix = matrix;
         // Valid becomes true only through a valid recipe group.
         Valid = false;
         Name = (model.name == null ? string.Empty : model.name).Trim();
         Technology = (model.technology == null ? string.Empty : model.technology).Trim();
         MSMarketName = (model.motoServiceMKTName == null ? string.Empty : model.motoServiceMKTName).Trim();

         // A missing market name is logged but does not invalidate the model.
         if (MSMarketName == string.Empty)
         {
            Moto.Log.Error(TAG, string.Format("{0} is missing [PhoneModel {1}] [Carrier {2}]", "motoServiceMKTName", Name, matrix.InternalName));
         }

         IdToStringStepLookup = new Dictionary<string, StringValue>();
         DefaultUsecaseToRecipeLookup = new Dictionary<string, Recipe>();
         // An absent value means false.
         SameSofwareUpdate = (model.samesoftwareupdate == null) ? false : Convert.ToBoolean(model.samesoftwareupdate);

         if (model.configList != null)
         {
            PhoneIdString = new PhoneIdString(model.configList, this);
         }
         else
         {
            if (RootMatrix.FullyParsed)
            {
               PhoneIdString = null;
               Moto.Log.Error(TAG, string.Format("{0} entry is missing [PhoneModel {1}] [Carrier {2}]", "configList", Name, matrix.InternalName));
            }
         }

         // Partial parsing stops after the name fields and ID strings. Files and recipes stay
         // null, and Valid stays false.
         if (!RootMatrix.FullyParsed)
            return;



         if (model.image != null)
         {
            ModelImage = new FileEntry(model.image, this);
         }
         else if (matrix.MxType == MatrixType.UPGRADE)
         {
            Moto.Log.Error(TAG, string.Format("{0} is missing [PhoneModel {1}] [Carrier {2}]", "Image", Name, matrix.InternalName));
         }

         if (model.configuration != null)
         {
            ModelConfiguration = new FileEntry(model.configuration, this);
         }
         else if (matrix.MxType == MatrixType.UPGRADE)
         {
            Moto.Log.Error(TAG, string.Format("{0} is missing [PhoneModel {1}] [Carrier {2}]", "Configuration", Name, matrix.InternalName));
         }

         if (model.rfDefault != null)
         {
            // The real RF default is kept only when one of these use cases is allowed. Otherwise
            // an empty entry is used, so ModelRfDefault is never null past this point.
            if (AllowedUsecase.Contains(UseCase.RDU_260_PREPERSO_PLAYLIST) ||
                AllowedUsecase.Contains(UseCase.RDU_1500_PREPERSO_PLAYLIST) ||
                AllowedUsecase.Contains(UseCase.RDU_260_June2018) ||
                AllowedUsecase.Contains(UseCase.RDU_1500_June2018) ||
                AllowedUsecase.Contains(UseCase.UPGRADE_PREPERSO_SEQUENCE_100_260) ||
                AllowedUsecase.Contains(UseCase.UPGRADE_PREPERSO_SEQUENCE_250_1500) ||
                AllowedUsecase.Contains(UseCase.RDU_260_PREPERSO_SEQUENCE) ||
                AllowedUsecase.Contains(UseCase.RDU_1500_PREPERSO_SEQUENCE))
            {
               ModelRfDefault = new FileEntry(model.rfDefault, this);
            }
            else
            {
               ModelRfDefault = new FileEntry(new FileEntryDef(), this); //Contains nulls in it
            }
         }
         else
         {
            ModelRfDefault = new FileEntry(new FileEntryDef(), this);
         }

         RecipeGroup = null;

         // For a carrier "A" and a model "B", the key is "A:B". On duplicates, the first model's
         // market name wins.
         if (matrix.MxType == MatrixType.TRIAGE)
         {
            string key = RootMatrix.InternalName + ":" + this.Name;
            if (!MatrixHandler.Instance.CarrierPhoneModelToMarketNameLookup.ContainsKey(key))
            {
               MatrixHandler.Instance.CarrierPhoneModelToMarketNameLookup.Add(key, this.MSMarketName);
            }

         }

         if (model.recipes != null)
         {
            RecipeGroup = new RecipeGroup(model.recipes, this);
            Valid = RecipeGroup.Valid;
         }
      }
   }
}

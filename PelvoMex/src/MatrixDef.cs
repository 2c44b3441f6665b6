/*
 * Plain data classes that describe a download matrix, with no logic of their own. A MatrixDef
 * holds carrier and version text and an array of ModelDef. Each ModelDef carries a ConfigListDef,
 * an array of RecipeDef and three single FileEntryDef entries. Each recipe lists StepDef entries
 * that name a file, its URL, a type and a folder flag. Every member is a public field with no
 * initializer, so any of them is null until something assigns it.
 */
namespace PelvoMex {
    /// <summary>
    ///     Context used by RSD Matrix Launcher to populate RSD with downloads
    /// </summary>
    public class MatrixDef {
        public string matrixType;
        public string lastUpdated;
        public string internalName;
        public string carrier;
        public string carrierCode;
        public string version;
        /// <summary>
        /// One entry per supported model; null until assigned.
        /// </summary>
        public ModelDef[] phoneModels;
    }

    /// <summary>
    ///     Holds Download Information for an 'individual' mobile
    /// </summary>
    public class ModelDef {
        public string name;
        public string technology;
        public string samesoftwareupdate;
        public string motoServiceMKTName;
        public ConfigListDef configList;
        public RecipeDef[] recipes;
        public FileEntryDef image;
        public FileEntryDef configuration;
        public FileEntryDef rfDefault;
    }

    public class ConfigListDef {
        public string latest_version;
        /// <summary>
        /// Holds every config row for the model; latest_version is a separate string, and nothing
        /// here ties it to any entry of this array.
        /// </summary>
        public ConfigDef[] config;
    }

    public class ConfigDef {
        public string config;
        public string flex;
        public string firmware;
        public string blur;
        public string fingerPrint;
        public string bootloader;
        public string roCarrier;
        public string channelID;
        public string fsgVersion;
        public string fsgCarrierID;
        public string productName;
        public string buffer1;
        public string carrierSKU;
    }

    /// <summary>
    ///     Individual steps of downloading 'RSD for Android: A to Z'
    /// </summary>
    public class RecipeDef {
        public string id;
        public string defaultRecipe;
        public string usecase;
        public string srcConfigs;
        /// <summary>
        /// The steps of one recipe, kept in array order.
        /// </summary>
        public StepDef[] steps;
    }

    public class StepDef {
        public string fileName;
        public string fileURL;
        public string type;
        /// <summary>
        /// Held as text, not as a bool, so a reader has to convert it before it can be used as a
        /// flag.
        /// </summary>
        public string createFolder;
    }

    /// <summary>
    /// Has the same first three fields as StepDef but no createFolder; ModelDef uses it for image,
    /// configuration and rfDefault.
    /// </summary>
    public class FileEntryDef {
        public string fileName;
        public string fileURL;
        public string type;
    }
}

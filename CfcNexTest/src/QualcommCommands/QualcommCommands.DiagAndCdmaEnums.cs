using System.IO;
using System.Linq;

namespace QualcommCommands
{
    /// <summary>
    ///  Diag commands between the host and the device
    ///  They are used to interact with the diag layer on the device to do things such as change the logging mask,
    ///  reset the device, and control NV memory.
    /// </summary>
    public enum DiagPkt_Subsys_cmd_enum_type : byte
    {
        /// <summary>
        /// Each value is sent as a single byte, so every ID here must stay within 0 to 255.
        /// </summary>
        _DIAG_SUBSYS_OEM = 0,                  ///< OEM specific request.                                                   
        _DIAG_SUBSYS_ZREX = 1,                 ///< Non-functional, something Siemens added to their builds                 
        _DIAG_SUBSYS_SD = 2,                   ///< Smartphone database related command                                     
        _DIAG_SUBSYS_BT = 3,                   ///< Bluetooth related command                                               
        _DIAG_SUBSYS_WCDMA = 4,                ///< WCDMA specific commands                                       
        _DIAG_SUBSYS_HDR = 5,                  ///< 1x EVDO specific commands
        _DIAG_SUBSYS_DIABLO = 6,               ///< Mobile newsroom related request                                         
        _DIAG_SUBSYS_TREX = 7,                 ///< Trex request                                                            
        _DIAG_SUBSYS_GSM = 8,                  ///< GSM related command                                                     
        _DIAG_SUBSYS_UMTS = 9,                 ///< Umts related command                         
        _DIAG_SUBSYS_HWTC = 10,                ///< HW test control command                                                 
        _DIAG_SUBSYS_FTM = 11,                 ///< S1 Diag Factory test mode command                              
        _DIAG_SUBSYS_REX = 12,                 ///< Test request                                                            
        _DIAG_SUBSYS_GPS = 13,                 ///< GPS requests                                                            
        _DIAG_SUBSYS_WMS = 14,                 ///< WMS requests                                                            
        _DIAG_SUBSYS_CM = 15,                  ///< Call manager requests                                                   
        _DIAG_SUBSYS_HS = 16,                  ///< Handset requests                                                       
        _DIAG_SUBSYS_AUDIO_SETTINGS = 17,      ///< Audio settings requests                                                 
        _DIAG_SUBSYS_DIAG_SERV = 18,           ///< Diag request                                                            
        _DIAG_SUBSYS_EFS = 19,                 ///< Embedded File System requests                                           
        _DIAG_SUBSYS_PORT_MAP_SETTINGS = 20,   ///< Diag port mapping  request                                              
        _DIAG_SUBSYS_MEDIAPLAYER = 21,         ///< Brew request                                                            
        _DIAG_SUBSYS_QCAMERA = 22,             ///< Brew request                                                            
        _DIAG_SUBSYS_MOBIMON = 23,             ///< Mobimon service requests                                                
        _DIAG_SUBSYS_GUNIMON = 24,             ///< Gunimon service requests                                                
        _DIAG_SUBSYS_LSM = 25,                 ///< Limited signaling mode service requests                                 
        _DIAG_SUBSYS_QCAMCORDER = 26,          ///< QCAMCORDER comamnds                                                     
        _DIAG_SUBSYS_MUX1X = 27,               ///< MUX comamnds                                                            
        _DIAG_SUBSYS_DATA1X = 28,              ///< 1x data related commands                                    
        _DIAG_SUBSYS_SRCH1X = 29,              ///< SRCH related comamnds                                                   
        _DIAG_SUBSYS_CALLP1X = 30,             ///< Callp related comamnds                                                  
        _DIAG_SUBSYS_APPS = 31,                ///< Subsystem for applications software (APPS)                              
        _DIAG_SUBSYS_SETTINGS = 32,            ///< Subsystem for miscellaneous settings related operations                 
        _DIAG_SUBSYS_UIMDIAG = 33,             ///< Subsystem for GSDI & UIM (slot1) specific diag commands                 
        /// <summary>
        /// This member shares the value 33 with _DIAG_SUBSYS_UIMDIAG. A byte of 33 read off the
        /// wire can match either name, and Enum.ToString may return either one.
        /// </summary>
        _DIAG_SUBSYS_GSDI = 33,                ///< Same as DIAG_SUBSYS_UIMDIAG                                             
        _DIAG_SUBSYS_TMC = 34,                 ///< Test MC  (DMSS/ARM9) related diag request                               
        _DIAG_SUBSYS_USB = 35,                 ///< Subsystem for USB-related functionality                                 
        _DIAG_SUBSYS_PM = 36,                  ///< Subsystem for power management CHG, TCXO, LDO, SMPS                     
        _DIAG_SUBSYS_DEBUG = 37,               ///< Subsystem for debugging diagnostic                                                      
        _DIAG_SUBSYS_QTV = 38,                 ///< Subsystem for QTV diag commands                                         
        _DIAG_SUBSYS_CLKRGM = 39,              ///< Subsystem for CLKRGM task diagnostic                                    
        _DIAG_SUBSYS_DEVICES = 40,             ///< Subsystem for DEVICES task diagnostics                                  
        _DIAG_SUBSYS_WLAN = 41,                ///< Diag Subsystem for WLAN software                                        
        _DIAG_SUBSYS_PS_DATA_LOGGING = 42,     ///< Subsystem for PS_DATA_LOGGING                          
        _DIAG_SUBSYS_MFLO = 43,                ///< Subsystem for FLO/MFLO                                                  
        _DIAG_SUBSYS_DTV = 44,                 ///< Subsystem for DTV non-FLO related.                                      
        _DIAG_SUBSYS_RRC = 45,                 ///< Subsystem for WCDMA RRC.                                                
        _DIAG_SUBSYS_PROF = 46,                ///< Subsystem for power profiling; NOT CURRENTLY USED                      
        _DIAG_SUBSYS_TCXOMGR = 47,             ///< Subsystem for tcxomgr; NOT CURRENTLY USED                              
        _DIAG_SUBSYS_NV = 48,                  ///< Subsystem for NV; NOT CURRENTLY USED                                   
        _DIAG_SUBSYS_AUTOCONFIG = 49,          ///< Subsystem for autoconfig; NOT CURRENTLY USED                           
        _DIAG_SUBSYS_PARAMS = 50,              ///< Subsystem for service programming; NOT CURRENTLY USED                   
        _DIAG_SUBSYS_MDDI = 51,                ///< Subsystem for MDDI diag commands                                        
        _DIAG_SUBSYS_DS_ATCOP = 52,            ///< Subsystem for ATCOP                                                     
        _DIAG_SUBSYS_L4LINUX = 53,             ///< Subsystem for L4 LINUX                                                  
        _DIAG_SUBSYS_MVS = 54,                 ///< Subsystem for MVS, MP4 encoding                                         
        _DIAG_SUBSYS_CNV = 55,                 ///< Subsystem for Cnv (convergence)                                      
        /// <summary>
        /// IDs jump from 55 to 68 here and leave gaps again further down. Members with no explicit
        /// value would not fill those gaps; they would follow on from the previous member.
        /// </summary>
        _DIAG_SUBSYS_LTE = 68,                 ///< Subsystem for LTE                                                       
        _DIAG_SUBSYS_CMAPI = 85,               ///< Subsystem for Connection Management API                                 
        _DIAG_SUBSYS_GNSS_SOC = 92,            ///< Subsystem for GNSS SOC-specific tasks              
        _DIAG_SUBSYS_SYSTEM_OPERATIONS = 101,  ///< Subsystem for system operations that are triggered via diag             
        /// <summary>
        /// With no explicit value, this member takes one more than the previous member. Here that
        /// is 102. Adding an ID after 101 without moving this line keeps that rule, so its value
        /// changes with whatever comes before it.
        /// </summary>
        _DIAG_SUBSYS_LAST,                     ///< This should be the same as the last diag subsystem ID
    };

    /// <summary>
    /// Various Diag log codes
    /// Only the ones needed for this tool are included.
    /// If more are needed, they can be dded from diaglogi.h in 8974 OneBuild
    /// </summary>
    public enum DiagnosticLogCode : ushort
    {
        /// <summary>
        /// Log codes are ushort, so each one fills a two-byte field. The members are not in numeric
        /// order, and nothing here depends on their order.
        /// </summary>
        FtmLog = 0x117C,
        CdmaSearcherTngStatus = 0x119C,
        RateDeterminationAlgFrameInfo = 0x10D9,
        ForwardCrcSummary = 0x103A,
        GpsCarrierToNoiseLogCode = 0x1487,
        GnssPrxRfHardwareStatusReport = 0x147E,
        Bluetooth = 0x1366,
        /// <summary>
        /// This is the only code here above 0x7FFF. It fits a ushort, but it would need an
        /// unchecked cast if it were ever put into a short.
        /// </summary>
        TdscdmaFwUplinkReport = 0xd11b
    };

    /// <summary>
    /// File System commands targeting EFS (Embedded File System)
    /// Only command codes needed for this tool are included.
    /// The rest can be found in fs_diag_pkt_diag.h in 8974 OneBuild
    /// </summary>
    public enum EFS2_CMD_Enum : byte
    {
        /// <summary>
        /// Each EFS command code is sent as a single byte. The explicit values keep the wire codes
        /// fixed no matter how the members are ordered.
        /// </summary>
        _EFS2_DIAG_HELLO = 0x0,            ///< Used to see if DIAG is talking to the file system                   
        _EFS2_DIAG_QUERY = 0x1,            ///< Retrieve blocksize and total/free space. Not Suppoerted         
        _EFS2_DIAG_OPEN = 0x2,             ///< Open a file                                                        
        _EFS2_DIAG_CLOSE = 0x3,            ///< Close a file                                                       
        _EFS2_DIAG_READ = 0x4,             ///< Read from a file                                                   
        _EFS2_DIAG_WRITE = 0x5,            ///< Write to a file                                                     
        _EFS2_DIAG_SYMLINK = 0x6,          ///< Create a symlink. Not Suppoerted                                    
        _EFS2_DIAG_READLINK = 0x7,         ///< Read a Symlink. Not Suppoerted                                      
        _EFS2_DIAG_UNLINK = 0x8,           ///< Remove a symlink                                                    
        _EFS2_DIAG_MKDIR = 0x9,            ///< Make a directory                                                 
        _EFS2_DIAG_RMDIR = 0xA,            ///< Remove a directory
        _EFS2_DIAG_OPENDIR = 0x0B,         ///< Open a directory                                                    
        _EFS2_DIAG_READDIR = 0x0C,         ///< Read contents of a directory                                        
        _EFS2_DIAG_CLOSEDIR = 0x0D,        ///< Close a directory                                                   
        _EFS2_DIAG_RENAME = 0x0E,          ///< Rename an item (file/dir)                                           
        _EFS2_DIAG_STAT = 0x0F,            ///< Get information on a file/dir Not Suppoerted                        
        _EFS2_DIAG_LSTAT = 0x10,           ///< Get information on a file/dir                                       
        _EFS2_DIAG_FSTAT = 0x11,           ///< Get information on a file/dir                                       
        _EFS2_DIAG_CHMOD = 0x12,           ///< Change Mode of a file                                               
        _EFS2_DIAG_STATFS = 0x13,          ///< Retrieve free/used blocks of file system Not Suppoerted          
        _EFS2_DIAG_ACCESS = 0x14,          ///< Requet for perm check Not Suppoerted                                
        _EFS2_DIAG_NAND_DEV_INFO = 0x15,   ///< To tget nand blocksize and blockcount Not Suppored                  
        _EFS2_DIAG_FACT_IMAGE_START = 0x16,  ///< Create factory image Not Suppoerted                              
        _EFS2_DIAG_FACT_IMAGE_READ = 0x17,   ///< Read factory image Not Suppoerted                                
        _EFS2_DIAG_FACT_IMAGE_END = 0x18,    ///< Close factory image Not Suppoerted                               
        _EFS2_DIAG_PREP_FACT_IMAGE = 0x19,   ///< Create factory image of select type Not Suppoerted            
        /// <summary>
        /// The deprecated PUT and GET at 0x1A and 0x1B are separate codes from the current PUT and
        /// GET at 0x26 and 0x27. Picking the wrong member sends a different command.
        /// </summary>
        _EFS2_DIAG_PUT_DEPRECATED = 0x1A,  ///< The deprecated PUT command                                         
        _EFS2_DIAG_GET_DEPRECATED = 0x1B,  ///< The deprecated GET command                                         
        _EFS2_DIAG_ERROR = 0x1C,           ///< Error response Not Suppoerted                                       
        _EFS2_DIAG_EXTENDED_INFO = 0x1D,   ///< Extended Info of file system: maxpath, fsname                       
        /// <summary>
        /// Codes jump from 0x1D to 0x26, so values in between have no name here. Casting one of
        /// them to this enum still works but gives an unnamed value.
        /// </summary>
        _EFS2_DIAG_PUT = 0x26,            ///< Write a file to EFS in single packet                                
        _EFS2_DIAG_GET = 0x27,            ///< Read from a file in single packet                                  
        _EFS2_DIAG_SYNC_NO_WAIT = 0x30,   ///< Start a EFS backup                                                  
        _EFS2_DIAG_GET_SYNC_STATUS = 0x31, ///< Query after EFS sync no wait                                        
        _EFS2_DIAG_MAKE_GOLDEN_COPY = 0x35,///< Create golden copy for EFS                                        
    };

    /// <summary>
    /// The underlying type is int and the values are signed. Zero is success, positive values
    /// report progress states, and negative values report failures. A check such as "result &lt; 0"
    /// treats both positive values as non-failures.
    /// </summary>
    public enum FTM_CAL_SWEEP_ERR_CODE_TYPE
    {
        FTM_CAL_SWEEP_ERR_CODE_PACKET_ALLOCATED = 2,
        FTM_CAL_SWEEP_ERR_CODE_ISR_SCHEDULED = 1,
        FTM_CAL_SWEEP_ERR_CODE_SUCCESS = 0,
        FTM_CAL_SWEEP_ERR_CODE_FAILURE = -1,
        FTM_CAL_SWEEP_ERR_CODE_INVALID_CALLBACK = -2,
        FTM_CAL_SWEEP_ERR_CODE_INVALID_CRC = -3,
        /// <summary>
        /// Unlike the other members, this name lacks the SWEEP_ERR_CODE part. Code that matches on
        /// the prefix will not find it.
        /// </summary>
        FTM_CALIBRATION_CONFIG_ALLOC_FAILURE = -4,
    }
    /// <summary>
    /// The enum is uint, so a band class takes four bytes wherever it is written as its underlying
    /// value. Band numbers equal their enum values, from 0 to 17.
    /// </summary>
    public enum FTM_CDMA2000_BandClasstype : uint
    {
        /* BAND CLASS 0 - Cellular */
        FTM_CDMA2000_BAND_BC0 = 0,

        /* BAND CLASS 1 - PCS */
        FTM_CDMA2000_BAND_BC1 = 1,

        /* BAND CLASS 2 - TACS */
        FTM_CDMA2000_BAND_BC2 = 2,

        /* BAND CLASS 3 - JTACS */
        FTM_CDMA2000_BAND_BC3 = 3,

        /* BAND CLASS 4 - Korean PCS */
        FTM_CDMA2000_BAND_BC4 = 4,

        /* BAND CLASS 5 - NMT450 */
        FTM_CDMA2000_BAND_BC5 = 5,

        /* BAND CLASS 6 - IMT2000 */
        FTM_CDMA2000_BAND_BC6 = 6,

        /* BAND CLASS 7 */
        FTM_CDMA2000_BAND_BC7 = 7,

        /* BAND CLASS 8 */
        FTM_CDMA2000_BAND_BC8 = 8,

        /* BAND CLASS 9 */
        FTM_CDMA2000_BAND_BC9 = 9,

        /* BAND CLASS 10 */
        FTM_CDMA2000_BAND_BC10 = 10,

        /* BAND CLASS 11 */
        FTM_CDMA2000_BAND_BC11 = 11,

        /* BAND CLASS 12 */
        FTM_CDMA2000_BAND_BC12 = 12,

        /* BAND CLASS 13 */
        FTM_CDMA2000_BAND_BC13 = 13,

        /* BAND CLASS 14 */
        FTM_CDMA2000_BAND_BC14 = 14,

        /* BAND CLASS 15 */
        FTM_CDMA2000_BAND_BC15 = 15,

        /* BAND CLASS 16 */
        FTM_CDMA2000_BAND_BC16 = 16,

        /* BAND CLASS 17: 2.3GHz Band */
        FTM_CDMA2000_BAND_BC17 = 17,
    };

    /// <summary>
    /// Command IDs are ushort, so each fits a two-byte field. Every value is set explicitly, so
    /// where a member sits in the list does not change its ID.
    /// </summary>
    public enum FTM_CDMA2000_Cmd_Id_Enum : ushort
    {
        _FTM_CDMA2000_PILOT_ACQ = 100,   /*!< Start Acquisition */
        _FTM_CDMA2000_DEMOD_SYNC = 101,   /*!< Start Connection Establishment */
        _FTM_CDMA2000_DEMOD_FCH = 102,   /*!< FCH Demodulation */
        _FTM_CDMA2000_DEMOD_FSCH = 103,   /*!< FSCH Demodulation */

        _FTM_CDMA2000_MOD_FCH = 104,   /*!< Start TX FCH */
        _FTM_CDMA2000_MOD_SCH = 105,   /*!< Start TX SCH */

        _FTM_CDMA2000_FCH_LOOPBACK = 106,   /*!< FCH Loopback */
        _FTM_CDMA2000_SCH_LOOPBACK = 107,   /*!< SCH Loopback */
        _FTM_CDMA2000_CMD_RELEASE = 108,   /*!< Release Command */
        _FTM_CDMA2000_SET_MODE = 109,   /*!< Set new substate */

        _FTM_CDMA2000_DEMOD_DCCH = 110,
        _FTM_CDMA2000_MOD_DCCH   = 111,
        _FTM_CDMA2000_DCCH_LOOPBACK = 112,

        _FTM_EVDO_PILOT_ACQ = 113,
        _FTM_EVDO_DEMOD_SYNC = 114,
        _FTM_EVDO_DEMOD_CC_MAC_FTC = 115,
        _FTM_EVDO_MOD_ACC = 116,
        _FTM_EVDO_MOD_TRA = 117,
        _FTM_EVDO_CMD_RELEASE = 118,
        _FTM_CDMA2000_RF_CMDS = 119,
        _FTM_CDMA2000_DEMOD_FCH_DCCH = 120,
        _FTM_CDMA2000_MOD_FCH_DCCH = 121,

        /* Other additional commands */
        _FTM_CDMA2000_SET_REV_PWR = 140,
        _FTM_CDMA2000_RESET_FCH_STAT = 141,
        _FTM_CDMA2000_GET_FCH_STAT = 142,

        /* EVDO Rev A specific */
        _FTM_EVDO_DEMOD_FWD_WITH_NO_REV    = 122,
        _FTM_EVDO_SET_IDLE                 = 123,
        _FTM_EVDO_REV_A_CONF_MAC_FOR_FWD_CC_MAC_FTC = 124,
        _FTM_EVDO_REV_A_MOD_ACC            = 125,
        _FTM_EVDO_REV_A_MOD_TRA            = 126,
        _FTM_EVDO_REV_A_DEMOD_FWD_WITH_NO_REV = 127,
        _FTM_FWD_HHO_SC = 128,

        /* EVDO Rev B specific */
        _FTM_EVDO_REV_B_MOD_RTC                   = 131,
        _FTM_EVDO_REV_B_CONFIG_RTC                = 132,
        _FTM_EVDO_CONFIG_SAME_CHANNEL             = 133,
        _FTM_EVDO_REV_B_CONFIG_RTC_TX_PATTERN     = 134,
        _FTM_EVDO_HHO_SC = 143,

        _FTM_EVDO_SET_REV_PWR = 135,   /*!< EVDO Set TX Power */

        _FTM_EVDO_RESET_FWD_STAT = 144,
        _FTM_EVDO_GET_FWD_STAT = 145,
        _FTM_CDMA2000_RX_LEVEL_REQ = 146,
        _FTM_EVDO_RX_LEVEL_REQ = 147,
        /// <summary>
        /// The 1x radio commands start at 4096 (0x1000) and the HDR radio commands at 8192
        /// (0x2000). The high bits pick the group and the low bits the operation, so 4107 and 8203
        /// both hold the RxAGC offset of 11.
        /// </summary>
        _FTM_1X_RADIO_ENTER = 4096,   /*!< Enter */
        _FTM_1X_RADIO_EXIT = 4097,   /*!< Exit */
        _FTM_1X_RADIO_ENABLE = 4098,   /*!< Activate radio */
        _FTM_1X_RADIO_DISABLE = 4099,   /*!< Deactivate radio */
        _FTM_1X_RADIO_WAKEUP_RX = 4100,   /*!< Wake-up RX chain */
        _FTM_1X_RADIO_SLEEP_RX = 4101,   /*!< Shutdown RX chain */
        _FTM_1X_RADIO_WAKEUP_TX = 4102,   /*!< Wake-up TX chain */
        _FTM_1X_RADIO_SLEEP_TX = 4103,   /*!< Shutdown TX chain */
        _FTM_1X_RADIO_RETUNE = 4104,   /*!< Retune RX and TX to new channel */
        _FTM_1X_RADIO_ENABLE_DIV = 4105,   /*!< Enable diversity antenna */
        _FTM_1X_RADIO_DISABLE_DIV = 4106,   /*!< Disable diversity antenna */
        _FTM_1X_RADIO_GET_RXAGC = 4107,   /*!< Receive AGC */
        _FTM_1X_RADIO_GET_TXAGC = 4108,   /*!< Transmit AGC */
        _FTM_1X_RADIO_SET_TX_POWER = 4109,   /*!< Set raw reverse link output power */
        /// <summary>
        /// 4110 and 4111 are skipped. The power mode override and clear are 16 and 17 above the 1x
        /// base, not 14 and 15.
        /// </summary>
        _FTM_1X_RADIO_POWER_MODE_OVERRIDE = 4112,   /*!< Forces PA to use one power or PA range */
        _FTM_1X_RADIO_CLEAR_PM_OVERRIDE = 4113,   /*!< Clears forced overrides in PA */

        _FTM_HDR_RADIO_ENTER = 8192,   /*!< Enter */
        _FTM_HDR_RADIO_EXIT = 8193,   /*!< Exit */
        _FTM_HDR_RADIO_ENABLE = 8194,   /*!< Activate radio */
        _FTM_HDR_RADIO_DISABLE = 8195,   /*!< Deactivate radio */
        _FTM_HDR_RADIO_WAKEUP_RX = 8196,   /*!< Wake-up RX chain */
        _FTM_HDR_RADIO_SLEEP_RX = 8197,   /*!< Shutdown RX chain */
        _FTM_HDR_RADIO_WAKEUP_TX = 8198,   /*!< Wake-up TX chain */
        _FTM_HDR_RADIO_SLEEP_TX = 8199,   /*!< Shutdown TX chain */
        _FTM_HDR_RADIO_RETUNE = 8200,   /*!< Retune RX and TX to new channel */
        _FTM_HDR_RADIO_ENABLE_DIV = 8201,   /*!< Enable diversity antenna */
        _FTM_HDR_RADIO_DISABLE_DIV = 8202,   /*!< Disable diversity antenna */
        _FTM_HDR_RADIO_GET_RXAGC = 8203,   /*!< Receive AGC */
        _FTM_HDR_RADIO_GET_TXAGC = 8204,   /*!< Transmit AGC */
        /// <summary>
        /// The HDR group stops at offset 13 and has no power mode override or clear matching 4112
        /// and 4113.
        /// </summary>
        _FTM_HDR_RADIO_SET_TX_POWER = 8205,   /*!< Set raw reverse link output power */

    };

    /// <summary>
    /// There is no member with value 0. A default(FTM_CDMA2000_NS_FWD_RC_Enum) is therefore 0,
    /// which is not a named radio configuration. Values 1 to 5 match the RC numbers directly.
    /// </summary>
    public enum FTM_CDMA2000_NS_FWD_RC_Enum : uint
    {
        FTM_CDMA2000_NS_RC_1 = 0x01,         /*!< Radio configuration 1 */
        FTM_CDMA2000_NS_RC_2 = 0x02,         /*!< Radio configuration 2 */
        FTM_CDMA2000_NS_RC_3 = 0x03,         /*!< Radio configuration 3 */
        FTM_CDMA2000_NS_RC_4 = 0x04,         /*!< Radio configuration 4 */
        FTM_CDMA2000_NS_RC_5 = 0x05          /*!< Radio configuration 5 */
    };

    /// <summary>
    /// No values are given, so these are 0 to 3 in listed order and use int. Reordering or
    /// inserting a member changes the number sent for every rate after it.
    /// </summary>
    public enum FTM_CDMA2000_NS_REV_FCH_Rates_Enum
    {
        FTM_CDMA2000_NS_REV_FCH_FULL_RATE, /*!< FCH full rate */
        FTM_CDMA2000_NS_REV_FCH_HALF_RATE, /*!< FCH half rate */
        FTM_CDMA2000_NS_REV_FCH_QTR_RATE,  /*!< FCH quarter rate */
        FTM_CDMA2000_NS_REV_FCH_8TH_RATE   /*!< FCH eighth rate */
    };

    /*! \enum  FTM_TX_POWER_TYPE_Enum
    @brief Radio Tx control option list

    This is used with FTM_1X_RADIO API to select different tx calibration options.

    */
    public enum FTM_CDMA2000_NS_Set_Rev_Power_Type_Enum : byte
    {
        /// <summary>
        /// Each option is a single byte. The value picks how the power limit is read: as a
        /// setpoint, as a step up or down, or as an enable or disable of reverse power control.
        /// </summary>
        FTM_1X_TX_POWER_TYPE_AGC_SETPOINT = 0,          /*!< Set Limit using TxAGC setpoint value*/
        FTM_1X_TX_POWER_TYPE_RPC_ENABLE = 1,            /*!< Enables Reverse Power Control*/
        FTM_1X_TX_POWER_TYPE_RPC_DISABLE = 2,           /*!< Disables Reverse Power Control*/
        FTM_1X_TX_POWER_TYPE_POWER_UP = 3,              /*!< Set Limit using incremental up value*/
        FTM_1X_TX_POWER_TYPE_POWER_DOWN = 4,            /*!< Set Limit using incremental down value*/
    };

    /// <summary>
    /// Only the first state has an explicit value, so the rest count on from it, 0 to 11 in listed
    /// order up to PowerUp. Inserting or reordering a state shifts every number after it, and then
    /// values read from the device map to the wrong names.
    /// </summary>
    public enum FTM_CDMA2000_SearcherStates_Enum : byte
    {
        FTM_CDMA2000_Searcher_RawInit = 0,              /* Forced init state from acquisition substate */
        FTM_CDMA2000_Searcher_DeepSleep,                /* Boot-up state after BIO suspend */
        FTM_CDMA2000_Searcher_InitStateCDMA,            /* Boot-up state */
        FTM_CDMA2000_Searcher_PilotAcq,                 /* Pilot acquisition */
        FTM_CDMA2000_Searcher_RecSync,                  /* Receiving sync message */
        FTM_CDMA2000_Searcher_SyncToPage,               /* Switching from sync to page */
        FTM_CDMA2000_Searcher_Paging,                   /* Paging state */
        FTM_CDMA2000_Searcher_SlottedSleep,             /* Sleep state */
        FTM_CDMA2000_Searcher_Traffic,                  /* Traffic state */
        FTM_CDMA2000_Searcher_RetToSync,                /* Return to sync state */
        FTM_CDMA2000_Searcher_PCG,                      /* PCG state */
        FTM_CDMA2000_Searcher_PowerUp                   /* Power Up state*/
    };

    /* CDMA2000 calibration related diag */
    public enum FTM_CDMA_CAL_V2_Cmd_Id_Enum : ushort
    {
        _FTM_CDMA_CAL_V2_COMMIT_NV                   = 0,
        _FTM_CDMA_CAL_V2_CAL_DVGA                    = 1,
        _FTM_CDMA_CAL_V2_CAL_LNA                     = 2,
        _FTM_CDMA_CAL_V2_CAL_IM2                     = 3,
        _FTM_CDMA_CAL_V2_INTELLICEIVER               = 4,
        _FTM_CDMA_CAL_V2_INTELLICEIVER_RC_TUNE       = 5,
    };
}

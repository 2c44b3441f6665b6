/*
 * Field positions in an order record, numbered implicitly from 0 to 26 in declared order.
 */
namespace testapplication
{
    public enum GfsPipelineFields
    {
            ORDER_NUMBER, //0
            SUB_ORDER_NUMBER,
            CARRIER,
            BOARD_KIT,
            XCVR,
            POWER_KEY_COLOR,
            VOLUME_KEY_COLOR,
            FRONT_HOUSING_COLOR,
            REAR_HOUSING_COLOR,
            CAMERA_BEZEL_COLOR, //9
            /// <summary>
            /// The values are implicit, so inserting or reordering a member shifts every later
            /// index.
            /// </summary>
            MEMORY_SIZE,
            PERSONALIZED_MESSAGE,
            DIGITAL_PRINT_IMAGE_FILE,
            AFX_MD5,
            SWVERSION,
            IMEI,
            TRACK_ID,
            SIM_ICCID,
            PERSONALIZED_ORDER,
            DEVELOPER_EDITION, //19
            /// <summary>
            /// FEATURE_PN_1 through FEATURE_PN_7 take the values 20 to 26.
            /// </summary>
            FEATURE_PN_1,
            FEATURE_PN_2,
            FEATURE_PN_3,
            FEATURE_PN_4,
            FEATURE_PN_5,
            FEATURE_PN_6,
            FEATURE_PN_7 //26
    }
}

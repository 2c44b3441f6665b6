/*
 * Device options numbered 0 to 12 in declared order. Names are shared with GfsPipelineFields but
 * numbers are not: POWER_KEY_COLOR is 0 here and 5 there, so convert between the two by name.
 */
namespace testapplication
{
    public enum DeviceFeature
    {
            POWER_KEY_COLOR,
            VOLUME_KEY_COLOR,
            FRONT_HOUSING_COLOR,
            REAR_HOUSING_COLOR,
            CAMERA_BEZEL_COLOR,
            FEATURE_PN_1,
            FEATURE_PN_2,
            FEATURE_PN_3,
            FEATURE_PN_4,
            FEATURE_PN_5,
            FEATURE_PN_6,
            FEATURE_PN_7,
            PERSONAL_MESSAGE_LABEL
    }
}

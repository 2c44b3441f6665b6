using System.Linq;

namespace testapplication
{
    /// <summary>
    /// This is a non-fatal subtest for who to test wireless charge.
    /// 
    /// It gives 
    /// you flexibility so users can enable or disable Qi at whatever time
    /// throughout the product cycle through the Station command line editor
    /// without having to insert the NoOp commands to enable Qi.
    /// 
    /// It is its own enum due to the fact it's being used from two places - the
    /// DigitalRfLoopback test and from the wireless charger regression test. 
    ///
    /// Wireless charge beeps
    /// Non-Fatal Subtests
    ///     Only switch to batt, enable wc, and measure without qi
    ///     Only disable qi
    ///     Only enable qi
    ///     Only measure with qi
    ///     Only test GPIO
    ///     Perform all tests
    /// </summary>
    public enum WirelessChargerUsingQiSubtest
    {
        /// <summary>
        /// This subtest will run the part of the 
        /// test that measures wireless charger values
        /// without qi enabled.
        /// 
        /// This is typically done before a qi enable.
        /// </summary>
        ONLY_SWITCH_TO_BATT_ENABLE_WC_AND_MEASURE_WITHOUT_QI,
        /// <summary>
        /// This subtest enables qi
        /// </summary>
        ONLY_ENABLE_QI,
        /// <summary>
        /// This subtest does not disable qi,
        /// it just measures values to make sure qi
        /// is behaving properly.
        /// </summary>
        ONLY_MEASURE_WITH_QI,
        /// <summary>
        /// Values follow declaration order: switch/measure without qi = 0, enable = 1, measure with
        /// qi = 2, GPIO = 3, disable = 4, all = 5. This differs from the order of the list above.
        /// </summary>
        ONLY_TEST_GPIO,
        /// <summary>
        /// This subtest disables qi
        /// </summary>
        ONLY_DISABLE_QI,
        /// <summary>
        /// This subtest does what the wireless charger regression test does:
        /// 
        /// 1. Turns off QI
        /// 2. Takes measurements
        /// 3. Turns on QI
        /// 4. Takes measurements
        /// 5. Turns off QI
        /// 
        /// 
        /// Throughout steps 1-5, DC Current is measured using the capture DVM.
        /// On some products, GPIO reads are taken and compared against the defined 
        /// values in the tec file at the following steps:
        /// 
        ///  3. Reads GPIO2 and GPIO4 to verify they are high and low respectively
        /// 
        /// </summary>
        PERFORM_ALL_TESTS

    }
}

/*
 * Data value encodings: 8, 16 and 32-bit integers, ASCII or hex strings, sign formats, and numbers
 * held as text.
 */
namespace testapplication
{
    public enum GeneralDataType
    {
        _int8,
        _uint8,
        _int16,
        _uint16,
        _int32,
        _uint32,
        _ascii_string,
        _hex_string,
        _int32_sign_magnitude,
        _int32_twos_complement,
        _float_DWFN_16_7_t,
        _int32_in_ascii_string,
        _float_in_ascii_string,
        _int32_in_hex_string
    }
}

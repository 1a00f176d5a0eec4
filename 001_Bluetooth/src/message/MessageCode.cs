namespace Bluetooth.message
{
    /// <summary>
    /// Code of a message on the wire (one byte of the header). A request and its answer sit side by
    /// side: a read's answer is its request's code plus one; writes answer OK or, for properties,
    /// PROPERTIES_ANS.
    /// </summary>
    internal enum MessageCode : byte
    {
        OK = 0x01,
        KO = 0x02,
        DATA = 0x03,

        READ_INFO_REQ = 0x10,
        READ_INFO_ANS = 0x11,
        READ_ALARMS_REQ = 0x12,
        READ_ALARMS_ANS = 0x13,
        READ_SLAVES_REQ = 0x14,
        READ_SLAVES_ANS = 0x15,
        READ_DIAGNOSTICS_REQ = 0x16,
        READ_DIAGNOSTICS_ANS = 0x17,

        READ_PROPERTIES_REQ = 0x20,
        PROPERTIES_ANS = 0x21,
        WRITE_PROPERTIES_REQ = 0x22,

        READ_MODES_REQ = 0x30,
        READ_MODES_ANS = 0x31,
        WRITE_MODES_REQ = 0x32,

        READ_WIFI_SETUP_REQ = 0x40,
        READ_WIFI_SETUP_ASN = 0x41,
        WRITE_WIFI_SETUP_REQ = 0x42,

        READ_NETWORK_INFO_REQ = 0x50,
        READ_NETWORK_INFO_ANS = 0x51,
        DO_NETWORK_SCAN_REQ = 0x52,
        DO_NETWORK_SCAN_ANS = 0x53,

        DO_DOWNLOAD_REQ = 0x60,
        DO_DOWNLOAD_ANS = 0x61,
        DO_UPLOAD_REQ = 0x62,
        DO_UPLOAD_ANS = 0x63
    }
}

/*
 * Physical crossbar connector kinds. Video inputs take 1 to 15 and audio inputs start at 0x1000
 * (4096), so any value of 0x1000 or more is an audio connector.
 */
namespace testapplication
{
    public enum CrossbarVideoInput
    {
        PhysConn_Video_Tuner = 1,
        PhysConn_Video_Composite = 2,
        PhysConn_Video_SVideo = 3,
        PhysConn_Video_RGB = 4,
        PhysConn_Video_YRYBY = 5,
        PhysConn_Video_SerialDigital = 6,
        PhysConn_Video_ParallelDigital = 7,
        PhysConn_Video_SCSI = 8,
        PhysConn_Video_AUX = 9,
        PhysConn_Video_1394 = 10,
        PhysConn_Video_USB = 11,
        PhysConn_Video_VideoDecoder = 12,
        PhysConn_Video_VideoEncoder = 13,
        PhysConn_Video_SCART = 14,
        PhysConn_Video_Black = 15,
        /// <summary>
        /// Audio numbering restarts here at 0x1000 and runs without gaps to 0x1009, ten entries in
        /// all.
        /// </summary>
        PhysConn_Audio_Tuner = 0x1000,
        PhysConn_Audio_Line = 0x1001,
        PhysConn_Audio_Mic = 0x1002,
        PhysConn_Audio_AESDigital = 0x1003,
        PhysConn_Audio_SPDIFDigital = 0x1004,
        PhysConn_Audio_SCSI = 0x1005,
        PhysConn_Audio_AUX = 0x1006,
        PhysConn_Audio_1394 = 0x1007,
        PhysConn_Audio_USB = 0x1008,
        PhysConn_Audio_AudioDecoder = 0x1009
    }
}

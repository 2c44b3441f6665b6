namespace QualcommCommands
{
    using Pritatro.DraleBex.Conversions;
    using PnPDeviceManagement;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;

    /// <summary>
    /// Base for EFS subsystem commands; each request carries a 16-bit sequence number that the
    /// response must echo.
    /// </summary>
    public class Efs : SubsystemDispatchCommand
    {
        #region Properties

        protected ushort SequenceNumber { get; set; }

        #endregion Properties

        #region Constructors

        public Efs()
            : base()
        {
            this.SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_EFS;
        }

        #endregion Constructors

        #region Methods

        public override Int32 Execute()
        {
            int returnValue = base.Execute();

            // The counter wraps to 1 instead of 0 after UInt16.MaxValue, so once it has wrapped 0
            // is never sent again.
            if (this.SequenceNumber == UInt16.MaxValue)
            {
                this.SequenceNumber = 1;

                return (returnValue);
            }

            // The increment happens after the exchange so the response is checked against the
            // number that was sent.
            ++this.SequenceNumber;

            return (returnValue);
        }

        public override Int32 Execute(Int32 portNumber1, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType1, Int32 writetimeout, Int32 readtimeout)
        {
            int returnValue = base.Execute(portNumber1, interfaceType1, writetimeout, readtimeout);

            if (this.SequenceNumber == UInt16.MaxValue)
            {
                this.SequenceNumber = 1;

                return (returnValue);
            }

            ++this.SequenceNumber;

            return (returnValue);
        }

        public override Int32 Build()
        {
            // Add the sequence number
            this.SendDataBytes.Add(this.SequenceNumber);

            return (int) Constants.CommandCodeParameters.QC_STATUS_SUCCESS;
        }

        protected override void ParseResponseData()
        {
            UInt16 currentSequenceNumber = this.SequenceNumber;
            // The echoed value at byte 4 overwrites the counter before the comparison, so a
            // mismatched value stays in the counter and is then incremented for the next request.
            this.SequenceNumber = this.ReceivedDataBytes.ToUInt16(4);

            // Verify we got the correct response
            if (this.SequenceNumber != currentSequenceNumber)
            {
                throw new testcommandsharp.TestCommandException(testcommandsharp.TestCommandErrorCode.EfsSyncGetStatusResponseError, this, "EFS Poll for Sync status command returned a non-matching sequence number", TraceEventType.Information);
            }
        }
        #endregion Methods
    }


    public class EfsSyncNoWait : Efs
    {
        #region Properties

        public string Path { get; set; }

        public uint ErrorNo { get; private set; }

        public uint SyncToken { get; private set; }

        #endregion Properties
        #region Constructors

        public EfsSyncNoWait()
            : base()
        {
            this.SubsystemCommandCode = (byte)Constants.EfsSubsystemCommands.EFS_SYNC_NO_WAIT;
            this.Path = "/";
        }
        #endregion Constructors
        #region Methods

        public override Int32 Build()
        {
            base.Build();

            // Add the null terminated path
            byte[] pathArray = Conversion.HexStringToByteArray(Conversion.AsciiStringToHexString(this.Path));
            this.SendDataBytes.AddRange(pathArray);
            this.SendDataBytes.Add(0x00);

            return (int)Constants.CommandCodeParameters.QC_STATUS_SUCCESS;
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            // The token returned here is what EfsSyncGetStatus needs in its SyncToken to poll this
            // sync.
            this.SyncToken = this.ReceivedDataBytes.ToUInt32(6);

            this.ErrorNo = ReceivedDataBytes.ToUInt16(10);
            // Error 306 is accepted here along with 0, as a non-failing result.
            if ((ErrorNo != 0) && (ErrorNo != 306))
                throw new testcommandsharp.TestCommandException(testcommandsharp.TestCommandErrorCode.EfsSyncNoWaitResponseError, this, "EfsSyncNoWait response failed with error code " + ErrorNo.ToString(), TraceEventType.Error);
        }
        #endregion Methods
    }

    public class EfsSyncGetStatus : Efs
    {
        #region Properties

        public uint SyncToken { get; set; }

        public string Path { get; set; }

        public byte SyncStatus { get; private set; }

        public uint ErrorNo { get; private set; }

        #endregion Properties
        #region Constructors

        public EfsSyncGetStatus()
            : base()
        {
            this.SubsystemCommandCode = (byte)Constants.EfsSubsystemCommands.EFS_SYNC_GET_STATUS;
            this.Path = "/";
        }
        #endregion Constructors
        #region Methods

        public override Int32 Build()
        {
            base.Build();

            // Add the null terminated path
            byte[] pathArray = Conversion.HexStringToByteArray(Conversion.AsciiStringToHexString(this.Path));
            // The token is written before the path, so the order of these three steps is fixed.
            this.SendDataBytes.Add(this.SyncToken);
            this.SendDataBytes.AddRange(pathArray);
            this.SendDataBytes.Add(0x00);

            return (int)Constants.CommandCodeParameters.QC_STATUS_SUCCESS;
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();
            
            this.SyncStatus = this.ReceivedDataBytes[6];

            this.ErrorNo = this.ReceivedDataBytes.ToUInt32(7);
            if ((ErrorNo != 0) && (ErrorNo != 306))
                throw new testcommandsharp.TestCommandException(testcommandsharp.TestCommandErrorCode.EfsSyncGetStatusResponseError, this, "EfsSyncGetStatus response failed with error code " + ErrorNo.ToString(), TraceEventType.Error);
        }

        public byte PollForSyncStatus(int timeout)
        {

            Stopwatch pollingTime = new Stopwatch();
            pollingTime.Start();
            // Polls every 250 ms until the status is DONE_OK or the timeout in milliseconds runs
            // out; the sequence number goes up only on the first pass through the loop, because
            // this calls Efs.Execute through base.
            while (this.SyncStatus != (int)Constants.EfsSyncStatus.DONE_OK && (pollingTime.ElapsedMilliseconds < timeout))
            {
                Thread.Sleep(250);
                base.Execute();
            }

            // Throws when the status is still not DONE_OK after the timeout, so the returned value
            // is always DONE_OK.
            if (this.SyncStatus != (int)Constants.EfsSyncStatus.DONE_OK)
                throw new testcommandsharp.TestCommandException(testcommandsharp.TestCommandErrorCode.EfsSyncDidNotComplete, this, "EfsSync failed to complete within timeout ", TraceEventType.Error);

            return this.SyncStatus;
        }

        public byte PollForSyncStatus(Int32 portNumber1, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType1, Int32 writetimeout, Int32 readtimeout, Int32 polltimeout)
        {
            Stopwatch pollingTime = new Stopwatch();
            pollingTime.Start();
            while (this.SyncStatus != (int)Constants.EfsSyncStatus.DONE_OK && (pollingTime.ElapsedMilliseconds < polltimeout))
            {
                Thread.Sleep(250);
                base.Execute(portNumber1, interfaceType1, writetimeout, readtimeout);
            }

            if (this.SyncStatus != (int)Constants.EfsSyncStatus.DONE_OK)
                throw new testcommandsharp.TestCommandException(testcommandsharp.TestCommandErrorCode.EfsSyncDidNotComplete, this, "EfsSync failed to complete within timeout ", TraceEventType.Error);

            return this.SyncStatus;
        }
        #endregion Methods
    }

    public class Efs2DiagHello : Efs
    {
        #region Properties
        public uint TARG_PKT_WINDOW { get; set; }

        public uint TARG_BYTE_WINDOW { get; set; }

        public uint HOST_PKT_WINDOW { get; set; }

        public uint HOST_BYTE_WINDOW { get; set; }

        public uint ITER_PKT_WINDOW { get; set; }

        public uint ITER_BYTE_WINDOW { get; set; }

        public uint VERSION { get; set; }

        public uint MIN_VERSION { get; set; }

        public uint MAX_VERSION { get; set; }

        public uint FEATURE_BITS { get; set; }
        #endregion
        #region Constructors
        public Efs2DiagHello()
            : base()
        {
            this.SubsystemCommandCode = 0;

            /*****************************
             * Indicates the number of packets guaranteed to be able to be received by DIAG (min is 30)
             * If this provides a value the DIAG can receive, 
             * the DIAG will send this amount back in its response, otherwise it 
             * sends back its featured value
             *****************************/
            TARG_PKT_WINDOW = 0;

            /*****************************
             * Indicates the number of bytes guaranteed to be able to be received by DIAG (min is 2048)
             * If this provides a value the DIAG can receive, 
             * the DIAG will send this amount back in its response, otherwise it 
             * sends back its featured value
             *****************************/
            TARG_BYTE_WINDOW = 0;

            /*****************************
             * The max number of outstanding packets supported by the host application
             * This will always be replied to by DIAG 
             *****************************/
            HOST_PKT_WINDOW = 0;

            /*****************************
             * The max number of outstanding bytes supported by the host application
             * This will always be replied to by DIAG
             *****************************/
            HOST_BYTE_WINDOW = 0;


            /*****************************
             * The number that the DIAG shall use for the iterations in the command filter
             * algorithm. For diag test, set value to 1.
             *****************************/
            ITER_PKT_WINDOW = 0;

            /*****************************
             * The byte value that the DIAG shall use for the iterations in the command filter
             * algorithm
             *****************************/
            ITER_BYTE_WINDOW = 0;

            /*****************************
             * For host to DIAG: DIAG Rev # that host would like to use
             * For DIAG to host: DIAG Rev # that the DIAG will oblige by using
             *****************************/
            VERSION = 0;

            /*****************************
             * For host to DIAG: Minimum DIAG Rev # that the host could use
             * For DIAG to host: Minimum DIAG Rev # that the DIAG has to match
             * the PC host request (0 Min value is OEM programmable)
             *****************************/
            MIN_VERSION = 0;

            /*****************************
             * For DIAG to host only: Maximum DIAG Rev # that the DIAG could use
             *****************************/
            MAX_VERSION = 0;

            /*****************************
             * Defines what the host intends to use (Granted, the DIAG can always ignore features
             * as they are not necessary for the DIAG revision that the host and DIAG agree on.
             *
             * For DIAG to host, this field shall convey the features that the DIAG has elected
             * to enable.  Refer to flag values below.
             *****************************/
            FEATURE_BITS = 0;
        }
        #endregion Constructors
        #region Methods
        public override Int32 Build()
        {
            SendDataBytes.Add(TARG_PKT_WINDOW);
            SendDataBytes.Add(TARG_BYTE_WINDOW);
            SendDataBytes.Add(HOST_PKT_WINDOW);
            SendDataBytes.Add(HOST_BYTE_WINDOW);
            SendDataBytes.Add(ITER_PKT_WINDOW);
            SendDataBytes.Add(ITER_BYTE_WINDOW);
            SendDataBytes.Add(VERSION);
            SendDataBytes.Add(MIN_VERSION);
            SendDataBytes.Add(MAX_VERSION);
            SendDataBytes.Add(FEATURE_BITS);

            return (int)Constants.CommandCodeParameters.QC_STATUS_SUCCESS;
        }

        protected override void ParseResponseData()
        {
        }
        #endregion Methods
    }

    public class Efs2DiagOpen : Efs
    {
        #region Constructors
        public Efs2DiagOpen()
            : base()
        {
            this.SubsystemCommandCode = 2;
            this.Oflag = OFLAG.O_RDONLY;
            this.Mode = 0;
        }
        #endregion Constructors
        #region Enums
        public enum OFLAG : int
        {
            O_RDONLY = 0,
            O_WRONLY = 1,
            O_RDWR = 2,
            O_CREAT = 4,
            O_TRUNC = 8
        }

        public enum MODE : int
        {
            S_IREAD = 1,
            S_IWRITE = 2,
            S_IEXEC = 4
        }
        #endregion Enums
        #region Propperties
        public OFLAG Oflag { get; set; }
         
        public MODE Mode { get; set; }

        public List<byte> Path { get; set; }

        public UInt32 FD { get; set; }

        public UInt32 ERRNO { get; set; }
        #endregion Propperties
        #region Methods
        public override Int32 Build()
        {
            // Open flags are sent as 32-bit values; Path must be set by the caller, including any
            // terminator, or ToArray throws on null.
            SendDataBytes.Add(Convert.ToUInt32(Oflag));
            SendDataBytes.Add(Convert.ToUInt32(Mode));
            SendDataBytes.AddRange(Path.ToArray());

            return (int)Constants.CommandCodeParameters.QC_STATUS_SUCCESS;
        }

        protected override void ParseResponseData()
        {
            // The response carries the file descriptor at byte 4 and the errno at byte 8; errno is
            // not checked here.
            FD = ReceivedDataBytes.ToUInt32(4);
            ERRNO = ReceivedDataBytes.ToUInt32(8);
        }
        #endregion Methods
    }

    public class Efs2DiagRead : Efs
    {
        #region Constructors
        public Efs2DiagRead()
            : base()
        {
            this.SubsystemCommandCode = 4;
        }
        #endregion Constructors
        #region Propperties
        public UInt32 FD { get; set; }
         
        public UInt32 NBYTE { get; set; }

        public UInt32 OFFSET { get; set; }
         
        public UInt32 BYTES_READ { get; set; }
         
        public UInt32 ERRNO { get; set; }

        public List<byte> DATA { get; set; }
        #endregion Propperties
        #region Methods
        public override Int32 Build()
        {
            SendDataBytes.Add(FD);
            SendDataBytes.Add(NBYTE);
            SendDataBytes.Add(OFFSET);

            return (int)Constants.CommandCodeParameters.QC_STATUS_SUCCESS;
        }

        protected override void ParseResponseData()
        {
            // Data starts at byte 20; the check requires 22 or more bytes, so a response of 21
            // bytes also fails even though the message says 20.
            if (ReceivedDataBytes.Count > 21)
            {

                FD = ReceivedDataBytes.ToUInt32(4);
                OFFSET = ReceivedDataBytes.ToUInt32(8);
                BYTES_READ = ReceivedDataBytes.ToUInt32(12);

                // BYTES_READ is unsigned, so this rejects only zero; a zero-byte read counts as an
                // error even at end of file.
                if (BYTES_READ <= 0)
                    throw new testcommandsharp.TestCommandException(testcommandsharp.TestCommandErrorCode.EfsReadBYTES_READIsEqualToZero, this, "Efs2DiagRead BYTES_READ Equals 0 ", TraceEventType.Error);

                ERRNO = ReceivedDataBytes.ToUInt32(16);
                // GetRange throws if BYTES_READ is larger than the bytes actually received after
                // offset 20.
                DATA = ReceivedDataBytes.GetRange(20, (int)BYTES_READ);
            }
            else throw new testcommandsharp.TestCommandException(testcommandsharp.TestCommandErrorCode.EfsReadDidNotReceiveAtLeast20Bytes, this, "Efs2DiagRead failed to get at least 20 bytes back ", TraceEventType.Error);
        }
        #endregion Methods
    }

    public class Efs2DiagClose : Efs
    {
        #region Constructors
        public Efs2DiagClose()
            : base()
        {
            this.SubsystemCommandCode = 3;
        }
        #endregion Constructors
        #region Propperties
        public UInt32 FD { get; set; }
         
        public UInt32 ERRNO { get; set; }
        #endregion Propperties
        #region Methods
        public override Int32 Build()
        {
            SendDataBytes.Add(Convert.ToUInt32(FD));

            return (int)Constants.CommandCodeParameters.QC_STATUS_SUCCESS;
        }

        protected override void ParseResponseData()
        {
            ERRNO = ReceivedDataBytes.ToUInt32(4);
        }
        #endregion Methods
    }

    public class Efs2DiagUnlink : Efs
    {
        #region Constructors
        public Efs2DiagUnlink()
            : base()
        {
            this.SubsystemCommandCode = 8;
        }
        #endregion Constructors
        #region Propperties
        public List<byte> Path { get; set; }
         
        public UInt32 ERRNO { get; set; }
        #endregion Propperties
        #region Methods
        public override Int32 Build()
        {
            // The path bytes are sent exactly as given; Path must not be null.
            this.SendDataBytes.AddRange(Path.ToArray());

            return (int)Constants.CommandCodeParameters.QC_STATUS_SUCCESS;
        }

        protected override void ParseResponseData()
        {
            ERRNO = ReceivedDataBytes.ToUInt32(4);
        }
        #endregion Methods
    }
}

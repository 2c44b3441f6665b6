/*
 * Carries one device process as event data: its index, serial number, device id and status, plus
 * error text and start and end time strings. Only ErrorMessage, Status and End can change after
 * construction, so a handler can update progress on the same object.
 */
#region

using System;
using IMoto;

#endregion

namespace PelvoMex {
    public class MMRequestProcess : EventArgs {
        public MMRequestProcess(int index, string serialNumber, ProcessStatus status, int deviceId) {
            // ErrorMessage starts empty rather than null, so readers can compare or append to it
            // without a null check.
            this.ErrorMessage = string.Empty;
            this.Index = index;
            this.SerialNumber = serialNumber;
            // Start is the construction time as local-time text in current culture format. End
            // stays empty until set.
            this.Start = DateTime.Now.ToString();
            this.Status = status;
            this.End = string.Empty;
            this.DeviceId = deviceId;
        }

        public string ErrorMessage { get; set; }
        public int Index { get; private set; }
        public string SerialNumber { get; private set; }
        public string Start { get; private set; }
        public ProcessStatus Status { get; set; }
        public string End { get; set; }
        public int DeviceId { get; private set; }
    }
}

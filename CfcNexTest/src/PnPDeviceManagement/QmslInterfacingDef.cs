using System;

namespace PnPDeviceManagement
{
    /// <summary>
    /// Delegate used to send notification to the API consumer when a device is connected or disconnected.
    /// Applicable if the device is connected/disconnected after the initial device discovery.
    /// Refer to PnpDeviceManager::StartContinuousMonitoringOfWindowsDBCC to start monitoring.
    /// </summary>
    /// <param name="connectionStatus">
    /// 1 if device is connected, -1 if it has been disconnected 
    /// </param>
    /// <param name="deviceInfo">
    /// Device Instance Path (i.e. (USB\\VID_22B8&PID_1234\\A12B3C456D) 
    /// if connected or  Device Interface Path (i.e. (\\\\?\\usb#vid_22b8&pid_1234#a12b3c456d#{a5dcbf10-6530-11d2-901f-00c04fb951zz})
    /// if disconnected. Overloaded with applicable port configuration if the device is a comm port connection 
    /// (i.e. Net-COMM-1 if device is connected via tcp socket, Ser-COMM if connected via serial port)
    /// </param>
    public delegate void DeviceConnectionUpdateDelegateDef(int connectionStatus, String deviceInfo);
    /// <summary>
    /// Holds one plug-and-play event: its raw event type and the device name it reports.
    /// </summary>
    internal struct PnPEventHandlerStruct
    {
        public Int32 eventType;
        public String pnpDbccName;
    }
}

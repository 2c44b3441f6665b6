/*
 * Two callbacks that hand over unmanaged buffers as IntPtr, with separate length and type
 * arguments.
 */
using System;

namespace SamsungIOApi
{
    public interface IONotification
    {
        void ResponseCB(IntPtr pCmd, int CmdLen, IntPtr pResp, int length);
        void LogCB(int LogType, int portNum, int length, IntPtr plogInfo);
    }
}

using System.IO;
using System.Threading;
using System.Management;


namespace PelvoMex
{
   /// <summary>
   /// Pairs a file stream with the event that marks its write as done.
   /// </summary>
   struct AsyncStreamInfo
   {
      public FileStream AsyncFileStream { get; private set; }
      public ManualResetEvent WriteDoneEvent { get; private set; }

      public AsyncStreamInfo(FileStream asyncFileStream, ManualResetEvent writeDoneEvent) : this()
      {
         AsyncFileStream = asyncFileStream;
         WriteDoneEvent = writeDoneEvent;
      }
   }
}

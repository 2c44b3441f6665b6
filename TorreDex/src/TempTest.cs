/*
 * Test hook that constructs a SerialNumberStorex over the SerialNumbers folder in common storage,
 * which triggers the one-time load and its logging.
 */
using System.IO;

using Moto;

namespace TorreDex
{
    public class TempTest : IMoto.ITempTest
    {
        private string TAG { get { return GetType().FullName; } }

        public static void Test()
        {
            _ = new SerialNumberStorex(Moto.File.PathJoin(Moto.File.CommonStorageDir, "SerialNumbers"));
        }

        public object Testing(object args)
        {
            TempTest.Test();

            return null;
        }
    }
}

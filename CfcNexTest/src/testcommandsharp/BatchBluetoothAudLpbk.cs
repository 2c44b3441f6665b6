
/*
 * Keeps the middle of the raw Response.Data text: the last 8 characters are cut off, then the
 * first 10 of what is left.
 */
namespace testcommandsharp
{
    public class BatchBluetoothAudLpbk : Batch
    {
        [TestCommandOutput]
        public string BluetoothAudLpbkResp { get; private set; }

        protected override void ParseUnsolicitedResponseData()
        {
            
            BluetoothAudLpbkResp = Response.Data.Substring(0, Response.Data.Length-8); //77 02 06 06 060607000000040313 120F 1100 04
            // Example: 40 characters of Data leave 32 after the first cut, then 22.
            BluetoothAudLpbkResp = BluetoothAudLpbkResp.Substring(10, BluetoothAudLpbkResp.Length - 10);
        }
    }
}

/*
 * Requests the RF card ID with an empty payload. Build clears SendDataBytes so that bytes left
 * from an earlier Build are not sent again, then returns 0.
 */
namespace QualcommCommands
{
    public class GetRfCardID : RfCommand
    {
        #region properties
        public int Size {  get; set; }
        public int PrimaryCardID { get; set; }
        public int DiversityCardID { get; set; }
        public int DedicatedDiversityCardIDCount { get; set; }
        #endregion 


        public GetRfCardID()
        {
            this.RfSubCommand = FTM_Command_ID_Type._FTM_GET_RFCARD_ID;
        }

        public override int Build()
        {
            this.SendDataBytes.Clear();
            return 0;
        }
    }
}

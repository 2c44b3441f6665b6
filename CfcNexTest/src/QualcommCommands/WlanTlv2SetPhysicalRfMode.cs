/*
 * Sends a command that selects the physical RF mode. Build clears the queue, adds RfMode as the
 * only parameter and calls the base Build. A basic response is expected.
 */
using Pritatro.NexTestEquipment.TestSet;
using testcommandsharp;
namespace QualcommCommands
{
	public class WlanTlv2SetPhysicalRfMode : WlanTlv2
	{
		/// <summary>
		/// Implicit values run from 0 (PhyAOnly) through 3 (PhyBOnly), sent as one byte.
		/// </summary>
		public enum RfModeType : byte
		{
			PhyAOnly = 0,
			DBS,
			SBS,
			PhyBOnly
		}

		[TestCommandInput(Position = 0)]
		public WlanTlv2SetPhysicalRfMode.RfModeType RfMode { get; set; }

        public WlanTlv2SetPhysicalRfMode()
		{
			this.SendCommandCode = Tlv2CommandCode.CMD_SETPHYRFMODE;
			this.SendCommandSignature = 197621630;
			this.ResponseCommandCode = Tlv2CommandCode.CMD_BASICRSP;
		}

		public override int Build()
		{
			SendParameters.Clear();
			AddParameter(Tlv2Parameter.CodeType.PARM_PHYRFMODE, RfMode);
			base.Build();
			return 0;
		}
	}
}

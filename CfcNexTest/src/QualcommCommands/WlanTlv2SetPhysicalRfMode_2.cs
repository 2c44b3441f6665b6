/*
 * Sends the same set-RF-mode command as the one-parameter builder, with the same code, signature
 * and basic response, and also names the target PHY. Build clears the queue, adds PARM_PHYID and
 * then PARM_PHYRFMODE, and calls the base Build.
 */
using Pritatro.NexTestEquipment.TestSet;
using testcommandsharp;
namespace QualcommCommands
{
	public class WlanTlv2SetPhysicalRfMode_2 : WlanTlv2
	{
		/// <summary>
		/// PhyA is 0 and PhyB is 1, sent as a byte.
		/// </summary>
		public enum ParmPhyID : byte
		{
			PhyA = 0,
			PhyB
		}

		/// <summary>
		/// Implicit values are 0 to 3, with DBS = 1 and SBS = 2.
		/// </summary>
		public enum RfModeType_2 : byte
		{
			PhyAOnly = 0,
			DBS,
			SBS,
			PhyBOnly
		}

		[TestCommandInput(Position = 0)]
		public WlanTlv2SetPhysicalRfMode_2.RfModeType_2 RfMode { get; set; }

		[TestCommandInput(Position = 0)]
		public WlanTlv2SetPhysicalRfMode_2.ParmPhyID PhyID { get; set; }

		public WlanTlv2SetPhysicalRfMode_2()
		{
			this.SendCommandCode = Tlv2CommandCode.CMD_SETPHYRFMODE;
			this.SendCommandSignature = 197621630;
			this.ResponseCommandCode = Tlv2CommandCode.CMD_BASICRSP;
		}

		public override int Build()
		{
			SendParameters.Clear();
			AddParameter(Tlv2Parameter.CodeType.PARM_PHYID, PhyID);
			AddParameter(Tlv2Parameter.CodeType.PARM_PHYRFMODE, RfMode);
			base.Build();
			return 0;
		}
	}
}

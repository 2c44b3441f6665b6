/*
 * Targets the PowerSupply_Agilent663xx type while inheriting every forwarding member, since this
 * constructor runs after the base one and overwrites its target name.
 */
namespace TorneTo
{
    using IMoto;

    public class PowerSupply_AgilentWrapper : PowerSupplyWrapper, IPowerSupply_Agilent
    {
        private string TAG => this.GetType().FullName;

        public PowerSupply_AgilentWrapper()
        {
            this.DefaultAssemblyName = "motoequipment";
            this.WrappedTypeName = "PowerSupply_Agilent663xx";
            this.IsStatic = true;
        }
    }
}

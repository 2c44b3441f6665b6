/*
 * Reuses all of PowerSupplyWrapper's forwarding and points it at PowerSupply_Keithley; the base
 * constructor runs first, then these assignments replace its settings.
 */
namespace TorneTo
{
    using IMoto;

    public class PowerSupply_KeithleyWrapper : PowerSupplyWrapper, IPowerSupply_Keithley
    {
        private string TAG => this.GetType().FullName;

        public PowerSupply_KeithleyWrapper()
        {
            this.DefaultAssemblyName = "motoequipment";
            this.WrappedTypeName = "PowerSupply_Keithley";
            this.IsStatic = true;
        }
    }
}

using System;
using EllaNo;

namespace NexTestEquipmentProxy
{
    /// <summary>
    /// NexTestEquipmentBank is an equipment lookup that provides no equipment.
    /// </summary>
    public static class NexTestEquipmentBank
    {
        #region static
        /// <summary>
        /// Gets the equipment with the specified name.
        /// </summary>
        /// <param name="sName">The equipment name.</param>
        /// <returns>Always null.</returns>
        public static Object GetEquipment(string sName)
        {
            // Returns null for every name, so callers must handle a null result.
            return null;
        } // end of NexTestGetEquipment
        #endregion
    } // end of public static class NexTestEquipmentBank
} // end of namespace NexTestEquipmentProxy

using System;
using System.Collections.Generic;
using Pritatro.NexTestEquipment;

namespace NexTestEquipmentProxy
{
    /// <summary>
    /// Structure which is sent from Nexus 2010 3rd. Party TestEquipment to the Proxy
    /// </summary>
    public struct GENDEVPROXY
    {
        /// <summary>
        /// Each field is carried as a string; the instrument driver does any parsing of these
        /// values itself.
        /// </summary>
        public String name;
        public String systemName;
        public String dllName;
        public String dllScreenName;
        public String assemblyName;
        public String typeName;
        /// <summary>
        /// The list can be null in a default-constructed struct, so readers check it before
        /// iterating.
        /// </summary>
        public List<PARAMETERSPROXY> list;
    };

    /// <summary>
    /// Structure which is sent from the Proxy to Nexus 2010 3rd. Party TestEquipment
    /// </summary>
    public struct PARAMETERSPROXY
    {
        public String token;
        public String value;
        public String description;
    };

    /// <summary>
    /// Current status of the 3rd party gendevs
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// Values are explicit because the status is returned across the proxy boundary;
        /// renumbering would change what callers see.
        /// </summary>
        Constructed = 0,
        Initialized = 1,
        OffLine = 2,
        OnLine = 3,
        NotDefined = 4
    };

    /// <summary>
    /// A piece of equipment (or its controller) handed to the proxy by the test executive.
    /// </summary>
    public interface IEquipment
    {
    }

    /// <summary>
    /// Represents the methods that handle less than overloaded PreActivationInit methods
    /// </summary>
    public interface INexTestEquipmentProxy
    {
        /// <summary>
        /// Called by the proxy prior to GetStaticIDInfoMethod, GetContextInfo and Activate().
        /// </summary>
        /// <param name="proxy">Structure which is sent from Nexus 2010 3rd. Party TestEquipment to the Proxy</param>
        /// <param name="displayPtr">Pointer to Message Box window</param>
        Status PreActivationInit(GENDEVPROXY proxy, IntPtr displayPtr);

        /// <summary>
        /// Called by the proxy after GetContextInfo and Activate().
        /// </summary>
        Status PostActivationInit();
    }

    /// <summary>
    /// Represents the methods that handle overloaded PreActivationInit methods
    /// </summary>
    public interface INexTestEquipmentProxy2
    {
        /// <summary>
        /// Called by the proxy prior to GetStaticIDInfoMethod, GetContextInfo and Activate().
        /// </summary>
        /// <param name="proxy">Structure which is sent from Nexus 2010 3rd. Party TestEquipment to the Proxy</param>
        /// <param name="logHandler">3rd. Party TestEquipment Logging Handler</param>
        Status PreActivationInit(GENDEVPROXY proxy, LoggingHandler logHandler);

        /// <summary>
        /// Called by the proxy after GetContextInfo and Activate().
        /// </summary>
        Status PostActivationInit();

        Status PreActivationInit(GENDEVPROXY proxy, IEquipment equipment, IEquipment controller);
        Status PostActivationInit(IEquipment equipment, IEquipment controller);
        Status DropConnection(IEquipment equipment, IEquipment controller);
        Status Reset(IEquipment equipment, IEquipment controller);
        Status PowerDown(IEquipment equipment, IEquipment controller);
    }
}

using System.Collections.Generic;
using IMoto;

namespace TorreDex
{
    /// <summary>
    /// The corporate web services as the setup steps name them (CyvaTec.WarrantyRequest(...)): each
    /// member forwards to the IWeb the host's loader serves, which 004's link (TorreDex.Link.Moto)
    /// hands over.
    /// </summary>
    public static class CyvaTec
    {
        internal static ILoader Loader { get; set; }

        private static IWeb Web
        {
            get { return Loader.LoadInterface<IWeb>(); }
        }

        public static Login Login
        {
            get { return Web.Login; }
        }

        public static SortedDictionary<string, string> WarrantyRequest(string serialNumber)
        {
            return Web.WarrantyRequest(serialNumber);
        }

        public static SortedDictionary<string, string> WarrantyRequest(string serialNumber, string type)
        {
            return Web.WarrantyRequest(serialNumber, type);
        }

        public static string PcbaSerialFetch(string serialNumber)
        {
            return Web.PcbaSerialFetch(serialNumber);
        }

        public static string GpsRsu(string serialNumber, string trackId)
        {
            return Web.GpsRsu(serialNumber, trackId);
        }
    }
}

namespace TorreDex.Link
{
    /// <summary>
    /// 004's link to the host, found by its name as the start links each part: SetStatic hands the
    /// loader to CyvaTec. It stands outside namespace TorreDex so that the steps' Moto.X calls still
    /// name motoutil's namespace Moto.
    /// </summary>
    public class Moto : IMoto.IMoto
    {
        public void SetStatic(ILoader loader)
        {
            CyvaTec.Loader = loader;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using IMoto;

namespace Moto
{
	/// <summary>
	/// The latest status of each service the application depends on, as reported by its callers;
	/// an error is also logged.
	/// </summary>
	public class HealthCheck
	{
		private static readonly SortedList<string, HealthStatus> statuses = new SortedList<string, HealthStatus>();

		public static void ReportStatus(HealthStatus status)
		{
			lock (statuses)
			{
				statuses[status.Name] = status;
			}
			if (status.Level == StatusLevel.Error)
			{
				Logger.Warning("Moto.HealthCheck", string.Format("{0}: {1} {2}", status.Name, status.Status, status.Message));
			}
		}

		public static List<HealthStatus> CheckStatus()
		{
			lock (statuses)
			{
				return statuses.Values.ToList();
			}
		}
	}
}

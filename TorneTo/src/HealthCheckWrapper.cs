/*
 * Reports a health status and fetches a list of statuses by passing each call's member name and
 * arguments to the inherited Invoke, against a static target whose assembly and type names the
 * constructor sets.
 */
using IMoto;
using System.Windows.Forms;
using System.Collections.Generic;

namespace TorneTo {
    public class HealthCheckWrapper : Wrapper, IHealthCheck {
        string TAG => GetType().FullName;

        public HealthCheckWrapper() {
            DefaultAssemblyName = "motoutil";
            WrappedTypeName = "HealthCheck";
            IsStatic = true;
        }

        public void ReportStatus(HealthStatus status) {
            Invoke("ReportStatus", status);
        }

        public List<HealthStatus> CheckStatus() {
            return (List<HealthStatus>)Invoke("CheckStatus");
        }
    }
}

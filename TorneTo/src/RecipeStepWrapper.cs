/*
 * Presents one recipe step by passing each read or call to the inherited Invoke and casting the
 * object it returns. This covers the step's name, run result, data pairs, sub-results, cleanup
 * tasks, limits, test value and timestamp. Unlike the other wrappers, it declares no constructor
 * that sets an assembly or type name.
 */
using IMoto;
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Generic;

namespace TorneTo {
    public class RecipeStepWrapper : Wrapper, IRecipeStep {
        string TAG => GetType().FullName;

        /// <summary>
        /// Overrides the base LoadFrom so that any attempt to load this type from an assembly
        /// throws NotSupportedException.
        /// </summary>
        public override void LoadFrom(Assembly assembly) {
            throw new NotSupportedException("Loading from assembly not supported for this type");
        }

        public string Name => (string)Invoke("get_Name");

        /// <summary>
        /// Run passes the device and cache through unchanged and casts the reply to StepResult.
        /// </summary>
        public StepResult Run(IDevice device, ICache cache) {
            return (StepResult)Invoke("Run", device, cache);
        }

        public List<KeyValuePair<string, string>> Data => (List<KeyValuePair<string, string>>)Invoke("get_Data");
        public List<KeyValuePair<StepInfo, StepResult>> SubResults => (List<KeyValuePair<StepInfo, StepResult>>)Invoke("get_SubResults");
        public SortedList<string, Action<ICache>> CleanupTasks => (SortedList<string, Action<ICache>>)Invoke("get_CleanupTasks");

        public StepResult Result => (StepResult)Invoke("get_Result");

        public DateTime Timestamp => (DateTime)Invoke("get_Timestamp");

        public double HighLimit => (double)Invoke("get_HighLimit");

        public double LowLimit => (double)Invoke("get_LowLimit");

        public double TestValue => (double)Invoke("get_TestValue");

        /// <summary>
        /// Dispose only forwards the call; this wrapper holds nothing of its own to release.
        /// </summary>
        public void Dispose() {
            Invoke("Dispose");
        }
    }
}

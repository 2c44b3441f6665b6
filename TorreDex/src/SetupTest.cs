/*
 * Abstract base for setup steps. Derived classes implement RunTest, while callers go through Run,
 * which records Result and Timestamp in a finally block. On an exception, Run adds an error
 * description to Data unless the step already added one, then rethrows. CreateTest builds a step
 * from its class name by searching the public types of the executing assembly and passes in the
 * device manager. FindAllTestNames lists every concrete IRecipeStep type. The limit and value
 * properties return 0, and SubResults returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using IMoto;

namespace TorreDex
{
    public abstract class SetupTest : IRecipeStep, IDisposable
	{
		/// <summary>
		/// CreateTest sets this only after construction, so it is still null inside a derived
		/// constructor.
		/// </summary>
		protected IDeviceManager deviceManager;

		/// <summary>
		/// All derived classes need to implement this interface
		/// </summary>
		/// <param name="device"></param>
		/// <param name="cache"></param>
		/// <returns></returns>
		public abstract StepResult RunTest(IDevice device, ICache cache);

		/// <summary>
		/// Member fields
		/// </summary>

		StepResult result = StepResult.NotTested;
		DateTime timestamp = DateTime.Now;
		/// <summary>
		/// Nothing in this class clears the list, so repeated Run calls on one instance keep
		/// appending to it.
		/// </summary>
		List<KeyValuePair<string, string>> data = new List<KeyValuePair<string, string>>();
		/// <summary>
		/// Derived steps register cleanup actions here; CleanupTasks hands out a copy, so callers
		/// cannot change this list.
		/// </summary>
		protected SortedList<string, Action<ICache>> cleanupTasks = new SortedList<string, Action<ICache>>();


		/// <summary>
		/// Protected Constructor
		/// </summary>
		protected SetupTest()
		{
		}
        
		/// <summary>
		/// Private Member Functions
		/// </summary>

		string TAG
		{
			get { return GetType().FullName; }
		}

		/// <summary>
		/// Public Member Functions
		/// </summary>

		public static SetupTest CreateTest(string testName, IDeviceManager deviceManager)
		{
			// Only public types are searched, and the first case-insensitive match on the simple
			// name decides; if that type is abstract or not a SetupTest, the method throws instead
			// of searching further. For example, "scanserialnumbersetup" selects
			// ScanSerialNumberSetup.
			Type[] types = Assembly.GetExecutingAssembly().GetExportedTypes();
			foreach (Type t in types)
			{
				if (t.Name.ToLowerInvariant() == testName.ToLowerInvariant())
				{
					if (t.IsAbstract)
					{
						throw new NotSupportedException(string.Format("Setup Test '{0}' ({1}) is not supported, class is abstract", testName, t.FullName));
					}
					else if (!typeof(SetupTest).IsAssignableFrom(t))
					{
						throw new NotSupportedException(string.Format("Setup Test '{0}' ({1}) is not supported, class does not implement the test interface", testName, t.FullName));
					}
					else
					{
						// The matched type needs a public parameterless constructor, otherwise
						// Activator.CreateInstance throws MissingMethodException.
						SetupTest newTest = (SetupTest)Activator.CreateInstance(t);
						newTest.deviceManager = deviceManager;
						return newTest;
					}
				}
			}
			throw new NotSupportedException(string.Format("Test '{0}' is not supported, could not find test class", testName));
		}

		/// <summary>
		/// Public properties
		/// </summary>
		public string Name
		{
			get { return this.GetType().Name; }
		}

		public StepResult Run(IDevice device, ICache cache)
		{
			// NOTE: Data and Result must be set by derived RunTest function
			//       write access for a public member extensively can make a problem in the future!!

			// precondition
			StepResult stepResult = StepResult.NotTested;
			try
			{
				stepResult = RunTest(device, cache);
				return stepResult;
			}
			catch (Exception e)
			{
				bool errorDescFound = false;
				// An ErrorDescription the step added itself is kept; otherwise one is built from
				// the exception. For example, OperationCanceledException("User canceled process")
				// adds "OperationCanceledException occurred during step" and a DynamicError of
				// "User canceled process".
				foreach (KeyValuePair<string, string> kvp in Data)
				{
					if (kvp.Key == "ErrorDescription")
					{
						errorDescFound = true;
						break;
					}
				}
				if (!errorDescFound)
				{
					ErrorDescription(string.Format("{0} occurred during step", e.GetType().Name), e.Message);
				}
				// Rethrows with the original stack trace once the error data is recorded.
				throw;
			}
			finally
			{
				// This runs on both return and throw, so Result and Timestamp always reflect the
				// latest Run.
				Result = stepResult;
				Timestamp = DateTime.Now;
			}
		}

		protected void ErrorDescription(string description)
		{
			Data.Add(new KeyValuePair<string, string>("ErrorDescription", description));
		}

		protected void ErrorDescription(string description, string dynamic)
		{
			ErrorDescription(description);
			Data.Add(new KeyValuePair<string, string>("DynamicError", dynamic));
		}

		public List<KeyValuePair<string, string>> Data
		{
			get { return data; }
		}

		public List<KeyValuePair<StepInfo, StepResult>> SubResults
		{
			// Each call returns a new empty list.
			get { return new List<KeyValuePair<StepInfo, StepResult>>(); }
		}

		public SortedList<string, Action<ICache>> CleanupTasks
		{
			get { return new SortedList<string, Action<ICache>>(cleanupTasks); }
		}

		public StepResult Result
		{
			get { return result; }
			private set { result = value; }
		}

		public DateTime Timestamp
		{
			get { return timestamp; }
			private set { timestamp = value; }
		}

		public double HighLimit
		{
			get
			{
				// Update if valid ITorlalio.Limits
				return 0;
			}
		}

		public double LowLimit
		{
			get
			{
				// Update if valid ITorlalio.Limits
				return 0;
			}
		}

		public double TestValue
		{
			get
			{
				// Update if valid ITorlalio.Limits
				return 0;
			}
		}

		public override string ToString()
		{
			return Name;
		}

		public static List<string> FindAllTestNames()
		{
			// Get all IRecipeStep derived class names
			List<string> tests = new List<string>();
			Type[] types = Assembly.GetExecutingAssembly().GetExportedTypes();
			foreach (Type t in types)
			{
				// This filters on IRecipeStep, while CreateTest requires SetupTest, so a listed
				// name can still be rejected by CreateTest.
				if (!t.IsAbstract && typeof(IMoto.IRecipeStep).IsAssignableFrom(t))
				{
					tests.Add(t.Name);
				}
			}
			return tests;
		}

		public void Dispose()
		{
		}
	}
}

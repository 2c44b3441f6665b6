/*
 * Fails the step when the cached use case names a detected model that differs from the device's
 * model; an empty detected model always passes.
 */
using System;

using IMoto;

namespace TorreDex
{
	public class ValidateUserSelectModelSetup : SetupTest
	{
		private string TAG
		{
			get { return GetType().FullName; }
		}

		/// <summary>
		/// Public Member Functions
		/// </summary>

		public override StepResult RunTest(IDevice device, ICache cache)
		{
			StepResult result = StepResult.Passed;
			UseCaseData useCaseData = cache.Read<UseCaseData>("useCaseData");
			if (useCaseData.DetectedModel != String.Empty)
			{
				// The != comparison is ordinal and case-sensitive, so "abc" against "ABC" fails.
				if (useCaseData.DetectedModel != device.Model)
				{
					result = StepResult.Failed;
				}
			}
			return result;
		}
	}
}

/*
 * Wraps one configured test as a recipe step. Run reads shared state from the cache: use-case
 * data, the parametric results dictionary, the test command, the sequence number, order info and
 * phone identifiers. It then decides whether to skip the step and builds the test object by
 * reflection. The test is executed for up to MaxAttempts attempts. Each attempt's parametric
 * record is written back into the shared results dictionary under the lowercased test name, which
 * is where later steps' precondition checks look. Those cache keys must exist before Run is
 * called. Result and Timestamp are set in a finally block, so they reflect every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IMoto;
using CfcNexTest;
using CfcNexTest.Tests;
using CfcNexTest.Data;
using CfcNexTest.DataAccess;
using System.Reflection;

namespace TorreDex
{
    class CfcTest : IMoto.IRecipeStep, IDisposable
    {
        /// <summary>
        /// Configured description of the test: the name, skip flag, precondition, API name,
        /// parameters, limits and attempt count all come from it.
        /// </summary>
        private TestType step;

        private String TAG
        {
            get { return GetType().FullName; }
        }

        /// <summary>
        /// Set only after the attempt loop finishes, from the last attempt's parametric record;
        /// they keep their default of 0 until a Run gets that far.
        /// </summary>
        public double HighLimit { get; private set; }
        public double LowLimit { get; private set; }
        public double TestValue { get; private set; }

        /// <summary>
        /// Failure and the construction time until Run finishes; Run's finally block overwrites
        /// both, including when Run throws.
        /// </summary>
        StepResult result = StepResult.Failure;
        DateTime timestamp = DateTime.Now;

        public CfcTest(TestType testType)
        {
            step = testType;
        }

        public string Name
        {
            get { return step.TestName; }
        }

        public StepResult Run(IDevice device, ICache cache)
        {
            // Starts as Failure, so an exception while reading the cache is recorded as Failure by
            // the finally block. Once the reads succeed it becomes None, which is what gets
            // recorded if a later line throws.
            StepResult stepResult = StepResult.Failure;
            try
            {
                UseCaseData useCaseData = cache.Read<UseCaseData>("useCaseData");
                Dictionary<string, ParametricDataStruct> parametricData = cache.Read<Dictionary<string, ParametricDataStruct>>("results");
                testcommandsharp.testcommandclass testCommand = cache.Read<testcommandsharp.testcommandclass>("testcommand");
                int sequenceNumber = cache.Read<int>("sequenceNumber");
                // The counter advances before any skip check, so skipped steps still use up a
                // number. For example, read 7, store 8, and this step's record gets 7.
                cache.Store<int>("sequenceNumber", sequenceNumber + 1);

                stepResult = StepResult.None;
                if (step.Skip)
                {
                    Moto.Log.Debug(TAG, "Step skipped: " + step.TestName);
                    stepResult = StepResult.Skip;
                    return stepResult;
                }

                if (step.PreConditionTestName != String.Empty)
                {
                    // Keys in the results dictionary are written lowercased inside the attempt
                    // loop, so the name is lowercased here to match whatever case was configured.
                    string precondTestName = step.PreConditionTestName.ToLowerInvariant();
                    if (parametricData.ContainsKey(precondTestName))
                    {
                        // The earlier test's UserDefined2 holds a comma-separated list. Each entry
                        // is trimmed and compared case-sensitively with the expected value; for
                        // example, "A, B" with expected "B" matches.
                        String[] storedPreconditions = parametricData[precondTestName].UserDefined2.Split(',');
                        bool match = false;
                        foreach (String precond in storedPreconditions)
                        {
                            if (precond.Trim() == step.PreConditionValue)
                            {
                                match = true;
                                break;
                            }
                        }

                        if (!match)
                        {
                            Moto.Log.Debug(TAG, "Step skipped due to failed precondition: " + step.TestName);
                            stepResult = StepResult.Skip;
                            return stepResult;
                        }
                    }
                    else
                    {
                        // A prerequisite test that was skipped or never ran leaves no record,
                        // because skips return before the store in the loop, so this step is
                        // skipped too.
                        Moto.Log.Debug(TAG, "Step skipped due to missing precondition: " + step.TestName);
                        stepResult = StepResult.Skip;
                        return stepResult;
                    }
                }

                // The builder returns null on any reflection or conversion failure. It is turned
                // into an exception here, so the finally block records None.
                BaseTest test = CreateInstance(step);
                if (test == null)
                {
                    throw new NotSupportedException("Could not create test: " + step.TestName);
                }

                // run test
                long maxAttempts = step.MaxAttempts;

                // Progress messages from the test go to the debug log under a tag that carries the
                // port number.
                test.UpdateTestProgress = CfcDisplayTestMessage;

                // The same order object serves as both the order data and the unit data.
                NexTestCfcDataToolkit orderInfo = cache.Read<NexTestCfcDataToolkit>("orderInfo");
                test.CurrentOrderData = orderInfo;
                test.CurrentPhoneUnitData = orderInfo;
                test.CurrentPhoneIdentifiers = cache.Read<PhoneIdentifiers>("phoneId");

                ParametricDataStruct paramStruct = new ParametricDataStruct();
                paramStruct.TestCode = step.TestCode;
                paramStruct.TestName = step.TestName;

                paramStruct.TestRevision = "1.0";
                paramStruct.SequenceNumber = sequenceNumber;
                paramStruct.ClassName = step.ApiToExecute;
                paramStruct.HighSpecification = step.HighSpec;
                paramStruct.LowSpecification = step.LowSpec;
                paramStruct.RecipeSection = "MAIN";
                paramStruct.UserDefined1 = useCaseData.LatestFlashVersion;

                // A do-while runs at least once, so a MaxAttempts of 0 or less still executes the
                // test one time. For example, with MaxAttempts 3 an always-failing test runs three
                // times, while a pass on the second attempt stops after two.
                do
                {
                    Moto.Log.Info(TAG, "Executing CFC step " + step.ApiToExecute);
                    int status = test.Execute(step.TestName, device.PortNumber, testCommand, ref paramStruct);
                    // The reading is truncated to int to choose the precondition name that later
                    // steps compare in their precondition check.
                    string precondName = BaseTest.GetPreconditionName(step.ApiToExecute, (int)paramStruct.ResultReading);

                    // Execute is expected to leave UserDefined2 empty. The assert only logs, and
                    // the value is overwritten with the precondition name either way.
                    Moto.Log.Assert(TAG, paramStruct.UserDefined2 == null || paramStruct.UserDefined2 == string.Empty, "User Defined data should be empty");
                    paramStruct.UserDefined2 = precondName;

                    // Written on every attempt, so later steps see the record of the last attempt.
                    parametricData[step.TestName.ToLowerInvariant()] = paramStruct;
                    test.GetTestAttribute();

                    // Pass is self explanatory. There are no other acceptable results for the test. Nothing is retried.
                    if (status == 0)
                    {
                        stepResult = StepResult.Success;
                        break;
                    }

                    // Fail Unconditional means that there was a specific error, but the unit will not abort. This would be an Error result.
                    if (step.StopOnFail)
                    {
                        stepResult = StepResult.ErrorStop;
                    }
                    else
                    {
                        // Fail Conditional. This is a signal to retry the step.
                        stepResult = StepResult.Warning;
                    }

                    // Both failure branches fall through to here, so StopOnFail does not end the
                    // loop. The test runs again while attempts remain, and the step returns the
                    // outcome of the final attempt.
                    maxAttempts -= 1;

                } while (maxAttempts > 0);

                // Taken from the same last-attempt record that was stored in the results
                // dictionary.
                HighLimit = paramStruct.HighSpecification;
                LowLimit = paramStruct.LowSpecification;
                TestValue = paramStruct.ResultReading;

                Moto.Log.Info(TAG, string.Format("{0} step result {1}", step.TestName, stepResult.ToString()));
                return stepResult;
            }
            finally
            {
                // Runs on every exit, including skips and exceptions.
                Result = stepResult;
                Timestamp = DateTime.Now;
            }
        }

        private void CfcDisplayTestMessage(int portNumber, string message)
        {
            Moto.Log.Debug("Cfc.TestProgress." + portNumber, message);
        }

        public List<KeyValuePair<string, string>> Data
        {
            // Each read of this property and the two below builds a new empty collection, so
            // anything a caller adds is not kept.
            get { return new List<KeyValuePair<string, string>>(); }
        }

        public List<KeyValuePair<StepInfo, StepResult>> SubResults
        {
            get { return new List<KeyValuePair<StepInfo, StepResult>>(); }
        }

        public SortedList<string, Action<ICache>> CleanupTasks
        {
            get { return new SortedList<string, Action<ICache>>(); }
        }

        public StepResult Result
        {
            get { return result; }
            private set { result = value; }
        }

        public DateTime Timestamp
        {
            get
            {
                return timestamp;
            }
            private set
            {
                timestamp = value;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Builds the test by name and fills every parameter property from the matching configured
        /// value, or from the attribute default when the value is missing or empty; any exception
        /// returns null rather than a test with only some properties set.
        /// </summary>
        static BaseTest CreateInstance(TestType test)
        {
            BaseTest bt = null;
            try
            {
                bt = BaseTest.CreateInstance(test.ApiToExecute);
                if (bt == null)
                    return null;

                using (List<PropertyInfo>.Enumerator parameterProperties = BaseTest.GetAvailableTestParameterProperties(test.ApiToExecute).GetEnumerator())
                {
                    while (parameterProperties.MoveNext())
                    {
                        PropertyInfo prop = parameterProperties.Current;
                        // Takes the first TestParameterAttribute. A property without one makes the
                        // index throw, and the catch turns that into a null result.
                        TestParameterAttribute testParam = prop.GetCustomAttributes(typeof(TestParameterAttribute), false)[0] as TestParameterAttribute;
                        // With no configured parameters, every property gets its attribute
                        // default.
                        if (test.Parameters == null)
                        {
                            if (prop.PropertyType.IsEnum)
                            {
                                // This Enum.Parse overload is case-sensitive and accepts a member
                                // name or numeric text. Text it cannot parse throws, and the whole
                                // build returns null.
                                object value = Enum.Parse(prop.PropertyType, testParam.DefaultValue);
                                prop.SetValue(bt, value, null);
                            }
                            else
                            {
                                 // Convert.ChangeType uses the current culture, so converting text
                                 // such as "1.5" to a double depends on the decimal separator.
                                 prop.SetValue(bt, Convert.ChangeType(testParam.DefaultValue, prop.PropertyType), null);
                            }
                        }
                        else
                        {
                            IEnumerable<TestParam> matchingParams = test.Parameters.Where((TestParam p) =>
                            {
                                // Names match case-sensitively, and only the first matching entry
                                // is used.
                                return p.ParamName.Equals(prop.Name);
                            });
                            // A matching entry with a null or empty value falls back to the
                            // attribute default, the same as having no match.
                            if (matchingParams.Count() > 0 && !string.IsNullOrEmpty(matchingParams.ElementAt<TestParam>(0).Value))
                            {
                                if (prop.PropertyType.IsEnum)
                                {
                                    object value = Enum.Parse(prop.PropertyType, matchingParams.ElementAt<TestParam>(0).Value);
                                    prop.SetValue(bt, value, null);
                                }
                                else
                                {
                                    prop.SetValue(bt, Convert.ChangeType(matchingParams.ElementAt<TestParam>(0).Value, prop.PropertyType), null);
                                }
                            }
                            else
                            {
                                if (prop.PropertyType.IsEnum)
                                {
                                    object value = Enum.Parse(prop.PropertyType, testParam.DefaultValue);
                                    prop.SetValue(bt, value, null);
                                }
                                else
                                {
                                    prop.SetValue(bt, Convert.ChangeType(testParam.DefaultValue, prop.PropertyType), null);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
                bt = null;
                
            }
            return bt;
        }
    }
}

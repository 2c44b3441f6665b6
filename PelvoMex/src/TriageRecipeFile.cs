/*
 * Loads a triage recipe from an encrypted JSON file into a list of Test objects. ParseString tries
 * the flat CitRecipeDef_1 shape first and falls back to the grouped CitRecipeDef_2 shape only if
 * the first attempt throws. Either ParseJson keeps only tests that have a name. FileVersion stays
 * "-1" when the file is missing, decrypts to empty text, or neither load succeeds; it becomes "0"
 * when the JSON has no version, and it may hold a version even when Tests ends up empty.
 */
using System.Collections.Generic;
using IO = System.IO;

namespace PelvoMex
{
    public class TriageRecipeFile
    {
        #region Properties
        public string FileName
        {
            get;
            private set;
        }

        public string FileVersion
        {
            get;
            private set;
        }

        public string LastUpdated
        {
            get;
            private set;
        }

        public List<Test> Tests
        {
            get;
            private set;
        }
        #endregion

        #region Lifecycle
        public TriageRecipeFile(string filePahtName)
        {
            FileName = filePahtName;
            FileVersion = "-1";
            Tests = new List<Test>();

            // ParseFile's result is dropped, so callers see a failed load through FileVersion and
            // an empty Tests list.
            ParseFile(filePahtName);
        }
        #endregion

        #region Privates
        private bool ParseFile(string filePathName)
        {
            bool result = false;

            if (IO.File.Exists(filePathName))
            {
                string content = Utilities.AesDecryptFile(filePathName);
                if (content != string.Empty)
                {
                    result = ParseString(content);
                }
            }

            return result;
        }

        private bool ParseString(string content)
        {
            bool result = false;
            bool success = true;

            try
            {
                // Only an exception moves on to the second shape: a first load that succeeds but
                // has no usable tests returns false without trying CitRecipeDef_2. An exception
                // thrown by Test, such as for a non-boolean value, also counts as a failure of
                // this attempt.
                var defintion1 = Moto.Serialize.LoadString<CitRecipeDef_1>(content);
                result = ParseJson(defintion1);
            }
            catch (System.Exception)
            {
                success = false;
            }

            if (success == false)
            {
                try
                {
                    var defintion2 = Moto.Serialize.LoadString<CitRecipeDef_2>(content);
                    result = ParseJson(defintion2);
                }
                catch (System.Exception)
                {
                    Moto.Log.Error(TAG, "Unable to parse json content:\r\n" + content);
                }
            }

            return result;
        }

        private bool ParseJson(CitRecipeDef_1 doc)
        {
            const string TESTS = "tests";

            bool result = false;

            // A missing version becomes "0" and a missing date becomes empty. Tests is cleared so
            // that a retry through the other shape starts from an empty list, even if this attempt
            // had added tests before throwing.
            FileVersion = (doc.version != null ? doc.version : "0").Trim();
            LastUpdated = (doc.lastUpdated != null ? doc.lastUpdated : string.Empty).Trim();
            Tests.Clear();

            if (doc.tests != null && doc.tests.Length > 0)
            {
                foreach (Dictionary<string, string> test in doc.tests)
                {
                    Test t = new Test(test, FileName);
                    if (t.Valid)
                        Tests.Add(t);
                }

                if (Tests.Count > 0)
                    result = true;
                else
                    Moto.Log.Error(TAG, string.Format("No valid test in {0} recipe", FileName));
            }
            else
                Moto.Log.Error(TAG, string.Format("Entry {0} is missing or empty in CITRecipe {1}", TESTS, FileName));

            return result;
        }

        private bool ParseJson(CitRecipeDef_2 doc)
        {
            const string TESTS = "tests";

            bool result = false;

            FileVersion = (doc.version != null ? doc.version : "0").Trim();
            LastUpdated = (doc.lastUpdated != null ? doc.lastUpdated : string.Empty).Trim();
            Tests.Clear();

            if (doc.tests != null && doc.tests.Length > 0)
            {
                // Each outer element is a group of tests; all groups are flattened into the one
                // Tests list in file order.
                foreach (Dictionary<string, string>[] cits in doc.tests)
                {
                    foreach (Dictionary<string, string> test in cits)
                    {
                        Test t = new Test(test, FileName);
                        if (t.Valid)
                            Tests.Add(t);
                    }
                }

                if (Tests.Count > 0)
                    result = true;
                else
                    Moto.Log.Error(TAG, string.Format("No valid test in {0} recipe", FileName));
            }
            else
                Moto.Log.Error(TAG, string.Format("Entry {0} is missing or empty in CITRecipe {1}", TESTS, FileName));

            return result;
        }

        string TAG
        {
            get { return GetType().FullName; }
        }
        #endregion
    }

    public class Test
    {
        const string NAME = "name";
        const string BACK_END = "backEnd";
        const string FRONT_END = "frontEnd";

        #region Properties
        public string Name
        {
            get;
            private set;
        }

        public bool BackEnd
        {
            get;
            private set;
        }

        public bool FrontEnd
        {
            get;
            private set;
        }

        public List<string> ComplaintTypes
        {
            get;
            private set;
        }

        public bool Valid
        {
            get;
            private set;
        }
        #endregion

        #region Lifecycle
        /// <summary>
        /// Keys are matched case-sensitively. Every key other than name, frontEnd and backEnd is a
        /// complaint type, added only when its value is true. Convert.ToBoolean accepts true or
        /// false in any letter case and throws FormatException for other text. For example, {name:
        /// Audio, frontEnd: true, noSound: True, noPower: false} gives FrontEnd true, BackEnd false
        /// and ComplaintTypes [noSound].
        /// </summary>
        public Test(Dictionary<string, string> test, string fileName)
        {
            Name = string.Empty;
            FrontEnd = false;
            BackEnd = false;
            ComplaintTypes = new List<string>();
            Valid = true;

            foreach (string key in test.Keys)   // Dictionar is a collection of KeyValuePairs
            {
                if (key == NAME)
                    Name = test[key];
                else if (key == FRONT_END)
                    FrontEnd = System.Convert.ToBoolean(test[key]);
                else if (key == BACK_END)
                    BackEnd = System.Convert.ToBoolean(test[key]);
                else if (System.Convert.ToBoolean(test[key]) == true)
                    ComplaintTypes.Add(key);
            }

            // A missing or empty name is the only check that makes a test invalid; the complaint
            // and end flags are not required.
            if (Name.Length == 0)
            {
                Moto.Log.Error(TAG, string.Format("{0} entry is empty or missing in CITRecipe file {1}", NAME, fileName));
                Valid = false;
            }
        }
        #endregion

        #region Privates
        string TAG
        {
            get { return GetType().FullName; }
        }
        #endregion
    }

    /// <summary>
    /// Flat shape: tests is one array of string maps, one map per test.
    /// </summary>
    public class CitRecipeDef_1
    {
        public string lastUpdated;
        public string version;
        public Dictionary<string, string>[] tests;
    }

    /// <summary>
    /// Grouped shape: tests is an array of groups, each an array of test maps.
    /// </summary>
    public class CitRecipeDef_2
    {
        public string lastUpdated;
        public string version;
        public Dictionary<string, string>[][] tests;
    }


}

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using IMoto;
using CfcNexTest.Data;
using CfcNexTest.DataAccess;

namespace TorreDex
{
    /// <summary>
    /// Builds the recipe of a use case: the setup steps that UseCaseSteps.txt lists for it, with one
    /// CfcTest for each test of the device's CFC recipe file where the list says CFC.
    /// </summary>
    public class RecipeCreator : IRecipeCreator
    {
        private const string CFC = "CFC";
        private const string CFC_RECIPE_NAMESPACE = "http://www.pritatro.com/globaltest/nextest2010/cfcrecipe";

        private static readonly SortedList<UseCase, List<string>> useCaseSteps = LoadUseCaseSteps();

        private IDeviceManager deviceManager;
        private SortedList<string, TestType> cfcSteps = new SortedList<string, TestType>();

        public string Name
        {
            get { return "TorreDex"; }
        }

        public List<UseCase> SupportedUseCases
        {
            get { return new List<UseCase>(useCaseSteps.Keys); }
        }

        public List<string> SupportedSteps
        {
            get
            {
                List<string> steps = SetupTest.FindAllTestNames();
                steps.AddRange(cfcSteps.Keys);
                return steps;
            }
        }

        /// <summary>
        /// Returns the step names in run order. The CFC recipe file is the one "useCaseData" names
        /// in the cache; the cache also gets the run state the CfcTest steps read.
        /// </summary>
        public List<string> CreateRecipe(IDeviceManager deviceManager, UseCase useCase, int portNumber, StepResultCallback callback, DataCallback dataCallback, ICache options)
        {
            if (!useCaseSteps.ContainsKey(useCase))
            {
                throw new NotSupportedException("Use case not supported: " + useCase.ToString());
            }
            this.deviceManager = deviceManager;

            List<string> recipe = new List<string>();
            foreach (string step in useCaseSteps[useCase])
            {
                if (step != CFC)
                {
                    recipe.Add(step);
                    continue;
                }
                string recipeFileName = options.Read<UseCaseData>("useCaseData").RecipeFileName;
                if (string.IsNullOrEmpty(recipeFileName))
                {
                    throw new NotSupportedException("No CFC recipe file for use case " + useCase.ToString());
                }
                foreach (TestType test in ReadCfcRecipe(recipeFileName))
                {
                    cfcSteps[test.TestName] = test;
                    recipe.Add(test.TestName);
                }
            }

            options.Store("results", new Dictionary<string, ParametricDataStruct>());
            options.Store("testcommand", new testcommandsharp.testcommandclass());
            options.Store("sequenceNumber", 1);
            return recipe;
        }

        public IRecipeStep CreateStep(string testName, ICache options)
        {
            if (cfcSteps.ContainsKey(testName))
            {
                return new CfcTest(cfcSteps[testName]);
            }
            return SetupTest.CreateTest(testName, deviceManager);
        }

        /// <summary>
        /// The tests of every section of a CFC recipe file, section by section.
        /// </summary>
        private static List<TestType> ReadCfcRecipe(string recipeFileName)
        {
            XmlDocument document = new XmlDocument();
            document.Load(recipeFileName);
            XmlNode sectionsNode = document.GetElementsByTagName("RecipeSections", CFC_RECIPE_NAMESPACE)[0];
            if (sectionsNode == null)
            {
                throw new InvalidDataException("No recipe sections in CFC recipe " + recipeFileName);
            }

            XmlSerializer serializer = new XmlSerializer(typeof(RecipeRecipeSections), new XmlRootAttribute("RecipeSections") { Namespace = CFC_RECIPE_NAMESPACE });
            RecipeRecipeSections sections = (RecipeRecipeSections)serializer.Deserialize(new XmlNodeReader(sectionsNode));

            List<TestType> tests = new List<TestType>();
            foreach (TestType[] section in new TestType[][] { sections.Setup, sections.PreEntry, sections.PostEntry, sections.MainEntry, sections.PreExit, sections.PostExit })
            {
                if (section != null)
                {
                    tests.AddRange(section);
                }
            }
            return tests;
        }

        private static SortedList<UseCase, List<string>> LoadUseCaseSteps()
        {
            SortedList<UseCase, List<string>> table = new SortedList<UseCase, List<string>>();
            using (StreamReader reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("UseCaseSteps.txt")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length > 0 && !words[0].StartsWith("#"))
                    {
                        table[(UseCase)Enum.Parse(typeof(UseCase), words[0])] = new List<string>(words).GetRange(1, words.Length - 1);
                    }
                }
            }
            return table;
        }
    }
}

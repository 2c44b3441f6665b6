/*
 * Forwards recipe creation by name to the inherited Invoke; the default constructor sets no target
 * assembly, type or IsStatic. CreateRecipe passes its six arguments in signature order and returns
 * the resulting list of strings. CreateStep wraps the object it gets back in a RecipeStepWrapper
 * through LoadFrom, so callers receive an IRecipeStep.
 */
using IMoto;
using System.Collections.Generic;

namespace TorneTo
{
    public class RecipeCreatorWrapper : Wrapper, IRecipeCreator
    {
        private string TAG => this.GetType().FullName;

        /// <summary>
        /// Default constructor. Don't use this. It is needed for implicit conversions.
        /// </summary>
        public RecipeCreatorWrapper() : base()
        {
        }

        public string Name => (string)Invoke("get_Name");

        public List<string> CreateRecipe(IDeviceManager deviceManager, UseCase useCase, int portNumber, StepResultCallback callback, DataCallback dataCallback, ICache options)
        {
            object[] args = new object[] { deviceManager, useCase, portNumber, callback, dataCallback, options };
            return (List<string>)this.Invoke("CreateRecipe", args);
        }

        public List<UseCase> SupportedUseCases => (List<UseCase>)this.Invoke("get_SupportedUseCases");

        public IRecipeStep CreateStep(string testName, ICache options)
        {
            var step = this.Invoke("CreateStep", testName, options);
            //create a recipe step wrapper
            var stepWrapper = new RecipeStepWrapper();
            stepWrapper.LoadFrom(step);
            return stepWrapper;
        }

        public List<string> SupportedSteps => (List<string>)this.Invoke("get_SupportedSteps");
    }
}

using System;
using System.Collections.Generic;
using IMoto;

namespace PelvoMex
{
    /// <summary>
    /// A use case's recipe of a phone model: the files it needs, in order. A recipe is valid when
    /// its use case is one the station may run and it has steps. A valid recipe registers itself
    /// as the model's default for its use case (defaultRecipe), for each build listed in
    /// srcConfigs, in MatrixHandler.UseCaseToCarrierPhoneModelToRecipeLookup, and its steps'
    /// downloads.
    /// </summary>
    public class Recipe
    {
        public string Id { get; private set; }
        public string UseCaseName { get; private set; }
        public bool IsDefault { get; private set; }
        public List<Step> Steps { get; private set; }
        public RecipeGroup Group { get; private set; }
        public bool Valid { get; private set; }

        public Recipe(RecipeDef recipe, RecipeGroup recipeGroup)
        {
            Group = recipeGroup;
            PhoneModel model = recipeGroup.Model;
            Id = (recipe.id ?? string.Empty).Trim();
            UseCaseName = (recipe.usecase ?? string.Empty).Trim().ToLower();
            bool isDefault;
            IsDefault = bool.TryParse((recipe.defaultRecipe ?? string.Empty).Trim(), out isDefault) && isDefault;
            Steps = new List<Step>();

            UseCase useCase;
            if (!Enum.TryParse(UseCaseName, true, out useCase) || !PhoneModel.AllowedUsecase.Contains(useCase))
            {
                Valid = false;
                return;
            }
            if (recipe.steps != null)
            {
                foreach (StepDef def in recipe.steps)
                {
                    Steps.Add(new Step(def, model));
                }
            }
            Valid = Steps.Count > 0;
            if (!Valid)
            {
                Moto.Log.Error(TAG, string.Format("{0} recipe has no steps [PhoneModel {1}] [Carrier {2}]", UseCaseName, model.Name, model.RootMatrix.InternalName));
                return;
            }

            if (IsDefault && !model.DefaultUsecaseToRecipeLookup.ContainsKey(UseCaseName))
            {
                model.DefaultUsecaseToRecipeLookup.Add(UseCaseName, this);
            }
            List<string> configs;
            Utilities.CreateList(recipe.srcConfigs ?? string.Empty, ConstVars.SEMICOLON_CHAR, out configs);
            foreach (string config in configs)
            {
                StringValue stringValue;
                if (model.IdToStringStepLookup.TryGetValue(config, out stringValue) && !stringValue.UsecaseToRecipeLookup.ContainsKey(UseCaseName))
                {
                    stringValue.UsecaseToRecipeLookup.Add(UseCaseName, this);
                }
            }

            var useCaseLookup = MatrixHandler.Instance.UseCaseToCarrierPhoneModelToRecipeLookup;
            if (!useCaseLookup.ContainsKey(UseCaseName))
            {
                useCaseLookup.Add(UseCaseName, new Dictionary<string, Recipe>());
            }
            string key = model.RootMatrix.InternalName + ":" + model.Name;
            if (!useCaseLookup[UseCaseName].ContainsKey(key))
            {
                useCaseLookup[UseCaseName].Add(key, this);
            }
        }

        private string TAG { get { return GetType().FullName; } }
    }

    /// <summary>
    /// One file of a recipe (CFC file, firmware, bootloader, XML, triage recipe).
    /// </summary>
    public class Step
    {
        public string Type { get; private set; }
        public string FileName { get; private set; }
        public string FileUrl { get; private set; }
        public bool CreateFolder { get; private set; }

        public Step(StepDef step, PhoneModel model)
        {
            Type = (step.type ?? string.Empty).Trim();
            FileName = (step.fileName ?? string.Empty).Trim();
            FileUrl = (step.fileURL ?? string.Empty).Trim();
            bool createFolder;
            CreateFolder = bool.TryParse((step.createFolder ?? string.Empty).Trim(), out createFolder) && createFolder;
            FileEntry.AddDownload(Type, FileName, FileUrl, CreateFolder, model);
        }
    }
}

/*
 * Holds one static string that SetModelInfo overwrites; GetModelInfo returns it whatever field is
 * asked for, with an empty error message.
 */
namespace Pritatro.DraleBex.ModelInfo
{
    public class ModelInfoApi
    {
        static string modelInfo = string.Empty;

        public static void SetModelInfo(string field)
        {
            modelInfo = field;
        }

        public static string GetModelInfo(string field, out string errorMessage)
        {
            errorMessage = string.Empty;
            return modelInfo;
        }
    }
}

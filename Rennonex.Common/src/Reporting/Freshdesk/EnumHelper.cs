/*
 * Extension method that turns a TypeOfProblem into display text, mapping three known values to
 * localized strings.
 */
namespace Rennonex.Common.Reporting.Freshdesk
{
    public static class EnumHelper
    {
        public static string GetLocalizedText(this TypeOfProblem problem)
        {
            switch(problem)
            {
                case TypeOfProblem.GeneralTechnicalProblem:
                    return Rennonex.Localization.Strings.GeneralTechnicalProblem;
                case TypeOfProblem.DownloadErrors:
                    return Rennonex.Localization.Strings.DownloadErrors;
                case TypeOfProblem.ConversionIssues:
                    return Rennonex.Localization.Strings.ConversionIssues;
                // Any other value, including members without a case here, falls back to its
                // GetStringValue result instead of a localized string.
                default:
                    return problem.GetStringValue();
            }
        }
    }
}

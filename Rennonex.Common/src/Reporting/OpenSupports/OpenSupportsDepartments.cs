using Rennonex.Common.Reporting.OpenSupports;

namespace Rennonex.Common.Reporting.OpenSupports
{
    public enum OpenSupportsDepartments
    {
        AutomatedBugReports = 1
    }
}

namespace Rennonex.Reporting.OpenSupports
{
    public static class Constants
    {
        /// <summary>The reporter address of automatic tickets: the user the client logs in as.</summary>
        public const string ExceptionUserIdentifier = OpenSupportsClient.UserEmail;
    }
}

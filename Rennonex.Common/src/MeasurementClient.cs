namespace Rennonex.Common
{
    /// <summary>Usage measurement client; the program holds one in ApplicationManager.</summary>
    public class MeasurementClient
    {
    }
}

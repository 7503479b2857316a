namespace Rennonex.Localization
{
    /// <summary>
    /// A window that puts the texts of the current language on its controls.
    /// </summary>
    public interface ILocalizableForm
    {
        void ApplyCurrentLocalization();
    }
}

namespace Rennonex
{
    /// <summary>
    /// What the main window's close button does; the order matches the options in SettingsWindow.
    /// </summary>
    public enum CloseAppActions
    {
        Prompt,
        ExitApplication,
        MinimizeToNotificationArea
    }
}

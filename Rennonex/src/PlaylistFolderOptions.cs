namespace Rennonex
{
    /// <summary>
    /// Where a playlist's items go; the order matches the options in SettingsWindow.
    /// </summary>
    public enum PlaylistFolderOptions
    {
        NewSubfolder,
        SameFolder
    }
}

namespace Elravo.Api
{
    /// <summary>
    /// Names a query may start from: the project and its system folders.
    /// </summary>
    public enum SystemFolderNames
    {
        NONE = 0,
        Project,
        AssetsFolder,
        ActorsFolder,
        StoryFolder,
        JourneysFolder,
        WorldsFolder,
        NotesFolder
    }
}

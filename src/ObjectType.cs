namespace Elravo.Api
{
    /// <summary>
    /// One member per type name of a registered model type; Validate rejects names without a
    /// descriptor.
    /// </summary>
    public enum ObjectType
    {
        Project,
        Comment,
        Image,
        AssetsFolder,
        AssetsUserFolder,
        Entity,
        ActorsFolder,
        ActorsUserFolder,
        StoryFolder,
        DialogFragment,
        FlowFragment,
        Dialog,
        Jump,
        Hub,
        Connection,
        Pin,
        JourneysFolder,
        JourneysUserFolder,
        Journey,
        JourneyPoint,
        WorldsFolder,
        WorldsUserFolder,
        Location,
        Zone,
        Path,
        Link,
        Spot,
        NotesFolder,
        NotesUserFolder,
        Note,
        ModelReferenceModel
    }
}

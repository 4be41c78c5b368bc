namespace Elravo.Api
{
    /// <summary>
    /// Data type of a queryable property. The code names the same type in several ways, so the
    /// other names are aliases of the ten values.
    /// </summary>
    public enum PropertyDataType
    {
        kUndefined = 0,

        Text,
        kText = Text,
        String = Text,
        MultilanguageText = Text,

        Bool,
        Boolean = Bool,
        kBoolean = Bool,

        Int,
        Integer = Int,
        Number = Int,

        Float,
        WideText = Float,

        Color,
        DateTime,
        Enum,

        Slot,
        RefSlot = Slot,
        Reference = Slot,
        ModelReference = Slot,

        Strip,
        RefStrip = Strip,
        ObjectList = Strip,
        ModelReferenceList = Strip
    }
}

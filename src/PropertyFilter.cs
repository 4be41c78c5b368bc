using System;

namespace Elravo.Api
{
    /// <summary>
    /// Which properties GetAvailableProperties lists: the model's fixed ones (Db) and the
    /// customization traits (Cmt).
    /// </summary>
    [Flags]
    public enum PropertyFilter
    {
        Db = 1,
        Cmt = 2
    }
}

using System;

namespace MSIPatchBuilder
{
    /// <summary>
    /// Ends a build whose reason has already been logged, so no further message is added.
    /// </summary>
    public class PatchBuilderSilentException : Exception
    {
    }
}

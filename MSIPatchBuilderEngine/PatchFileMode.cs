namespace MSIPatchBuilder
{
    /// <summary>
    /// Whether the patch carries whole files or only the differences between the images.
    /// </summary>
    public enum PatchFileMode
    {
        WholeFiles,
        FileDeltas
    }
}

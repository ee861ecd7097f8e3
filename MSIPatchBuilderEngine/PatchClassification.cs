/*
 * The patch kinds a configuration stores in its PatchClasification property.
 */
namespace MSIPatchBuilder
{
    public enum PatchClassification
    {
        CriticalUpdate,
        Hotfix,
        SecurityRollup,
        ServicePack,
        Update,
        UpdateRollup,
        Minor
    }
}

/*
 * Declares a public class in this namespace that has no members.
 */
namespace MSIPatchBuilder
{
    public class PrebuildValidation
    {

    }
}

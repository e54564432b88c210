/*
 * Declares a public class in TDBLoader that has no members.
 */
namespace TDBLoader
{
    public class Class1
    {
    }
}

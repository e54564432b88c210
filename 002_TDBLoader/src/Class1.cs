namespace TDBLoader
{
    /// <summary>
    /// Has no members, and nothing in the shown files refers to it.
    /// </summary>
    public class Class1
    {
    }
}

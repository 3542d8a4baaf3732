/*
 * Declares an empty class with no members.
 */
namespace SeldeVia
{
    public class VersionCompare
    {
    }
}

/*
 * Declares the version information contract, which has no members.
 */
namespace PelviMex.VersionInformation
{
    public interface IVersionInformation
    {
    }
}

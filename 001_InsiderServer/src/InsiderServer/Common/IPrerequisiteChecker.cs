/*
 * Declares one true-or-false check for whether Flash is installed.
 */
namespace InsiderServer.Common
{
    public interface IPrerequisiteChecker
    {
        bool IsFlashInstalled();
    }
}

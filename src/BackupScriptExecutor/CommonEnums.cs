/*
 * Declares two int-backed enums with explicit values, 0 to 6 and 0 to 4, so stored or passed
 * integers map to fixed members.
 */
namespace Calleria.Tools.Common
{
    public enum BackupIniSectionName : int
    {
        Auto = 0,
        AppExit = 1,
        IISServer = 2,
        Manual = 3,
        VSTService = 4,
        Download = 5,
        Safty = 6
    }

    public enum sizeRetrunType : int
    {
        isBytes = 0,
        isKB = 1,
        isMB = 2,
        isGB = 3,
        isTB = 4
    }
}

/*
 * Named states for a firmware upgrade; None is the default value.
 */
namespace SV43FirmwareTool
{
    public enum FirmwareUpgradeStatus
    {
        None,
        Pass,
        Pending,
        InProgress,
        Complete,
        Fail
    }
}

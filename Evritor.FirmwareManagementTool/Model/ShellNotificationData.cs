/*
 * Holds four bindable counters: devices available and unavailable, and upgrades that succeeded and
 * failed. Each setter stores the value and calls Notify on every assignment, with no change check
 * or range limit.
 */
using Evritor.FirmwareManagementTool.Frameworks;

namespace Evritor.FirmwareManagementTool.Model
{
    public class ShellNotificationData : NotificationObject
    {
        int _devicesUnavailable;
        int _devicesAvailable;

        int _upgradeSuccess;
        int _upgradeFailed;

        public int DevicesAvailable { get => _devicesAvailable; set { _devicesAvailable = value; Notify("DevicesAvailable"); } }
        public int DevicesUnavailable { get => _devicesUnavailable; set { _devicesUnavailable = value; Notify("DevicesUnavailable"); } }

        public int SuccessfulUpgrade { get => _upgradeSuccess; set { _upgradeSuccess = value; Notify("SuccessfulUpgrade"); } }
        public int FailedUpgrade { get => _upgradeFailed; set { _upgradeFailed = value; Notify("FailedUpgrade"); } }
    }
}

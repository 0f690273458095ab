/*
 * Carries a target view name and a direction flag as plain properties with no checks.
 */
namespace Evritor.FirmwareManagementTool.Shared
{
    public class NavigationInfo
    {
        string targetViewName;
        bool isForward;

        public string TargetViewName { get => targetViewName; set => targetViewName = value; }
        public bool IsForward { get => isForward; set => isForward = value; }
    }
}

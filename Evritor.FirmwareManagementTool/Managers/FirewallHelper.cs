/*
 * Adds inbound allow rules to Windows Firewall for this program's executable, and reports whether
 * the firewall exists, is on and may be changed. Each member makes its own policy object from the
 * HNetCfg.FwPolicy2 COM class, so no state is kept between calls. Every failure ends in false or a
 * log line rather than an exception.
 */
using System;
using System.Diagnostics;
using Evritor.UpgradeUtility;

namespace Evritor.FirmwareManagementTool.Managers
{
    /// <summary>
    /// Windows Firewall through its own COM objects (HNetCfg.FwPolicy2 and HNetCfg.FWRule): lets
    /// in what the devices send back to the program, TFTP replies and zero-config announcements
    /// over UDP, and HTTP and Modbus over TCP.
    /// </summary>
    public class FirewallHelper
    {
        /// <summary>
        /// These are values of the firewall COM enumerations: IP protocol numbers TCP 6 and UDP 17,
        /// inbound direction 1, allow action 1, and modify state 0 for a policy the local user may
        /// change.
        /// </summary>
        private const int ProtocolTcp = 6, ProtocolUdp = 17, DirectionIn = 1, ActionAllow = 1, ModifyStateOk = 0;
        /// <summary>
        /// This is null when the class is not registered. The other members then fail inside their
        /// try blocks and give false or only log.
        /// </summary>
        private readonly Type policyType = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");

        public bool IsFirewallInstalled
        {
            get { return policyType != null; }
        }

        public bool IsFirewallEnabled
        {
            get
            {
                try
                {
                    dynamic policy = Activator.CreateInstance(policyType);
                    int profiles = policy.CurrentProfileTypes;
                    // FirewallEnabled takes one profile type; the current types are a bit mask.
                    foreach (int profile in new[] { 1, 2, 4 })
                    {
                        if ((profiles & profile) != 0 && policy.FirewallEnabled[profile])
                            return true;
                    }
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool AppAuthorizationsAllowed
        {
            get
            {
                try
                {
                    dynamic policy = Activator.CreateInstance(policyType);
                    // Any other state, such as a group policy override, gives false.
                    return policy.LocalPolicyModifyState == ModifyStateOk;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public void AddInboundRulesForUDPPort()
        {
            AddInboundRule("IxteLix UDP", ProtocolUdp, "69,5353");
        }

        public void AddInboundRulesForTCPPort()
        {
            AddInboundRule("IxteLix TCP", ProtocolTcp, "80,502");
        }

        private void AddInboundRule(string name, int protocol, string ports)
        {
            try
            {
                dynamic policy = Activator.CreateInstance(policyType);
                dynamic rule = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
                rule.Name = name;
                rule.ApplicationName = Process.GetCurrentProcess().MainModule.FileName;
                rule.Protocol = protocol;
                rule.LocalPorts = ports;
                rule.Direction = DirectionIn;
                rule.Action = ActionAllow;
                rule.Enabled = true;
                try
                {
                    // Removing a rule of the same name first keeps repeated calls from adding
                    // duplicates. An error here is ignored so that the add still runs.
                    policy.Rules.Remove(name);
                }
                catch (Exception) { }
                policy.Rules.Add(rule);
                LogManager.WriteMessage("Firewall rule added: " + name + " " + ports);
            }
            catch (Exception ex)
            {
                LogManager.WriteMessage("Could not add firewall rule " + name + ": " + ex.Message);
            }
        }
    }
}

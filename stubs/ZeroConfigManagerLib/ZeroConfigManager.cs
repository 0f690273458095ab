// Replacement for ZeroConfigManagerLib.ZeroConfigManager, the COM class of the configuration
// suite's zero-config service, which cannot be had. It browses DNS-SD service types through the
// Makaretu.Dns.Multicast package and raises ZeroConfigOnDataChange once per device found ("add"),
// changed ("update") or gone ("delete"), with the fields taken from the service's host, address,
// port and TXT record (keys description, vendorid, typeid, slno, hwver, swver).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Makaretu.Dns;

namespace ZeroConfigManagerLib
{
    public class ZeroConfigManager
    {
        private readonly object sync = new object();
        private readonly HashSet<string> browsed = new HashSet<string>();
        private readonly Dictionary<string, string[]> devices = new Dictionary<string, string[]>();
        private MulticastService mdns;
        private ServiceDiscovery discovery;
        private SynchronizationContext context;

        public event _IZeroConfigEvents_ZeroConfigOnDataChangeEventHandler ZeroConfigOnDataChange;

        /// <summary>
        /// Starts browsing a service type such as "_modbus._tcp.". As with the COM class, events
        /// arrive on the thread that started browsing when it has a synchronization context (the
        /// UI thread).
        /// </summary>
        public void StartBrowse(string serviceType)
        {
            lock (sync)
            {
                context = SynchronizationContext.Current;
                browsed.Add(Key(serviceType));
                if (mdns == null)
                {
                    mdns = new MulticastService();
                    discovery = new ServiceDiscovery(mdns);
                    discovery.ServiceInstanceDiscovered += (s, e) =>
                    {
                        mdns.SendQuery(e.ServiceInstanceName, type: DnsType.SRV);
                        mdns.SendQuery(e.ServiceInstanceName, type: DnsType.TXT);
                    };
                    discovery.ServiceInstanceShutdown += (s, e) => Remove(e.ServiceInstanceName.ToString());
                    mdns.AnswerReceived += (s, e) => OnAnswer(e.Message);
                    mdns.Start();
                }
            }
            discovery.QueryServiceInstances(serviceType.TrimEnd('.'));
        }

        /// <summary>Stops browsing a service type; with none left, the multicast service stops.</summary>
        public void StopBrowse(string serviceType)
        {
            lock (sync)
            {
                browsed.Remove(Key(serviceType));
                if (browsed.Count == 0 && mdns != null)
                {
                    discovery.Dispose();
                    mdns.Stop();
                    mdns = null;
                    discovery = null;
                    devices.Clear();
                }
            }
        }

        private static string Key(string name)
        {
            return name.TrimEnd('.').ToLowerInvariant();
        }

        private string BrowsedType(string instanceName)
        {
            string key = Key(instanceName).Replace(".local", "");
            return browsed.FirstOrDefault(type => key.EndsWith("." + type));
        }

        /// <summary>
        /// A device is reported once its service record and an address for its host are known.
        /// </summary>
        private void OnAnswer(Message message)
        {
            var records = message.Answers.Concat(message.AdditionalRecords).ToList();
            foreach (SRVRecord srv in records.OfType<SRVRecord>())
            {
                string instance = srv.Name.ToString();
                string serviceType;
                lock (sync)
                    serviceType = BrowsedType(instance);
                if (serviceType == null)
                    continue;
                if (srv.TTL == TimeSpan.Zero)
                {
                    Remove(instance);
                    continue;
                }
                ARecord address = records.OfType<ARecord>().FirstOrDefault(a => a.Name == srv.Target);
                if (address == null)
                {
                    mdns?.SendQuery(srv.Target, type: DnsType.A);
                    continue;
                }
                var txt = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string entry in records.OfType<TXTRecord>().Where(t => t.Name == srv.Name).SelectMany(t => t.Strings))
                {
                    int split = entry.IndexOf('=');
                    if (split > 0)
                        txt[entry.Substring(0, split)] = entry.Substring(split + 1);
                }
                string Txt(string name) => txt.TryGetValue(name, out string value) ? value : string.Empty;
                string host = srv.Target.ToString().TrimEnd('.');
                if (host.EndsWith(".local"))
                    host = host.Substring(0, host.Length - 6);
                string[] fields = { host, Txt("description"), address.Address.ToString(), serviceType + ".", srv.Port.ToString(), null, Txt("vendorid"), Txt("typeid"), Txt("slno"), Txt("hwver"), Txt("swver") };
                string status;
                lock (sync)
                {
                    status = !devices.TryGetValue(instance, out string[] known) ? "add" : known.SequenceEqual(fields) ? null : "update";
                    devices[instance] = fields;
                }
                if (status != null)
                    Raise(fields, status);
            }
        }

        private void Remove(string instance)
        {
            string[] fields;
            lock (sync)
            {
                if (!devices.TryGetValue(instance, out fields))
                    return;
                devices.Remove(instance);
            }
            Raise(fields, "delete");
        }

        private void Raise(string[] f, string status)
        {
            SendOrPostCallback raise = _ => ZeroConfigOnDataChange?.Invoke(f[0], f[1], f[2], f[3], f[4], status, f[6], f[7], f[8], f[9], f[10]);
            if (context != null)
                context.Post(raise, null);
            else
                raise(null);
        }
    }
}

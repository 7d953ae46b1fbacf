// Stand-in for the Unity engine's Ping: one real ICMP echo to an IP address
// (System.Net.NetworkInformation.Ping) on a thread of its own, as Unity's native ping waits for no
// managed thread pool. As in Unity, isDone turns true only when a reply comes; a host name (Unity
// takes an IP address only) or no reply leaves it false.
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;

namespace UnityEngine
{
    public sealed class Ping
    {
        volatile bool m_IsDone;

        public Ping(string address)
        {
            IPAddress ip;
            if (!IPAddress.TryParse(address, out ip)) return;
            new Thread(() =>
            {
                try
                {
                    using (var ping = new System.Net.NetworkInformation.Ping())
                        m_IsDone = ping.Send(ip, 4000).Status == IPStatus.Success;
                }
                catch (PingException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public bool isDone { get { return m_IsDone; } }

        /// <summary>Frees the ping; nothing to free here.</summary>
        public void DestroyPing() { }
    }
}

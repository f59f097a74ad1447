using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace CALRIVEX.Lib.ResolveHost
{
    /// <summary>
    /// Turns a host name into an IP address text, waiting no longer than the time given.
    /// </summary>
    public class ClsResolveHostName
    {
        /// <summary>
        /// Sets ip to the host's address (an IPv4 one when it has one) and returns true; an
        /// address given as text is returned as it is. Returns false, leaving ip unchanged, when
        /// the name cannot be resolved within timeoutMs.
        /// </summary>
        public bool ResolveHostName(string host, int timeoutMs, ref string ip)
        {
            if (string.IsNullOrEmpty(host))
            {
                return false;
            }
            IPAddress address;
            if (IPAddress.TryParse(host, out address))
            {
                ip = address.ToString();
                return true;
            }
            try
            {
                Task<IPAddress[]> lookup = Dns.GetHostAddressesAsync(host);
                if (!lookup.Wait(timeoutMs) || lookup.Result.Length == 0)
                {
                    return false;
                }
                IPAddress found = lookup.Result.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)
                    ?? lookup.Result[0];
                ip = found.ToString();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

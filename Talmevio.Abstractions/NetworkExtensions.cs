/*
 * Network helpers that pick a local unicast address for an address family, turn an address and
 * subnet mask into the IpAddressRange of that subnet, and convert an IPv4 address to a big-endian
 * integer. CreateSubnetRange works on bits from GetBits, which yields a byte's bits lowest first.
 * It then uses ToUInt32 to compute the end of the range.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Talmevio.Abstractions
{
    public static class NetworkExtensions
    {
        public static string GetLocalIpAddress(this System.Net.Sockets.AddressFamily addressFamily)
        {
            UnicastIPAddressInformation mostSuitableIp = null;

            // Candidates are addresses of the requested family that are not loopback, on
            // interfaces that are up and have at least one gateway.
            System.Collections.Generic.IEnumerable<UnicastIPAddressInformation> validIpAddresses = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .Select(n => n.GetIPProperties())
                .Where(p => p.GatewayAddresses.Count > 0)
                .SelectMany(p => p.UnicastAddresses)
                .Where(a => a.Address.AddressFamily == addressFamily && !IPAddress.IsLoopback(a.Address));

            // A single candidate is returned directly without ranking.
            if (validIpAddresses.Count() == 1)
            {
                return validIpAddresses.First().Address.ToString();
            }

            // The first DHCP-assigned, DNS-eligible address wins at once. Otherwise a DNS-eligible
            // address is preferred over a non-eligible one, and among equals the first seen is
            // kept.
            foreach (UnicastIPAddressInformation address in validIpAddresses)
            {
                try
                {
                    if (!address.IsDnsEligible)
                    {
                        if (mostSuitableIp == null)
                        {
                            mostSuitableIp = address;
                        }

                        continue;
                    }

                    if (address.PrefixOrigin != PrefixOrigin.Dhcp)
                    {
                        if (mostSuitableIp == null || !mostSuitableIp.IsDnsEligible)
                        {
                            mostSuitableIp = address;
                        }

                        continue;
                    }

                    return address.Address.ToString();
                } catch (Exception)
                {
                    return address.Address.ToString();
                }
            }

            // Returns an empty string, not null, when there are no candidates.
            return mostSuitableIp?.Address.ToString() ?? "";
        }

        public static IpAddressRange CreateSubnetRange(this IPAddress ipAddress, IPAddress subnetMask)
        {
            // Address bits in byte order, each byte's bits lowest first as GetBits yields them.
            List<bool> ipAddressBits = ipAddress.GetAddressBytes().SelectMany(b => b.GetBits()).ToList();
            List<bool> subnetMaskBits = new List<bool>();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            for (int i = 0; i < 4; i++)
            {
                bool[] bits = subnetMaskBytes[i].GetBits().ToArray();
                Array.Reverse(bits);
                subnetMaskBits.AddRange(bits);
            }

            // A mask of all ones has no zero bit, so its prefix is all 32 bits.
            int index = subnetMaskBits.IndexOf(false);
            if (index < 0)
            {
                index = 32;
            }

            BitArray startBits = new BitArray(32, false);
            for (int i = 0; i < 32; i++)
            {
                // Bit i is the (7 - i % 8)th from the top of its byte, so it is kept when that
                // position lies within the prefix.
                startBits[i] = i / 8 * 8 + 7 - i % 8 < index && ipAddressBits[i];
            }

            byte[] bytes = new byte[4];
            startBits.CopyTo(bytes, 0);

            IPAddress start = new IPAddress(bytes);

            byte[] endBytes = BitConverter.GetBytes((uint)(start.ToUInt32() + Math.Pow(2, (32 - index)) - 1));
            // Reversed back into network order for the IPAddress constructor.
            Array.Reverse(endBytes);

            IPAddress end = new IPAddress(endBytes);

            return new IpAddressRange(start, end);
        }

        public static uint ToUInt32(this IPAddress ipAddress)
        {
            var bytes = ipAddress.GetAddressBytes();
            Array.Reverse(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }

        /// <summary>
        /// Yields a byte's eight bits from lowest to highest: 6 gives false, true, true, then five
        /// false.
        /// </summary>
        internal static IEnumerable<bool> GetBits(this byte b)
        {
            for (var i = 0; i < 8; i++)
            {
                yield return b % 2 == 0 ? false : true;
                b = (byte)(b >> 1);
            }
        }
    }
}

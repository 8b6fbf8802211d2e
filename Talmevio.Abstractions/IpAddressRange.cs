/*
 * An inclusive, enumerable range of IPv4 addresses from a start address to an end address.
 * Addresses are compared and counted as big-endian 32-bit integers. The full list is built lazily
 * on first enumeration and reused for every later enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Talmevio.Abstractions
{
    public class IpAddressRange : IEnumerable<IPAddress>
    {
        readonly IPAddress _start;
        readonly IPAddress _end;
        readonly Lazy<List<IPAddress>> _items;

        public IpAddressRange(IPAddress start, IPAddress end)
        {
            _start = start ?? throw new ArgumentNullException("start");
            _end = end ?? throw new ArgumentNullException("end");

            // A start equal to the end is allowed and yields exactly one address.
            if (IpAsInt(_start) > IpAsInt(_end))
            {
                throw new ArgumentException("InvalidRange");
            }

            _items = new Lazy<List<IPAddress>>(() => CreateRange().ToList());
        }

        IEnumerable<IPAddress> CreateRange()
        {
            var start = IpAsInt(_start);
            var end = IpAsInt(_end);

            // Counted as a long, so an end of 255.255.255.255 does not wrap the counter to zero.
            for (var i = (long)start; i <= end; i++)
            {
                yield return CreateIpAddress((uint)i);
            }
        }

        uint IpAsInt(IPAddress ipAddress)
        {
            var bytes = ipAddress.GetAddressBytes();
            Array.Reverse(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }

        private static IPAddress CreateIpAddress(uint ipAddress)
        {
            // Inverse of IpAsInt: the integer's bytes are reversed back into network order.
            byte[] bytes = BitConverter.GetBytes(ipAddress);
            Array.Reverse(bytes);

            return new IPAddress(bytes);
        }

        public IEnumerator<IPAddress> GetEnumerator()
        {
            return _items.Value.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

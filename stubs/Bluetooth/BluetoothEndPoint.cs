// Stands in for BluetoothEndPoint of the Windows Mobile shared source Bluetooth library (missing
// from the vendored copy). It serializes a SOCKADDR_BTH: ushort address family (32), the 64-bit
// device address (little-endian, so BluetoothDevice.Address reversed), the service GUID and a
// 32-bit port left zero, 30 bytes without padding.
using System;
using System.Net;
using System.Net.Sockets;

namespace Microsoft.WindowsMobile.SharedSource.Bluetooth
{
    public class BluetoothEndPoint : EndPoint
    {
        private const AddressFamily BluetoothFamily = (AddressFamily)32;
        private const int AddressOffset = 2;
        private const int ServiceOffset = 10;
        private const int SockAddrSize = 30;

        private byte[] address;
        private Guid service;

        public BluetoothEndPoint(BluetoothDevice device, Guid service)
        {
            this.address = device.Address;
            this.service = service;
        }

        public override AddressFamily AddressFamily
        {
            get { return BluetoothFamily; }
        }

        public override SocketAddress Serialize()
        {
            SocketAddress sa = new SocketAddress(BluetoothFamily, SockAddrSize);
            for (int i = 0; i < this.address.Length && i < 8; i++)
            {
                sa[AddressOffset + i] = this.address[this.address.Length - 1 - i];
            }
            byte[] guid = this.service.ToByteArray();
            for (int i = 0; i < 16; i++)
            {
                sa[ServiceOffset + i] = guid[i];
            }
            return sa;
        }
    }
}

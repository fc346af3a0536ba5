// Stands in for BluetoothEndPoint of the Windows Mobile shared source Bluetooth library (missing
// from the vendored copy). It serializes a SOCKADDR_BTH: ushort address family (32), the 64-bit
// device address (little-endian, so BluetoothDevice.Address reversed), the service GUID and a
// 32-bit port, 30 bytes without padding.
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
        private const int PortOffset = 26;
        private const int SockAddrSize = 30;

        private byte[] address;
        private Guid service;
        private int port;

        public BluetoothEndPoint(BluetoothDevice device, Guid service)
            : this(device.Address, service, 0)
        {
        }

        private BluetoothEndPoint(byte[] address, Guid service, int port)
        {
            this.address = address;
            this.service = service;
            this.port = port;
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
            byte[] port = BitConverter.GetBytes(this.port);
            for (int i = 0; i < 4; i++)
            {
                sa[PortOffset + i] = port[i];
            }
            return sa;
        }

        public override EndPoint Create(SocketAddress socketAddress)
        {
            byte[] address = new byte[6];
            for (int i = 0; i < address.Length; i++)
            {
                address[i] = socketAddress[AddressOffset + address.Length - 1 - i];
            }
            byte[] guid = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                guid[i] = socketAddress[ServiceOffset + i];
            }
            byte[] port = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                port[i] = socketAddress[PortOffset + i];
            }
            return new BluetoothEndPoint(address, new Guid(guid), BitConverter.ToInt32(port, 0));
        }
    }
}

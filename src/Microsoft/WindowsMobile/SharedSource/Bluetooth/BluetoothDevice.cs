/*
 * Describes a remote device by name and address and opens a stream socket to one of its services,
 * chosen by GUID, handing the connection back as a NetworkStream.
 */
namespace Microsoft.WindowsMobile.SharedSource.Bluetooth
{
    using System;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;

    public class BluetoothDevice
    {
        /// <summary>
        /// Both arguments are required; the address array is stored as passed, and Address returns
        /// that same array.
        /// </summary>
        public BluetoothDevice(string name, byte[] address)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            this.name = name;
            this.address = address;
        }

        public string Name
        {
            get { return this.name; }
        }

        public byte[] Address
        {
            get { return this.address; }
        }

        /// <summary>
        /// Returns null instead of throwing on any failure, so callers must check the result; on
        /// success the stream owns the socket, so closing the stream also closes the socket.
        /// </summary>
        public NetworkStream Connect(Guid serviceGuid)
        {
            Socket socket = null;
            try
            {
                socket = new Socket(
                    (AddressFamily)32,
                    SocketType.Stream,
                    ProtocolType.Ggp);

                BluetoothEndPoint endPoint = new BluetoothEndPoint(this, serviceGuid);
                socket.Connect(endPoint);

                return new NetworkStream(socket, true);
            }
            catch
            {
                // A socket that could not connect is closed before giving up.
                if (socket != null)
                {
                    socket.Close();
                }
                return null;
            }
        }

        private string name;
        private byte[] address;
    }
}

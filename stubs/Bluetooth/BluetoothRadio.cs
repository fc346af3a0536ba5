// Stands in for BluetoothRadio and BluetoothRadioMode of the Windows Mobile shared source Bluetooth
// library (the parts the vendored copy lacks). There is no radio here: the mode is kept in memory,
// and the paired devices are the ones stored under
// HKEY_LOCAL_MACHINE\Software\Microsoft\Bluetooth\Device\<address> with a string value "name".
// <address> is the device address as 12 hex digits, most significant byte first, optionally split
// by '-' or ':' (e.g. "0011223344AA" or "00-11-22-33-44-AA"); BluetoothDevice.Address holds those
// six bytes in the same order, so BitConverter.ToString(Address) gives "00-11-22-33-44-AA".
using System;
using System.Collections;
using Microsoft.Win32;

namespace Microsoft.WindowsMobile.SharedSource.Bluetooth
{
    public enum BluetoothRadioMode
    {
        Off = 0,
        On = 1
    }

    public class BluetoothRadio
    {
        private const string DeviceKey = @"Software\Microsoft\Bluetooth\Device";

        private static BluetoothRadioMode mode = BluetoothRadioMode.Off;

        public BluetoothRadio()
        {
        }

        public BluetoothRadioMode BluetoothRadioMode
        {
            get { return mode; }
            set { mode = value; }
        }

        public IEnumerable PairedDevices
        {
            get
            {
                ArrayList devices = new ArrayList();
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(DeviceKey))
                {
                    if (key == null)
                    {
                        return devices;
                    }
                    foreach (string sub in key.GetSubKeyNames())
                    {
                        using (RegistryKey device = key.OpenSubKey(sub))
                        {
                            string name = device.GetValue("name") as string;
                            if (name == null)
                            {
                                continue;
                            }
                            devices.Add(new BluetoothDevice(name, ParseAddress(sub)));
                        }
                    }
                }
                return devices;
            }
        }

        private static byte[] ParseAddress(string text)
        {
            string hex = text.Replace("-", "").Replace(":", "");
            byte[] address = new byte[hex.Length / 2];
            for (int i = 0; i < address.Length; i++)
            {
                address[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return address;
        }
    }
}

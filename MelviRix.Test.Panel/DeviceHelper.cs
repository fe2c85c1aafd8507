using System.Collections.Generic;
using System.Linq;

namespace MelviRix.Test.Panel.Common
{
    /// <summary>
    /// The device types the client offers, and the address it stores for a device: comma-
    /// separated, the communication type first (the server reads a device through the driver
    /// that names its type in the address, README "Devices"):
    ///   Ethernet,host,port              GPIB,,address         USB,parameters,port
    ///   Serial,interface,port,baud rate,parity,stop bits[,station]
    ///   Ethernet,host,port,system no.   (DAQWORX; -1: none)
    ///   Ethernet,host,port,type name[,device address,interval,timeout,option,option,option]
    ///   Serial,interface,port,baud rate,parity,stop bits,type name[,device address,...]
    /// (a device of a driver plug-in, the bracketed part for a Modbus device).
    /// </summary>
    public static class DeviceHelper
    {
        public enum DeviceType
        {
            VZ_20X = 1,
        }

        /// <summary>
        /// A device type of a driver plug-in: its TCP port (negative: reached over serial only).
        /// </summary>
        public struct ModbusDevice
        {
            public int portNo;
            public ModbusDeviceDescription description;
        }

        /// <summary>
        /// options01 "PromiseAutoCAN": the port number is a sample rate; options02: its set-up page
        /// ("http://{0}/...", the host) or tool ({0} the program's folder, {1} host, {2} user name,
        /// {3} user ID, {4} password); options: the names of its option check boxes.
        /// </summary>
        public struct ModbusDeviceDescription
        {
            public string devName;
            public string options01;
            public string options02;
            public string[] options;
        }

        private static readonly Dictionary<int, string> deviceTypeNames = new Dictionary<int, string>()
        {
            { (int)DeviceType.VZ_20X, "YOKOGAWA-VZ20X" },
        };

        /// <summary>
        /// The device types of the drivers (the VZ20X driver's port and set-up tool as it gives them).
        /// </summary>
        public static readonly ModbusDevice[] ModbusDevices =
        {
            new ModbusDevice() { portNo = 34596, description = new ModbusDeviceDescription() { devName = "YOKOGAWA-VZ20X", options01 = "", options02 = "{0}\\Config\\VZConfig\\VZConfig.exe" } },
        };

        /// <summary>
        /// The TCP port of each driver's device type.
        /// </summary>
        public static readonly IDictionary<string, int> DevicePorts = ModbusDevices.ToDictionary(d => d.description.devName, d => d.portNo);

        #region Device types

        public static IEnumerable<string> MakeDeviceTypeList()
        {
            return deviceTypeNames.Values.ToList();
        }

        /// <summary>
        /// 0 for a name that is no device type.
        /// </summary>
        public static int GetDeviceType(string name)
        {
            return deviceTypeNames.FirstOrDefault(t => t.Value == name).Key;
        }

        public static string GetDeviceTypeName(int devType)
        {
            string name;
            return deviceTypeNames.TryGetValue(devType, out name) ? name : "";
        }

        /// <summary>
        /// No DAQWORX device is among the device types.
        /// </summary>
        public static bool IsDAQWORXDevice(int devType)
        {
            return false;
        }

        public static bool IsModbusDevice(int devType)
        {
            return devType == (int)DeviceType.VZ_20X;
        }

        /// <summary>
        /// A device type of a driver plug-in (ModbusDevices).
        /// </summary>
        public static bool IsCustomDevice(int devType)
        {
            return ModbusDevices.Any(d => GetDeviceType(d.description.devName) == devType);
        }

        /// <summary>
        /// The device has a set-up page or tool; the name given is looked for first, then the
        /// type's own.
        /// </summary>
        public static bool IsConfigable(int devType, string devTypeName)
        {
            return ModbusDevices.Any(d => (d.description.devName == devTypeName || d.description.devName == GetDeviceTypeName(devType))
                && !string.IsNullOrEmpty(d.description.options02));
        }

        /// <summary>
        /// The names of the device's option check boxes; null when it has none.
        /// </summary>
        public static string[] GetModbusOptions(string name)
        {
            return ModbusDevices.FirstOrDefault(d => d.description.devName == name).description.options;
        }

        #endregion

        #region Addresses

        public static string MakeAddress(string commType, string host, int port)
        {
            return Join(commType, host, port);
        }

        public static string MakeAddress(string commType, string host, int portNo, int baudRate, string parity, int stop)
        {
            return Join(commType, host, portNo, baudRate, parity, stop);
        }

        /// <summary>
        /// RS-422/RS-485 with the station address serialAddress.
        /// </summary>
        public static string MakeAddress(string commType, string host, int portNo, int baudRate, string parity, int stop, int serialAddress)
        {
            return Join(commType, host, portNo, baudRate, parity, stop, serialAddress);
        }

        public static string MakeDAQWORXAddress(string commType, string host, int port, int system)
        {
            return Join(commType, host, port, system);
        }

        public static string MakeCustomAddress(string commType, string host, int port, string name)
        {
            return Join(commType, host, port, name);
        }

        public static string MakeCustomAddress(string commType, string host, int portNo, int baudRate, string parity, int stop, string name)
        {
            return Join(commType, host, portNo, baudRate, parity, stop, name);
        }

        public static string MakeModbusAddress(string commType, string host, int port, string name, int devAddr, int interval, int timeout,
            string option01, string option02, string option03)
        {
            return Join(commType, host, port, name, devAddr, interval, timeout, option01, option02, option03);
        }

        public static string MakeModbusAddress(string commType, string host, int portNo, int baudRate, string parity, int stop, string name,
            int devAddr, int interval, int timeout, string option01, string option02, string option03)
        {
            return Join(commType, host, portNo, baudRate, parity, stop, name, devAddr, interval, timeout, option01, option02, option03);
        }

        /// <summary>
        /// The address a device of this type starts with, on the host given (Modbus: device
        /// address 1, interval 1000 ms, timeout 10000 ms; serial: COM1, RS-232C, 9600 bps, no
        /// parity, 1 stop bit; GPIB address 1).
        /// </summary>
        public static string MakeDefaultAddress(string commType, int devType, string devTypeName, string host)
        {
            if (commType == "Serial")
            {
                if (IsModbusDevice(devType))
                {
                    return MakeModbusAddress(commType, "RS-232C", 1, 9600, "None", 1, devTypeName, 1, 1000, 10000, "", "", "");
                }
                if (IsCustomDevice(devType))
                {
                    return MakeCustomAddress(commType, "RS-232C", 1, 9600, "None", 1, devTypeName);
                }
                return MakeAddress(commType, "RS-232C", 1, 9600, "None", 1);
            }
            if (commType == "GPIB")
            {
                return IsCustomDevice(devType) ? MakeCustomAddress(commType, "", 1, devTypeName) : MakeAddress(commType, "", 1);
            }

            int port;
            DevicePorts.TryGetValue(devTypeName, out port);
            if (IsModbusDevice(devType))
            {
                return MakeModbusAddress(commType, host, port, devTypeName, 1, 1000, 10000, "", "", "");
            }
            if (IsCustomDevice(devType))
            {
                return MakeCustomAddress(commType, host, port, devTypeName);
            }
            return MakeAddress(commType, host, port);
        }

        public static void ParseAddress(string address, out string commType, out string host, out int portNo)
        {
            string[] f = address.Split(',');
            commType = Text(f, 0);
            host = Text(f, 1);
            portNo = Number(f, 2);
        }

        /// <summary>
        /// serialAddress: the RS-422/RS-485 station address, -1 when the address has none.
        /// </summary>
        public static void ParseAddress(string address, out string commType, out string host, out int portNo, out int baudRate,
            out string parity, out int stop, out int serialAddress)
        {
            string[] f = address.Split(',');
            ParseSerial(f, out commType, out host, out portNo, out baudRate, out parity, out stop);
            serialAddress = (f.Length > 6) ? Number(f, 6) : -1;
        }

        public static void ParseDAQWORXAddress(string address, out string commType, out string host, out int portNo, out int systemNo)
        {
            string[] f = address.Split(',');
            ParseAddress(address, out commType, out host, out portNo);
            systemNo = Number(f, 3);
        }

        public static void ParseCustomAddress(string address, out string commType, out string host, out int portNo, out string name)
        {
            string[] f = address.Split(',');
            ParseAddress(address, out commType, out host, out portNo);
            name = Text(f, 3);
        }

        public static void ParseCustomAddress(string address, out string commType, out string host, out int portNo, out int baudRate,
            out string parity, out int stop, out string devTypeName)
        {
            string[] f = address.Split(',');
            ParseSerial(f, out commType, out host, out portNo, out baudRate, out parity, out stop);
            devTypeName = Text(f, 6);
        }

        public static void ParseModbusAddress(string address, out string commType, out string host, out int portNo, out string name,
            out int addr, out int interval, out int timeout, out string option01, out string option02, out string option03)
        {
            string[] f = address.Split(',');
            ParseCustomAddress(address, out commType, out host, out portNo, out name);
            ParseModbus(f, 4, out addr, out interval, out timeout, out option01, out option02, out option03);
        }

        public static void ParseModbusAddress(string address, out string commType, out string host, out int portNo, out int baudRate,
            out string parity, out int stop, out string devTypeName, out int addr, out int interval, out int timeout,
            out string option01, out string option02, out string option03)
        {
            string[] f = address.Split(',');
            ParseCustomAddress(address, out commType, out host, out portNo, out baudRate, out parity, out stop, out devTypeName);
            ParseModbus(f, 7, out addr, out interval, out timeout, out option01, out option02, out option03);
        }

        private static void ParseSerial(string[] f, out string commType, out string host, out int portNo, out int baudRate,
            out string parity, out int stop)
        {
            commType = Text(f, 0);
            host = Text(f, 1);
            portNo = Number(f, 2);
            baudRate = Number(f, 3);
            parity = Text(f, 4);
            stop = Number(f, 5);
        }

        private static void ParseModbus(string[] f, int first, out int addr, out int interval, out int timeout,
            out string option01, out string option02, out string option03)
        {
            addr = Number(f, first);
            interval = Number(f, first + 1);
            timeout = Number(f, first + 2);
            option01 = Text(f, first + 3);
            option02 = Text(f, first + 4);
            option03 = Text(f, first + 5);
        }

        private static string Join(params object[] fields)
        {
            return string.Join(",", fields);
        }

        /// <summary>
        /// A field the address lacks is empty, or 0 as a number.
        /// </summary>
        private static string Text(string[] fields, int index)
        {
            return (index < fields.Length) ? fields[index] : "";
        }

        private static int Number(string[] fields, int index)
        {
            int value;
            int.TryParse(Text(fields, index), out value);
            return value;
        }

        #endregion
    }
}

/*
 * Builds device address strings with DeviceHelper and parses each back, checking that every field
 * returns unchanged for each connection family: Ethernet Modbus and custom, serial, serial Modbus,
 * DAQWORX and GPIB. The out variables are declared once and reused, so each parse call overwrites
 * what the previous one left.
 */
using MelviRix.Test.Panel.Common;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// The client's device addresses (DeviceHelper): each family's address made and parsed back.
    /// </summary>
    public class DeviceHelperTests
    {
        [Fact]
        public void AnAddressOfEachFamilyIsParsedBackAsItWasMade()
        {
            // Each Parse call assigns every out argument it takes, so values seen in one assert
            // never come from an earlier parse.
            string commType, host, name, parity, option01, option02, option03;
            int port, addr, interval, timeout, baudRate, stop, station, system;

            // a new VZ20X device: the address the server reads it by (its driver's type name and port)
            int vz = DeviceHelper.GetDeviceType("YOKOGAWA-VZ20X");
            // The configurable check passes an empty string as its second argument; the type must
            // count as Modbus, custom and configurable all at once.
            Assert.True(DeviceHelper.IsModbusDevice(vz) && DeviceHelper.IsCustomDevice(vz) && DeviceHelper.IsConfigable(vz, ""));
            string address = DeviceHelper.MakeDefaultAddress("Ethernet", vz, "YOKOGAWA-VZ20X", "10.0.0.5");
            // The default Ethernet address has ten comma-separated fields: family, host, port
            // 34596, type name, address 1, interval 1000, timeout 10000, then three empty options
            // left by the trailing ",,,".
            Assert.Equal("Ethernet,10.0.0.5,34596,YOKOGAWA-VZ20X,1,1000,10000,,,", address);
            // The empty middle option ("a", "", "c") checks that an empty field keeps its position
            // when the address is split.
            address = DeviceHelper.MakeModbusAddress("Ethernet", "10.0.0.5", 502, "YOKOGAWA-VZ20X", 3, 500, 2000, "a", "", "c");
            DeviceHelper.ParseModbusAddress(address, out commType, out host, out port, out name, out addr, out interval, out timeout, out option01, out option02, out option03);
            Assert.Equal(new object[] { "Ethernet", "10.0.0.5", 502, "YOKOGAWA-VZ20X", 3, 500, 2000, "a", "", "c" },
                new object[] { commType, host, port, name, addr, interval, timeout, option01, option02, option03 });
            DeviceHelper.ParseCustomAddress(DeviceHelper.MakeCustomAddress("Ethernet", "10.0.0.6", 34596, "YOKOGAWA-VZ20X"), out commType, out host, out port, out name);
            Assert.Equal(new object[] { "Ethernet", "10.0.0.6", 34596, "YOKOGAWA-VZ20X" }, new object[] { commType, host, port, name });

            // serial: RS-422/485 with its station, RS-232C without (-1), Modbus over serial
            address = DeviceHelper.MakeAddress("Serial", "RS-422/RS-485", 3, 19200, "Odd", 2, 7);
            DeviceHelper.ParseAddress(address, out commType, out host, out port, out baudRate, out parity, out stop, out station);
            Assert.Equal(new object[] { "Serial", "RS-422/RS-485", 3, 19200, "Odd", 2, 7 }, new object[] { commType, host, port, baudRate, parity, stop, station });
            DeviceHelper.ParseAddress(DeviceHelper.MakeAddress("Serial", "RS-232C", 1, 9600, "None", 1), out commType, out host, out port, out baudRate, out parity, out stop, out station);
            // MakeAddress is called without a station here, and the parse yields -1 for it; the
            // family is not compared in this assert.
            Assert.Equal(new object[] { "RS-232C", 1, 9600, "None", 1, -1 }, new object[] { host, port, baudRate, parity, stop, station });
            address = DeviceHelper.MakeModbusAddress("Serial", "RS-232C", 2, 38400, "Even", 1, "YOKOGAWA-VZ20X", 4, 2000, 3000, "", "b", "");
            DeviceHelper.ParseModbusAddress(address, out commType, out host, out port, out baudRate, out parity, out stop, out name, out addr, out interval, out timeout, out option01, out option02, out option03);
            Assert.Equal(new object[] { "Serial", "RS-232C", 2, 38400, "Even", 1, "YOKOGAWA-VZ20X", 4, 2000, 3000, "", "b", "" },
                new object[] { commType, host, port, baudRate, parity, stop, name, addr, interval, timeout, option01, option02, option03 });

            // DAQWORX with no system number, GPIB by its bus address
            DeviceHelper.ParseDAQWORXAddress(DeviceHelper.MakeDAQWORXAddress("Ethernet", "10.0.0.7", 12345, -1), out commType, out host, out port, out system);
            Assert.Equal(new object[] { "Ethernet", "10.0.0.7", 12345, -1 }, new object[] { commType, host, port, system });
            // For GPIB the host is empty and the bus address travels in the port field, 5 here.
            DeviceHelper.ParseAddress(DeviceHelper.MakeAddress("GPIB", "", 5), out commType, out host, out port);
            Assert.Equal(new object[] { "GPIB", "", 5 }, new object[] { commType, host, port });
        }
    }
}

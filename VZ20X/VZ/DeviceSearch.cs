/*
 * Finds devices on the local IPv4 networks by UDP broadcast. StartBroadcastSearch opens a listener
 * on the reply port and arms an asynchronous receive. It then sends a fixed ASCII probe to the
 * broadcast address of every IPv4 address on each interface that is up and is neither loopback nor
 * tunnel. Each reply is handled in UDPCallBack, which drops echoes of the probe, adds every other
 * reply to the device list and arms the next receive. GetSearchedDevices closes the listener and
 * returns a copy of what was collected. One lock guards both the listener and the list, because
 * the callbacks run on other threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;
using MelviRix.Data.Core;
using MelviRix.Log;

namespace MelviRix.Driver.VZ
{
    class DeviceSearch
    {
        /// <summary>
        /// 探すために必要なUDPの待ち受けクライアント
        /// </summary>
        UdpClient udpClient;
        /// <summary>
        /// Held by StartBroadcastSearch, StopBroadcastSearch, UDPCallBack and the copy in
        /// GetSearchedDevices, so that udpClient and devices never change under another thread.
        /// </summary>
        object lockObject = new object();
        /// <summary>
        /// 探しているデバイス。
        /// </summary>
        List<DeviceBasicInfo> devices = new List<DeviceBasicInfo>();

        /// <summary>
        /// ブロードキャストによりデバイスの探索を開始する。
        /// </summary>
        public bool StartBroadcastSearch()
        {
            bool result = false;
            lock (lockObject)
            {
                // Replies are received on the same port the probe is sent to. The sender binds the
                // other port as its source.
                int sendPort = 34595;
                int sourcePort = 34594;
                try
                {
                    //udp受信
                    if (udpClient == null)
                        udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, sendPort));

                    // Receiving starts before the probe goes out, so that fast replies are not
                    // missed.
                    udpClient.BeginReceive(UDPCallBack, null);

                    //ブロードキャスト
                    using (UdpClient send = new UdpClient(new IPEndPoint(IPAddress.Any, sourcePort)))
                    {
                        // a subnet broadcast address is refused without this
                        send.EnableBroadcast = true;
                        // UDPCallBack compares replies against these same bytes to recognise and
                        // discard echoed probes.
                        byte[] sendData = System.Text.Encoding.ASCII.GetBytes("VZero");
                        // One datagram goes to each broadcast address. If no interface qualifies,
                        // nothing is sent and the method still returns true.
                        foreach (IPAddress address in GetBroadcastAddress())
                        {
                            IPEndPoint endPoint = new IPEndPoint(address, sendPort);
                            send.Send(sendData, sendData.Length, endPoint);
                            LogWriter.Instance.WriteToLog(EventLogEntryType.Information, String.Format("Start broadcast in VZ20X.DeviceSearch.StartBroadcastSearch(), IP:{0}.", address.ToString()));
                        }
                        send.Close();
                        // This is reached only after every send has succeeded. Any exception skips
                        // it and leaves the result false.
                        result = true;
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Failed to broadcast in VZ20X.DeviceSearch.StartBroadcastSearch(), Ex:" + ex.Message);
                }
                return result;
            }
        }

        /// <summary>
        /// ブロードキャストによるデバイスの探索を終了し、見つけたデバイスを返す。
        /// </summary>
        public List<DeviceBasicInfo> GetSearchedDevices()
        {
            // Reading the results ends the search. Replies that arrive later are not collected.
            StopBroadcastSearch();
            List<DeviceBasicInfo> infos = new List<DeviceBasicInfo>();
            lock (lockObject)
            {
                // A copy is returned, so the callback can keep adding to the list after this lock
                // is released.
                devices.ForEach(delegate(DeviceBasicInfo d)
                {
                    infos.Add(d);
                });
            }
            return infos;
        }

        /// <summary>
        /// ブロードキャスト受信を終了する。
        /// </summary>
        /// <returns></returns>
        bool StopBroadcastSearch()
        {
            bool result = false;
            lock (lockObject)
            {
                try
                {
                    // Closing the client makes the pending receive complete. Its callback waits
                    // for this lock and then finds udpClient null, so it does nothing. Setting the
                    // field to null also lets a later StartBroadcastSearch bind a fresh client.
                    if (udpClient != null)
                        udpClient.Close();
                    udpClient = null;
                    result = true;
                }
                catch (Exception ex)
                {
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Failed to broadcast in VZ20X.StopSearchResultReceiving. Ex:" + ex.Message);
                }
            }
            // Logged outside the lock, after the state has already changed.
            LogWriter.Instance.WriteToLog(EventLogEntryType.Information, String.Format("Stop broadcast in VZ20X.DeviceSearch.StopBroadcastSearch(), result:{0}.", result));
            return result;
        }

        #region Privates

        private void UDPCallBack(IAsyncResult ar)
        {
            // The same lock as StopBroadcastSearch is held here, so the client cannot be closed
            // while EndReceive runs.
            lock (lockObject)
            {
                // A callback that runs after StopBroadcastSearch sees null here and returns
                // without touching the closed client.
                if (udpClient != null)
                {
                    try
                    {
                        IPEndPoint refEndPoint = new IPEndPoint(IPAddress.Any, 0);
                        // EndReceive fills refEndPoint with the sender's address. The device
                        // address itself is read from the payload by ConvertToDeviceInfo.
                        byte[] data = udpClient.EndReceive(ar, ref refEndPoint);
                        byte[] compData = Encoding.ASCII.GetBytes("VZero");

                        //送信したデータをそのまま返されるクライアントがあり、そのまま処理すると例外が発生する
                        if (data.SequenceEqual(compData))
                        {
                            udpClient.BeginReceive(UDPCallBack, null);

                            return;
                        }

                        // Entries are not checked for duplicates. A device that answers more than
                        // once, for example once per interface that probed it, is listed once per
                        // reply.
                        DeviceBasicInfo info = ConvertToDeviceInfo(data);
                        devices.Add(info);
                        // The next receive is armed only after a reply is handled without error.
                        // After a non-dispose exception, no more replies are collected.
                        udpClient.BeginReceive(UDPCallBack, null);
                    }
                    catch (ObjectDisposedException)
                    {
                        //closeしたので終了。
                    }
                    catch (Exception ex)
                    {
                        LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Failed to broadcast in VZ20X.DeviceSearch.UDPCallBack(), Ex:" + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Only IPv4 unicast addresses are used, with one broadcast address for each. An interface
        /// with two IPv4 addresses produces two entries.
        /// </summary>
        static List<IPAddress> GetBroadcastAddress()
        {
            List<IPAddress> broadcastAddresses = new List<IPAddress>();
            NetworkInterface[] networks = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface network in networks)
            {
                if (network.OperationalStatus == OperationalStatus.Up
                    && network.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && network.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                {
                    IPInterfaceProperties ipProperties = network.GetIPProperties();
                    if (ipProperties != null)
                    {
                        foreach (UnicastIPAddressInformation ipAddr in ipProperties.UnicastAddresses)
                        {
                            if (ipAddr.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                // The address and mask are passed as dotted text and split back
                                // into octets by CreateBroadcastIPV4Addr.
                                byte[] byteAddress = CreateBroadcastIPV4Addr(ipAddr.Address.ToString(), ipAddr.IPv4Mask.ToString());
                                broadcastAddresses.Add(new IPAddress(byteAddress));
                            }
                        }
                    }
                }
            }
            return broadcastAddresses;
        }

        static byte[] CreateBroadcastIPV4Addr(string ip, string mask)
        {
            byte[] addr = new byte[4];
            string[] ipString = ip.Split('.');

            // If the text does not split into four parts, the zero-filled array is returned
            // unchanged.
            if (ipString != null && ipString.Length == 4)
            {
                string[] maskString = mask.Split('.');
                for (int i = 0; i < 4; i++)
                {
                    addr[i] = (byte)((byte.Parse(ipString[i])) | (~(byte.Parse(maskString[i]))));
                }
            }

            return addr;
        }

        static DeviceBasicInfo ConvertToDeviceInfo(byte[] data)
        {
            DeviceBasicInfo info = new DeviceBasicInfo();
            // Only 57-byte replies are parsed. Any other length adds an empty DeviceBasicInfo.
            if (data.Length == 57)
            {
                try
                {
                    byte[] IP = new byte[4];
                    for (int i = 0; i < 4; ++i)
                    {
                        // Each IP octet is stored as a big-endian 16-bit word starting at offset
                        // 32. Only its low byte is kept.
                        UInt16 u = BitConverter.ToUInt16(data, 32 + i * 2);
                        IP[i] = (byte)EndianConvertor.Convert(u);
                    }
                    // The host address comes from the payload, not from the packet's source, so it
                    // is the address the device reports for itself.
                    IPAddress ipAddress = new IPAddress(IP);

                    byte[] modelBytes = new byte[9];
                    // Bytes 40 to 48 hold the model text. It is kept as-is, padding included, in
                    // extraInfo.
                    Array.Copy(data, 40, modelBytes, 0, 9);
                    string modelString = Encoding.ASCII.GetString(modelBytes);

                    info.Name = "YOKOGAWA-VZ20X";
                    // The TCP port 34596 is the same port that VZ20X.GetDriverInfo reports. The
                    // login fields are fixed values.
                    info.connection = new DevConnection()
                    {
                        commType = DevCommType.EthernetTCP,
                        host = ipAddress.ToString(),
                        port = 34596,
                        extraInfo = modelString,
                        userName = "USER1",
                        userId="",
                        password = "USER1"
                    };
                }
                catch (Exception ex)
                {
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Failed to convert UDP packet. Ex:" + ex.Message);
                    // The catch returns an empty DeviceBasicInfo instead of the partly filled one,
                    // and UDPCallBack still adds it to the list.
                    return new DeviceBasicInfo();
                }
            }

            return info;

        }

        #endregion
    }
}

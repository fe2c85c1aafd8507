/*
 * Keeps a process-wide static registry of driver plugins. LoadDrivers scans a Drivers folder next
 * to the entry assembly, loads each DLL and creates an instance of each type exposing IDeviceComm.
 * Types whose GetDriverInfo succeeds and whose id passes IsValid are stored in DriverDict under
 * their type name. CreateDeviceComm(name) later builds a fresh driver from that registry for
 * DeviceBase.Setup. Setup should be called before LoadDrivers, because IsValid reads ProductInfo
 * and EndUserName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ComponentModel;
using MelviRix.Log;

namespace MelviRix.Driver
{
    /// <summary>
    /// 驅動程式相關的工具類別
    /// </summary>
    public class DriverHelper
    {
        #region Field/Property

        /// <summary>
        /// 取得或設定裝置驅動程式的集合
        /// </summary>
        public static Dictionary<string, DriverInfo> DriverDict { get; set; }

        /// <summary>
        /// 取得或設定軟體產品金鑰的內值
        /// </summary>
        public static byte[] ProductInfo { get; set; }

        /// <summary>
        /// 取得或設定使用者名稱
        /// </summary>
        public static string EndUserName { get; set; }

        #endregion Field/Property

        #region Constructor

        /// <summary>
        /// 靜態建構函式
        /// </summary>
        static DriverHelper()
        {
            // Starts all static state non-null, so lookups made before LoadDrivers simply find
            // nothing.
            DriverHelper.DriverDict = new Dictionary<string, DriverInfo>();
            DriverHelper.ProductInfo = new byte[0];
            DriverHelper.EndUserName = "";
        }

        #endregion Constructor

        #region Method

        /// <summary>
        /// 設定此helper會用到的引數
        /// </summary>
        /// <param name="endUserName">使用者名稱</param>
        /// <param name="productInfo">軟體產品金鑰的內值</param>
        public static void Setup(string endUserName, byte[] productInfo)
        {
            DriverHelper.EndUserName = endUserName;
            DriverHelper.ProductInfo = productInfo;
        }

        /// <summary>
        /// 用驅動程式名稱產生驅動類別實例
        /// </summary>
        /// <param name="name">驅動程式名稱</param>
        /// <returns>裝置驅動類別實例</returns>
        public static IDeviceComm CreateDeviceComm(string name)
        {
            IDeviceComm d = null;
            // Keys are short type names, so name must match the driver class's Name exactly.
            if (DriverHelper.DriverDict.ContainsKey(name))
            {
                // Only the Type is stored, so each call creates a new driver instance.
                d = DriverHelper.CreateDeviceComm(DriverHelper.DriverDict[name].Type);
            }

            return d;
        }

        /// <summary>
        /// 用驅動程式類別產生驅動類別實例
        /// </summary>
        /// <param name="type">驅動程式類別</param>
        /// <returns>裝置驅動類別實例</returns>
        public static IDeviceComm CreateDeviceComm(Type type)
        {
            IDeviceComm d = null;
            try
            {
                // Needs a public parameterless constructor; failures are logged and give null, and
                // a type that is not an IDeviceComm also gives null through "as".
                d = Activator.CreateInstance(type) as IDeviceComm;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }

            return d;
        }

        /// <summary>
        /// 載入部署目錄下的驅動程式
        /// </summary>
        public static void LoadDrivers()
        {
            string root = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string driversFolder = Path.Combine(root, "Drivers");
            try
            {
                if (Directory.Exists(driversFolder))
                {
                    List<string> files = Directory.GetFiles(driversFolder, "*.dll").ToList();
                    // Puts MODBUS last and sorts the rest by name; e.g. [MODBUS, B, A] becomes [A,
                    // B, MODBUS]. Since the first type with a given name wins, this order decides
                    // which DLL supplies a duplicated class name.
                    files.Sort((a, b) =>
                    {
                        string aName = Path.GetFileNameWithoutExtension(a);
                        string bName = Path.GetFileNameWithoutExtension(b);
                        int r = 0;
                        if (aName == "MODBUS")
                        {
                            r = 1;
                        }
                        else if (bName == "MODBUS")
                        {
                            r = -1;
                        }
                        else
                        {
                            r = aName.CompareTo(bName);
                        }
                        return r;
                    });
                    foreach (string file in files)
                    {
                        try
                        {
                            Assembly assem = Assembly.LoadFrom(file);
                            if (assem != null)
                            {
                                // GetTypes throws ReflectionTypeLoadException if some types cannot
                                // load, and the whole file is then skipped.
                                Type[] types = assem.GetTypes();
                                for (int i = 0; i < types.Length; i++)
                                {
                                    // The interface is matched by its simple name; abstract
                                    // matches fail in CreateDeviceComm and are logged and skipped.
                                    if (types[i].GetInterface("IDeviceComm") != null)
                                    {
                                        string driverName = types[i].Name;
                                        // The first registration of a type name wins; later ones
                                        // are skipped silently.
                                        if (!DriverHelper.DriverDict.ContainsKey(driverName))
                                        {
                                            // The instance only answers GetDriverInfo and is not
                                            // kept.
                                            IDeviceComm d = DriverHelper.CreateDeviceComm(types[i]);
                                            if (d != null)
                                            {
                                                string[] devTypes = null;
                                                ushort[] portNos = null;
                                                string configUrl = "";
                                                int id = 0;
                                                if (d.GetDriverInfo(out devTypes, out portNos, out configUrl, out id))
                                                {
                                                    // Drivers returning null arrays or failing IsValid
                                                    // are skipped without a log entry.
                                                    if ((devTypes != null) && (portNos != null) && IsValid(id))
                                                    {
                                                        DriverInfo info = new DriverInfo
                                                        {
                                                            Name = driverName,
                                                            SupportedDevicePortNoList = portNos.ToList(),
                                                            SupportedDeviceTypeList = devTypes.ToList(),
                                                            Type = types[i],
                                                            Url = configUrl
                                                        };
                                                        DriverHelper.DriverDict.Add(driverName, info);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (ReflectionTypeLoadException rex)
                        {
                            // Logs the file name, the exception and each loader exception, then
                            // moves on to the next file.
                            LogWriter.Instance.WriteToLog(EventLogEntryType.Information, string.Format("{0} load failed.", file));
                            LogWriter.Instance.WriteToLog(rex);
                            if (rex.LoaderExceptions != null)
                            {
                                foreach (Exception ex in rex.LoaderExceptions)
                                {
                                    LogWriter.Instance.WriteToLog(ex);
                                }
                            }
                            else
                            {
                                LogWriter.Instance.WriteToLog(rex.InnerException);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogWriter.Instance.WriteToLog(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures while listing the folder itself.
                LogWriter.Instance.WriteToLog(ex);
            }
        }

        /// <summary>
        /// Win32 call that adds a folder to the process's native DLL search path.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetDllDirectory(string path);

        /// <summary>
        /// Chooses an x64 or x86 subfolder under the executable's folder by pointer size (8 bytes
        /// means a 64-bit process); it has to run before the native libraries there are loaded. A
        /// failure throws Win32Exception, which carries the last error recorded thanks to
        /// SetLastError.
        /// </summary>
        public static void SetupDllPath()
        {
            // x64 or x86
            string dllPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), IntPtr.Size == 8 ? "x64" : "x86");
            if (!SetDllDirectory(dllPath))
            {
                throw new Win32Exception();
            }
        }

        /// <summary>
        /// 檢查該驅動程式是否有取得授權
        /// </summary>
        /// <param name="id">裝置驅動程式名稱(dll的編號)</param>
        /// <returns>裝置驅動程式是否有取得授權</returns>
        private static bool IsValid(int id)
        {
            // The id minus 40000 is used as a 1-based index into ProductInfo, but only when it is
            // above 30 and within the array. E.g. with 64 bytes and id 40035, offset 35 checks
            // ProductInfo[34] > 0; an empty EndUserName or "DebugUser" also passes in that range.
            int offset = id - 40000;
            if ((DriverHelper.ProductInfo != null) && offset > 30 && offset <= DriverHelper.ProductInfo.Length)
            {
                return (DriverHelper.ProductInfo[offset - 1] > 0 || DriverHelper.EndUserName.Length == 0 || DriverHelper.EndUserName == "DebugUser");
            }
            else
            {
                // Outside that range, only these two ids pass.
                return id == 40051 || id == 40049;
            }
        }

        #endregion Method
    }

    /// <summary>
    /// One registry entry built by LoadDrivers; the constructor defaults keep both lists non-null.
    /// </summary>
    public class DriverInfo
    {
        #region Field/Property

        /// <summary>
        /// 驅動程式的名稱
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 驅動程式的類別
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// 支援裝置類型
        /// </summary>
        public List<string> SupportedDeviceTypeList { get; set; }

        /// <summary>
        /// 支援通訊埠號
        /// </summary>
        public List<ushort> SupportedDevicePortNoList { get; set; }

        /// <summary>
        /// 驅動程式裝置規格的URL位址
        /// </summary>
        public string Url { get; set; }

        #endregion Field/Property

        #region Constructor

        /// <summary>
        /// 建構函式
        /// </summary>
        public DriverInfo()
        {
            Name = "";
            Type = null;
            SupportedDeviceTypeList = new List<string>();
            SupportedDevicePortNoList = new List<ushort>();
            Url = "";
        }

        #endregion Constructor
    }
}

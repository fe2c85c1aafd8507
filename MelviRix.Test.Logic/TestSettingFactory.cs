/*
 * Creates ITestExtendable instances by class name through reflection. Each public overload first
 * scans the executing assembly for a type that implements ITestExtendable and whose simple name
 * equals the requested name, and creates the first one found. Only when nothing matches does it
 * fall back to a private twin that scans each DLL in a Panels folder next to the entry assembly.
 * The overload pairs differ only in the constructor they call: one passes a TestSetting, the other
 * a JToken and a byte array, so a target class must expose the matching constructor.
 */
using MelviRix.Log;
using MelviRix.Test.Base;
using System;
using System.IO;
using System.Reflection;

namespace MelviRix.Test.Logic
{
    public class TestSettingFactory
    {
        //根据工况创建一个工况实例；
        public static ITestExtendable CreateTestSetting(TestSetting setting)
        {
            // Matching is by simple name only, so the namespace is ignored and the first matching
            // type in GetTypes order wins.
            ITestExtendable ret = null;
            string strClassName = setting.ClassName;
            Assembly assembly = Assembly.GetExecutingAssembly();
            Type[] types = assembly.GetTypes();
            for (int i = 0; i < types.Length; i++)
            {
                if (types[i].GetInterface("ITestExtendable") != null && types[i].Name == strClassName)
                {
                    // A matching type without a constructor taking a TestSetting makes
                    // CreateInstance throw here; this path has no catch, so the exception reaches
                    // the caller instead of falling through to the plugin search.
                    ret = Activator.CreateInstance(types[i], setting) as ITestExtendable;
                    break;
                }
            }
            //加载插件！
            if (ret == null)
            {
                ret = CreatePluginTestSetting(setting);
            }
            return ret;
        }
        public static ITestExtendable CreateTestSetting(string className, Newtonsoft.Json.Linq.JToken initData, byte [] ext)
        {
            ITestExtendable ret = null;
            Assembly assembly = Assembly.GetExecutingAssembly();
            Type[] types = assembly.GetTypes();
            for (int i = 0; i < types.Length; i++)
            {
                if (types[i].GetInterface("ITestExtendable") != null && types[i].Name == className)
                {
                    // Same lookup as the TestSetting overload, but the (JToken, byte[])
                    // constructor is called and ext is passed on as given.
                    ret = Activator.CreateInstance(types[i], initData, ext) as ITestExtendable;
                    break;
                }
            }
            //加载插件！
            if (ret == null)
            {
                ret = CreatePluginTestSetting(className, initData, ext);
            }
            return ret;
        }
        private static  ITestExtendable CreatePluginTestSetting(TestSetting setting)
        {
            ITestExtendable ret = null;
            // The folder is resolved from the entry assembly, not the executing one, so it follows
            // the host program's location.
            string pluginFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Panels");
            // Any failure while loading or scanning is logged and yields null; a DLL that fails
            // (native, broken) is logged and passed over, and the search goes on.
            try
            {
                if (Directory.Exists(pluginFolder))
                {
                    string[] dllFiles = Directory.GetFiles(pluginFolder, "*.dll");
                    // The ret == null condition stops at the first DLL that yields an instance;
                    // the order is whatever Directory.GetFiles returns.
                    for (int i = 0; i < dllFiles.Length&&ret==null; i++)
                    {
                        try
                        {
                            Assembly assembly = System.Reflection.Assembly.LoadFile(dllFiles[i]);
                            if (assembly != null)
                            {
                                Type[] types = assembly.GetTypes();
                                for (int j = 0; j < types.Length&& ret == null; j++)
                                {
                                    if (types[j].GetInterface("ITestExtendable") != null && types[j].Name == setting.ClassName)
                                    {
                                        // If this constructor throws, the inner catch logs it and
                                        // the rest of this DLL's types are skipped; the search
                                        // resumes with the next file.
                                        ret = Activator.CreateInstance(types[j], setting) as ITestExtendable;

                                    }
                                }
                            }
                        }
                        catch (Exception exp)
                        {
                            LogWriter.Instance.WriteToLog(exp);
                        }
                    }
                }
            }
            catch(Exception exp)
            {
                LogWriter.Instance.WriteToLog(exp);
            }
            // Null here means the folder was missing, no type matched, or every attempt failed.
            return ret;
        }
        /// <summary>
        /// Plugin lookup for the (JToken, byte[]) overload, with the same folder, order and error
        /// rules as the TestSetting version above.
        /// </summary>
        private static ITestExtendable CreatePluginTestSetting(string className, Newtonsoft.Json.Linq.JToken initData, byte[] ext)
        {
            ITestExtendable ret = null;
            string pluginFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Panels");
            try
            {
                if (Directory.Exists(pluginFolder))
                {
                    string[] dllFiles = Directory.GetFiles(pluginFolder, "*.dll");
                    for (int i = 0; i < dllFiles.Length && ret == null; i++)
                    {
                        try
                        {
                            Assembly assembly = System.Reflection.Assembly.LoadFile(dllFiles[i]);
                            if (assembly != null)
                            {
                                Type[] types = assembly.GetTypes();
                                for (int j = 0; j < types.Length && ret == null; j++)
                                {
                                    if (types[j].GetInterface("ITestExtendable") != null && types[j].Name == className)
                                    {
                                        ret = Activator.CreateInstance(types[j], initData, ext) as ITestExtendable;
                                    }
                                }
                            }
                        }
                        catch (Exception exp)
                        {
                            LogWriter.Instance.WriteToLog(exp);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                LogWriter.Instance.WriteToLog(exp);
            }
            return ret;
        }
    }
}

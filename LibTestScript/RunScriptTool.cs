/*
 * Compiles C# source text into an in-memory assembly and creates a script object from it.
 * CompileCode adds the assemblies that GetReferencedAssemblies finds on disk as references, so
 * compiled scripts can use types from the files beside this library and from the runtime.
 * MakeTestScriptInterface then searches the result for a type implementing ITestScript.
 * CompileCode returns null on compile errors, so callers must check its result before passing it
 * on.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.IO;
using System.Windows.Forms;

namespace MelviRix.Test.Script
{
    public class RunScriptTool
    {
        public static Assembly CompileCode(params string[] sources)
        {
            CSharpCodeProvider csp = new CSharpCodeProvider();
            CompilerParameters cp = new CompilerParameters();
            cp.GenerateExecutable = false;
            cp.GenerateInMemory = true;

            //将当前Assembly所依存的Assembly也添加到编译器中
            foreach (string refAsm in GetReferencedAssemblies())
            {
                cp.ReferencedAssemblies.Add(refAsm);
            }

            // All sources compile as one assembly, so an error in any one of them fails the whole
            // call.
            CompilerResults rs = csp.CompileAssemblyFromSource(cp, sources);

            if (rs.Errors.HasErrors)
            {
                string errorMsg = "";
                // Collects every entry in Errors, warnings included, one per line, into a single
                // message box.
                for(int e=0;e<rs.Errors.Count;e++)
                {
                    errorMsg += rs.Errors[e].ErrorText+"\r\n";
                }
                MessageBox.Show(string.Format("代码编译错误！\r\n{0}", errorMsg));
                return null;
            }
            return rs.CompiledAssembly;
        }

        public static List<string> GetReferencedAssemblies()
        {
            List<string> referencedAssemblies = new List<string>();
            string executingAssemblyDir = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location);
            string runtimeDir = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
            string jsonDllName = Path.Combine(executingAssemblyDir, "Newtonsoft.Json.dll");
            string scriptDllName = Path.Combine(executingAssemblyDir, "LibTestScript.dll");
            string coreDllName = Path.Combine(runtimeDir, "System.Core.dll");
            string systemDllName = Path.Combine(runtimeDir, "System.dll");
            string calcDllName = Path.Combine(executingAssemblyDir, "LibTestCalc.dll");
            // Each path is added only if the file exists, so a missing library is skipped without
            // notice and shows up only as compile errors in scripts that use it.
            if (File.Exists(jsonDllName))
            {
                referencedAssemblies.Add(jsonDllName);
            }
            if (File.Exists(scriptDllName))
            {
                referencedAssemblies.Add(scriptDllName);
            }
            if (File.Exists(coreDllName))
            {
                referencedAssemblies.Add(coreDllName);
            }
            if (File.Exists(systemDllName))
            {
                referencedAssemblies.Add(systemDllName);
            }
            if (File.Exists(calcDllName))
            {
                referencedAssemblies.Add(calcDllName);
            }
            return referencedAssemblies;
        }

        public static ITestScript MakeTestScriptInterface(Assembly script)
        {
            ITestScript scr = null;
            ///进行类型遍历
            foreach (Type t in script.GetExportedTypes())
            {
                foreach (Type i in t.GetInterfaces())
                {
                    ///判断接口类型
                    if (i == typeof(ITestScript))
                    {
                        ///判断构造函数
                        ConstructorInfo ci = t.GetConstructor(Type.EmptyTypes);
                        if (ci != null && ci.IsPublic)
                        {
                            scr = ci.Invoke(null) as ITestScript;
                        }
                    }
                }
            }
            return scr;
        }
    }
}

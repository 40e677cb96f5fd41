/*
 * Starts the WPF application after hooking assembly resolution, so that assemblies the runtime
 * cannot find are loaded from resources embedded in this executable. The handler builds a resource
 * name from the requested name and culture, reads the stream into memory and loads it from bytes;
 * returning null hands the failure back to the runtime.
 */
using System;
using System.IO;
using System.Reflection;

namespace WR3PR
{
    class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // OnResolveAssemblyをApp.Mainの前に処理する様に
            AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;
            // to run the application, call here the Main method of your App class
            App.Main();
        }

        /// <summary>
        /// 他アセンブリでのエラー対応のメソッド
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private static Assembly OnResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            // Only the simple name and culture of the parsed display name are used, so any version
            // or key in the request is ignored.
            AssemblyName assemblyName = new AssemblyName(args.Name);

            // 基本はDLL名.dllだけど
            string assemblyPath = assemblyName.Name + ".dll";

            // CultureInfo持ってるリソースDLLだったら
            if (assemblyName.CultureInfo != null && !assemblyName.CultureInfo.Equals(System.Globalization.CultureInfo.InvariantCulture))
            {
                // CultureInfo名もくっつける（例: ja\HogeLib.dll）
                assemblyPath = string.Format(@"{0}\{1}", assemblyName.CultureInfo, assemblyPath);
            }

            // The resource name must match exactly, e.g. a request for NPOI looks up NPOI.dll, and
            // a null stream means no such resource exists.
            using (Stream stream = currentAssembly.GetManifestResourceStream(assemblyPath))
            {
                if (stream == null)
                {
                    return null;
                }

                byte[] assemblyRawBytes = new byte[stream.Length];
                stream.Read(assemblyRawBytes, 0, assemblyRawBytes.Length);

                return Assembly.Load(assemblyRawBytes);
            }
        }
    }
}

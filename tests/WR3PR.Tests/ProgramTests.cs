/*
 * The embedded assemblies: the resolver loads a package DLL from the exe's resources.
 */
using System;
using System.Reflection;
using NPOI.HSSF.UserModel;
using Xunit;

namespace WR3PR.Tests
{
    public class ProgramTests
    {
        private static Assembly Resolve(string name)
        {
            MethodInfo onResolveAssembly = typeof(Program).GetMethod("OnResolveAssembly", BindingFlags.NonPublic | BindingFlags.Static);
            return (Assembly)onResolveAssembly.Invoke(null, new object[] { null, new ResolveEventArgs(name) });
        }

        [Fact]
        public void OnResolveAssembly_LoadsAnEmbeddedAssemblyFromTheResources()
        {
            Assembly npoi = Resolve(typeof(HSSFWorkbook).Assembly.FullName);

            Assert.Equal("NPOI", npoi.GetName().Name);
            // Loaded from bytes, not from a file.
            Assert.Equal("", npoi.Location);
            Assert.Null(Resolve("Not.Embedded, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));
            // A request by simple name alone carries no culture.
            Assert.Equal("NPOI", Resolve("NPOI").GetName().Name);
        }
    }
}

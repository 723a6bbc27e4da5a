using System.Collections.Generic;
using Xunit;

namespace Program.Tests
{
    /// <summary>Mono keeps HKCU under $HOME/.mono/registry: each process here gets a scratch HOME.</summary>
    public class DeleteRegistryTests
    {
        static string Registry(Scratch home, string code)
        {
            var run = Run.Start("csharp", home.Dir, new Dictionary<string, string> { ["HOME"] = home.Dir },
                "-e", "var key = Microsoft.Win32.Registry.CurrentUser; " + code);
            Assert.Equal(0, run.Code);
            return run.Out.Trim();
        }

        const string ReadBack = @"var q = key.OpenSubKey(@""Software\Quataza""); print(q == null ? ""no key"" : ""values:"" + string.Join("","", q.GetValueNames()));";

        [Fact]
        public void DeletesEveryValueAndKeepsTheKey()
        {
            using (var home = new Scratch())
            {
                Registry(home, @"var q = key.CreateSubKey(@""Software\Quataza""); q.SetValue(""LastClient"", ""4711""); q.SetValue(""Count"", 3); q.CreateSubKey(""Sub"").SetValue(""Keep"", ""1""); q.Close();");
                var run = Run.Mono("DeleteRegistry.exe", home.Dir, new Dictionary<string, string> { ["HOME"] = home.Dir });
                Assert.Equal(0, run.Code);
                Assert.Equal("values:", Registry(home, ReadBack));
            }
        }

        [Fact]
        public void WithoutTheKeyNothingHappens()
        {
            using (var home = new Scratch())
            {
                var run = Run.Mono("DeleteRegistry.exe", home.Dir, new Dictionary<string, string> { ["HOME"] = home.Dir });
                Assert.Equal(0, run.Code);
                Assert.Equal("", run.Err);
                Assert.Equal("no key", Registry(home, ReadBack));
            }
        }
    }
}

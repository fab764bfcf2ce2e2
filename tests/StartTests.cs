using System.IO;
using Core.Src;
using Core.Src.Comm;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in one xUnit collection share HostFixture and never run in parallel, so the static
    /// state they read is not raced.
    /// </summary>
    [Collection("Host")]
    public class StartTests
    {
        private readonly HostFixture host;
        public StartTests(HostFixture host) { this.host = host; }

        [Fact]
        public void Initialize_MakesFolders_ReadsLanguage_ChecksProtection()
        {
            // Nothing is called here. The folders and language must already be in place from the
            // shared fixture's setup.
            Assert.True(Directory.Exists(Path.Combine(host.CoreFolder, "Cache")));
            Assert.True(Directory.Exists(Path.Combine(host.CoreFolder, "Log")));
            // Upgrade is a sibling of the core folder, one level up.
            Assert.True(Directory.Exists(Path.Combine(Path.GetDirectoryName(host.CoreFolder), "Upgrade")));
            Assert.Equal(LangEnum.zh_CHS, Encap.mEncap4Lang.mLangEnum);
            Assert.Equal("VORTEX", Encap.mEncap4Lang.mLangInfo.mSoftwareName);
            Assert.False(Encap.mIsProtected); // the native stand-ins carry no protector's section
        }

        [Fact]
        public void AssemblyResolve_SameAssemblyAskedAgain_GivesItAgain()
        {
            // as the runtime asks for a library of the product's folders once per assembly that references it
            var args = new System.ResolveEventArgs("Newtonsoft.Json, Version=12.0.0.0, Culture=neutral, PublicKeyToken=30ad4fe6b2a6aeed");

            System.Reflection.Assembly first = GlobalFixedConfig.CurrentDomain_AssemblyResolve(null, args);
            System.Reflection.Assembly second = GlobalFixedConfig.CurrentDomain_AssemblyResolve(null, args);

            Assert.Equal("Newtonsoft.Json", first.GetName().Name);
            // The second lookup must return the same loaded instance, not only an assembly with
            // the same name.
            Assert.Same(first, second);
        }
    }
}

using System.IO;
using Core.Src;
using Core.Src.Comm;
using Xunit;

namespace Tests
{
    [Collection("Host")]
    public class StartTests
    {
        private readonly HostFixture host;
        public StartTests(HostFixture host) { this.host = host; }

        [Fact]
        public void Initialize_MakesFolders_ReadsLanguage_ChecksProtection()
        {
            Assert.True(Directory.Exists(Path.Combine(host.CoreFolder, "Cache")));
            Assert.True(Directory.Exists(Path.Combine(host.CoreFolder, "Log")));
            Assert.True(Directory.Exists(Path.Combine(Path.GetDirectoryName(host.CoreFolder), "Upgrade")));
            Assert.Equal(LangEnum.zh_CHS, Encap.mEncap4Lang.mLangEnum);
            Assert.Equal("VORTEX", Encap.mEncap4Lang.mLangInfo.mSoftwareName);
            Assert.False(Encap.mIsProtected); // the native stand-ins carry no protector's section
        }
    }
}

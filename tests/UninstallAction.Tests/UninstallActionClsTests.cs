using System;
using System.Collections;
using System.IO;
using Xunit;

namespace UninstallAction.Tests
{
    /// <summary>
    /// Under Mono, ApplicationData is $XDG_CONFIG_HOME (read at each call), so each test points it
    /// at a temporary folder of its own.
    /// </summary>
    public class UninstallActionClsTests : IDisposable
    {
        private readonly string configHome = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string dataFolder;

        public UninstallActionClsTests()
        {
            Directory.CreateDirectory(configHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            // Guards the user's real data folder where ApplicationData ignores XDG_CONFIG_HOME.
            Assert.Equal(configHome, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            dataFolder = Path.Combine(configHome, "MotoDRPlayer");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Directory.Delete(configHome, true);
        }

        [Fact]
        public void Uninstall_DeletesDataFolderWithItsContent()
        {
            Directory.CreateDirectory(Path.Combine(dataFolder, "Layout"));
            File.WriteAllText(Path.Combine(dataFolder, "Layout", "user.config"), "x");

            new UninstallActionCls().Uninstall(new Hashtable());

            Assert.False(Directory.Exists(dataFolder));
            Assert.True(Directory.Exists(configHome));
        }

        [Fact]
        public void Uninstall_CompletesWhenDataFolderIsMissing()
        {
            new UninstallActionCls().Uninstall(new Hashtable());

            Assert.True(Directory.Exists(configHome));
        }
    }
}

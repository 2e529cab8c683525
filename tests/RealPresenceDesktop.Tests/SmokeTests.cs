using System;
using System.IO;
using RealPresenceDesktop.ServiceEngine;
using Xunit;

namespace RealPresenceDesktop.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void DbManagerStarts()
        {
            string dir = Path.Combine(Path.GetTempPath(), "rpd-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            bool ok = DBManager.Instance.Initialize();
            Assert.True(ok);
            Assert.True(File.Exists(Path.Combine(dir, "RealPresence Desktop", "RPD.s3db")), "db at " + dir);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.View.RPWS;
using Xunit;

namespace RealPresenceDesktop.Tests
{
    /// <summary>
    /// A "drataviawsc:" launch, decoded as App.OnStartup and the running client's WM_COPYDATA path
    /// decode it, with the key the program reads from its built RealPresenceDesktop.exe.config.
    /// </summary>
    public class WebClientLaunchTests : IDisposable
    {
        public WebClientLaunchTests()
        {
            ModelHarness.NewDataFolder();
        }

        public void Dispose()
        {
            ModelHarness.Finish();
        }

        [Fact]
        public void ALaunchIsRefusedAndLoggedWhileTheShippedKeyIsEmptyAndTakenOnceTheKeyIsSet()
        {
            XmlDocument config = new XmlDocument();
            config.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RealPresenceDesktop.exe.config"));
            string shippedKey = ((XmlElement)config.SelectSingleNode("/configuration/appSettings/add[@key='RPWSCallStrShareKey']")).GetAttribute("value");
            Assert.Equal(string.Empty, shippedKey);

            // A token signed with the empty key, which the JWT library itself would accept.
            Dictionary<string, object> payload = new Dictionary<string, object> { { "LobbyCode", "1234" } };
            LogManager.Stop();
            Assert.Null(RPWSCallCommandJWT.Decode(Jose.JWT.Encode(payload, new byte[0], Jose.JwsAlgorithm.HS256), shippedKey));
            Assert.Contains("RPWSCallStrShareKey is not set", File.ReadAllText(Path.Combine(ModelHarness.DataFolder, "log", "RealPresenceDesktop.log")));

            string signed = Jose.JWT.Encode(payload, Encoding.Default.GetBytes("web-service-key"), Jose.JwsAlgorithm.HS256);
            Assert.Equal("1234", RPWSCallCommandJWT.Decode(signed, "web-service-key").LobbyCode);
        }
    }
}

using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SapStandIn;
using Xunit;

namespace SAPAddin.Tests
{
    // The stand-in SAP on the port that SAPAddin.dll.config names, shared by all tests.
    public class Sap : IDisposable
    {
        public JObject Data;
        public readonly SapServer Server;

        public Sap()
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = typeof(SAPInterface_CY).Assembly.Location + ".config" };
            var settings = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).AppSettings.Settings;
            Server = new SapServer(3300 + int.Parse(settings["SAP_SystemNumber"].Value), () => Data);
            Server.Start();
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    // Each test starts from the sample data, calls SAPInterface_CY as the host does and checks
    // what the stand-in received and what came back.
    public partial class SapTests : IClassFixture<Sap>
    {
        private readonly Sap sap;
        private readonly SAPInterface_CY erp = new SAPInterface_CY();

        public SapTests(Sap sap)
        {
            this.sap = sap;
            sap.Data = SapServer.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sap-data.json")));
        }

        private void Answer(string function, string json)
        {
            sap.Data[function] = SapServer.Parse(json);
        }

        // The last call must be to function, with exactly these values.
        private void Sent(string function, string values)
        {
            JObject call = sap.Server.Received.Last();
            Assert.Equal(function, (string)call["function"]);
            Same(values, call["values"]);
        }

        private static void Same(string expected, JToken actual)
        {
            Assert.True(JToken.DeepEquals(SapServer.Parse(expected), actual), actual.ToString(Formatting.None));
        }

        private static JObject Result(string json)
        {
            return SapServer.Parse(json);
        }
    }
}

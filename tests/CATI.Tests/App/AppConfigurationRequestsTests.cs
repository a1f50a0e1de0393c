using System.Reflection;
using System.Threading.Tasks;
using CATI.Tests.Support;
using GarmeRia.AudioRecording.Network;
using GarmeRia.Device.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Network;
using GarmeRia.Network.Common.Services;
using GarmeRia.Network.NetStandard;
using Xunit;

namespace CATI.Tests.App
{
    /// <summary>
    /// The start-up step DownloadAppConfigurations fetches the IP data and the recording settings;
    /// both reach the server through the endpoints the app's settings give.
    /// </summary>
    public class AppConfigurationRequestsTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        /// <summary>Uses the class's server.</summary>
        public AppConfigurationRequestsTests(ServerFixture server) => _server = server;

        private class Auth : IAuthenticationProvider
        {
            public string Token { get; set; }
        }

        /// <summary>A device that answers every property with "test".</summary>
        public class Device : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.ReturnType == typeof(string) ? "test" : null;
        }

        [Fact]
        public async Task IpLookupAndAudioConfigComeFromTheConfiguredServer()
        {
            IRestService rest = new RestServiceNetHttp();

            var ipData = await new RequestIpData(new Auth()).DoRequestAsync(rest, _server.RestUrl.TrimEnd('/') + "/api/ipdata");
            Assert.True(ipData.IsSuccess());
            Assert.Equal("KE", ipData.CountryCode);

            var device = DispatchProxy.Create<IDeviceInfo, Device>();
            var audio = await rest.DoRequestAsync<ResponseAudioConfig>(new RequestAudioConfig(device), _server.RestUrl, new Auth());
            Assert.True(audio.IsSuccess());
            Assert.Equal("VoiceCommunication", audio.AudioSource);
            Assert.Equal(16000, audio.SampleRate);
        }
    }
}

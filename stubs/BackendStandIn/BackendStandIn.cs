// Stand-in for the kiosk's backend (a server that cannot be had here), on this machine:
// - TokenExchangeServer: the token exchange, which turns the signed-in user's token into a Teams
//   calling token and an ad hoc token for that user. A plain stand-in, as for any sign-in service:
//   GET <Url>/<licence>/<client id>/<user id>/<tenant>/<user's token>/<ACS connection string> answers
//   both tokens, valid for an hour; a request without the user's token is refused with 401.
// - Broker: the MQTT broker over TLS, on MQTTnet.Server, with the certificate for localhost that
//   ships beside this file (localhost.crt / localhost.key). It relays what is published to its
//   subscribers. Forwarding a staff member's chat message to the kiosk is the backend's own work:
//   a test does it with Broker.PublishAsync.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Server;

namespace BackendStandIn
{
    public sealed class TokenExchangeServer
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>The address to use in place of the backend's token-exchange address.</summary>
        public string Url { get; }

        /// <summary>The Teams token last issued to each user id.</summary>
        public ConcurrentDictionary<string, string> TeamsTokens { get; } = new ConcurrentDictionary<string, string>();

        public TokenExchangeServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            Url = $"http://127.0.0.1:{port}/api/acsToken";
            _listener.Start();
            _ = Task.Run(ServeAsync);
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                var (status, body) = Exchange(context.Request.RawUrl ?? "");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
                context.Response.Close();
            }
        }

        private (int, string) Exchange(string rawUrl)
        {
            const string prefix = "/api/acsToken/";
            if (!rawUrl.StartsWith(prefix))
                return (404, "{}");
            // The connection string comes last and holds slashes of its own.
            var parts = rawUrl.Substring(prefix.Length).Split('/', 6);
            if (parts.Length < 6 || parts[5].Length == 0)
                return (400, "{\"error\":\"licence, client id, user id, tenant, user's token and connection string expected\"}");
            string userId = parts[2], userToken = parts[4];
            if (userToken.Length == 0)
                return (401, "{\"error\":\"the user's token is missing\"}");

            var expiresOn = DateTimeOffset.UtcNow.AddHours(1);
            string teamsToken = "teams." + Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));
            TeamsTokens[userId] = teamsToken;
            return (200, JsonSerializer.Serialize(new
            {
                adhocIdentityResponse = new { communicationUserId = "8:acs:" + userId },
                adhocTokenResponse = new { token = "adhoc." + Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)), expiresOn },
                teamsAccessToken = new { token = teamsToken, expiresOn },
            }));
        }
    }

    public sealed class Broker
    {
        private MqttServer? _server;
        private readonly X509Certificate2 _certificate;

        /// <summary>The broker's TLS port on localhost; below 32768, as the kiosk keeps its port in a short.</summary>
        public int Port { get; }

        public Broker()
        {
            string folder = AppContext.BaseDirectory;
            _certificate = X509Certificate2.CreateFromPemFile(Path.Combine(folder, "localhost.crt"), Path.Combine(folder, "localhost.key"));
            for (int port = Random.Shared.Next(20000, 32000); ; port++)
            {
                try
                {
                    var probe = new TcpListener(IPAddress.Loopback, port);
                    probe.Start();
                    probe.Stop();
                    Port = port;
                    return;
                }
                catch (SocketException) { }
            }
        }

        /// <summary>Starts listening, unless it is already; after StopAsync it starts again on the same port.</summary>
        public async Task StartAsync()
        {
            if (_server != null)
                return;
            var options = new MqttServerOptionsBuilder()
                .WithoutDefaultEndpoint()
                .WithEncryptedEndpoint()
                .WithEncryptedEndpointBoundIPAddress(IPAddress.Loopback)
                .WithEncryptedEndpointBoundIPV6Address(IPAddress.IPv6Loopback)
                .WithEncryptedEndpointPort(Port)
                .WithTlsEndpointReuseAddress()
                .WithEncryptionCertificate(_certificate)
                .Build();
            _server = new MqttServerFactory().CreateMqttServer(options);
            await _server.StartAsync();
        }

        /// <summary>Stops listening and drops every client, as a broker going down does.</summary>
        public async Task StopAsync()
        {
            await _server!.StopAsync(new MqttServerStopOptions());
            _server.Dispose();
            _server = null;
        }

        /// <summary>The ids of the clients connected now.</summary>
        public async Task<string[]> ClientIdsAsync() => (await _server!.GetClientsAsync()).Select(c => c.Id).ToArray();

        /// <summary>Publishes a message to the topic's subscribers, as the backend does.</summary>
        public Task PublishAsync(string topic, string payload) =>
            _server!.InjectApplicationMessage(new InjectedMqttApplicationMessage(
                new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(payload).Build()) { SenderClientId = "backend" });
    }
}

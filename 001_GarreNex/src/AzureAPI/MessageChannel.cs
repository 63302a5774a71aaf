/*
 * Connects to an MQTT broker over TLS with an embedded client certificate, subscribes to this
 * license's incoming chat topic, and passes each message on as a sender name and text through
 * MqttReceivedMsgAction. UpdateMqttStatusAction reports true once subscribed, and false with an
 * error text on a failed connect or a disconnect. The calls must run in order: construct, then
 * mqttInit to load the certificate and attach the handlers, then mqttCleanConnectAsync. After a
 * disconnect the client tries to reconnect after 3 seconds, until Dispose detaches the handlers.
 */
using GarreNex.Utils;
using MQTTnet;
using MQTTnet.Protocol;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace GarreNex.AzureAPI
{
    public class MessageChannel : IDisposable
    {
        private IMqttClient mqttClient;
        private string _userLoginEmailAddress;
        private X509Certificate2 certificate;
        private string _cryptlexLicense;
        private readonly string _constError;
        public event Action<bool, string> UpdateMqttStatusAction;
        public event Action<string, string> MqttReceivedMsgAction;

        public MessageChannel(string userLoginEmail, IMqttClient mqttClient, string cryptlexLicense)
        {
            _userLoginEmailAddress = userLoginEmail;
            // A "trial" license gets the login email appended, for example "trial_<email>". Each
            // trial user then has a distinct broker username and topic.
            if (cryptlexLicense == "trial")
            {
                _cryptlexLicense = cryptlexLicense + "_" + userLoginEmail;
            }
            else
            {
                _cryptlexLicense= cryptlexLicense;
            }
            
            // A prefix that each failure report puts before the exception text.
            _constError = $"Could not connect Mqtt Broker : ClientID = '{_cryptlexLicense}' Host = {DataValues.mqttHostname}:{DataValues.mqttPort} - ";

            this.mqttClient = mqttClient;

        }

        public void mqttInit()
        {
            using (Stream pfxStream = FnHelpers.GetResourceStream("certs/domain.pfx"))
            {
                using (var memoryStream = new MemoryStream())
                {
                    pfxStream.CopyTo(memoryStream);
                    certificate = new X509Certificate2(memoryStream.ToArray(), "<certificate-password>");
                }
            }

            // Handlers are attached once here. Connect does not attach them, so mqttInit must run
            // first.
            mqttClient.ConnectedAsync += MqttClient_ConnectedAsync;
            mqttClient.ApplicationMessageReceivedAsync += MqttClient_ApplicationMessageReceivedAsync;
            mqttClient.DisconnectedAsync += MqttClient_DisconnectedAsync;
        }

        public async Task mqttCleanConnectAsync()
        {
            // Uses the certificate loaded by mqttInit.
            var certs = new X509Certificate2Collection
                    {
                        certificate
                    };

            try
            {
                string sessionID = _userLoginEmailAddress + "-sessionx";
                // The client ID is the email plus "-sessionx", and the license is the username
                // with no password. Clean session means the broker keeps no subscriptions between
                // connections, which is why MqttClient_ConnectedAsync subscribes on every connect.
                var mqttClientOptions = new MqttClientOptionsBuilder()
                    .WithTcpServer(DataValues.mqttHostname, DataValues.mqttPort)
                    .WithClientId(sessionID)
                    .WithCredentials(_cryptlexLicense, (byte[])null)
                    .WithTlsOptions(o =>
                    {
                        o.UseTls();
                        o.WithAllowUntrustedCertificates(true);
                        o.WithClientCertificates(certs);
                        // Logs any SSL policy and chain errors, and accepts the server certificate
                        // only when there are no policy errors.
                        o.WithCertificateValidationHandler(context =>
                        {
                            LoggingManager.log.Info($"SSL Errors: {context.SslPolicyErrors}");

                            if (context.Chain != null)
                            {
                                foreach (var chainStatus in context.Chain.ChainStatus)
                                {
                                    LoggingManager.log.Info($"Chain Error: {chainStatus.StatusInformation}");
                                }
                            }

                            return context.SslPolicyErrors == SslPolicyErrors.None;
                        });
                    })
                    .WithCleanSession(true)
                    .WithKeepAlivePeriod(TimeSpan.FromSeconds(60.0))
                    .WithWillQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce);

                await mqttClient.ConnectAsync(mqttClientOptions.Build());
            }
            catch (Exception ex)
            {
                // Connect failures are reported through the status event rather than thrown to the
                // caller.
                UpdateMqttStatusAction?.Invoke(false, _constError + ex.Message);
            }
        }

        private async Task MqttClient_ConnectedAsync(MqttClientConnectedEventArgs arg)
        {
            LoggingManager.log.Info("Mqtt Client Connected");

            // Subscribes at QoS 0 to "chat/<license>/incoming", where <license> is the possibly
            // trial-suffixed value from the constructor.
            var mqttSubscribeOptions = await mqttClient.SubscribeAsync("chat/" +_cryptlexLicense+"/incoming", MqttQualityOfServiceLevel.AtMostOnce);

            mqttSubscribeOptions.Items.ToList().ForEach(s => 
                    {
                        LoggingManager.log.Info("subscribed to '" + s.TopicFilter.Topic + "'");
                    });

            // Connected is reported only after the subscription has completed.
            UpdateMqttStatusAction?.Invoke(true, string.Empty);

        }

        private async Task MqttClient_DisconnectedAsync(MqttClientDisconnectedEventArgs arg)
        {
            // arg.Exception can be null, in which case only the prefix is sent.
            UpdateMqttStatusAction?.Invoke(false, _constError + arg.Exception?.Message);

            // Waits 3 s before reconnecting. The check skips the reconnect if a connection was
            // made, or the channel disposed, during the wait.
            await Task.Delay(3000);
            if (mqttClient != null && !mqttClient.IsConnected)
            {
                await mqttClient.ReconnectAsync();
            }
        }

        private async Task MqttClient_ApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs arg)
        {
            LoggingManager.log.Info($"Mqtt Received message on topic: '{arg.ApplicationMessage.Topic}', '{arg.ApplicationMessage.ConvertPayloadToString()}'\n\n");

            // Expects "<prefix>::<sender>_split_content::<text>". For example,
            // "u::sender_split_content::<p>hi</p>" gives sender "sender" and text "hi". A payload
            // missing either separator throws IndexOutOfRangeException from this handler.
            string[] arrStrings = arg.ApplicationMessage.ConvertPayloadToString().Split(new string[] { "_split_content::" }, StringSplitOptions.None);
            string userNameClean = arrStrings[0].Split(new string[] { "::"}, StringSplitOptions.None)[1];
            // Only <p> and </p> tags are stripped, and any text after a second "_split_content::"
            // is dropped.
            string receivedMsgClean = arrStrings[1].Replace("</p>","").Replace("<p>","");

            MqttReceivedMsgAction?.Invoke(userNameClean, receivedMsgClean);
        }

        public void Dispose()
        {
            // Handlers are detached before disconnecting, so the disconnect neither reports an
            // error nor triggers a reconnect. Dispose returns once the disconnect has ended; a
            // failed disconnect is logged and the client is disposed all the same.
            mqttClient.ConnectedAsync -= MqttClient_ConnectedAsync;
            mqttClient.ApplicationMessageReceivedAsync -= MqttClient_ApplicationMessageReceivedAsync;
            mqttClient.DisconnectedAsync -= MqttClient_DisconnectedAsync;
            try
            {
                mqttClient.DisconnectAsync().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error($"Could not disconnect from the Mqtt Broker: {ex.Message}");
            }
            mqttClient.Dispose();
            mqttClient = null;

            LoggingManager.log.Debug("MessageChannel disposed");

        }

    }
}

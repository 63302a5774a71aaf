/*
 * Sets up and keeps alive the calling and chat services for a video contact. createCallClient
 * builds the CallClient, device manager, microphone stream and, if a camera exists, a camera
 * stream; createCallAgent then builds a DirectCallAgentGroup from that client and the current
 * Teams ACS token. startTokenWorker starts loops that renew the ACS tokens and the Graph chat
 * subscription. Each loop publishes its state through observable properties whose change handlers
 * open or close alerts. The network handler cancels these loops on disconnect and restarts them on
 * reconnect. During an active call, MQTT messages from call members that match a relay's open
 * command trigger a door webservice message and a chat confirmation.
 */
using Azure.Communication.Calling.WindowsClient;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using GarreNex.Services;
using GarreNex.Utils;
using GarreNex.Utils.Call;
using GarreNex.ViewModels;
using GarreNex.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using AzureApi = GarreNex.Models.AzureApi;
using System.Threading;
using GarreNex.AzureAPI.Graph;
using WinRT;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Media.Transcoding;
using GarreNex.AzureAPI.Identity;
using GarreNex.Content.HttpResponses.AuthorizationResponses;

namespace GarreNex.AzureAPI.ACS
{
    public partial class CallChatManager : ObservableObject, IDisposable
    {
        /// <summary>
        /// Set by startCallEntry for the duration of a call; while it is null, MqttReceivedMsg
        /// ignores every message.
        /// </summary>
        public VideoContact ActiveContact { get; set; }
        /// <summary>
        /// Replaced with an empty dictionary at the start of each call; its keys are the sender
        /// IDs, besides the active contact's userId, whose MQTT messages are acted on.
        /// </summary>
        public Dictionary<string, string> remoteParticipantDictionary;
        public CallClient callClient { get; private set; }
        public DeviceManager deviceManager { get; set; }
        /// <summary>
        /// Created by createCallClient; cameraStream stays null when the device manager reports no
        /// camera.
        /// </summary>
        public LocalOutgoingAudioStream micStream;
        public LocalOutgoingVideoStream cameraStream;
        
        public DirectCallAgentGroup directCallAgentGroup { get; set; }

        /// <summary>
        /// Holds null, DataValues.startFetching, a DataValues.errorFetching-prefixed message or a
        /// real token; OnCurrentAcsTeamsTokenChanged turns the first three into an alert.
        /// </summary>
        [ObservableProperty]
        string? _currentAcsTeamsToken;

        [ObservableProperty]
        string? _currentAdhocACSToken;

        [ObservableProperty]
        string? _currentChatSubscriptionID;

        [ObservableProperty]
        bool _isMqttConnected;

        /// <summary>
        /// Base of the token-exchange GET URL built in runTeamsTokenPeriodicAsync.
        /// </summary>
        private string _exchangeTokenRestUrl;
        private string _acsConnectionString;
        private string _loginAccount;
        private string _locationDescription;
        /// <summary>
        /// IDs of the most recently scheduled loops; cancelTasks cancels and removes only list
        /// entries carrying one of these IDs.
        /// </summary>
        private Guid _lastTaskTeamsTokenID;
        private Guid _lastTaskChatSubscriptionID;
        private List<OpenRelay> _openRelays;

        private DelegateIdentity _delegateIdentity;

        private string _licenseKey;

        /// <summary>
        /// Written by createCallAgent with the token the current call agent was actually built
        /// from.
        /// </summary>
        public string lastValidAcsTeamsToken { get; set; }

        InternetAvailability _internetAvailability;

        List<CancellableTask> _cancellableTasks;

        private AzureApi.GraphChatSubscriptionPayload _graphChatSubscriptionPayload;

        private string _chatSubscriptionSearchFilter;
        private MessageChannel _messageChannel;
        private string _confirmReceivedText;
        private string _opendoorCommandReminderText;
        private bool _isCallNoChatPermission;
        
        /// <summary>
        /// Only stores settings, wires the optional MQTT channel and loads the reply texts; no call
        /// client, agent or renewal loop exists until createCallClient, createCallAgent and
        /// startTokenWorker are called.
        /// </summary>
        public CallChatManager(List<OpenRelay> openRelays, DelegateIdentity delegateIdentity, string loginAccount, string acsConnectionString, string licenseKey, string exchangeTokenRestUrl,
            AzureApi.GraphChatSubscriptionPayload graphChatSubscriptionPayload, string chatSubscriptionSearchFilter, MessageChannel messageChannel, string locationDescription, bool isCallNoChatPermission)
        {
            _cancellableTasks = new List<CancellableTask>();
            _locationDescription = locationDescription;
            _openRelays = openRelays;
            _loginAccount = loginAccount;
            _delegateIdentity = delegateIdentity;
            _acsConnectionString = acsConnectionString;
            _licenseKey = licenseKey;
            _isCallNoChatPermission = isCallNoChatPermission;
            _graphChatSubscriptionPayload = graphChatSubscriptionPayload;
            _exchangeTokenRestUrl = exchangeTokenRestUrl;
            _chatSubscriptionSearchFilter = chatSubscriptionSearchFilter;

            // Without a message channel, MQTT handling is skipped entirely and IsMqttConnected
            // stays false.
            if (messageChannel != null)
            {
                _messageChannel = messageChannel;
                _messageChannel.UpdateMqttStatusAction += UpdateMqttStatus;
                _messageChannel.MqttReceivedMsgAction += MqttReceivedMsg;
                // Writing the backing field rather than IsMqttConnected raises no property-changed
                // notification for this initial value.
                _isMqttConnected = true;
                _messageChannel.mqttInit();
            }

            // The confirmation text is later checked only for null, while the reminder text is
            // skipped when null or empty.
            _confirmReceivedText = FnHelpers.getTextToIMStaff("DoorCommandAnswer.txt");
            _opendoorCommandReminderText = FnHelpers.getTextToIMStaff("DoorCommandAnnounce.txt");

        }

        /// <summary>
        /// Short-circuit evaluation keeps StartsWith from running on null. A real token closes the
        /// alert, and every other state opens a NoTeamsToken alert carrying the value, so an
        /// "errorFetching - reason" string reaches the alert text.
        /// </summary>
        partial void OnCurrentAcsTeamsTokenChanged(string? value)
        {
            if (value == null || value == DataValues.startFetching || value.StartsWith(DataValues.errorFetching))
            {
                StrongReferenceMessenger.Default.Send(new AlertMessage(new AlertMessage.AlertMessageOpenResult(AlertMessage.AlertMessageType.NoTeamsToken, value)));
            }
            else
            {
                StrongReferenceMessenger.Default.Send(new AlertMessage(new AlertMessage.AlertMessageCloseResult()));
            }
        }

        /// <summary>
        /// Same rule as the Teams token handler, but it raises a NoChatSubscription alert instead.
        /// </summary>
        partial void OnCurrentChatSubscriptionIDChanged(string? value)
        {
            if (value == null || value == DataValues.startFetching || value.StartsWith(DataValues.errorFetching))
            {
                StrongReferenceMessenger.Default.Send(new AlertMessage(new AlertMessage.AlertMessageOpenResult(AlertMessage.AlertMessageType.NoChatSubscription, value)));
            }
            else
            {
                StrongReferenceMessenger.Default.Send(new AlertMessage(new AlertMessage.AlertMessageCloseResult()));
            }
        }

        /// <summary>
        /// Raised by the message channel; a disconnect is logged with its reason and shown as a
        /// NoMqttConnected alert, and a reconnect closes the alert.
        /// </summary>
        public void UpdateMqttStatus(bool isConnected, string reason)
        {
            IsMqttConnected = isConnected;

            if (IsMqttConnected)
            {
                StrongReferenceMessenger.Default.Send(new AlertMessage(new AlertMessage.AlertMessageCloseResult()));
            }
            else
            {
                LoggingManager.log.Error(reason);

                StrongReferenceMessenger.Default.Send(new AlertMessage(new AlertMessage.AlertMessageOpenResult(AlertMessage.AlertMessageType.NoMqttConnected, reason)));
            }
        }

        /// <summary>
        /// Navigates to the call view with a TaskCompletionSource and then waits until that view
        /// completes it. The contact stays marked active the whole time, which is what lets
        /// MqttReceivedMsg act on door commands. The completed bool is stored as isCallDoneInQueue.
        /// </summary>
        public async Task startCallEntry(LayoutParamNavigationService<CallViewModel> callNavigationService, VideoContact videoContact, string displayName)
        {
            TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();

            callNavigationService.Navigate(new CallParams(videoContact, displayName, taskCompletionSource));

            // Reset before ActiveContact is assigned, so once a contact is active the dictionary
            // MqttReceivedMsg reads is the fresh one for this call.
            remoteParticipantDictionary = new Dictionary<string, string>();
            
            // load and play the correct video 
            ActiveContact = videoContact;
            ActiveContact.isActiveCall = true;

            bool isCallDoneInQueue = await taskCompletionSource.Task;
            ActiveContact.isCallDoneInQueue = isCallDoneInQueue;
            ActiveContact.isActiveCall = false;
        }

        private CallDiagnosticsOptions createCallDiagnosticsOptions(string licenseKey, string loginAccount, string locationDescription)
        {

            // Aditional user information, eg. Application - user's Tenant, user's subscription(s)
            var tags = new List<string>() { licenseKey, loginAccount.Replace("@", "-") };

            // Initialize optional diagnostics config
            return new CallDiagnosticsOptions()
            {
                AppName = "HL-" + locationDescription,
                AppVersion = $"{Assembly.GetExecutingAssembly().GetName().Version}",
                Tags = tags,
            };
        }

        /// <summary>
        /// Must run before createCallAgent, which hands callClient to the new call agent.
        /// </summary>
        public async Task createCallClient()
        {
            CallClientOptions options = new CallClientOptions()
            {
                Diagnostics = createCallDiagnosticsOptions(_licenseKey, _loginAccount, _locationDescription),
            };

            callClient = new CallClient(options);

            deviceManager = await callClient.GetDeviceManagerAsync();


            micStream = new LocalOutgoingAudioStream();

            LoggingManager.log.Info($"checking camera..");
            // Only the first camera is used.
            var videoDeviceDetails = deviceManager.Cameras?.FirstOrDefault();
            if (videoDeviceDetails != null)
            {
                LoggingManager.log.Info("Camera is not null");
                // Create outgoing video stream
                cameraStream = new LocalOutgoingVideoStream(videoDeviceDetails);
            }
            else
            {
                LoggingManager.log.Info("Camera is null");
            }

        }

        /// <summary>
        /// Any previous agent group is disposed before a new one is built.
        /// </summary>
        public async Task createCallAgent()
        {
            if (directCallAgentGroup != null)
            {
                directCallAgentGroup.Dispose();
            }

            // The token is read once, so the agent and lastValidAcsTeamsToken get the same value
            // even if the renewal loop changes CurrentAcsTeamsToken during the await.
            var acsTeamsToken = CurrentAcsTeamsToken;
            directCallAgentGroup = new DirectCallAgentGroup(acsTeamsToken);
            await directCallAgentGroup.InitCallAgent(callClient);

            // Recorded only after InitCallAgent has completed, and it is the token the live agent
            // was built with, even if the renewal loop has replaced it meanwhile.
            lastValidAcsTeamsToken = acsTeamsToken;
        }

        //
        // MQTT Directory Methods
        //
        #region
        private async void MqttReceivedMsg(string fromUserID, string msgContent)
        {
            // Handlers attached to the message channel in the constructor; nothing is done unless
            // a contact is set.
            if (ActiveContact == null)
                return;


            // Messages whose sender is the delegate's own Graph identity are dropped.
            if (fromUserID == _delegateIdentity.authResultGraphScope.UniqueId)
                return;

            // Only senders that are the active contact or a key in remoteParticipantDictionary are
            // handled, and only while the call is active.
            if (ActiveContact.isActiveCall)
            {

                // All of the message handlers

                if (ActiveContact.userId.Equals(fromUserID) || remoteParticipantDictionary.ContainsKey(fromUserID))
                {
                    LoggingManager.log.Info($"GarreNex Mqtt Received during the call, participants :" + string.Join("| ",remoteParticipantDictionary.Keys));

                    // Both the message and each command are lowercased and trimmed, so " Open "
                    // matches a command "OPEN". The first relay with a match wins, and the loop
                    // stops there.
                    string msg = msgContent.ToLower().Trim();

                    foreach(var openRelay in _openRelays)
                    {
                        if (openRelay.OpenCommands.Any(x => x.ToLower().Trim() == msg))
                        {
                            // The UI gets a weak "showOpeningDoor" message, and the matching
                            // relay's webservice URL is sent on the strong "callwebservice"
                            // channel.
                            WeakReferenceMessenger.Default.Send(string.Empty, "showOpeningDoor");

                            StrongReferenceMessenger.Default.Send<string, string>(openRelay.webservice.url, "callwebservice");
                            break;
                        }
                    }

                    // The confirmation is sent for every message from a call member, whether or
                    // not it matched a command.
                    if (_confirmReceivedText != null)
                    {
                        try
                        {
                            // A failed send is only logged, so one bad reply does not stop later
                            // messages from being handled.
                            await sendMessageAsync(fromUserID, _confirmReceivedText).ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            LoggingManager.log.Error($"Could not send the confirmation to {fromUserID}: {ex.Message}");
                        }
                    }

                }
            }

        }


        /// <summary>
        /// Sends nothing when the reminder text is null or empty.
        /// </summary>
        public async Task sendDoorCommandReminder(string to_userID)
        {
            if (!string.IsNullOrEmpty(_opendoorCommandReminderText))
                await sendMessageAsync(to_userID, _opendoorCommandReminderText).ConfigureAwait(false);
        }

        /// <summary>
        /// Refreshes the delegate token first and then sends the Graph message with the Graph-scope
        /// access token as that identity.
        /// </summary>
        public async Task sendMessageAsync(string to_userID, string message)
        {
            await _delegateIdentity.updateDelegateTokenAsync(false).ConfigureAwait(false);

            await GraphApiHelper.sendGraphMessageAsync(_delegateIdentity.authResultGraphScope.AccessToken, _delegateIdentity.authResultGraphScope.UniqueId, to_userID, message).ConfigureAwait(false);
        }
        #endregion


        /// <summary>
        /// Waits duetime before doing anything, so network changes during the delay are not seen.
        /// It then subscribes to network changes, does a clean MQTT connect if a channel exists,
        /// and starts the renewal loops. The returned task is not awaitable by callers.
        /// </summary>
        public async void startTokenWorker(TimeSpan duetime, InternetAvailability internetAvailability)
        {
            await Task.Delay(duetime);
            _internetAvailability = internetAvailability;
            _internetAvailability.onNetworkConnectionChanged += _internetAvailability_onNetworkConnectionChanged;

            if (_messageChannel != null)
                await _messageChannel.mqttCleanConnectAsync();

            await scheduleTasks();
        }


        /// <summary>
        /// Cancels any running loops, then starts the Teams token loop and, unless the account has
        /// no chat permission, the chat subscription loop; each gets a 200 ms TimeSpan. Recording
        /// each task's ID before it starts is what later lets cancelTasks find it.
        /// </summary>
        private async Task scheduleTasks()
        {
            cancelTasks();


            CancellableTask acsTeamsTokenTask = new CancellableTask(runTeamsTokenPeriodicAsync, "TeamsACSToken");
            _cancellableTasks.Add(acsTeamsTokenTask);
            _lastTaskTeamsTokenID = acsTeamsTokenTask.ID;

            if (!_isCallNoChatPermission)
            {
                CancellableTask acsChatSubscriptionTask = new CancellableTask(runGraphChatTokenPeriodicAsync, "ChatSubscription");
                _cancellableTasks.Add(acsChatSubscriptionTask);
                _lastTaskChatSubscriptionID = acsChatSubscriptionTask.ID;

                await Task.WhenAll(
                acsTeamsTokenTask.runTaskAsync(TimeSpan.FromMilliseconds(200)),
                acsChatSubscriptionTask.runTaskAsync(TimeSpan.FromMilliseconds(200)));
            }
            else
            {
                await acsTeamsTokenTask.runTaskAsync(TimeSpan.FromMilliseconds(200)).ConfigureAwait(false);
            }

        }

        /// <summary>
        /// Setting both properties to null fires their change handlers, so cancelling always raises
        /// the NoTeamsToken and NoChatSubscription alerts.
        /// </summary>
        private void cancelTasks()
        {
            CurrentAcsTeamsToken = null;
            CurrentChatSubscriptionID = null;

            //loop through the task for ACS and cancel the right one
            for (int i = _cancellableTasks.Count - 1; i >= 0; i--)
            {
                // The index walks backwards so that removing an item does not shift an unvisited
                // one into the current index.
                if (_cancellableTasks[i].ID == _lastTaskChatSubscriptionID || _cancellableTasks[i].ID == _lastTaskTeamsTokenID)
                {
                    _cancellableTasks[i].Cancel();
                    _cancellableTasks.Remove(_cancellableTasks[i]);
                }
            }
        }
        // Called if network becomes disconnected/connected
        async Task _internetAvailability_onNetworkConnectionChanged(bool isConnected)
        {
            if (!isConnected)
                cancelTasks();
            else
                await scheduleTasks();
        }

        /// <summary>
        /// Each pass marks the token as fetching, refreshes the delegate token, and calls the
        /// exchange URL with the path segments: base, license, clientID, ACS-scope UniqueId,
        /// TenantId, AccessToken and connection string. A null response goes through the error
        /// path. On success the loop sleeps until the Teams token's expiry with no buffer; for
        /// example, 3599.2 s remaining rounds up to a 3600 s wait. An expired token gives no wait
        /// and an immediate refetch.
        /// </summary>
        async Task runTeamsTokenPeriodicAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                CurrentAcsTeamsToken = DataValues.startFetching;
                try
                {
                    await _delegateIdentity.updateDelegateTokenAsync(true);
                    // The client ID depends on whether the account has chat permission.
                    var clientID = _isCallNoChatPermission ? DataValues.clientID_Delegate_ACSCall_NoChat : DataValues.clientID_Delegate_ACSCall_Chat;
                    var response = await ApiHelper.MakeGetRequestAsync<ACSTokenApiResponse>("token", $"{_exchangeTokenRestUrl}/{_licenseKey}/{clientID}/{_delegateIdentity.authResultAcsScope.UniqueId}/{_delegateIdentity.authResultAcsScope.TenantId}/{_delegateIdentity.authResultAcsScope.AccessToken}/{_acsConnectionString}", false);

                    if (response == null)
                    {
                        throw new GarreNexException("AAD token retrieved but could not exchange to Teams ACS token");

                    }
                    else
                    {
                        CurrentAcsTeamsToken = response.TeamsAccessToken.Token;
                        CurrentAdhocACSToken = response.AdhocTokenResponse.Token;
                        LoggingManager.log.Info($"Fetch ACS Teams Token succesfully, expired on {response.TeamsAccessToken.ExpiresOn.DateTime.ToLocalTime()}, on UTC {response.TeamsAccessToken.ExpiresOn}");
                        LoggingManager.log.Info($"Fetch ACS Adhoc Token succesfully, expired on {response.AdhocTokenResponse.ExpiresOn.DateTime.ToLocalTime()}, on UTC {response.AdhocTokenResponse.ExpiresOn}, " +
                            $"id=" +
                            $"{response.AdhocIdentityResponse.CommunicationUserId} ");
                        var remainSeconds = Math.Ceiling(response.TeamsAccessToken.ExpiresOn.Subtract(DateTimeOffset.Now).TotalSeconds);

                        if (remainSeconds > 0)
                            await Task.Delay(TimeSpan.FromSeconds(remainSeconds), token);
                    }
                }
                catch (GarreNexException exp)
                {
                    CurrentAcsTeamsToken = DataValues.errorFetching + " - " + exp.Message;
                    LoggingManager.log.Error(exp.Message);
                    // Retries after 30 seconds. Only GarreNexException is caught here. Cancellation
                    // during Task.Delay throws TaskCanceledException, which ends the loop, and any
                    // other exception ends it too.
                    await Task.Delay(TimeSpan.FromSeconds(30), token);
                }
            }
        }

        /// <summary>
        /// Clears the payload id before each attempt. ManageSubscriptionAsync is then given the
        /// Graph-scope token and the shared payload, whose id and expirationDateTime are read back
        /// after a success.
        /// </summary>
        async Task runGraphChatTokenPeriodicAsync(CancellationToken token)
        {

            while (!token.IsCancellationRequested)
            {
                CurrentChatSubscriptionID = DataValues.startFetching;
                _graphChatSubscriptionPayload.id = null;

                try
                {
                    await _delegateIdentity.updateDelegateTokenAsync(false);

                    //background service lambda is expecting the GraphScope Access token and not the AcsScope Access token
                    var success = await GraphApiHelper.ManageSubscriptionAsync(_delegateIdentity.authResultGraphScope.AccessToken, _delegateIdentity.authResultGraphScope.UniqueId,
                    _chatSubscriptionSearchFilter, _graphChatSubscriptionPayload, _loginAccount, _licenseKey);
                    if (!success)
                    {
                        throw new GarreNexException("AAD token retrieved but could not create/renew chat subscription");
                    }
                    else
                    {
                        CurrentChatSubscriptionID = _graphChatSubscriptionPayload.id;
                        LoggingManager.log.Info($"Create/Renew chat subscription successfully, expired on {_graphChatSubscriptionPayload.expirationDateTime.DateTime.ToLocalTime()}, on UTC {_graphChatSubscriptionPayload.expirationDateTime}");

                        // Renews 180 s before expiry: 3600.4 s remaining gives ceiling 3601 minus
                        // 180, a 3421 s wait. With under 180 s left, it renews at once.
                        var remainSeconds = Math.Ceiling(_graphChatSubscriptionPayload.expirationDateTime.Subtract(DateTimeOffset.Now).TotalSeconds) - 180; //give buffer
                        if (remainSeconds > 0)
                            await Task.Delay(TimeSpan.FromSeconds(remainSeconds), token);

                    }
                }
                catch (GarreNexException exp)
                {
                    CurrentChatSubscriptionID = DataValues.errorFetching + " - " + exp.Message;
                    LoggingManager.log.Error(exp.Message);
                    // Same retry rule as the Teams token loop: 30 seconds after an
                    // GarreNexException, while cancellation or any other exception ends the loop.
                    await Task.Delay(TimeSpan.FromSeconds(30), token);
                }
            }
        }


        /// <summary>
        /// Stops the renewal loops and detaches from the network and MQTT events before disposing
        /// the channel; the call client and agent are released separately by DisposeCallResource.
        /// </summary>
        public void Dispose()
        {
            cancelTasks();

            if (_internetAvailability != null)
            {
                _internetAvailability.onNetworkConnectionChanged -= _internetAvailability_onNetworkConnectionChanged;
                _internetAvailability = null;
            }

            if (_messageChannel != null)
            {
                _messageChannel.UpdateMqttStatusAction -= UpdateMqttStatus;
                _messageChannel.MqttReceivedMsgAction -= MqttReceivedMsg;
                _messageChannel.Dispose();
            }

            _messageChannel = null;

        }

        /// <summary>
        /// Runs on a thread-pool thread and disposes the agent group before the CallClient it was
        /// initialised with. The final WaitForPendingFinalizers blocks that thread until pending
        /// finalizers have run.
        /// </summary>
        public async Task DisposeCallResource()
        {
            await Task.Run(() =>
            {
                if (directCallAgentGroup != null)
                {
                    directCallAgentGroup.Dispose();
                }
                directCallAgentGroup = null;

                if (callClient != null)
                    callClient.Dispose();

                LoggingManager.log.Debug($"CallChatManager disposed");

                GC.WaitForPendingFinalizers();
            });
        }
    }
}

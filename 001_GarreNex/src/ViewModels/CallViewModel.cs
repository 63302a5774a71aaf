/*
 * Drives the screen of one outgoing Teams call. The constructor fills in the contact name and
 * status, listens for the door-opening message and starts the call in the background.
 * startCallAsync then waits for either the timeout or a cancellation. Call_StateChanged reacts to
 * connection and disconnection, and Call_RemoteParticipantsUpdated keeps CallChatManager's
 * participant dictionary in step with the call. Timeout, failure, disconnection and HangUp all
 * lead to endCallAsync, which does its work only once.
 */
using Azure.Communication.Calling.WindowsClient;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using GarreNex.AzureAPI.ACS;
using GarreNex.Models;
using GarreNex.Services;
using GarreNex.Store;
using GarreNex.Utils;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace GarreNex.ViewModels
{
    /// <summary>
    /// Runs one call to a contact: places it, lets the contact's side send door commands while it
    /// lasts, and ends it on timeout, on the staff hanging up or on the visitor's hang-up. The
    /// CallParams' TaskCompletionSource then tells CallChatManager whether the call was answered.
    /// </summary>
    public partial class CallViewModel : BaseViewModel
    {
        [ObservableProperty]
        private string _contactName;

        [ObservableProperty]
        private string _callStatus;

        [ObservableProperty]
        private bool _isShowOpeningDoor;

        /// <summary>
        /// Built from the local time to the millisecond, so view models created at least a
        /// millisecond apart get different tokens.
        /// </summary>
        public string weakRefMessengerToken;

        private readonly IServiceProvider _serviceProvider;
        private readonly CallParams _callParams;
        private readonly CallChatManager _callChatManager;
        /// <summary>
        /// Cancelled when the call is answered, when it ends and on Dispose; any of these ends the
        /// timeout wait in startCallAsync.
        /// </summary>
        private readonly CancellationTokenSource _timeout = new CancellationTokenSource();
        private TeamsCall? _call;
        /// <summary>
        /// Becomes the call's result: it is true only once the call has reached Connected.
        /// </summary>
        private bool _isAnswered;
        /// <summary>
        /// Stays 0 until endCallAsync has started, then becomes 1; it is an int so that Interlocked
        /// can swap it.
        /// </summary>
        private int _isEnded;

        public CallViewModel(IServiceProvider serviceProvider, object callParams) : base(serviceProvider)
        {
            _serviceProvider = serviceProvider;
            _callParams = (CallParams)callParams;
            _callChatManager = serviceProvider.GetRequiredService<CallChatManager>();
            weakRefMessengerToken = "CallVM" + DateTime.Now.ToLocalTime()
                .ToString("yyyyMMdd_HH:mm:ss.fff", CultureInfo.InvariantCulture);

            ContactName = _callParams.DisplayName;
            CallStatus = LanguageStore.CurrentLanguageFileElements.CallingStatus_Ringing;

            // Sent by CallChatManager when a door command from the call's side opened a relay.
            WeakReferenceMessenger.Default.Register<string, string>(this, "showOpeningDoor", (r, m) =>
                FnHelpers.invokeIfNecessary(() =>
                {
                    IsShowOpeningDoor = true;
                    CallStatus = LanguageStore.CurrentLanguageFileElements.CallingStatus_DoorOpening;
                }));

            // Not awaited, so the constructor returns at once; startCallAsync catches its own
            // exceptions.
            _ = startCallAsync();
        }

        private async Task startCallAsync()
        {
            try
            {
                // A call agent is created before each call, and the microphone and camera streams
                // read below come from CallChatManager.
                await _callChatManager.createCallAgent();
                var options = new StartTeamsCallOptions()
                {
                    OutgoingAudioOptions = new OutgoingAudioOptions() { Stream = _callChatManager.micStream }
                };
                // Video is sent only when CallChatManager has a camera stream; otherwise the call
                // is audio only.
                if (_callChatManager.cameraStream != null)
                {
                    options.OutgoingVideoOptions = new OutgoingVideoOptions() { Streams = new OutgoingVideoStream[] { _callChatManager.cameraStream } };
                }

                _call = await _callChatManager.directCallAgentGroup.DirectCallAgent.StartCallAsync(
                    new MicrosoftTeamsUserCallIdentifier(_callParams.VideoContact.userId), options);
                // The handlers attach after the call object is returned, so only state changes
                // from then on reach them.
                _call.StateChanged += Call_StateChanged;
                _call.RemoteParticipantsUpdated += Call_RemoteParticipantsUpdated;
                LoggingManager.log.Info($"Calling {_callParams.VideoContact.email}");

                // Example: with CallTimeoutInSeconds at 30, an unanswered call is ended after 30
                // s. An answer or an earlier end cancels the delay instead, and control lands in
                // the TaskCanceledException catch.
                await Task.Delay(TimeSpan.FromSeconds(SettingStore.AppSettings.CallTimeoutInSeconds), _timeout.Token);
                LoggingManager.log.Info($"No answer from {_callParams.VideoContact.email} in {SettingStore.AppSettings.CallTimeoutInSeconds} s");
                await endCallAsync();
            }
            catch (TaskCanceledException)
            {
                // Answered or already ended.
            }
            catch (Exception ex)
            {
                // This also covers failures of createCallAgent or StartCallAsync; in that case
                // _call is still null.
                LoggingManager.log.Error($"Call to {_callParams.VideoContact.email} failed: {ex}");
                await endCallAsync();
            }
        }

        private async void Call_StateChanged(object? sender, PropertyChangedEventArgs e)
        {
            // _call is set before this handler is attached, so it is never null here.
            var state = _call!.State;
            if (state == CallState.Connected)
            {
                // Set first, so that a later endCallAsync reports the call as answered.
                _isAnswered = true;
                _timeout.Cancel();
                FnHelpers.invokeIfNecessary(() => CallStatus = LanguageStore.CurrentLanguageFileElements.CallingStatus_Connected);
                try
                {
                    // A failed reminder is only logged, and the connected call goes on.
                    await _callChatManager.sendDoorCommandReminder(_callParams.VideoContact.userId);
                }
                catch (Exception ex)
                {
                    LoggingManager.log.Error($"Could not send the door command reminder: {ex.Message}");
                }
            }
            else if (state == CallState.Disconnected)
            {
                await endCallAsync();
            }
        }

        private void Call_RemoteParticipantsUpdated(object? sender, ParticipantsUpdatedEventArgs e)
        {
            // Chat commands count only from the contact and from the participants of the running call.
            foreach (var participant in e.AddedParticipants)
            {
                // Participants that are not Teams users are skipped, and a repeated user id
                // overwrites its display name.
                if (participant.Identifier is MicrosoftTeamsUserCallIdentifier teamsUser)
                    _callChatManager.remoteParticipantDictionary[teamsUser.UserId] = participant.DisplayName;
            }
            foreach (var participant in e.RemovedParticipants)
            {
                // Removing a user id that was never added does nothing.
                if (participant.Identifier is MicrosoftTeamsUserCallIdentifier teamsUser)
                    _callChatManager.remoteParticipantDictionary.Remove(teamsUser.UserId);
            }
        }

        [RelayCommand]
        public async Task HangUp()
        {
            await endCallAsync();
        }

        /// <summary>
        /// Runs once: hangs up, releases the call, goes home and only then completes the call entry,
        /// so that the next call of a queue is not popped by the way home.
        /// </summary>
        private async Task endCallAsync()
        {
            // Timeout, HangUp, disconnection and a failed start can all call this; only the first
            // caller gets past the swap.
            if (Interlocked.Exchange(ref _isEnded, 1) == 1)
                return;
            _timeout.Cancel();
            FnHelpers.invokeIfNecessary(() => CallStatus = LanguageStore.CurrentLanguageFileElements.CallingStatus_Ended);

            if (_call != null)
            {
                // The handlers come off before hanging up, so the Disconnected state that
                // HangUpAsync causes does not call back into this method.
                _call.StateChanged -= Call_StateChanged;
                _call.RemoteParticipantsUpdated -= Call_RemoteParticipantsUpdated;
                // A call that is already Disconnected is not hung up again.
                if (_call.State != CallState.Disconnected)
                    await _call.HangUpAsync(new HangUpOptions());
            }
            await _callChatManager.DisposeCallResource();

            FnHelpers.invokeIfNecessary(() =>
            {
                var historyStore = _serviceProvider.GetRequiredService<HistoryStackStore<BaseViewModel>>();
                // The value passed is one less than the history's item count: with Home,
                // Registration and Call in the history, it is 2.
                new BackNavigationService(_serviceProvider, historyStore.Items.Count - 1).Navigate();
            });
            // TrySetResult is used because the source may already be completed. The result is
            // false after a timeout, a failure or a hang-up before the call connected.
            _callParams.TaskCompletionCallSource.TrySetResult(_isAnswered);
        }

        public override void Dispose()
        {
            // Unregistering stops "showOpeningDoor" messages from reaching this view model.
            // Cancelling the timeout ends startCallAsync's wait without calling endCallAsync.
            base.Dispose();
            WeakReferenceMessenger.Default.UnregisterAll(this);
            _timeout.Cancel();
        }
    }
}

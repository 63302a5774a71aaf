// Stand-in for the Azure Communication Services calling SDK for Windows (not served; behind it a
// calling service, a camera and a microphone). Only the members that the kiosk calls, shaped so
// that the same code builds against the real SDK on Windows. There is no camera, and a placed
// call rings and stays unanswered: the remote side answers, joins or hangs up only through the
// Remote* members, which a test calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Azure.Communication.Calling.WindowsClient
{
    public class CallDiagnosticsOptions
    {
        public string? AppName { get; set; }
        public string? AppVersion { get; set; }
        public IList<string> Tags { get; set; } = new List<string>();
    }

    public class CallClientOptions
    {
        public CallDiagnosticsOptions? Diagnostics { get; set; }
    }

    public class CallTokenRefreshOptions
    {
        /// <summary>
        /// proactiveRefresh is ignored in this stub, and no token is ever refreshed.
        /// </summary>
        public CallTokenRefreshOptions(bool proactiveRefresh) { }
    }

    public class CallTokenCredential
    {
        internal string Token { get; }

        public CallTokenCredential(string token, CallTokenRefreshOptions options)
        {
            if (string.IsNullOrEmpty(token))
                throw new ArgumentException("A token is needed", nameof(token));
            Token = token;
        }
    }

    public class VideoDeviceDetails
    {
        public string Id { get; }
        public string Name { get; }

        public VideoDeviceDetails(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }

    public class DeviceManager
    {
        /// <summary>No camera is attached here.</summary>
        public IReadOnlyList<VideoDeviceDetails> Cameras { get; } = new List<VideoDeviceDetails>();
    }

    public abstract class OutgoingAudioStream { }

    public class LocalOutgoingAudioStream : OutgoingAudioStream { }

    public abstract class OutgoingVideoStream { }

    public class LocalOutgoingVideoStream : OutgoingVideoStream
    {
        /// <summary>
        /// The camera passed in is ignored here, and no video is captured.
        /// </summary>
        public LocalOutgoingVideoStream(VideoDeviceDetails videoDeviceDetails) { }
    }

    public class OutgoingAudioOptions
    {
        public OutgoingAudioStream? Stream { get; set; }
    }

    public class OutgoingVideoOptions
    {
        public IList<OutgoingVideoStream> Streams { get; set; } = new List<OutgoingVideoStream>();
    }

    public class StartTeamsCallOptions
    {
        public OutgoingAudioOptions? OutgoingAudioOptions { get; set; }
        public OutgoingVideoOptions? OutgoingVideoOptions { get; set; }
    }

    public class CallAgentOptions { }

    public class HangUpOptions { }

    public abstract class CallIdentifier { }

    public class MicrosoftTeamsUserCallIdentifier : CallIdentifier
    {
        public string UserId { get; }

        public MicrosoftTeamsUserCallIdentifier(string userId)
        {
            UserId = userId;
        }
    }

    public enum CallState
    {
        None,
        Connecting,
        Ringing,
        Connected,
        Disconnecting,
        Disconnected,
    }

    public class PropertyChangedEventArgs : EventArgs { }

    public class RemoteParticipant
    {
        public CallIdentifier Identifier { get; }
        public string DisplayName { get; }

        public RemoteParticipant(CallIdentifier identifier, string displayName)
        {
            Identifier = identifier;
            DisplayName = displayName;
        }
    }

    public class ParticipantsUpdatedEventArgs : EventArgs
    {
        public IReadOnlyList<RemoteParticipant> AddedParticipants { get; }
        public IReadOnlyList<RemoteParticipant> RemovedParticipants { get; }

        public ParticipantsUpdatedEventArgs(IReadOnlyList<RemoteParticipant> added, IReadOnlyList<RemoteParticipant> removed)
        {
            AddedParticipants = added;
            RemovedParticipants = removed;
        }
    }

    public abstract class CommonCall
    {
        private readonly List<RemoteParticipant> _remoteParticipants = new List<RemoteParticipant>();

        public CallState State { get; private set; } = CallState.None;
        public IReadOnlyList<RemoteParticipant> RemoteParticipants => _remoteParticipants.ToList();
        public OutgoingAudioStream? OutgoingAudioStream { get; }
        public IReadOnlyList<OutgoingVideoStream> OutgoingVideoStreams { get; }

        public event EventHandler<PropertyChangedEventArgs>? StateChanged;
        public event EventHandler<ParticipantsUpdatedEventArgs>? RemoteParticipantsUpdated;

        internal CommonCall(RemoteParticipant callee, OutgoingAudioStream? audio, IEnumerable<OutgoingVideoStream> video)
        {
            _remoteParticipants.Add(callee);
            OutgoingAudioStream = audio;
            OutgoingVideoStreams = video.ToList();
        }

        internal void SetState(CallState state)
        {
            if (State == state)
                return;
            State = state;
            StateChanged?.Invoke(this, new PropertyChangedEventArgs());
        }

        /// <summary>
        /// In this stub the call passes through Disconnecting to Disconnected synchronously, before
        /// the Task returns, whereas in the SDK the end of the call is reported by the service
        /// afterwards.
        /// </summary>
        public Task HangUpAsync(HangUpOptions options)
        {
            if (State != CallState.Disconnected)
            {
                SetState(CallState.Disconnecting);
                SetState(CallState.Disconnected);
            }
            return Task.CompletedTask;
        }

        /// <summary>The staff member called picks up.</summary>
        public void RemoteAnswers()
        {
            // RemoteAnswers and the other Remote* members do not exist in the SDK. Here they let a
            // test play the remote side, and an answer counts only while the call is Ringing.
            if (State == CallState.Ringing)
                SetState(CallState.Connected);
        }

        /// <summary>Someone else joins the call (for example a colleague the staff member adds).</summary>
        public void RemoteParticipantJoins(string userId, string displayName)
        {
            var participant = new RemoteParticipant(new MicrosoftTeamsUserCallIdentifier(userId), displayName);
            _remoteParticipants.Add(participant);
            RemoteParticipantsUpdated?.Invoke(this, new ParticipantsUpdatedEventArgs(new[] { participant }, Array.Empty<RemoteParticipant>()));
        }

        /// <summary>The remote side hangs up, which ends the call.</summary>
        public void RemoteHangsUp()
        {
            if (State != CallState.Disconnected)
                SetState(CallState.Disconnected);
        }
    }

    public class TeamsCall : CommonCall
    {
        internal TeamsCall(RemoteParticipant callee, OutgoingAudioStream? audio, IEnumerable<OutgoingVideoStream> video)
            : base(callee, audio, video) { }
    }

    public abstract class CommonCallAgent : IDisposable
    {
        public bool IsDisposed { get; private set; }

        internal CallTokenCredential Credential { get; }

        internal CommonCallAgent(CallTokenCredential credential)
        {
            Credential = credential;
        }

        protected void ThrowIfDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        public virtual void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class TeamsCallAgent : CommonCallAgent
    {
        private readonly List<TeamsCall> _calls = new List<TeamsCall>();

        public IReadOnlyList<TeamsCall> Calls => _calls.ToList();

        internal TeamsCallAgent(CallTokenCredential credential) : base(credential) { }

        /// <summary>Places a call to a Teams user: it rings until the remote side answers or hangs up.</summary>
        public Task<TeamsCall> StartCallAsync(MicrosoftTeamsUserCallIdentifier userIdentifier, StartTeamsCallOptions options)
        {
            ThrowIfDisposed();
            var call = new TeamsCall(new RemoteParticipant(userIdentifier, userIdentifier.UserId),
                options.OutgoingAudioOptions?.Stream,
                options.OutgoingVideoOptions?.Streams ?? Enumerable.Empty<OutgoingVideoStream>());
            _calls.Add(call);
            call.SetState(CallState.Connecting);
            call.SetState(CallState.Ringing);
            return Task.FromResult(call);
        }

        public override void Dispose()
        {
            _calls.ForEach(c => c.HangUpAsync(new HangUpOptions()));
            base.Dispose();
        }
    }

    public class CallAgent : CommonCallAgent
    {
        internal CallAgent(CallTokenCredential credential) : base(credential) { }
    }

    public class CallClient : IDisposable
    {
        /// <summary>
        /// The options are ignored in this stub.
        /// </summary>
        public CallClient(CallClientOptions options) { }

        public Task<DeviceManager> GetDeviceManagerAsync() => Task.FromResult(new DeviceManager());

        public Task<TeamsCallAgent> CreateTeamsCallAgentAsync(CallTokenCredential tokenCredential) =>
            Task.FromResult(new TeamsCallAgent(tokenCredential));

        /// <summary>
        /// The options are ignored, and the agent is made at once without contacting any service.
        /// </summary>
        public Task<CallAgent> CreateCallAgentAsync(CallTokenCredential tokenCredential, CallAgentOptions options) =>
            Task.FromResult(new CallAgent(tokenCredential));

        /// <summary>
        /// Does nothing in this stub.
        /// </summary>
        public void Dispose() { }
    }
}

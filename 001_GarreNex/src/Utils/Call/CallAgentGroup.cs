/*
 * Wraps the creation and disposal of an Azure Communication Services call agent around one auth
 * token. The base class builds a CallTokenCredential from the token in its constructor; each
 * subclass's InitCallAgent hands that credential to the given CallClient to create its own agent
 * type, keeps it, and returns it as a CommonCallAgent. Dispose releases the agent, then clears the
 * token and credential.
 */
using Azure.Communication.Calling.WindowsClient;

using System;
using System.Threading.Tasks;

namespace GarreNex.Utils.Call
{
    #region declaration
    public abstract class CallAgentGroup : IDisposable
    {
        #region public
        public abstract Task<CommonCallAgent> InitCallAgent(CallClient callClient);

        public virtual void Dispose()
        {
            TokenCredential = null;
            AuthToken = null;
        }
        #endregion

        #region private
        protected string AuthToken;
        protected CallTokenCredential TokenCredential;
        /// <summary>
        /// Expression-bodied, so every read builds a new options object; it is read once, in the
        /// constructor.
        /// </summary>
        private CallTokenRefreshOptions callTokenRefreshOptions => new(false);

        /// <summary>
        /// The credential is created here so it exists before InitCallAgent is called.
        /// </summary>
        protected CallAgentGroup(string authToken)
        {
            AuthToken = authToken;
            TokenCredential = new CallTokenCredential(AuthToken, callTokenRefreshOptions);
        }
        #endregion
    }
    #endregion


    #region Direct Call
    public class DirectCallAgentGroup : CallAgentGroup
    {
        #region public      
        /// <summary>
        /// Null until InitCallAgent completes and again after Dispose.
        /// </summary>
        public TeamsCallAgent DirectCallAgent => _directCallAgent;
        public DirectCallAgentGroup(string authToken) : base(authToken)
        {
        }
        public override async Task<CommonCallAgent> InitCallAgent(CallClient callClient)
        {
            _callClient = callClient;
            _directCallAgent = await callClient.CreateTeamsCallAgentAsync(TokenCredential);
            return _directCallAgent;
        }

        /// <summary>
        /// The agent is disposed before base.Dispose drops the credential it was created with.
        /// </summary>
        public override void Dispose()
        {
            _directCallAgent?.Dispose();
            _directCallAgent = null;
            base.Dispose();
            _callClient = null;
        }

        /// <summary>
        /// Only logs at debug level, showing when the garbage collector finalises an instance.
        /// </summary>
        ~DirectCallAgentGroup()
        {
            LoggingManager.log.Debug("~DirectCallAgentGroup");
        }
        #endregion

        #region private
        private TeamsCallAgent _directCallAgent;
        private CallClient _callClient;
        #endregion
    }
    #endregion


    #region Teams-Client Call
    public class TeamsAppCallAgentGroup : CallAgentGroup
    {
        #region public      
        public CallAgent TeamsAppCallAgent => _teamsAppCallAgent;
        public TeamsAppCallAgentGroup(string authToken) : base(authToken)
        {
        }

        public override async Task<CommonCallAgent> InitCallAgent(CallClient callClient)
        {
            // A fresh default CallAgentOptions is passed on each call.
            CallAgentOptions callAgentOptions = new CallAgentOptions();
            _callClient = callClient;
            _teamsAppCallAgent = await callClient.CreateCallAgentAsync(TokenCredential, callAgentOptions);
            return _teamsAppCallAgent;
        }

        public override void Dispose()
        {
            _teamsAppCallAgent?.Dispose();
            _teamsAppCallAgent = null;
            base.Dispose();
            _callClient = null;
        }

        ~TeamsAppCallAgentGroup()
        {
            LoggingManager.log.Debug("~TeamsAppCallAgentGroup");
        }
        #endregion

        #region private
        private CallAgent _teamsAppCallAgent;
        private CallClient _callClient;
        #endregion
    }
    #endregion
}

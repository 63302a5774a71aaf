/*
 * Gets delegated (user) tokens for two resources through an MSAL public client: the Azure
 * Communication Services Teams scopes and the Microsoft Graph chat scopes. Each result is cached
 * and is refreshed only when it is missing or within 2 seconds of expiry. Acquisition first tries
 * silently with the first cached account, after signing that account out if it is not the
 * configured login account, and falls back to an interactive prompt. TokenCacheHelper saves MSAL's
 * user token cache to a file encrypted for the current Windows user, so silent acquisition can
 * reuse tokens across runs.
 */
using GarreNex.Store;
using GarreNex.Utils;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace GarreNex.AzureAPI.Identity
{
    public class DelegateIdentity
    {
        // Azure AD MSAL Config
        //https://learn.microsoft.com/en-us/entra/identity-platform/v2-oauth2-auth-code-flow#request-an-authorization-code
        private string[] acsScopesWithChat = new string[]{
               "https://auth.msft.communication.azure.com/Teams.ManageCalls",
               "https://auth.msft.communication.azure.com/Teams.ManageChats"
           };

        private string[] acsScopesWithoutChat = new string[] {
               "https://auth.msft.communication.azure.com/Teams.ManageCalls"
           };
        /// <summary>
        /// Chosen once in the constructor from the IsCallNoChatPermission setting: only ManageCalls
        /// when that setting is true, otherwise ManageCalls and ManageChats.
        /// </summary>
        private string[] acsScopes; 

        private string[] graphscopes = new string[]
        {
            "https://graph.microsoft.com/Chat.Create", 
            "https://graph.microsoft.com/Chat.Read", 
            "https://graph.microsoft.com/Chat.ReadWrite"
        };

        private IPublicClientApplication _publicClient;

        public AuthenticationResult authResultAcsScope;

        public AuthenticationResult authResultGraphScope;

        private string _loginAccount;

        private IServiceProvider _serviceProvider;

        private readonly bool _isTeamsACSScopeWithoutChat;

        public DelegateIdentity(IPublicClientApplication publicClient, string loginAccount, IServiceProvider serviceProvider)
        {
            _publicClient = publicClient;
            _loginAccount = loginAccount;
            _serviceProvider = serviceProvider;

            // GetRequiredService throws if no SettingStore is registered.
            _isTeamsACSScopeWithoutChat = _serviceProvider.GetRequiredService<SettingStore>().AppSettings.IsCallNoChatPermission;
            acsScopes = _isTeamsACSScopeWithoutChat ? acsScopesWithoutChat : acsScopesWithChat;
            // Hooks the file cache up before any acquisition, so GetAccountsAsync and
            // AcquireTokenSilent read the saved state.
            TokenCacheHelper.EnableSerialization(_publicClient.UserTokenCache);
        }

        public async Task updateDelegateTokenAsync(bool isTeamAcsScope)
        {
            if (isTeamAcsScope)
            {
                // For example, a cached token expiring 1.5 s from now is refreshed, while one
                // expiring in 10 s is reused.
                if (authResultAcsScope == null || authResultAcsScope.ExpiresOn.Subtract(DateTimeOffset.UtcNow).TotalSeconds < 2)
                {
                    authResultAcsScope = await getDelegatedTokenAsync(acsScopes, isTeamAcsScope);
                }

            }
            else
            {
                if (authResultGraphScope == null || authResultGraphScope.ExpiresOn.Subtract(DateTimeOffset.UtcNow).TotalSeconds < 2)
                {
                    authResultGraphScope = await getDelegatedTokenAsync(graphscopes, isTeamAcsScope);
                }
            }
        }

        private async Task<AuthenticationResult> getDelegatedTokenAsync(string[] scopes, bool isTeamAcsScope)
        {
            AuthenticationResult authResult = null;
            IAccount firstAccount = (await _publicClient.GetAccountsAsync()).FirstOrDefault();
            // Account names are compared case-insensitively. On a mismatch the cached account is
            // removed and the local variable cleared, so the silent call runs without an account.
            if (firstAccount != null && firstAccount.Username.ToLower() != _loginAccount.ToLower())
            {
                await signOutAsync();
                LoggingManager.log.Info($"settings login account {_loginAccount} and existing one {firstAccount.Username} does not match, logging-out your existing account.");
                firstAccount = null;
            }

            try
            {
                authResult = await _publicClient.AcquireTokenSilent(scopes, firstAccount).ExecuteAsync();
            }
            catch (MsalUiRequiredException ex)
            {
                //A MsalUiRequiredException happened on AcquireTokenSilent.
                //This indicates you need to call AcquireTokenInteractive to acquire a token
                LoggingManager.log.Warn("A MsalUiRequiredException happened on AcquireTokenSilent. This indicates you need to call AcquireTokenInteractive to acquire a token - $" + ex.Message);
                try
                {
                    // With the no-chat setting, the interactive request asks for the ACS scopes
                    // whichever resource was requested.
                    if (_isTeamsACSScopeWithoutChat)
                    {
                        authResult = await _publicClient.AcquireTokenInteractive(acsScopes)
                                       .WithAccount(firstAccount)
                                       .WithPrompt(Prompt.SelectAccount)
                                       .ExecuteAsync();
                    }
                    else
                    {
                        // Otherwise the requested set is acquired and the other set is added for
                        // consent, so one prompt grants both.
                        authResult = ((!isTeamAcsScope) ? (await _publicClient.AcquireTokenInteractive(graphscopes).WithExtraScopesToConsent(acsScopes).WithAccount(firstAccount).WithPrompt(Prompt.SelectAccount)
                            .ExecuteAsync()) : (await _publicClient.AcquireTokenInteractive(acsScopes).WithExtraScopesToConsent(graphscopes).WithAccount(firstAccount).WithPrompt(Prompt.SelectAccount)
                            .ExecuteAsync()));
                    }
                }
                catch (MsalException ex2)
                {
                    // This rethrow is not caught by the sibling catch below. Callers see
                    // MsalException for interactive failures and GarreNexException for silent ones.
                    throw new MsalException(ex2.ErrorCode, "Error Acquiring Token Interatively: " + ex2.Message, ex2);
                }
            }
            catch (Exception ex3)
            {
                // Any other failure of the silent call is wrapped with its message only.
                throw new GarreNexException("Error Acquiring Token Silently: " + ex3.Message);
            }
             
            if (authResult != null)
            {
                LoggingManager.log.Info($"Login successfully: {authResult.Account.Username}, expired on {authResult.ExpiresOn.DateTime.ToLocalTime()}, on UTC {authResult.ExpiresOn}, scope: {(isTeamAcsScope ? "teams" : "graph")}");

                // Checked again after the prompt because SelectAccount lets the user pick a
                // different account. On a mismatch the caller's cached result is not updated.
                return (authResult.Account.Username.ToLower().Equals(_loginAccount.ToLower())) ? authResult : throw new GarreNexException($"Login account({authResult.Account.Username}) is different from setting file({_loginAccount})");
            }
            throw new GarreNexException("AuthenticationResult Object is null.");
        }

        /// <summary>
        /// Removes only the first cached account. An MSAL failure is rethrown as GarreNexException.
        /// </summary>
        private async Task signOutAsync()
        {
            IEnumerable<IAccount> accounts = await this._publicClient.GetAccountsAsync().ConfigureAwait(false);
            if (accounts.Any())
            {
                try
                {
                    await this._publicClient.RemoveAsync(accounts.FirstOrDefault()).ConfigureAwait(false);
                }
                catch (MsalException ex)
                {
                    throw new GarreNexException("Error signing-out user: " + ex.Message);
                }
            }
        }
    }

    public class TokenCacheHelper
    {
        /// <summary>
        /// A single cache file shared by every DelegateIdentity in the process.
        /// </summary>
        public static readonly string CacheFilePath = Path.Combine(DataValues.ProgramDataFilePath, DataValues.cacheMsal, ".msalcache.bin3");

        /// <summary>
        /// Serialises reads and writes of the cache file between threads of this process.
        /// </summary>
        private static readonly object FileLock = new object();

        public static void EnableSerialization(ITokenCache tokenCache)
        {
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }

        private static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (FileLock)
            {
                // Passes null when the file does not exist yet. The saved bytes are decrypted with
                // DPAPI for the current user before MSAL reads them.
                args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath) ? ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath), null, DataProtectionScope.CurrentUser) : null);
            }
        }

        private static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // Writes only when MSAL reports a change, so a token read alone does not rewrite the
            // file.
            if (args.HasStateChanged)
            {
                lock (FileLock)
                {
                    // File.WriteAllBytes needs the cache folder to exist already. The data is
                    // encrypted so that only the same Windows user can decrypt it.
                    File.WriteAllBytes(CacheFilePath, ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, DataProtectionScope.CurrentUser));
                }
            }
        }
    }
}

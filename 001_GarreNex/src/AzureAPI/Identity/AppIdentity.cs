/*
 * Keeps an application (client-credentials) token for Microsoft Graph up to date and publishes its
 * state through CurrentAppToken. The constructor builds an MSAL confidential client whose
 * credential, a secret or an embedded .pfx certificate, depends on the token type.
 * startAppTokenWorker waits, subscribes to network changes and starts a CancellableTask running
 * updateAppToken. That loop fetches a token, sleeps until it expires and fetches again, and
 * retries every second on failure. Each change to CurrentAppToken sends an alert message, so
 * losing the network, which cancels the loop, and regaining it, which starts a new loop, both show
 * up in the UI.
 */
using GarreNex.Models.AzureApi;
using Microsoft.Identity.Client;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using GarreNex.Utils;
using Microsoft.Win32;

namespace GarreNex.AzureAPI.Identity
{
	public partial class AppIdentity : ObservableObject, IDisposable
	{
		private string _tenantId;

		/// <summary>
		/// Holds the latest result; updateAppToken reads its ExpiresOn to decide how long to sleep.
		/// </summary>
		public AuthenticationResult authResult;

		private AzureAppTokenTypeEnum _azureAppTokenTypeEnum;

		private IConfidentialClientApplication _daemonClient;

		/// <summary>
		/// The ".default" scope requests the application permissions already granted to the app, as
		/// the client-credentials flow requires.
		/// </summary>
		private const string MSGraphScope = "https://graph.microsoft.com/.default";

		private const string AuthorityFormat = "https://login.microsoftonline.com/{0}/v2.0";

		private InternetAvailability _internetAvailability;

		private CancellableTask _cancellableTask;

		[ObservableProperty]
		private string _currentAppToken;
		

		public AppIdentity(string tenantId, AzureAppTokenTypeEnum azureAppTokenTypeEnum)
		{
			_azureAppTokenTypeEnum = azureAppTokenTypeEnum;
			_tenantId = tenantId;
			setDaemonClient();
		}

		public async void startAppTokenWorker(TimeSpan duetime, InternetAvailability internetAvailability)
		{
			//waiting login finish in the UI first 
			await Task.Delay(duetime);
			_internetAvailability = internetAvailability;
			_internetAvailability.onNetworkConnectionChanged += _internetAvailability_onNetworkConnectionChanged;
			// This await completes only when the token loop ends, because runTaskAsync runs
			// updateAppToken until it is cancelled or fails.
			await scheduleTaskAppToken();
		}

		private async Task scheduleTaskAppToken()
		{
			// The new task is built before the old one is cancelled. cancelExistingTask also
			// clears CurrentAppToken, which raises the "no token" alert until the new loop fetches
			// one.
			CancellableTask cancellableTask = new CancellableTask(this.updateAppToken, "AppToken");
			cancelExistingTask();
			this._cancellableTask = cancellableTask;

			//schedule
			await cancellableTask.runTaskAsync(TimeSpan.FromMilliseconds(200));
		}

		private void cancelExistingTask()
		{
			CurrentAppToken = null;
			if(_cancellableTask != null)
			{
				_cancellableTask.Cancel();
				_cancellableTask = null;
			}
		}


		/// <summary>
		/// Reconnecting always starts a fresh loop and drops any running one. Disconnecting only
		/// cancels, leaving no loop until the network returns.
		/// </summary>
		private async Task _internetAvailability_onNetworkConnectionChanged(bool isConnected)
		{
			if (isConnected)
			{
				await scheduleTaskAppToken();
				
			}
			else
			{
				cancelExistingTask();
			}
		}

		private async Task updateAppToken(CancellationToken token)
		{
			while (!token.IsCancellationRequested)
			{
				// Set at the start of each pass, so the alert shows a fetching state until
				// getTokenForGraphAsync replaces it with the token.
				CurrentAppToken = DataValues.startFetching;
				try
				{
					await getTokenForGraphAsync().ConfigureAwait(false);
					LoggingManager.log.Info($"Fetch Application token succesfully, expired on {authResult.ExpiresOn.DateTime.ToLocalTime()}, on UTC {authResult.ExpiresOn}");

					// Sleeps until expiry, rounded up. For example, a token expiring 3599.2 s from
					// now gives 3600 s. A zero or negative value starts the next fetch at once.
					double sec = Math.Ceiling(authResult.ExpiresOn.Subtract(DateTimeOffset.Now).TotalSeconds);
					if (sec > 0)
					{
						// A cancel during this wait throws TaskCanceledException. It is not a
						// GarreNexException, so it leaves the loop and is logged by
						// CancellableTask.
						await Task.Delay(TimeSpan.FromSeconds(sec), token).ConfigureAwait(false);
					}

				}
				catch (GarreNexException ex)
				{
					// The error text starts with DataValues.errorFetching, which
					// OnCurrentAppTokenChanged matches with StartsWith.
					CurrentAppToken = DataValues.errorFetching + " - " + ex.Message;
					LoggingManager.log.Error(ex.ToString());
					await Task.Delay(TimeSpan.FromSeconds(1), token).ConfigureAwait(false);
				}			
			}
		}


		public async Task getTokenForGraphAsync()
		{
			try
			{
				authResult = await _daemonClient.AcquireTokenForClient(new string[] { MSGraphScope }).ExecuteAsync();
				CurrentAppToken = authResult.AccessToken;
			}
			catch (Exception ex)
			{
				// Wrapping every failure in GarreNexException is what lets updateAppToken catch it
				// and retry instead of ending the loop.
				throw new GarreNexException("Error Acquiring Application Token : " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Called by the generated CurrentAppToken setter on every change. Null, the fetching
		/// marker and error texts open the NoAppToken alert; any other value is taken as a real
		/// token and closes it.
		/// </summary>
		partial void OnCurrentAppTokenChanged(string value)
		{
			if (value == null || value == DataValues.startFetching || value.StartsWith(DataValues.errorFetching))
			{
				StrongReferenceMessenger.Default.Send(new AlertMessage(new AlertMessage.AlertMessageOpenResult(AlertMessage.AlertMessageType.NoAppToken, value)));
			}
			else
			{
				StrongReferenceMessenger.Default.Send(new AlertMessage(new AlertMessage.AlertMessageCloseResult()));
			}
		}

		/// <summary>
		/// Each token type selects a client ID and credential. A type matching none of these
		/// branches leaves _daemonClient unset. The authority is the tenant's v2.0 endpoint, and
		/// the true argument turns on authority validation.
		/// </summary>
		private void setDaemonClient()
		{
			string clientID = string.Empty;
			
			if (_azureAppTokenTypeEnum == AzureAppTokenTypeEnum.GarreNexRegFull)
			{
				clientID = DataValues.clientID_App_fullPerm_AllSites;
				string clientSecret = DataValues.clientSecret_App_fullPerm_AllSites;

				_daemonClient = ConfidentialClientApplicationBuilder
				   .Create(clientID)
				   .WithAuthority(string.Format(AuthorityFormat, _tenantId), true)
				   .WithClientSecret(clientSecret)
				   .Build();

			}
			else if(_azureAppTokenTypeEnum == AzureAppTokenTypeEnum.GarreNexRegLimitCollection)
			{
				//https://learn.microsoft.com/en-us/entra/identity-platform/web-app-quickstart?pivots=devlang-dotnet
				clientID = DataValues.clientID_App_fullPerm_SiteSelected;
				var certificate = getCert("domain.pfx", "<certificate-password>");

				_daemonClient = ConfidentialClientApplicationBuilder
				   .Create(clientID)
				   .WithAuthority(string.Format(AuthorityFormat, _tenantId), true)
				   .WithCertificate(certificate)
				   .Build();
			}
			else if(_azureAppTokenTypeEnum == AzureAppTokenTypeEnum.GarreNexLookUp_ACSUser_Directory)
			{
				clientID = DataValues.clientID_App_dirLookUp;
				var certificate = getCert("hllookup.pfx", "<certificate-password>");

				_daemonClient = ConfidentialClientApplicationBuilder
				   .Create(clientID)
				   .WithAuthority(string.Format(AuthorityFormat, _tenantId), true)
				   .WithCertificate(certificate)
				   .Build();
			}
			else if(_azureAppTokenTypeEnum == AzureAppTokenTypeEnum.GarreNexLookUp_OnlyACSUser)
			{
				clientID = DataValues.clientID_App_userLookUp;
				var certificate = getCert("hllookupacsuser.pfx", "<lookup-certificate-password>");

				_daemonClient = ConfidentialClientApplicationBuilder
				   .Create(clientID)
				   .WithAuthority(string.Format(AuthorityFormat, _tenantId), true)
				   .WithCertificate(certificate)
				   .Build();
			}
		}

		/// <summary>
		/// Finds the embedded resource whose name ends with fileCertName. Single throws if there is
		/// no such resource or if more than one matches. The stream is copied to a byte array so
		/// the certificate can be loaded with its password.
		/// </summary>
		private X509Certificate2 getCert(string fileCertName, string password)
		{
			//https://stackoverflow.com/questions/46746136/using-pfx-certificate-in-azure-web-app
			Assembly thisExe = Assembly.GetExecutingAssembly();
			string fileName = thisExe.GetManifestResourceNames().Single(str => str.EndsWith(fileCertName));
			X509Certificate2 certificate;
			using (Stream fileStream = thisExe.GetManifestResourceStream(fileName))
			{
				using (var memoryStream = new MemoryStream())
				{
					fileStream.CopyTo(memoryStream);
					certificate = new X509Certificate2(memoryStream.ToArray(), password);
				}
			}
			return certificate;
		}

		/// <summary>
		/// Cancels the loop, which also clears CurrentAppToken and sends the alert, and detaches
		/// the network handler if the worker was started.
		/// </summary>
		public void Dispose()
		{
			cancelExistingTask();
			if(_internetAvailability != null)
			{
				_internetAvailability.onNetworkConnectionChanged -= _internetAvailability_onNetworkConnectionChanged;
			}
		}
	}
}

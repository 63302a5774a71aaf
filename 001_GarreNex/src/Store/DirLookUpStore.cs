/*
 * Keeps a name-sorted directory contact list fresh in the background and reports progress as alert
 * messages. startFetchDefaultWorker waits, stores the settings, then starts a CancellableTask
 * whose loop calls setDefaultDirContacts, which reads either locally saved contacts or Microsoft
 * Graph depending on the configured source. Each change of CurrentFetchingStatus sends an open or
 * close alert through StrongReferenceMessenger, and Dispose cancels the loop.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

using Azure.Communication.Calling.WindowsClient;

using GarreNex.AzureAPI;
using GarreNex.AzureAPI.Graph;
using GarreNex.AzureAPI.Identity;
using GarreNex.Models;
using GarreNex.Utils;
using GarreNex.Utils.Call;

using Microsoft.Extensions.DependencyInjection;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Windows.System;

namespace GarreNex.Store
{
    public partial class DirLookUpStore : ObservableObject, IDisposable
    {
        public DirLookUpStore(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        #region public
        /// <summary>
        /// The toolkit's source generator turns this field into the CurrentFetchingStatus property
        /// and calls OnCurrentFetchingStatusChanged only when a new value differs from the current
        /// one.
        /// </summary>
        [ObservableProperty]
        private string _currentFetchingStatus;
        /// <summary>
        /// Stays null until the first fetch returns a non-null list; a later failed pass keeps the
        /// previous list.
        /// </summary>
        public IEnumerable<VideoContact> DefaultDirContacts { get; private set; }

        /// <summary>
        /// The caller cannot await this method. settingStore is assigned before scheduling because
        /// setDefaultDirContacts reads it on every pass.
        /// </summary>
        public async void startFetchDefaultWorker(TimeSpan duetime, SettingStore settingStore)
        {
            await Task.Delay(duetime);
            this.settingStore = settingStore;
            await scheduleTaskFetchDefaultDir();
        }
        #endregion

        #region private
        private IServiceProvider _serviceProvider;
        private InternetAvailability _internetAvailability;
        private SettingStore settingStore;
        private CancellableTask _cancellableTask;

        /// <summary>
        /// Null, the start marker and any text beginning with the error marker open the
        /// NoDirDefault alert with that text; any other value, such as "done", closes it with
        /// FinishDirDefault.
        /// </summary>
        partial void OnCurrentFetchingStatusChanged(string value)
        {
            if (value is null || value == DataValues.startFetching || value.StartsWith(DataValues.errorFetching))
            {
                StrongReferenceMessenger.Default.Send(new AlertMessage(new AlertMessage.AlertMessageOpenResult(AlertMessage.AlertMessageType.NoDirDefault, value)));
                return;
            }
            StrongReferenceMessenger.Default.Send(new AlertMessage(new AlertMessage.AlertMessageCloseResult(AlertMessage.AlertCloseType.FinishDirDefault)));
        }

        private async Task scheduleTaskFetchDefaultDir()
        {
            // The new task is built, any running task is cancelled, and only then is the new one
            // stored, so _cancellableTask holds a single loop.
            var cancellableTask = new CancellableTask(updateDefaultDirContacts, "FetchingDefaultDir");
            // Resetting the status to null here also opens the NoDirDefault alert until the new
            // loop reports a result.
            cancelExistingTask();
            _cancellableTask = cancellableTask;
            await cancellableTask.runTaskAsync(TimeSpan.FromMilliseconds(200));
        }

        private void cancelExistingTask()
        {
            CurrentFetchingStatus = null;
            if (_cancellableTask is not null)
            {
                _cancellableTask.Cancel();
                _cancellableTask = null;
            }
        }

        private async Task updateDefaultDirContacts(System.Threading.CancellationToken token)
        {
            // The loop runs until cancelled. After a success it waits 86400 s (one day) before
            // fetching again. A null list or a GarreNexException retries after 5 s. A cancelled
            // delay throws out of the loop, because only GarreNexException is caught.
            while (!token.IsCancellationRequested)
            {
                // Set on each pass so that a following "done" or a repeated error text counts as a
                // change and fires the alert handler again.
                CurrentFetchingStatus = DataValues.startFetching;
                try
                {
                    var defaultDir = await setDefaultDirContacts().ConfigureAwait(false);
                    if (defaultDir is not null)
                    {
                        DefaultDirContacts = defaultDir;
                        CurrentFetchingStatus = "done";
                        LoggingManager.log.Info("Fetch Default Directory Lookup Successfully.");
                        await Task.Delay(TimeSpan.FromSeconds(86400), token).ConfigureAwait(false);
                    }
                    else
                    {
                        // Only a null list lands here; an empty but non-null list takes the
                        // success branch.
                        CurrentFetchingStatus = $"{DataValues.errorFetching} - Failed Fetching Directory Lookup. List return null or empty, retrying in 5 seconds...";
                        await Task.Delay(TimeSpan.FromSeconds(5), token).ConfigureAwait(false);
                    }
                }
                catch (GarreNexException hex)
                {
                    CurrentFetchingStatus = $"{DataValues.errorFetching} - {hex.Message}";
                    LoggingManager.log.Error(hex.ToString());
                    await Task.Delay(TimeSpan.FromSeconds(5), token).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Returns null when the source is neither Local nor Teams, or when the chosen source
        /// yields null; the loop then retries after 5 seconds.
        /// </summary>
        private async Task<IEnumerable<VideoContact>> setDefaultDirContacts()
        {
            IEnumerable<VideoContact> contactSource = null;
            if (settingStore.AppSettings.DirectoryLookupConnectionEnum == DirectorySourceEnum.Local)
            {
                contactSource = settingStore.AppSettings.CustLocalDirectory.videoContacts;
            }
            else if (settingStore.AppSettings.DirectoryLookupConnectionEnum == DirectorySourceEnum.Teams)
            {
                var appIdentity = _serviceProvider.GetService<AppIdentity>();
                // A non-empty search scope is passed to ListUsersOfADGroup; otherwise ListUsers is
                // called with only the app token.
                if (!string.IsNullOrEmpty(settingStore.AppSettings.GarreNexSearchScope))
                {
                    contactSource = await GraphApiHelper.ListUsersOfADGroup(appIdentity.CurrentAppToken, settingStore.AppSettings.GarreNexSearchScope).ConfigureAwait(false);
                }
                else
                {
                    contactSource = await GraphApiHelper.ListUsers(appIdentity.CurrentAppToken).ConfigureAwait(false);
                }

                if (contactSource is not null)
                {
                    // Fills userId from id and email from userPrincipalName, falling back to mail
                    // when that is null; elements are updated in parallel.
                    contactSource.AsParallel().ForAll(vid =>
                    {
                        vid.userId = vid.id;
                        vid.email = vid.userPrincipalName ?? vid.mail;
                    });
                }
            }

            if (contactSource is not null)
            {
                // OrderBy is deferred, so the sort by displayName runs each time
                // DefaultDirContacts is enumerated.
                contactSource = contactSource.OrderBy(i => i.displayName);
            }

            return contactSource;
        }

        public void Dispose()
        {
            cancelExistingTask();
        }
        #endregion
    }
}

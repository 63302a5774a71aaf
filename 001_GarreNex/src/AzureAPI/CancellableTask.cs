/*
 * Wraps an async delegate that takes a cancellation token, with or without an array of arguments,
 * so it can start after an optional delay and be stopped through Cancel. Each instance creates its
 * own CancellationTokenSource and ID when it is constructed. run waits out the delay and then
 * calls whichever delegate was supplied. It catches cancellation and every other exception and
 * logs them at debug level, so awaiting runTaskAsync or runTaskAsyncWithParam does not surface
 * task failures to the caller.
 */
using GarreNex.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GarreNex.AzureAPI
{

    /// <summary>
    /// A cancellable task for AppToken and DelegatedToken
    /// </summary>
    public class CancellableTask
    {
        private string _taskAlias;

        private Func<CancellationToken, Task> _taskAsync;

        private Func<CancellationToken, object[], Task> _taskAsyncWithParam;

        public Guid ID
        {
            get;
            private set;
        }

        private CancellationTokenSource CancellationTokenSource { get; set; }

        public CancellableTask(Func<CancellationToken, Task> taskAsync, string taskAlias)
        {
            _taskAsync = taskAsync;

            init(taskAlias);
        }

        public CancellableTask(Func<CancellationToken, object[], Task> taskAsyncWithParam, string taskAlias)
        {
            _taskAsyncWithParam = taskAsyncWithParam;

            init(taskAlias);
        }

        private void init(string taskAlias)
        {
            CancellationTokenSource = new CancellationTokenSource();
            _taskAlias = taskAlias;
            ID = Guid.NewGuid();
        }

        private async Task run(TimeSpan dueTime, object[] param = null)
        {
            try
            {
                CancellationToken cancelToken = CancellationTokenSource.Token;

                // A zero or negative dueTime skips the wait. Cancelling during the wait throws
                // TaskCanceledException, which is caught below.
                if (dueTime > TimeSpan.Zero)
                    await Task.Delay(dueTime, cancelToken);

                // runTaskAsyncWithParam called with no arguments still passes an empty array
                // rather than null, so it takes the parameterised branch.
                if (param == null)
                    await _taskAsync(cancelToken);
                else
                    await _taskAsyncWithParam(cancelToken, param);
            }
            catch (TaskCanceledException)
            {
                LoggingManager.log.Debug("Task " + this._taskAlias + ": is canceled.");
            }
            catch (Exception ex)
            {
                LoggingManager.log.Debug("Task " + this._taskAlias + ": " + ex.ToString());
            }
        }

        public async Task runTaskAsync(TimeSpan dueTime)
        {
            await run(dueTime);
        }

        public async Task runTaskAsyncWithParam(TimeSpan dueTime, params object[] args)
        {
            await run(dueTime, args);
        }

        /// <summary>
        /// Cancel only signals the token. The delegate stops only where it checks or passes on that
        /// token.
        /// </summary>
        public void Cancel()
        {
            CancellationTokenSource.Cancel();
        }
    }

}

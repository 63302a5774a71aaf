/*
 * Bundles a contact and a display name with a TaskCompletionSource<bool>, whose Task a caller can
 * await until something completes the source with a result.
 */
using System.Threading.Tasks;

namespace GarreNex.Models;

internal class CallParams
{
    public VideoContact VideoContact { get; }
    public string DisplayName { get; }

    public TaskCompletionSource<bool> TaskCompletionCallSource { get; set; }
    public CallParams(VideoContact videoContact, string displayName, TaskCompletionSource<bool> taskCompletionSource)
    {
        VideoContact = videoContact;
        DisplayName = displayName;
        TaskCompletionCallSource = taskCompletionSource;
    }
}

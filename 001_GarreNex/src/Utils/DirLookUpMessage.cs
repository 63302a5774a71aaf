/*
 * Carries an IDirLookupAlertViewModel as a CommunityToolkit MVVM value-changed message.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace GarreNex.Utils
{
    public sealed class DirLookUpMessage : ValueChangedMessage<IDirLookupAlertViewModel>
    {
        public DirLookUpMessage(IDirLookupAlertViewModel value) : base(value)
        {
        }
    }
}

/*
 * Declares the shared enumerations for screens, UI delegate actions, Lync event codes and
 * directory sources, plus ISwitchable, whose UtilizeState receives an untyped state object.
 */
namespace GarreNex
{
    public enum ControlScreen {ContactDirectory, Receptionist, MainWindow, Registration, Checkout};

    public interface ISwitchable
    {
        void UtilizeState(object state);
    }

    public enum UIDelegateAction { ShowPreRecordedVideo = 1, CallingScreen = 2, UpdateVideoControl = 3, OneWayCall = 4};

    public enum LyncEventCode { Normal = 0, LostNetwork = 1, Delay = 2, IncorrectCredential = 3, UnableToSignIn = 4, UnableToCall = 5, ShuttingDown = 6, IncorrectCredentialRequestCalendarData = 7, LogoffAndUnableToSignIn = 8, CertificateNotTrusted = 9 };

    public enum DirectorySourceEnum { SFB = 1, Teams = 2, Local = 3};
}

/*
 * Defines the payload of an MVVM Toolkit messenger message: an AlertMessageResult that is either
 * an open result, which carries an alert type and text, or a close result, which carries a close
 * reason. Receivers tell the two apart by their runtime type.
 */
using System;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace GarreNex.Utils;

public sealed class AlertMessage : ValueChangedMessage<AlertMessage.AlertMessageResult>
{
    public AlertMessage(AlertMessage.AlertMessageResult newAlertMessage) : base(newAlertMessage) { }

    public abstract class AlertMessageResult
    {
        protected Boolean isOpen { get; set; }
    }

    public class AlertMessageOpenResult : AlertMessageResult
    {
        public AlertMessageType type { get; private set; }
        public String message { get; private set; }
        /// <summary>
        /// Both values are set only here, and the setters are private, so an open result cannot
        /// change after it is sent.
        /// </summary>
        public AlertMessageOpenResult(AlertMessageType type, String message)
        {
            this.type = type;
            this.message = message;
        }
    }

    public class AlertMessageCloseResult : AlertMessageResult
    {
        public AlertCloseType type { get; private set; }
        /// <summary>
        /// Without an argument, the close reason is Undefine.
        /// </summary>
        public AlertMessageCloseResult()
        {
            this.type = AlertCloseType.Undefine;
        }
        public AlertMessageCloseResult(AlertCloseType type)
        {
            this.type = type;
        }
    }

    public enum AlertMessageType
    {
        NoInternet,
        NoMqttConnected,
        NoTeamsToken,
        NoChatSubscription,
        NoAppToken,
        NoDirDefault
    }
    public enum AlertCloseType
    {
        Undefine,
        FinishDirDefault
    }
}

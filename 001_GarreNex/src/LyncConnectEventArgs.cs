/*
 * Event data for Lync connection events, carrying an optional message, a LyncEventCode and a flag
 * telling handlers whether to log it. Every constructor that takes no code sets Code to
 * LyncEventCode.Normal. Fields not passed keep their defaults: a null message and IsLog false.
 */
using System;

namespace GarreNex
{
    public class LyncConnectEventArgs : EventArgs
    {
        private string lyncEventMsg;
        private LyncEventCode code;
        private bool isLog;

        public string LyncEventMsg
        {
            get { return lyncEventMsg; }
            set { lyncEventMsg = value; }
        }

        public bool IsLog
        {
            get { return isLog; }
            set { isLog = value; }
        }

        public LyncEventCode Code
        {
            get { return code; }
            set { code = value; }
        }

        /// <summary>
        /// Leaves the message null and IsLog false.
        /// </summary>
        public LyncConnectEventArgs(LyncEventCode Code)
        {
            this.code = Code;
        }

        public LyncConnectEventArgs(string LyncEventMsg)
        {
            this.lyncEventMsg = LyncEventMsg;
            this.code = LyncEventCode.Normal;
        }

        public LyncConnectEventArgs(bool IsLog)
        {
            this.isLog = IsLog;
            this.code = LyncEventCode.Normal;
        }

        public LyncConnectEventArgs(bool IsLog, string LyncEventMsg)
        {
            this.isLog = IsLog;
            this.lyncEventMsg = LyncEventMsg;
            this.code = LyncEventCode.Normal;
        }

        public LyncConnectEventArgs(bool IsLog, string LyncEventMsg, LyncEventCode Code)
        {
            this.isLog = IsLog;
            this.lyncEventMsg = LyncEventMsg;
            this.code = Code;
        }

        public LyncConnectEventArgs(bool IsLog, LyncEventCode Code)
        {
            this.isLog = IsLog;
            this.code = Code;
        }

        public LyncConnectEventArgs()
        {
            this.code = LyncEventCode.Normal;
        }
    }
}

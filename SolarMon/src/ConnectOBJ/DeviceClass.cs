using System;
using CommunicationProtocal;

namespace ConnectOBJ
{
    /// <summary>
    /// A link to one device. A good reply raises ConnectEventHappen; after MaxError failed reads
    /// in a row DisConnectEventHappen lets the poller move on to the next device.
    /// </summary>
    public abstract class DeviceClass
    {
        public const int MaxError = 3;
        public event ConnectEvent ConnectEventHappen;
        public event DisConnectEvent DisConnectEventHappen;
        public bool IsConnect;
        public bool ShouldReceive;
        protected int ErrorCount = 0;

        public abstract bool TestConnect();
        public abstract bool SetCommand(byte[] Command, bool InShoundReceive);
        public abstract byte[] GetReceive();
        public abstract void DisConnect();
        public abstract string GetDeviceName();
        public abstract void SetIsSetting(bool Set);
        public abstract bool GetIsSetting();

        /// <summary>
        /// True while the link needs its connection test again: not connected yet, or too many
        /// failed reads.
        /// </summary>
        public bool ReadError
        {
            get { return !IsConnect || ErrorCount >= MaxError; }
        }

        public void SetM_IsConnect(bool Connect)
        {
            IsConnect = Connect;
        }

        public void AddOneError()
        {
            ErrorCount++;
            if (ErrorCount == MaxError)
            {
                IsConnect = false;
                if (DisConnectEventHappen != null)
                    DisConnectEventHappen();
            }
        }

        public void ClearError()
        {
            ErrorCount = 0;
        }

        public void HaveConnect()
        {
            if (ConnectEventHappen != null)
                ConnectEventHappen();
        }

        /// <summary>
        /// Checks a JBUS reply: function 3, byte count and CRC.
        /// </summary>
        public bool CheckData(byte[] Data)
        {
            return JBus.CheckFrame(Data);
        }
    }
}

/*
 * Wraps a TCP client socket as a DeviceClass. SetDevice builds a fresh socket and its target
 * endpoint. TestConnect starts an asynchronous connect and reports whether the socket is connected
 * after a short wait. SetCommand sends raw bytes, and GetReceive reads one reply and validates it,
 * updating the inherited connect flag and error count. DisConnect leaves a new unconnected socket
 * behind, so TestConnect can be retried.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
namespace ConnectOBJ
{    
    public class RJ45:DeviceClass
    {
        /// <summary>
        /// Replaced by SetDevice and DisConnect, because a closed Socket cannot connect again and
        /// each retry needs a new instance.
        /// </summary>
        private Socket RJSocket;
        private IPEndPoint ServerHost;
        protected bool IsSetting = false;
        protected string DeviceName = "RJ45";
        private bool ConState = false;

        public RJ45(string IP,int port)
        {    
            SetDevice (IP ,port );
        }

        public void SetDevice(string IP, int port)
        {
            // An existing link is torn down first, so the old socket is not left open when the
            // endpoint changes.
            if (IsConnect)
                DisConnect();
            if (RJSocket != null)
                RJSocket.Close();
             RJSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // 480 * 10 gives 4800 milliseconds for blocking Receive and Send calls.
            RJSocket.ReceiveTimeout = 480 * 10;
            RJSocket.SendTimeout = 480 * 10;          
            // IPAddress.Parse throws FormatException for text that is not an IP address, and that
            // exception leaves this method and the constructor.
            IPAddress ipAddress = IPAddress.Parse(IP);            
            ServerHost = new IPEndPoint(ipAddress, port);          
        }

        public override bool TestConnect()
        {
            try
            {
                RJSocket.BeginConnect(ServerHost, new AsyncCallback(ConnectCallBack), RJSocket);               
                // The connect runs asynchronously and Connected is read after a fixed 200 ms, so a
                // server that answers later is reported as not connected for this attempt.
                Thread.Sleep(200);
                ConState = RJSocket.Connected ;
                if (ConState)
                    this.SetM_IsConnect(true);
                else
                    this.SetM_IsConnect(false);                
                return ConState ;
            }
            catch
            {
                // Reached, for example, when BeginConnect is called on a socket that is already
                // connected; DisConnect swaps in a fresh socket for the next try.
                DisConnect();
                return false;
            }
        }        
        private void ConnectCallBack(IAsyncResult ar)
        {
        }        

        public override void DisConnect()
        {
            IsSetting = false;
            RJSocket.Close();
            RJSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);            
            RJSocket.ReceiveTimeout = 480 * 10;
            RJSocket.SendTimeout = 480 * 10;
        }

        /// <summary>
        /// Receives data from the connected device and checks it
        /// </summary>
        public override byte [] GetReceive()
        {
            byte[] recvBytes = new byte[1024];
            byte[] reByte= new byte[0];
            try
            {
                // Blocks until data arrives or the 4800 ms timeout throws, and a timeout is
                // counted as one error.
                int bytes = RJSocket.Receive(recvBytes);
                reByte = new byte[bytes];
                string result = Encoding.ASCII.GetString(recvBytes, 0, bytes);
                for (int i = 0; i < bytes; i++)
                {
                    reByte[i] = recvBytes[i];
                }                
                // An accepted reply resets the inherited error count; a rejected one adds an error
                // and returns null.
                if (CheckData(reByte))
                {
                    ClearError();
                    HaveConnect();
                }
                else
                {
                    AddOneError();
                    return null;
                }
            }
            catch 
            {
                AddOneError();
                return null;
            }
            return reByte;
        }

        /// <summary>
        /// Connection to the device to send instructions
        /// </summary>
        /// <param name="Command">Instructions</param>
        public override bool SetCommand(byte[] Command, bool InShoundReceive)
        {
            bool flag = false ;
            try
            {                
                // Recorded before sending, so it holds even when the send fails or nothing is
                // sent.
                ShouldReceive = InShoundReceive;
                // When not connected nothing is sent and false is returned.
                if (IsConnect)
                {
                    RJSocket.Send(Command);
                    flag = true;
                }
            }
            catch
            {
                SetM_IsConnect(false);
                flag = false;
            }            
            return flag;
        }

        public override string GetDeviceName()
        {
            return  DeviceName;
        }

        public override void SetIsSetting(bool Set)
        {
            IsSetting = Set;
        }

        public override bool GetIsSetting()
        {
            return IsSetting;
        } 
    }
}

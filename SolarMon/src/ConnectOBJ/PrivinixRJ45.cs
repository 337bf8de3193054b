/*
 * A TCP link to a device, built on DeviceClass. SetDevice parses the address and port into an
 * endpoint, TestConnect opens a fresh non-blocking socket to that endpoint, SetCommand sends raw
 * command bytes and GetReceive collects whatever bytes have arrived. Connection and error state go
 * to the base class through SetM_IsConnect, HaveConnect, ClearError and AddOneError. The call
 * order is SetDevice (the constructor does this), then TestConnect, then SetCommand and
 * GetReceive.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CODE;
using System.IO;

namespace ConnectOBJ
{
    public class PrivinixRJ45 : DeviceClass
    {

        private IPAddress IPAddr;
        private IPEndPoint ConIPEndPoint;
        private Socket SocketObj = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        protected string DeviceName = "RJ45";
        private bool ConState;
        private bool SetState;
        protected bool IsSetting = false; //寄存器是否開啟

        public PrivinixRJ45(String IP, int port)
        {
            SetDevice(IP, port);
        }

        /// <summary>
        /// IPAddress.Parse throws on text that is not an IP address, and when called from the
        /// constructor that exception reaches the caller. A live connection is dropped first, and
        /// the new endpoint is used from the next TestConnect on.
        /// </summary>
        public void SetDevice(String IP, int port)
        {

            if (IsConnect)
            {
                DisConnect();
            }

            IPAddr = IPAddress.Parse(IP);
            ConIPEndPoint = new IPEndPoint(IPAddr, port);

        }


        public override bool TestConnect()
        {
            try
            {

                if (IsConnect)
                {
                    DisConnect();
                }

                // The socket of an earlier attempt that never connected is closed, not left open.
                if (SocketObj != null)
                    SocketObj.Close();
                SocketObj = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                // BeginConnect returns at once and the fixed 200 ms sleep is the only wait.
                // Connected is read once after it, so a connection that takes longer is reported
                // as false by this call.
                SocketObj.Blocking = false;
                SocketObj.BeginConnect(ConIPEndPoint, new AsyncCallback(ConnectCallBack), SocketObj);
                Thread.Sleep(200);
                ConState = SocketObj.Connected;

                if (ConState)
                {
                    SetM_IsConnect(true);
                }
                else
                {
                    SetM_IsConnect(false);
                }

                return ConState;


            }
            catch
            {
                return false;
            }
        }

        private void ConnectCallBack(IAsyncResult ar)
        {

        }

        /// <summary>
        /// A closed socket cannot be reopened, which is why TestConnect builds a new one. Errors
        /// from closing are ignored.
        /// </summary>
        public override void DisConnect()
        {
            IsSetting = false;
            try
            {
                ConState = false;
                SetState = false;
                SocketObj.Close();
            }
            catch
            {

            }
        }

        public override byte[] GetReceive()
        {

            byte[] Received = new byte[0];

            try
            {

                

                // Available counts bytes already buffered, so this never waits. When nothing has
                // arrived, the empty array is returned and one error is counted. Otherwise
                // HaveConnect and ClearError run if CheckData accepts the bytes, and AddOneError
                // runs if it does not.
                int Available = SocketObj.Available;

                if (Available > 0)
                {
                    Array.Resize(ref Received, Available);
                    Array.Clear(Received, 0, Received.Length);
                    SocketObj.Receive(Received, Available, SocketFlags.None);
                    
                    if (CheckData(Received))
                    {
                        HaveConnect();
                        base.ClearError();
                    }
                    else
                    {
                        base.AddOneError();
                    }
                }
                else
                {
                    base.AddOneError();
                }
                return Received;
            }
            catch
            {
                Received = new byte[0];
                base.AddOneError();
                return Received;
            }
        }

        public override bool SetCommand(byte[] Command, bool InShoundReceive)
        {

            try
            {


                // If the send fails, ConState and SetM_IsConnect mark the link as disconnected and
                // false is returned.
                SocketObj.Send(Command, Command.Length, SocketFlags.None);
                return true;
            }
            catch (Exception e)
            {
                Console.Write(e.ToString());
                ConState = false;
                SetM_IsConnect(false);
                return false;
            }
        }

        public override string GetDeviceName()
        {
            return DeviceName;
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

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Privinix
{
    //TCPserver的delegate
    public delegate void ReceiveDataDelagte(OneTcpUser TcpUser, Byte[] Data);
    //所有TCP clients的delegate
    public delegate void RemoveMeDelagte(OneTcpUser TcpUser);

    public class TcpServer
    {
        private Socket ServerSocket = null;

        private Int32 MyPort = 80;

        //收到資料的delegate
        public event ReceiveDataDelagte ReceiveDataEvent;

        List<OneTcpUser> AllUser = new List<OneTcpUser>();

        //初始化
        public TcpServer()
        {
        }
        //設定TCPserver的port號
        public void SetPort(int Inport) { MyPort = Inport; }
        //開啟TCPserver
        public bool StartService()
        {
            try
            {
                ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint EndPoint = new IPEndPoint(IPAddress.Any, MyPort);

                ServerSocket.Bind(EndPoint);
                // Up to 128 pending connections can queue before they are accepted.
                ServerSocket.Listen(128);
                // 開始接受 Client 連線
                ServerSocket.BeginAccept(new AsyncCallback(OnAccept), null);
            }
            catch (SocketException)
            {
                return false;
            }
            return true;
        }
        //關閉 Socket
        public void StopService()
        {
            ServerSocket.Close();
        }
        //OnAccept
        private void OnAccept(IAsyncResult ar)
        {
            try
            {
                Socket NewClientSocket = ServerSocket.EndAccept(ar);
                // Accept is re-armed before the new client is registered, so a failure there does
                // not stop further clients.
                ServerSocket.BeginAccept(new AsyncCallback(OnAccept), null);
                //連進來一個新的Socket

                OneTcpUser TempUser = new OneTcpUser(NewClientSocket);
                //收到TCPclient的資料
                TempUser.ReceiveDataEvent += new ReceiveDataDelagte(WinSockReceiveEvent);
                //移除TCPClien資料       
                TempUser.RemoveMeEvent += new RemoveMeDelagte(TempUser_RemoveMeEvent);
                //List加入TCPclient
                lock (AllUser) AllUser.Add(TempUser);
                TempUser.StartReceive();

                Console.Write("User Connected.");
            }
            catch (Exception ex)
            {
                ShowLog(ex.Message);
            }
        }
        //移除TCP Client資料
        private void TempUser_RemoveMeEvent(OneTcpUser TcpUser)
        {
            // Runs on a socket callback thread; the list is locked against adds and sends.
            lock (AllUser) AllUser.Remove(TcpUser);
        }
        //顯示LOG
        private void ShowLog(String Msg)
        {

        }
        //收到資料觸發
        private void WinSockReceiveEvent(OneTcpUser TcpUser, Byte[] Data)
        {
            // Throws if nobody subscribed; Data holds the bytes that arrived.
            ReceiveDataEvent(TcpUser, Data);
        }
        
        //傳送資料到指定的TCP clients
        public void SendDataToAllUser(Byte[] Data)
        {
            // The list is locked, so a client added or removed meanwhile waits for the loop.
            lock (AllUser)
            foreach (OneTcpUser TempUser in AllUser)
            {
                TempUser.Send(Data);
            }
        }
        //取得主機名稱
        public String GetLocalHostname()
        {
            return Dns.GetHostName();
        }
        //取得主機IP
        public String GetLocalIP()
        {
            IPAddress[] ServerIPAddressArray = null;
            ServerIPAddressArray = Dns.GetHostByName(Dns.GetHostName()).AddressList;
            // Returns only the first address of the host, which may be any address family the
            // resolver lists first.
            return ServerIPAddressArray[0].ToString();
        }
    }
}

using System;
using System.Net.Sockets;

namespace Privinix
{
    public class OneTcpUser
    {
        Socket MySocket;
        //收到 Client 端的資料
        public event ReceiveDataDelagte ReceiveDataEvent;
        //移除自己
        public event RemoveMeDelagte RemoveMeEvent;

        String RootPath = "";

        Byte[] ByteData = new byte[1024];
        //連線
        public OneTcpUser(Socket InSocket)
        {
            MySocket = InSocket;
        }
        // Reading starts once the owner has subscribed, so a client's first message is not lost.
        public void StartReceive()
        {
            // Every read takes up to 1024 bytes; a message longer than that arrives split across
            // several events, each with the bytes received.
            MySocket.BeginReceive(ByteData, 0, ByteData.Length, SocketFlags.None, new AsyncCallback(OnReceive), MySocket);
        }
        //接收
        private void OnReceive(IAsyncResult ar)
        {
            try
            {
                // A zero-length read means the client closed: it is removed, not read again.
                int Count = MySocket.EndReceive(ar);
                if (Count == 0)
                {
                    MySocket.Close();
                    RemoveMeEvent(this);
                    return;
                }
                Array.Resize(ref ByteData, Count);
                ReceiveDataEvent(this, ByteData);
                // A fresh buffer is allocated so the handler can keep the previous array without
                // it being overwritten by the next read.
                ByteData = new byte[1024];

                MySocket.BeginReceive(ByteData, 0, ByteData.Length, SocketFlags.None, new AsyncCallback(OnReceive), MySocket);
               
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

                // 發生錯誤，從 TCP Server 中移除自己
                MySocket.Close();
                RemoveMeEvent(this);
            }

        }
        //傳送
        public void Send(Byte[] Data)
        {
            MySocket.BeginSend(Data, 0, Data.Length, SocketFlags.None, new AsyncCallback(OnSend), MySocket);
        }
        //當資料傳輸完成，訊號會傳至delegate。
        private void OnSend(IAsyncResult ar)
        {
            try
            {
                Socket newSock = (Socket)ar.AsyncState;
                newSock.EndSend(ar);
            }
            catch (Exception ex)
            {

                Console.Write(ex.Message);
            }
        }
    }
}

/*
 * Wraps a TcpServer on port 8112: each command goes to every connected client as ASCII followed by
 * a carriage return, and each reply chunk is decoded into the shared static Getsb and printed.
 */
using System;
using System.Text;
using System.Threading;
using Privinix;
using SolarMonConsole;

namespace SocketServer
{
    class SocketServer
    {
        private Thread ServerThread;

        private TcpServer MyServer;

        public static String Getsb;
        private string ServerSendCom = "";
        private bool Send = false;
        public SocketServer()
        {
            MyServer = new TcpServer();
            MyServer.SetPort(8112);
            // The handler is attached in the constructor, before SocketServerStart can run, so
            // TcpServer always has a subscriber when a client's data arrives.
            MyServer.ReceiveDataEvent += new ReceiveDataDelagte(MyServer_ReceiveDataEvent);           
        }

        //開啟SocketServer
        public void SocketServerStart()
        {
            MyServer.StartService();
            ConnectCorrect = true;
        }

        // UI點了發送Command的方法 
        public static bool UIRestart = false;
        public static bool ConnectCorrect = true;
        public void ServerSendCommand(string Command)
        {
            byte[] CommandBytes = new byte[Command.Length];
            byte[] EndCode = new byte[1];
            EndCode[0] = 0x0D;

            byte[] SendBytes = new byte[Command.Length + 1];

            // ASCII gives one byte per character, so CommandBytes has exactly Command.Length
            // bytes; for example, "AB" becomes 41 42, and SendBytes becomes 41 42 0D.
            CommandBytes = System.Text.Encoding.ASCII.GetBytes(Command);

            //連線碼+結束碼

            for (int x = 0; x < SendBytes.Length - 1; x++)
            {
                SendBytes[x] = CommandBytes[x];
            }
            SendBytes[Command.Length] = EndCode[0];           


            ServerSendCom = Command;
            // Any exception from the send loop is swallowed, and ConnectCorrect and Send then keep
            // their previous values.
            try
            {
                MyServer.SendDataToAllUser(SendBytes);

                ConnectCorrect = true;
                Send = true;
                if (!MainThread.ISService)
                { 
                    Console.WriteLine("Send:" + Command);
                }
            }
            catch 
            { 
            }
        }

        private void MyServer_ReceiveDataEvent(OneTcpUser TcpUser, Byte[] Data)
        {
            try
            {
                // The reply ends at the first zero byte; with no zero, all received bytes are decoded.
                int count = Data.Length;
                for (int i = 0; i < Data.Length; i++)
                {
                    if (Data[i] == 0)
                    {
                        count = i;
                        break;
                    }
                }
                // Getsb is static, so it holds only the latest chunk from any client; each arrival
                // overwrites it.
                Getsb = Encoding.ASCII.GetString(Data, 0, count);
                Console.WriteLine(Getsb);
            }
            catch
            { Thread.Sleep(80); }
        }
    }
}

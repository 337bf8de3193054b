/*
 * Holds the latest plant figures: per-inverter output power with a summed total row, temperature
 * and illuminance readings, machine names and savings values. It passes them to a new ServerThread
 * for each TCP connection accepted on MyPort. SetData must run first, because it fixes the counts
 * and allocates the arrays that SetOutputPowerData, SetTempData and SetIllData then fill by index.
 * StartService binds the socket and starts the accept loop in Run. Output power that arrives with
 * both counter columns zero is restored from a totals file beside the assembly.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace WebService
{
    public class WebServer
    {
        private Int32 MyPort = 80;
        private Socket ServerSocket = null;
        private Thread workerThread;

        public static bool OpenWebServer = false;
        private int InverterCount,TemCount,IllCount;

        private String[] MachineName;
        private double CO2Save;
        private double MoneySave;
        private string DollarSign;

        private float[,] OutpowerData;
        private float[] TempData;
        private float[] IllData;

        private int DBInterval;

      
        /// <summary>
        /// Any exception, such as one from a negative count, is swallowed, and the fields assigned
        /// before it stay set.
        /// </summary>
        public void SetData(int T_InverterCount, int T_TemCount, int T_IllCount, String[] T_MachineNameArray, double T_CO2Save, double T_MoneySave, string T_DollarSign,int T_DBInterval)
        {
            try
            {
                InverterCount = T_InverterCount;
                TemCount = T_TemCount;
                IllCount = T_IllCount;

                MachineName = T_MachineNameArray;

                CO2Save = T_CO2Save;
                MoneySave = T_MoneySave;
                DollarSign = T_DollarSign;

                // Row 0 holds the totals, and rows 1 to InverterCount hold one inverter each, with
                // three columns; for example, 4 inverters give a 5x3 array. Calling SetData again
                // replaces all three arrays with zeroed ones.
                OutpowerData = new float[InverterCount + 1, 3];
                TempData = new float[TemCount];

                IllData = new float[IllCount];

                DBInterval = T_DBInterval;
            }

            catch { }
        }

        public void SetOutputPowerData(float[] OPData, int Index)
        {
            try
            {

                // Index is a 1-based inverter row. When columns 1 and 2 are both zero, the row is
                // rebuilt from that inverter's saved total, split by 65536: for example, 131075
                // gives 2 in column 1 and 3 in column 2, and column 0 becomes 0.
                if (OPData[1] == 0 && OPData[2] == 0)
                {                   
                    // If the file cannot be opened, the exception reaches the catch below, so the
                    // row keeps its previous values and the total row is not recomputed.
                    int[] SavedTotals = ReadTempTotalOutputPower();//讀取暫存檔

                    OutpowerData[Index, 0] = 0.0f;
                    OutpowerData[Index, 1] = ((int)(SavedTotals[Index - 1] / 65536));
                    OutpowerData[Index, 2] = ((int)(SavedTotals[Index - 1] % 65536));
                }
                else
                {
                    for (int i = 0; i < 3; i++)
                    {
                        OutpowerData[Index, i] = OPData[i];
                    }
                }

                for (int i = 0; i < 3; i++)
                {
                    // The total row is the sum of all inverter rows, column by column. It is summed
                    // apart and set at once, so a page never reads it cleared or half summed.
                    float Sum = 0.0f;
                    for (int j = 1; j < OutpowerData.GetLength(0); j++)
                    {
                        Sum += OutpowerData[j, i];
                    }
                    OutpowerData[0, i] = Sum;
                }
            }
            catch { }
        }
        /// <summary>
        /// Returns one integer per inverter from the file's lines; a missing or unparsable line
        /// gives 0, so a short file still yields InverterCount entries.
        /// </summary>
        private int[] ReadTempTotalOutputPower()
        {
            string FileName = @"\TempTotalOutputPower.set";
            string preFixPath = SearchPrePath();

            String[] Lines;
            using (new StreamReader(preFixPath + FileName, Encoding.ASCII))
            {
                Lines = File.ReadAllLines(preFixPath + FileName, Encoding.ASCII);
            }

            int[] Totals = new int[InverterCount];
            for (int i = 0; i < Totals.Length; i++)
            {
                try
                {
                    Totals[i] = Convert.ToInt32(Lines[i]);
                }
                catch
                {
                    Totals[i] = 0;
                }
            }
            return Totals;
        }
        /// <summary>
        /// Returns the folder of the executing assembly, or an empty string if that lookup throws.
        /// </summary>
        private string SearchPrePath()
        {
            string preFixPath = "";
            try
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                string path = asm.Location;
                preFixPath = Path.GetDirectoryName(path);
            }
            catch { }
            return preFixPath;
        }
        /// <summary>
        /// There is no bounds check or catch here, so an index outside 0 to TemCount-1, or a call
        /// before SetData, throws to the caller.
        /// </summary>
        public void SetTempData(float OtherData, int OtherIndex)
        {
            TempData[OtherIndex] = OtherData;
        }
        public void SetIllData(float OtherData, int OtherIndex)
        {
            IllData[OtherIndex] = OtherData;
        }

        //設定WebServer的port號
        public void SetPort(int Inport) { MyPort = Inport; }
        //開啟WebServer Service
        public bool StartService()
        {
            try
            {
                ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Only the listening socket gets the 1 s send timeout; accepted sockets do not
                // inherit it. A receive timeout here would make Accept fail after 1 s on Linux.
                ServerSocket.SendTimeout = 1000;
                IPEndPoint EndPoint = new IPEndPoint(IPAddress.Any, MyPort);                
                ServerSocket.Bind(EndPoint);
                ServerSocket.Listen(1024);
                workerThread = new Thread(new ThreadStart(Run));
                // A background thread, so a stopped service's process can end while it waits in
                // Accept.
                workerThread.IsBackground = true;
                workerThread.Start();
            }
            catch { if (ServerSocket != null) ServerSocket.Close(); return false; }
            return true;
        }

        /// <summary>
        /// OpenWebServer is static, so this switch is shared by every WebServer instance.
        /// </summary>
        public void WebService(bool openWeb)
        {
            try
            {
                if (openWeb == true)
                {
                    OpenWebServer = true;
                }
                else
                {
                    OpenWebServer = false;
                } 
            }
            catch
            { 
            }
        }

        //主進程
        private void Run()
        {
            try
            {
                // Accept blocks until a client connects; any exception, for example after
                // ServerSocket is closed, ends the loop, and no further connections are taken.
                while (true)
                {
                    // 若有收到web要求
                    Socket HandlerSocket = ServerSocket.Accept();//阻塞式函数

                    ServerThread newConnection = new ServerThread();
                    newConnection.SetSocket(HandlerSocket);
                    // Each connection gets the values and array references current at accept time;
                    // a later SetData allocates new arrays that existing connections do not
                    // receive.
                    newConnection.SetData(InverterCount, TemCount, IllCount, MachineName, CO2Save, MoneySave, DollarSign,DBInterval);
                    newConnection.ReceiveData(OutpowerData, TempData, IllData);
                    // Each connection runs RunMe on its own foreground thread, unlike the
                    // background accept loop.
                    Thread workerThread = new Thread(new ThreadStart(newConnection.RunMe));
                    workerThread.Start();
                }
            }
            catch
            {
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
            String LocalIP;
            IPAddress[] ServerIPAddressArray = null;            
            // Returns the first address the host name resolves to, or an empty string if the
            // lookup fails or finds none.
            try { ServerIPAddressArray = Dns.GetHostByName(Dns.GetHostName()).AddressList; LocalIP = ServerIPAddressArray[0].ToString(); }
            catch { LocalIP = ""; }
            return LocalIP;
        }
    }
}

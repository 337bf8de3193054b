/*
 * Serves one browser connection from figures handed in beforehand. SetSocket gives the accepted
 * socket, SetData the plant's counts, names and saving factors, and ReceiveData the latest
 * readings, all before RunMe is called. RunMe reads and discards the request, builds the page with
 * MakePage, sends it as an HTTP/1.0 response and closes the socket in every case. MakePage treats
 * row 0 of the power table as the plant total and rows 1 to InverterCount as the inverters, and
 * reads sensor names from MachineName after the inverter names.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace WebService
{
    /// <summary>
    /// Answers one browser request with the live page: each inverter's output power and energy,
    /// the plant total, CO2 and money saved, temperatures and sunlight. Nothing is served while
    /// WebServer.OpenWebServer is false.
    /// </summary>
    class ServerThread
    {
        private Socket MySocket;
        private int InverterCount, TemCount, IllCount, DBInterval;
        /// <summary>
        /// Inverter names come first, then temperature sensors, then sunlight sensors, so it needs
        /// InverterCount + TemCount + IllCount entries.
        /// </summary>
        private string[] MachineName;
        private double CO2Save, MoneySave;
        private string DollarSign;
        /// <summary>
        /// Row 0 is the plant total and row i is inverter i; column 0 is output power in hundredths
        /// of a kW, and columns 1 and 2 are the high and low words of the energy.
        /// </summary>
        private float[,] OutpowerData;
        private float[] TempData, IllData;

        public void SetSocket(Socket InSocket)
        {
            MySocket = InSocket;
        }

        public void SetData(int T_InverterCount, int T_TemCount, int T_IllCount, string[] T_MachineName, double T_CO2Save, double T_MoneySave, string T_DollarSign, int T_DBInterval)
        {
            InverterCount = T_InverterCount;
            TemCount = T_TemCount;
            IllCount = T_IllCount;
            MachineName = T_MachineName;
            CO2Save = T_CO2Save;
            MoneySave = T_MoneySave;
            DollarSign = T_DollarSign;
            DBInterval = T_DBInterval;
        }

        public void ReceiveData(float[,] T_OutpowerData, float[] T_TempData, float[] T_IllData)
        {
            OutpowerData = T_OutpowerData;
            TempData = T_TempData;
            IllData = T_IllData;
        }

        /// <summary>
        /// The energy counter is two words, high first.
        /// </summary>
        private double Energy(int Index)
        {
            // Example: columns 1 and 500 give 65536 + 500 = 66036 kWh.
            return OutpowerData[Index, 1] * 65536.0 + OutpowerData[Index, 2];
        }

        /// <summary>
        /// Output power registers are scaled by 100.
        /// </summary>
        private string Row(string Name, int Index)
        {
            return "<tr><td>" + Name + "</td><td>" + (OutpowerData[Index, 0] / 100.0).ToString("0.00") + "</td><td>" + Energy(Index).ToString("0") + "</td></tr>";
        }

        public string MakePage()
        {
            // The page reloads itself every DBInterval seconds, but never more often than every 5
            // seconds: an interval of 2 gives 5.
            StringBuilder Page = new StringBuilder("<html><head><meta http-equiv=\"refresh\" content=\"" + Math.Max(DBInterval, 5) + "\"><title>" + SolarMonConsole.MainThread.TitleName + "</title></head><body>");
            Page.Append("<h1>" + SolarMonConsole.MainThread.TitleName + "</h1><table border=\"1\"><tr><th>Inverter</th><th>Output Power (kW)</th><th>Energy (kWh)</th></tr>");
            for (int i = 1; i <= InverterCount; i++)
                Page.Append(Row(MachineName[i - 1], i));
            Page.Append(Row("Total", 0) + "</table>");
            Page.Append("<p>CO2 saved: " + (Energy(0) * CO2Save).ToString("0.00") + " kg</p>");
            Page.Append("<p>Money saved: " + (Energy(0) * MoneySave).ToString("0.00") + " " + DollarSign + "</p><table border=\"1\">");
            for (int i = 0; i < TemCount; i++)
                Page.Append("<tr><td>" + MachineName[InverterCount + i] + "</td><td>" + TempData[i] + " &deg;C</td></tr>");
            for (int i = 0; i < IllCount; i++)
                Page.Append("<tr><td>" + MachineName[InverterCount + TemCount + i] + "</td><td>" + IllData[i] + " W/m&sup2;</td></tr>");
            return Page.Append("</table></body></html>").ToString();
        }

        public void RunMe()
        {
            try
            {
                if (WebServer.OpenWebServer)
                {
                    // The request is only taken off the socket and never looked at, so every path
                    // gets the same page.
                    MySocket.Receive(new byte[4096]);
                    byte[] Body = Encoding.UTF8.GetBytes(MakePage());
                    // Content-Length is the UTF-8 byte count of the page, so it is taken from Body
                    // after encoding.
                    string Header = "HTTP/1.0 200 OK\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: " + Body.Length + "\r\nConnection: close\r\n\r\n";
                    MySocket.Send(Encoding.ASCII.GetBytes(Header));
                    MySocket.Send(Body);
                }
            }
            catch { }
            finally
            {
                MySocket.Close();
            }
        }
    }
}

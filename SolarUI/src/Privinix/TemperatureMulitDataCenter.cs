/*
 * Polls one temperature device through ConnectObj with a two-stage state machine that advances one
 * step per ProcessRun call. "Start" connects or reconnects, then moves to "Measurement1".
 * "Measurement1" sends a one-word read of address 0x19 to the device ID and waits for the reply.
 * InData then checks its CRC and length and stores it in JMC, and ADC takes its value from there.
 * Stage and Adress are shared: MakeSendByte picks the frame by Stage and sets Adress, which InData
 * uses as the store location. Counters record sends, successes, CRC or length errors, and empty
 * replies.
 */
using System;
using System.Threading;

namespace Privinix
{
    public class TemperatureMulitDataCenter: AbMulitDataCenterClass
    {
        /// <summary>
        /// Local register image. Its only block covers word addresses 0 to 0x3F, which includes the
        /// 0x19 read in Measurement1.
        /// </summary>
        JBUSMemClass JMC = new JBUSMemClass();
        public TemperatureDataClass ADC = new TemperatureDataClass();

        private string Stage = "Start";
        /// <summary>
        /// MakeSendByte overwrites this with 0x19 in Measurement1 before InData stores at it. The
        /// starting value lies outside the JMC block.
        /// </summary>
        private int Adress = 0xE000;
        private byte[] SendByte = new byte[0];
        private byte[] Recebyte = new byte[0];
 
        /// <summary>
        /// Counts consecutive failed reads while connected. It is reset on success, after
        /// connecting, and when the failure limit is reached.
        /// </summary>
        private int ErrorTime = 0;
        private int BeforeSendWaitTime = 100;
        /// <summary>
        /// Reply timeout, passed to GetReceiveWait.
        /// </summary>
        private   int  Rs232WaitTime=5000;

        public UInt64 TotalSendTime = 0;
        public UInt64 SuccessTime = 0;
        /// <summary>
        /// Counts length mismatches as well as CRC failures (see InData).
        /// </summary>
        public UInt64 CRCErrorTime = 0;
        public UInt64 NoResponeTime = 0;



        public int ArrayIndex = 0;
        public bool IsFocus = false;


        public TemperatureMulitDataCenter(int InID, string ProgramPath, string InName)
        {           
            _priority = 5;
            ID = InID;
            Name = InName;

            Stage = "Start";

            JMC.AddMem(0, 0x40);     
        }

        public override void ProcessRun()
        {
                       
            int i;
            // Losing the link at any stage clears IsConnect and returns to Start before the switch
            // runs, so the same call can already try to reconnect.
            if (!ConnectObj.GetIsConnect)
            {
                IsConnect = false;
                Stage = "Start";
            }            
            switch (Stage)
            {
                case "Start":
                    if (ConnectObj.GetIsConnect)
                    {                       
                        if (Debug) ShowMsg("Temperature" + ID.ToString() + "Check Connect OK \t");                        
                        Stage = "Measurement1";
                        ErrorTime = 0;
                    }
                    else
                    {                       
                        Thread.Sleep(250);
                        ConnectObj.Connect();
                        if (ConnectObj.GetIsConnect)
                        {
                            // Over RJ45, the Start frame is sent once right after connecting, no
                            // reply is read, and a 200 ms pause follows. It is built while Stage
                            // is still "Start".
                            if (ConnectObj.GetConnectType == "RJ45")
                            {
                                SendByte = MakeSendByte();
                                ConnectObj.SendByte(SendByte);
                                Thread.Sleep(200);
                            }

                            if (Debug) ShowMsg("Temperature ID " + ID.ToString() + " Try Connect and success.\t");                            
                            Stage = "Measurement1";
                            ErrorTime = 0;
                        }
                        else
                        {
                            if (Debug) ShowMsg("Temperature ID " + ID.ToString() + " Try Connect and Fail.....!\t");                            
                            // DoneAll is set even on failure so the cycle ends, and the next
                            // ProcessRun retries from Start.
                            DoneAll = true;
                            Stage = "Start";
                        }
                    }
                    break;
                case "Measurement1":
                    Thread.Sleep(BeforeSendWaitTime);

                    SendByte = MakeSendByte();
                    ConnectObj.SendByte(SendByte);
                    TotalSendTime++;

                    if (Debug) ShowMsg("Temperature ID " + ID.ToString() + Stage + " Send \t" + ByteToString(SendByte));
                    
                    // The expected reply length is two data bytes per requested word plus ID,
                    // function, count and two CRC bytes; for one word that is 1*2+5 = 7.
                    ConnectObj.GetReceiveWait(ref Recebyte, Rs232WaitTime, SendByte[5] * 2 + 5);                    

                    i = InData(Recebyte);
                    if (i == (int)Emun_GetDataEror.ExecuteOK)
                    {
                        ADC.InJbusData(JMC);
                        if (Debug) ShowMsg("Temperature ID " + ID.ToString() + Stage + " Rece OK   \t" + ByteToString(Recebyte));
                       
                        Stage = "Measurement1";
                        ErrorTime = 0;
                        DoneAll = true;
                    }
                    else
                    {
                        if (Debug)
                            ShowMsg("Machine" + ID.ToString() + Stage + " Rece Fail! \t" + ByteToString(Recebyte));
                        //if fail ,this machine maybe off-line;
                        if (IsConnect)
                        {
                            // Once the device has answered (IsConnect), three failures are
                            // retried. The fourth in a row (ErrorTime 4) clears _MachineConnect
                            // and ends the cycle. Before any success, each failure ends the cycle
                            // at once.
                            ErrorTime++;
                            if (ErrorTime > 3)
                            {                               
                                _MachineConnect = false;
                                Stage = "Measurement1";
                                ErrorTime = 0;
                                DoneAll = true;
                            }
                            else
                            {
                                // On the retry path DoneAll is left unchanged.
                                Stage = "Measurement1";
                            }
                        }
                        else //沒連上時
                        {
                            Stage = "Measurement1";
                            DoneAll = true;
                        }
                    }
                    break;
            }
        }

        public override void ClearData()
        {
             ADC.Temperature.SetValueAndInJbus(JMC, 0);
        }
        /// <summary>
        /// Returns an empty array for any other Stage. The Measurement1 frame is ID, 3, address
        /// 0x0019 and count 1, plus CRC. The Start frame's bytes are fixed and get no CRC.
        /// </summary>
        private byte[] MakeSendByte()
        {
            byte[] SendByte = new byte[0];
            switch (Stage)
            {
                case "Start":
                    SendByte = new byte[6];
                    SendByte[0] = 0x00;             
                    SendByte[1] = 0x06;             
                    SendByte[2] = 0x17;        
                    SendByte[3] = 0x00;         
                    SendByte[4] = 0x00;          
                    SendByte[5] = 0x03; 
                    break;
                case "Measurement1":
                    SendByte = new byte[6];
                    SendByte[0] = (byte)ID;
                    SendByte[1] = 0x03;
                    SendByte[2] = 0x00;
                    SendByte[3] = 0x19;
                    SendByte[4] = 0x00;
                    SendByte[5] = (byte)0x01;
                    JbusTool.AddCrc(ref  SendByte);
                    Adress = 0x19;
                    break;
            }    

            return SendByte;
        }

        public int InData(byte[] ReceiveData)
        {        

            // An empty buffer means nothing arrived within the wait.
            if (ReceiveData.Length == 0)
            {
                NoResponeTime++;
                return (int)Emun_GetDataEror.NoRespone;
            }
            else if (JbusTool.DataCheck(ReceiveData))
            {
                // Byte 2 is the data byte count, and a valid frame is that many bytes plus 5 (7
                // for one word). Only a frame that passes both checks is stored and marks the
                // device as connected.
                int InLen = ReceiveData[2];
                if (ReceiveData.Length == InLen + 5)
                {
                    JMC.SetJbusMem(Adress, ReceiveData);
                    IsConnect = true;
                    SuccessTime++;
                    return (int)Emun_GetDataEror.ExecuteOK;
                }
                else
                {
                    CRCErrorTime++;
                    return (int)Emun_GetDataEror.LenFrontCheckError;
                }

            }
            else
            {
                CRCErrorTime++;
                return (int)Emun_GetDataEror.CRCError;
            }
        }

        private string ByteToString(byte[] InByte)
        {
            if (InByte.Length == 0)
                return "No Data";

            string Result = "";
            for (int i = 0; i < InByte.Length; i++)
            {
                // Writes each byte as two upper-case hex digits plus a space; {0x01, 0x03} gives
                // "01 03 ".
                Result += string.Format("{0:x2}", InByte[i]).ToUpper() + " ";
            }
            return Result;
        }
        
    }
}

/*
 * Polls one illumination device by ID through ConnectObj, driven by repeated ProcessRun calls that
 * move between the "Start" and "Measurement1" stages. Each measurement builds a read request with
 * MakeSendByte, waits for the reply, checks it in InData, copies it into the shared JMC memory at
 * Adress, and then lets ADC decode the illumination value from that memory. MakeSendByte must run
 * before InData, because it sets Adress to 0x26, which is the address (38) the Illumination field
 * reads. Send, success, error and no-reply counts build up in public counters until
 * ResetStatistical clears them.
 */
using System;

namespace Privinix
{
    public class IlluminationMulitDataCenter:AbMulitDataCenterClass
    {

        /// <summary>
        /// Memory image shared by InData, which writes replies into it, and by ADC and ClearData,
        /// which read and write values there.
        /// </summary>
        JBUSMemClass JMC = new JBUSMemClass();

        string Stage = "Start";//Start,Measurement1

        public IlluminationDataClass ADC = new IlluminationDataClass();
        /// <summary>
        /// Starts at 0xE000 and is set to 0x26 each time a Measurement1 request is built; InData
        /// writes the reply at this address.
        /// </summary>
        int Adress = 0xE000;
        byte[] SendByte = new byte[0];

        byte[] Recebyte = new byte[0];

        /// <summary>
        /// Consecutive failed replies while IsConnect is true; reset to 0 on a success or on a new
        /// connection.
        /// </summary>
        int ErrorTime = 0;

        int BeforeSendWaitTime = 100;
        int Rs232WaitTime = 5000;

        /// <summary>
        /// CRCErrorTime counts both failed checks and wrong reply lengths.
        /// </summary>
        public UInt64 TotalSendTime = 0;
        public UInt64 SuccessTime = 0;
        public UInt64 CRCErrorTime = 0;
        public UInt64 NoResponeTime = 0;

        public int ArrayIndex = 0;

        public bool IsFocus = false;

        public IlluminationMulitDataCenter(int InID, string ProgramPath, string InName)
        {

            _priority = 5;

            ID = InID;

            Name = InName;

            Stage = "Start";

            //開出記憶體
            JMC.AddMem(0x0000, 64);
        }

        public override void ProcessRun()
        {

            int ErrorCode = 0;




            // A lost connection resets the stage, so the switch below goes straight to the
            // reconnect path in this same call.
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
                        if (Debug) ShowMsg("Illumination" + ID.ToString() + "Check Connect OK \t");
                        Stage = "Measurement1";
                        ErrorTime = 0;
                    }
                    else//嘗試連線
                    {

                        System.Threading.Thread.Sleep(250);
                        ConnectObj.Connect();

                        if (ConnectObj.GetIsConnect)
                        {

                            // Stage is still "Start" here, so MakeSendByte builds the fixed
                            // six-byte Start frame without a CRC; no reply is read, and the code
                            // only waits 200 ms.
                            if (ConnectObj.GetConnectType == "RJ45")
                            {
                                SendByte = MakeSendByte();

                                ConnectObj.SendByte(SendByte);

                                System.Threading.Thread.Sleep(200);
                            }


                            if (Debug) ShowMsg("Illumination ID " + ID.ToString() + " Try Connect and success.\t");
                            Stage = "Measurement1";
                            ErrorTime = 0;

                        }
                        else
                        {
                            if (Debug) ShowMsg("Illumination ID " + ID.ToString() + " Try Connect and Fail.....!\t");
                            // A failed attempt still sets DoneAll and stays in Start, so the next
                            // call tries again.
                            DoneAll = true;
                            Stage = "Start";
                        }


                    }
                    break;
                case "Measurement1":
                    System.Threading.Thread.Sleep(BeforeSendWaitTime);


                    SendByte = MakeSendByte();

                    ConnectObj.SendByte(SendByte);

                    TotalSendTime += 1;

                    if (Debug) ShowMsg("Illumination ID " + ID.ToString() + Stage + " Send \t" + ByteToString(SendByte));

                    // SendByte[5] is the count byte 0x02 set in MakeSendByte, so the expected
                    // reply length is 2 * 2 + 5 = 9 bytes.
                    ConnectObj.GetReceiveWait(ref Recebyte, Rs232WaitTime, SendByte[5] * 2 + 5);



                    // InData returns 0 on success, 1 for no data, 2 when the JbusTool check fails
                    // and 3 for a wrong length.
                    ErrorCode = InData(Recebyte);

                    if (ErrorCode == 0)
                    {
                        // ADC decodes a new value only after a good reply has been stored in JMC.
                        ADC.InJbusData(JMC);

                        if (Debug) ShowMsg("Illumination ID " + ID.ToString() + Stage + " Rece OK   \t" + ByteToString(Recebyte));
                        Stage = "Measurement1";
                        ErrorTime = 0;

                        DoneAll = true;

                    }
                    else
                    {
                        if (Debug) ShowMsg("Machine" + ID.ToString() + Stage + " Rece Fail! \t" + ByteToString(Recebyte));
                        //如果收不到資料
                        if (IsConnect)
                        {
                            // Failures 1 to 3 leave DoneAll unset; the fourth in a row sets
                            // _MachineConnect to false, resets the count and sets DoneAll.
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
                                Stage = "Measurement1";
                            }
                        }
                        else
                        {
                            // Before a good reply has set IsConnect, a failure sets DoneAll at
                            // once without being counted.
                            Stage = "Measurement1";
                            DoneAll = true;
                        }



                    }
                    break;
            }




        }


        /// <summary>
        /// The literal 0 picks the int overload; Illumination is a double word with ratio 1, so 0
        /// is written at address 38 and StrVal becomes "0".
        /// </summary>
        public override void ClearData()
        {
            ADC.Illumination.SetValueAndInJbus(JMC, 0);

        }

        /// <summary>
        /// Builds the request for the current Stage; any other stage gives an empty array.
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
                    // The cast keeps only the low eight bits, so an ID above 255 wraps.
                    SendByte[0] = (byte)ID;
                    SendByte[1] = 0x03;
                    SendByte[2] = 0x00;
                    SendByte[3] = 0x26;
                    SendByte[4] = 0x00;
                    SendByte[5] = 0x02;

                    JbusTool.AddCrc(ref SendByte);

                    Adress = 0x26;
                    break;
            }
            return SendByte;
        }
        //讀取資料
        public int InData(byte[] ReceiveData)
        {


            // An empty reply counts as no response and returns 1 without touching JMC.
            if (ReceiveData.Length == 0)
            {
                NoResponeTime += 1;
                return 1;

            }
            else if (JbusTool.DataCheck(ReceiveData))
            {
                // Byte 2 holds the data byte count, and the reply is accepted only if its total
                // length is that count plus 5, e.g. 4 data bytes in a 9-byte reply.
                int DataLen = ReceiveData[2];

                if (ReceiveData.Length == DataLen + 5)
                {
                    JMC.SetJbusMem(Adress, ReceiveData);
                    // ProcessRun counts failures toward the disconnect limit only once this flag
                    // is set.
                    IsConnect = true;
                    SuccessTime += 1;
                    return 0;
                }
                else
                {
                    CRCErrorTime += 1;
                    return 3;
                }
            }
            else
            {
                CRCErrorTime += 1;
                return 2;
            }
        }



        /// <summary>
        /// Formats each byte as two uppercase hex digits followed by a space, e.g. {0x01, 0xAB}
        /// gives "01 AB "; an empty array gives "No Data".
        /// </summary>
        private string ByteToString(byte[] InByte)
        {
            string StrVal = "";
            if (InByte.Length == 0) return "No Data";


            for (int i = 0; i < InByte.Length; i++)
            {
                StrVal = StrVal + string.Format("{0:x2}", InByte[i]).ToUpper() + " ";
            }
            return StrVal;
        }

        public void ResetStatistical()
        {
            TotalSendTime = 0;
            SuccessTime = 0;
            CRCErrorTime = 0;
            NoResponeTime = 0;
        }

    }
}

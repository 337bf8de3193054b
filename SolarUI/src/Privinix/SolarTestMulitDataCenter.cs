/*
 * Polls one inverter over a shared link with read requests, one step per ProcessRun call. It
 * copies each reply into a local register image, JMC, which SolarDataClass (ADC) decodes into
 * readings. Stages run Start, Measurement1, Measurement2, Measurement3, then back to Measurement1.
 * Each measurement stage sends a request, waits for the reply, and on success stores it at the
 * address MakeSendByte chose. DoneAll is set true when a three-read cycle ends, or when a connect
 * or read attempt gives up. After the first read of a cycle, alarm and error bits are compared
 * with their last seen values, and only changes raise events.
 */
using System;
using System.Threading;


namespace Privinix {
    public class SolarTestMulitDataCenter : AbMulitDataCenterClass {
        public event AlarmDelegate AlarmEvent;
        public event ErrorDelegate ErrorEvent;

        /// <summary>
        /// Register image that InData fills and ADC decodes; the constructor reserves it from
        /// 0xC000.
        /// </summary>
        private JBUSMemClass JMC = new JBUSMemClass();
        public SolarDataClass ADC;
        /// <summary>
        /// Last seen alarm and error bits, sized to ADC's arrays. They start all false, so the
        /// first check raises events only for bits that are already set.
        /// </summary>
        private bool[] SaveAlarm;
        private bool[] SaveError;
        /// <summary>
        /// Stage names drive both ProcessRun and MakeSendByte, so the strings must match exactly in
        /// both switches.
        /// </summary>
        private string Stage = "Start";

        /// <summary>
        /// Where the next reply is stored. MakeSendByte sets it to match each request, so the reply
        /// passed to InData must belong to the last request built.
        /// </summary>
        private int Adress = 0xE000;
        private byte[] SendByte = new byte[0];
        private byte[] Recebyte = new byte[0];
        /// <summary>
        /// Consecutive failed reads while connected; reset on each success.
        /// </summary>
        private int ErrorTime = 0;

        /// <summary>
        /// BeforeSendWaitTime is slept in milliseconds before every request. Rs232WaitTime is
        /// passed to GetReceiveWait as its wait.
        /// </summary>
        private int BeforeSendWaitTime = 250;
        private int Rs232WaitTime = 800;

        /// <summary>
        /// Counters for requests sent, replies accepted, replies rejected by the check or the
        /// length test, and empty replies. ResetStatistical zeroes them.
        /// </summary>
        public ulong TotalSendTime = 0;
        public ulong SuccessTime = 0;
        public ulong CRCErrorTime = 0;
        public ulong NoResponeTime = 0;

        public int ArrayIndex = 0;
        public bool IsFocus = false;
        /// <summary>
        /// Sets _priority to 5 instead of the base default of 1. ADC must exist before the
        /// saved-bit arrays are sized from it.
        /// </summary>
        public SolarTestMulitDataCenter(int InID, string ProgramPath, string InName) {
            _priority = 5;
            ID = InID;
            Name = InName;
            Stage = "Start";
            JMC.AddMem(0xC000, 1024);
            ADC = new SolarDataClass();
            SaveAlarm = new bool[ADC.Alarm.Length];
            SaveError = new bool[ADC.Error.Length];
        }

        public void SetWaitTime(int InBeforeSendWaitTime, int InRs232WaitTime) {
            BeforeSendWaitTime = InBeforeSendWaitTime;
            Rs232WaitTime = InRs232WaitTime;
        }

        /// <summary>
        /// Only raises the stored total: 900 after 1000 leaves 1000. The new value is written into
        /// JMC, and ADC is decoded again from it.
        /// </summary>
        public void SetTotalPower(int InTotalPower) {
            long InTo = ADC.Total_Output_Power.ValueL;
            if (InTotalPower > InTo) {
                JMC.SetDoubleWord(ADC.Total_Output_Power.MyAdress, InTotalPower);
                ADC.InJbusData(JMC);
            }

        }

        /// <summary>
        /// Runs one stage per call and can block for the sleeps and the reply wait.
        /// </summary>
        public override void ProcessRun() {

            int re = 0;

            // A lost link resets to Start. Setting IsConnect false fires ClearData and
            // DisConnectEvent only if the device was connected.
            if (!ConnectObj.GetIsConnect) {
                IsConnect = false;
                Stage = "Start";
            }

            switch (Stage) {
                case "Start":
                    if (ConnectObj.GetIsConnect) {
                        if (Debug)
                            ShowMsg("Machine" + ID.ToString() + "Check Connect OK \t");
                        Stage = "Measurement1";
                        ErrorTime = 0;
                    }
                    else {
                        // Sleeps before each reconnect attempt, so a dead link costs at least 250
                        // ms per call.
                        Thread.Sleep(250);
                        ConnectObj.Connect();

                        if (ConnectObj.GetIsConnect) {
                            if (ConnectObj.GetConnectType == "RJ45") { //RJ45要清除RS232轉過來可能多送的資料
                                // Stage is still Start here, so MakeSendByte builds the fixed
                                // six-byte Start frame. No reply is read.
                                SendByte = MakeSendByte();
                                ConnectObj.SendByte(SendByte);
                                Thread.Sleep(200);
                            }
                            if (Debug)
                                ShowMsg("ID " + ID.ToString() + " Try Connect and success.\t");
                            Stage = "Measurement1";
                            ErrorTime = 0;
                        }
                        else {
                            if (Debug)
                                ShowMsg("ID " + ID.ToString() + " Try Connect and Fail.....!\t");
                            // A failed connect ends this round with DoneAll; the next call tries
                            // again from Start.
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
                    if (Debug)
                        ShowMsg("Machine" + ID.ToString() + Stage + " Send \t" + ByteToString(SendByte));
                    // Expected length comes from request byte 5, the count 0x14 = 20 registers:
                    // 20*2 + 5 = 45 bytes. That is address, function, byte count, 40 data bytes
                    // and two CRC bytes.
                    ConnectObj.GetReceiveWait(ref Recebyte, Rs232WaitTime, SendByte[5] * 2 + 5);
                    re = InData(Recebyte);
                    if (re == 0) {
                        ADC.InJbusData(JMC);
                        // Alarm and error changes are checked only after this first read of the
                        // cycle.
                        CheckAlarmError();
                        if (Debug)
                            ShowMsg("Machine" + ID.ToString() + Stage + " Rece OK   \t" + ByteToString(Recebyte));
                        Stage = "Measurement2";
                        ErrorTime = 0;

                    }
                    else {
                        if (Debug)
                            ShowMsg("Machine" + ID.ToString() + Stage + " Rece Fail! \t" + ByteToString(Recebyte));
                        // While connected, a failing read is retried up to three times in a row.
                        // The fourth failure drops the connection and restarts at Measurement1.
                        // Before any success, a single failure ends the round.
                        if (IsConnect) {
                            ErrorTime++;
                            if (ErrorTime > 3) {
                                IsConnect = false;
                                Stage = "Measurement1";
                                ErrorTime = 0;
                                DoneAll = true;
                            }
                            else {
                                Stage = "Measurement1";
                            }
                        }
                        else { //第一次就通不過
                            Stage = "Measurement1";
                            DoneAll = true;
                        }

                    }
                    break;
                case "Measurement2":
                    Thread.Sleep(BeforeSendWaitTime);
                    SendByte = MakeSendByte();
                    ConnectObj.SendByte(SendByte);
                    TotalSendTime++;
                    if (Debug)
                        ShowMsg("Machine" + ID.ToString() + Stage + " Send \t" + ByteToString(SendByte));
                    ConnectObj.GetReceiveWait(ref Recebyte, Rs232WaitTime, SendByte[5] * 2 + 5);
                    re = InData(Recebyte);
                    if (re == 0) {
                        ADC.InJbusData(JMC);
                        if (Debug)
                            ShowMsg("Machine" + ID.ToString() + Stage + " Rece OK   \t" + ByteToString(Recebyte));
                        Stage = "Measurement3";
                        ErrorTime = 0;

                    }
                    else {
                        if (Debug)
                            ShowMsg("Machine" + ID.ToString() + Stage + " Rece Fail! \t" + ByteToString(Recebyte));
                        if (IsConnect) {
                            ErrorTime++;
                            if (ErrorTime > 3) {
                                IsConnect = false;
                                DoneAll = true;
                                Stage = "Measurement1";
                                ErrorTime = 0;

                            }
                            else {
                                // Retries the same read; only a success moves to the next stage.
                                Stage = "Measurement2";
                            }
                        }
                        else {
                            Stage = "Measurement1";
                            DoneAll = true;
                        }
                    }
                    break;
                case "Measurement3":
                    Thread.Sleep(BeforeSendWaitTime);
                    SendByte = MakeSendByte();
                    ConnectObj.SendByte(SendByte);
                    TotalSendTime++;
                    if (Debug)
                        ShowMsg("Machine" + ID.ToString() + Stage + " Send \t" + ByteToString(SendByte));

                    ConnectObj.GetReceiveWait(ref Recebyte, Rs232WaitTime, SendByte[5] * 2 + 5);
                    re = InData(Recebyte);
                    if (re == 0) {
                        ADC.InJbusData(JMC);

                        if (Debug)
                            ShowMsg("Machine" + ID.ToString() + Stage + " Rece OK   \t" + ByteToString(Recebyte));
                        // A full cycle of three reads ends here, and the next call starts again at
                        // Measurement1.
                        Stage = "Measurement1";
                        ErrorTime = 0;
                        DoneAll = true;
                    }
                    else {
                        if (Debug)
                            ShowMsg("Machine" + ID.ToString() + Stage + " Rece Fail! \t" + ByteToString(Recebyte));
                        if (IsConnect) {
                            ErrorTime++;
                            if (ErrorTime > 3) {
                                IsConnect = false;
                                DoneAll = true;
                                Stage = "Measurement1";
                                ErrorTime = 0;

                            }
                            else {
                                Stage = "Measurement3";
                            }
                        }
                        else {
                            Stage = "Measurement1";
                            DoneAll = true;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Zeroes alarms, errors and live readings through SetValueAndInJbus with JMC.
        /// Total_Output_Power is not in the list, so it is not reset here. Runs from the base
        /// IsConnect setter on a drop.
        /// </summary>
        public override void ClearData() {

            for (int i = 0; i < ADC.Alarm.Length; i++) {
                ADC.Alarm[i].SetValueAndInJbus(JMC, false);
            }
            for (int i = 0; i < ADC.Error.Length; i++) {
                ADC.Error[i].SetValueAndInJbus(JMC, false);
            }
            ADC.Output_power.SetValueAndInJbus(JMC, 0);
            ADC.AC_voltage_phase_L1.SetValueAndInJbus(JMC, 0);
            ADC.AC_voltage_phase_L2.SetValueAndInJbus(JMC, 0);
            ADC.AC_voltage_phase_L1L2.SetValueAndInJbus(JMC, 0);
            ADC.AC_output_current_L1.SetValueAndInJbus(JMC, 0);
            ADC.AC_output_current_L2.SetValueAndInJbus(JMC, 0);
            ADC.AC_frequency.SetValueAndInJbus(JMC, 0);
            ADC.DC_Bus_Positive_voltage.SetValueAndInJbus(JMC, 0);

            ADC.DC_Bus_Negative_voltage.SetValueAndInJbus(JMC, 0);
            ADC.Inverter_internal_temperature.SetValueAndInJbus(JMC, 0);
            ADC.Inverter_Heat_sink_temperature.SetValueAndInJbus(JMC, 0);
            ADC.DC1_input_voltage.SetValueAndInJbus(JMC, 0);
            ADC.DC2_input_voltage.SetValueAndInJbus(JMC, 0);
            ADC.DC1_input_current.SetValueAndInJbus(JMC, 0);
            ADC.DC2_input_current.SetValueAndInJbus(JMC, 0);
            ADC.Input_Power_A.SetValueAndInJbus(JMC, 0);
            ADC.Input_Power_B.SetValueAndInJbus(JMC, 0);

            ADC.AC_voltage_phase_L2L3.SetValueAndInJbus(JMC, 0);
            ADC.AC_frequency_L2.SetValueAndInJbus(JMC, 0);
            ADC.AC_voltage_phase_L3.SetValueAndInJbus(JMC, 0);
            ADC.AC_voltage_phase_L3L1.SetValueAndInJbus(JMC, 0);
            ADC.AC_frequency_L3.SetValueAndInJbus(JMC, 0);
            ADC.AC_output_current_L3.SetValueAndInJbus(JMC, 0);
        }
        /// <summary>
        /// Edge detection: an event fires only when a bit differs from the copy saved at the last
        /// check, and it passes the bit index and the new value.
        /// </summary>
        private void CheckAlarmError() {
            for (int i = 0; i < ADC.Alarm.Length; i++) {
                if (ADC.Alarm[i].ValueB != SaveAlarm[i]) {
                    SaveAlarm[i] = ADC.Alarm[i].ValueB;
                    if (AlarmEvent != null)
                        AlarmEvent(this, i, ADC.Alarm[i].ValueB);
                }
            }
            for (int i = 0; i < ADC.Error.Length; i++) {
                if (ADC.Error[i].ValueB != SaveError[i]) {
                    SaveError[i] = ADC.Error[i].ValueB;
                    if (ErrorEvent != null)
                        ErrorEvent(this, i, ADC.Error[i].ValueB);
                }
            }
        }
        /// <summary>
        /// Builds the request for the current Stage: device ID, function 3, start register high and
        /// low byte, register count 0x0014, then JbusTool.AddCrc. Each measurement stage also sets
        /// Adress to its start register, for example 0xC020 for Measurement2. The cast keeps only
        /// the low eight bits of ID.
        /// </summary>
        private byte[] MakeSendByte() {
            byte[] re = new byte[0];
            switch (Stage) {
                case "Start":
                    // The Start frame carries no device ID and no CRC.
                    re = new byte[6];
                    re[0] = 0;
                    re[1] = 0x06;
                    re[2] = 0x17;
                    re[3] = 0x00;
                    re[4] = 0x00;
                    re[5] = 0x3;
                    break;
                case "Measurement1":

                    re = new byte[6];
                    re[0] = (byte)ID;
                    re[1] = 0x3;
                    re[2] = 0xC0;
                    re[3] = 0x00;
                    re[4] = 0x00;
                    re[5] = 0x14;
                    JbusTool.AddCrc(ref re);
                    Adress = 0xC000;
                    break;
                case "Measurement2":

                    re = new byte[6];
                    re[0] = (byte)ID;
                    re[1] = 0x3;
                    re[2] = 0xC0;
                    re[3] = 0x20;
                    re[4] = 0x00;
                    re[5] = 0x14;
                    JbusTool.AddCrc(ref re);
                    Adress = 0xC020;
                    break;
                case "Measurement3":

                    re = new byte[6];
                    re[0] = (byte)ID;
                    re[1] = 0x3;
                    re[2] = 0xC0;
                    re[3] = 0x34;
                    re[4] = 0x00;
                    re[5] = 0x14;
                    JbusTool.AddCrc(ref re);
                    Adress = 0xC034;
                    break;
            }
            return re;
        }
        /// <summary>
        /// Returns 0 when the reply passes JbusTool.DataCheck and its length equals byte count + 5.
        /// It returns 1 for no data, 2 for a failed check and 3 for a length mismatch. Only a 0
        /// result copies the reply into JMC at Adress and sets IsConnect, which fires ConnectEvent
        /// on the first success.
        /// </summary>
        public int InData(byte[] ReceiveData) {
            if (ReceiveData.Length == 0) {
                NoResponeTime++;
                return 1;
            }
            else if (JbusTool.DataCheck(ReceiveData)) {
                int index = ReceiveData[2];
                if (ReceiveData.Length == index + 5) {
                    JMC.SetJbusMem(Adress, ReceiveData);
                    IsConnect = true;
                    SuccessTime++;
                    return 0;
                }
                else {
                    CRCErrorTime++;
                    return 3;
                }
            }
            else {
                CRCErrorTime++;
                return 2;
            }
        }
        /// <summary>
        /// Hex dump for debug messages: bytes 1 and 3 give "01 03 " with a trailing space, and an
        /// empty array gives "No Data".
        /// </summary>
        private string ByteToString(byte[] InByte) {
            string re = "";
            if (InByte.Length == 0)
                return "No Data";
            else {
                for (int i = 0; i < InByte.Length; i++) {
                    re += string.Format("{0:x2}", InByte[i]).ToUpper() + " ";
                }
                return re;
            }

        }
        public void ResetStatistical() {
            TotalSendTime = 0;
            SuccessTime = 0;
            CRCErrorTime = 0;
            NoResponeTime = 0;
        }
    }
}

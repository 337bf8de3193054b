/*
 * Polls a set of inverters, temperature sensors and illumination sensors one device at a time,
 * then stores their readings in databases and CSV reports and raises alarm and error notices.
 * Manage must run first: Init reads Config.set and AESetting.set and builds the per-device parser
 * and data arrays, then the socket server starts, changeDevice opens a link to device 1, and two
 * 0.8 second timers begin. The poll timer walks a TestCon → SendByte → ReceiveByte state machine
 * for the current device and pushes parsed values to the data objects, the socket client and the
 * optional web server. The store timer writes bank entries and CSV files when the clock second
 * matches the configured interval. Both timers, and the Connect and DisConnect callbacks wired
 * into every link object, share MachineIndex, the status arrays and the data objects.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Reflection;
using System.Text;

using CommunicationProtocal;
using DataOBJ;
using ConnectOBJ;
using SocketServer;

namespace SolarMonConsole
{
    /// <summary>
    /// Keeps every piece of polling, storage and export state in instance fields. Manage starts the
    /// work, and changeDevice subscribes the public Connect and DisConnect methods to each new link
    /// object's connect and disconnect events.
    /// </summary>
    class MainThread
    {
        //-------global var---------
        string PrePath, SendUIStr = "";
        /// <summary>
        /// When false, diagnostic lines go to the console; it starts true, so nothing is printed
        /// unless it is changed.
        /// </summary>
        public static bool ISService = true;
        /// <summary>
        /// Filled from header field 11 of Config.set each time readConfig runs.
        /// </summary>
        public static string TitleName = "";
        int MachineIndex, InverterCount, TemCount, IllCount, AllMachCount;
        /// <summary>
        /// Seconds between stores. readConfig sets it from header field 3: "30 sec." gives 30, and
        /// "1.5 min." gives 90, because any unit other than "sec." is multiplied by 60.
        /// </summary>
        int StoreDBInterval;
        /// <summary>
        /// One flag per device, 0-based. It is set true after a reply parses and false on an empty
        /// reply or a disconnect. StoreDBPerTime stores only devices whose flag is true, and the
        /// site totals in the tick use live values only for such inverters.
        /// </summary>
        bool[] ConnectStatus;
        /// <summary>
        /// Device names from column 0 of each device line; they label CSV rows and event records.
        /// </summary>
        string[] MachineNameArray;
        /// <summary>
        /// Per inverter, [i,0] is column 1 of its config line and [i,1] is column 5. In mixed mode
        /// WriteCSVAllRowData treats an [i,0] above 5 as feeding all three phases; otherwise an
        /// [i,1] of 0, 1 or 2 picks phase A, B or C.
        /// </summary>
        int[,] InverterSet;
        /// <summary>
        /// Rating per device from IndexTransKW. An unknown index gives 0, which makes the yield
        /// columns "N/A" instead of dividing by zero.
        /// </summary>
        int[] MachinekWArray;
        /// <summary>
        /// Passed as text to each data object's ClearDBData; the value "0" skips the retention
        /// pass.
        /// </summary>
        string DaysRetention;
        /// <summary>
        /// Date of the last retention pass. It starts at DateTime's default value, so the first
        /// pass always sees a gap of at least one day.
        /// </summary>
        protected DateTime LastClearDBTime;
        //--------------------
        //-------jbus var---------
        enum InverterState { AlarmError, Measurements };     
        //--------------------
        //--------connect var-------------
        enum StageName { TestCon, SendByte, ReceiveByte };
        /// <summary>
        /// Current step of the per-device state machine in MainThreadTimer_Tick; changeDevice
        /// resets it to TestCon.
        /// </summary>
        StageName stage;
        /// <summary>
        /// Kind of the current device: 0 for an inverter, 1 for temperature, 2 for illumination.
        /// The SendByte step sets it, and ReceiveByte reads it to pick the expected reply length
        /// and parser.
        /// </summary>
        int DeviceNum;
        //--------------------
        //----------datn global var------------        
        protected JBus[] ReceiveJBUS;
        /// <summary>
        /// ReceiveJBUS holds one parser per inverter, indexed MachineIndex - 1; its measurement
        /// arrays are also read for site totals in the tick and in DisConnect. ReceiveOtherJBUS
        /// holds one parser per sensor, temperature sensors first, indexed MachineIndex - 1 -
        /// InverterCount.
        /// </summary>
        protected OtherJBus[] ReceiveOtherJBUS;
        /// <summary>
        /// Tells which of the three inverter reads comes next: AlarmError (0), Measurements (1) or
        /// Measurements + 1 (2). A finished third read sets it back to 0 and moves to the next
        /// device.
        /// </summary>
        int InverterStage = 0;
        /// <summary>
        /// Text for each Language row id, filled by SelectLanguage.
        /// </summary>
        public static string[] words = new string[300];
	    string[] ConfigData, AESettingData;
        /// <summary>
        /// Lifetime output total per inverter, loaded from TempTotalOutputPower.set. It is
        /// rewritten there whenever a reading exceeds it, so it only grows while the program runs
        /// and it survives restarts.
        /// </summary>
        int[] TempTotalOutputPower;
        /// <summary>
        /// Last seen "T"/"F" flag per inverter for each of 64 bits. A row whose first entry is null
        /// has no baseline yet, and AEJudge treats that as a fresh start.
        /// </summary>
        string[,] baseAlarm, baseError;        
	    //--------------------
        //-------public var-----------
        protected DeviceClass ConnOBJ;        
        /// <summary>
        /// Its static Getsb field carries setting-change commands from the client, and its static
        /// ConnectCorrect flag tells whether results may be sent.
        /// </summary>
        private SocketServer.SocketServer SockServer;
        /// <summary>
        /// Created and started by readConfig the first time header field 7 is "True"; it stays null
        /// otherwise, and every use checks for null.
        /// </summary>
        private WebService.WebServer WebServ;
        //-------------connection or not----------------
        bool[] IsConnect;
        /// <summary>
        /// IsConnect is set by Connect and cleared by DisConnect. SendDisconnected makes DisConnect
        /// record the "not connected" event only once per outage, even for a device that never
        /// reported a connect.
        /// </summary>
        bool[] SendDisconnected;
        //-------private class var-------------
        InverterDataType[] MachineData;
        /// <summary>
        /// TemperData and IllData index sensors 0-based within their own kind; IllData is null when
        /// no illumination sensor is configured.
        /// </summary>
        TemperatureDataType[] TemperData;
        IllDataType[] IllData;
        /// <summary>
        /// Site-wide totals, fed from the per-inverter sums built in the tick and in DisConnect.
        /// </summary>
        TotalMachineDataType TotalPowerData;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on thread-pool threads, so the poll handler and the
        /// store handler can run at the same time and read the same arrays.
        /// </summary>
        System.Timers.Timer MainThreadTimer = new System.Timers.Timer();
        System.Timers.Timer DBStoreTimer = new System.Timers.Timer();
        //-----計數: 清除DB計數-----
        int DBClearCount = 0;     
        //------DB儲存計數-----
        Boolean DBSTORETIMER = false;
        /// <summary>
        /// Factor strings from header fields 4, 10 and 5; each CSV writer multiplies a lifetime
        /// total by them.
        /// </summary>
        string SaveCo2,SaveForest,SaveMoney;
        //--------因為DB不能直接刪到超過1.9G，所以心進來做控管-----
        int ReuseMemCount = 0;
        //-------每天減少資料庫-----
        int ClearDBdateCount = 0;
        //-------跑動-----
        int runtime = 0;
        //----------------------------------- 

        float kWp;
        /// <summary>
        /// Header field 12; the text "True" switches the site voltage averages to per-phase
        /// counting.
        /// </summary>
        string Mix;

        //------for the constrution----
        public MainThread()
        {
        }
                
        /// <summary>
        /// 主線程之起始部份
        /// </summary>
        private void Init() {
            // readConfig must run before readAESetting, because it sets PrePath, which
            // readAESetting uses to find its file. It must also run before InitDBJbus, which sizes
            // its arrays from the counts readConfig reads.
            ConfigData = readConfig();
            AESettingData = readAESetting();
            InitDBJbus();
            // Runs only after InitDBJbus has created ReceiveJBUS and MachineData for every
            // inverter.
            TotalOPowerSaveInJBUS();
        }

        /// <summary>
        /// Hands each inverter's saved lifetime total to both its parser and its data object, so
        /// totals continue from the saved value after a restart instead of starting at zero.
        /// </summary>
        private void TotalOPowerSaveInJBUS() {
            //-------總發電量-------
            for (int i = 0; i < InverterCount; i++) {
                ReceiveJBUS[i].SetTotalOutputPower(TempTotalOutputPower[i]);
                MachineData[i].ReceiveTotalOutputPower(TempTotalOutputPower[i]);
            }
            //--------
        }

        /// <summary>
        /// Reads one lifetime total per line, in inverter order. A missing line or a non-number
        /// becomes 0, and a file with fewer lines than inverters leaves the rest at 0.
        /// </summary>
        private int[] ReadTempTotalOutputPower() {
            // The path is rooted on the program folder returned by SearchPrePath; an empty result
            // leaves a path from the drive root.
            string myFileName = @"\TempTotalOutputPower.set";
            PrePath = SearchPrePath();
            System.Text.Encoding thisEncode = System.Text.Encoding.ASCII;
            string[] AStr;
            // Opening the StreamReader throws if the file is missing, so the file must exist
            // before start-up.
            using (StreamReader sr = new StreamReader(PrePath + myFileName, thisEncode)) {
                AStr = File.ReadAllLines(PrePath + myFileName, thisEncode);
            }

            // Sized from InverterCount; readConfig calls this once it has set the count.
            int[] strInt = new int[InverterCount];
            for (int i = 0; i < strInt.Length; i++) {
                try {
                    strInt[i] = Convert.ToInt32(AStr[i]);
                }
                catch(Exception) {
                    strInt[i] = 0;
                }
                
            }
            return strInt;
        }

        
          /// <summary>
        /// 初始化Database
        /// </summary>
        private void InitDBJbus() {
            // Data objects get an index and a kind number: 0 for inverters, 1 for temperature, 2
            // for illumination, and 3 here for the site total.
            TotalPowerData = new TotalMachineDataType(0, 3);

            //------產品數量一-----
            MachineData = new InverterDataType[InverterCount];

            // Also called on a general setting change, so parsers and data objects are rebuilt
            // from the new counts and their earlier values are dropped.
            ReceiveJBUS = new JBus[InverterCount];
            for (int i = 0; i < InverterCount; i++) {
                ReceiveJBUS[i] = new JBus();
                MachineData[i] = new InverterDataType(i, 0);
            }
                       
            // Sensor arrays are rebuilt only when the config lists any sensors. With none,
            // TemperData and IllData keep whatever they held, which is null on first start.
            if (AllMachCount - InverterCount != 0) {
                //-------MachineData 與ReceiveOtherJBUS個當放所有量測器件數------
                ReceiveOtherJBUS = new OtherJBus[TemCount + IllCount];
                // Temperature parsers fill the first TemCount slots and illumination parsers the
                // rest, so a sensor's slot is MachineIndex - 1 - InverterCount.
                for (int i = 0; i < TemCount + IllCount; i++) {
                    ReceiveOtherJBUS[i] = new OtherJBus();
                }
                //------溫度設備數為一-----
                TemperData = new TemperatureDataType[TemCount];
                // With TemCount at 0 this leaves an empty array rather than null, so checks for
                // null do not skip it.
                for (int i = 0; i < TemCount; i++) {
                    TemperData[i] = new TemperatureDataType(i, 1);
                }
                //----------
                //-------日照感測器數為二-----
                if (IllCount == 0) {
                    // A null IllData makes the CSV writers fall back to "0" illumination and "N/A"
                    // efficiency.
                    IllData = null;
                } else {
                    IllData = new IllDataType[IllCount];
                    for (int i = 0; i < IllCount; i++) {
                        IllData[i] = new IllDataType(i, 2);
                    }
                }
                //----------
            } else {
            }
        }

        public void Manage()
        {
            // Init loads settings and builds arrays before the socket server and timers start,
            // because the first tick reads ConnOBJ, ConfigData and those arrays.
            Init();
            SockServer = new SocketServer.SocketServer();
            SockServer.SocketServerStart();
            // ConnOBJ is still null here, so changeDevice selects device 1 and creates its link
            // before the first tick.
            changeDevice();
            //----每0.8秒執行一次, 輪詢機器---------
            MainThreadTimer.Interval = 800;
            // Each state-machine step takes one 800 ms tick, so one inverter visit (the connect
            // test, then three send/receive pairs) spans at least seven ticks. The handler is
            // subscribed only here, so a second Manage call would attach a second handler.
            MainThreadTimer.Elapsed += new System.Timers.ElapsedEventHandler(MainThreadTimer_Tick);
            MainThreadTimer.Enabled = true;
            //----每0.8秒執行, 設定時間到則寫DB---------
            DBStoreTimer.Interval = 800;
            // The store timer also ticks every 0.8 s so that no clock second is missed; its
            // handler decides whether the current second matches.
            DBStoreTimer.Elapsed += new System.Timers.ElapsedEventHandler(DBStoreTimer_Elapsed);
            DBStoreTimer.Enabled = true;
            //---------------
        }

        /// <summary>
        /// 設定時間到則寫DB
        /// </summary>
        private void DBStoreTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            // Starts a store when the clock second is 0 or a multiple of StoreDBInterval. With an
            // interval of 30, stores fall at seconds 0 and 30. With 300, no second above 0 divides
            // evenly, so it stores once a minute at second 0 and StoreDBPerTime's own minute
            // checks decide the longer periods.
            DateTime TimeNow = DateTime.Now;
            if ((TimeNow.Second == 0 || TimeNow.Second % StoreDBInterval == 0) && !DBSTORETIMER) {
                // The flag blocks a store tick that arrives while a pass is still running; two
                // ticks 0.8 s apart can still land in the same second once the first pass has
                // ended.
                DBSTORETIMER = true;
                // The tick time is passed on so that every CSV row and bank entry in this pass
                // shares one timestamp.
                StoreDBPerTime(TimeNow, "SettingTime");
            }
        }

        /// <summary>
        /// 每0.8秒執行一次, 做Stage判斷
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="s"></param>
        private void MainThreadTimer_Tick(object sender, EventArgs s) {
            //一開始先關＝關了後在開啟
            MainThreadTimer.Enabled = false;
            /////Start-----每天磁碟容量超過限制則DB減少-----            
            if (this.ClearDBdateCount < 27000) ClearDBdateCount++;
            else {
                // The counter reaches 27000 after about 27000 × 0.8 s = 21600 s, roughly every six
                // hours, and then decides whether to shrink the databases.
                ClearDBdateCount = 0;
                DateTime TimeNow = System.DateTime.Now;
                //-------是否要Database減少減低衝擊---------                                
                if (TimeNow.Day % 10 == 0) {
                    // Runs only when the day of the month is divisible by 10 (the 10th, 20th and
                    // 30th), so shrinking happens up to four times on each such day.
                    ReduceDB();
                }
                //-------
            }
            ///End-----每天磁碟容量超過限制則DB減少-----
        
            if (SocketServer.SocketServer.Getsb == "General Setting Change") {
                // Getsb carries a command string from the socket client; it is cleared to null so
                // each command is handled once.
                if (!ISService) Console.WriteLine("SocketServer.Getsb == General Setting Change");
                SocketServer.SocketServer.Getsb = null;
                // The store timer is stopped while readConfig and InitDBJbus replace the arrays,
                // so a store pass does not walk half-built data; readConfig also resets
                // MachineIndex to 1.
                DBStoreTimer.Enabled = false;
                ConfigData = readConfig();
                InitDBJbus();
                DBStoreTimer.Enabled = true;
                // The poll restarts from the connect test.
                stage = StageName.TestCon;
            }

            if (SocketServer.SocketServer.Getsb == "SMS Setting Change" || SocketServer.SocketServer.Getsb == "Email Setting Change") {
                SocketServer.SocketServer.Getsb = null;
                // Only the notification settings are reloaded; counts and arrays stay as they are.
                AESettingData = readAESetting();
            }

            ///Start------DB 定時刪除-----
            //-------100000次後則開始動作解定-------
            if (DBClearCount > 100000) {
                // DBClearCount passes 100000 after about 100000 × 0.8 s = 80000 s, roughly 22
                // hours. The pass then clears old data only if the calendar day has changed since
                // LastClearDBTime, and the value "0" skips clearing.
                if (DaysRetention != "0") {
                    DateTime dt = System.DateTime.Now;

                    dt = dt.Date;
                    // ts.Days counts whole days between the two dates: yesterday to today gives 1.
                    TimeSpan ts = dt.Subtract(LastClearDBTime.Date);
                    if (Convert.ToUInt32(ts.Days) != 0) {
                        for (int i = 0; i < MachineData.Length; i++) {
                            MachineData[i].ClearDBData(DaysRetention);
                        }

                        if (TemperData != null) {
                            for (int i = 0; i < TemperData.Length; i++) {
                                TemperData[i].ClearDBData(DaysRetention);
                            }
                        }
                        if (IllData != null) {
                            for (int i = 0; i < IllData.Length; i++) {
                                IllData[i].ClearDBData(DaysRetention);
                            }
                        }
                    }
                }
                // The counter and date are reset even when DaysRetention is "0", so the next check
                // is again about 22 hours away.
                DBClearCount = 0;
                LastClearDBTime = System.DateTime.Now.Date;
            } else {
                DBClearCount++;
            }
            ///End ------DB 定時刪除-----
                        
            if (!ISService) Console.WriteLine(MachineIndex.ToString() + "stage -- " + stage.ToString());
            switch (stage) {//自動取得所有的器件依Config之設定連線之
                //Start-----jbus ------
                case StageName.TestCon://-----抓取機器網路型態------
                    // TestConnect decides whether the link can be used. On failure, DisConnect
                    // records the outage and moves straight on to the next device.
                    if (ConnOBJ.TestConnect()) {
                        // A link that reports no setting yet gets a one-time init frame, and the
                        // 400 ms sleep gives the device time before the first request.
                        if (!ConnOBJ.GetIsSetting()) {
                            byte[] InitSendByte = MakeInitSendByte(ConnOBJ.GetDeviceName());
                            ConnOBJ.SetCommand(InitSendByte, false);
                            System.Threading.Thread.Sleep(400);
                        } else {
                        }
                        stage = StageName.SendByte;
                    } else {//-----馬上endCom(), 不必等到timeoutCount------
                        DisConnect();
                    }
                    break;
                case StageName.SendByte://-----丟出固定數值去抓取機器數值------
                    // Device line columns used here and elsewhere: 1 version, 2 link type, 3 port,
                    // 4 slave ID, 5 phase.
                    string[] Infor = ConfigData[MachineIndex].Split(',');
                    int SlaveID = Convert.ToInt32(Infor[4]);

                    // The ranges follow the 1-based device order. With 3 inverters, 1 temperature
                    // sensor and 1 illumination sensor, indexes 1-3 give 0, index 4 gives 1 and
                    // index 5 gives 2.
                    if (MachineIndex <= InverterCount) {
                        DeviceNum = 0;
                    } else if (MachineIndex > InverterCount && MachineIndex <= InverterCount + TemCount) {
                        DeviceNum = 1;
                    } else if (MachineIndex > InverterCount + TemCount && MachineIndex <= AllMachCount) {
                        DeviceNum = 2;
                    }
                    byte[] sendBuffer = MakeSendByte(SlaveID, DeviceNum);
                    // The send result decides the next step; the reply is read on the next tick,
                    // 0.8 s later, in ReceiveByte.
                    bool isSend = ConnOBJ.SetCommand(sendBuffer, true);
                    if (isSend) {
                        stage = StageName.ReceiveByte;
                    } else {
                        DisConnect();
                    }                                        
                    break;
                case StageName.ReceiveByte://-----接收機器送回之資訊------
                    byte[] tempBuffer = ConnOBJ.GetReceive();
                    // On an empty reply the device stays current. If the link reports a read
                    // error, the device goes back to the connect test; otherwise the same request
                    // is sent again on the next tick.
                    if (tempBuffer == null || tempBuffer.Length == 0) {
                        ConnectStatus[MachineIndex - 1] = false;
                        if (ConnOBJ.ReadError) {
                            stage = StageName.TestCon;
                        } else {
                            stage = StageName.SendByte;
                        }
                    } else {
                        //----每0.8秒執行之，連線正確才執行----
                        if (tempBuffer.Length != 0) {                                                                                     
                            if (DeviceNum == 0) {
                                // Each inverter read step accepts one reply length: 45 bytes for
                                // the alarm/error read and for the first measurement read, and 33
                                // bytes for the second measurement read. ReceiveCheckData gets 0,
                                // 64 and 104 as its second argument for the three steps. A reply
                                // of any other length hits the final break, and the stage stays
                                // ReceiveByte.
                                if (InverterStage == (int)InverterState.AlarmError && tempBuffer.Length == 45) {
                                    if (ReceiveJBUS[MachineIndex - 1].ReceiveCheckData(tempBuffer, 0)) {
                                        string[] TempAlarm = ReceiveJBUS[MachineIndex - 1].GetAlarm;
                                        string[] TempError = ReceiveJBUS[MachineIndex - 1].GetError;
                                        // These three switches force fixed bit positions to "F"
                                        // before AEJudge runs, so those alarm and error bits never
                                        // raise notices or events, whatever the device reports.
                                        for (int i = 0; i < 64; i++) {
                                            switch (i) {
                                                case 5:
                                                case 7:
                                                case 15:
                                                case 16:
                                                case 17:
                                                case 18:
                                                case 19:
                                                case 20:
                                                case 23:
                                                    TempAlarm[i] = "F";
                                                    break;
                                            }
                                            switch (i) {
                                                case 1:
                                                case 2:
                                                case 3:
                                                case 4:
                                                case 5:
                                                case 6:
                                                case 8:
                                                case 10:
                                                case 12:
                                                case 15:
                                                case 16:
                                                case 20:
                                                case 21:
                                                case 23:
                                                case 27:
                                                case 28:
                                                case 30:
                                                case 31:
                                                    TempError[i] = "F";
                                                    break;
                                            }
                                            switch (i) {
                                                case 1:
                                                case 4:
                                                case 16:
                                                case 19:
                                                case 20:
                                                case 21:
                                                case 23:
                                                case 28:
                                                case 30:
                                                case 31:
                                                case 32:
                                                case 33:
                                                case 34:
                                                case 35:
                                                case 36:
                                                case 38:
                                                case 39:
                                                case 40:
                                                    TempError[i] = "F";
                                                    break;
                                            }
                                        }

                                        // AEJudge runs on the masked flags, so notices follow what
                                        // is reported to the client.
                                        AEJudge(TempAlarm, TempError, MachineIndex - 1);
                                        string SendAStr = "";
                                        string SendEStr = "";
                                        // Builds two 64-character strings, one flag per bit, sent
                                        // as "index,EAData,<alarms>&<errors>".
                                        for (int i = 0; i < 64; i++) {
                                            SendAStr += TempAlarm[i];
                                            SendEStr += TempError[i];

                                        }
                                        SendUIStr = MachineIndex.ToString() + ",EAData," + SendAStr + "&" + SendEStr;
                                        ConnectStatus[MachineIndex - 1] = true;
                                        // The next tick sends the first measurement request for
                                        // the same inverter.
                                        InverterStage = (int)InverterState.Measurements;
                                        stage = StageName.SendByte;
                                    } else {
                                    }
                                } else if (InverterStage == (int)InverterState.Measurements &&
                                    tempBuffer.Length == 45) {
                                    if (ReceiveJBUS[MachineIndex - 1].ReceiveCheckData(tempBuffer, 64)) {
                                        ConnectStatus[MachineIndex - 1] = true;
                                        InverterStage = (int)InverterState.Measurements + 1;
                                        float[] measurements = ReceiveJBUS[MachineIndex - 1].GetMeasurementsData;
                                        string[] InverterSection = ConfigData[MachineIndex].Split(',');
                                        // Column 1 of the device line; when it is below 6,
                                        // measurement 2 is reported as 0.
                                        int version = Convert.ToInt32(InverterSection[1]);
                                        if (version < 6) measurements[2] = 0;
                                        string SendStr = "";
                                        // Values 9 and 10 are read as signed 16-bit numbers:
                                        // anything from 32768 up becomes v - 65536, so 65535 gives
                                        // -1 and 32768 gives -32768. Smaller values pass through
                                        // unchanged.
                                        for (int i = 0; i < 20; i++) {
                                            if (i == 9 || i == 10) {
                                                float SetValue = 0;
                                                if (measurements[i] >= 32768) {
                                                    SetValue = -((65535f - measurements[i]) + 1f);
                                                } else {
                                                    SetValue = measurements[i];
                                                }
                                                SendStr += SetValue.ToString() + "&";
                                            } else {
                                                SendStr += measurements[i].ToString() + "&";
                                            }
                                        }
                                        // Sent as "index,Measure1Data,v0&v1&...&v19&", ending with
                                        // a separator.
                                        SendUIStr = MachineIndex.ToString() + ",Measure1Data," + SendStr;
                                        stage = StageName.SendByte;
                                    } else {
                                    }
                                } else if (InverterStage == (int)InverterState.Measurements + 1 &&
                                    tempBuffer.Length == 33) {
                                    if (ReceiveJBUS[MachineIndex - 1].ReceiveCheckData(tempBuffer, 104)) {
                                        float[] measurements = ReceiveJBUS[MachineIndex - 1].GetMeasurementsData;
                                        string[] InverterSection = ConfigData[MachineIndex].Split(',');
                                        int version = Convert.ToInt32(InverterSection[1]);
                                        if (version < 6) measurements[2] = 0;
                                        string SendStr = "";
                                        // The second block carries measurements 20 to 33, sent as
                                        // "index,Measure2Data,...".
                                        for (int i = 20; i < 34; i++) {                                            
                                            SendStr += measurements[i].ToString() + "&";
                                        }
                                        SendUIStr = MachineIndex.ToString() + ",Measure2Data," + SendStr;
                                        // The data object gets the measurement array only after
                                        // all three reads; the store pass and the CSV writers read
                                        // it from there.
                                        if (MachineIndex - 1 < InverterCount)
                                            MachineData[MachineIndex - 1].ReceiveToData(measurements);
                                        // The lifetime total is saved only when it rises. With
                                        // 12000 saved, a reading of 12050 writes 12050, while a
                                        // reading of 0 after a device reset leaves 12000 in place.
                                        if (MachineData[MachineIndex - 1].TotalOutPower > TempTotalOutputPower[MachineIndex - 1]) {                                            
                                            SaveTempTotalOPower(MachineIndex - 1, MachineData[MachineIndex - 1].TotalOutPower.ToString());
                                            TempTotalOutputPower[MachineIndex - 1] = Convert.ToInt32(MachineData[MachineIndex - 1].TotalOutPower);
                                        }
                                        
                                        // Site totals: slot 0 sums output power (measurement 0),
                                        // and slots 1 and 2 sum measurements 17 and 18. An
                                        // inverter that is not connected adds nothing to slot 0
                                        // and adds its saved lifetime total split into high and
                                        // low 16-bit parts; 70000, for example, adds 1 to slot 1
                                        // and 4464 to slot 2.
                                        float[] totalInverter = new float[3];
                                        float[] everyInverter = new float[3];
                                        for (int i = 0; i < InverterCount; i++) {
                                            float[] measur = ReceiveJBUS[i].GetMeasurementsData;
                                            if (ConnectStatus[i]) {
                                                totalInverter[0] += measur[0];
                                                totalInverter[1] += measur[17];
                                                totalInverter[2] += measur[18];
                                            } else {
                                                totalInverter[0] += 0;
                                                totalInverter[1] += TempTotalOutputPower[i] / 65536;
                                                totalInverter[2] += TempTotalOutputPower[i] % 65536;
                                            }
                                            
                                            // Each inverter goes to the web server with a 1-based
                                            // number. Output power is 0 when it is not connected,
                                            // while measurements 17 and 18 come from the parser's
                                            // last values either way.
                                            if (WebServ != null) {
                                                everyInverter[0] = ConnectStatus[i] ? measur[0] : 0;
                                                everyInverter[1] = measur[17];
                                                everyInverter[2] = measur[18];
                                                WebServ.SetOutputPowerData(everyInverter, i+1);
                                            }
                                        }

                                        TotalPowerData.ReceiveToData(totalInverter);

                                        ConnectStatus[MachineIndex - 1] = true;
                                        // Resets to the alarm read for the next inverter and moves
                                        // on, so each visit performs all three reads once.
                                        InverterStage = (int)InverterState.AlarmError;
                                        changeDevice();
                                    } else {
                                    }
                                } else break;
                            } else if (DeviceNum == 1 && tempBuffer.Length == 7) {
                                // A temperature reply is 7 bytes and is parsed as kind 1. A failed
                                // parse breaks out with the stage still at ReceiveByte, so the
                                // next tick reads again.
                                if (ReceiveOtherJBUS[MachineIndex - 1 - InverterCount].WriteOnlyData(tempBuffer, 1)) {
                                    ConnectStatus[MachineIndex - 1] = true;                                    
                                    float[] fTemp = new float[1];
                                    // float.Parse reads the parser's text using the current
                                    // culture's number format.
                                    fTemp[0] = float.Parse(ReceiveOtherJBUS[MachineIndex - 1 - InverterCount].GetTemprature);                                    
                                    if (WebServ != null)
                                        WebServ.SetTempData(fTemp[0], MachineIndex - 1 - InverterCount);
                                    SendUIStr = MachineIndex.ToString() + ",TempData," + fTemp[0];
                                    
                                    // The range check keeps the index within the temperature
                                    // sensors before writing to TemperData.
                                    if (InverterCount - 1 < MachineIndex - 1 && MachineIndex - 1 < AllMachCount - IllCount) TemperData[MachineIndex - 1 - InverterCount].ReceiveToData(fTemp);
                                    changeDevice();
                                } else {
                                    break;
                                }
                            } else if (DeviceNum == 2 && tempBuffer.Length == 9) {
                                // An illumination reply is 9 bytes and is parsed as kind 2, with
                                // the same retry on failure as for temperature.
                                if (ReceiveOtherJBUS[MachineIndex - 1 - InverterCount].WriteOnlyData(tempBuffer, 2)) {
                                    ConnectStatus[MachineIndex - 1] = true;
                                    float[] Illum = new float[1];
                                    Illum[0] = float.Parse(ReceiveOtherJBUS[MachineIndex - 1 - InverterCount].GetIll);
                                    if (WebServ != null)
                                        WebServ.SetIllData(Illum[0], MachineIndex - 1 - InverterCount - TemCount);
                                    SendUIStr = MachineIndex.ToString() + ",IllData," + Illum[0];
                                    if (InverterCount + TemCount - 1 < MachineIndex - 1 &&
                                            MachineIndex - 1 < AllMachCount)
                                        IllData[MachineIndex - 1 - InverterCount - TemCount].ReceiveToData(Illum);
                                    changeDevice();
                                } else {
                                    break;
                                }
                            } else {
                                // A sensor reply whose length fits neither sensor kind skips the
                                // device without storing anything.
                                changeDevice();
                            }                                                        
                        } else {
                            break;
                        }
                        // Results are pushed only while the socket server reports a correct client
                        // connection and there is a message to send.
                        if (SocketServer.SocketServer.ConnectCorrect) {
                            if (SendUIStr != "") {
                                SockServer.ServerSendCommand(SendUIStr);
                            }
                        }
                    }
                    break;
                //End------jbus --------
            }
            // Re-enabled only at the end, so runs of this handler never overlap; the next tick
            // comes 0.8 s after this run ends.
            MainThreadTimer.Enabled = true;
        }

        private void SaveTempTotalOPower(int Index, string TempTotalOPData) {
            string myFilePath;
            myFilePath = SearchPrePath() + @"\TempTotalOutputPower.set";
            string[] str = new string[TempTotalOutputPower.Length];
            for (int i = 0; i < str.Length; i++) {
                str[i] = TempTotalOutputPower[i].ToString();
            }
            str[Index] = TempTotalOPData;
            File.WriteAllLines(myFilePath, str, System.Text.Encoding.Unicode);
            TempTotalOutputPower[Index] = Convert.ToInt32(TempTotalOPData);
            
        }

        /// <summary>
        /// Acts only when PerTime is "SettingTime", the value the store timer passes.
        /// </summary>
        private void StoreDBPerTime(DateTime DateTimeNow, string PerTime) {
            Boolean bb = false;
       
            if (PerTime == "SettingTime") {
                // Each connected inverter gets a bank entry and a raw CSV row. Its hourly file is
                // rebuilt whenever the minute is 0, 14, 28, 42 or 56, its month file at minute 6
                // of hours 12 and 19, and its year file at minute 7 of hours 12 and 22. These
                // checks repeat on every store inside such a minute, so a 30-second interval runs
                // them twice.
                for (int i = 0; i < InverterCount; i++) {
                    if (ConnectStatus[i]) {                        
                        MachineData[i].AddToBank(DateTimeNow);

                        ExportCSVRowData(i, DateTimeNow);
                        
                        if (DateTimeNow.Minute % 14 == 0) {
                            ExportCSVHour(i, DateTimeNow);
                        }
                        //
                        if (DateTimeNow.Hour == 12 || DateTimeNow.Hour == 19) {
                            if (DateTimeNow.Minute == 6) {
                                ExportCSVMonth(i, DateTimeNow);
                            }
                        }
                        if (DateTimeNow.Hour == 12 || DateTimeNow.Hour == 22) {
                            if (DateTimeNow.Minute == 7) {
                                ExportCSVYear(i, DateTimeNow);
                            }
                        }
                        //
                    }
                }

                // runtime is set to 1 in changeDevice when the index wraps from the last device,
                // so the site total is banked only after the first full sweep of all devices.
                if (runtime == 1) bb = true;
                //-----having all inverter, then all data should be added and explain-----
                if (bb) {
                    float totalH = 0;
                    if (PerTime == "SettingTime") {
                        // Writes a site-wide bank entry and raw row. The site hourly file is
                        // rebuilt on minutes divisible by 14, the site month file at minute 6 of
                        // hours 19 and 22, and the site year file at minute 7 of hours 20 and 22.
                        TotalPowerData.AddToBank(DateTimeNow);

                        ExportCSVAllRowData(InverterCount, DateTimeNow);

                        if (DateTimeNow.Minute % 14 == 0) {
                            ExportCSVAllHour(InverterCount, DateTimeNow);
                        }
                        if (DateTimeNow.Hour == 19 || DateTimeNow.Hour == 22) {
                            if (DateTimeNow.Minute == 6) {
                                ExportCSVAllMonth(InverterCount, DateTimeNow);
                            }
                        }
                        if (DateTimeNow.Hour == 20 || DateTimeNow.Hour == 22) {
                            if (DateTimeNow.Minute == 7) {
                                ExportCSVAllYear(InverterCount, DateTimeNow);
                            }
                        }

                        // At the top of each hour, the per-inverter TotalOutputH values are summed
                        // into one hourly bank entry. Both this entry and the five-minute entry
                        // need a store at second 0, which the store timer always attempts.
                        if (DateTimeNow.Minute == 0 && DateTimeNow.Second == 0) {
                            totalH = 0;
                            for (int i = 0; i < InverterCount; i++) {
                                totalH += (MachineData[i] as InverterDataType).TotalOutputH;
                            }
                            TotalPowerData.AddToBankH(DateTimeNow, totalH);
                        }
                        // Minute 0 is already divisible by 5, so this fires at minutes 0, 5, 10
                        // and so on up to 55, with the summed TotalOutputM values.
                        if((DateTimeNow.Minute == 0 || DateTimeNow.Minute % 5 == 0) && DateTimeNow.Second == 0){
                            totalH = 0;
                            for (int i = 0; i < InverterCount; i++) {
                                totalH += (MachineData[i] as InverterDataType).TotalOutputM;
                            }
                            TotalPowerData.AddToBankM(DateTimeNow, totalH);
                        }
                    }
                } else {
                    // Before the first full sweep, only the site month and year files are
                    // refreshed: the month file at minute 6 of hours 0, 6, 12 and 18, and the year
                    // file at minute 7 of hours 1, 7, 13 and 19.
                    if (PerTime == "SettingTime") {
                            if (DateTimeNow.Hour % 6 == 0) {
                                if (DateTimeNow.Minute == 6) {
                                    ExportCSVAllMonth(InverterCount, DateTimeNow);
                                }
                            }
                            if (DateTimeNow.Hour % 6 == 1) {
                                if (DateTimeNow.Minute == 7) {
                                    ExportCSVAllYear(InverterCount, DateTimeNow);
                                }
                            }
                    }
                }

                // Sensors are stored only when configured and connected; their hourly and
                // five-minute entries pass 0 as the value.
                if (AllMachCount - InverterCount > 0) {
                    if (TemCount > 0) {
                        for (int i = 0; i < TemCount; ++i) {
                            if (PerTime == "SettingTime") {
                                // Temperature sensors follow the inverters in ConnectStatus, so
                                // sensor i is at i + InverterCount.
                                if (ConnectStatus[i + InverterCount]) {
                                    TemperData[i].AddToBank(DateTimeNow);
                                    if (DateTimeNow.Minute == 0 && DateTimeNow.Second == 0) {
                                        TemperData[i].AddToBankH(DateTimeNow, 0);
                                    }
                                    if ((DateTimeNow.Minute == 0 || DateTimeNow.Minute % 5 == 0) && DateTimeNow.Second == 0) {
                                        TemperData[i].AddToBankM(DateTimeNow, 0);
                                    }
                                }
                            }
                        }
                    }
                    //-----------------------------                    
                    //----------have the illumeter----------------
                    if (IllCount > 0) {
                        for (int i = 0; i < IllCount; ++i) {
                            if (PerTime == "SettingTime") {
                                // Illumination sensors follow both the inverters and the
                                // temperature sensors in ConnectStatus.
                                if (ConnectStatus[i + InverterCount + TemCount]) {
                                    IllData[i].AddToBank(DateTimeNow);
                                    if (DateTimeNow.Minute == 0 && DateTimeNow.Second == 0) {                                        
                                        IllData[i].AddToBankH(DateTimeNow, 0);
                                    }
                                    if ((DateTimeNow.Minute == 0 || DateTimeNow.Minute % 5 == 0) && DateTimeNow.Second == 0) {
                                        IllData[i].AddToBankM(DateTimeNow, 0);
                                    }
                                }
                            }
                        }
                    }
                }
                
                //-------------------------------------------------
            }
                        
            // Clearing the flag lets the next matching second start a new pass.
            DBSTORETIMER = false;
        }

        /// <summary>
        /// 讀取CSV表頭 (依語系)
        /// </summary>
        private string[] ReadCSVLines(string existingFile, string tempFile) {
            // A missing CSV means a new period, so its lines start from a header-only template:
            // BaseCSVC.csv when the current culture's LCID is 1028, BaseCSVE.csv otherwise. When
            // the CSV exists, its .tm copy is read instead, so that copy is the working source for
            // every append.
            if (!File.Exists(existingFile)) {
                if (CultureInfo.CurrentCulture.LCID == 1028) {
                    return File.ReadAllLines(SearchPrePath() + @"\BaseCSVC.csv", Encoding.Default);
                }
                return File.ReadAllLines(SearchPrePath() + @"\BaseCSVE.csv", Encoding.Default);
            }
            return File.ReadAllLines(tempFile, Encoding.Default);
        }

        /// <summary>
        /// 建立單機CSV資料夾
        /// </summary>
        private string MakeMachineCSVDir(int MachIndex, string SubDir) {
            // Creates CSVData, then M<n> with n 1-based, then the sub folder, and returns the path
            // relative to the program folder; index 0 with "Daily" gives \CSVData\M1\Daily.
            if (!Directory.Exists(SearchPrePath() + @"\CSVData\")) {
                Directory.CreateDirectory(SearchPrePath() + @"\CSVData\");
            }
            string machDir = @"\CSVData\M" + (MachIndex + 1).ToString();
            if (!Directory.Exists(SearchPrePath() + machDir)) {
                Directory.CreateDirectory(SearchPrePath() + machDir);
            }
            machDir = machDir + @"\" + SubDir;
            if (!Directory.Exists(SearchPrePath() + machDir)) {
                Directory.CreateDirectory(SearchPrePath() + machDir);
            }
            return machDir;
        }

        /// <summary>
        /// 建立全部機器CSV資料夾
        /// </summary>
        private string MakeAllCSVDir(string SubDir) {
            // Uses the same layout under CSVData\All; "Month" gives \CSVData\All\Month.
            if (!Directory.Exists(SearchPrePath() + @"\CSVData\")) {
                Directory.CreateDirectory(SearchPrePath() + @"\CSVData\");
            }
            if (!Directory.Exists(SearchPrePath() + @"\CSVData\All")) {
                Directory.CreateDirectory(SearchPrePath() + @"\CSVData\All");
            }
            string allDir = @"\CSVData\All\" + SubDir;
            if (!Directory.Exists(SearchPrePath() + allDir)) {
                Directory.CreateDirectory(SearchPrePath() + allDir);
            }
            return allDir;
        }

        private string MakeConnectionString(string DBName) {
            // Builds a Jet OLE DB connection string for DataBase\<DBName>.mdb under the program
            // folder; "Machine0" opens Machine0.mdb.
            return "Provider=Microsoft.Jet.OLEDB.4.0 ;Data Source=" + SearchPrePath() + @"\DataBase\" + DBName + ".mdb;Jet OLEDB:Database Password=";
        }

        private string[] SplitCSVRow(string Row) {
            // Rows are written as quoted fields joined by ",", so replacing those separators with
            // & and splitting yields the fields. The first field keeps its leading quote and the
            // last keeps its trailing quote, while middle fields such as the time in field 1 come
            // out clean.
            return Row.Replace("\",\"", "&").Split('&');
        }

        /// <summary>
        /// 輸出單機每筆資料CSV
        /// </summary>
        private void ExportCSVRowData(int MachIndex, DateTime DTime) {
            try {
                string dirPath = MakeMachineCSVDir(MachIndex, "Daily");
                DateTime TimeNow = DateTime.Now;
                // The file name uses DateTime.Now, while the row content uses DTime, the store
                // pass's timestamp.
                string filePath = SearchPrePath() + dirPath + @"\" + TimeNow.ToString("yyyyMMdd") + ".csv";
                string[] readCSV = ReadCSVLines(filePath, SearchPrePath() + @"\CSVData\Congf\TCSVAM" + (MachIndex + 1).ToString() + ".tm");
                // One extra slot at the end takes the new row.
                string[] writeCSV = new string[readCSV.Length + 1];
                for (int i = 0; i < readCSV.Length; i++) {
                    writeCSV[i] = readCSV[i];
                }
                // writeCSV[Length - 2] is the last existing line, which is the header in a new
                // file. A row is added only when that line's time differs from DTime, so two store
                // ticks in the same second do not write the same row twice.
                string[] lastRow = SplitCSVRow(writeCSV[writeCSV.Length - 2]);
                // With only the header present, the day has no baseline yet, so 0 is passed and
                // the yield columns read "N/A".
                if (readCSV.Length == 1) {
                    WriteCSVRowData(MachIndex, DTime, writeCSV, filePath, 0);
                } else if (lastRow[1] != DTime.ToString("HH:mm:ss")) {
                    int firstOutputPower = 0;
                    // The baseline is the first row of the day whose lifetime total (field 19) is
                    // not 0; yield then measures output since that row.
                    for (int i = 1; i < readCSV.Length; i++) {
                        string[] row = SplitCSVRow(writeCSV[i]);
                        firstOutputPower = Convert.ToInt32(row[19]);
                        if (firstOutputPower != 0) break;
                    }
                    WriteCSVRowData(MachIndex, DTime, writeCSV, filePath, firstOutputPower);
                }
            }
            catch {
            }
        }

        private void WriteCSVRowData(int MachIndex, DateTime DTime, string[] writeCSV, string FilePath, int firstOutputPower) {
            try {
                // Row layout: 0 date, 1 time, 2 name, 3 output power, 4-6 AC voltage A-C, 7
                // frequency, 8-10 AC current A-C, 11-12 DC voltage, 13-14 DC current, 15 internal
                // temperature, 16 heat-sink temperature, 17-18 input power A/B, 19 lifetime total,
                // 20 temperature, 21 illumination, 22 cumulative illumination. Fields 23 to 29
                // hold yield, CO2, conversion percent, forest, money, ratio and efficiency.
                InverterDataType data = MachineData[MachIndex];
                string line = "\"" + DTime.ToString("yyyy/MM/dd") + "\",\"" + DTime.ToString("HH:mm:ss") + "\",\"" + MachineNameArray[MachIndex];
                line += "\",\"" + data.OutputPower.ToString() + "\",\"" + data.ACVolA.ToString() + "\",\"" + data.ACVolB.ToString();
                line += "\",\"" + data.ACVolC.ToString() + "\",\"" + data.ACFrequency.ToString() + "\",\"" + data.ACOutCurrA.ToString() + "\",\"" + data.ACOutCurrB.ToString();
                line += "\",\"" + data.ACOutCurrC.ToString() + "\",\"" + data.DCInputVolA.ToString() + "\",\"" + data.DCInputVolB.ToString();
                line += "\",\"" + data.DCInputCurrA.ToString() + "\",\"" + data.DCInputCurrB.ToString() + "\",\"" + data.InternalTemp.ToString();
                line += "\",\"" + data.HeatSinkTemp.ToString() + "\",\"" + data.InputPowerA.ToString() + "\",\"" + data.InputPowerB.ToString();
                line += "\",\"" + data.TotalOutPower.ToString();
                // Only the first temperature sensor's value is written, or 0 when there is none.
                if (TemperData == null) {
                    line += "\",\"0";
                } else {
                    line += "\",\"" + TemperData[0].Temperature.ToString();
                }
                //-----累計日照量-----
                double totalIll = 0;
                string illSum;
                // Without an illumination sensor, the cumulative field repeats the previous row's
                // value, or "0" for the first row.
                if (IllData == null || IllCount == 0) {
                    line += "\",\"0\"";
                    if (writeCSV.Length > 2) {
                        illSum = SplitCSVRow(writeCSV[writeCSV.Length - 2])[22];
                    } else {
                        illSum = "0";
                    }
                    line += ",\"" + illSum + "\"";
                } else {
                    line += "\",\"" + IllData[0].Illumination.ToString() + "\"";
                    // A length of 2 means only the header precedes the new row, so the cumulative
                    // value starts from this reading divided by 1000.
                    if (writeCSV.Length == 2) {
                        line += ",\"" + (Convert.ToDouble(IllData[0].Illumination) / 1000d).ToString() + "\"";
                    } else {
                        string lastIll = "";
                        // Walks back from the last existing row to the newest numeric cumulative
                        // field, then adds the current reading / 1000; 1.5 plus a reading of 300
                        // gives 1.8.
                        for (int i = 2; i < writeCSV.Length; i++) {
                            string[] row = SplitCSVRow(writeCSV[writeCSV.Length - i]);
                            try {
                                Convert.ToDouble(row[22]);
                                lastIll = row[22];
                                break;
                            }
                            catch {
                            }
                        }
                        totalIll = Convert.ToDouble(lastIll) + Convert.ToDouble(IllData[0].Illumination) / 1000d;
                        illSum = totalIll.ToString();
                        line += ",\"" + illSum + "\"";
                    }
                }
                //-----發電效率-----
                if (firstOutputPower == 0) {
                    line += ",\"N/A\"";
                } else if (MachinekWArray[MachIndex] == 0) {
                    line += ",\"N/A\"";
                } else {
                    // Yield is output since the day's baseline per rated kW: a total of 12500, a
                    // baseline of 12000 and a rating of 5000 give 500 / 5 = 100. With no baseline
                    // or a 0 rating the field is "N/A".
                    double yield = (data.TotalOutPower - firstOutputPower) / (MachinekWArray[MachIndex] / 1000d);
                    line += ",\"" + yield.ToString() + "\"";
                }
                ulong totalPower = Convert.ToUInt64(data.TotalOutPower);
                // The CO2, forest and money columns each multiply the lifetime total by their
                // factor and keep up to two decimals.
                line += ",\"" + (totalPower * Convert.ToDouble(SaveCo2)).ToString("0.##") + "\"";
                float inputA = Convert.ToSingle(data.InputPowerA);
                float inputB = Convert.ToSingle(data.InputPowerB);
                float output = Convert.ToSingle(data.OutputPower);
                // Conversion percent is output over the sum of both inputs, so 4500 / (2400 +
                // 2600) × 100 = 90. With no input it is "0".
                if (inputA == 0f && inputB == 0f) {
                    line += ",\"0\"";
                } else {
                    line += ",\"" + (output / (inputA + inputB) * 100f).ToString("0.##") + "\"";
                }
                line += ",\"" + (totalPower * Convert.ToDouble(SaveForest)).ToString("0.##") + "\"";
                line += ",\"" + (totalPower * Convert.ToDouble(SaveMoney)).ToString("0.##") + "\"";
                string ratio = "0";
                // The ratio needs accumulated illumination, so rows written without an
                // illumination sensor read "N/A" here because totalIll stays 0.
                if (totalIll == 0d) {
                    line += ",\"N/A\"";
                } else {
                    if (firstOutputPower == 0) {
                        ratio = "N/A";
                    } else {
                        ratio = ((data.TotalOutPower - firstOutputPower) / MachinekWArray[MachIndex] / (totalIll / 1000d)).ToString();
                    }
                    line += ",\"" + ratio + "\"";
                }
                string efficiency = "";
                // Efficiency uses the current output and illumination: 4000 × 1000 / (5000 × 800)
                // = 1. No sensor, or zero illumination, gives "N/A".
                if (IllData == null || IllCount == 0) {
                    efficiency = "N/A";
                } else if (IllData[0].Illumination == 0f) {
                    efficiency = "N/A";
                } else {
                    efficiency = (Convert.ToDouble(data.OutputPower) * 1000d / (MachinekWArray[MachIndex] * Convert.ToDouble(IllData[0].Illumination))).ToString();
                }
                line += ",\"" + efficiency + "\"";
                writeCSV[writeCSV.Length - 1] = line;
                // A failed CSV write, for example while the file is open elsewhere, is ignored,
                // but the .tm copy is still written. Because ReadCSVLines reads that copy, the
                // skipped row reaches the CSV on the next successful write.
                try {
                    File.WriteAllLines(FilePath, writeCSV, Encoding.Default);
                }
                catch {
                }
                File.WriteAllLines(SearchPrePath() + @"\CSVData\Congf\TCSVAM" + (MachIndex + 1).ToString() + ".tm", writeCSV, Encoding.Default);
            }
            catch {
            }
        }

        /// <summary>
        /// 輸出全部機器每筆資料CSV
        /// </summary>
        private void ExportCSVAllRowData(int MachineCount, DateTime DTime) {
            try {
                // Same flow as the single-inverter export, writing to CSVData\All\Daily with
                // TCSVAA.tm as the working copy.
                string dirPath = MakeAllCSVDir("Daily");
                DateTime TimeNow = DateTime.Now;
                string filePath = SearchPrePath() + dirPath + @"\" + TimeNow.ToString("yyyyMMdd") + ".csv";
                string[] readCSV = ReadCSVLines(filePath, SearchPrePath() + @"\CSVData\Congf\TCSVAA.tm");
                string[] writeCSV = new string[readCSV.Length + 1];
                for (int i = 0; i < readCSV.Length; i++) {
                    writeCSV[i] = readCSV[i];
                }
                string[] lastRow = SplitCSVRow(writeCSV[writeCSV.Length - 2]);
                string date = DTime.ToString("yyyy/MM/dd");
                string time = DTime.ToString("HH:mm:ss");
                if (readCSV.Length == 1) {
                    WriteCSVAllRowData(MachineCount, filePath, date, time, writeCSV, 0);
                } else if (lastRow[1] != time) {
                    // The baseline passed on is the last row's site total, so the site yield
                    // column covers output since the previous row rather than since the start of
                    // the day.
                    string[] row = SplitCSVRow(writeCSV[writeCSV.Length - 2]);
                    WriteCSVAllRowData(MachineCount, filePath, date, time, writeCSV, Convert.ToInt32(row[19]));
                }
            }
            catch {
            }
        }

        private void WriteCSVAllRowData(int MachineCount, string FilePath, string Date, string time, string[] writeCSV, int firstTotalOutputPower) {
            try {
                // Sums over all inverters, including ones whose data objects were cleared on
                // disconnect.
                float outputPower = 0f, inputA = 0f, inputB = 0f, totalOutput = 0f;
                float volA = 0f, volB = 0f, volC = 0f, frequency = 0f;
                float currA = 0f, currB = 0f, currC = 0f;
                float dcVolA = 0f, dcVolB = 0f, dcCurrA = 0f, dcCurrB = 0f;
                float internalTemp = 0f, heatSinkTemp = 0f;
                int countA = 0, countB = 0, countC = 0;
                for (int i = 0; i < MachineCount; i++) {
                    InverterDataType data = MachineData[i];
                    outputPower += data.OutputPower;
                    inputA += data.InputPowerA;
                    inputB += data.InputPowerB;
                    totalOutput += data.TotalOutPower;
                    // In mixed mode each phase average divides by the number of inverters feeding
                    // that phase. Two single-phase units on phase A at 230 and 232, plus one
                    // three-phase unit at 231/229/230, give A = (230 + 232 + 231) / 3 = 231, B =
                    // 229 and C = 230. Without mixed mode, every voltage sum divides by the
                    // inverter count.
                    if (Mix == "True") {
                        if (InverterSet[i, 0] > 5) {
                            volA += data.ACVolA;
                            volB += data.ACVolB;
                            volC += data.ACVolC;
                            countA++;
                            countB++;
                            countC++;
                        } else {
                            //-----單相機依所接相別累計-----
                            if (InverterSet[i, 1] == 0) {
                                countA++;
                                volA += data.ACVolA;
                            } else if (InverterSet[i, 1] == 1) {
                                countB++;
                                volB += data.ACVolA;
                            } else if (InverterSet[i, 1] == 2) {
                                countC++;
                                volC += data.ACVolA;
                            }
                        }
                    } else {
                        volA += data.ACVolA;
                        volB += data.ACVolB;
                        volC += data.ACVolC;
                    }
                    frequency += data.ACFrequency;
                    currA += data.ACOutCurrA;
                    currB += data.ACOutCurrB;
                    currC += data.ACOutCurrC;
                    dcVolA += data.DCInputVolA;
                    dcVolB += data.DCInputVolB;
                    dcCurrA += data.DCInputCurrA;
                    dcCurrB += data.DCInputCurrB;
                    internalTemp += data.InternalTemp;
                    heatSinkTemp += data.HeatSinkTemp;
                }
                // Rows are added only while the site produces output, so periods with zero total
                // output leave no rows.
                if (outputPower > 0f) {
                    string sOutput = outputPower.ToString("0.##");
                    string sInputA = inputA.ToString("0.##");
                    string sInputB = inputB.ToString("0.##");
                    string sTotal = totalOutput.ToString("0.##");
                    string sVolA, sVolB, sVolC;
                    if (Mix == "True") {
                        sVolA = (volA / countA).ToString("0.##");
                        sVolB = (volB / countB).ToString("0.##");
                        sVolC = (volC / countC).ToString("0.##");
                    } else {
                        sVolA = (volA / MachineCount).ToString("0.##");
                        sVolB = (volB / MachineCount).ToString("0.##");
                        sVolC = (volC / MachineCount).ToString("0.##");
                    }
                    string zero = "0";
                    string line = "\"" + Date + "\",\"" + time + "\",\"All\"";
                    line += ",\"" + sOutput + "\",\"" + sVolA + "\",\"" + sVolB + "\"";
                    line += ",\"" + sVolC + "\",\"" + (frequency / MachineCount).ToString("0.##") + "\",\"" + (currA / MachineCount).ToString("0.##") + "\",\"" + (currB / MachineCount).ToString("0.##") + "\"";
                    line += ",\"" + (currC / MachineCount).ToString("0.##") + "\",\"" + (dcVolA / MachineCount).ToString("0.##") + "\",\"" + (dcVolB / MachineCount).ToString("0.##") + "\"";
                    line += ",\"" + (dcCurrA / MachineCount).ToString("0.##") + "\",\"" + (dcCurrB / MachineCount).ToString("0.##") + "\",\"" + (internalTemp / MachineCount).ToString("0.##") + "\"";
                    line += ",\"" + (heatSinkTemp / MachineCount).ToString("0.##") + "\",\"" + sInputA + "\",\"" + sInputB + "\"";
                    line += ",\"" + sTotal + "\"";
                    if (TemperData == null) {
                        line += ",\"" + zero + "\"";
                    } else {
                        line += ",\"" + TemperData[0].Temperature.ToString() + "\"";
                    }
                    //-----累計日照量-----
                    double totalIll = 0;
                    string illSum;
                    if (IllData == null || IllCount == 0) {
                        line += ",\"0\"";
                        if (writeCSV.Length > 2) {
                            illSum = SplitCSVRow(writeCSV[writeCSV.Length - 2])[22];
                        } else {
                            illSum = "0";
                        }
                        line += ",\"" + illSum + "\"";
                    } else {
                        line += ",\"" + IllData[0].Illumination.ToString() + "\"";
                        if (writeCSV.Length == 2) {
                            line += ",\"" + (Convert.ToDouble(IllData[0].Illumination) / 1000d).ToString() + "\"";
                        } else {
                            string lastIll = "";
                            for (int i = 2; i < writeCSV.Length; i++) {
                                // The extra Replace calls strip every quote before splitting, so
                                // the cumulative field parses cleanly.
                                string[] row = SplitCSVRow(writeCSV[writeCSV.Length - i].Replace("\",\"", "&").Replace("\"", ""));
                                try {
                                    Convert.ToDouble(row[22]);
                                    lastIll = row[22];
                                    break;
                                }
                                catch {
                                }
                            }
                            // If no earlier row holds a number, the cumulative value restarts from
                            // this reading / 1000.
                            try {
                                totalIll = Convert.ToDouble(lastIll) + Convert.ToDouble(IllData[0].Illumination) / 1000d;
                            }
                            catch {
                                totalIll = Convert.ToDouble(IllData[0].Illumination) / 1000d;
                            }
                            illSum = totalIll.ToString();
                            line += ",\"" + illSum + "\"";
                        }
                    }
                    // sTotal is the summed lifetime total rounded to two decimals; the yield below
                    // divides its rise since the previous row by the configured kWp.
                    ulong totalPower = Convert.ToUInt64(sTotal);
                    int totalPowerInt = Convert.ToInt32(totalPower);
                    if (firstTotalOutputPower == 0) {
                        line += ",\"N/A\"";
                    } else if (kWp == 0f) {
                        line += ",\"N/A\"";
                    } else {
                        float yield = (totalPowerInt - firstTotalOutputPower) / kWp;
                        line += ",\"" + yield.ToString() + "\"";
                    }
                    line += ",\"" + (totalPower * Convert.ToDouble(SaveCo2)).ToString("0.##") + "\"";
                    float fInputA = Convert.ToSingle(sInputA);
                    float fInputB = Convert.ToSingle(sInputB);
                    float fOutput = Convert.ToSingle(sOutput);
                    if (fInputA == 0f && fInputB == 0f) {
                        line += ",\"" + zero + "\"";
                    } else {
                        line += ",\"" + (fOutput / (fInputA + fInputB) * 100f).ToString("0.##") + "\"";
                    }
                    line += ",\"" + (totalPower * Convert.ToDouble(SaveForest)).ToString("0.##") + "\"";
                    line += ",\"" + (totalPower * Convert.ToDouble(SaveMoney)).ToString("0.##") + "\"";
                    string ratio = "0";
                    // Same rule as the single-inverter ratio, but with the site total and kWp in
                    // place of one inverter's total and rating.
                    if (totalIll == 0d) {
                        line += ",\"N/A\"";
                    } else {
                        if (firstTotalOutputPower == 0) {
                            ratio = "N/A";
                        } else {
                            ratio = ((totalOutput - firstTotalOutputPower) / kWp / (totalIll / 1000d)).ToString();
                        }
                        line += ",\"" + ratio + "\"";
                    }
                    string efficiency = "";
                    if (IllData == null || IllCount == 0) {
                        efficiency = "N/A";
                    } else if (IllData[0].Illumination == 0f || kWp == 0f) {
                        efficiency = "N/A";
                    } else {
                        // Site efficiency uses the summed output power and the configured kWp,
                        // together with the first illumination sensor's current reading.
                        efficiency = (Convert.ToDouble(outputPower) * 1000d / (kWp * Convert.ToDouble(IllData[0].Illumination))).ToString();
                    }
                    line += ",\"" + efficiency + "\"";
                    writeCSV[writeCSV.Length - 1] = line;
                    try {
                        File.WriteAllLines(FilePath, writeCSV, Encoding.Default);
                    }
                    catch {
                    }
                    File.WriteAllLines(SearchPrePath() + @"\CSVData\Congf\TCSVAA.tm", writeCSV, Encoding.Default);
                } else {
                }
            }
            catch {
            }
        }

        /// <summary>
        /// 輸出單機每小時資料CSV
        /// </summary>
        private void ExportCSVHour(int MachIndex, DateTime DTime) {
            try {
                // Rebuilds the whole day's hourly file from the inverter's hour table each time,
                // rather than appending to it.
                string dirPath = MakeMachineCSVDir(MachIndex, "DailyHour");
                DateTime TimeNow = DateTime.Now;
                string filePath = SearchPrePath() + dirPath + @"\" + TimeNow.ToString("yyyyMMdd") + ".csv";
                string[] readCSV = ReadCSVLines(filePath, SearchPrePath() + @"\CSVData\Congf\TCSVHM" + (MachIndex + 1).ToString() + ".tm");
                OleDbConnection conn = null;
                OleDbDataAdapter adapter = null;
                DataSet ds = null;
                // The database and table names use the 0-based index (Machine0 for the first
                // inverter), while the CSV folder uses M1.
                string tableName = "Machine" + MachIndex.ToString();
                conn = new OleDbConnection(MakeConnectionString(tableName));
                conn.Open();
                // Selects the hour-table rows whose date, formatted as text, equals the store day.
                string query = "select * from " + tableName + "H where Format(date, 'yyyy/mm/dd') like '" + DTime.ToString("yyyy/MM/dd") + "'";
                adapter = new OleDbDataAdapter(query, conn);
                ds = new DataSet();
                // The finally block closes the connection even when Fill throws; the exception
                // then reaches the outer catch and nothing is written.
                try { adapter.Fill(ds, tableName); } finally { conn.Close(); }
                int rowCount = ds.Tables[0].Rows.Count;
                int colCount = ds.Tables[0].Columns.Count;
                string[,] cells = new string[0, 0];
                if (rowCount > 0) {
                    // The eleven extra columns make room for the fields added below. Later steps
                    // write up to cell 30, so the hour table needs at least 20 columns.
                    cells = new string[rowCount, colCount + 11];
                    for (int u = 0; u < rowCount; u++) {
                        cells[u, 0] = DTime.ToString("yyyy/MM/dd");
                        cells[u, 1] = Convert.ToDateTime(ds.Tables[0].Rows[u][0].ToString()).ToString("HH:mm:ss");
                        cells[u, 2] = MachineNameArray[MachIndex];
                        // Database columns 1 to 12 go to cells 3 to 14. From loop step 13 on, the
                        // source is two columns further along, so cell 15 takes database column 15
                        // and database columns 13 and 14 are skipped.
                        for (int v = 1; v < colCount - 2; v++) {
                            if (v >= 13) {
                                cells[u, v + 2] = ds.Tables[0].Rows[u][v + 2].ToString();
                            } else {
                                cells[u, v + 2] = ds.Tables[0].Rows[u][v].ToString();
                            }
                        }
                    }
                }
                //-----溫度-----
                conn = null;
                adapter = null;
                ds = null;
                // Temperature comes from the first sensor's database and is matched to each hourly
                // row by identical HH:mm:ss time. A missing or failing database gives 0 in every
                // row.
                tableName = "Temper0";
                try {
                    conn = new OleDbConnection(MakeConnectionString(tableName));
                    conn.Open();
                    query = "select * from " + tableName + "H where Format(date, 'yyyy/mm/dd') like '" + DTime.ToString("yyyy/MM/dd") + "'";
                    adapter = new OleDbDataAdapter(query, conn);
                    ds = new DataSet();
                    adapter.Fill(ds, tableName);
                    int temCount = ds.Tables[0].Rows.Count;
                    // When readings exist, a row with no matching time leaves cell 20 null, which
                    // is written as an empty field.
                    if (temCount == 0) {
                        for (int u = 0; u < cells.GetLength(0); u++) cells[u, 20] = "0";
                    } else {
                        for (int u = 0; u < cells.GetLength(0); u++) {
                            for (int x = 0; x < temCount; x++) {
                                string rowTime = Convert.ToDateTime(ds.Tables[0].Rows[x][0].ToString()).ToString("HH:mm:ss");
                                if (rowTime == cells[u, 1]) {
                                    cells[u, 20] = ds.Tables[0].Rows[x][1].ToString();
                                    break;
                                }
                            }
                        }
                    }
                }
                catch {
                    for (int u = 0; u < cells.GetLength(0); u++) cells[u, 20] = "0";
                }
                conn.Close();
                //-----日照-----
                conn = null;
                adapter = null;
                ds = null;
                // Illumination is matched the same way, and field 22 accumulates the readings /
                // 1000 row by row: 200 then 400 give 0.2 and then 0.6.
                tableName = "Ill0";
                try {
                    conn = new OleDbConnection(MakeConnectionString(tableName));
                    conn.Open();
                    query = "select * from " + tableName + "H where Format(date, 'yyyy/mm/dd') like '" + DTime.ToString("yyyy/MM/dd") + "'";
                    adapter = new OleDbDataAdapter(query, conn);
                    ds = new DataSet();
                    adapter.Fill(ds, tableName);
                    int illCount = ds.Tables[0].Rows.Count;
                    if (illCount == 0) {
                        for (int u = 0; u < cells.GetLength(0); u++) {
                            cells[u, 21] = "0";
                            cells[u, 22] = "0";
                        }
                    } else {
                        for (int u = 0; u < cells.GetLength(0); u++) {
                            for (int x = 0; x < illCount; x++) {
                                string rowTime = Convert.ToDateTime(ds.Tables[0].Rows[x][0].ToString()).ToString("HH:mm:ss");
                                if (rowTime == cells[u, 1]) {
                                    cells[u, 21] = Convert.ToDouble(ds.Tables[0].Rows[x][1]).ToString();
                                    if (u == 0) {
                                        cells[u, 22] = (Convert.ToDouble(ds.Tables[0].Rows[x][1]) / 1000d).ToString();
                                    } else {
                                        cells[u, 22] = (Convert.ToDouble(cells[u - 1, 22]) + Convert.ToDouble(ds.Tables[0].Rows[x][1]) / 1000d).ToString("0.###");
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                catch {
                    for (int u = 0; u < cells.GetLength(0); u++) {
                        cells[u, 21] = "0";
                        cells[u, 22] = "0";
                    }
                }
                conn.Close();
                if (rowCount > 0) {
                    for (int u = 0; u < cells.GetLength(0); u++) {
                        cells[u, 23] = "0";
                        // firstPower is the lifetime total of the day's first hourly row, the
                        // baseline for yield and ratio.
                        int firstPower = Convert.ToInt32(cells[0, 19]);
                        ulong totalPower = Convert.ToUInt64(cells[u, 19]);
                        int totalPowerInt = Convert.ToInt32(totalPower);
                        if (firstPower == 0) {
                            cells[u, 24] = "N/A";
                        } else if (MachinekWArray[MachIndex] == 0) {
                            cells[u, 24] = "N/A";
                        } else {
                            // Hourly yield uses the total in the row.
                            double yield = (totalPowerInt - firstPower) / (MachinekWArray[MachIndex] / 1000d);
                            cells[u, 24] = yield.ToString();
                        }
                        cells[u, 25] = (totalPower * Convert.ToDouble(SaveCo2)).ToString("0.##");
                        float inputA = Convert.ToSingle(cells[u, 17]);
                        float inputB = Convert.ToSingle(cells[u, 18]);
                        float output = Convert.ToSingle(cells[u, 3]);
                        if (inputA == 0f && inputB == 0f) {
                            cells[u, 26] = "0";
                        } else {
                            cells[u, 26] = (output / (inputA + inputB) * 100f).ToString("0.##");
                        }
                        cells[u, 27] = (totalPower * Convert.ToDouble(SaveForest)).ToString("0.##");
                        cells[u, 28] = (totalPower * Convert.ToDouble(SaveMoney)).ToString("0.##");
                        // The ratio divides by the first row's cumulative illumination, not the
                        // current row's, and uses the site kWp.
                        float firstIll = Convert.ToSingle(cells[0, 22]);
                        if (firstIll == 0f) {
                            cells[u, 29] = "N/A";
                        } else if (firstPower - totalPowerInt == 0) {
                            // When the row's total equals the baseline, as in the first row, the
                            // ratio is "N/A".
                            cells[u, 29] = "N/A";
                        } else {
                            cells[u, 29] = ((totalPowerInt - firstPower) / kWp / (firstIll / 1000d)).ToString();
                        }
                        string efficiency = "";
                        if (IllData == null || IllCount == 0) {
                            efficiency = "N/A";
                        } else if (IllData[0].Illumination == 0f) {
                            efficiency = "N/A";
                        } else {
                            // Efficiency uses the inverter's and the sensor's current live values,
                            // so every hourly row gets the same figure.
                            efficiency = (Convert.ToDouble(MachineData[MachIndex].OutputPower) * 1000d / (Convert.ToDouble(MachinekWArray[MachIndex]) * Convert.ToDouble(IllData[0].Illumination))).ToString();
                        }
                        cells[u, 30] = efficiency;
                    }
                    string[] outLines = new string[rowCount + 1];
                    for (int line = 0; line < outLines.Length; line++) {
                        if (line == 0) {
                            outLines[line] = readCSV[line];
                        } else {
                            string text = "";
                            // Cell 23 is skipped, so each line has 30 quoted fields in the same
                            // order as the raw rows, each followed by a comma.
                            for (int u = 0; u < 31; u++) {
                                if (u != 23) {
                                    text = text + "\"" + cells[line - 1, u] + "\",";
                                }
                            }
                            outLines[line] = text;
                        }
                    }
                    try {
                        File.WriteAllLines(filePath, outLines, Encoding.Default);
                    }
                    catch {
                    }
                    // The .tm copy is written even when the CSV write fails, and it is the source
                    // read next time.
                    File.WriteAllLines(SearchPrePath() + @"\CSVData\Congf\TCSVHM" + (MachIndex + 1).ToString() + ".tm", outLines, Encoding.Default);
                }
            }
            catch {
            }
        }

        /// <summary>
        /// 輸出全部機器每小時資料CSV
        /// </summary>
        private void ExportCSVAllHour(int MachIndex, DateTime DTime) {
            try {
                string dirPath = MakeAllCSVDir("DailyHour");
                DateTime TimeNow = DateTime.Now;
                string filePath = SearchPrePath() + dirPath + @"\" + TimeNow.ToString("yyyyMMdd") + ".csv";
                string[] readCSV = ReadCSVLines(filePath, SearchPrePath() + @"\CSVData\Congf\TCSVHA.tm");
                // The site hourly file is built from the site raw rows in TCSVAA.tm rather than
                // from a database, so it depends on ExportCSVAllRowData having run.
                string[] rowLines = File.ReadAllLines(SearchPrePath() + @"\CSVData\Congf\TCSVAA.tm", Encoding.Default);
                OleDbConnection conn = null;
                OleDbDataAdapter adapter = null;
                DataSet ds = null;
                string tableName, query;
                // One row per raw line after the header, keeping the first 30 fields with their
                // quotes removed.
                string[,] rows = new string[rowLines.Length - 1, 31];
                for (int t = 1; t < rowLines.Length; t++) {
                    string[] cols = rowLines[t].Replace("\",\"", "&").Replace("\"", "").Split('&');
                    for (int v = 0; v < 30; v++) {
                        rows[t - 1, v] = cols[v];
                    }
                }
                string[,] hours = new string[24, 31];
                // All rows are taken to share the date of the first row.
                string date = rows[0, 0];
                string[] hourNames = new string[24];
                int[] hourStart = new int[24];
                int hourCount = 1;
                hourNames[hourCount - 1] = rows[0, 1].Substring(0, 2);
                hourStart[hourCount - 1] = 0;
                float[] sums = new float[19];
                // Groups rows by the hour in the first two characters of the time. Times 06:00:00,
                // 06:30:00 and 07:00:00 give hourNames 06 and 07, with hourStart 0 and 2.
                for (int r = 0; r < rowLines.Length - 1; r++) {
                    if (hourNames[hourCount - 1] != rows[r, 1].Substring(0, 2)) {
                        hourCount++;
                        hourNames[hourCount - 1] = rows[r, 1].Substring(0, 2);
                        hourStart[hourCount - 1] = r;
                    }
                }
                //-----每小時平均 (欄位3~18)-----
                for (int h = 0; h < 24; h++) {
                    // For each hour that has a following hour, fields 3 to 18 are averaged over
                    // rows with output power above 0, and field 19 takes the hour's last row. The
                    // last hour found, which has no later start, takes all remaining rows and ends
                    // the loop. In the example, hour 06 averages rows 0 and 1, and hour 07 takes
                    // row 2 onward.
                    bool lastHour = false;
                    int count = 0;
                    int lastRow;
                    if (h == 23) {
                        for (int r = hourStart[h]; r < rowLines.Length - 2; r++) {
                            for (int c = 3; c <= 18; c++) sums[c] += Convert.ToSingle(rows[r, c]);
                            count++;
                        }
                        lastRow = rows.GetLength(0) - 1;
                    } else if (hourStart[h + 1] != 0) {
                        for (int r = hourStart[h]; r < hourStart[h + 1]; r++) {
                            if (Convert.ToSingle(rows[r, 3]) > 0f) {
                                for (int c = 3; c <= 18; c++) sums[c] += Convert.ToSingle(rows[r, c]);
                                count++;
                            }
                        }
                        lastRow = hourStart[h + 1] - 1;
                    } else {
                        for (int r = hourStart[h]; r <= rowLines.Length - 2; r++) {
                            for (int c = 3; c <= 18; c++) sums[c] += Convert.ToSingle(rows[r, c]);
                            count++;
                        }
                        lastRow = rows.GetLength(0) - 1;
                        lastHour = true;
                    }
                    // An hour with no producing rows gets 0 in fields 3 to 19.
                    if (count == 0) {
                        for (int c = 3; c <= 19; c++) hours[h, c] = "0";
                    } else {
                        for (int c = 3; c <= 18; c++) hours[h, c] = (sums[c] / count).ToString("0.##");
                        hours[h, 19] = rows[lastRow, 19];
                    }
                    sums = new float[19];
                    if (lastHour) {
                        break;
                    }
                }
                // Only the hours actually found get a date, an "HH:00" label and "All"; the other
                // hour rows stay null.
                for (int t = 0; t < hourCount; t++) {
                    hours[t, 0] = date;
                    hours[t, 1] = hourNames[t] + ":00";
                    hours[t, 2] = "All";
                }
                //-----溫度-----
                conn = null;
                adapter = null;
                ds = null;
                // Temperature rows are matched when their HH:mm time equals the hour label, so
                // only readings stamped exactly on the hour are used.
                tableName = "Temper0";
                try {
                    conn = new OleDbConnection(MakeConnectionString(tableName));
                    conn.Open();
                    query = "select * from " + tableName + "H where Format(date, 'yyyy/mm/dd') like '" + DTime.ToString("yyyy/MM/dd") + "'";
                    adapter = new OleDbDataAdapter(query, conn);
                    ds = new DataSet();
                    adapter.Fill(ds, tableName);
                    int temCount = ds.Tables[0].Rows.Count;
                    if (temCount == 0) {
                        for (int t = 0; t < hours.GetLength(0); t++) hours[t, 20] = "0";
                    } else {
                        for (int t = 0; t < hours.GetLength(0); t++) {
                            hours[t, 20] = "0";
                            for (int v = 0; v < temCount; v++) {
                                string rowTime = Convert.ToDateTime(ds.Tables[0].Rows[v][0]).ToString("HH:mm");
                                if (hours[t, 1] == rowTime) {
                                    hours[t, 20] = ds.Tables[0].Rows[v][1].ToString();
                                    break;
                                }
                            }
                        }
                    }
                }
                catch {
                    for (int t = 0; t < hours.GetLength(0); t++) hours[t, 20] = "0";
                }
                conn.Close();
                //-----日照-----
                conn = null;
                adapter = null;
                ds = null;
                // Illumination is matched the same way. Field 22 starts from the first hour's
                // reading / 1000, and each later hour adds its own reading / 1000.
                tableName = "Ill0";
                try {
                    conn = new OleDbConnection(MakeConnectionString(tableName));
                    conn.Open();
                    query = "select * from " + tableName + "H where Format(date, 'yyyy/mm/dd') like '" + DTime.ToString("yyyy/MM/dd") + "'";
                    adapter = new OleDbDataAdapter(query, conn);
                    ds = new DataSet();
                    adapter.Fill(ds, tableName);
                    int illCount = ds.Tables[0].Rows.Count;
                    if (illCount == 0) {
                        for (int t = 0; t < hours.GetLength(0); t++) {
                            hours[t, 21] = "0";
                            hours[t, 22] = "0";
                        }
                    } else {
                        for (int t = 0; t < hours.GetLength(0); t++) {
                            hours[t, 21] = "0";
                            for (int v = 0; v < illCount; v++) {
                                string rowTime = Convert.ToDateTime(ds.Tables[0].Rows[v][0]).ToString("HH:mm");
                                if (hours[t, 1] == rowTime) {
                                    hours[t, 21] = ds.Tables[0].Rows[v][1].ToString();
                                    if (t == 0) {
                                        hours[t, 22] = (Convert.ToDouble(ds.Tables[0].Rows[v][1]) / 1000d).ToString();
                                    }
                                    break;
                                }
                            }
                            if (t != 0) {
                                hours[t, 22] = (Convert.ToDouble(hours[t - 1, 22]) + Convert.ToDouble(hours[t, 21]) / 1000d).ToString("0.###");
                            }
                        }
                    }
                }
                catch {
                    for (int t = 0; t < hours.GetLength(0); t++) {
                        hours[t, 21] = "0";
                        hours[t, 22] = "0";
                    }
                }
                conn.Close();
                for (int t = 0; t < hours.GetLength(0); t++) {
                    hours[t, 23] = "0";
                    // The baseline is the first raw row's lifetime total, and each hour's yield is
                    // the rise from it divided by kWp.
                    int firstPower = Convert.ToInt32(rows[0, 19]);
                    ulong totalPower = Convert.ToUInt64(hours[t, 19]);
                    int totalPowerInt = Convert.ToInt32(totalPower);
                    if (firstPower == 0) {
                        hours[t, 24] = "N/A";
                    } else if (kWp == 0f) {
                        hours[t, 24] = "N/A";
                    } else {
                        float yield = (totalPowerInt - firstPower) / kWp;
                        hours[t, 24] = yield.ToString();
                    }
                    hours[t, 25] = (totalPower * Convert.ToDouble(SaveCo2)).ToString("0.##");
                    float output = Convert.ToSingle(hours[t, 3]);
                    float inputA = Convert.ToSingle(hours[t, 17]);
                    float inputB = Convert.ToSingle(hours[t, 18]);
                    if (inputA == 0f && inputB == 0f) {
                        hours[t, 26] = "0";
                    } else {
                        hours[t, 26] = (output / (inputA + inputB) * 100f).ToString("0.##");
                    }
                    hours[t, 27] = (totalPower * Convert.ToDouble(SaveForest)).ToString("0.##");
                    hours[t, 28] = (totalPower * Convert.ToDouble(SaveMoney)).ToString("0.##");
                    float firstIll = Convert.ToSingle(hours[0, 22]);
                    if (firstIll == 0f) {
                        hours[t, 29] = "N/A";
                    } else if (firstPower - totalPowerInt == 0) {
                        hours[t, 29] = "N/A";
                    } else {
                        hours[t, 29] = ((totalPowerInt - firstPower) / kWp / (firstIll / 1000d)).ToString();
                    }
                    string efficiency = "";
                    if (IllData == null || IllCount == 0) {
                        efficiency = "N/A";
                    } else if (IllData[0].Illumination == 0f) {
                        efficiency = "N/A";
                    } else {
                        // The hour's average output.
                        efficiency = (output * 1000f / (kWp * Convert.ToDouble(IllData[0].Illumination))).ToString();
                    }
                    hours[t, 30] = efficiency;
                }
                // Only the leading run of hours with a date is written, so the file has one line
                // per hour found.
                int filled = 0;
                for (int h = 0; h < 24; h++) {
                    if (hours[h, 0] != null) filled++;
                    else break;
                }
                string[] outLines = new string[filled + 1];
                for (int line = 0; line < outLines.Length; line++) {
                    if (line == 0) {
                        outLines[line] = readCSV[line];
                    } else {
                        string text = "";
                        for (int t = 0; t < 31; t++) {
                            if (t != 23) {
                                text = text + "\"" + hours[line - 1, t] + "\",";
                            }
                        }
                        outLines[line] = text;
                    }
                }
                try {
                    File.WriteAllLines(filePath, outLines, Encoding.Default);
                }
                catch {
                }
                File.WriteAllLines(SearchPrePath() + @"\CSVData\Congf\TCSVHA.tm", outLines, Encoding.Default);
            }
            catch {
            }
        }

        /// <summary>
        /// 輸出單機每月資料CSV
        /// </summary>
        private void ExportCSVMonth(int MachIndex, DateTime DTime) {
            try {
                // Makes sure CSVData\All exists before the per-inverter month folder is created.
                if (!Directory.Exists(SearchPrePath() + @"\CSVData\All")) {
                    if (!Directory.Exists(SearchPrePath() + @"\CSVData\")) {
                        Directory.CreateDirectory(SearchPrePath() + @"\CSVData\");
                    }
                    Directory.CreateDirectory(SearchPrePath() + @"\CSVData\All");
                }
                string dirPath = MakeMachineCSVDir(MachIndex, "Month");
                DateTime TimeNow = DateTime.Now;
                // One month file named yyyyMM, rebuilt from the inverter's hour table.
                string filePath = SearchPrePath() + dirPath + @"\" + TimeNow.ToString("yyyyMM") + ".csv";
                string[] readCSV = ReadCSVLines(filePath, SearchPrePath() + @"\CSVData\Congf\TCSVMM" + (MachIndex + 1).ToString() + ".tm");
                // Groups the month's hourly rows by day: each measurement column is averaged and
                // rounded to two decimals, and the lifetime total takes the day's maximum.
                string query = "select Format(Date, 'yyyy/MM/dd') as [adate],ROUND(AVG([OutputPower]),2) as [Output Power], ROUND(AVG([ACVolPhaseA]),2) as [AC Vol A], ROUND(AVG([ACVolPhaseB]),2) as [AC Vol B]";
                query += ", ROUND(AVG([ACVolPhaseC]),2) as [AC Vol C] ,ROUND(AVG([ACFrequency]),2) as [AC Frequency] , ROUND(AVG([ACOutputCurrentA]),2) as [AC Output Current A], ROUND(AVG([ACOutputCurrentB]),2) as [AC Output Current B] ";
                query += ", ROUND(AVG([ACOutputCurrentC]),2) as [AC Output Current C] , ROUND(AVG([DC1InputVol]),2) as [DC1 Input Vol] , ROUND(AVG([DC2InputVol]),2) as [DC2 Input Vol] , ROUND(AVG([DC1InputCurrent]),2) as [DC1 Input Current] ";
                query += ", ROUND(AVG([DC2InputCurrent]),2) as [DC2 Input Current] , ROUND(AVG([InternalTemper]),2) as [Internal Temper] ";
                query += ", ROUND(AVG([HeatSinkTemper]),2) as [Heat Sink Temper] , ROUND(AVG([InputPowerA]),2) as [Input Power A] , ROUND(AVG([InputPowerB]),2) as [Input Power B] , ROUND(MAX([TotalOutputPower]),2) as [Total Output Power] ";
                string tableName = "Machine" + MachIndex.ToString();
                query += "From " + tableName + "H where format(date, 'yyyy/mm') like '" + DTime.ToString("yyyy/MM") + "'  group by Format(Date, 'yyyy/MM/dd')";
                // Temperature is averaged per day and illumination summed per day, each from the
                // first sensor of its kind.
                ExportCSVMachinePeriod(MachIndex, tableName, query, "yyyy/MM/dd",
                    "select Format(Date, 'yyyy/MM/dd') as [aDate],  ROUND(AVG([Temperature]),2) as [Temper]  from Temper0H where Format(Date, 'yyyy/MM') like '" + DTime.ToString("yyyy/MM") + "' group by Format(Date, 'yyyy/MM/dd')",
                    "select Format(Date, 'yyyy/MM/dd') as [aDate],  ROUND(SUM([Illumination]),2) as [Ill]  from Ill0H where Format(Date, 'yyyy/MM') like '" + DTime.ToString("yyyy/MM") + "' group by Format(Date, 'yyyy/MM/dd')",
                    readCSV, filePath, SearchPrePath() + @"\CSVData\Congf\TCSVMM" + (MachIndex + 1).ToString() + ".tm");
            }
            catch {
            }
        }

        /// <summary>
        /// 輸出單機每年資料CSV
        /// </summary>
        private void ExportCSVYear(int MachIndex, DateTime DTime) {
            try {
                if (!Directory.Exists(SearchPrePath() + @"\CSVData\All")) {
                    if (!Directory.Exists(SearchPrePath() + @"\CSVData\")) {
                        Directory.CreateDirectory(SearchPrePath() + @"\CSVData\");
                    }
                    Directory.CreateDirectory(SearchPrePath() + @"\CSVData\All");
                }
                string dirPath = MakeMachineCSVDir(MachIndex, "Year");
                DateTime TimeNow = DateTime.Now;
                // One year file named yyyy, using the same query shape grouped by month.
                string filePath = SearchPrePath() + dirPath + @"\" + TimeNow.ToString("yyyy") + ".csv";
                string[] readCSV = ReadCSVLines(filePath, SearchPrePath() + @"\CSVData\Congf\TCSVYM" + (MachIndex + 1).ToString() + ".tm");
                string query = "select Format(Date, 'yyyy/MM') as [adate],ROUND(AVG([OutputPower]),2) as [Output Power], ROUND(AVG([ACVolPhaseA]),2) as [AC Vol A], ROUND(AVG([ACVolPhaseB]),2) as [AC Vol B]";
                query += ", ROUND(AVG([ACVolPhaseC]),2) as [AC Vol C] ,ROUND(AVG([ACFrequency]),2) as [AC Frequency] , ROUND(AVG([ACOutputCurrentA]),2) as [AC Output Current A], ROUND(AVG([ACOutputCurrentB]),2) as [AC Output Current B] ";
                query += ", ROUND(AVG([ACOutputCurrentC]),2) as [AC Output Current C] , ROUND(AVG([DC1InputVol]),2) as [DC1 Input Vol] , ROUND(AVG([DC2InputVol]),2) as [DC2 Input Vol] , ROUND(AVG([DC1InputCurrent]),2) as [DC1 Input Current] ";
                query += ", ROUND(AVG([DC2InputCurrent]),2) as [DC2 Input Current] , ROUND(AVG([InternalTemper]),2) as [Internal Temper] ";
                query += ", ROUND(AVG([HeatSinkTemper]),2) as [Heat Sink Temper] , ROUND(AVG([InputPowerA]),2) as [Input Power A] , ROUND(AVG([InputPowerB]),2) as [Input Power B] , ROUND(MAX([TotalOutputPower]),2) as [Total Output Power] ";
                string tableName = "Machine" + MachIndex.ToString();
                query += "From " + tableName + "H where format(date, 'yyyy') like '" + DTime.ToString("yyyy") + "'  group by Format(Date, 'yyyy/MM')";
                ExportCSVMachinePeriod(MachIndex, tableName, query, "yyyy/MM",
                    "select Format(Date, 'yyyy/MM') as [aDate],  ROUND(AVG([Temperature]),2) as [Temper]  from Temper0H where Format(Date, 'yyyy') like '" + DTime.ToString("yyyy") + "' group by Format(Date, 'yyyy/MM')",
                    "select Format(Date, 'yyyy/MM') as [aDate],  ROUND(SUM([Illumination]),2) as [Ill]  from Ill0H where Format(Date, 'yyyy') like '" + DTime.ToString("yyyy") + "' group by Format(Date, 'yyyy/MM')",
                    readCSV, filePath, SearchPrePath() + @"\CSVData\Congf\TCSVYM" + (MachIndex + 1).ToString() + ".tm");
            }
            catch {
            }
        }

        /// <summary>
        /// 單機每月/每年CSV之共用部份
        /// </summary>
        private void ExportCSVMachinePeriod(int MachIndex, string tableName, string query, string dateFormat,
            string temperQuery, string illQuery, string[] readCSV, string filePath, string tempFile) {
            // There is no local catch; the callers catch any failure, so a bad query or a missing
            // database drops the whole export.
            OleDbConnection conn = null;
            OleDbDataAdapter adapter = null;
            DataSet ds = null;
            conn = new OleDbConnection(MakeConnectionString(tableName));
            conn.Open();
            adapter = new OleDbDataAdapter(query, conn);
            ds = new DataSet();
            try { adapter.Fill(ds, tableName); } finally { conn.Close(); }
            int rowCount = ds.Tables[0].Rows.Count;
            int colCount = ds.Tables[0].Columns.Count;
            string[,] cells = new string[0, 0];
            if (rowCount > 0) {
                // The query returns the date plus 17 values, so 13 more columns give the 31 cells
                // the layout uses. The date is re-formatted with dateFormat so it can be matched
                // against the sensor queries.
                cells = new string[rowCount, colCount + 13];
                for (int u = 0; u < rowCount; u++) {
                    // Cell 1 stays empty because period rows have no time, and cells 3 to 19 take
                    // the query's value columns in order.
                    cells[u, 0] = Convert.ToDateTime(ds.Tables[0].Rows[u][0].ToString()).ToString(dateFormat);
                    cells[u, 1] = "";
                    cells[u, 2] = MachineNameArray[MachIndex];
                    for (int v = 1; v < colCount; v++) {
                        cells[u, v + 2] = ds.Tables[0].Rows[u][v].ToString();
                    }
                }
            }
            //-----溫度-----
            conn = null;
            adapter = null;
            ds = null;
            try {
                conn = new OleDbConnection(MakeConnectionString("Temper0"));
                conn.Open();
                adapter = new OleDbDataAdapter(temperQuery, conn);
                ds = new DataSet();
                adapter.Fill(ds, "Temper0");
                int temCount = ds.Tables[0].Rows.Count;
                if (temCount == 0) {
                    for (int u = 0; u < cells.GetLength(0); u++) cells[u, 20] = "0";
                } else {
                    for (int u = 0; u < cells.GetLength(0); u++) {
                        cells[u, 20] = "0";
                        for (int v = 0; v < temCount; v++) {
                            // Sensor rows are matched to cell 0 by equal date text.
                            if (cells[u, 0] == ds.Tables[0].Rows[v][0].ToString()) {
                                cells[u, 20] = ds.Tables[0].Rows[v][1].ToString();
                                break;
                            }
                        }
                    }
                }
            }
            catch {
                for (int u = 0; u < cells.GetLength(0); u++) cells[u, 20] = "0";
            }
            conn.Close();
            //-----日照-----
            conn = null;
            adapter = null;
            ds = null;
            try {
                conn = new OleDbConnection(MakeConnectionString("Ill0"));
                conn.Open();
                adapter = new OleDbDataAdapter(illQuery, conn);
                ds = new DataSet();
                adapter.Fill(ds, "Ill0");
                int illCount = ds.Tables[0].Rows.Count;
                if (illCount == 0) {
                    for (int u = 0; u < cells.GetLength(0); u++) {
                        cells[u, 21] = "0";
                        cells[u, 22] = "0";
                    }
                } else {
                    for (int u = 0; u < cells.GetLength(0); u++) {
                        cells[u, 21] = "0";
                        for (int v = 0; v < illCount; v++) {
                            if (cells[u, 0] == ds.Tables[0].Rows[v][0].ToString()) {
                                cells[u, 21] = ds.Tables[0].Rows[v][1].ToString();
                                break;
                            }
                        }
                    }
                    // Cumulative illumination runs across the periods: daily sums of 2000 and 3000
                    // give 2 and then 5.
                    for (int u = 0; u < cells.GetLength(0); u++) {
                        if (u == 0) {
                            cells[u, 22] = (Convert.ToDouble(cells[u, 21]) / 1000d).ToString("0.###");
                        } else {
                            cells[u, 22] = (Convert.ToDouble(cells[u - 1, 22]) + Convert.ToDouble(cells[u, 21]) / 1000d).ToString("0.###");
                        }
                    }
                }
            }
            catch {
                for (int u = 0; u < cells.GetLength(0); u++) {
                    cells[u, 21] = "0";
                    cells[u, 22] = "0";
                }
            }
            conn.Close();
            if (rowCount > 0) {
                for (int u = 0; u < cells.GetLength(0); u++) {
                    cells[u, 23] = "0";
                    // The baseline is the first period's maximum lifetime total.
                    int firstPower = Convert.ToInt32(cells[0, 19]);
                    ulong totalPower = Convert.ToUInt64(cells[u, 19]);
                    int totalPowerInt = Convert.ToInt32(totalPower);
                    if (firstPower == 0) {
                        cells[u, 24] = "N/A";
                    } else if (MachinekWArray[MachIndex] == 0) {
                        cells[u, 24] = "N/A";
                    } else {
                        // The yield column uses the inverter's current lifetime total, so every
                        // period row shows the rise from the first period to now.
                        double yield = (MachineData[MachIndex].TotalOutPower - firstPower) / (MachinekWArray[MachIndex] / 1000d);
                        cells[u, 24] = yield.ToString();
                    }
                    cells[u, 25] = (totalPower * Convert.ToDouble(SaveCo2)).ToString("0.##");
                    float inputA = Convert.ToSingle(cells[u, 17]);
                    float inputB = Convert.ToSingle(cells[u, 18]);
                    float output = Convert.ToSingle(cells[u, 3]);
                    if (inputA == 0f && inputB == 0f) {
                        cells[u, 26] = "0";
                    } else {
                        cells[u, 26] = (output / (inputA + inputB) * 100f).ToString("0.##");
                    }
                    cells[u, 27] = (totalPower * Convert.ToDouble(SaveForest)).ToString("0.##");
                    cells[u, 28] = (totalPower * Convert.ToDouble(SaveMoney)).ToString("0.##");
                    float firstIll = Convert.ToSingle(cells[0, 22]);
                    // The ratio uses the first period's cumulative illumination and the site kWp.
                    // It is "N/A" when that illumination is 0 or when the period's total equals
                    // the baseline.
                    if (firstIll == 0f) {
                        cells[u, 29] = "N/A";
                    } else if (firstPower - totalPowerInt == 0) {
                        cells[u, 29] = "N/A";
                    } else {
                        cells[u, 29] = ((totalPowerInt - firstPower) / kWp / (firstIll / 1000d)).ToString();
                    }
                    string efficiency = "";
                    if (IllData == null || IllCount == 0) {
                        efficiency = "N/A";
                    } else if (IllData[0].Illumination == 0f) {
                        efficiency = "N/A";
                    } else {
                        efficiency = (Convert.ToDouble(MachineData[MachIndex].OutputPower) * 1000d / (MachinekWArray[MachIndex] * Convert.ToDouble(IllData[0].Illumination))).ToString();
                    }
                    cells[u, 30] = efficiency;
                }
                string[] outLines = new string[rowCount + 1];
                for (int line = 0; line < outLines.Length; line++) {
                    if (line == 0) {
                        outLines[line] = readCSV[line];
                    } else {
                        string text = "";
                        for (int u = 0; u < 31; u++) {
                            if (u != 23) {
                                text = text + "\"" + cells[line - 1, u] + "\",";
                            }
                        }
                        outLines[line] = text;
                    }
                }
                try {
                    File.WriteAllLines(filePath, outLines, Encoding.Default);
                }
                catch {
                }
                File.WriteAllLines(tempFile, outLines, Encoding.Default);
            }
        }

        /// <summary>
        /// 輸出全部機器每月資料CSV (由每小時CSV彙整)
        /// </summary>
        private void ExportCSVAllMonth(int MachIndex, DateTime DTime) {
            try {
                // The site month file is rebuilt from every site hourly file of the current month,
                // one row per file.
                string dirPath = MakeAllCSVDir("Month");
                DateTime TimeNow = DateTime.Now;
                string filePath = SearchPrePath() + dirPath + @"\" + TimeNow.ToString("yyyyMM") + ".csv";
                string[] readCSV = ReadCSVLines(filePath, SearchPrePath() + @"\CSVData\Congf\TCSVMA.tm");
                if (Directory.Exists(SearchPrePath() + @"\CSVData\All\DailyHour")) {
                    string[] files = Directory.GetFiles(SearchPrePath() + @"\CSVData\All\DailyHour");
                    string[] fileNames = new string[files.Length];
                    string[,] days = new string[31, 31];
                    int dayCount = 0;
                    for (int q = 0; q < files.Length; q++) {
                        fileNames[q] = Path.GetFileName(files[q]);
                        // File names must start with yyyyMMdd; a name that does not parse as a
                        // date abandons the export through the outer catch.
                        DateTime fileDate = Convert.ToDateTime(fileNames[q].Substring(0, 4) + "/" + fileNames[q].Substring(4, 2) + "/" + fileNames[q].Substring(6, 2));
                        if (fileDate.Year == TimeNow.Year && fileDate.Month == TimeNow.Month) {
                            string[] lines = File.ReadAllLines(SearchPrePath() + @"\CSVData\All\DailyHour\" + fileNames[q], Encoding.Default);
                            // The date argument is null in both branches, so each row takes its
                            // date from the file's first data row.
                            FillPeriodRow(days, dayCount, lines, days[0, 0] == null ? null : null, false);
                            dayCount++;
                        }
                    }
                    // One output line per day file found, after the header from the template or
                    // the working copy.
                    string[] outLines = new string[dayCount + 1];
                    for (int line = 0; line < outLines.Length; line++) {
                        if (line == 0) {
                            outLines[line] = readCSV[line];
                        } else {
                            string text = "";
                            for (int c = 0; c < 31; c++) {
                                if (c != 23) {
                                    text = text + "\"" + days[line - 1, c] + "\",";
                                }
                            }
                            outLines[line] = text;
                        }
                    }
                    try {
                        File.WriteAllLines(filePath, outLines, Encoding.Default);
                    }
                    catch {
                    }
                    File.WriteAllLines(SearchPrePath() + @"\CSVData\Congf\TCSVMA.tm", outLines, Encoding.Default);
                } else {
                }
            }
            catch {
            }
        }

        /// <summary>
        /// 輸出全部機器每年資料CSV (由每月CSV彙整)
        /// </summary>
        private void ExportCSVAllYear(int MachIndex, DateTime DTime) {
            try {
                // The site year file is rebuilt from the site month files of the current year, one
                // row per month.
                string dirPath = MakeAllCSVDir("Year");
                DateTime TimeNow = DateTime.Now;
                string filePath = SearchPrePath() + dirPath + @"\" + TimeNow.ToString("yyyy") + ".csv";
                string[] readCSV = ReadCSVLines(filePath, SearchPrePath() + @"\CSVData\Congf\TCSVYA.tm");
                if (Directory.Exists(SearchPrePath() + @"\CSVData\All\Month")) {
                    string[] files = Directory.GetFiles(SearchPrePath() + @"\CSVData\All\Month");
                    int monthCount = 0;
                    string[] fileNames = new string[files.Length];
                    string[,] months = new string[files.Length, 31];
                    for (int q = 0; q < files.Length; q++) {
                        fileNames[q] = Path.GetFileName(files[q]);
                        // Month file names must start with yyyyMM, and the row's date is written
                        // as yyyy/MM.
                        DateTime fileDate = Convert.ToDateTime(fileNames[q].Substring(0, 4) + "/" + fileNames[q].Substring(4, 2));
                        if (fileDate.Year == TimeNow.Year) {
                            string[] lines = File.ReadAllLines(SearchPrePath() + @"\CSVData\All\Month\" + fileNames[q], Encoding.Default);
                            FillPeriodRow(months, monthCount, lines, fileDate.ToString("yyyy/MM"), true);
                            monthCount++;
                        }
                    }
                    string[] outLines = new string[months.GetLength(0) + 1];
                    for (int line = 0; line < outLines.Length; line++) {
                        if (line == 0) {
                            outLines[line] = readCSV[line];
                        } else {
                            string text = "";
                            for (int c = 0; c < 31; c++) {
                                if (c != 23) {
                                    text = text + "\"" + months[line - 1, c] + "\",";
                                }
                            }
                            outLines[line] = text;
                        }
                    }
                    try {
                        File.WriteAllLines(filePath, outLines, Encoding.Default);
                    }
                    catch {
                    }
                    File.WriteAllLines(SearchPrePath() + @"\CSVData\Congf\TCSVYA.tm", outLines, Encoding.Default);
                } else {
                }
            }
            catch {
            }
        }

        /// <summary>
        /// 將一份CSV彙整為一列 (全部機器每月/每年)
        /// </summary>
        private void FillPeriodRow(string[,] result, int p, string[] lines, string dateText, bool yearly) {
            // Summarises one period file into row p of result. Fields 3-18 and 20 are averaged
            // over the data rows, field 21 is summed, field 19 takes the last row's lifetime
            // total, and field 22 adds this period's illumination / 1000 to the previous row's
            // value. Source lines need at least 30 fields.
            string[,] cells = new string[lines.Length - 1, 31];
            float[] sums = new float[22];
            for (int an = 1; an < lines.Length; an++) {
                string[] cols = lines[an].Replace("\",\"", "&").Replace("\"", "").Split('&');
                for (int c = 0; c < 30; c++) {
                    cells[an - 1, c] = cols[c];
                }
                for (int c = 3; c <= 18; c++) sums[c] += Convert.ToSingle(cells[an - 1, c]);
                sums[20] += Convert.ToSingle(cells[an - 1, 20]);
                sums[21] += Convert.ToSingle(cells[an - 1, 21]);
            }
            int rows = lines.Length - 1;
            result[p, 0] = yearly ? dateText : cells[0, 0];
            result[p, 1] = "";
            result[p, 2] = cells[0, 2];
            for (int c = 3; c <= 18; c++) result[p, c] = (sums[c] / rows).ToString("0.##");
            uint lastTotal = Convert.ToUInt32(cells[cells.GetLength(0) - 1, 19]);
            result[p, 19] = lastTotal.ToString();
            result[p, 20] = (sums[20] / rows).ToString("0.##");
            result[p, 21] = sums[21].ToString("0.##");
            if (p == 0) {
                result[p, 22] = (sums[21] / 1000d).ToString("0.###");
            } else {
                result[p, 22] = (Convert.ToSingle(result[p - 1, 22]) + sums[21] / 1000d).ToString("0.###");
            }
            result[p, 23] = "0";
            // The yield baseline is the previous result row's lifetime total, so the first row
            // reads "N/A" and later rows show the rise per period: 12000 then 12600 with a kWp of
            // 5 gives 120.
            int prevTotal = 0;
            if (p == 0) prevTotal = 0;
            else prevTotal = Convert.ToInt32(result[p - 1, 19]);
            ulong totalPower = Convert.ToUInt64(result[p, 19]);
            int totalPowerInt = Convert.ToInt32(totalPower);
            if (prevTotal == 0) {
                result[p, 24] = "N/A";
            } else if (kWp == 0f) {
                result[p, 24] = "N/A";
            } else {
                float yield = (totalPowerInt - prevTotal) / kWp;
                result[p, 24] = yield.ToString();
            }
            result[p, 25] = (totalPower * Convert.ToDouble(SaveCo2)).ToString("0.##");
            float output = Convert.ToSingle(result[p, 3]);
            float inputA = Convert.ToSingle(result[p, 17]);
            float inputB = Convert.ToSingle(result[p, 18]);
            if (inputA == 0f && inputB == 0f) {
                result[p, 26] = "0";
            } else {
                result[p, 26] = (output / (inputA + inputB) * 100f).ToString("0.##");
            }
            result[p, 27] = (totalPower * Convert.ToDouble(SaveForest)).ToString("0.##");
            result[p, 28] = (totalPower * Convert.ToDouble(SaveMoney)).ToString("0.##");
            // The ratio divides by the first result row's cumulative illumination.
            float firstIll = Convert.ToSingle(result[0, 22]);
            if (firstIll == 0f) {
                result[p, 29] = "N/A";
            } else if (prevTotal - totalPowerInt == 0) {
                result[p, 29] = "N/A";
            } else {
                result[p, 29] = ((totalPowerInt - prevTotal) / kWp / (firstIll / 1000d)).ToString();
            }
            string efficiency = "";
            // The yearly summary skips the IllCount check, so only a null IllData gives "N/A".
            if (IllData == null || (!yearly && IllCount == 0)) {
                efficiency = "N/A";
            } else if (IllData[0].Illumination == 0f) {
                efficiency = "N/A";
            } else {
                // Efficiency uses the sum of the period's output column, not its average, together
                // with the live illumination reading.
                efficiency = (Convert.ToDouble(sums[3]) * 1000d / (kWp * Convert.ToDouble(IllData[0].Illumination))).ToString();
            }
            result[p, 30] = efficiency;
        }

        /// <summary>
        /// 每天減少資料庫之方式(因為DB不能直接刪到超過1.9G，所以心進來做控管)
        /// </summary>
        private void ReduceDB() {
            // Walks the database folder and hands every .mdb file over 1536 MB to the data object
            // that owns it for shrinking.
            string DBPath = SearchPrePath() + @"\DataBase\";

            if (Directory.Exists(DBPath)) {
                DirectoryInfo myFileDirInfo = new DirectoryInfo(DBPath);
                FileInfo[] myFile = myFileDirInfo.GetFiles();
                for (int i = 0; i < myFile.Length; ++i) {
                    string[] DotArrayFileName = myFile[i].Name.Split('.');
                    // Only names whose second dot-separated part is "mdb" are considered.
                    if (DotArrayFileName[1] == "mdb") {
                        try {
                            // The size is whole megabytes after two integer divisions, so a file
                            // must reach 1537 MB to exceed the limit.
                            long MBFileSize = (myFile[i].Length / 1024) / 1024;
                            if (MBFileSize > 1536) {
                                if (DotArrayFileName[0].Contains("Machine")) {
                                    int arrayNum;
                                    try {
                                        // The one character after "Machine" is parsed as the
                                        // inverter index, so Machine3 maps to MachineData[3] when
                                        // that slot exists; failures are only logged.
                                        arrayNum = Convert.ToInt16(DotArrayFileName[0].Substring(7, 1));
                                        if (MachineData != null) {
                                            if (arrayNum <= MachineData.Length - 1)
                                                (MachineData[arrayNum] as InverterDataType).ReduseDBData(myFile[i].FullName);
                                        }
                                    }
                                    catch {
                                        if (!ISService) Console.Write("Inverter DB Reduce Error!");
                                    }
                                } else if (DotArrayFileName[0].Contains("TotalPower")) {
                                    if (TotalPowerData != null) {
                                        try {
                                            TotalPowerData.ReduseDBData(myFile[i].FullName);
                                        }
                                        catch {
                                        }
                                    }
                                } else if (DotArrayFileName[0].Contains("Ill")) {
                                    int arrayNum;
                                    try {
                                        // For names containing "Ill", the character after that
                                        // 3-letter prefix is the index; for "Temper", it is the
                                        // character after the 6 letters.
                                        arrayNum = Convert.ToInt16(DotArrayFileName[0].Substring(3, 1));
                                        IllData[arrayNum].ReduseDBData(myFile[i].FullName);
                                    }
                                    catch {
                                        if (!ISService) Console.Write("Ill DB Reduce Error!");
                                    }
                                } else if (DotArrayFileName[0].Contains("Temper")) {
                                    int arrayNum;
                                    try {
                                        arrayNum = Convert.ToInt16(DotArrayFileName[0].Substring(6, 1));
                                        if (TemperData != null) {
                                            TemperData[arrayNum].ReduseDBData(myFile[i].FullName);
                                        } else {
                                        }
                                    }
                                    catch {
                                        if (!ISService) Console.Write("Temper DB Reduce Error!");
                                    }
                                } else {
                                    // Any other large .mdb file is left alone and only logged.
                                    if (!ISService) Console.Write("ReduceDB() Error!");
                                }
                            }
                        }
                        catch {
                        }
                    }
                }
            } else {

            }
        }
     
        /// <summary>
        /// 組合ByteArray
        /// </summary>
        /// <param name="slaveNum"></param>
        /// <param name="Device"></param>
        /// <returns></returns>
        private byte[] MakeSendByte(int slaveNum, int Device) {
            // Builds an eight-byte request: byte 0 is the slave ID; bytes 1 to 5 are fixed per
            // device kind and, for inverters, per InverterStage; bytes 6 and 7 are left at 0. The
            // whole buffer is then passed to AddCRC, and its result is what gets sent.
            byte[] SendBuffer = null;
            // A fresh JBus is created only to call AddCRC.
            JBus myJbus = new JBus();
            if (Device == 0) {
                switch (InverterStage) {
                    case (int)InverterState.AlarmError:
                        SendBuffer = new byte[8];
                        // Convert.ToByte throws for slave IDs above 255.
                        SendBuffer[0] = Convert.ToByte(slaveNum);
                        SendBuffer[1] = Convert.ToByte(3);
                        SendBuffer[2] = Convert.ToByte(192);
                        SendBuffer[3] = Convert.ToByte(0);
                        SendBuffer[4] = Convert.ToByte(0);
                        SendBuffer[5] = Convert.ToByte(20);                                              
                        break;                    
                    case (int)InverterState.Measurements:
                        SendBuffer = new byte[8];
                        SendBuffer[0] = Convert.ToByte(slaveNum);
                        SendBuffer[1] = Convert.ToByte(3);
                        SendBuffer[2] = Convert.ToByte(192);
                        SendBuffer[3] = Convert.ToByte(32);
                        SendBuffer[4] = Convert.ToByte(0);
                        SendBuffer[5] = Convert.ToByte(20);
                        break;
                    case (int)InverterState.Measurements + 1:
                        SendBuffer = new byte[8];
                        SendBuffer[0] = Convert.ToByte(slaveNum);
                        SendBuffer[1] = Convert.ToByte(3);
                        SendBuffer[2] = Convert.ToByte(192);
                        SendBuffer[3] = Convert.ToByte(52);
                        SendBuffer[4] = Convert.ToByte(0);
                        SendBuffer[5] = Convert.ToByte(14);
                        break;
                }
            } else if (Device == 1) {
                SendBuffer = new byte[8];
                SendBuffer[0] = Convert.ToByte(slaveNum);
                SendBuffer[1] = Convert.ToByte(3);
                SendBuffer[2] = Convert.ToByte(0);
                SendBuffer[3] = Convert.ToByte(25);
                SendBuffer[4] = Convert.ToByte(0);
                SendBuffer[5] = Convert.ToByte(1);                                                               
            } else if (Device == 2) {
                SendBuffer = new byte[8];
                SendBuffer[0] = Convert.ToByte(slaveNum);
                SendBuffer[1] = Convert.ToByte(3);
                SendBuffer[2] = Convert.ToByte(0);
                SendBuffer[3] = Convert.ToByte(38);
                SendBuffer[4] = Convert.ToByte(0);
                SendBuffer[5] = Convert.ToByte(2);
            }
            else {
                if(!ISService)
                    Console.WriteLine("Error - MakeSendByte");
            }
            SendBuffer = myJbus.AddCRC(SendBuffer);
            return SendBuffer;
        }
        private byte[] MakeInitSendByte(string DeviceName) {
            byte[] InitSendBuffer;
            // RJ45 links get a six-byte init frame and every other link an eleven-byte one;
            // neither frame goes through AddCRC.
            if (DeviceName == "RJ45") {

                InitSendBuffer = new byte[6];
                InitSendBuffer[0] = Convert.ToByte(0);
                InitSendBuffer[1] = Convert.ToByte(6);
                InitSendBuffer[2] = Convert.ToByte(23);
                InitSendBuffer[3] = Convert.ToByte(0);
                InitSendBuffer[4] = Convert.ToByte(0);
                InitSendBuffer[5] = Convert.ToByte(3);
            } else {
                InitSendBuffer = new byte[11];
                InitSendBuffer[0] = Convert.ToByte(0);//固定
                InitSendBuffer[1] = Convert.ToByte(1);//固定
                InitSendBuffer[2] = Convert.ToByte(8);//固定
                InitSendBuffer[3] = Convert.ToByte(0);//固定                
                InitSendBuffer[4] = Convert.ToByte(6);//固定
                InitSendBuffer[5] = Convert.ToByte(25);//port口
                InitSendBuffer[6] = Convert.ToByte(100);//傳送port口
                InitSendBuffer[7] = Convert.ToByte(0);//固定
                InitSendBuffer[8] = Convert.ToByte(3);//傳送port口
                InitSendBuffer[9] = Convert.ToByte(142);//兩組碼預設
                InitSendBuffer[10] = Convert.ToByte(153);//兩組碼預設
            }
            return InitSendBuffer;
        }

        /// <summary>
        /// 故障或警報發生時，寄送警報至電子郵件或手機
        /// </summary>
        /// <param name="TempAlarm"></param>
        /// <param name="TempError"></param>
        /// <param name="Index"></param>
        private void AEJudge(string[] TempAlarm, string[] TempError, int Index) {
            // Index is MachineIndex - 1 in the only caller, so CaseName is the inverter's own
            // name.
            string CaseName = "";
            CaseName = MachineNameArray[MachineIndex - 1];
            //-----------
          
            //-----------判別---------------
            if (baseAlarm[Index, 0] == null) {
                // With no baseline, every bit that is "T" counts as newly happened ("H"): it is
                // recorded and notified, and the baseline is filled.
                for (int i = 0; i < 64; i++) {
                    baseAlarm[Index, i] = TempAlarm[i];
                    if (baseAlarm[Index, i] == "T") {
                        MachineData[0].AddEventToBank("Alarm", CaseName, i, "H");
                        SendAlarmSMSMail(CaseName, i, "H");
                    }
                }
            } else {
                // Otherwise only changes count: "T" to "F" is a recovery ("R"), "F" to "T" a new
                // occurrence ("H"), and unchanged bits do nothing. Events for every inverter are
                // recorded through MachineData[0], with the inverter's name in the record.
                for (int i = 0; i < 64; i++) {
                    if (baseAlarm[Index, i] == "T" &&
                        TempAlarm[i] == "F") {
                        MachineData[0].AddEventToBank("Alarm", CaseName, i, "R");
                        SendAlarmSMSMail(CaseName, i, "R");
                    } else if (baseAlarm[Index, i] == "F" &&
                         TempAlarm[i] == "T") {
                        MachineData[0].AddEventToBank("Alarm", CaseName, i, "H");
                        SendAlarmSMSMail(CaseName, i, "H");
                    } else {
                    }
                    baseAlarm[Index, i] = TempAlarm[i];
                }
            }

            //------------------
            if (baseError[Index, 0] == null) {
                // Error flags follow the same baseline and transition rules, using their own
                // array.
                for (int i = 0; i < 64; i++) {
                    baseError[Index, i] = TempError[i];
                    if (baseError[Index, i] == "T") {
                        MachineData[0].AddEventToBank("Error", CaseName, i, "H");
                        SendErrorSMSMail(CaseName, i, "H");
                    }
                }
            } else {
                for (int i = 0; i < 64; i++) {
                    if (baseError[Index, i] == "T" &&
                        TempError[i] == "F") {
                        MachineData[0].AddEventToBank("Error", CaseName, i, "R");
                        SendErrorSMSMail(CaseName, i, "R");
                    } else if (baseError[Index, i] == "F" &&
                         TempError[i] == "T") {
                        MachineData[0].AddEventToBank("Error", CaseName, i, "H");
                        SendErrorSMSMail(CaseName, i, "H");
                    } else {
                    }
                    baseError[Index, i] = TempError[i];
                }
            }
            //----------------------------
        }

        private void SendAlarmSMSMail(string MachName, int AlarmCode, string status) {
            string[] AlarmAryWords = new string[64];
            //-------
            int Index = 0, AESetIndex = 0;
            //------
            bool SendE = true;
            //-------取得告警名稱----------
            AlarmAryWords[0] = "Utility Voltage Over Rang";
            AlarmAryWords[1] = "Utility Voltage Under Rang";
            AlarmAryWords[2] = "Utility Frequency Over Rang";
            AlarmAryWords[3] = "Utility Frequency Under Rang";
            AlarmAryWords[4] = "Boost:1-Input Voltage Over Rang";
            AlarmAryWords[5] = "Boost:1-Input Voltage Under Rang";
            AlarmAryWords[6] = "Boost:2-Input Voltage Over Rang";
            AlarmAryWords[7] = "Boost:2-Input Voltage Under Rang";
            AlarmAryWords[8] = "Anti-islanding general alarm";
            AlarmAryWords[9] = "Input voltage balance general alarm";
            AlarmAryWords[10] = "Ground current fault general alarm";
            AlarmAryWords[11] = "Ground impedance fault general alarm";
            AlarmAryWords[12] = "System contact impedance fault general alarm";
            AlarmAryWords[13] = "Utility Phase Fault";
            AlarmAryWords[14] = "Utility Wave Fault";
            AlarmAryWords[15] = "Standby";
            AlarmAryWords[16] = "Communication Lost";
            AlarmAryWords[17] = "";
            AlarmAryWords[18] = "UPS Back-Up mode (Software)";
            AlarmAryWords[19] = "UPS Bettery Low (Software)";
            AlarmAryWords[20] = "UPS Bettery Bad (Software)";
            AlarmAryWords[21] = "Calculate Fail";
            AlarmAryWords[22] = "Voltage Sensor Fail";
            AlarmAryWords[23] = "PV Inverter  is under initialization";
            for (int i = 24; i < 64; i++) {
                AlarmAryWords[i] = "";
            }
            //----------------------------
            switch (AlarmCode) {
                case 0:
                    Index = 48;
                    AESetIndex = 3;
                    break;
                case 1:
                    Index = 49;
                    AESetIndex = 4;
                    break;
                case 2:
                    Index = 50;
                    AESetIndex = 5;
                    break;
                case 3:
                    Index = 51;
                    AESetIndex = 6;
                    break;
                case 4:
                    Index = 52;
                    AESetIndex = 7;
                    break;
                case 5:
                    Index = 53;
                    AESetIndex = 8;
                    break;
                case 6:
                    Index = 54;
                    AESetIndex = 9;
                    break;
                case 7:
                    Index = 55;
                    AESetIndex = 10;
                    break;
                case 8:
                    Index = 56;
                    AESetIndex = 11;
                    break;
                case 10:
                    Index = 58;
                    AESetIndex = 13;
                    break;
                case 11:
                    Index = 59;
                    AESetIndex = 14;
                    break;
                case 13:
                    Index = 61;
                    AESetIndex = 16;
                    break;
                case 14:
                    Index = 62;
                    AESetIndex = 17;
                    break;
                case 22:
                    Index = 63;
                    AESetIndex = 18;
                    break;
                default:
                    SendE = false;
                    break;
            }
            if (SendE) {
                //--------SMS 設定由AESetting 裡決定-----是跟著Index 走-------
                string[] GetSE = AESettingData[Index].Split(',');
                // A setting line holds an enable flag and a text, separated by commas. "True"
                // turns that channel on, and the text names the event in the message.
                if (GetSE[0] == "True") {
                    string[] GetStext = AESettingData[45].Split(',');
                    string[] GetSAccount = AESettingData[46].Split(',');
                    string GetPhoneNum = AESettingData[47];
                    string SMSSerialNumber;
                    if (status == "H") {
                        // Spaces become underscores so the content stays one argument to the SMS
                        // helper; recoveries get a "_Recovery" suffix.
                        SMSSerialNumber = MachName + "_" + GetSE[1].Replace(" ", "_");
                    } else {
                        SMSSerialNumber = MachName + "_" + GetSE[1].Replace(" ", "_") + "_Recovery";
                    }
                    if (GetStext.Length == 2) {
                        SendSMS(GetStext[0], GetSAccount[0], GetSAccount[1], SMSSerialNumber, GetPhoneNum, GetStext[1]);
                    } else {
                        SendSMS(GetStext[0], GetSAccount[0], GetSAccount[1], SMSSerialNumber, GetPhoneNum, "");
                    }
                }
                //-------是否啟用寄信功能------
                string[] GetE = AESettingData[AESetIndex].Split(',');
                // The mail text is the machine name followed by the setting text, with " Recovery"
                // appended for recoveries.
                if (GetE[0] == "True") {
                    string MailBody = "";
                    if (status == "H") {
                        MailBody = MachName + " " + GetE[1];
                    } else {
                        MailBody = MachName + " " + GetE[1] + " Recovery";
                    }
                    
                    //---------------
                    string[] GetET = AESettingData[0].Split(',');
                    string[] GetET2 = AESettingData[1].Split(',');
                    string[] GetET3 = AESettingData[2].Split(',');
                    //------------------
                    SendMail(GetET, GetET2, GetET3, MailBody);
                }
            }
        }

        private void SendErrorSMSMail(string MachName, int ErrorCode, string status) {
            int Index = 0, AESetIndex = 0;
            bool SendE = true;
            //-------取得告警名稱----------
            string[] ErrorAryWords = new string[64];
            ErrorAryWords[0] = "DC BUS Charge Fault";
            ErrorAryWords[1] = "Machine Fault";
            ErrorAryWords[2] = "Slave MCU failure";
            ErrorAryWords[3] = "Inverter Fault";
            ErrorAryWords[4] = "Battery Weak or Bad";
            ErrorAryWords[5] = "WATCH DOG";
            ErrorAryWords[6] = "EPO Mode (Emergency Power Off Mode)";
            ErrorAryWords[7] = "DC BUS Voltage Over-Rang";
            ErrorAryWords[8] = "DC BUS Voltage Under-Rang";
            ErrorAryWords[9] = "Inverter output current Over-Rang";
            ErrorAryWords[10] = "Inverter temperature Over-Rang";
            ErrorAryWords[11] = "Inverter output power Over-Rang";
            ErrorAryWords[12] = "Charger Fault";
            ErrorAryWords[13] = "Inverter output Short-Circuit";
            ErrorAryWords[14] = "PLL(Phase-Locked Loop) Fault";
            ErrorAryWords[15] = "Slave Data fault";
            ErrorAryWords[16] = "";
            ErrorAryWords[17] = "EEPROM Data Error ,Use Default Value";
            ErrorAryWords[18] = "Heatsink temperature Over-Rang";
            ErrorAryWords[19] = "DCBUS voltage don’t Discharge";
            ErrorAryWords[20] = "";
            ErrorAryWords[21] = "";
            ErrorAryWords[22] = "Inverter Relay Fault";
            ErrorAryWords[23] = "";
            ErrorAryWords[24] = "Inverter Current sense Fault";
            ErrorAryWords[25] = "Booster_1-Input current Over-Rang";
            ErrorAryWords[26] = "Booster_2-Input current Over-Rang";
            ErrorAryWords[27] = "Booster input Short-Circuit";
            ErrorAryWords[28] = "Charger Voltage Over-Rang";
            ErrorAryWords[29] = "Inverter Output Current Balance Over-Rang";
            ErrorAryWords[30] = "The Settings of Driver Board don’t match the EEPROM";
            ErrorAryWords[31] = "";
            ErrorAryWords[32] = "Memory Error";
            ErrorAryWords[33] = "Charger is self-locked";
            ErrorAryWords[34] = "Crystal damage";
            ErrorAryWords[35] = "Charger Voltage Under-Rang ";
            ErrorAryWords[36] = "Bat. Over-heat";
            ErrorAryWords[37] = "Fan out of order";
            ErrorAryWords[38] = "AUTO Function Enable";
            ErrorAryWords[39] = "Failure in “save”";
            ErrorAryWords[40] = "GFDI";
            ErrorAryWords[41] = "Boost A Current Sense Fault";
            ErrorAryWords[42] = "Boost B Current Sense Fault";
            ErrorAryWords[43] = "Output Balance current Sense Fault";
            for (int i = 44; i < 64; i++) {
                ErrorAryWords[i] = "";
            }
            //----------------------------
            switch (ErrorCode) {
                case 0:
                    Index = 65;
                    AESetIndex = 20;
                    break;
                case 3:
                    Index = 66;
                    AESetIndex = 21;
                    break;
                case 5:
                    Index = 88;
                    AESetIndex = 43;
                    break;
                case 6:
                    Index = 67;
                    AESetIndex = 22;
                    break;
                case 7:
                    Index = 68;
                    AESetIndex = 23;
                    break;
                case 8:
                    Index = 69;
                    AESetIndex = 24;
                    break;
                case 9:
                    Index = 70;
                    AESetIndex = 25;
                    break;
                case 10:
                    Index = 71;
                    AESetIndex = 26;
                    break;
                case 11:
                    Index = 72;
                    AESetIndex = 27;
                    break;
                case 12:
                    Index = 73;
                    AESetIndex = 28;
                    break;
                case 14:
                    Index = 74;
                    AESetIndex = 29;
                    break;
                case 17:
                    Index = 75;
                    AESetIndex = 30;
                    break;
                case 18:
                    Index = 76;
                    AESetIndex = 31;
                    break;
                case 19:
                    Index = 77;
                    AESetIndex = 32;
                    break;
                case 22:
                    Index = 78;
                    AESetIndex = 33;
                    break;
                case 24:
                    Index = 79;
                    AESetIndex = 34;
                    break;
                case 25:
                    Index = 80;
                    AESetIndex = 35;
                    break;
                case 26:
                    Index = 81;
                    AESetIndex = 36;
                    break;
                case 27:
                    Index = 82;
                    AESetIndex = 37;
                    break;
                case 29:
                    Index = 83;
                    AESetIndex = 38;
                    break;
                case 30:
                    Index = 84;
                    AESetIndex = 39;
                    break;
                case 40:
                    Index = 85;
                    AESetIndex = 40;
                    break;
                case 41:
                    Index = 86;
                    AESetIndex = 41;
                    break;
                case 42:
                    Index = 87;
                    AESetIndex = 42;
                    break;
                default:
                    SendE = false;
                    break;
            }
            if (SendE) {
                //--------SMS 設定由AESetting 裡決定-----是跟著Index 走-------
                string[] GetSE = AESettingData[Index].Split(',');
                if (GetSE[0] == "True") {
                    string[] GetStext = AESettingData[45].Split(',');
                    string[] GetSAccount = AESettingData[46].Split(',');
                    string GetPhoneNum = AESettingData[47];
                    string SMSSerialNumber;
                    if (status == "H") {
                        SMSSerialNumber = MachName + "_" + GetSE[1].Replace(" ", "_");
                    } else {
                        SMSSerialNumber = MachName + "_" + GetSE[1].Replace(" ", "_") + "_Recovery";
                    }
                    if (GetStext.Length == 2) {
                        SendSMS(GetStext[0], GetSAccount[0], GetSAccount[1], SMSSerialNumber, GetPhoneNum, GetStext[1]);
                    } else {
                        SendSMS(GetStext[0], GetSAccount[0], GetSAccount[1], SMSSerialNumber, GetPhoneNum, "");
                    }
                }
                //-------是否啟用寄信功能------
                string[] GetE = AESettingData[AESetIndex].Split(',');
                
                if (GetE[0] == "True") {
                    string MailBody = "";
                    if (status == "H") {
                        MailBody = MachName + " " + GetE[1];
                    } else {
                        MailBody = MachName + " " + GetE[1] + " Recovery";
                    }
                    //---------------
                    string[] GetET = AESettingData[0].Split(',');
                    string[] GetET2 = AESettingData[1].Split(',');
                    string[] GetET3 = AESettingData[2].Split(',');
                    //------------------
                    SendMail(GetET, GetET2, GetET3, MailBody);
                }
            }
        }

        /// <summary>
        /// 更換機器時
        /// </summary>
        private void changeDevice() {
            try {
                if (!ISService) Console.WriteLine("changeDevice()");
                //-----------
                if (ConnOBJ != null) {
                    // The old link is closed before the next one is created, so only one device
                    // link is open at a time.
                    ConnOBJ.DisConnect();
                }

                // After the last device, the index wraps to 1 and runtime becomes 1, marking the
                // first full sweep; the very first call, with no link yet, also starts at 1. With
                // 5 devices, 5 goes to 1 and 3 goes to 4.
                if (MachineIndex == AllMachCount || ConnOBJ == null) {
                    if (MachineIndex == AllMachCount) runtime = 1;
                    
                    MachineIndex = 1;
                } else if (MachineIndex < AllMachCount) {
                    MachineIndex++;
                }
                // Column 2 of the device line picks the link type, and column 3 gives its port.
                string[] Infor = ConfigData[MachineIndex].Split(',');
                String name = Infor[2];
                String port = Infor[3];
                //---0.8秒--
                MainThreadTimer.Interval = 800;
                if ("RS232" == name || "RS-232/485" == name) {                    
                    // Serial links open at 9600, and RJ45 links take 1000 as their second
                    // argument. Each link's events are wired to DisConnect and Connect so the link
                    // can report its state back.
                    RS232 myRS232 = new RS232(port, 9600);
                    myRS232.DisConnectEventHappen += new DisConnectEvent(DisConnect);
                    myRS232.ConnectEventHappen += new ConnectEvent(Connect);
                    ConnOBJ = myRS232;                    
                } else if (name == "USB") {
                    USBCLASS myUSB = new USBCLASS(0, 1);
                    myUSB.DisConnectEventHappen += new DisConnectEvent(DisConnect);
                    myUSB.ConnectEventHappen += new ConnectEvent(Connect);
                    ConnOBJ = myUSB;                   
                } else if (name == "RJ45") {                    
                    RJ45 myRJ45 = new RJ45(port, 1000);
                    myRJ45.DisConnectEventHappen += new DisConnectEvent(DisConnect);
                    myRJ45.ConnectEventHappen += new ConnectEvent(Connect);
                    ConnOBJ = myRJ45;                    
                } else {
                    if(!ISService)
                        Console.WriteLine("ERROR--changeDevice(bool firstTime)");
                }
                // Every device visit starts with the connect test.
                stage = StageName.TestCon;
            }
            catch {
            }
        }

        /// <summary>
        /// 開啟設定檔之值
        /// </summary>
        /// <returns></returns>
        private string[] readConfig() {
            // Header fields read here: 0 inverter count, 1 temperature count, 2 illumination
            // count, 3 store interval, 4 CO2 factor, 5 money factor, 6 a value passed to the web
            // server, 7 web on/off, 8 retention days, 9 language, 10 forest factor, 11 title, 12
            // mixed mode, 13 kWp. Each following line describes one device, and all lines are
            // returned.
            string myFileName = @"\Config.set";
            PrePath = SearchPrePath();
            using (StreamReader sr = new StreamReader(PrePath + myFileName, System.Text.Encoding.Default)) {                
                string[] str = File.ReadAllLines(PrePath + myFileName, System.Text.Encoding.UTF8);
                string[] ConfigSection = (str[0]).Split(',');
                //----判斷連線數，初始化各機器設備的數值以做連線設定------                
                MachineIndex = 1;                
                // MachineIndex was just reset to 1, so each reload restarts the poll from device
                // 1.
                InverterCount = Convert.ToInt16(ConfigSection[0]); 
                // Read right after InverterCount is set, because the totals array is sized from
                // it.
                TempTotalOutputPower = ReadTempTotalOutputPower();

                TemCount = Convert.ToInt16(ConfigSection[1]);
                IllCount = Convert.ToInt16(ConfigSection[2]);
                AllMachCount = InverterCount + TemCount + IllCount;
                SaveCo2 = ConfigSection[4];
                SaveForest = ConfigSection[10];
                SaveMoney = ConfigSection[5];
                TitleName = ConfigSection[11];
                Mix = ConfigSection[12];
                kWp = Convert.ToSingle(ConfigSection[13]);

                //-----change the language--------
                int LanIndex = Convert.ToInt16(ConfigSection[9]) + 1;
                // Column 0 of the Language table is the row id, so language n is in column n + 1.
                SelectLanguage(LanIndex);
                baseAlarm = new string[InverterCount, 64];
                baseError = new string[InverterCount, 64];
                // The store timer is stopped while ConnectStatus is replaced and restarted once
                // the new array exists.
                DBStoreTimer.Enabled = false;
                IsConnect = new bool[AllMachCount];
                SendDisconnected = new bool[AllMachCount];
                        
                // The interval text is a number, a space and a unit.
                string[] ss = ConfigSection[3].Split(' ');
                if (ss[1] == "sec.") {                    
                    StoreDBInterval = Convert.ToInt16(ss[0]);
                }
                else {
                    StoreDBInterval = Convert.ToInt16(Convert.ToSingle(ss[0]) * 60);
                }
                //----------
                ConnectStatus = new bool[AllMachCount];
                DBStoreTimer.Enabled = true;
                //---------
                MachineNameArray = new string[AllMachCount];
                MachinekWArray = new int[AllMachCount];
                InverterSet = new int[InverterCount, 2];
                for (int i = 0; i < AllMachCount; ++i) {
                    string[] ConfigMachine = (str[i + 1]).Split(',');                   
                    string name1 = ConfigMachine[0];                    
                    MachineNameArray[i] = name1;
                    MachinekWArray[i] = IndexTransKW(ConfigMachine[1]);
                    if (i < InverterCount) {                        
                        InverterSet[i, 0] = Convert.ToInt16(ConfigMachine[1]);
                        InverterSet[i, 1] = Convert.ToInt16(ConfigMachine[5]);
                    }
                }	             
                //-----------
                DaysRetention = ConfigSection[8];
                //-----foe Web Service------
                if (ConfigSection[7] == "True") {
                    // The web server is created and started only on its first enable; later
                    // reloads just switch it on or off, so a disabled server keeps its object.
                    if (WebServ == null) {
                        WebServ = new WebService.WebServer();
                        WebServ.StartService();
                    }

                    WebServ.WebService(true);
                }
                else {
                    if (WebServ != null) {
                        WebServ.WebService(false);
                    }
                }

                // The web server receives the counts, names, two factors, field 6 and the interval
                // on every reload.
                if (WebServ != null) {
                    WebServ.SetData(InverterCount, TemCount, IllCount, MachineNameArray,
                        Convert.ToDouble(ConfigSection[4]), Convert.ToDouble(ConfigSection[5]),
                        ConfigSection[6], StoreDBInterval);
                }
                //-------------------------
                return str;
            }
        }

        /// <summary>
        /// 對應MachksWattBox內容
        /// </summary>
        /// <param name="kWIndex"></param>
        /// <returns></returns>
        private int IndexTransKW(string kWIndex) {
            // Maps the rating index in column 1 to a rating: "0" to "9" give 1800 to 12000, and
            // anything else gives 0.
            int kW = 0;
            switch (kWIndex) {
                case "0":
                    kW = 1800;
                    break;
                case "1":
                    kW = 2000;
                    break;
                case "2":
                    kW = 2200;
                    break;
                case "3":
                    kW = 3300;
                    break;
                case "4":
                    kW = 4200;
                    break;
                case "5":
                    kW = 5000;
                    break;
                case "6":
                    kW = 6000;
                    break;
                case "7":
                    kW = 8000;
                    break;
                case "8":
                    kW = 10000;
                    break;
                case "9":
                    kW = 12000;
                    break;
            }
            return kW;
        }

        /// <summary>
        /// 設定語言
        /// </summary>
        /// <param name="LanIndex"></param>
        private void SelectLanguage(int LanIndex) {
            // Uses PrePath, so it must run after readConfig has set it.
            string ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0 ;Data Source=" +
                PrePath + @"\DataBase\Lan.mdb";
            string SelectCommand;
            int index;
            OleDbConnection connectDataBase = new OleDbConnection(ConnectionString);
            connectDataBase.Open();
            SelectCommand = "select * From [Language]";
            OleDbCommand RSCommands = new OleDbCommand(SelectCommand, connectDataBase);
            OleDbDataReader dr = RSCommands.ExecuteReader();
            // Each row stores the chosen language column under its id; a missing column stores an
            // empty string.
            while (dr.Read()) {
                index = Convert.ToInt32(dr[0]);
                try {
                    words[index] = dr[LanIndex].ToString();
                }
                catch {
                    words[index] = "";
                }
            }
            connectDataBase.Close();
        }

        /// <summary>
        /// 讀取設定檔設定資料
        /// </summary>
        /// <returns></returns>
        private string[] readAESetting() {
            string myFileName = @"\AESetting.set";            
            // Needs PrePath from readConfig; the lines are returned as read, to be indexed by
            // fixed line numbers.
            using (StreamReader sr = new StreamReader(PrePath + myFileName, System.Text.Encoding.Default)) {                
                return File.ReadAllLines(PrePath + myFileName);                
            }
        }

        /// <summary>
        /// 搜尋當前程式路徑
        /// </summary>
        /// <returns></returns>
        private string SearchPrePath() {
            string szPath = "";
            try {
                // The program folder is the directory of the running assembly. On failure an empty
                // string is returned, and callers then build paths from the drive root.
                Assembly currentAssembly = Assembly.GetExecutingAssembly();
                string thePath = currentAssembly.Location;                                      
                szPath = Path.GetDirectoryName(thePath);
            }
            catch {
                if(!ISService)
                    Console.WriteLine("Error - SearchPath()");
            }
            return szPath;
        }

        /// <summary>
        /// DisConnect Event do this ---
        /// </summary>
        public void DisConnect() {
            float[] InverterConnect;
            //-----------更新 Total Power value----------
            if (WebServ != null) {
                // The web server gets 0 for the lost device: output power for an inverter, or the
                // reading for a sensor.
                if (MachineIndex <= InverterCount) {
                    InverterConnect = new float[3];
                    InverterConnect[0] = 0f;
                    WebServ.SetOutputPowerData(InverterConnect, MachineIndex);
                }
                else if (MachineIndex <= InverterCount + TemCount) {
                    WebServ.SetTempData(0, MachineIndex - 1 - InverterCount);
                } else {
                    WebServ.SetIllData(0, MachineIndex - 1 - InverterCount - TemCount);
                }
            }
            //-----------END-----------------------------
            if (IsConnect[MachineIndex - 1]) {
                // The first disconnect after a connect clears the inverter's alarm and error
                // baselines and its data, records status event 101 and sleeps one second. In the
                // else branch, SendDisconnected stops the same outage from being recorded twice
                // when the device never reported a connect.
                IsConnect[MachineIndex - 1] = false;
                SendDisconnected[MachineIndex - 1] = true;
                if (MachineIndex <= InverterCount) {
                    for (int i = 0; i < 64; i++) {
                        // A null baseline makes AEJudge report every active flag again once the
                        // inverter is back.
                        baseAlarm[MachineIndex - 1, i] = null;
                        baseError[MachineIndex - 1, i] = null;
                    }
                    MachineData[MachineIndex - 1].ClearData();
                }
                MachineData[0].AddEventToBank("Status", MachineNameArray[MachineIndex - 1], 101, "H");
                System.Threading.Thread.Sleep(1000);
            } else {
                if (MachineData != null) {
                    if (!SendDisconnected[MachineIndex - 1]) {
                        SendDisconnected[MachineIndex - 1] = true;
                        if (MachineIndex <= InverterCount) {
                            for (int i = 0; i < 64; i++) {
                                baseAlarm[MachineIndex - 1, i] = null;
                                baseError[MachineIndex - 1, i] = null;
                            }
                            MachineData[MachineIndex - 1].ClearData();
                        }
                        MachineData[0].AddEventToBank("Status", MachineNameArray[MachineIndex - 1], 101, "H");
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
            //----計算TOTAL OUTPUT POWER----
            float[] totalInverter = new float[3];
            // Site totals are rebuilt here using IsConnect rather than ConnectStatus; inverters
            // whose links are down add their saved lifetime totals split into high and low 16-bit
            // parts.
            for (int i = 0; i < InverterCount; i++) {
                if (IsConnect[i]) {
                    float[] measur = ReceiveJBUS[i].GetMeasurementsData;
                    totalInverter[0] += measur[0];
                    totalInverter[1] += measur[17];
                    totalInverter[2] += measur[18];
                } else {
                    totalInverter[1] += TempTotalOutputPower[i] / 65536;
                    totalInverter[2] += TempTotalOutputPower[i] % 65536;
                }
            }
            TotalPowerData.ReceiveToData(totalInverter);
            //-------------------------------
            if (ConnectStatus[MachineIndex - 1]) {
                ConnectStatus[MachineIndex - 1] = false;
            }
            // The client is told "index,Machine not connect" for the lost device.
            if (SocketServer.SocketServer.ConnectCorrect) {
                SendUIStr = MachineIndex.ToString() + ",Machine not connect";
                SockServer.ServerSendCommand(SendUIStr);                
            }

            if (!ISService) Console.Write("DisConnect");
            // The poll always moves on to the next device after a disconnect.
            changeDevice();
        }

        /// <summary>
        /// Connect Event to do this ---
        /// </summary>
        public void Connect() {
            // The first connect after an outage records status event 100 and sleeps one second;
            // later calls only refresh ConnectStatus.
            if (!IsConnect[MachineIndex - 1]) {
                IsConnect[MachineIndex - 1] = true;
                SendDisconnected[MachineIndex - 1] = false;
                MachineData[0].AddEventToBank("Status", MachineNameArray[MachineIndex - 1], 100, "H");
                System.Threading.Thread.Sleep(1000);
            }
            if (!ConnectStatus[MachineIndex - 1]) {
                ConnectStatus[MachineIndex - 1] = true;                
            }

            if (!ISService) Console.Write("Connect");
        }

        /// <summary>
        /// 發送警報Mail至使用者
        /// </summary>
        /// <param name="From"></param>
        /// <param name="SMTP"></param>
        /// <param name="To"></param>
        /// <param name="Body"></param>
        private void SendMail(string[] From, string[] SMTP, string[] To, string Body) {
            // Fixed-length label prefixes of 5, 12 and 3 characters are cut from the first fields
            // of the sender, server and recipient lines, leaving the values.
            string UserName = From[0].Substring(5, From[0].Length - 5);
            string UserMail = From[1];
            string UserPassword = From[2];

            string SMTPServer = SMTP[0].Substring(12, SMTP[0].Length - 12);
            string SMTPPort = SMTP[1];
            string AdminMail = To[0].Substring(3, To[0].Length - 3);
            string AdminName = To[1];
            string AdminDomain = To[2];
            // Spaces in names become underscores so each value stays one command-line argument.
            // The body is appended last and may span several arguments.
            AdminDomain = AdminDomain.Replace(" ", "_");
            UserName = UserName.Replace(" ", "_");
            Process myProcess = new Process();

            string MailArguments = UserName + " " + UserMail + " " + UserPassword + " " + SMTPServer + " " +
                SMTPPort + " " + AdminMail + " " + AdminName + " " + AdminDomain + " " + Body;

            myProcess.StartInfo.FileName = Path.Combine(PrePath, "MailTo.exe");
            myProcess.StartInfo.Arguments = MailArguments;
            myProcess.StartInfo.WorkingDirectory = PrePath;
            myProcess.StartInfo.UseShellExecute = false;
            myProcess.StartInfo.RedirectStandardInput = true;
            myProcess.StartInfo.RedirectStandardOutput = true;
            myProcess.StartInfo.RedirectStandardError = true;

            // The mail helper in the program folder is started and not waited on.
            myProcess.Start();
        }

        /// <summary>
        /// 發送警報SMS至使用者
        /// </summary>
        /// <param name="URL"></param>
        /// <param name="ID"></param>
        /// <param name="Password"></param>
        /// <param name="Content"></param>
        /// <param name="PhoneNum"></param>
        /// <param name="APIID"></param>
        private void SendSMS(string URL, string ID, string Password, string Content, string PhoneNum, string APIID) {
            Process SMSProcess = new Process();
            string SMSArguments = "";
            // The content must be one argument, so any spaces become underscores.
            string[] Words = Content.Split(' ');
            if (Words.Length > 1) { Content = Content.Replace(" ", "_"); }
            int Provider;            
            // The URL picks a provider number: two fixed URLs give 0 and 1, and any other URL
            // gives 2. Only provider 2 receives the APIID as an extra argument.
            if (URL == "http://www.every8d.com/") { Provider = 0; } else if (URL == "http://www.VOIPcheap.com") { Provider = 1; } else { Provider = 2; }            
            if (Provider == 2) {
                SMSArguments = Provider.ToString() + " " + ID + " " + Password + " " + Content + " " + PhoneNum + " " + APIID;            
            } else {
                SMSArguments = Provider.ToString() + " " + ID + " " + Password + " " + Content + " " + PhoneNum;            
            }
            SMSProcess.StartInfo.FileName = Path.Combine(PrePath, "SMSTo.exe");
            SMSProcess.StartInfo.Arguments = SMSArguments;
            SMSProcess.StartInfo.WorkingDirectory = PrePath;
            SMSProcess.StartInfo.UseShellExecute = false;
            SMSProcess.StartInfo.RedirectStandardInput = true;
            SMSProcess.StartInfo.RedirectStandardOutput = true;
            SMSProcess.StartInfo.RedirectStandardError = true;
            SMSProcess.StartInfo.CreateNoWindow = true;
            // The SMS helper runs without a window and is not waited on.
            SMSProcess.Start();           
        }
    }
}

/*
 * Reads Config.set from the start folder as UTF-8 lines and fills the public counters, site
 * figures and per-device lists. The first line is a comma-separated header. After it come the
 * inverter lines, then the temperature sensor lines, then the illumination sensor lines, and each
 * loader finds its group by an offset built from the header counts. LoadConnect must run before
 * the three device loaders, because each device looks up its link index in AllConnectSetting.
 * Every LoadSetting call clears the lists first, so it can be repeated on the same instance.
 */
using System;
using System.Collections.Generic;
namespace Privinix {
    /// <summary>
    /// 載入設定檔
    /// </summary>
    public class LoadSettingHelper {
        /// <summary>
        /// One distinct link, keyed by Type plus PortOrIP. Setting is the port text with a suffix
        /// chosen by Type.
        /// </summary>
        public struct ConnectSetting {
            public string Type;
            public string PortOrIP;
            public string Setting;
        }
        /// <summary>
        /// One device line, used for inverters and for both sensor kinds. Only the inverter loader
        /// fills kw.
        /// </summary>
        public struct MachineSetting {
            public int ID;
            public int Model;
            public string Name;
            public int ConnectIndex;
            public ConnectSetting ConnectSetting;
            public int PhaseIndex;
            public int kw; //每部機器最大的輸出功率
        }


        private string Startpath = "";
        public int MachineCount = 0;
        public int ConnectCount = 0;
        public int TemperatureCount = 0;
        public int illuminationCount = 0;
        public List<ConnectSetting> AllConnectSetting = new List<ConnectSetting>();
        public List<MachineSetting> AllMachineSetting = new List<MachineSetting>();
        public List<MachineSetting> AllTemperatureSetting = new List<MachineSetting>();
        public List<MachineSetting> AllIlluminationSetting = new List<MachineSetting>();

        public float SaveCO2 = 0;
        public float SaveForest = 0;
        public float SaveMoney = 0;
        public string MoneyUnit = "NT";
        public string TitleName = ""; //安裝地點名稱
        public bool Mix = false; //是否為混合型
        public float kWp = 0; //太陽光電
        public int LanguageIndex = 0;
        public int DbStoreTime = 0; //資料庫存儲週期
        public int DbLiveDay = 0; //資料庫存儲天數
        public bool WebServerEnable = false; //是否啟用Web網路發布
        

        /// <summary>
        /// InStartpath is the folder holding Config.set; it is joined to the file name with a
        /// backslash.
        /// </summary>
        public LoadSettingHelper(string InStartpath) {
            Startpath = InStartpath;
        }
        /// <summary>
        /// 載入所有檔案
        /// </summary>
        /// <returns>0 成功 -1 檔案缺少或內容不足</returns>
        public int LoadSetting() {

            AllConnectSetting.Clear();
            AllMachineSetting.Clear();
            AllTemperatureSetting.Clear();
            AllIlluminationSetting.Clear();

            string[] AllLine;
            //載入設定值
            if (FileTool.CheckFileExits(Startpath + "\\" + "Config.set"))
                AllLine = FileTool.ReadUTF8Line(Startpath + "\\" + "Config.set");
            else
                return -1; //檔案缺少

            //依序讀取
            if (AllLine.Length > 1) {
                // Header fields are read by fixed position up to index 13, so the header needs at
                // least 14 comma-separated fields.
                string[] AllData = AllLine[0].Split(new char[] { ',' });
                MachineCount = Convert.ToInt32(AllData[0]); //機器個數
                TemperatureCount = Convert.ToInt32(AllData[1]);//溫度計
                illuminationCount = Convert.ToInt32(AllData[2]);//日射計
                SaveCO2 = Convert.ToSingle(AllData[4]); //儲存一度電 能減少多少Co2
                SaveForest = Convert.ToSingle(AllData[10]); //儲存一度電 能減少多少二氧化碳 的 轉換成森林的公式 (每年15公斤)
                SaveMoney = Convert.ToSingle(AllData[5]); //儲存一度電 能賺多少錢
                MoneyUnit = Convert.ToString(AllData[6]); //儲存貨幣單位
                TitleName = AllData[11]; //配置種類說明

                // Field 3 is a number, a space and a unit. "30 sec." gives 30, and any other unit
                // word multiplies the number by 60, so "1.5 x" gives 90. A field with no space
                // throws on the second index.
                string[] AllSaveTime = AllData[3].Split(new char[] { ' ' });
                if (AllSaveTime[1] == "sec.")
                    DbStoreTime = Convert.ToInt32(AllSaveTime[0]);
                else
                    DbStoreTime = Convert.ToInt32(Convert.ToSingle(AllSaveTime[0]) * 60);

                // Any text other than exactly "False" counts as mixed.
                if (AllData[12].Equals("False"))
                    Mix = false;
                else
                    Mix = true;
                kWp = Convert.ToSingle(AllData[13]);
                LanguageIndex = Convert.ToInt16(AllData[9]);
                DbLiveDay = Convert.ToInt32(AllData[8]);
                // Unlike Mix, only an exact "True" enables the web server.
                if (AllData[7].Equals("True"))
                    WebServerEnable = true;
                else
                    WebServerEnable = false;
                

                //讀入可能存在的COM定義
                LoadConnect(AllLine);
                //讀入所有MachineSetting
                LoadMachine(AllLine);
                //讀入所有TemperatureSetting
                LoadTemperature(AllLine);
                LoadIllumination(AllLine);
                return 0;

            }
            return -1; //檔案缺少
        }
        /// <summary>
        /// Builds the distinct link list from the inverter and sensor lines, so FindConnectIndex
        /// finds every device's link.
        /// </summary>
        private void LoadConnect(string[] AllLine) {
            bool IsExist = false;
            ConnectSetting InData;
            // Walks the inverter and sensor lines alike, because sensors sit on links too.
            for (int i = 0; i < MachineCount + TemperatureCount + illuminationCount; i++) {
                IsExist = false;
                // Device lines follow the header: line i+1 for device i.
                string[] AllData = AllLine[i + 1].Split(new char[] { ',' });
                InData = new ConnectSetting();
                InData.Type = AllData[2];
                InData.PortOrIP = AllData[3];

                // An unknown type only prints a console note and leaves Setting null. Its Type and
                // PortOrIP are still stored and deduplicated.
                if (AllData[2].Equals("RS-232/485"))
                    InData.Setting = AllData[3] + ",9600";
                else if (AllData[2].Equals("RJ45"))
                    InData.Setting = AllData[3] + ",1000";
                else
                    Console.Write("Not Find Connect Type In InitConnect!");

                // Entries match on Type and PortOrIP only, so the first line for a link wins.
                // Devices sharing a port share one entry and one index.
                for (int j = 0; j < AllConnectSetting.Count; j++) {
                    if (AllConnectSetting[j].Type.Equals(InData.Type) && AllConnectSetting[j].PortOrIP.Equals(InData.PortOrIP)) {
                        IsExist = true;
                        break;
                    }
                }
                if (!IsExist)
                    AllConnectSetting.Add(InData);
            }
            // Counts distinct links, not devices: three inverters on one port give 1.
            ConnectCount = AllConnectSetting.Count;
        }
        /// <summary>
        /// Reads the first MachineCount lines after the header. Field 1 serves as both the numeric
        /// Model and the key for kw, and fields 4 and 5 become ID and PhaseIndex.
        /// </summary>
        private void LoadMachine(string[] AllLine) {
            MachineSetting InData;
            for (int i = 0; i < MachineCount; i++) {
                string[] AllData = AllLine[i + 1].Split(new char[] { ',' });
                InData = new MachineSetting();
                InData.Name = AllData[0];
                InData.Model = Convert.ToInt32(AllData[1]);

                InData.kw = IndexTransKW(AllData[1]);
                InData.ConnectIndex = FindConnectIndex(AllData[2], AllData[3]);  //找出這個設定對應的連線設定
                // ConnectSetting is a struct, so each device keeps its own copy of the link entry.
                InData.ConnectSetting = AllConnectSetting[InData.ConnectIndex];
                InData.ID = Convert.ToInt32(AllData[4]);
                InData.PhaseIndex = Convert.ToInt32(AllData[5]);
                AllMachineSetting.Add(InData);
            }
        }

        /// <summary>
        /// Maps the model index text to the kw figure. "3" gives 3300, and any text outside "0" to
        /// "9" gives 5000 plus a console note.
        /// </summary>
        private int IndexTransKW(string kWIndex) {
            int re = 0;
            switch (kWIndex) {
                case "0":
                    re = 1800;
                    break;
                case "1":
                    re = 2000;
                    break;
                case "2":
                    re = 2200;
                    break;
                case "3":
                    re = 3300;
                    break;
                case "4":
                    re = 4200;
                    break;
                case "5":
                    re = 5000;
                    break;
                case "6":
                    re = 6000;
                    break;
                case "7":
                    re = 8000;
                    break;
                case "8":
                    re = 10000;
                    break;
                case "9":
                    re = 12000;
                    break;
                default:
                    re = 5000;
                    Console.Write("IndexTransKW Error at" + kWIndex);
                    break;
            }
            return re;
        }


        private void LoadTemperature(string[] AllLine) {
            MachineSetting InData;
            for (int i = 0; i < TemperatureCount; i++) {
                // Temperature lines start right after the inverter lines.
                string[] AllData = AllLine[i + 1 + MachineCount].Split(new char[] { ',' });
                InData = new MachineSetting();
                InData.Name = AllData[0];
                InData.Model = Convert.ToInt32(AllData[1]);

                InData.ConnectIndex = FindConnectIndex(AllData[2], AllData[3]);
                InData.ConnectSetting = AllConnectSetting[InData.ConnectIndex];
                InData.ID = Convert.ToInt32(AllData[4]);
                InData.PhaseIndex = Convert.ToInt32(AllData[5]);
                AllTemperatureSetting.Add(InData);
            }
        }

        private void LoadIllumination(string[] AllLine) {
            MachineSetting InData;
            for (int i = 0; i < illuminationCount; i++) {
                // Illumination lines follow both earlier groups. With 2 inverters and 1
                // thermometer, the first one is AllLine[4].
                string[] AllData = AllLine[i + 1 + MachineCount + TemperatureCount].Split(new char[] { ',' });
                InData = new MachineSetting();
                InData.Name = AllData[0];
                InData.Model = Convert.ToInt32(AllData[1]);

                InData.ConnectIndex = FindConnectIndex(AllData[2], AllData[3]);
                InData.ConnectSetting = AllConnectSetting[InData.ConnectIndex];
                InData.ID = Convert.ToInt32(AllData[4]);
                InData.PhaseIndex = Convert.ToInt32(AllData[5]);
                AllIlluminationSetting.Add(InData);
            }
        }

        /// <summary>
        /// Linear search on the same Type and PortOrIP pair used for deduplication. Returns the
        /// first match, or -1.
        /// </summary>
        private int FindConnectIndex(string InType, string InPort) {
            for (int i = 0; i < AllConnectSetting.Count; i++) {
                if (AllConnectSetting[i].Type.Equals(InType) && AllConnectSetting[i].PortOrIP.Equals(InPort)) {
                    return i;
                }
            }
            return -1; //找不到對應的連線設定
        }
    }
}

using System;

namespace CommunicationProtocal
{
    /// <summary>
    /// JBUS (Modbus RTU) frames of one inverter. Its registers 0xC000-0xC041 are kept as a byte
    /// image, two bytes a word, high byte first: alarm bits in 0xC000-0xC003, error bits in
    /// 0xC010-0xC013 and 34 measurements from 0xC020.
    /// </summary>
    public class JBus
    {
        protected byte[] Memory = new byte[132];

        /// <summary>
        /// Fills the last two bytes of a frame with its CRC-16, low byte first.
        /// </summary>
        public byte[] AddCRC(byte[] Frame)
        {
            ushort Crc = CRC16(Frame, Frame.Length - 2);
            Frame[Frame.Length - 2] = (byte)(Crc & 0xFF);
            Frame[Frame.Length - 1] = (byte)(Crc >> 8);
            return Frame;
        }

        public static ushort CRC16(byte[] Data, int Length)
        {
            ushort Crc = 0xFFFF;
            for (int i = 0; i < Length; i++)
            {
                Crc ^= Data[i];
                for (int j = 0; j < 8; j++)
                    Crc = (Crc & 1) != 0 ? (ushort)((Crc >> 1) ^ 0xA001) : (ushort)(Crc >> 1);
            }
            return Crc;
        }

        /// <summary>
        /// True when a function-3 reply has a good CRC and a byte count that fits the frame.
        /// </summary>
        public static bool CheckFrame(byte[] Reply)
        {
            if (Reply == null || Reply.Length < 5 || Reply[1] != 3 || Reply[2] != Reply.Length - 5)
                return false;
            ushort Crc = CRC16(Reply, Reply.Length - 2);
            return Reply[Reply.Length - 2] == (byte)(Crc & 0xFF) && Reply[Reply.Length - 1] == (byte)(Crc >> 8);
        }

        /// <summary>
        /// Checks a reply and keeps its data at the given byte offset from register 0xC000.
        /// </summary>
        public bool ReceiveCheckData(byte[] Reply, int Offset)
        {
            if (!CheckFrame(Reply) || Offset + Reply[2] > Memory.Length)
                return false;
            Array.Copy(Reply, 3, Memory, Offset, Reply[2]);
            return true;
        }

        protected int Word(int Index)
        {
            return Memory[Index * 2] << 8 | Memory[Index * 2 + 1];
        }

        private string[] Bits(int FirstWord)
        {
            string[] Result = new string[64];
            for (int n = 0; n < 64; n++)
                Result[n] = (Word(FirstWord + n / 16) >> (n % 16) & 1) == 1 ? "T" : "F";
            return Result;
        }

        public string[] GetAlarm
        {
            get { return Bits(0); }
        }

        public string[] GetError
        {
            get { return Bits(16); }
        }

        public float[] GetMeasurementsData
        {
            get
            {
                float[] Result = new float[34];
                for (int i = 0; i < 34; i++)
                    Result[i] = Word(32 + i);
                return Result;
            }
        }

        /// <summary>
        /// Puts a saved lifetime energy into measurements 17 (high word) and 18 (low word).
        /// </summary>
        public void SetTotalOutputPower(int Total)
        {
            int High = 32 + 17, Low = 32 + 18;
            Memory[High * 2] = (byte)(Total >> 24);
            Memory[High * 2 + 1] = (byte)(Total >> 16);
            Memory[Low * 2] = (byte)(Total >> 8);
            Memory[Low * 2 + 1] = (byte)Total;
        }
    }

    /// <summary>
    /// Replies of the sensors: a temperature sensor sends one signed word, a sunlight sensor one
    /// double word, high word first.
    /// </summary>
    public class OtherJBus
    {
        private string Temprature = "0";
        private string Ill = "0";

        public bool WriteOnlyData(byte[] Reply, int Device)
        {
            if (!JBus.CheckFrame(Reply))
                return false;
            if (Device == 1 && Reply[2] == 2)
                Temprature = ((short)(Reply[3] << 8 | Reply[4])).ToString();
            else if (Device == 2 && Reply[2] == 4)
                Ill = ((uint)(Reply[3] << 24 | Reply[4] << 16 | Reply[5] << 8 | Reply[6])).ToString();
            else
                return false;
            return true;
        }

        public string GetTemprature
        {
            get { return Temprature; }
        }

        public string GetIll
        {
            get { return Ill; }
        }
    }
}

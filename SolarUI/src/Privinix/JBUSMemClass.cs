/*
 * Keeps a local image of device registers as a list of word-addressed blocks, each backed by a
 * byte array with two bytes per word. AddMem must create a block first. Every getter and setter
 * then calls FindMem to get the block that holds the address and converts the word address to a
 * byte offset as (address - block start) * 2, and JbusTool does the byte-level work. MakeSendCode
 * builds a read request and SetJbusMem copies a reply's data bytes into the image. SaveMem and
 * LoadMem write each block to, and read it back from, a comma-separated text file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Privinix
{
    /// <summary>
    /// One contiguous run of word registers. EndAdress is exclusive, and Mem holds two bytes per
    /// word.
    /// </summary>
    class MemClass
    {
        public byte[] Mem;
        public int StartAdress = 0;
        public int EndAdress = 0;
    }

    public class JBUSMemClass
    {          

        /// <summary>
        /// Blocks are kept in the order they were added and FindMem scans front to back, so where
        /// ranges overlap the earlier block wins.
        /// </summary>
        List<MemClass> List_Mem = new List<MemClass>();

        public void AddMem(int Adress,int Len)
        {
           MemClass Block = new MemClass();
           Block.StartAdress = Adress;
           // For example, AddMem(0, 0x40) gives StartAdress 0, EndAdress 0x40 (exclusive) and a
           // 128-byte Mem.
           Block.EndAdress = Block.StartAdress + Len;
           Block.Mem = new byte[Len*2];
           List_Mem.Add(Block);
        }
                        
        public void SetMem(int Adress, byte[] InMem)
        {
            MemClass Block = FindMem(Adress);
            // InMem is copied as raw bytes starting at the word's offset, so it may span several
            // words. For example, address 0x19 in a block that starts at 0 writes from byte 50.
            // The caller must keep the whole copy inside the block.
            int OffSet = (Adress - Block.StartAdress) * 2;
            for(int i=0;i<InMem.Length;i++)
            {
                Block.Mem[OffSet + i] = InMem[i];
            }            
        }

        public byte[] GetMem(int Adress, int Len)
        {
            MemClass Block = FindMem(Adress);
            int OffSet = (Adress - Block.StartAdress) * 2;
            // Len counts words, so the result holds Len*2 bytes.
            byte[] Back = new byte[Len * 2];
            for (int i = 0; i < Len*2 ; i++)
            {
                Back[i] = Block.Mem[OffSet+i];
            }
            return Back;
        }

        /// <summary>
        /// Returns the first block whose range contains the address, or null after logging to the
        /// console. Every caller then reads Block.StartAdress without a check.
        /// </summary>
        MemClass FindMem(int Adress)
        {
            for (int i = 0; i < List_Mem.Count; i++)
            {
                if (Adress >= List_Mem[i].StartAdress && Adress < List_Mem[i].EndAdress)
                {
                    return List_Mem[i];
                }
            }
            Console.Write("你寫錯了，我找不到記憶體記憶體位置Adress =" + Convert.ToString(Adress, 16));
            return null;
        }



        /// <summary>
        /// Builds a six-byte request: ID, 3, address high byte, address low byte, 0, then Len as a
        /// single byte, followed by the CRC that AddCrc appends. For example, address 0x0019 gives
        /// 0x00 and 0x19. Convert.ToByte throws OverflowException for an address of 0x10000 or
        /// more.
        /// </summary>
        public byte[] MakeSendCode(byte ID, int Adress, int Len)
        {           
            byte[] Send = new byte[6];
            Send[0] = ID;
            Send[1] = 3;
            Send[2] = Convert.ToByte(Adress / 256);
            Send[3] = Convert.ToByte(Adress % 256);
            Send[4] = 0;
            Send[5] = (byte)Len;
            JbusTool.AddCrc(ref Send);
            return Send;            
        }

        /// <summary>
        /// Expects a reply frame whose byte 2 is the data byte count, with the data starting at
        /// byte 3.
        /// </summary>
        public void SetJbusMem(int Adress, byte[] InMem)
        {
            MemClass Block = FindMem(Adress);
            int OffSet = (Adress - Block.StartAdress) * 2;
            int Len = InMem[2];
            // A one-byte count cannot hold 256, so a 261-byte frame (256 data bytes plus 5 header
            // and CRC bytes) is taken to carry 256 data bytes.
            if (InMem.Length == (256 + 5)) Len = 256;
            
            // If the block has no room from OffSet, or the frame is shorter than its count claims,
            // nothing is copied and no error is reported.
            if (Block.Mem.Length >= (OffSet + Len) && InMem.Length >= (3 + Len))
            {
                for (int i = 0; i < Len; i++)
                {
                    Block.Mem[OffSet + i] = InMem[3 + i];
                }
            }
        }
        public int GetWord(int Adress)
        {
            MemClass Block = FindMem(Adress);
            int OffSet = (Adress - Block.StartAdress) * 2;
            return JbusTool.Jbus_GetWord(Block.Mem, OffSet);
        }
        public void SetWord(int Adress, int Val)
        {
            MemClass Block = FindMem(Adress);
            int OffSet = (Adress - Block.StartAdress) * 2;
            JbusTool.Jbus_SetWord(Block.Mem, OffSet, Val);
        }

        public Int64 GetDoubleWord(int Adress)
        {
            MemClass Block = FindMem(Adress);
            int OffSet = (Adress - Block.StartAdress) * 2;
            return JbusTool.Jbus_GetDoubleWord(Block.Mem, OffSet);
        }

        public void SetDoubleWord(int Adress, Int64 Val)
        {
            MemClass Block = FindMem(Adress);
            int OffSet = (Adress - Block.StartAdress) * 2;
            JbusTool.Jbus_SetDoubleWord(Block.Mem, OffSet, Val);
        }

        public Int64 GetDoubleWordN(int Adress)
        {
            MemClass Block = FindMem(Adress);
            int OffSet = (Adress - Block.StartAdress) * 2;
            return JbusTool.Jbus_GetDoubleWordN(Block.Mem, OffSet);
        }

        public bool[] GetBool(int Adress)
        {
            MemClass Block = FindMem(Adress);
            int OffSet = (Adress - Block.StartAdress) * 2;
            // Sized for the 16 bits of one word, and filled by Jbus_WordToBool.
            bool[] Back = new bool[16];
            JbusTool.Jbus_WordToBool(Block.Mem, OffSet, ref Back);
            return Back;
        }
        public void SetBool(int Adress, int Index, bool Val)
        {
            MemClass Block = FindMem(Adress);
            int OffSet = (Adress - Block.StartAdress) * 2;
            JbusTool.Jbus_SetBool(Block.Mem, OffSet, Index, Val);
        }
        public void SetString(int Adress, string InString, int Len)
        {
            MemClass Block = FindMem(Adress);
            int OffSet = (Adress - Block.StartAdress) * 2;
            JbusTool.Jbus_SetString(Block.Mem, OffSet, InString, Len);
        }
        public bool GetBool(int Adress, int Index)
        {
            MemClass Block = FindMem(Adress);
            int OffSet = (Adress - Block.StartAdress) * 2;
            return JbusTool.Jbus_GetBool(Block.Mem, OffSet, Index);
        }
        public string GetString(int Adress, int Len)
        {
            MemClass Block = FindMem(Adress);
            int OffSet = (Adress - Block.StartAdress) * 2;
            // Len is in words, and the length passed on is twice that in bytes.
            return JbusTool.Jbus_GetString(Block.Mem, OffSet, Len * 2);
        }
        public void SaveMem(string PathName)
        {
            for (int i = 0; i < List_Mem.Count; i++)
            {
                // Each block gets its own file, named PathName plus its start address in
                // upper-case hex; a start of 0xE000 gives PathName + "E000". LoadMem builds the
                // same names, so saving and loading need the same PathName and the same blocks.
                SaveMemToFile(List_Mem[i].Mem, PathName + Convert.ToString(List_Mem[i].StartAdress, 16).ToUpper(), List_Mem[i].StartAdress);
            }
        }
        public void LoadMem(string PathName)
        {
            for (int i = 0; i < List_Mem.Count; i++)
            {
                ReadFileToMem(ref List_Mem[i].Mem, PathName + Convert.ToString(List_Mem[i].StartAdress, 16).ToUpper());
            }
        }
                
        /// <summary>
        /// Writes a header "Adress,0,1,...,F," and then one "\r\n"-separated row per 16 words (32
        /// bytes). Each row starts with its first word address and lists each word as 0x plus four
        /// upper-case hex digits. A 128-byte block at 0 gives rows 0x0, 0x10, 0x20 and 0x30.
        /// </summary>
        public static void SaveMemToFile(byte[] JbusMem, string FileName,int StartAdress)
        {
            string Text = "";
            Text = "Adress,";
            for (int i = 0; i < 16; i++)
                Text += Convert.ToString(i, 16).ToUpper() + ",";
            for (int i = 0; i < JbusMem.Length; i += 2)            
            {
                if (i % 32 == 0)
                {                    
                    Text += "\r\n";
                    Text += "0x" + Convert.ToString(StartAdress + i / 2, 16).ToUpper() + ",";
                }
                Text += "0x" + Convert.ToString(JbusTool.Jbus_GetWord(JbusMem, i), 16).PadLeft(4, '0').ToUpper() + ",";
            }
            FileTool.WriteFile(FileName, Text);
        }
        /// <summary>
        /// Lines are split on '\n', so each keeps its trailing '\r'. A wrong header stops the load
        /// only when the file has more than two lines. Position comes from line and column order,
        /// not from the row label: line i1, column j1 writes the word at byte (i1-1)*32 + (j1-1)*2.
        /// </summary>
        public static void ReadFileToMem(ref byte[] JbusMem, string FileName)
        {
            string Text = FileTool.ReadFile(FileName);
            string[] Str_One_Array = Text.Split('\n');                             
            if (Str_One_Array.Length > 2)
            {
                string[] Str_Array = Str_One_Array[0].Split(',');
                if (Str_Array[0] != "Adress")
                {
                    return;
                }
            }
            for (int i1 = 1; i1 < Str_One_Array.Length; i1++)
            {
                if (Str_One_Array[i1].Length > 5)
                {
                    string[] Str_Array = Str_One_Array[i1].Split(',');                    
                    // Column 0 is the row label, and the last piece is whatever follows the final
                    // comma (the '\r'), so both are skipped.
                    for (int j1 = 1; j1 < Str_Array.Length-1; j1++)
                    {
                        if (Str_Array[j1].Length > 2)
                        {
                            // Cells starting with "0x" are parsed as hex and all others as
                            // decimal. Convert throws FormatException on anything that is neither.
                            if (Str_Array[j1].Substring(0, 2).Equals("0x"))
                                JbusTool.Jbus_SetWord(JbusMem, (i1 - 1) * 32 + (j1 - 1)*2, Convert.ToInt32(Str_Array[j1], 16));
                            else
                                JbusTool.Jbus_SetWord(JbusMem, (i1 - 1) * 32 + (j1 - 1) * 2, Convert.ToInt32(Str_Array[j1], 10));
                        }
                        else
                        {
                            JbusTool.Jbus_SetWord(JbusMem, (i1 - 1) * 32 + (j1 - 1) * 2, Convert.ToInt32(Str_Array[j1], 10));
                        }
                        
                    }
                }                
            }
        }

        


    }
}

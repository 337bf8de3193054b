/*
 * Holds one value in a JBUSMemClass memory image: init sets its address, kind, length, scale ratio
 * and bit index, InJbusData reads and decodes it, and the SetValueAndInJbus overloads write a
 * value back and refresh the decoded fields. Numbers are divided by DataRatio into ValueF, and
 * SetValue formats StrVal with as many decimals as the ratio implies. The int and float writes act
 * only for the WORD, SIGNWORD and DOUBLEWORD kinds and do nothing for Bool or STRING.
 */
using System;
using System.Text;

namespace Privinix
{
    public class OneDataClass
    {
        public int MyAdress = 0;

        public DataKind Kind = DataKind.Bool;

        public int DataLen = 0;

        /// <summary>
        /// The stored number divided by this gives the real value; 1, 10, 100 and 1000 also set the
        /// decimal places of StrVal.
        /// </summary>
        public float DataRatio = 1;

        public int BoolIndex = 0;


        public int MyDataIndex = 0;


        public string MyUnit = "";

        public string MyString = "";
        public bool ValueB = false;

        public float ValueF = 0;

        public long ValueL = 0;

        public string StrVal = "";
        public void init(int InAdress, DataKind InKind, int InDataLen, float InRatio, int InBoolIndex, int InDataindex)
        {

            MyAdress = InAdress;
            Kind = InKind;
            DataLen = InDataLen;
            DataRatio = InRatio;
            BoolIndex = InBoolIndex;
            MyDataIndex = InDataindex;
        }

        public void InJbusData(JBUSMemClass InJMC)
        {

            float MyVal = 0;

            if (Kind == DataKind.Bool)
            {
                ValueB = InJMC.GetBool(MyAdress, BoolIndex);



            }
            else if (Kind == DataKind.WORD)
            {
                MyVal = InJMC.GetWord(MyAdress) / DataRatio;
                SetValue(MyVal);
            }
            else if (Kind == DataKind.SIGNWORD)
            {
                int MyInt = InJMC.GetWord(MyAdress);
                // The unchecked cast keeps the low 16 bits as a signed number, so a word of 65526
                // becomes -10 before scaling.
                short MyShort = unchecked((short)MyInt);
                MyInt = MyShort;

                MyVal = MyInt / DataRatio;
                SetValue(MyVal);
            }
            else if (Kind == DataKind.DOUBLEWORD)
            {

                // ValueF gets the scaled value and ValueL the unscaled double word.
                MyVal = InJMC.GetDoubleWord(MyAdress) / DataRatio;
                ValueL = InJMC.GetDoubleWord(MyAdress);
                SetValue(MyVal);
            }
            else if (Kind == DataKind.STRING)
            {

                StrVal = InJMC.GetString(MyAdress, DataLen);
            }
        }

        private void SetValue(float MyVal)
        {
            ValueF = MyVal;




            // For example, ratio 10 and a stored 253 give ValueF 25.3 and StrVal "25.3"; any other
            // ratio leaves StrVal unchanged.
            if (DataRatio == 1)
            {
                StrVal = string.Format("{0:0}", MyVal);
            }
            else if (DataRatio == 10)
            {
                StrVal = string.Format("{0:0.0}", MyVal);
            }
            else if (DataRatio == 100)
            {
                StrVal = string.Format("{0:0.00}", MyVal);
            }
            else if (DataRatio == 1000)
            {
                StrVal = string.Format("{0:0.000}", MyVal);
            }


        }

        public void SetValueAndInJbus(JBUSMemClass InJMC,bool InVal)
        {
            // Writes the bit, then reads it back into ValueB.
            InJMC.SetBool(MyAdress, BoolIndex, InVal);
            ValueB = InJMC.GetBool(MyAdress, BoolIndex);
        }

        public void SetValueAndInJbus(JBUSMemClass InJMC, int InVal)
        {
            // Scales up before storing; SetValue gets the stored number divided again, as a read
            // would give it.
            int MyVal = (Int32)(InVal*DataRatio);
            // For example, ratio 10 and InVal 25 store 250 and give StrVal "25.0".
            if (Kind == DataKind.WORD)
            {
                InJMC.SetWord(MyAdress, MyVal);

                SetValue(MyVal / DataRatio);
            }
            else if (Kind == DataKind.SIGNWORD)
            {
                InJMC.SetWord(MyAdress, MyVal);

                SetValue(MyVal / DataRatio);
            }
            else if (Kind == DataKind.DOUBLEWORD)
            {
                InJMC.SetDoubleWord(MyAdress, MyVal);

                SetValue(MyVal / DataRatio);
            }
        }


        public void SetValueAndInJbus(JBUSMemClass InJMC, float InVal)
        {
            // Rounds to the nearest unit, so with ratio 100 an input of 1.15 stores 115 and 1.239
            // stores 124.
            int MyVal = (Int32)Math.Round(InVal * DataRatio);
            if (Kind == DataKind.WORD)
            {
                InJMC.SetWord(MyAdress, MyVal);

                SetValue(MyVal / DataRatio);
            }
            else if (Kind == DataKind.SIGNWORD)
            {
                InJMC.SetWord(MyAdress, MyVal);

                SetValue(MyVal / DataRatio);
            }
            else if (Kind == DataKind.DOUBLEWORD)
            {
                InJMC.SetDoubleWord(MyAdress, MyVal);

                SetValue(MyVal / DataRatio);
            }
        }

    }
}

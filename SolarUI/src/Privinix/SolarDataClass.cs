/*
 * Builds a fixed table of inverter register points and decodes them from a register memory. The
 * constructor calls InitData, which creates every point and gives it its address, kind, divisor,
 * bit and index through init, then gathers the measurement fields into Measure so they can be
 * walked in a loop. After each fill of the JBUSMemClass memory, InJbusData walks Alarm, Error and
 * Measure in that order, and each point pulls its own value out into its ValueB, ValueF, ValueL
 * and StrVal fields. Callers then read those fields through the named fields or the array slots.
 */
namespace Privinix
{
    /// <summary>
    /// Holds the inverter's points: 64 alarm bits, 64 error bits and 24 measurements, all decoded
    /// from one shared register memory.
    /// </summary>
    public class SolarDataClass
    {
        /// <summary>
        /// The empty array is replaced in InitData during construction, so after the constructor it
        /// always holds 64 points, and each slot's index equals its own sixth init argument.
        /// </summary>
        public OneDataClass[] Alarm = new OneDataClass[0];

        /// <summary>
        /// Error slots are objects separate from Alarm slots even where their bit numbers match, so
        /// each keeps its own ValueB.
        /// </summary>
        public OneDataClass[] Error = new OneDataClass[0];
        /// <summary>
        /// Holds the same objects as the named fields below, not copies, so a value decoded through
        /// Measure[i] is also seen through the matching named field.
        /// </summary>
        public OneDataClass[] Measure = new OneDataClass[0];

        /// <summary>
        /// Each named point is created and configured in InitData, and nothing in this class
        /// reassigns it afterwards. If outside code assigned a new object to one of these public
        /// fields, Measure would still hold and decode the old one. With divisor 100, a raw word of
        /// 1234 gives Output_power a ValueF of 12.34 and a StrVal of "12.34".
        /// </summary>
        public OneDataClass Output_power;

        public OneDataClass AC_voltage_phase_L1;

        public OneDataClass AC_voltage_phase_L2;

        public OneDataClass AC_voltage_phase_L1L2;

        public OneDataClass AC_output_current_L1;

        public OneDataClass AC_output_current_L2;

        /// <summary>
        /// Divisor 10, so a raw 500 reads as 50.0, with StrVal "50.0".
        /// </summary>
        public OneDataClass AC_frequency;

        public OneDataClass DC_Bus_Positive_voltage;

        public OneDataClass DC_Bus_Negative_voltage;

        public OneDataClass Inverter_internal_temperature;

        public OneDataClass Inverter_Heat_sink_temperature;

        public OneDataClass DC1_input_voltage;

        public OneDataClass DC2_input_voltage;

        public OneDataClass DC1_input_current;

        public OneDataClass DC2_input_current;

        public OneDataClass Input_Power_A;

        public OneDataClass Input_Power_B;

        /// <summary>
        /// The only double-word point. ValueL gets the raw number, and since the divisor is 1,
        /// ValueF holds the same amount and StrVal shows it with no decimals.
        /// </summary>
        public OneDataClass Total_Output_Power;

        public OneDataClass AC_voltage_phase_L2L3;

        public OneDataClass AC_frequency_L2;

        public OneDataClass AC_voltage_phase_L3;

        public OneDataClass AC_voltage_phase_L3L1;

        public OneDataClass AC_frequency_L3;

        public OneDataClass AC_output_current_L3;


        /// <summary>
        /// All setup runs here, so a new instance is ready to decode straight away. InitData is
        /// private, so the table cannot be rebuilt from outside.
        /// </summary>
        public SolarDataClass()
        {

            InitData();
        }
        /// <summary>
        /// Objects must exist before init is called on them, which is why each group is created in
        /// a loop or by new before its init calls.
        /// </summary>
        private void InitData()
        {
            // Both arrays have exactly 64 slots: four 16-bit words per group, one slot per bit.
            Alarm = new OneDataClass[64];
            Error = new OneDataClass[64];

            // A new array of a class type starts with every slot null, so without this loop the
            // init calls below would throw a NullReferenceException.
            for (int i = 0; i < Alarm.Length; i++) Alarm[i] = new OneDataClass();

            #region Read alarm 49152
            // Alarm bits fill words 49152 to 49155, bits 0 to 15 each, so slot n reads word 49152
            // + n / 16, bit n % 16.
            Alarm[0].init(49152, DataKind.Bool, 1, 1, 0, 0);
            Alarm[1].init(49152, DataKind.Bool, 1, 1, 1, 1);
            Alarm[2].init(49152, DataKind.Bool, 1, 1, 2, 2);
            Alarm[3].init(49152, DataKind.Bool, 1, 1, 3, 3);
            Alarm[4].init(49152, DataKind.Bool, 1, 1, 4, 4);
            Alarm[5].init(49152, DataKind.Bool, 1, 1, 5, 5);
            Alarm[6].init(49152, DataKind.Bool, 1, 1, 6, 6);
            Alarm[7].init(49152, DataKind.Bool, 1, 1, 7, 7);
            Alarm[8].init(49152, DataKind.Bool, 1, 1, 8, 8);
            Alarm[9].init(49152, DataKind.Bool, 1, 1, 9, 9);
            Alarm[10].init(49152, DataKind.Bool, 1, 1, 10, 10);
            Alarm[11].init(49152, DataKind.Bool, 1, 1, 11, 11);
            Alarm[12].init(49152, DataKind.Bool, 1, 1, 12, 12);
            Alarm[13].init(49152, DataKind.Bool, 1, 1, 13, 13);
            Alarm[14].init(49152, DataKind.Bool, 1, 1, 14, 14);
            Alarm[15].init(49152, DataKind.Bool, 1, 1, 15, 15);
            #endregion

            #region Read alarm 49153
            // Second alarm word: slot 16 is bit 0 of 49153, so slot 20 reads bit 4.
            Alarm[16].init(49153, DataKind.Bool, 1, 1, 0, 16);
            Alarm[17].init(49153, DataKind.Bool, 1, 1, 1, 17);
            Alarm[18].init(49153, DataKind.Bool, 1, 1, 2, 18);
            Alarm[19].init(49153, DataKind.Bool, 1, 1, 3, 19);
            Alarm[20].init(49153, DataKind.Bool, 1, 1, 4, 20);
            Alarm[21].init(49153, DataKind.Bool, 1, 1, 5, 21);
            Alarm[22].init(49153, DataKind.Bool, 1, 1, 6, 22);
            Alarm[23].init(49153, DataKind.Bool, 1, 1, 7, 23);
            Alarm[24].init(49153, DataKind.Bool, 1, 1, 8, 24);
            Alarm[25].init(49153, DataKind.Bool, 1, 1, 9, 25);
            Alarm[26].init(49153, DataKind.Bool, 1, 1, 10, 26);
            Alarm[27].init(49153, DataKind.Bool, 1, 1, 11, 27);
            Alarm[28].init(49153, DataKind.Bool, 1, 1, 12, 28);
            Alarm[29].init(49153, DataKind.Bool, 1, 1, 13, 29);
            Alarm[30].init(49153, DataKind.Bool, 1, 1, 14, 30);
            Alarm[31].init(49153, DataKind.Bool, 1, 1, 15, 31);

            #endregion

            #region Read alarm 49154
            // Slot 40 is 32 + 8, so it reads bit 8 of word 49154.
            Alarm[32].init(49154, DataKind.Bool, 1, 1, 0, 32);
            Alarm[33].init(49154, DataKind.Bool, 1, 1, 1, 33);
            Alarm[34].init(49154, DataKind.Bool, 1, 1, 2, 34);
            Alarm[35].init(49154, DataKind.Bool, 1, 1, 3, 35);
            Alarm[36].init(49154, DataKind.Bool, 1, 1, 4, 36);
            Alarm[37].init(49154, DataKind.Bool, 1, 1, 5, 37);
            Alarm[38].init(49154, DataKind.Bool, 1, 1, 6, 38);
            Alarm[39].init(49154, DataKind.Bool, 1, 1, 7, 39);
            Alarm[40].init(49154, DataKind.Bool, 1, 1, 8, 40);
            Alarm[41].init(49154, DataKind.Bool, 1, 1, 9, 41);
            Alarm[42].init(49154, DataKind.Bool, 1, 1, 10, 42);
            Alarm[43].init(49154, DataKind.Bool, 1, 1, 11, 43);
            Alarm[44].init(49154, DataKind.Bool, 1, 1, 12, 44);
            Alarm[45].init(49154, DataKind.Bool, 1, 1, 13, 45);
            Alarm[46].init(49154, DataKind.Bool, 1, 1, 14, 46);
            Alarm[47].init(49154, DataKind.Bool, 1, 1, 15, 47);
            #endregion

            #region Read alarm 49155
            // Last alarm word; slot 63 reads bit 15, the top bit of 49155.
            Alarm[48].init(49155, DataKind.Bool, 1, 1, 0, 48);
            Alarm[49].init(49155, DataKind.Bool, 1, 1, 1, 49);
            Alarm[50].init(49155, DataKind.Bool, 1, 1, 2, 50);
            Alarm[51].init(49155, DataKind.Bool, 1, 1, 3, 51);
            Alarm[52].init(49155, DataKind.Bool, 1, 1, 4, 52);
            Alarm[53].init(49155, DataKind.Bool, 1, 1, 5, 53);
            Alarm[54].init(49155, DataKind.Bool, 1, 1, 6, 54);
            Alarm[55].init(49155, DataKind.Bool, 1, 1, 7, 55);
            Alarm[56].init(49155, DataKind.Bool, 1, 1, 8, 56);
            Alarm[57].init(49155, DataKind.Bool, 1, 1, 9, 57);
            Alarm[58].init(49155, DataKind.Bool, 1, 1, 10, 58);
            Alarm[59].init(49155, DataKind.Bool, 1, 1, 11, 59);
            Alarm[60].init(49155, DataKind.Bool, 1, 1, 12, 60);
            Alarm[61].init(49155, DataKind.Bool, 1, 1, 13, 61);
            Alarm[62].init(49155, DataKind.Bool, 1, 1, 14, 62);
            Alarm[63].init(49155, DataKind.Bool, 1, 1, 15, 63);
            #endregion

            // The loop bound is Alarm.Length; it only fills Error completely because both arrays
            // are 64 long.
            for (int i = 0; i < Alarm.Length; i++) Error[i] = new OneDataClass();

            #region Read error 49168
            // Error bits follow the same layout from word 49168, so slot n reads word 49168 + n /
            // 16, bit n % 16.
            Error[0].init(49168, DataKind.Bool, 1, 1, 0, 0);
            Error[1].init(49168, DataKind.Bool, 1, 1, 1, 1);
            Error[2].init(49168, DataKind.Bool, 1, 1, 2, 2);
            Error[3].init(49168, DataKind.Bool, 1, 1, 3, 3);
            Error[4].init(49168, DataKind.Bool, 1, 1, 4, 4);
            Error[5].init(49168, DataKind.Bool, 1, 1, 5, 5);
            Error[6].init(49168, DataKind.Bool, 1, 1, 6, 6);
            Error[7].init(49168, DataKind.Bool, 1, 1, 7, 7);
            Error[8].init(49168, DataKind.Bool, 1, 1, 8, 8);
            Error[9].init(49168, DataKind.Bool, 1, 1, 9, 9);
            Error[10].init(49168, DataKind.Bool, 1, 1, 10, 10);
            Error[11].init(49168, DataKind.Bool, 1, 1, 11, 11);
            Error[12].init(49168, DataKind.Bool, 1, 1, 12, 12);
            Error[13].init(49168, DataKind.Bool, 1, 1, 13, 13);
            Error[14].init(49168, DataKind.Bool, 1, 1, 14, 14);
            Error[15].init(49168, DataKind.Bool, 1, 1, 15, 15);
            #endregion

            #region Read error 49169
            // Slot 16 is bit 0 of 49169, so slot 25 reads bit 9 of that word.
            Error[16].init(49169, DataKind.Bool, 1, 1, 0, 16);
            Error[17].init(49169, DataKind.Bool, 1, 1, 1, 17);
            Error[18].init(49169, DataKind.Bool, 1, 1, 2, 18);
            Error[19].init(49169, DataKind.Bool, 1, 1, 3, 19);
            Error[20].init(49169, DataKind.Bool, 1, 1, 4, 20);
            Error[21].init(49169, DataKind.Bool, 1, 1, 5, 21);
            Error[22].init(49169, DataKind.Bool, 1, 1, 6, 22);
            Error[23].init(49169, DataKind.Bool, 1, 1, 7, 23);
            Error[24].init(49169, DataKind.Bool, 1, 1, 8, 24);
            Error[25].init(49169, DataKind.Bool, 1, 1, 9, 25);
            Error[26].init(49169, DataKind.Bool, 1, 1, 10, 26);
            Error[27].init(49169, DataKind.Bool, 1, 1, 11, 27);
            Error[28].init(49169, DataKind.Bool, 1, 1, 12, 28);
            Error[29].init(49169, DataKind.Bool, 1, 1, 13, 29);
            Error[30].init(49169, DataKind.Bool, 1, 1, 14, 30);
            Error[31].init(49169, DataKind.Bool, 1, 1, 15, 31);
            #endregion

            #region Read error 49170
            // Slot 47 is the last slot on this word and reads bit 15 of 49170.
            Error[32].init(49170, DataKind.Bool, 1, 1, 0, 32);
            Error[33].init(49170, DataKind.Bool, 1, 1, 1, 33);
            Error[34].init(49170, DataKind.Bool, 1, 1, 2, 34);
            Error[35].init(49170, DataKind.Bool, 1, 1, 3, 35);
            Error[36].init(49170, DataKind.Bool, 1, 1, 4, 36);
            Error[37].init(49170, DataKind.Bool, 1, 1, 5, 37);
            Error[38].init(49170, DataKind.Bool, 1, 1, 6, 38);
            Error[39].init(49170, DataKind.Bool, 1, 1, 7, 39);
            Error[40].init(49170, DataKind.Bool, 1, 1, 8, 40);
            Error[41].init(49170, DataKind.Bool, 1, 1, 9, 41);
            Error[42].init(49170, DataKind.Bool, 1, 1, 10, 42);
            Error[43].init(49170, DataKind.Bool, 1, 1, 11, 43);
            Error[44].init(49170, DataKind.Bool, 1, 1, 12, 44);
            Error[45].init(49170, DataKind.Bool, 1, 1, 13, 45);
            Error[46].init(49170, DataKind.Bool, 1, 1, 14, 46);
            Error[47].init(49170, DataKind.Bool, 1, 1, 15, 47);
            #endregion

            #region Read error 49171
            // Last error word. Registers 49172 to 49183, between the errors and the first
            // measurement, are not read by any point in this class.
            Error[48].init(49171, DataKind.Bool, 1, 1, 0, 48);
            Error[49].init(49171, DataKind.Bool, 1, 1, 1, 49);
            Error[50].init(49171, DataKind.Bool, 1, 1, 2, 50);
            Error[51].init(49171, DataKind.Bool, 1, 1, 3, 51);
            Error[52].init(49171, DataKind.Bool, 1, 1, 4, 52);
            Error[53].init(49171, DataKind.Bool, 1, 1, 5, 53);
            Error[54].init(49171, DataKind.Bool, 1, 1, 6, 54);
            Error[55].init(49171, DataKind.Bool, 1, 1, 7, 55);
            Error[56].init(49171, DataKind.Bool, 1, 1, 8, 56);
            Error[57].init(49171, DataKind.Bool, 1, 1, 9, 57);
            Error[58].init(49171, DataKind.Bool, 1, 1, 10, 58);
            Error[59].init(49171, DataKind.Bool, 1, 1, 11, 59);
            Error[60].init(49171, DataKind.Bool, 1, 1, 12, 60);
            Error[61].init(49171, DataKind.Bool, 1, 1, 13, 61);
            Error[62].init(49171, DataKind.Bool, 1, 1, 14, 62);
            Error[63].init(49171, DataKind.Bool, 1, 1, 15, 63);
            #endregion

            // All 24 measurement points are created here before any is configured. Measure is
            // built later from these same references, so the objects must exist before that array
            // is built or it would capture nulls. Whether init runs before or after the array is
            // built makes no difference to the result.
            Output_power = new OneDataClass();
            AC_voltage_phase_L1 = new OneDataClass();
            AC_voltage_phase_L2 = new OneDataClass();
            AC_voltage_phase_L1L2 = new OneDataClass();
            AC_output_current_L1 = new OneDataClass();
            AC_output_current_L2 = new OneDataClass();
            AC_frequency = new OneDataClass();
            DC_Bus_Positive_voltage = new OneDataClass();
            DC_Bus_Negative_voltage = new OneDataClass();
            Inverter_internal_temperature = new OneDataClass();

            Inverter_Heat_sink_temperature = new OneDataClass();
            DC1_input_voltage = new OneDataClass();
            DC2_input_voltage = new OneDataClass();
            DC1_input_current = new OneDataClass();
            DC2_input_current = new OneDataClass();
            Input_Power_A = new OneDataClass();

            Input_Power_B = new OneDataClass();
            Total_Output_Power = new OneDataClass();
            AC_voltage_phase_L2L3 = new OneDataClass();
            AC_frequency_L2 = new OneDataClass();
            AC_voltage_phase_L3 = new OneDataClass();
            AC_voltage_phase_L3L1 = new OneDataClass();
            AC_frequency_L3 = new OneDataClass();
            AC_output_current_L3 = new OneDataClass();

            // The fourth argument is the divisor: 100 shows two decimals, 10 shows one, 1 shows
            // whole numbers.
            Output_power.init(49184, DataKind.WORD, 1, 100, 0,0);
            // For every measurement the bit index, the fifth argument, is 0, and OneDataClass
            // reads it only for Bool points. The third argument, DataLen, is read only for STRING
            // points, so the 1 and 2 given here do not affect decoding. With divisor 1, a raw 230
            // shows as "230".
            AC_voltage_phase_L1.init(49185, DataKind.WORD, 1, 1,0,1);
            AC_voltage_phase_L2.init(49186, DataKind.WORD, 1, 1,0,2);
            AC_voltage_phase_L1L2.init(49187, DataKind.WORD, 1, 1,0,3);
            // Divisor 10 gives one decimal: a raw 57 becomes 5.7, shown as "5.7".
            AC_output_current_L1.init(49188, DataKind.WORD, 1, 10,0,4);
            AC_output_current_L2.init(49189, DataKind.WORD, 1, 10,0,5);
            AC_frequency.init(49190, DataKind.WORD, 1, 10, 0, 6);

            // The DC bus voltages use divisor 1 and show whole numbers, like the AC phase voltages
            // above.
            DC_Bus_Positive_voltage.init(49191, DataKind.WORD, 1, 1, 0, 7);
            DC_Bus_Negative_voltage.init(49192, DataKind.WORD, 1, 1, 0, 8);
            // The temperatures are declared as WORD, not SIGNWORD, so no two's-complement
            // reinterpretation is applied when they are read.
            Inverter_internal_temperature.init(49193, DataKind.WORD, 1, 1, 0, 9);
            Inverter_Heat_sink_temperature.init(49194, DataKind.WORD, 1, 1,0,10);
            DC1_input_voltage.init(49195, DataKind.WORD, 1, 1,0,11);
            DC2_input_voltage.init(49196, DataKind.WORD, 1, 1,0,12);
            // Input currents use divisor 10 like the output currents, so a raw 123 reads as 12.3.
            DC1_input_current.init(49197, DataKind.WORD, 1, 10,0,13);
            DC2_input_current.init(49198, DataKind.WORD, 1, 10,0,14);
            // Divisor 100: a raw 250 gives a ValueF of 2.5 and a StrVal of "2.50", because the
            // format keeps two decimals.
            Input_Power_A.init(49199, DataKind.WORD, 1, 100,0,15);
            Input_Power_B.init(49200, DataKind.WORD, 1, 100,0,16);
            // The double word takes two registers, 49201 and 49202, which is why the next point
            // starts at 49212 and not 49202.
            Total_Output_Power.init(49201, DataKind.DOUBLEWORD, 2, 1,0,17);
            // Registers 49203 to 49211 are not read by any point in this class.
            AC_voltage_phase_L2L3.init(49212, DataKind.WORD, 1, 1,0,18);
            AC_frequency_L2.init(49213, DataKind.WORD, 1, 10,0,19);
            AC_voltage_phase_L3.init(49214, DataKind.WORD, 1, 1,0,20);
            AC_voltage_phase_L3L1.init(49215, DataKind.WORD, 1, 1,0,21);
            AC_frequency_L3.init(49216, DataKind.WORD, 1, 10,0,22);
            // The last point takes index 23, which makes 24 entries, the length of Measure below.
            AC_output_current_L3.init(49217, DataKind.WORD, 1, 10, 0, 23);

            // The order here sets the order in which measurements are decoded and must match the
            // sixth init argument, which counts 0 to 23.
            Measure = new OneDataClass[]{
                                                    Output_power,
                                                    AC_voltage_phase_L1,
                                                    AC_voltage_phase_L2,
                                                    AC_voltage_phase_L1L2,
                                                    AC_output_current_L1,
                                                    AC_output_current_L2,
                                                    AC_frequency,
                                                    DC_Bus_Positive_voltage,
                                                    DC_Bus_Negative_voltage,
                                                    Inverter_internal_temperature,
                                                    Inverter_Heat_sink_temperature,
                                                    DC1_input_voltage,
                                                    DC2_input_voltage,
                                                    DC1_input_current,
                                                    DC2_input_current,
                                                    Input_Power_A,
                                                    Input_Power_B,
                                                    Total_Output_Power,
                                                    AC_voltage_phase_L2L3,
                                                    AC_frequency_L2,
                                                    AC_voltage_phase_L3,
                                                    AC_voltage_phase_L3L1,
                                                    AC_frequency_L3,
                                                    AC_output_current_L3};
        }

        /// <summary>
        /// Every point reads from the same memory, so the memory has to hold the latest reply
        /// before this is called.
        /// </summary>
        public void InJbusData(JBUSMemClass InJMC)
        {

            // Each Bool point reads only its own bit, so all 16 slots of a word call GetBool on
            // the same address with different bit numbers.
            for (int i = 0; i < Alarm.Length; i++)
            {
                Alarm[i].InJbusData(InJMC);
            }


            // The bound comes from Error.Length rather than from a fixed 64, so this loop follows
            // the array's actual size.
            for (int i = 0; i < Error.Length; i++)
            {
                Error[i].InJbusData(InJMC);
            }

            // Measure[17], the double word, is the only point here that also writes ValueL. The
            // others update ValueF and StrVal.
            for (int i = 0; i < Measure.Length; i++)
            {
                Measure[i].InJbusData(InJMC);
            }



        }

    }
}

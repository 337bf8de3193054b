/*
 * Checks JBus and OtherJBus frame handling with frames built by Reply. It covers the CRC of a
 * request, where the words of read replies land in the alarm, error and measurement arrays by
 * start offset, refusal of damaged or foreign frames, and the decoding of sensor values.
 * DeviceTests also uses Reply to feed a live link.
 */
using CommunicationProtocal;
using Xunit;

namespace Engine.Tests
{
    public class JBusTests
    {
        // A function-3 reply carrying the given words, with its CRC.
        internal static byte[] Reply(byte Slave, params int[] Words)
        {
            // The frame has 3 header bytes, 2 bytes per word and 2 CRC bytes, so two words give 9
            // bytes; the last two bytes stay zero for AddCRC to fill.
            byte[] Frame = new byte[5 + Words.Length * 2];
            Frame[0] = Slave;
            Frame[1] = 3;
            Frame[2] = (byte)(Words.Length * 2);
            for (int i = 0; i < Words.Length; i++)
            {
                // Each word goes high byte first, and only the low 16 bits of each int are kept.
                Frame[3 + i * 2] = (byte)(Words[i] >> 8);
                Frame[4 + i * 2] = (byte)Words[i];
            }
            return new JBus().AddCRC(Frame);
        }

        [Fact]
        public void RequestCrcMatchesModbus()
        {
            // Read 20 words from 0xC000 of slave 1: the CRC bytes of this request are known.
            byte[] Request = new JBus().AddCRC(new byte[] { 1, 3, 0xC0, 0, 0, 20, 0, 0 });
            Assert.Equal(new byte[] { 0x79, 0xC5 }, new[] { Request[6], Request[7] });
        }

        [Fact]
        public void RepliesFillAlarmsErrorsAndMeasurementsAtTheirOffsets()
        {
            JBus Bus = new JBus();
            int[] AlarmError = new int[20];
            AlarmError[0] = 1;          // alarm 0
            AlarmError[1] = 1 << 2;     // alarm 18
            AlarmError[16] = 1 << 15;   // error 15
            // Offset 0 covers the 20 alarm and error words at 16 bits each: word 1 bit 2 is alarm
            // 16 + 2 = 18, and word 16 bit 15 is error 15, so the errors start at word 16.
            Assert.True(Bus.ReceiveCheckData(Reply(1, AlarmError), 0));
            int[] First = new int[20];
            First[0] = 325;
            First[18] = 1234;
            // Offset 64 fills measurements 0-19 and offset 104 fills measurements 20-33, so word
            // 13 of the second reply is measurement 20 + 13 = 33.
            Assert.True(Bus.ReceiveCheckData(Reply(1, First), 64));
            int[] Second = new int[14];
            Second[13] = 77;            // measurement 33
            Assert.True(Bus.ReceiveCheckData(Reply(1, Second), 104));

            Assert.Equal("T", Bus.GetAlarm[0]);
            Assert.Equal("T", Bus.GetAlarm[18]);
            Assert.Equal(2, System.Array.FindAll(Bus.GetAlarm, a => a == "T").Length);
            Assert.Equal("T", Bus.GetError[15]);
            Assert.Equal(1, System.Array.FindAll(Bus.GetError, a => a == "T").Length);
            float[] Measurements = Bus.GetMeasurementsData;
            Assert.Equal(325f, Measurements[0]);
            Assert.Equal(1234f, Measurements[18]);
            Assert.Equal(77f, Measurements[33]);

            // 70000 = 1 * 65536 + 4464, so the total is split into a high word in measurement 17
            // and a low word in 18.
            Bus.SetTotalOutputPower(70000);
            Assert.Equal(1f, Bus.GetMeasurementsData[17]);
            Assert.Equal(4464f, Bus.GetMeasurementsData[18]);
        }

        [Fact]
        public void DamagedOrForeignRepliesAreRefused()
        {
            byte[] Good = Reply(1, 5, 6);
            byte[] Damaged = (byte[])Good.Clone();
            // Flipping one data bit means the CRC no longer matches.
            Damaged[4] ^= 1;
            Assert.False(new JBus().ReceiveCheckData(Damaged, 0));
            // A frame with function 6 is refused.
            Assert.False(new JBus().ReceiveCheckData(new byte[] { 0, 6, 23, 0, 0, 3 }, 0));
            // OtherJBus refuses this two-word reply from slave 1 when given 1 as its second
            // argument.
            Assert.False(new OtherJBus().WriteOnlyData(Good, 1));
        }

        [Fact]
        public void SensorRepliesGiveSignedTemperatureAndDoubleWordSunlight()
        {
            OtherJBus Sensor = new OtherJBus();
            // 0xFFF6 read as signed 16-bit is 65526 - 65536 = -10.
            Assert.True(Sensor.WriteOnlyData(Reply(4, 0xFFF6), 1));
            Assert.Equal("-10", Sensor.GetTemprature);
            // The two words 1 and 2 combine to 1 * 65536 + 2 = 65538.
            Assert.True(Sensor.WriteOnlyData(Reply(5, 1, 2), 2));
            Assert.Equal("65538", Sensor.GetIll);
        }
    }
}

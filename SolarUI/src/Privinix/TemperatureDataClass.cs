/*
 * Wraps one OneDataClass set up as a signed 16-bit word at address 25 with ratio 1, refreshed from
 * a JBUSMemClass by InJbusData.
 */
namespace Privinix
{
    public class TemperatureDataClass
    {
        public OneDataClass Temperature;

        public TemperatureDataClass()
        {

            InitData();
        }
        private void InitData()
        {

            Temperature = new OneDataClass();

           

            Temperature.init(25, DataKind.SIGNWORD, 1, 1,0,0);
        }

        public void InJbusData(JBUSMemClass InJMC)
        {

            Temperature.InJbusData(InJMC);

        }

    }
}

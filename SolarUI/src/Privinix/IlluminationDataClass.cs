/*
 * Wraps one OneDataClass set up as an unscaled double word at address 38, refreshed from a
 * JBUSMemClass each time InJbusData is called.
 */
namespace Privinix
{
    public class IlluminationDataClass
    {
        public OneDataClass Illumination;

        public IlluminationDataClass()
        {

            InitData();
        }
        private void InitData()
        {

            Illumination = new OneDataClass();

           

            Illumination.init(38, DataKind.DOUBLEWORD, 2, 1,0,0);
        }

        public void InJbusData(JBUSMemClass InJMC)
        {

            Illumination.InJbusData(InJMC);

        }

    }
}

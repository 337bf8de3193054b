/*
 * Declares two callbacks taking the data center, an event index and an on/off flag.
 */
namespace Privinix
{
  public delegate void AlarmDelegate(SolarTestMulitDataCenter Me, int EventIndex, bool OnOFF);

  public delegate void ErrorDelegate(SolarTestMulitDataCenter Me, int EventIndex, bool OnOFF);
}

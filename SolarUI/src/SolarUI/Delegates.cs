/*
 * Declares two parameterless void callbacks and one that takes an int device value.
 */
using System.Windows.Forms;

namespace SolarUI
{
  public delegate void SetFormLanHandle();

  public delegate void ChangSettingDelgate();

  public delegate void ChangMachineCount(int Device);
}

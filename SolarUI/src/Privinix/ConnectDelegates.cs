/*
 * Declares two void callbacks that each receive the AbMulitDataCenterClass instance raising them.
 */
namespace Privinix
{
  public delegate void ConnecyDelegate(AbMulitDataCenterClass Me);

  public delegate void DisConnecyDelegate(AbMulitDataCenterClass Me);
}

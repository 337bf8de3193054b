/*
 * Declares a void callback that takes one OneMachine instance.
 */
namespace ConnectTest.Function
{
  public delegate void MyClickDelegate(OneMachine Machine);
}

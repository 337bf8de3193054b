/*
 * Defines an abstract transport for device pollers: connect, disconnect, send bytes, and receive
 * with a wait time and an expected length, whose defaults are WaitTime and Anticipatelong.
 * GetTickCount, imported from kernel32, returns milliseconds since system start.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Privinix
{
    public abstract class ModelClass
    {
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern uint GetTickCount();
        public int WaitTime = 50;
        public int Anticipatelong = -1;
        public abstract void SetDevice(string InData);
        public abstract bool Connect();
        public abstract bool DisConnect();
        public abstract int SendByte(byte[] InData);
        public abstract int GetReceive(ref byte[] InData);
        public abstract int GetReceiveWait(ref byte[] InData, int InWaitTime, int InAnticipatelong);
        public abstract byte[] GetMakeLinkSetByte();
        public abstract bool IsSetting { get; set; }
        public abstract bool GetIsConnect { get; }
        public abstract string GetConnectType { get; }        
    }
}

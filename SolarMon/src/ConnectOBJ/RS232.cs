/*
 * Wraps a serial port (8 data bits, no parity, one stop bit, 500 ms timeouts) as a DeviceClass.
 * SetDevice builds the port and TestConnect opens it and sets the inherited connect flag.
 * SetCommand writes raw bytes, and GetReceive drains whatever is already buffered and validates
 * it. DisConnect undoes the finalizer suppression that TestConnect applies to the port's base
 * stream before closing it.
 */
using System;
using System.IO.Ports;
namespace ConnectOBJ
{
    public class RS232:DeviceClass
    {
        protected bool IsSetting = true;
        protected string DeviceName = "RS232";
        private SerialPort port;

        public RS232(string ComPort, int Rate)
        {            
            SetDevice(ComPort, Rate);
        }

        public void SetDevice(string ComPort,int Rate)
        {
            // Any failure, such as an invalid rate, is swallowed, and port then keeps its previous
            // value, which is null on first use.
            try
            {
                if (IsConnect)
                    DisConnect();
                port = new SerialPort(ComPort, Rate, Parity.None, 8, StopBits.One);
                port.ReadTimeout = 500;
                port.WriteTimeout = 500;
            }
            catch { }
        }
                               
        public override bool TestConnect()
        {
            bool flag=false ;
            try
            {                
                if (!port.IsOpen)
                {
                    port.Open(); 
                    // Paired with GC.ReRegisterForFinalize in DisConnect, so the base stream's
                    // finalizer is off only while the port is open through this class.
                    GC.SuppressFinalize(port.BaseStream);
                }                     
                this.SetM_IsConnect(true);
                flag = true;
            }
            catch
            {
                // Also reached with a null port, whose IsOpen access throws; DisConnect returns
                // early in that case.
                this.DisConnect();                
                flag=false;                
            }
            if (flag)
            {
                return true;
            }
            else
                return false;                                    
        }

        public override bool SetCommand(byte[] Command, bool InShoundReceive)
        {            
            bool flag = true;
            if (IsConnect)
            {
                try
                {                    
                    port.Write(Command, 0, Command.Length);
                    flag = true;                    
                }
                catch
                {
                    SetM_IsConnect(false);
                    DisConnect();
                    flag = false;
                }
            }
            else
                flag = false;
            // Set after the write, whether it succeeded or not.
            ShouldReceive = InShoundReceive;
            return flag;

        }   

        public override byte[] GetReceive()
        {
            int dataLangth = 0;
            byte[] buffer = null;
            try
            {
                // Takes only what has already arrived, without waiting, so a reply still in
                // transit may be split across calls.
                dataLangth = port .BytesToRead  ;
                buffer = new byte[dataLangth];
                port.Read(buffer, 0, dataLangth);
                // Zero bytes counts as one error but still returns the empty array rather than
                // null; only a rejected reply returns null.
                if (dataLangth == 0)
                {
                    AddOneError();
                }
                else
                {
                    if (CheckData(buffer))
                    {
                        HaveConnect();
                        ClearError();
                    }
                    else
                    {
                        AddOneError();
                        return null;
                    }
                }
            }
            catch
            {
                // An exception returns buffer as it stands: null if BytesToRead threw, or the
                // allocated array if Read threw. No error is counted in either case.
                dataLangth = 0;
            }
            finally
            {

            }
            return buffer;
        }

        public override void DisConnect()
        {
            // A port that could not be built is left null: there is nothing to close.
            if (port == null)
                return;
            if (port.IsOpen)
            {
                try
                {
                    GC.ReRegisterForFinalize(port.BaseStream);
                    port.Close();
                }
                catch { }
            }
            else
                port.Close();
        }

        public override string GetDeviceName()
        {
            return DeviceName;
        }

        /// <summary>
        /// Ignored, so GetIsSetting keeps returning true.
        /// </summary>
        public override void SetIsSetting(bool Set)
        {            
        }

        public override bool GetIsSetting()
        {
            return IsSetting;
        }        
    }
}

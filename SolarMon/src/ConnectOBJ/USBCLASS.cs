namespace ConnectOBJ
{
    /// <summary>
    /// Serial link through the USB converter number Index (PortPrefix + Index, /dev/ttyUSB0 for 0).
    /// Its IsSetting stays false, so the poller sends the converter setup frame before a request.
    /// </summary>
    public class USBCLASS : RS232
    {
        public const string PortPrefix = "/dev/ttyUSB";

        public USBCLASS(int Index, int Channel) : base(PortPrefix + Index, 9600)
        {
            DeviceName = "USB";
            IsSetting = false;
        }
    }
}

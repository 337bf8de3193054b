/*
 * Carries raw bytes over a serial port behind the ModelClass interface, fixed at 8 data bits, no
 * parity and one stop bit. SetDevice takes the port name and baud rate, Connect opens the port,
 * and sends and reads move bytes through it. Each send discards pending input first, so later
 * reads return only what arrived after that send. Failures return false or zero instead of
 * throwing.
 */
using System;
using System.IO.Ports;

namespace Privinix
{
  internal class RS232 : ModelClass
  {
    private SerialPort Rs232Obj;
    private bool ConState = false;
    private bool SetState = false;

    public RS232()
    {
      this.Rs232Obj = new SerialPort();
    }

    public RS232(string InData)
    {
      this.Rs232Obj = new SerialPort();
      this.SetDevice(InData);
    }

    public override void SetDevice(string InData)
    {
      // InData has the form portname,baud, so COM3,9600 selects COM3 at 9600 baud.
      string[] strArray = InData.Split(',');
      // SerialPort rejects a PortName change while open, so the port is closed first.
      this.DisConnect();
      this.Rs232Obj.PortName = strArray[0];
      this.Rs232Obj.BaudRate = Convert.ToInt32(strArray[1]);
      this.Rs232Obj.Parity = Parity.None;
      this.Rs232Obj.DataBits = 8;
      this.Rs232Obj.StopBits = StopBits.One;
    }

    public override bool Connect()
    {
      try
      {
        this.DisConnect();
        this.Rs232Obj.Open();
        this.ConState = this.Rs232Obj.IsOpen;
        return this.ConState;
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.ToString());
        return false;
      }
    }

    public override bool DisConnect()
    {
      try
      {
        this.Rs232Obj.Close();
        this.ConState = false;
        this.SetState = false;
        return true;
      }
      catch
      {
        return false;
      }
    }

    public override int SendByte(byte[] InData)
    {
      try
      {
        // A write blocked past 150 ms throws and is reported as zero bytes sent.
        this.Rs232Obj.WriteTimeout = 150;
        this.Rs232Obj.DiscardInBuffer();
        this.Rs232Obj.Write(InData, 0, InData.Length);
        return InData.Length;
      }
      catch
      {
        return 0;
      }
    }

    public override int GetReceive(ref byte[] InData)
    {
      try
      {
        int bytesToRead = this.Rs232Obj.BytesToRead;
        Array.Resize<byte>(ref InData, bytesToRead);
        Array.Clear((Array) InData, 0, InData.Length);
        if (bytesToRead > 0)
          this.Rs232Obj.Read(InData, 0, bytesToRead);
        return bytesToRead;
      }
      catch
      {
        InData = new byte[0];
        return 0;
      }
    }

    public override byte[] GetMakeLinkSetByte()
    {
      // Returns an empty array and logs a message instead of a setup sequence.
      byte[] numArray = new byte[0];
      Console.WriteLine("Connect Obj ErrorSet");
      return numArray;
    }

    public override int GetReceiveWait(
      ref byte[] InData,
      int InWaitTime,
      int InAnticipatelong)
    {
      uint tickCount = ModelClass.GetTickCount();
      try
      {
        // Unlike the RJ45 version this always sleeps at least 10 ms before checking, then keeps
        // polling until InAnticipatelong bytes are buffered or InWaitTime ms pass.
        do
          System.Threading.Thread.Sleep(10);
        while (this.Rs232Obj.BytesToRead < InAnticipatelong && ModelClass.GetTickCount() - tickCount <= (uint) InWaitTime);
        int bytesToRead = this.Rs232Obj.BytesToRead;
        Array.Resize<byte>(ref InData, bytesToRead);
        Array.Clear((Array) InData, 0, InData.Length);
        if (bytesToRead > 0)
          this.Rs232Obj.Read(InData, 0, bytesToRead);
        return bytesToRead;
      }
      catch
      {
        InData = new byte[0];
        return 0;
      }
    }

    public override bool IsSetting
    {
      // Always reports true, whatever value was last stored in SetState.
      get => true;
      set => this.SetState = value;
    }

    /// <summary>
    /// Reads the port's own open state rather than ConState.
    /// </summary>
    public override bool GetIsConnect => this.Rs232Obj.IsOpen;

    public override string GetConnectType => "RS232";
  }
}

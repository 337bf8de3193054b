/*
 * Carries raw bytes over a TCP socket behind the ModelClass interface. SetDevice parses the
 * endpoint, Connect opens a fresh non-blocking socket to it, and sends and reads then use that
 * socket. ConState is set by Connect, cleared by DisConnect or a failed send, and backs
 * GetIsConnect; SetState backs IsSetting and is cleared on every disconnect. Reads take only bytes
 * already buffered, and failures return false or zero instead of throwing.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Privinix
{
  internal class RJ45 : ModelClass
  {
    private Socket SocketObj = new Socket(
      AddressFamily.InterNetwork,
      SocketType.Stream,
      ProtocolType.Tcp);
    private IPAddress IPAddr;
    private IPEndPoint ConIPEndPoint;
    private bool ConState = false;
    private bool SetState = false;

    public RJ45()
    {
    }

    public RJ45(string InData) => this.SetDevice(InData);

    public override void SetDevice(string InData)
    {
      // InData has the form address,port; a missing port field throws, and any extra fields are
      // ignored.
      string[] strArray = InData.Split(',');
      // Closes any current socket so the old connection does not outlive the newly set endpoint.
      this.DisConnect();
      this.IPAddr = IPAddress.Parse(strArray[0]);
      this.ConIPEndPoint = new IPEndPoint(this.IPAddr, Convert.ToInt32(strArray[1]));
    }

    public override bool Connect()
    {
      try
      {
        this.DisConnect();
        // A closed Socket cannot be reopened, so every attempt builds a new one.
        this.SocketObj = new Socket(
          AddressFamily.InterNetwork,
          SocketType.Stream,
          ProtocolType.Tcp);
        this.SocketObj.Blocking = false;
        this.SocketObj.BeginConnect(
          (EndPoint) this.ConIPEndPoint,
          new AsyncCallback(this.ConnectCallBack),
          (object) this.SocketObj);
        // Connected is sampled once after 200 ms, so a handshake still pending at that moment
        // yields false.
        System.Threading.Thread.Sleep(200);
        this.ConState = this.SocketObj.Connected;
        return this.ConState;
      }
      catch
      {
        return false;
      }
    }

    private void ConnectCallBack(IAsyncResult ar)
    {
    }

    public override bool DisConnect()
    {
      try
      {
        this.ConState = false;
        this.SetState = false;
        this.SocketObj.Close();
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
        this.SocketObj.Send(InData, InData.Length, SocketFlags.None);
        return InData.Length;
      }
      catch (Exception ex)
      {
        Console.Write(ex.ToString());
        this.ConState = false;
        return 0;
      }
    }

    public override int GetReceive(ref byte[] InData)
    {
      // Emptied first so the caller sees a zero-length array when nothing is waiting.
      Array.Resize<byte>(ref InData, 0);
      try
      {
        int available = this.SocketObj.Available;
        if (available > 0)
        {
          Array.Resize<byte>(ref InData, available);
          Array.Clear((Array) InData, 0, InData.Length);
          this.SocketObj.Receive(InData, available, SocketFlags.None);
        }
        return available;
      }
      catch
      {
        InData = new byte[0];
        return 0;
      }
    }

    public override int GetReceiveWait(
      ref byte[] InData,
      int InWaitTime,
      int InAnticipatelong)
    {
      uint tickCount = ModelClass.GetTickCount();
      Array.Resize<byte>(ref InData, 0);
      try
      {
        // Polls every 10 ms until InAnticipatelong bytes are buffered or InWaitTime ms pass;
        // unsigned subtraction keeps the elapsed time right across tick wraparound, and with
        // enough data already waiting it does not sleep at all.
        while (this.SocketObj.Available < InAnticipatelong && ModelClass.GetTickCount() - tickCount <= (uint) InWaitTime)
          System.Threading.Thread.Sleep(10);
        int available = this.SocketObj.Available;
        if (available > 0)
        {
          Array.Resize<byte>(ref InData, available);
          Array.Clear((Array) InData, 0, InData.Length);
          this.SocketObj.Receive(InData, available, SocketFlags.None);
        }
        return available;
      }
      catch
      {
        InData = new byte[0];
        return 0;
      }
    }

    public override byte[] GetMakeLinkSetByte()
    {
      // Builds a new six-byte array on each call, so a caller may modify it without affecting
      // later calls.
      return new byte[6]
      {
        (byte) 0,
        (byte) 6,
        (byte) 23,
        (byte) 0,
        (byte) 0,
        (byte) 3
      };
    }

    public override bool IsSetting
    {
      get => this.SetState;
      set => this.SetState = value;
    }

    public override bool GetIsConnect => this.ConState;

    public override string GetConnectType => "RJ45";
  }
}

using System;
using System.Runtime.CompilerServices;

namespace ConnectOBJ
{
/// <summary>
/// 給定連線事件
/// </summary>
    public delegate void ConnectEvent();
    /// <summary>
    /// 斷線事件
    /// </summary>
   public delegate void DisConnectEvent();
    /// <summary>
    /// 使用者指令
    /// </summary>
    public struct UserCommand
    {
    /// <summary>
    /// The command text to send.
    /// </summary>
    public string Command;
    /// <summary>
    /// Whether a reply to this command has been received.
    /// </summary>
    public Boolean HaveReceive;
    }
}

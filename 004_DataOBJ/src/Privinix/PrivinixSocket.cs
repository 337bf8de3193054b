using System;
using System.Net.Sockets;

namespace Privinix
{
    /// <summary>
    /// Handlers receive the sending connection together with the raw bytes it delivered.
    /// </summary>
    public delegate void ReceiveDataDelagte(OneTcpUser TcpUser, Byte[] Data);
    /// <summary>
    /// Raised with the connection that should be removed.
    /// </summary>
    public delegate void RemoveMeDelagte(OneTcpUser TcpUser);
}

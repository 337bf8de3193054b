// Stand-in for the outside programs MailTo.exe and SMSTo.exe that send the engine's alarm mail and
// SMS: each call appends one line, its arguments, to MailTo.log or SMSTo.log beside it, and sends
// nothing.
using System;
using System.IO;
using System.Reflection;

static class Outbox
{
    static void Main(string[] Args)
    {
        string Program = Assembly.GetEntryAssembly().GetName().Name;
        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Program + ".log"), string.Join(" ", Args) + Environment.NewLine);
    }
}

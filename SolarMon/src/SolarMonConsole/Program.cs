/*
 * Runs MainThread with ISService false, then waits for Enter before exiting.
 */
using System;

namespace SolarMonConsole
{
    static class Program
    {
        static void Main()
        {
            MainThread.ISService = false;
            new MainThread().Manage();
            Console.ReadLine();
        }
    }
}

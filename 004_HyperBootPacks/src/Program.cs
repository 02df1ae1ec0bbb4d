/*
 * Entry point that ignores its arguments and runs the ini backup once.
 */
using System;

namespace HyperBootPacks
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Packs.Run();
        }
    }
}

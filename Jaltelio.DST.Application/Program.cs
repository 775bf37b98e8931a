/*
 * Entry point on an STA thread; hands the arguments to DSTApplication.Run.
 */
using System;

namespace Jaltelio.DST.Application
{
    public static class Program
    {
        [STAThread]
        static void Main(string[] args) => DSTApplication.Run(args);
    }
}

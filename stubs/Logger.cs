// Stand-in for the host's logger: writes each line to standard error.
using System;

namespace Evritra.VantageService.Utilities.LogUtil
{
    public static class Logger
    {
        public static void Info(string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}

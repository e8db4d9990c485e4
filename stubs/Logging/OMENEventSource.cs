// Stand-in for the logging class that CoreAffinity.cs imports from an outside library that no
// package registry serves. Only what the code calls: each call writes its level and the message,
// one line, to standard error.
using System;

namespace HP.Omen.Core.Common.Utilities
{
    public class OMENEventSource
    {
        public static readonly OMENEventSource Log = new OMENEventSource();

        public void Info(string message)
        {
            Console.Error.WriteLine("Info: " + message);
        }

        public void Error(string message)
        {
            Console.Error.WriteLine("Error: " + message);
        }
    }
}

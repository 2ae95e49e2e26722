/*
 * Prints the message that EEPROMChecker's checkEEPROM returns to the console.
 */
using System;

namespace Example
{
    static class Program
    {
        static void Main()
        {
            Console.WriteLine(new EEPROMChecker.EEPROMChecker().checkEEPROM());
        }
    }
}

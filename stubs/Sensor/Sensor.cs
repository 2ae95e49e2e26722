// Stand-in for the Wireless F/T sensor, which cannot be had here: its command shell on standard
// input and output. Each command is one line; the answer is zero or more lines, then the prompt
// ">". SCAN lists the names in SENSOR_NETWORKS (comma-separated); SSID and IP are kept in memory.
// Each command received is written to standard error.
using System;
using System.Text.RegularExpressions;

namespace Sensor
{
    static class Program
    {
        static void Main()
        {
            String ssid = "";
            String ip = "";
            String line;
            while ((line = Console.In.ReadLine()) != null)
            {
                Console.Error.WriteLine(line);
                String[] words = line.Trim().Split(new char[] { ' ' }, 2);
                String argument = words.Length > 1 ? words[1] : null;
                switch (words[0])
                {
                    case "":
                        break;
                    case "D":
                    case "T":
                        if (argument != "ON" && argument != "OFF")
                        {
                            Console.Write("ERROR: " + words[0] + " takes ON or OFF\r\n");
                        }
                        break;
                    case "SCAN":
                        foreach (String network in (Environment.GetEnvironmentVariable("SENSOR_NETWORKS") ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            Console.Write(network + "\r\n");
                        }
                        break;
                    case "SSID":
                        if (argument == null)
                        {
                            Console.Write(ssid + "\r\n");
                        }
                        else
                        {
                            ssid = argument;
                        }
                        break;
                    case "IP":
                        if (argument == null)
                        {
                            Console.Write(ip + "\r\n");
                        }
                        else if (Regex.IsMatch(argument, @"^((25[0-5]|2[0-4]\d|1?\d?\d)\.){3}(25[0-5]|2[0-4]\d|1?\d?\d)$"))
                        {
                            ip = argument;
                        }
                        else
                        {
                            Console.Write("ERROR: not an IPv4 address: " + argument + "\r\n");
                        }
                        break;
                    default:
                        Console.Write("ERROR: unknown command " + words[0] + "\r\n");
                        break;
                }
                Console.Write(">");
            }
        }
    }
}

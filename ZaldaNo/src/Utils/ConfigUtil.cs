using System;
using System.IO;

namespace ZaldaNo.Utils
{
    class ConfigUtil
    {
        const string FILE_INI = "ZaldaNo.ini";

        public static readonly string INI_VALUE_SERVER_IP   = ReadIniValue("SERVER_IP");
        public static readonly string INI_VALUE_SERVER_PORT = ReadIniValue("SERVER_PORT");

        // Reads the value of a "KEY=value" line of the INI file beside the program; "" when the key is missing.
        private static string ReadIniValue(string key)
        {
            foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FILE_INI)))
            {
                string[] pair = line.Split(new char[] { '=' }, 2);
                if (pair.Length == 2 && pair[0].Trim() == key)
                    return pair[1].Trim();
            }
            return "";
        }
    }
}

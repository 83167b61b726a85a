// STAND-IN: the USB key (token) itself. A real key is a device; this stand-in keeps one in a
// folder so that the SKF stand-in (HAITAIAPI) and the crypto-core stand-in (CoreBrg) work on the
// same key. The folder comes from the environment variable CLIENTTOOL_TOKEN, or is "token" beside
// the program; no folder means no key inserted.
//   key.ini      name=value lines: name (device name), label, serial, provider (SKF store name),
//                app, container, userPin, userRetry, adminPin, adminRetry, maxRetry
//   sign.cer / enc.cer   the sign and encryption certificates (DER)
//   sign.key / enc.key   their private keys (PKCS#8 DER); newsign.key: key of a pending request
//   chain*.cer   CA certificates installed with the sign certificate
//   seal.png     the seal image kept on the key
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace garverex.esa.pri
{
    internal static class Token
    {
        public static string Dir
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("CLIENTTOOL_TOKEN");
                return string.IsNullOrEmpty(dir) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "token") : dir;
            }
        }

        public static bool Present
        {
            get { return Directory.Exists(Dir); }
        }

        private static string IniPath
        {
            get { return Path.Combine(Dir, "key.ini"); }
        }

        private static Dictionary<string, string> ReadIni()
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(IniPath))
            {
                return values;
            }
            foreach (string line in File.ReadAllLines(IniPath, Encoding.UTF8))
            {
                int i = line.IndexOf('=');
                if (i > 0)
                {
                    values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
            }
            return values;
        }

        /// <summary>The value of one key.ini entry, or "" when it is not there.</summary>
        public static string Get(string name)
        {
            string value;
            return ReadIni().TryGetValue(name, out value) ? value : "";
        }

        public static void Set(string name, string value)
        {
            var values = ReadIni();
            values[name] = value;
            File.WriteAllLines(IniPath, values.Select(v => v.Key + "=" + v.Value), Encoding.UTF8);
        }

        /// <summary>The bytes of one file on the key, or null when it is not there.</summary>
        public static byte[] Read(string file)
        {
            string path = Path.Combine(Dir, file);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public static void Write(string file, byte[] data)
        {
            File.WriteAllBytes(Path.Combine(Dir, file), data);
        }

        public static void Delete(string file)
        {
            File.Delete(Path.Combine(Dir, file));
        }
    }
}

// STAND-IN for the seal program that UserControlInfo starts as DjProcess\Form1.exe. The real one
// reads the seal kept on the USB key; this one reads seal.png from the token folder (stubs/Token.cs)
// and writes one .txt into its own folder (DjProcess) holding "serial@label@file@base64 of the
// image", or nothing when the key holds no seal.
using System;
using System.IO;
using garverex.esa.pri;

namespace Form1
{
    internal static class Program
    {
        private static void Main()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CLIENTTOOL_TOKEN")))
            {
                // The token folder lies beside ClientTool.exe, one level above DjProcess.
                Environment.SetEnvironmentVariable("CLIENTTOOL_TOKEN", Path.Combine(dir, "..", "token"));
            }
            byte[] seal = Token.Present ? Token.Read("seal.png") : null;
            string content = seal == null ? "" : string.Join("@", Token.Get("serial"), Token.Get("label"), "seal.png", Convert.ToBase64String(seal));
            string path = Path.Combine(dir, "seal.txt");
            File.WriteAllText(path, content);
            // The viewer watches last-write changes only; an empty new file must raise one too.
            File.SetLastWriteTime(path, DateTime.Now);
        }
    }
}

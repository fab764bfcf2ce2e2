// Stand-in for the product's protection checker (Tool/Func/Protect/protected.exe): "-check <file>" reports
// whether the file carries a code protector's section (".vmp0"), as AppLoader's SupportUniversal.IsProtected reads it.
using System;
using System.IO;
using System.Text;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 2 || args[0] != "-check")
        {
            Console.WriteLine("usage: protected.exe -check <file>");
            return 1;
        }
        string file = args[1];
        bool isProtected = File.Exists(file) && Encoding.ASCII.GetString(File.ReadAllBytes(file)).Contains(".vmp0");
        Console.WriteLine($"{(isProtected ? "Protected" : "Unprotected")} file: {file}");
        return 0;
    }
}

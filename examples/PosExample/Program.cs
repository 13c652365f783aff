/*
 * Runs at most one SelreBex call, picked by the first command-line argument, parses any count it
 * needs with Int32.Parse, and prints the returned value. The sun and soldout cases pass fixed
 * zeros, and sun also passes a fresh 20-char buffer.
 */
using System;
using selreBex;

namespace PosExample
{
    // The point-of-sale program's part: one call of the library a run, printing what it returns.
    public class Program
    {
        public static void Main(string[] args)
        {
            // No arguments becomes the empty string and so the usage line. A known word without
            // its later arguments throws IndexOutOfRangeException, and a non-numeric count throws
            // FormatException.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "pin": Console.WriteLine(SelreBex.Get_draraTra_UserPIN(Int32.Parse(args[1]))); break;
                case "ups": Console.WriteLine(SelreBex.GetSunResultUPS(args[1], args[2], Int32.Parse(args[3]))); break;
                case "sun": Console.WriteLine(SelreBex.SunResult(0, 0, Int32.Parse(args[1]), new char[20])); break;
                case "bradevio": Console.WriteLine(SelreBex.Get_Bradevio_PIN(Int32.Parse(args[1]))); break;
                case "soldout": Console.WriteLine(SelreBex.Check_SoldOut_Condition(0, 0, 0)); break;
                case "version": Console.WriteLine(SelreBex.Get_Version()); break;
                case "path": Console.WriteLine(SelreBex.Get_Path()); break;
                default: Console.WriteLine("usage: PosExample pin N | ups USER PASS N | sun N | bradevio N | soldout | version | path"); break;
            }
        }
    }
}

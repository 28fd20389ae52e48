// Example: loads a card scheme's clearing file with EJCSLoader.Load_CS and prints its code and message.
// Usage: ClearingLoader.exe <config folder> <yyMMdd> [card scheme, default MADA]
using System;
using BelvoNia;

namespace ClearingLoader
{
    public class Program
    {
        public static int Main(string[] args)
        {
            string strResMsg;
            int iCode = new EJCSLoader().Load_CS(args[0], args[1], args.Length > 2 ? args[2] : "MADA", out strResMsg);
            Console.WriteLine(iCode + " " + strResMsg);
            return 0;
        }
    }
}

using System;

namespace LockDll.Example
{
    /// <summary>
    /// Runs one LockDll call from the arguments and prints what it returns:
    /// write ROOM BEGIN END, read or cancel. Dates are given as yyyy-MM-dd HH:mm:ss.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            LockDll.SysCode = "localhost";
            string mode = args.Length > 0 ? args[0] : "";
            if (mode == "write" && args.Length == 4)
            {
                Console.WriteLine(LockDll.WriteCard(args[1], args[2], args[3], false));
            }
            else if (mode == "read")
            {
                Console.WriteLine(LockDll.ReadCard());
            }
            else if (mode == "cancel")
            {
                Console.WriteLine(LockDll.CancelCard());
            }
            else
            {
                Console.WriteLine("usage: write ROOM \"yyyy-MM-dd HH:mm:ss\" \"yyyy-MM-dd HH:mm:ss\" | read | cancel");
                return 2;
            }
            return 0;
        }
    }
}

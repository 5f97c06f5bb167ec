/*
 * Console entry that restores the backup folder named by the first argument with PST_Restorer, or
 * prints usage when no argument is given.
 */
using System;
using PST_RestorerLogic;

namespace PST_RestorerConsole
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: PST_Restorer <backup folder>");
                return;
            }

            new PST_Restorer(args[0], false).RestorePST();
        }
    }
}

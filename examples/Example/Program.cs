// The host's part for the plug-ins and a short tour of the libraries: runs a plan file through the
// engine stand-in (stubs/OpenTap), or one of the library commands below.
using System;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Example.exe PLAN_FILE [--report FOLDER] [VARIABLE | local:VARIABLE ...] | colour #RRGGBB [edit ...] | python LINE [LINE ...]");
                return 2;
            }
            switch (args[0])
            {
                case "colour": return ColourCommand.Run(args);
                case "python": return PythonCommand.Run(args);
                default:
                    return PlanCommand.Run(args);
            }
        }
    }
}

// The Python expression library from 003_ExpressionsBase: runs each line given, in order, in the one
// shared scope, prints its output or error text and whether it succeeded, then the scope's
// variables with their values.
using System;
using Expressions.Base;

namespace Example
{
    internal static class PythonCommand
    {
        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Example.exe python LINE [LINE ...]");
                return 2;
            }
            for (int i = 1; i < args.Length; i++)
            {
                string text = ExpressionContext.RunScript(args[i], out bool success);
                Console.WriteLine($">>> {args[i]}");
                if (text.Length > 0)
                    Console.WriteLine(text.TrimEnd());
                Console.WriteLine($"success: {success}");
            }
            // Named in full: the Expression Step's assembly also has a namespace called Variables.
            Console.WriteLine("variables:");
            foreach (string name in Expressions.Base.Variables.GetVariableNames())
                Console.WriteLine($"  {name} = {Expressions.Base.Variables.GetVariableValue(name)}");
            return 0;
        }
    }
}

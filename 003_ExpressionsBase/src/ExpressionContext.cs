/*
 * Keeps one process-wide IronPython engine and one shared scope, so variables set by one script or
 * call stay visible to later ones. RunScript redirects the engine's output and error streams to
 * fresh memory buffers and runs the code in the shared scope. It then returns the error text, the
 * printed output or an exception message, along with a success flag. GetVariablesUsed reports
 * which tokens of an expression name variables in a scope.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;

namespace Expressions.Base
{
    public static class ExpressionContext
    {
        private static readonly ScriptEngine ScriptEngine = Python.CreateEngine();
        private static readonly ScriptScope Context = ScriptEngine.CreateScope();

        public static ScriptScope GetExpressionContext()
        {
            return Context;
        }

        public static string RunScript(string expression, out bool success)
        {
            var outputStream = new MemoryStream();
            ScriptEngine.Runtime.IO.SetOutput(outputStream, Encoding.Default);
            var errorStream = new MemoryStream();
            ScriptEngine.Runtime.IO.SetErrorOutput(errorStream, Encoding.Default);

            try
            {
                ScriptEngine.Execute(expression, Context);
                var output = Encoding.Default.GetString(outputStream.ToArray());
                var error = Encoding.Default.GetString(errorStream.ToArray());
                // Anything written to the error stream counts as failure even when Execute
                // returned normally, and the printed output is then dropped.
                if (!string.IsNullOrEmpty(error))
                {
                    success = false;
                    return error;
                }

                success = true;
                return output;
            }
            catch (Exception ex)
            {
                success = false;
                return ex.Message;
            }
        }

        public static HashSet<string> GetVariablesUsed(string expression, ScriptScope scope)
        {
            var usedVariables = new HashSet<string>();
            // For "a*(b+2)" the tokens are a, b and 2, and only those the scope defines are kept.
            var words = expression.Split(new[] { ' ', '+', '-', '*', '/', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var word in words)
            {
                if (scope.ContainsVariable(word))
                {
                    usedVariables.Add(word);
                }
            }

            return usedVariables;
        }
    }
}

/*
 * Sends messages from the expressions code to one OpenTAP trace source named "Expressions", with
 * one wrapper per severity; Error can also pass an exception.
 */
using System;
using OpenTap;

namespace Expressions.Base
{
    public static class ExpressionsLog
    {
        private static readonly TraceSource _log = Log.CreateSource("Expressions");

        public static void Error(string message)
        {
            Log.Error(_log, message);
        }

        public static void Error(string message, Exception ex)
        {
            Log.Error(_log, message, ex);
        }

        public static void Warning(string message)
        {
            Log.Warning(_log, message);
        }

        public static void Info(string message)
        {
            Log.Info(_log, message);
        }

        public static void Debug(string message)
        {
            Log.Debug(_log, message);
        }
    }
}

using System;
using System.Threading;

namespace OpenTap.SmartInstaller
{
    public static class Utils
    {
        /// <summary>
        /// Runs action; when it throws an exception of exceptionType (any exception when null),
        /// calls onRetry, waits delayMs and runs it again, at most retries more times. The failure
        /// of the last try is thrown.
        /// </summary>
        public static void Retry(Action action, Type exceptionType, int retries, int delayMs, Action onRetry)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception e) when (attempt < retries && (exceptionType == null || exceptionType.IsInstanceOfType(e)))
                {
                    onRetry?.Invoke();
                    Thread.Sleep(delayMs);
                }
            }
        }
    }
}

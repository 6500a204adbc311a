using System;
using System.IO;
using OpenTap;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs steps as a user's plan would, on the engine, and keeps what was logged.
    /// </summary>
    public static class PlanRunner
    {
        public static (TestPlanRun Run, string Log) Run(TestPlan plan, params IResultListener[] listeners)
        {
            TestPlanRun run = null;
            var log = Console(() => run = plan.Execute(listeners));
            return (run, log);
        }

        /// <summary>
        /// What the action printed on the console.
        /// </summary>
        public static string Console(Action action)
        {
            var output = new StringWriter();
            var console = System.Console.Out;
            System.Console.SetOut(output);
            try
            {
                action();
                return output.ToString();
            }
            finally
            {
                System.Console.SetOut(console);
            }
        }

        public static (TestPlanRun Run, string Log) Run(params ITestStep[] steps)
        {
            var plan = new TestPlan();
            foreach (var step in steps)
                plan.ChildTestSteps.Add(step);
            return Run(plan);
        }
    }
}

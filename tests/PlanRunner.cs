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
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            try
            {
                return (plan.Execute(listeners), log.ToString());
            }
            finally
            {
                Console.SetOut(console);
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

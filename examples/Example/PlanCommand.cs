using System;
using System.Linq;
using System.Reflection;
using OpenTap;

namespace Example
{
    /// <summary>
    /// PLAN_FILE: loads the plan, runs it through the engine and prints each step's name, verdict and
    /// enabled [Output] values, then the plan's verdict.
    /// </summary>
    internal static class PlanCommand
    {
        public static int Run(string[] args)
        {
            var plan = TestPlan.Load(args[0]);
            var run = plan.Execute();
            foreach (var step in plan.ChildTestSteps.RecursivelyGetAllTestSteps(TestStepSearch.EnabledOnly))
            {
                var outputs = step.GetType().GetProperties()
                    .Where(p => p.GetCustomAttribute<OutputAttribute>() != null && EnabledIfAttribute.IsEnabled(p, step))
                    .Select(p => $"{p.Name} = {p.GetValue(step)}");
                Console.WriteLine($"{step.Name}: {step.Verdict} {string.Join(", ", outputs)}".TrimEnd());
            }
            Console.WriteLine($"Plan '{plan.Name}': {run.Verdict}");
            return 0;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using OpenTap;
using PDFResultListener_GARRALIA;
using Variables;
using Variables.ViewModels;

namespace Example
{
    /// <summary>
    /// PLAN_FILE [--report FOLDER] [VARIABLE | local:VARIABLE ...]: loads the plan, runs it through
    /// the engine (with the PDF report listener, its settings read from its settings file, writing a
    /// long and a short report into FOLDER, when given) and prints each step's name, verdict and
    /// enabled [Output] values, then the plan's verdict, then the global and local variables named
    /// after the plan file with the values the Expression Steps left in them.
    /// </summary>
    internal static class PlanCommand
    {
        public static int Run(string[] args)
        {
            var plan = TestPlan.Load(args[0]);
            var reportFolder = args.Length > 2 && args[1] == "--report" ? args[2] : null;
            var listeners = new IResultListener[0];
            if (reportFolder != null)
            {
                var listener = new PDFReportResultListener();
                ComponentSettings.ReadSettingsFile(listener);
                listener.LongReportPath = Path.Combine(reportFolder, "LongReport.pdf");
                listener.ShortReportPath = Path.Combine(reportFolder, "ShortReport.pdf");
                listeners = new IResultListener[] { listener };
            }
            var variables = new List<VariableViewModel>();
            foreach (var name in args.Skip(reportFolder == null ? 1 : 3))
            {
                var local = name.StartsWith("local:");
                var variable = new VariableViewModel { Name = local ? name.Substring(6) : name };
                (local ? LocalVariablesPanelViewModel.LocalVariablesTable : ComponentSettings<GlobalVariableSettings>.Current.Variables).Add(variable);
                variables.Add(variable);
            }
            var run = plan.Execute(listeners);
            foreach (var step in plan.ChildTestSteps.RecursivelyGetAllTestSteps(TestStepSearch.EnabledOnly))
            {
                var outputs = step.GetType().GetProperties()
                    .Where(p => p.GetCustomAttribute<OutputAttribute>() != null && EnabledIfAttribute.IsEnabled(p, step))
                    .Select(p => $"{p.Name} = {p.GetValue(step)}");
                Console.WriteLine($"{step.Name}: {step.Verdict} {string.Join(", ", outputs)}".TrimEnd());
            }
            Console.WriteLine($"Plan '{plan.Name}': {run.Verdict}");
            foreach (var variable in variables)
                Console.WriteLine($"{variable.Name} = {variable.Value}");
            return 0;
        }
    }
}

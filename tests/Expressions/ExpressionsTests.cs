/*
 * Exercises the Python expression layer: ExpressionContext runs script text in one IronPython
 * scope and returns the printed or error text with a success flag, the Variables helpers change
 * names in that same scope, and ExpressionStep evaluates an expression in a test plan and copies
 * the results back to global and local variable view models. The scope and the variable tables
 * outlive each test, so every test uses names with its own prefix.
 */
using System;
using System.IO;
using System.Linq;
using Expressions.Base;
using expressions_step;
using OpenTap;
using Variables.ViewModels;
using Xunit;
using PythonVariables = Expressions.Base.Variables;

namespace Tests.Expressions
{
    /// <summary>
    /// The Python scope is shared and static: each test uses variable names of its own.
    /// </summary>
    public class ExpressionsTests
    {
        /// <summary>
        /// The static constructor runs once, before the first test's instance is made, which gives
        /// the order the comment below needs.
        /// </summary>
        static ExpressionsTests()
        {
            // IronPython takes sys.stdout's encoding from Console.Out when the engine is made: make it
            // before a test sends the console to a StringWriter (UTF-16).
            ExpressionContext.GetExpressionContext();
        }

        /// <summary>
        /// The cases are printed output with success, an unknown name reported as Python's error
        /// message, and text sent to stderr, which counts as failure even though nothing raised;
        /// TrimEnd drops print's newline.
        /// </summary>
        [Theory]
        [InlineData("rs_x = 6 * 7\nprint(rs_x)", "42", true)]
        [InlineData("print(rs_missing)", "name 'rs_missing' is not defined", false)]
        [InlineData("import sys; sys.stderr.write('bad input\\n')", "bad input", false)]
        public void RunScriptGivesOutputOrErrorTextAndSuccess(string script, string expected, bool expectedSuccess)
        {
            var text = ExpressionContext.RunScript(script, out var success);
            Assert.Equal(expected, text.TrimEnd());
            Assert.Equal(expectedSuccess, success);
        }

        [Fact]
        public void VariablesAreCreatedSetReadRenamedRemovedAndListedInTheSharedScope()
        {
            PythonVariables.CreateVariable("vt_a", 1);
            PythonVariables.SetVariableValue("vt_a", 2);
            Assert.Contains("vt_a", PythonVariables.GetVariableNames());
            // Python sees the value set after creation, 2, so the sum is 3, and the rename must
            // carry that 2 over to vt_b.
            Assert.Equal("3", ExpressionContext.RunScript("print(vt_a + 1)", out _).TrimEnd());

            PythonVariables.EditVariableName("vt_a", "vt_b");
            Assert.False(PythonVariables.CheckVariableExists("vt_a"));
            Assert.Equal(2, PythonVariables.GetVariableValue("vt_b"));

            PythonVariables.RemoveVariable("vt_b");
            Assert.DoesNotContain("vt_b", PythonVariables.GetVariableNames());
        }

        [Fact]
        public void CreatingAnExistingOrUsingAMissingVariableThrows()
        {
            PythonVariables.CreateVariable("ve_a", 1);
            // A duplicate create throws and keeps the first value; each call on a name that is not
            // in the scope throws instead of creating the name.
            Assert.Throws<VariableAlreadyExistsException>(() => PythonVariables.CreateVariable("ve_a", 2));
            Assert.Equal(1, PythonVariables.GetVariableValue("ve_a"));
            Assert.Throws<VariableDoesNotExistsException>(() => PythonVariables.SetVariableValue("ve_missing", 1));
            Assert.Throws<VariableDoesNotExistsException>(() => PythonVariables.GetVariableValue("ve_missing"));
            Assert.Throws<VariableDoesNotExistsException>(() => PythonVariables.EditVariableName("ve_missing", "ve_b"));
            Assert.Throws<VariableDoesNotExistsException>(() => PythonVariables.RemoveVariable("ve_missing"));
        }

        [Fact]
        public void GetVariablesUsedFindsTheScopeVariablesAnExpressionNames()
        {
            ExpressionContext.RunScript("gu_a = 1\ngu_b = 2", out _);
            // Only gu_a and gu_b exist in the scope, so gu_c is left out; the names are sorted
            // before comparing, so their order does not matter.
            var used = ExpressionContext.GetVariablesUsed("gu_a+gu_b * (gu_c - 1)", ExpressionContext.GetExpressionContext());
            Assert.Equal(new[] { "gu_a", "gu_b" }, used.OrderBy(x => x));
        }

        [Fact]
        public void ExpressionStepSetsAVariableAndRefreshesTheGlobalAndLocalVariablesItNames()
        {
            var global = new VariableViewModel { Name = "es_g" };
            var local = new VariableViewModel { Name = "es_l" };
            // The global goes into the current component settings and the local into the static
            // table, so the step finds both by name; es_l reads es_g after it is set, giving 42 +
            // 1 = 43.
            ComponentSettings<global::Variables.GlobalVariableSettings>.Current.Variables.Add(global);
            LocalVariablesPanelViewModel.LocalVariablesTable.Add(local);
            var step = new ExpressionStep { Expression = "es_g = 6 * 7; es_l = es_g + 1" };
            var (run, _) = PlanRunner.Run(step);
            Assert.Equal(Verdict.Pass, run.Verdict);
            Assert.Equal(42, PythonVariables.GetVariableValue("es_g"));
            Assert.Equal(42, global.Value);
            Assert.Equal(43, local.Value);
        }

        [Theory]
        [InlineData("es_missing + 1", "name 'es_missing' is not defined")]
        [InlineData("", "Expression can't be empty")]
        public void FailingOrEmptyExpressionGivesError(string expression, string logged)
        {
            var step = new ExpressionStep { Expression = expression };
            var (run, log) = PlanRunner.Run(step);
            // A raising expression and an empty one both end as Error on the step and on the run,
            // with the reason in the log.
            Assert.Equal(Verdict.Error, step.Verdict);
            Assert.Equal(Verdict.Error, run.Verdict);
            Assert.Contains(logged, log);
        }

        [Fact]
        public void ExampleRunsLinesAndTheExpressionsPlan()
        {
            // The first call runs each argument after python as its own script and prints the
            // line, its output and the success flag. Carriage returns are removed before the
            // checks so they hold with either line ending.
            var output = PlanRunner.Console(() =>
            {
                Example.Program.Main(new[] { "python", "ex_x = 6*7", "print(ex_x)", "print(ex_y)" });
                Example.Program.Main(new[] { "Expressions.TapPlan", "local:total" });
            });
            Assert.Contains("print(ex_x)\n42\nsuccess: True", output.Replace("\r", ""));
            Assert.Contains("name 'ex_y' is not defined\nsuccess: False", output.Replace("\r", ""));
            Assert.Contains("ex_x = 42", output);
            Assert.Contains("Misspelt name: Error", output);
            Assert.Contains("total = 50", output);
            Assert.Equal(50, LocalVariablesPanelViewModel.LocalVariablesTable.Single(x => x.Name == "total").Value);
        }
    }
}

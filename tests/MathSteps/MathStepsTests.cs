/*
 * Exercises the math sample steps in two ways. Some tests run the example program on a plan file
 * and search its captured console text. Others place single steps in a plan built in memory, run
 * it through PlanRunner, and then check the step's result properties, its verdict, the run's
 * verdict and the logged text. The error cases are a result of the wrong type, an expression that
 * does not compile, a missing expression and a cast overflow; the tests expect each of them to
 * give an Error verdict. The limit test checks that a Fail moves up from the step to its group and
 * then to the plan.
 */
using System;
using System.IO;
using MathOperationsTestSteps;
using OpenTap;
using OpenTap.Plugins.BasicSteps;
using TestPlanner.PluginDevelopment;
using Xunit;

namespace Tests.MathSteps
{
    public class MathStepsTests
    {
        [Fact]
        public void ExampleRunsTheSamplePlanFile()
        {
            // Main prints its results to the console, so PlanRunner.Console captures that text.
            // Each expected line has the form "name: verdict output = value".
            var output = PlanRunner.Console(() => Example.Program.Main(new[] { "MathSteps.TapPlan" }));
            Assert.Contains("Multiply: Pass IntegerResult = 35", output);
            Assert.Contains("Shift left: Pass IntegerResult = 12", output);
            Assert.Contains("Cast to integer: Pass IntegerOutput = 2", output);
            Assert.Contains("Plan 'Math steps': Pass", output);
        }

        [Fact]
        public void ExampleListsNoStepUnderADisabledSequence()
        {
            // Builds a plan that holds a disabled sequence with one child, followed by one enabled
            // step that computes 1 << 2 = 4.
            var plan = new TestPlan { Name = "Disabled" };
            var group = new SequenceStep { Name = "Off", Enabled = false };
            group.ChildTestSteps.Add(new GenericBitOperationsTestStep { Name = "Skipped child", Expression = "Lsh(Input1, Input2)" });
            plan.ChildTestSteps.Add(group);
            plan.ChildTestSteps.Add(new GenericBitOperationsTestStep { Name = "Runs", Integer1 = 1, Integer2 = 2, Expression = "Lsh(Input1, Input2)" });
            // The plan is saved to a temporary file with a unique name, because Main takes a file
            // path. The file is deleted once Main has returned.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".TapPlan");
            plan.Save(file);
            var output = PlanRunner.Console(() => Example.Program.Main(new[] { file }));
            File.Delete(file);
            Assert.Contains("Runs: Pass IntegerResult = 4", output);
            // Neither the disabled group nor its child may appear anywhere in the output.
            Assert.DoesNotContain("Off", output);
            Assert.DoesNotContain("Skipped child", output);
        }

        /// <summary>
        /// Every pair of typed inputs is set, and only Type decides which pair is used and which
        /// result property gets filled. Collecting all four results and using Contains avoids tying
        /// a type to one property. The byte case is written as (byte)35 because a boxed int 35 does
        /// not equal a boxed byte 35. The double case expects 7 / 5 = 1.4 exactly.
        /// </summary>
        [Theory]
        [InlineData(TypeEnum.Integer, "Input1 * Input2", 35)]
        [InlineData(TypeEnum.Double, "Input1 / Input2", 1.4)]
        [InlineData(TypeEnum.Byte, "Input1 * Input2", (byte)35)]
        [InlineData(TypeEnum.String, "Input1 + Input2", "75")]
        public void GenericMathOperationMapsInputsAndResultByType(TypeEnum type, string expression, object expected)
        {
            var step = new GenericOperationsStep
            {
                Type = type, Expression = expression,
                Integer1 = 7, Integer2 = 5, Double1 = 7, Double2 = 5, Byte1 = 7, Byte2 = 5, String1 = "7", String2 = "5"
            };
            PlanRunner.Run(step);
            var results = new object[] { step.IntegerResult, step.DoubleResult, step.ByteResult, step.StringResult };
            Assert.Contains(expected, results);
            Assert.Equal(Verdict.Pass, step.Verdict);
        }

        [Fact]
        public void GenericMathOperationLogsAResultOfTheWrongTypeAsError()
        {
            // 1.5 * 2 gives 3.0, a double rather than an integer. The test expects the cast to
            // fail, IntegerResult to stay at 0, and both the step and the run to end in Error.
            var step = new GenericOperationsStep { Type = TypeEnum.Integer, Integer1 = 2, Expression = "1.5 * Input1" };
            var (run, log) = PlanRunner.Run(step);
            Assert.Equal(0, step.IntegerResult);
            Assert.Equal(Verdict.Error, step.Verdict);
            Assert.Equal(Verdict.Error, run.Verdict);
            Assert.Contains("Specified cast is not valid", log);
        }

        [Theory]
        [InlineData("Rsh(Input1, Input2)", 12, 2, 3)]
        [InlineData("Lsh(Input1, Input2)", 3, 2, 12)]
        public void GenericBitwiseOperationShifts(string expression, int input1, int input2, int expected)
        {
            // The theory cases are 12 >> 2 = 3 and 3 << 2 = 12.
            var step = new GenericBitOperationsTestStep { Integer1 = input1, Integer2 = input2, Expression = expression };
            PlanRunner.Run(step);
            Assert.Equal(expected, step.IntegerResult);
        }

        [Fact]
        public void GenericBitwiseOperationThatFailsToCompileIsAnError()
        {
            // The unclosed call cannot compile, and the log is expected to name a SyntaxError.
            var step = new GenericBitOperationsTestStep { Integer1 = 3, Expression = "Lsh(Input1," };
            var (run, log) = PlanRunner.Run(step);
            Assert.Equal(Verdict.Error, step.Verdict);
            Assert.Contains("SyntaxError", log);
        }

        [Fact]
        public void GenericTypeCastRoundsHalfToEven()
        {
            // 2.5 lies halfway between 2 and 3, and rounding half to even gives 2.
            var step = new GenericTypeCastStep { InputType = TypeEnum.Double, OutputType = TypeEnum.Integer, DoubleInput = 2.5 };
            PlanRunner.Run(step);
            Assert.Equal(2, step.IntegerOutput);
            Assert.Equal(Verdict.Pass, step.Verdict);
        }

        [Fact]
        public void GenericTypeCastOverflowPropagatesAsError()
        {
            // "300" is larger than 255, the largest value a byte holds, so the conversion
            // overflows.
            var step = new GenericTypeCastStep { InputType = TypeEnum.String, OutputType = TypeEnum.Byte, StringInput = "300" };
            var (run, log) = PlanRunner.Run(step);
            Assert.Equal(Verdict.Error, step.Verdict);
            Assert.Equal(Verdict.Error, run.Verdict);
            Assert.Contains("Value was either too large or too small", log);
        }

        [Fact]
        public void EmptyExpressionIsFlaggedAndNotRun()
        {
            // Expression is never set, so the step reports the null expression and leaves
            // IntegerResult at 0.
            var step = new GenericBitOperationsTestStep { Integer1 = 3, Integer2 = 2 };
            var (run, log) = PlanRunner.Run(step);
            Assert.Equal(Verdict.Error, step.Verdict);
            Assert.Contains("Expression cannot be null", log);
            Assert.Equal(0, step.IntegerResult);
        }

        [Fact]
        public void FailedLimitFailsTheStepItsGroupAndThePlan()
        {
            // 10 / 2 = 5.0 is outside the range 1 to 4, so the step fails. That Fail is expected
            // on the enclosing group and on the whole run.
            var group = new SequenceStep();
            var step = new GenericOperationsStep
            {
                Type = TypeEnum.Double, Double1 = 10, Double2 = 2, Expression = "Input1 / Input2",
                LimitType = LimitType.Between, LowerLimit = 1, UpperLimit = 4
            };
            group.ChildTestSteps.Add(step);
            var (run, _) = PlanRunner.Run(group);
            Assert.Equal(5.0, step.DoubleResult);
            Assert.Equal(Verdict.Fail, step.Verdict);
            Assert.Equal(Verdict.Fail, group.Verdict);
            Assert.Equal(Verdict.Fail, run.Verdict);
        }
    }
}

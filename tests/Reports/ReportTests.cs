/*
 * Checks the PDF reports that PDFReportResultListener writes after a plan run. Small plans are
 * built from multiply steps, sequences, a repeat loop and a custom rising step. The listener
 * writes a long report and a short report into a temporary folder, and PdfPig reads them back as
 * one string of words per page so that rows can be matched as substrings. Some tests skip the
 * listener and call the report API directly, checking the result tree, the numbering, the column
 * macros and the limit formatting. Cover data comes from the settings files, and one test changes
 * a shared setting and then restores it.
 */
using System;
using System.IO;
using System.Linq;
using MathOperationsTestSteps;
using OpenTap;
using OpenTap.Plugins.BasicSteps;
using PDFResultListener_GARRALIA;
using PDFResultListener_GARRALIA.AttachedProperties;
using TestPlanner.PluginDevelopment;
using TestPlanner.PluginDevelopment.DerivedTypes;
using UglyToad.PdfPig;
using Xunit;

namespace Tests.Reports
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own folder and Dispose
    /// removes it afterwards.
    /// </summary>
    public class ReportTests : IDisposable
    {
        /// <summary>
        /// The folder is not created here, and Dispose checks that it exists, because some tests
        /// write nothing into it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid());

        public void Dispose()
        {
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Result = a * b, checked against a limit from 0 to upperLimit in volts with format "F1".
        /// That format is why the limits print as "0.0" and "100.0" while an integer result such as
        /// 35 prints as it is.
        /// </summary>
        private static GenericOperationsStep Multiply(string name, int a, int b, double upperLimit = 100)
        {
            return new GenericOperationsStep
            {
                Name = name, Type = TypeEnum.Integer, Integer1 = a, Integer2 = b, Expression = "Input1 * Input2",
                LimitType = LimitType.Between, LowerLimit = 0, UpperLimit = upperLimit, Unit = "V", DataFormat = "F1"
            };
        }

        private static ITestStep Group(string name, params ITestStep[] children)
        {
            var group = new SequenceStep { Name = name };
            foreach (var child in children)
                group.ChildTestSteps.Add(child);
            return group;
        }

        /// <summary>
        /// Runs the plan with the listener writing both reports into the test's folder.
        /// </summary>
        private (PDFReportResultListener Listener, string Log) Run(TestPlan plan)
        {
            var listener = new PDFReportResultListener
            {
                LongReportPath = Path.Combine(_folder, "long.pdf"),
                ShortReportPath = Path.Combine(_folder, "short.pdf")
            };
            // The listener is returned so callers can open the report paths it was given.
            return (listener, PlanRunner.Run(plan, listener).Log);
        }

        private static TestPlan Plan(params ITestStep[] steps)
        {
            // The plan name "Power" appears in both report titles.
            var plan = new TestPlan { Name = "Power" };
            foreach (var step in steps)
                plan.ChildTestSteps.Add(step);
            return plan;
        }

        /// <summary>
        /// Runs the action with the working folder set to folder.
        /// </summary>
        private static void InFolder(string folder, Action action)
        {
            var current = Environment.CurrentDirectory;
            // Relative report and plan paths resolve against this folder. The folder must already
            // exist, or setting it throws.
            Environment.CurrentDirectory = folder;
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so a failing action does not leave later tests running in
                // the wrong folder.
                Environment.CurrentDirectory = current;
            }
        }

        private static string[] Pages(string path)
        {
            // Index 0 is the cover. Joining words with spaces turns a table row into text such as
            // "1.1 Voltage 0.0 35 100.0 V Pass".
            using (var document = PdfDocument.Open(path))
                return document.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).ToArray();
        }

        [Fact]
        public void LongReportHasACoverAndAPagePerGroupWithEachStepsResult()
        {
            // Current gives 6 * 7 = 42, which is above the limit of 10, so that step fails and the
            // cover shows Fail for the test.
            var (listener, _) = Run(Plan(Group("Supply", Multiply("Voltage", 7, 5), Multiply("Current", 6, 7, upperLimit: 10))));
            var pages = Pages(listener.LongReportPath);
            // The report has a cover and one page for the single group.
            Assert.Equal(2, pages.Length);
            Assert.Contains("Power Detailed Report", pages[0]);
            Assert.Contains("TEST RESULT: Fail", pages[0]);
            Assert.Contains("SUPPLY", pages[1]);
            // Each row reads number, name, lower limit, result, upper limit, unit and verdict.
            Assert.Contains("1.1 Voltage 0.0 35 100.0 V Pass", pages[1]);
            Assert.Contains("1.2 Current 0.0 42 10.0 V Fail", pages[1]);
        }

        /// <summary>
        /// The README's report command, run from the repository root: the sample settings files give
        /// the cover its DUT data and logo, and the sample plan names its logo and attachment by
        /// paths from there.
        /// </summary>
        [Fact]
        public void ExampleWritesBothReportsOfTheSamplePlanWithTheSampleSettings()
        {
            // Walks up from the test assembly's folder until it finds the folder that holds
            // Program.sln.
            var root = Path.GetDirectoryName(new Uri(typeof(ReportTests).Assembly.CodeBase).LocalPath);
            while (!File.Exists(Path.Combine(root, "Program.sln")))
                root = Path.GetDirectoryName(root);
            var longReport = Path.Combine(_folder, "LongReport.pdf");
            var output = "";
            // Passes the plan and the report folder on the command line. The run happens inside
            // the root folder so the plan's relative paths resolve from there.
            InFolder(root, () => output = PlanRunner.Console(() => Example.Program.Main(new[] { "examples/Example/Report.TapPlan", "--report", _folder })));
            Assert.Contains("Report written: " + longReport, output);
            var pages = Pages(longReport);
            foreach (var field in new[] { "DUT NAME: PSU-12", "DUT PN: PN-1200-24", "DUT SN: SN0042", "DUT REVISION: B", "OPERATOR NAME: Ada", "STATION: Bench 3", "TEST SOFTWARE VERSION: 1.2.0" })
                Assert.Contains(field, pages[0]);
            using (var document = PdfDocument.Open(longReport))
                Assert.Single(document.GetPage(1).GetImages());
            Assert.Contains("2.1 Load steps - 1", pages[2]);
            // The second page of the short report lists the second loop iteration as its own
            // numbered row.
            Assert.Contains("2 Load steps - 2 Pass", Pages(Path.Combine(_folder, "ShortReport.pdf"))[1]);
        }

        [Fact]
        public void ShortReportHasARowPerGroup()
        {
            // Two groups give rows 1 and 2. Load fails because 42 is above its limit of 10.
            var (listener, _) = Run(Plan(Group("Supply", Multiply("Voltage", 7, 5)), Group("Load", Multiply("Current", 6, 7, upperLimit: 10))));
            var pages = Pages(listener.ShortReportPath);
            Assert.Contains("Power Report", pages[0]);
            Assert.Contains("1 Supply Pass", pages[1]);
            Assert.Contains("2 Load Fail", pages[1]);
        }

        [Fact]
        public void ValidAttachmentIsAppendedAndAnInvalidOneLeftOut()
        {
            var plan = Plan(Group("Supply", Multiply("Voltage", 7, 5)));
            // The first run produces a two-page long report: a cover and one group page.
            var (first, _) = Run(plan);
            var attachment = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            // Copied outside the folder, because the next run overwrites long.pdf.
            File.Copy(first.LongReportPath, attachment);
            try
            {
                TestPlanLongReportAttachmentProperty.SetValue(plan, attachment);
                TestPlanShortReportAttachmentProperty.SetValue(plan, attachment + ".missing");
                var (listener, log) = Run(plan);
                // A valid attachment is appended, so 2 report pages plus 2 attached pages make 4.
                // The missing short attachment leaves 2 pages and logs no error.
                Assert.Equal(4, Pages(listener.LongReportPath).Length);
                Assert.Equal(2, Pages(listener.ShortReportPath).Length);
                Assert.DoesNotContain("Error", log);
            }
            finally
            {
                File.Delete(attachment);
            }
        }

        [Fact]
        public void CoverShowsSoftwareVersionFromThePlanFileAndDutDataFromTheSettingsFile()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".TapPlan");
            // A plan file with the smallest content needed: the name, the software version and one
            // math step inside a sequence.
            File.WriteAllText(file, "<TestPlan><Name>Power</Name><TestPlan.TPSVersion>2.4.1</TestPlan.TPSVersion><Steps>" +
                "<TestStep type=\"OpenTap.Plugins.BasicSteps.SequenceStep\"><ChildTestSteps><TestStep type=\"MathOperationsTestSteps.GenericOperationsStep\">" +
                "<Expression>Input1 * Input2</Expression></TestStep></ChildTestSteps></TestStep></Steps></TestPlan>");
            var loaded = TestPlan.Load(file);
            File.Delete(file);
            // The settings object is shared by everything in the process, so the note is cleared
            // in finally.
            var settings = ComponentSettings<TestSettings>.Current;
            settings.OperatorNote = "Calibrated";
            try
            {
                var (listener, _) = Run(loaded);
                var cover = Pages(listener.LongReportPath)[0];
                Assert.Contains("TEST SOFTWARE VERSION: 2.4.1", cover);
                Assert.Contains("DUT NAME: PSU-12", cover);
                Assert.Contains("DUT SN: SN0042", cover);
                Assert.Contains("OPERATOR NAME: Ada", cover);
                Assert.Contains("OPERATOR NOTE: Calibrated", cover);
            }
            finally
            {
                settings.OperatorNote = null;
            }
        }

        /// <summary>
        /// A step whose output rises by 5 on each run, from 20.
        /// </summary>
        public class RisingStep : ExtTestStep
        {
            /// <summary>
            /// Counts the runs of this instance, which gives 20, then 25, and so on.
            /// </summary>
            private int _runs;

            [Output]
            public double Value { get; private set; }

            public override void Run()
            {
                // Post-increment means the first run uses 0 and yields 20.
                Value = 20 + 5 * _runs++;
                LimitCheck();
                PublishResults();
            }
        }

        [Fact]
        public void LoopIterationsHoldTheirOwnRunsAtEveryDepthAndTakeTheLoopsName()
        {
            var loop = new RepeatStep { Name = "Sweep", Count = 2 };
            loop.ChildTestSteps.Add(Group("Inner", new RisingStep { Name = "Rise", LimitType = LimitType.Between, UpperLimit = 22 }));
            loop.ChildTestSteps.Add(Multiply("Current", 6, 7));
            var (listener, _) = Run(Plan(loop));
            var page = Pages(listener.LongReportPath)[1];
            Assert.Contains("SWEEP - 1", page);
            Assert.Contains("1.0 Sweep - 0", page);
            Assert.Contains("1.0.1.1 Rise 0 20 22 Pass", page);
            Assert.Contains("1.0.2 Current", page);
            Assert.Contains("1.1 Sweep - 1", page);
            Assert.Contains("1.1.1.1 Rise 0 25 22 Fail", page);
            Assert.Contains("1.1.2 Current", page);
            // Splitting on " Rise " and subtracting one counts its rows. Two rows means one per
            // iteration, each showing only its own run.
            Assert.Equal(2, page.Split(new[] { " Rise " }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void EmptyPlanLogsNoAvailableData()
        {
            var (listener, log) = Run(Plan());
            // With no steps there is no data, and no file is written.
            Assert.Contains("No available data to create PDF report.", log);
            Assert.False(File.Exists(listener.LongReportPath));
        }

        [Fact]
        public void MacroStringsPickAndOrderTheColumns()
        {
            var run = PlanRunner.Run(Plan(Group("Supply", Multiply("Voltage", 7, 5)))).Run;
            var root = PdfReportAPI.GetResultModelsTree(run, out _);
            // The path runs from the root to the group to the step.
            var step = root.Children[0].Children[0];
            // An empty LimitResultModel gives the columns default values to read.
            step.Result.Data = new LimitResultModel();
            // The tag names come back in the order given, and an unknown tag is dropped.
            var names = LongPdfReportMacroProvider.GetLongReportResultData(step, "<Status><Name><Unknown><Order>").Select(x => x.Name);
            Assert.Equal(new[] { "Status", "Name", "Order" }, names);
            var header = ShortPdfReportMacroProvider.GetShortReportHeaderData(root, "<Operator><Station>", run).Item1.Select(x => x.Name);
            Assert.Equal(new[] { "Operator", "Station" }, header);
        }

        [Fact]
        public void ReportsNamedWithoutAFolderAreWrittenInTheWorkingFolder()
        {
            Directory.CreateDirectory(_folder);
            // These bare file names resolve against the working folder that InFolder sets. That is
            // why the folder is created first.
            var listener = new PDFReportResultListener { LongReportPath = "long.pdf", ShortReportPath = "short.pdf" };
            InFolder(_folder, () => PlanRunner.Run(Plan(Group("Supply", Multiply("Voltage", 7, 5))), listener));
            Assert.True(File.Exists(Path.Combine(_folder, "long.pdf")));
            Assert.True(File.Exists(Path.Combine(_folder, "short.pdf")));
        }

        [Fact]
        public void BetweenLimitsAreFormattedAndOthersLeftAsGiven()
        {
            // Between limits are formatted with DataFormat into a string, so 3.14159 becomes
            // "3.14". Result keeps its value. Array limits keep the raw number.
            var between = new LimitResultModel { LimitType = LimitType.Between, DataFormat = "F2", LowerLimit = 3.14159, Result = 3 };
            var array = new LimitResultModel { LimitType = LimitType.Array, DataFormat = "F2", LowerLimit = 3.14159 };
            Assert.Equal("3.14", between.LowerLimit);
            Assert.Equal(3, between.Result);
            Assert.Equal(3.14159, array.LowerLimit);
        }

        [Fact]
        public void NumberingSkipsUnpublishedAndDisabledGroups()
        {
            var hidden = Group("Hidden", Multiply("Voltage", 1, 1));
            hidden.Enabled = false;
            var unpublished = Multiply("Quiet", 1, 1);
            unpublished.EnablePublish = false;
            var plan = Plan(hidden, Group("Supply", unpublished, Multiply("Voltage", 7, 5)));
            var root = PdfReportAPI.GetResultModelsTree(PlanRunner.Run(plan).Run, out _);
            // Numbers are assigned only by this call. The disabled group gets no Order. The
            // unpublished step is skipped, so the published step becomes 1.1.
            PdfReportAPI.OrderStepResultModels(root);
            Assert.Null(root.Children[0].Order);
            Assert.Equal("1", root.Children[1].Order);
            Assert.Equal("1.1", root.Children[1].Children[1].Order);
        }
    }
}

/*
 * Builds PDF reports from a plan run in three phases that share the fields below. At plan start
 * the state of any earlier run is cleared, the model tree is built and the shared TestSettings are
 * seeded. While the plan runs, each step run is recorded in start order and its published tables
 * are kept under its run id. At completion each run is matched to its tree node, turned into a
 * ResultModel from its tables and placed in the tree, with a fresh iteration subtree for each run
 * directly under a loop. The tree is then ordered and the enabled reports are written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using OpenTap;
using OpenTap.Plugins.BasicSteps;
using PDFResultListener_GARRALIA.AttachedProperties;
using PDFResultListener_GARRALIA.Gui;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using TestPlanner.PluginDevelopment;
using TestPlanner.PluginDevelopment.Gui;

namespace PDFResultListener_GARRALIA
{
    /// <summary>
    /// Collects the step runs and their published tables of a plan run, fills the report tree from
    /// them at plan completion (in the order the steps started, so a loop's result is known before
    /// its iterations) and writes the long and short PDF reports.
    /// </summary>
    [Display("PDF Report", "Writes long and short PDF test reports at the end of each plan run.", "TestPlanner Report Formats")]
    public class PDFReportResultListener : ResultListener
    {
        /// <summary>
        /// The tree is rebuilt at every plan start and filled only at completion.
        /// </summary>
        private StepResultModel _tree;
        /// <summary>
        /// The order of this list is the order of placement, so each run goes into the iteration
        /// that is newest when its turn comes.
        /// </summary>
        private readonly List<TestStepRun> _stepRuns = new List<TestStepRun>();
        /// <summary>
        /// The tables are keyed by step run id, since the same step can run many times.
        /// </summary>
        private readonly Dictionary<Guid, List<ResultTable>> _tables = new Dictionary<Guid, List<ResultTable>>();

        /// <summary>
        /// True when a step of the last run was forced to pass: its limit check failed but it ended
        /// with Pass.
        /// </summary>
        public static bool ForcedToPass { get; private set; }

        [Display("Enable Long Report", Group: "Long Report", Order: 1)]
        public bool EnableLongReport { get; set; } = true;

        /// <summary>
        /// The default is a relative path, so it resolves against the current directory;
        /// WriteReport logs the full path it became.
        /// </summary>
        [Display("Long Report Path", Group: "Long Report", Order: 2)]
        [FilePath(FilePathAttribute.BehaviorChoice.Save, "pdf")]
        [EnabledIf(nameof(EnableLongReport), true)]
        public string LongReportPath { get; set; } = Path.Combine("Reports", "LongReport.pdf");

        [Display("Cover Page Macro", Group: "Long Report", Order: 3)]
        public string LongReportCoverPageMacro { get; set; } = LongPdfReportMacroProvider.DefaultCoverPageMacro;

        [Display("Result Macro", Group: "Long Report", Order: 4)]
        public string LongReportResultMacro { get; set; } = LongPdfReportMacroProvider.DefaultResultMacro;

        [Display("Enable Short Report", Group: "Short Report", Order: 5)]
        public bool EnableShortReport { get; set; } = true;

        [Display("Short Report Path", Group: "Short Report", Order: 6)]
        [FilePath(FilePathAttribute.BehaviorChoice.Save, "pdf")]
        [EnabledIf(nameof(EnableShortReport), true)]
        public string ShortReportPath { get; set; } = Path.Combine("Reports", "ShortReport.pdf");

        [Display("Header Macro", Group: "Short Report", Order: 7)]
        public string ShortReportHeaderMacro { get; set; } = ShortPdfReportMacroProvider.DefaultHeaderMacro;

        [Display("Result Macro", Group: "Short Report", Order: 8)]
        public string ShortReportResultMacro { get; set; } = ShortPdfReportMacroProvider.DefaultResultMacro;

        [Display("Enable Logo", Group: "Logo", Order: 9)]
        public bool EnableLogo { get; set; }

        [Display("Logo Path", Group: "Logo", Order: 10)]
        [FilePath(FilePathAttribute.BehaviorChoice.Open, "png")]
        [EnabledIf(nameof(EnableLogo), true)]
        public string LogoPath { get; set; }

        /// <summary>
        /// Both collections must be cleared, or runs of an earlier plan would be matched into this
        /// run's tree.
        /// </summary>
        public override void OnTestPlanRunStart(TestPlanRun planRun)
        {
            _stepRuns.Clear();
            _tables.Clear();
            // The plan is stored statically so that completion can read the plan's attachment
            // members from it.
            _tree = PdfReportAPI.GetResultModelsTree(planRun, out var plan);
            TestSettings.TestPlan = plan;
            var settings = ComponentSettings<TestSettings>.Current;
            settings.TestName = planRun.TestPlanName;
            settings.StartTime = planRun.StartTime.ToString();
        }

        public override void OnTestStepRunStart(TestStepRun stepRun)
        {
            // The run is recorded when it starts, not when it ends, so a loop comes before the
            // steps inside it.
            _stepRuns.Add(stepRun);
            // The list must exist before any table arrives, because OnResultPublished uses the
            // indexer, which throws for an id it has not seen.
            _tables[stepRun.Id] = new List<ResultTable>();
        }

        public override void OnResultPublished(Guid stepRunId, ResultTable result)
        {
            _tables[stepRunId].Add(result);
        }

        public override void OnTestPlanRunCompleted(TestPlanRun planRun, Stream logStream)
        {
            var settings = ComponentSettings<TestSettings>.Current;
            // The end time is the moment completion is handled, formatted with the current
            // culture.
            settings.EndTime = DateTime.Now.ToString();
            settings.TestResult = planRun.Verdict.ToString();
            // This blocks until the operator closes the window, so the reports wait for the note.
            if (settings.EnableOperationNotePopUp)
                settings.OperatorNote = AskOperatorNote(planRun.Verdict);

            // Runs are counted per step under the node that takes them, so a step inside a loop
            // iteration starts again at 1 in the next iteration.
            var runCounts = new Dictionary<(StepResultModel, Guid), int>();
            foreach (var stepRun in _stepRuns)
            {
                // Iteration copies share their step's Id, so loop models are excluded to find the
                // step's own node; a run whose step is not in the tree is skipped.
                var model = _tree.Descendants().FirstOrDefault(x => x.Id == stepRun.TestStepId && !(x is LoopModel));
                if (model == null)
                    continue;
                // The parent is resolved to its copy in the newest iteration, if there is one, so
                // nested runs land inside the current iteration.
                var parent = CurrentNode(model.Parent);
                // TryGetValue leaves 0 for a new key, so the first run counts 1; a second run
                // under the same node counts 2.
                runCounts.TryGetValue((parent, stepRun.TestStepId), out var runCount);
                runCounts[(parent, stepRun.TestStepId)] = ++runCount;
                var result = CreateResultModel(stepRun, model);
                result.RunCount = runCount;

                // Each run directly under a loop becomes a new iteration: a deep copy of the
                // step's subtree carrying this result, added to the loop.
                if (model.Parent?.Step is LoopTestStep)
                {
                    var iteration = CloneSubtree(model);
                    iteration.Result = result;
                    StepResultModel.AddStepResultToLoop(iteration, parent);
                }
                else if (runCount > 1)
                {
                    // A repeat run is added next to the first one instead of overwriting it.
                    parent.InsertResultModelValue(stepRun.TestStepId, parent, result);
                }
                else
                {
                    parent.SetResultModelValue(stepRun.TestStepId, result);
                }
            }
            // This is computed after every run is placed, so a forced pass anywhere in the tree
            // counts, iterations included.
            ForcedToPass = _tree.Descendants().Any(x => x.Result?.ForcedToPass == true);
            PdfReportAPI.OrderStepResultModels(_tree);

            var plan = TestSettings.TestPlan;
            // A null attachment path means only the report itself is written.
            if (EnableLongReport)
                WriteReport(() => PdfReportAPI.GenerateLongReport(planRun, _tree, EnableLogo, LogoPath, LongReportCoverPageMacro, LongReportResultMacro, LongReportPath),
                    LongReportPath, TestPlanLongReportAttachmentProperty.IsAttachmentValid(plan) ? TestPlanLongReportAttachmentProperty.GetValue(plan) : null);
            if (EnableShortReport)
                WriteReport(() => PdfReportAPI.GenerateShortReport(planRun, _tree, EnableLogo, LogoPath, ShortReportHeaderMacro, ShortReportResultMacro, ShortReportPath),
                    ShortReportPath, TestPlanShortReportAttachmentProperty.IsAttachmentValid(plan) ? TestPlanShortReportAttachmentProperty.GetValue(plan) : null);
        }

        /// <summary>
        /// The node that a run of the model's steps goes to: below a loop that has iterations, the
        /// model's copy in the newest iteration.
        /// </summary>
        private static StepResultModel CurrentNode(StepResultModel model)
        {
            // The root is returned as itself, and ancestors are resolved first, so the lookup goes
            // down through the newest iteration at each level.
            if (model.Parent == null)
                return model;
            var parent = CurrentNode(model.Parent);
            var iteration = parent.Children.LastOrDefault(x => x is LoopModel) ?? parent;
            // The original model is the fallback when the iteration holds no copy of it.
            return iteration.Children.FirstOrDefault(x => x.Id == model.Id && !(x is LoopModel)) ?? model;
        }

        /// <summary>
        /// Clone copies the child list but shares the child nodes; a loop iteration needs its own
        /// nodes at every depth to hold the runs made in it.
        /// </summary>
        private static StepResultModel CloneSubtree(StepResultModel model)
        {
            var copy = model.Clone();
            copy.Children = model.Children.Select(CloneSubtree).ToList();
            // Reparenting is needed because CurrentNode walks up Parent; without it, a walk from
            // inside the copy would reach the original nodes.
            copy.Children.ForEach(x => x.Parent = copy);
            return copy;
        }

        /// <summary>
        /// The fields common to all runs come from the shared settings and the step run, and the
        /// published tables then fill the limit data and the image.
        /// </summary>
        private ResultModel CreateResultModel(TestStepRun stepRun, StepResultModel model)
        {
            var settings = ComponentSettings<TestSettings>.Current;
            var result = new ResultModel
            {
                Status = stepRun.Verdict.ToString(),
                Duration = $"{stepRun.Duration.TotalSeconds:0.000} s",
                StartTime = stepRun.StartTime.ToLongTimeString(),
                TestDate = stepRun.StartTime.ToShortDateString(),
                Operator = settings.OperatorName,
                StationName = settings.StationName,
                TPSVersion = settings.TestSoftwareVersion,
                DutId = settings.DutSn,
                DutRevision = settings.DutRevisionNumber,
                Data = new LimitResultModel()
            };

            foreach (var table in _tables[stepRun.Id])
            {
                // Only the first row of the named column is read, and the result is null when the
                // column is absent.
                object Value(string column) => table.Columns.FirstOrDefault(c => c.Name == column)?.Data.GetValue(0);
                // The image path is set on the tree node rather than on the result, and it is
                // enabled only when the file exists on disk.
                if (table.Name == "Image")
                {
                    model.ImagePath = (string)Value("ImagePath");
                    model.IsImageModelEnabled = File.Exists(model.ImagePath);
                    continue;
                }
                // Tables without a LimitType value are ignored; when several match, the last one's
                // values stay.
                if (!(Value("LimitType") is LimitType limitType))
                    continue;
                result.Data.LimitType = limitType;
                result.Data.Result = Value("Result");
                result.Data.DataFormat = (string)Value("DataFormat");
                result.Data.Verdict = Value("Verdict");
                result.Unit = (string)Value("Unit");
                // For example, a table verdict of Fail with a step verdict of Pass marks the
                // result as forced to pass.
                result.ForcedToPass = (Verdict)Value("Verdict") == Verdict.Fail && stepRun.Verdict == Verdict.Pass;
                if (limitType != LimitType.None)
                {
                    result.Data.LowerLimit = Value("LowerLimit");
                    result.Data.UpperLimit = Value("UpperLimit");
                }
                // An array limit also gets a plot built from the result sequence and both limits,
                // read as doubles.
                if (limitType == LimitType.Array)
                    result.ResultPlot = new ResultPlot((IEnumerable)Value("Result"), (double)Value("LowerLimit"), (double)Value("UpperLimit"));
            }
            return result;
        }

        /// <summary>
        /// Shows the verdict in the operator-note window on an STA thread and waits until it is
        /// closed. Kept apart so that no WPF type is touched while the pop-up is off.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string AskOperatorNote(Verdict verdict)
        {
            string note = null;
            // The window runs on its own STA thread because WPF windows need one; Join makes the
            // caller wait, and the lambda hands the note back through the captured variable.
            var thread = new Thread(() =>
            {
                var window = new TestCompletedWindow(verdict);
                window.ShowDialog();
                note = window.OperatorNote;
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return note;
        }

        /// <summary>
        /// Writes one report, then appends the pages of its attachment, if any.
        /// </summary>
        private void WriteReport(Action generate, string reportPath, string attachmentPath)
        {
            // Errors are logged rather than rethrown, so a failed long report still lets the short
            // report be written.
            try
            {
                generate();
                if (attachmentPath != null)
                {
                    // The report opens in Modify mode so it can be saved, and the attachment in
                    // Import mode so its pages can be added to another document.
                    using (var report = PdfReader.Open(reportPath, PdfDocumentOpenMode.Modify))
                    using (var attachment = PdfReader.Open(attachmentPath, PdfDocumentOpenMode.Import))
                    {
                        foreach (var page in attachment.Pages)
                            report.AddPage(page);
                        // The combined document overwrites the report that was just generated.
                        report.Save(reportPath);
                    }
                }
                Log.Info("Report written: {0}", Path.GetFullPath(reportPath));
            }
            catch (Exception e)
            {
                Log.Error("{0}: {1}", reportPath, e.Message);
            }
        }
    }
}

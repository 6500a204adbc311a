// Stand-in for the test-automation engine (namespace OpenTap): a test plan and its run. Runs the
// enabled steps in order, tells each result listener of plan start, step start, published result
// tables, step completion and plan completion, and carries the verdicts up.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace OpenTap
{
    public class TestPlan : ITestStepParent
    {
        public TestPlan()
        {
            ChildTestSteps = new TestStepList(this);
        }

        public string Name { get; set; } = "Untitled";

        [XmlIgnore]
        public ITestStepParent Parent { get; set; }

        [XmlIgnore]
        public TestStepList ChildTestSteps { get; }

        public static TestPlan Load(string path)
        {
            var plan = (TestPlan)new TapSerializer().DeserializeFromString(File.ReadAllText(path));
            if (plan.Name == "Untitled")
                plan.Name = Path.GetFileNameWithoutExtension(path);
            return plan;
        }

        public void Save(string path)
        {
            File.WriteAllText(path, new TapSerializer().SerializeToString(this));
        }

        public TestPlanRun Execute(IEnumerable<IResultListener> resultListeners)
        {
            var run = new TestPlanRun(this, resultListeners.ToList());
            run.Notify(l => l.OnTestPlanRunStart(run));
            foreach (var step in ChildTestSteps.Where(x => x.Enabled))
            {
                run.RunStep(step);
                if (step.Verdict > run.Verdict)
                    run.Verdict = step.Verdict;
            }
            // This stub passes an empty stream as the run's log, whereas OpenTAP passes the log
            // written during the run.
            run.Notify(l => l.OnTestPlanRunCompleted(run, Stream.Null));
            return run;
        }
    }

    public class TestPlanRun
    {
        private static readonly TraceSource _log = Log.CreateSource("TestPlan");
        private readonly List<IResultListener> _listeners;

        internal TestPlanRun(TestPlan plan, List<IResultListener> listeners)
        {
            _listeners = listeners;
            TestPlanName = plan.Name;
            TestPlanXml = new TapSerializer().SerializeToString(plan);
            StartTime = DateTime.Now;
        }

        public string TestPlanName { get; }
        public string TestPlanXml { get; }
        public DateTime StartTime { get; }
        public Verdict Verdict { get; internal set; }

        internal void Notify(Action<IResultListener> action)
        {
            foreach (var listener in _listeners)
            {
                try
                {
                    action(listener);
                }
                catch (Exception e)
                {
                    _log.Error("{0}: {1}", listener.GetType().Name, e.Message);
                }
            }
        }

        /// <summary>
        /// A step whose rules do not hold is not run: its rule message is logged and it gets Error.
        /// An exception out of Run is logged and gives Error too.
        /// </summary>
        internal void RunStep(ITestStep step)
        {
            var stepRun = new TestStepRun(step);
            step.Verdict = Verdict.NotSet;
            Notify(l => l.OnTestStepRunStart(stepRun));
            var watch = Stopwatch.StartNew();
            var error = (step as ValidatingObject)?.Error;
            if (!string.IsNullOrEmpty(error))
            {
                _log.Error("{0}: {1}", step.Name, error);
                step.Verdict = Verdict.Error;
            }
            else
            {
                if (step is TestStep testStep)
                {
                    testStep.PlanRun = this;
                    testStep.StepRun = stepRun;
                }
                try
                {
                    step.Run();
                }
                catch (Exception e)
                {
                    _log.Error("{0}: {1}", step.Name, e.Message);
                    step.Verdict = Verdict.Error;
                }
            }
            stepRun.Duration = watch.Elapsed;
            stepRun.Verdict = step.Verdict;
            Notify(l => l.OnTestStepRunCompleted(stepRun));
        }

        internal void Publish(TestStepRun stepRun, ResultTable table)
        {
            Notify(l => l.OnResultPublished(stepRun.Id, table));
        }
    }

    public class TestStepRun
    {
        internal TestStepRun(ITestStep step)
        {
            TestStepId = step.Id;
            StartTime = DateTime.Now;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public Guid TestStepId { get; }
        public DateTime StartTime { get; }
        public TimeSpan Duration { get; internal set; }
        public Verdict Verdict { get; internal set; }
    }
}

// Stand-in for the test-automation engine (namespace OpenTap): result tables, publishing them from a
// step, and the result listeners that the plan run tells.
using System;
using System.IO;

namespace OpenTap
{
    public class ResultColumn
    {
        public string Name { get; }
        public Array Data { get; }

        public ResultColumn(string name, Array data)
        {
            Name = name;
            Data = data;
        }
    }

    public class ResultTable
    {
        public string Name { get; }
        public ResultColumn[] Columns { get; }

        public ResultTable(string name, ResultColumn[] columns)
        {
            Name = name;
            Columns = columns;
        }
    }

    public class ResultSource
    {
        private readonly TestStep _step;

        internal ResultSource(TestStep step)
        {
            _step = step;
        }

        public void Publish(ResultTable table)
        {
            // This stub tells the listeners at once on the step's thread, whereas OpenTAP passes
            // results to each result listener through its own queue.
            _step.PlanRun.Publish(_step.StepRun, table);
        }
    }

    public interface IResultListener
    {
        void OnTestPlanRunStart(TestPlanRun planRun);
        void OnTestStepRunStart(TestStepRun stepRun);
        void OnResultPublished(Guid stepRunId, ResultTable result);
        void OnTestStepRunCompleted(TestStepRun stepRun);
        void OnTestPlanRunCompleted(TestPlanRun planRun, Stream logStream);
    }

    public abstract class ResultListener : ValidatingObject, IResultListener, ITapPlugin
    {
        private TraceSource _log;

        protected TraceSource Log => _log ?? (_log = OpenTap.Log.CreateSource(GetType().Name));

        public virtual void OnTestPlanRunStart(TestPlanRun planRun)
        {
        }

        public virtual void OnTestStepRunStart(TestStepRun stepRun)
        {
        }

        public virtual void OnResultPublished(Guid stepRunId, ResultTable result)
        {
        }

        public virtual void OnTestStepRunCompleted(TestStepRun stepRun)
        {
        }

        public virtual void OnTestPlanRunCompleted(TestPlanRun planRun, Stream logStream)
        {
        }
    }
}

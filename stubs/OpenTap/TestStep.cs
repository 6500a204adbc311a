// Stand-in for the test-automation engine (namespace OpenTap): test steps, their validation rules,
// child step lists and verdicts.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace OpenTap
{
    /// <summary>
    /// Ordered from best to worst, so a verdict is upgraded by taking the larger value.
    /// </summary>
    public enum Verdict
    {
        NotSet,
        Pass,
        Inconclusive,
        Fail,
        Aborted,
        Error
    }

    public enum TestStepSearch
    {
        All,
        EnabledOnly
    }

    public interface ITapPlugin
    {
    }

    public interface ITestStepParent
    {
        ITestStepParent Parent { get; set; }
        TestStepList ChildTestSteps { get; }
    }

    public interface ITestStep : ITestStepParent, ITapPlugin
    {
        Guid Id { get; set; }
        string Name { get; set; }
        bool Enabled { get; set; }
        Verdict Verdict { get; set; }
        void Run();
    }

    public class ValidationRule
    {
        public Func<bool> IsValid { get; }
        public string ErrorMessage { get; }

        public ValidationRule(Func<bool> isValid, string errorMessage)
        {
            IsValid = isValid;
            ErrorMessage = errorMessage;
        }
    }

    public class ValidationRuleCollection : Collection<ValidationRule>
    {
        public void Add(Func<bool> isValid, string errorMessage, params string[] propertyNames)
        {
            Add(new ValidationRule(isValid, errorMessage));
        }
    }

    public abstract class ValidatingObject : INotifyPropertyChanged
    {
        [XmlIgnore]
        public ValidationRuleCollection Rules { get; } = new ValidationRuleCollection();

        /// <summary>
        /// The messages of the rules that do not hold, joined; empty when all hold.
        /// </summary>
        [XmlIgnore]
        public string Error => string.Join(Environment.NewLine, Rules.Where(r => !r.IsValid()).Select(r => r.ErrorMessage));

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class TestStepList : Collection<ITestStep>
    {
        private readonly ITestStepParent _parent;

        public TestStepList(ITestStepParent parent)
        {
            _parent = parent;
        }

        protected override void InsertItem(int index, ITestStep item)
        {
            item.Parent = _parent;
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Depth first, each step before its children. EnabledOnly leaves out a disabled step and
        /// the steps under it, which do not run either.
        /// </summary>
        public IEnumerable<ITestStep> RecursivelyGetAllTestSteps(TestStepSearch stepSearch)
        {
            foreach (var step in this)
            {
                if (stepSearch == TestStepSearch.EnabledOnly && !step.Enabled)
                    continue;
                yield return step;
                foreach (var child in step.ChildTestSteps.RecursivelyGetAllTestSteps(stepSearch))
                    yield return child;
            }
        }
    }

    public abstract class TestStep : ValidatingObject, ITestStep
    {
        private TraceSource _log;

        public TestStep()
        {
            ChildTestSteps = new TestStepList(this);
            var display = GetType().GetCustomAttributes(typeof(DisplayAttribute), true).FirstOrDefault() as DisplayAttribute;
            Name = display?.Name ?? GetType().Name;
        }

        [XmlIgnore]
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public bool Enabled { get; set; } = true;

        [XmlIgnore]
        public Verdict Verdict { get; set; }

        [XmlIgnore]
        public ITestStepParent Parent { get; set; }

        [XmlIgnore]
        public TestStepList ChildTestSteps { get; }

        [XmlIgnore]
        public TestPlanRun PlanRun { get; internal set; }

        [XmlIgnore]
        public TestStepRun StepRun { get; internal set; }

        [XmlIgnore]
        public ResultSource Results => new ResultSource(this);

        protected TraceSource Log => _log ?? (_log = OpenTap.Log.CreateSource(Name));

        public abstract void Run();

        public void UpgradeVerdict(Verdict verdict)
        {
            if (verdict > Verdict)
                Verdict = verdict;
        }

        /// <summary>
        /// Runs the enabled children in order, each as its own step run, and takes up their verdicts.
        /// </summary>
        protected void RunChildSteps()
        {
            foreach (var child in ChildTestSteps.Where(x => x.Enabled))
            {
                PlanRun.RunStep(child);
                UpgradeVerdict(child.Verdict);
            }
        }
    }
}

/*
 * Tree of step results that feeds the report: each node holds a test step, its result, its parent
 * and its children, and the root has no step. Derived properties classify a node as a group, a
 * subgroup or a step kind, number blocks and count failures, all from the tree's shape. Results
 * are placed by step id through a breadth-first walk of Descendants. Looped steps are regrouped
 * under LoopModel children of a parent, one per iteration.
 */
using OpenTap;
using OpenTap.Plugins.BasicSteps;
using System;
using System.Collections.Generic;
using System.Linq;
using TestPlanner.PluginDevelopment.DerivedTypes;

namespace PDFResultListener_GARRALIA
{
    [Serializable]
    public class StepResultModel
    {
        private int _iterationNumber = 0;
        #region Properties
        public Guid Id { get; set; }
        public ITestStep Step { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Reads as (Parent != null &amp;&amp; Parent.Step == null) ? true : Children.Any(). A node
        /// directly under the step-less root is always a group; any other node is a group only when
        /// it has children.
        /// </summary>
        public bool IsGroup => Parent != null && Parent?.Step == null ? true : Children.Any();

        public virtual bool IsSubGroup => IsGroup && Parent?.Step != null;
        public int IterationNumber { get { return _iterationNumber; } set { _iterationNumber = value; } }
        public StepType StepType
        {
            get
            {
                if (Step is null)
                    return StepType.Null;
                else
                {
                    var stepType = Step.GetType();
                    // Branch order sets precedence: a loop step is a LoopBlock even when it has
                    // children, and any other step with children is a TestBlock before its own
                    // type is checked. IsSubclassOf does not match the named type itself.
                    if (stepType.IsSubclassOf(typeof(LoopTestStep)))
                        return StepType.LoopBlock;
                    else if (Children.Any())
                        return StepType.TestBlock;
                    else if (stepType.IsSubclassOf(typeof(ExtTestStep)))
                        return StepType.ExtTestStep;
                    else if (stepType.IsSubclassOf(typeof(ImagePublishingStep)))
                        return StepType.ImagePublishingStep;
                    else if (stepType.IsSubclassOf(typeof(InformativeTestStepBase)))
                        return StepType.InformativeStep;
                    else
                        return StepType.TestStep;
                }
            }
        }
        public int BlockNumber
        {
            get
            {
                if (!IsGroup && Parent.GetType() != typeof(TestPlan))
                    return 0;
                else
                {
                    // This is the 1-based position among enabled, published siblings, and a node
                    // not among them gets -1 + 1 = 0. Example: with published siblings A, B
                    // (disabled) and C, C gets 2. Non-group nodes return 0.
                    return Parent.Children.Where(x => x.IsStepEnabled && x.EnablePublish).ToList().FindIndex(x => x.Id == Id) + 1;
                }
            }
        }
        public bool EnablePublish { get; set; } = false;
        public bool IsStepEnabled
        {
            get
            {
                // The root is never enabled. Under a subgroup, the subgroup's own step must also
                // be enabled.
                if (Parent is null)
                    return false;
                else if (Parent.IsSubGroup)
                    return Parent.Step.Enabled && Step.Enabled;
                else
                    return Step.Enabled == true;
            }
        }
        public StepResultModel Parent { get; set; }
        public List<StepResultModel> Children { get; set; }
        public int NumberOfFails
        {
            get
            {
                // Counts only direct children whose status is exactly the Fail text, not failures
                // further down the tree.
                if (IsGroup)
                    return Children
                        .Count(x => x.Result.Status == Verdict.Fail.ToString());
                else
                    return 0;
            }
        }
        public ResultModel Result { get; set; }
        public string Description
        {
            get
            {
                return (string)TypeData.GetTypeData(Step).GetMember("OpenTap.Description").GetValue(Step);
            }
        }
        public string Order { get; set; }
        public string ImagePath { get; set; } = "";
        public bool IsImageModelEnabled { get; set; }
        #endregion

        #region Methods
        public IEnumerable<StepResultModel> Descendants()
        {
            // The walk is breadth-first and lazy, starts with this node itself and runs again on
            // each enumeration.
            var nodes = new Queue<StepResultModel>(new[] { this });
            while (nodes.Any())
            {
                StepResultModel node = nodes.Dequeue();
                yield return node;
                foreach (var n in node.Children)
                {
                    nodes.Enqueue(n);
                }
            }
        }
        public void SetResultModelValue(Guid stepId, ResultModel value)
        {
            var subtree = Descendants();
            // First throws if no node in this subtree has the id.
            var stepResultModel = subtree.First(x => x.Id == stepId);
            stepResultModel.Result = value;
        }

        public void InsertResultModelValue(Guid stepId, StepResultModel loopModel, ResultModel value)
        {
            var subtree = Descendants();
            // Shallow copy, so it shares its Parent and its Children list with the node it was
            // copied from.
            var copy = (StepResultModel)subtree.First(x => x.Id == stepId).MemberwiseClone();
            var parent = copy.Parent;
            // Add loop iteration 1 to loop block
            if (value.RunCount == 1)
            {
                // On the first run, the parent's first child is moved into the loop block before
                // the copy is added. Example: run 3 of step X adds a copy named "X 3".
                loopModel.Children.Add(parent.Children[0]);
                parent.Children.RemoveAt(0);
            }
            copy.Result = value;
            copy.Name += $" {value.RunCount}";
            loopModel.Children.Add(copy);
        }

        private static int GetIterationCount(StepResultModel parentModel)
        {
            var children = parentModel.Children;
            // Counts only children whose exact type is LoopModel.
            return children.Any() ? children.Count(x => x.GetType() == typeof(LoopModel)) : 0;
        }
        private static StepResultModel CreateLoopModel(StepResultModel parentModel)
        {
            // The new iteration's number is the count taken before it is added, so the first
            // iteration is 0.
            var loopNr = GetIterationCount(parentModel);
            var loopModel = new LoopModel(parentModel, loopNr);
            parentModel.Children.Add(loopModel);

            return loopModel;
        }
        public static void AddStepResultToLoop(StepResultModel stepResultModel, StepResultModel parentModel)
        {
            var clone = stepResultModel.Clone();
            var parentClone = parentModel.Clone();

            if (GetIterationCount(parentModel) == 0)
                CreateLoopModel(parentModel);

            // Iterates a snapshot because CreateLoopModel adds to parentModel.Children inside the
            // loop.
            foreach (var c in parentModel.Children.ToList())
            {
                // Only the newest iteration takes the result; earlier ones are complete.
                if (c is LoopModel loopModel && c == parentModel.Children.Last())
                {
                    if (loopModel.IsCompleted == false)
                    {
                        loopModel.Children.Add(clone);
                        loopModel.Result = parentClone.Result;
                    }
                    else
                    {
                        var iteration = CreateLoopModel(parentModel);
                        iteration.Children.Add(clone);
                        iteration.Result = parentClone.Result;
                    }
                }
            }
        }

        /// <summary>
        /// Children gets a new list that holds the same child objects. Parent is cloned recursively
        /// up to the root, so cloning a deep node copies its whole ancestor chain, and those parent
        /// clones' child lists still point at the original nodes.
        /// </summary>
        public StepResultModel Clone()
        {
            var cloned = (StepResultModel)MemberwiseClone();

            cloned.Result = Result?.Clone();
            cloned.Children = Children.Any() ? new List<StepResultModel>(Children) : new();
            cloned.Id = Id;
            if (Parent != null)
                cloned.Parent = Parent.Clone();
            return cloned;
        }
        #endregion
    }
}

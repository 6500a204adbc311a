/*
 * Models one iteration of a loop step in the result tree. It takes its id, step and parent from
 * the loop's own model, and counts as complete when its recorded children follow the step's child
 * steps in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PDFResultListener_GARRALIA
{
	public class LoopModel : StepResultModel
	{
		private Guid _loopId;

		private string _loopName;

		private IEnumerable<Guid> _iteratedChildren;

		public Guid LoopId
		{
			get
			{
				return _loopId;
			}
			set
			{
				_loopId = value;
			}
		}

		public string LoopName
		{
			get
			{
				return _loopName;
			}
			set
			{
				_loopName = value;
			}
		}

		public IEnumerable<Guid> IteratedChildren
		{
			get
			{
				// Null when no Step is set, which IsCompleted guards against.
				return Step?.ChildTestSteps.Select((x) => x.Id);
			}
		}

		public bool IsCompleted
		{
			get
			{
				// Completed once the recorded children match the loop step's child steps in count
				// and order; without a Step it is not completed.
				return Step != null && Children.Select((x) => x.Id).SequenceEqual(IteratedChildren);
			}
		}

		public override bool IsSubGroup
		{
			get
			{
				return IsGroup && Step != null;
			}
		}

		public LoopModel () { }

		public LoopModel (StepResultModel parentModel, int iterationNumber)
		{
			_loopId = parentModel.Id;
			Id = _loopId;
			// Names both this iteration and the parent model, e.g. step "Sweep" at iteration 3
			// gives "Sweep - 3".
			_loopName = Name = parentModel.Step.Name + " - " + iterationNumber.ToString();
			parentModel.Name = _loopName;
			Step = parentModel.Step;
			IterationNumber = iterationNumber;
			Children = new List<StepResultModel>();
			EnablePublish = true;
			Parent = parentModel.Parent;
		}
	}
}

// Stand-in for the test-automation engine's basic steps (namespace OpenTap.Plugins.BasicSteps): a
// sequence that holds a group of steps and a loop that repeats its children.
namespace OpenTap.Plugins.BasicSteps
{
    [Display("Sequence", "Runs its child steps in order.", "Flow Control")]
    public class SequenceStep : TestStep
    {
        public override void Run()
        {
            RunChildSteps();
        }
    }

    public abstract class LoopTestStep : TestStep
    {
    }

    [Display("Repeat", "Runs its child steps a set number of times.", "Flow Control")]
    public class RepeatStep : LoopTestStep
    {
        public int Count { get; set; } = 3;

        public override void Run()
        {
            for (var i = 0; i < Count; i++)
                RunChildSteps();
        }
    }
}

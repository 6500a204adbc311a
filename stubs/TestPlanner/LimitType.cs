// Stand-in for the host application's plug-in SDK (namespace TestPlanner.PluginDevelopment): how a
// step's output is judged against its limits.
namespace TestPlanner.PluginDevelopment
{
    public enum LimitType
    {
        /// <summary>No limits: a step that ran passes.</summary>
        None,
        /// <summary>The output lies between LowerLimit and UpperLimit, both included.</summary>
        Between,
        /// <summary>Every element of an array output lies between LowerLimit and UpperLimit.</summary>
        Array
    }
}

using System;
using OpenTap;

namespace PDFResultListener_GARRALIA
{
    /// <summary>
    /// Identity, parent link and enabled state of one test step, captured before the plan runs.
    /// </summary>
    public class StepInfo
    {
        /// <summary>
        /// Step's id.
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Step's test step specifications.
        /// </summary>
        public ITestStep TestStep { get; set; }
        /// <summary>
        /// Step's name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Parent id's step.
        /// </summary>
        public Guid ParentId { get; set; }
        /// <summary>
        /// Shows whether step is enabled or not before runnin test plan.
        /// </summary>
        public bool Enabled { get; set; }
    }
}

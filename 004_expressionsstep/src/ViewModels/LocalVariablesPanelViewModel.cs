using System.Collections.Generic;

namespace Variables.ViewModels
{
    public static class LocalVariablesPanelViewModel
    {
        /// <summary>
        /// The local variables panel's rows; the Expression Step refreshes the ones its expression
        /// names.
        /// </summary>
        public static List<VariableViewModel> LocalVariablesTable { get; } = new List<VariableViewModel>();
    }
}

using System.Collections.Generic;
using OpenTap;
using Variables.ViewModels;

namespace Variables
{
    /// <summary>
    /// The user's global variables, kept with the station's component settings; the Expression Step
    /// refreshes the ones its expression names.
    /// </summary>
    public class GlobalVariableSettings : ComponentSettings<GlobalVariableSettings>
    {
        public List<VariableViewModel> Variables { get; set; } = new List<VariableViewModel>();
    }
}

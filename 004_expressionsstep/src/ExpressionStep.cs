/*
 * Runs a user-entered Python expression as an OpenTAP test step through the shared expression
 * context. A failed run is logged and raises the verdict to Error, yet limit checks and result
 * publishing still follow. Afterwards the names the expression used are matched against global and
 * local variables so that those variables refresh.
 */
using OpenTap;
using OpenTap.Diagnostic;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Variables.ViewModels;
using Microsoft.Scripting.Hosting;
using Expressions.Base;

namespace expressions_step
{
    [Display("Expression Step", Description: "Executes a Python expression ", Group: "TestPlanner.Expressions", Order: -10000)]
    public class ExpressionStep : TestPlanner.PluginDevelopment.DerivedTypes.ExtTestStep
    {

        static ScriptScope Context
        {
            get
            {
                return ExpressionContext.GetExpressionContext();
            }
        }
        [Display("Expression", Description: "Enter the Python expression to be executed.")]
        public string Expression { get; set; }
        IEnumerable<VariableViewModel> Variables
        {
            get
            {
                // Globals come before locals, so when a name exists in both lists, FirstOrDefault
                // picks the global one.
                var globalVariables = ComponentSettings<Variables.GlobalVariableSettings>.Current.Variables.ToList();
                var localVariables = global::Variables.ViewModels.LocalVariablesPanelViewModel.LocalVariablesTable;
                return globalVariables.Concat(localVariables);
            }
        }

        public ExpressionStep() : base()
        {
            // Validation rule that flags a null or empty Expression on its property.
            this.Rules.Add(() => !string.IsNullOrEmpty(Expression), "Expression can't be empty", nameof(Expression));
        }

        public override void Run()
        {
            // When success is false, result carries the error text that is logged.
            var result = ExpressionContext.RunScript(Expression, out var success);
            if (!success)
            {
                OpenTap.Log.Error(Log, result);
                UpgradeVerdict(Verdict.Error);
            }
            LimitCheck();
            PublishResults();
            // Only names found both here and in Variables get Update called; unmatched names are
            // skipped through the null-conditional call.
            var variablesUsed = ExpressionContext.GetVariablesUsed(Expression, Context);

            if(variablesUsed.Any() && Variables.Any())
            {
                foreach (var variable in variablesUsed)
                {
                    Variables.FirstOrDefault(x => x.Name == variable)?.Update();
                }
            }
            
        }
    }
}

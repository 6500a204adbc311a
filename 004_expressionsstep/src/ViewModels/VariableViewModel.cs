namespace Variables.ViewModels
{
    /// <summary>
    /// One variable of the shared Python scope as a row shows it: its name and the value last read.
    /// </summary>
    public class VariableViewModel
    {
        public string Name { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// Re-reads the value from the shared scope; the static class is named in full because this
        /// namespace is also called Variables.
        /// </summary>
        public void Update()
        {
            Value = Expressions.Base.Variables.GetVariableValue(Name);
        }
    }
}

/*
 * Defines the type choices shared by the math steps, plus a step that converts one selected input
 * value into one selected output type. Run reads the input property chosen by InputType into a
 * boxed field. It converts that object with System.Convert into the output property chosen by
 * OutputType, then runs the limit check and publishes. GetInput must run before SetOutput, since
 * SetOutput reads only the field that GetInput fills.
 */
using OpenTap;
using TestPlanner.PluginDevelopment.DerivedTypes;

namespace MathOperationsTestSteps
{
    /// <summary>
    /// Each value has one input and one output property in the cast step, shown by EnabledIf only
    /// while it is selected.
    /// </summary>
    public enum TypeEnum
    {
        Double,
        Float,
        Integer,
        UnsignedInteger,
        Byte,
        String
    }

    [Display("Generic Type Cast Step", "Casts input to the specified type.", Group: "CYSARA Math Operations", Order: -10000)]
    public class GenericTypeCastStep : ExtTestStep
    {
        #region Settings

        /// <summary>
        /// Holds the selected input boxed between GetInput and SetOutput; it keeps the previous
        /// run's value until GetInput overwrites it.
        /// </summary>
        private object _input;

        [Display("Select input type: ", Order : 0)]
        public TypeEnum InputType { get; set; }
        
        [Display("Select output type: ", Order : 1)]
        public TypeEnum OutputType { get; set; }

        #endregion
        
        
        #region Double casts

        [Display("Input: ", Order : 2)]
        [EnabledIf("InputType", TypeEnum.Double, HideIfDisabled = true)]
        public double DoubleInput { get; set; }

        [Display("Output: ", Order : 3)]
        [EnabledIf("OutputType", TypeEnum.Double, HideIfDisabled = true)]
        [Output]
        public double DoubleOutput { get; set; } 
        #endregion

        #region Byte casts

        [Display("Input: ", Order : 2)]
        [EnabledIf("InputType", TypeEnum.Byte, HideIfDisabled = true)]
        public byte ByteInput { get; set; }

        [Display("Output: ", Order : 3)]
        [EnabledIf("OutputType", TypeEnum.Byte, HideIfDisabled = true)]
        [Output]
        public byte ByteOutput { get; set; }
        #endregion

        #region Float casts

        [Display("Input: ", Order : 2)]
        [EnabledIf("InputType", TypeEnum.Float, HideIfDisabled = true)]
        public float FloatInput { get; set; }

        [Display("Output: ", Order : 3)]
        [EnabledIf("OutputType", TypeEnum.Float, HideIfDisabled = true)]
        [Output]
        public float FloatOutput { get; set; }
        #endregion

        #region Integer casts

        [Display("Input: ", Order : 2)]
        [EnabledIf("InputType", TypeEnum.Integer, HideIfDisabled = true)]
        public int IntegerInput { get; set; }

        [Display("Output: ", Order : 3)]
        [Output]
        [EnabledIf("OutputType", TypeEnum.Integer, HideIfDisabled = true)]
        public int IntegerOutput { get; set; }
        #endregion

        #region Unsigned Integer casts

        [Display("Input: ", Order : 2)]
        [EnabledIf("InputType", TypeEnum.UnsignedInteger, HideIfDisabled = true)]
        public uint UnsignedIntegerInput { get; set; }

        [Display("Output: ", Order : 3)]
        [Output]
        [EnabledIf("OutputType", TypeEnum.UnsignedInteger, HideIfDisabled = true)]
        public uint UnsignedIntegerOutput { get; set; }
        #endregion

        #region String casts

        [Display("Input: ", Order : 2)]
        [EnabledIf("InputType", TypeEnum.String, HideIfDisabled = true)]
        public string StringInput { get; set; }

        [Display("Output: ", Order : 3)]
        [Output]
        [EnabledIf("OutputType", TypeEnum.String, HideIfDisabled = true)]
        public string StringOutput { get; set; }
        #endregion
        
        /// <summary>
        /// No exception is caught here, unlike the operation steps, so a failed conversion leaves
        /// Run before the limit check and publishing.
        /// </summary>
        public override void Run()
        {
            GetInput();
            SetOutput();
            LimitCheck();
            PublishResults();
        }
        
        private void GetInput()
        {
            switch (InputType)
            {
                case TypeEnum.Byte:
                    _input = ByteInput;
                    break;
                case TypeEnum.Double:
                    _input = DoubleInput;
                    break;
                case TypeEnum.Float:
                    _input = FloatInput;
                    break;
                case TypeEnum.Integer:
                    _input = IntegerInput;
                    break;
                case TypeEnum.UnsignedInteger:
                    _input = UnsignedIntegerInput;
                    break;
                case TypeEnum.String:
                    _input = StringInput;
                    break;
            }
        }

        /// <summary>
        /// Conversions follow System.Convert, not C# casts. A double 3.5 to Integer rounds to even
        /// and gives 4, while 2.5 gives 2. A double 300.0 to Byte and -1 to UnsignedInteger throw
        /// OverflowException. A string is parsed and throws FormatException on text such as abc,
        /// and a null string input converts to 0 for any numeric output.
        /// </summary>
        private void SetOutput()
        {
            // Only the output for OutputType is written; the other outputs keep their earlier
            // values.
            switch (OutputType)
            {
                case TypeEnum.Byte:
                    ByteOutput = System.Convert.ToByte(_input);
                    break;
                case TypeEnum.Double:
                    DoubleOutput = System.Convert.ToDouble(_input);
                    break;
                case TypeEnum.Float:
                    FloatOutput = System.Convert.ToSingle(_input);
                    break;
                case TypeEnum.Integer:
                    IntegerOutput = System.Convert.ToInt32(_input);
                    break;
                case TypeEnum.UnsignedInteger:
                    UnsignedIntegerOutput = System.Convert.ToUInt32(_input);
                    break;
                case TypeEnum.String:
                    // Numbers are formatted with the current culture, so 1.5 may come out with a
                    // comma as the decimal separator.
                    StringOutput = System.Convert.ToString(_input);
                    break;
            }
        }
    }
}

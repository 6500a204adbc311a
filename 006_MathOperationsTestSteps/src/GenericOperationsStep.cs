/*
 * Evaluates a user-written Flee expression over one pair of typed inputs and stores the value in
 * the result property of the same type. Type decides which pair the Input1 and Input2 placeholders
 * bind to and which result is written. Run first rewrites the placeholders into that Type's
 * property names and compiles the text against the step itself. It then evaluates the expression
 * and converts the value into the matching result, and only after that runs the limit check and
 * publishes. Each setting and result is a plain field behind a property that raises a change
 * notice only when its value changes.
 */
using System;
using OpenTap;
using TestPlanner.PluginDevelopment.DerivedTypes;
using Flee.PublicTypes; 

namespace MathOperationsTestSteps
{
    [Display("Generic Math Operation Step",
        "Expression for math and string operations. Use Flee format for operations.", Group: "CYSARA Math Operations", Order : -10000)]
    public class GenericOperationsStep : ExtTestStep
    {
        #region Settings

        /// <summary>
        /// Built once in the constructor with the step as owner, so compiled expressions can name
        /// the step's own properties, such as Double1 or Integer2, directly; the same context is
        /// reused on every run.
        /// </summary>
        private readonly ExpressionContext _context; 
        private double _double1;
        private double _double2;
        private double _doubleResult;

        private float _float1;
        private float _float2;
        private float _floatResult;

        private int _integer1;
        private int _integer2;
        private int _integerResult;

        private uint _unsignedInteger1;
        private uint _unsignedInteger2;
        private uint _unsignedIntegerResult;

        private byte _byte1;
        private byte _byte2;
        private byte _byteResult;

        private string _string1;
        private string _string2;
        private string _stringResult;

        private string _expression;
        private TypeEnum _type;
        

        /// <summary>
        /// Type is read by CheckExpression, by the result conversion in Run and by every EnabledIf
        /// attribute below, so only the input and result trio of the chosen type is shown.
        /// </summary>
        [Display("Select input types: ", Order: 0)]
        public TypeEnum Type
        {
            get => _type;
            set
            {
                _type = value;
                // Unlike the other setters, this one notifies even when the value has not changed.
                OnPropertyChanged("Type");
            }
        }

        [Display("Input 1: ", Order: 1)]
        [EnabledIf("Type", TypeEnum.Double, HideIfDisabled = true)]
        public double Double1
        {
            get => _double1;
            set
            {
                // Double.Equals treats NaN as equal to NaN, so assigning NaN twice raises no
                // second change notice, whereas == would have let it through.
                if (value.Equals(_double1))
                {
                    return;
                }

                _double1 = value;
                OnPropertyChanged("Double1");
            }
        }

        [Display("Input 2: ", Order: 2)]
        [EnabledIf("Type", TypeEnum.Double, HideIfDisabled = true)]
        public double Double2
        {
            get => _double2;
            set
            {
                if (value.Equals(_double2))
                {
                    return;
                }

                _double2 = value;
                OnPropertyChanged("Double2");
            }
        }

        [Display("Result: ", Order: 3)]
        [Output]
        [EnabledIf("Type", TypeEnum.Double, HideIfDisabled = true)]
        public double DoubleResult
        {
            get => _doubleResult;
            set
            {
                // A run that computes the same value as the previous run sends no change notice
                // for the result.
                if (value.Equals(_doubleResult))
                {
                    return;
                }

                _doubleResult = value;
                OnPropertyChanged("DoubleResult");
            }
        }

        [Display("Input 1: ", Order: 1)]
        [EnabledIf("Type", TypeEnum.Float, HideIfDisabled = true)]
        public float Float1
        {
            get => _float1;
            set
            {
                if (value.Equals(_float1))
                {
                    return;
                }

                _float1 = value;
                OnPropertyChanged("Float1");
            }
        }

        [Display("Input 2: ", Order: 2)]
        [EnabledIf("Type", TypeEnum.Float, HideIfDisabled = true)]
        public float Float2
        {
            get => _float2;
            set
            {
                if (value.Equals(_float2))
                {
                    return;
                }

                _float2 = value;
                OnPropertyChanged("Float2");
            }
        }

        [Display("Result: ", Order: 3)]
        [Output]
        [EnabledIf("Type", TypeEnum.Float, HideIfDisabled = true)]
        public float FloatResult
        {
            get => _floatResult;
            set
            {
                if (value.Equals(_floatResult))
                {
                    return;
                }

                _floatResult = value;
                OnPropertyChanged("FloatResult");
            }
        }

        [Display("Input 1: ", Order: 1)]
        [EnabledIf("Type", TypeEnum.Integer, HideIfDisabled = true)]
        public int Integer1
        {
            get => _integer1;
            set
            {
                if (value == _integer1)
                {
                    return;
                }

                _integer1 = value;
                OnPropertyChanged("Integer1");
            }
        }

        [Display("Input 2: ", Order: 2)]
        [EnabledIf("Type", TypeEnum.Integer, HideIfDisabled = true)]
        public int Integer2
        {
            get => _integer2;
            set
            {
                if (value == _integer2)
                {
                    return;
                }

                _integer2 = value;
                OnPropertyChanged("Integer2");
            }
        }

        [Display("Result: ", Order: 3)]
        [Output]
        [EnabledIf("Type", TypeEnum.Integer, HideIfDisabled = true)]
        public int IntegerResult
        {
            get => _integerResult;
            set
            {
                if (value == _integerResult)
                {
                    return;
                }

                _integerResult = value;
                OnPropertyChanged("IntegerResult");
            }
        }

        [Display("Input 1: ", Order: 1)]
        [EnabledIf("Type", TypeEnum.UnsignedInteger, HideIfDisabled = true)]
        public uint UnsignedInteger1
        {
            get => _unsignedInteger1;
            set
            {
                if (value == _unsignedInteger1)
                {
                    return;
                }

                _unsignedInteger1 = value;
                OnPropertyChanged("UnsignedInteger1");
            }
        }
        
        [Display("Input 2: ", Order: 2)]
        [EnabledIf("Type", TypeEnum.UnsignedInteger, HideIfDisabled = true)]
        public uint UnsignedInteger2
        {
            get => _unsignedInteger2;
            set
            {
                if (value == _unsignedInteger2)
                {
                    return;
                }

                _unsignedInteger2 = value;
                OnPropertyChanged("UnsignedInteger2");
            }
        }

        [Display("Result: ", Order: 3)]
        [Output]
        [EnabledIf("Type", TypeEnum.UnsignedInteger, HideIfDisabled = true)]
        public uint UnsignedIntegerResult
        {
            get => _unsignedIntegerResult;
            set
            {
                if (value == _unsignedIntegerResult)
                {
                    return;
                }

                _unsignedIntegerResult = value;
                OnPropertyChanged("UnsignedIntegerResult");
            }
        }

        [Display("Input 1: ", Order: 1)]
        [EnabledIf("Type", TypeEnum.Byte, HideIfDisabled = true)]
        public byte Byte1
        {
            get => _byte1;
            set
            {
                if (value == _byte1)
                {
                    return;
                }

                _byte1 = value;
                OnPropertyChanged("Byte1");
            }
        }

        [Display("Input 2: ", Order: 2)]
        [EnabledIf("Type", TypeEnum.Byte, HideIfDisabled = true)]
        public byte Byte2
        {
            get => _byte2;
            set
            {
                if (value == _byte2)
                {
                    return;
                }

                _byte2 = value;
                OnPropertyChanged("Byte2");
            }
        }

        [Display("Result: ", Order: 3)]
        [Output]
        [EnabledIf("Type", TypeEnum.Byte, HideIfDisabled = true)]
        public byte ByteResult
        {
            get => _byteResult;
            set
            {
                if (value == _byteResult)
                {
                    return;
                }

                _byteResult = value;
                OnPropertyChanged("ByteResult");
            }
        }

        [Display("Input 1: ", Order: 1)]
        [EnabledIf("Type", TypeEnum.String, HideIfDisabled = true)]
        public string String1
        {
            get => _string1;
            set
            {
                // The == operator on strings compares content, so re-entering the same text is
                // ignored.
                if (value == _string1)
                {
                    return;
                }

                _string1 = value;
                OnPropertyChanged("String1");
            }
        }

        [Display("Input 2: ", Order: 2)]
        [EnabledIf("Type", TypeEnum.String, HideIfDisabled = true)]
        public string String2
        {
            get => _string2;
            set
            {
                if (value == _string2)
                {
                    return;
                }

                _string2 = value;
                OnPropertyChanged("String2");
            }
        }

        [Display("Result: ", Order: 3)]
        [Output]
        [EnabledIf("Type", TypeEnum.String, HideIfDisabled = true)]
        public string StringResult
        {
            get => _stringResult;
            set
            {
                if (value == _stringResult)
                {
                    return;
                }

                _stringResult = value;
                OnPropertyChanged("StringResult");
            }
        }
        
        /// <summary>
        /// Order 2.1 places the expression between Input 2 and Result in the editor.
        /// </summary>
        [Display("Expression: ", Order: 2.1)]
        public string Expression
        {
            get => _expression;
            set
            {
                if (value == _expression)
                {
                    return;
                }

                _expression = value;
                OnPropertyChanged("Expression");
            }
        }

        #endregion
        
        public GenericOperationsStep()
        {
            _context = new ExpressionContext(this);
            
            // The rule flags only a null or empty Expression; text that does not compile still
            // passes here and fails later in Run.
            Rules.Add(() => !string.IsNullOrEmpty(Expression), "Expression cannot be null", nameof(Expression)); 
        }
        
        public override void Run()
        {
            try
            {
                // CheckExpression runs on every call, so a change to Type or Expression between
                // runs takes effect without rebuilding the context.
                var expression = _context.CompileDynamic(CheckExpression(Expression));
                // Evaluate returns the value boxed in whatever type Flee inferred from the
                // expression, and the switch below must match that type.
                var result = expression.Evaluate();
                
                // A Type value outside the enum matches no case, so no result is written, yet the
                // limit check and publishing still run.
                switch (Type)
                {
                    // Byte alone goes through Convert because Byte1 + Byte2 yields int.
                    // Convert.ToByte accepts the value when it fits, so 100 + 55 gives 155, while
                    // 200 + 100 = 300 throws OverflowException, and a double such as 2.5 rounds to
                    // even, giving 2.
                    case TypeEnum.Byte:
                        ByteResult = Convert.ToByte(result);
                        break;
                    case TypeEnum.Double:
                        // The other cases unbox directly and need the exact result type. Byte1 +
                        // Byte2 evaluates to int in Flee, as in C#, but 1.5 * Integer1 yields
                        // double, which fails the int cast, is logged and gives the step Error.
                        DoubleResult = (double)result;
                        break;
                    case TypeEnum.Float:
                        // Float1 * Float2 stays float, but mixing in a double such as 2.0 promotes
                        // the result to double and fails this cast.
                        FloatResult = (float)result;
                        break;
                    case TypeEnum.Integer:
                        IntegerResult = (int)result;
                        break;
                    case TypeEnum.UnsignedInteger:
                        UnsignedIntegerResult = (uint)result;
                        break;
                    case TypeEnum.String:
                        // A non-string result is not converted here: 1 + 2 is an int and fails
                        // this cast.
                        StringResult = (string)result;
                        break;
                }
                
                // Reached only when evaluation and conversion succeed, so the limit check and
                // publishing see the value just written.
                LimitCheck();
                PublishResults();
            }
            catch (Exception e)
            {
                // Nothing is reset on failure, so every result property keeps the value from the
                // last successful run.
                OpenTap.Log.Error(Log, e.Message);
                UpgradeVerdict(Verdict.Error);
            }
        }

        /// <summary>
        /// Maps the placeholders by plain substring replacement, Input1 before Input2. Because the
        /// text is not tokenised, a longer word containing Input1 is rewritten too: Input12 becomes
        /// Integer12 when Type is Integer. Names other than the placeholders are left as written,
        /// so an expression can still name a property of another type directly.
        /// </summary>
        public string CheckExpression(string expression)
        {
            var expressionChecked = "";
            // A null expression throws NullReferenceException at Replace; inside Run that is
            // caught and gives the step Error.
            switch (Type)
            {
                case TypeEnum.Byte:
                    expressionChecked = expression.Replace("Input1", "Byte1").Replace("Input2", "Byte2");
                    break;
                case TypeEnum.Double:
                    expressionChecked = expression.Replace("Input1", "Double1").Replace("Input2", "Double2");
                    break;
                case TypeEnum.Float:
                    expressionChecked = expression.Replace("Input1", "Float1").Replace("Input2", "Float2");
                    break;
                case TypeEnum.Integer:
                    expressionChecked = expression.Replace("Input1", "Integer1").Replace("Input2", "Integer2");
                    break;
                case TypeEnum.UnsignedInteger:
                    expressionChecked = expression.Replace("Input1", "UnsignedInteger1").Replace("Input2", "UnsignedInteger2");
                    break;
                case TypeEnum.String:
                    expressionChecked = expression.Replace("Input1", "String1").Replace("Input2", "String2");
                    break;
            }

            return expressionChecked;
        }
    }
}

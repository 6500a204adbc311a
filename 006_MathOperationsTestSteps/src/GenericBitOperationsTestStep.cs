using Flee.PublicTypes;
using OpenTap;
using TestPlanner.PluginDevelopment.DerivedTypes;

namespace MathOperationsTestSteps
{
    /// <summary>
    /// Evaluates a Flee expression over two int inputs; Rsh and Lsh are callable by name from the
    /// expression.
    /// </summary>
    [Display("Generic Bitwise Operation", 
        "Bitwise operations test step. Accepts integer inputs only.", Groups: new[] { "CYSARA Math Operations" }, Order : -10000)]
    public class GenericBitOperationsTestStep : ExtTestStep
    {
        private ExpressionContext _context; 
        
        [Display("Input 1: ", "Integer type input 1.", Order : 1)]
        public int Integer1 { get; set; }
        
        [Display("Input 2: ", "Integer type input 2.", Order : 2)]
        public int Integer2 { get; set; }
        
        [Display("Expression: ", "Expression for bitwise operations. Use Flee format for operations.", Order : 3)]
        public string Expression { get; set; }

        [Display("Result: ", "Integer type output.", Order : 4)]
        [Output]
        public int IntegerResult { get; set; }

        public GenericBitOperationsTestStep()
        {
            Rules.Add(() => !string.IsNullOrEmpty(Expression), "Expression cannot be null", nameof(Expression)); 
            
            _context = new ExpressionContext(this);
            _context.Imports.AddType(typeof(BitWiseOperationMethods));
        }

        public override void Run()
        {
            try 
            {
                // Input1 and Input2 are rewritten to property names so Flee resolves them on this
                // step. The replace is plain text, so any longer name containing Input1 is also
                // rewritten.
                var expression = _context.CompileDynamic(Expression.Replace("Input1", "Integer1").Replace("Input2", "Integer2"));
                // The cast unboxes, so the expression must yield exactly an int; any other result
                // type throws, is logged and gives the step Error.
                IntegerResult = (int)expression.Evaluate();
                
                LimitCheck();
                PublishResults();
                
            } catch (System.Exception ex)
            {
                // Any compile, evaluation or cast failure is logged and gives the step Error, and
                // the limit check and publishing are skipped for this run.
                OpenTap.Log.Error(Log, ex.Message);
                UpgradeVerdict(Verdict.Error);
            }
        }
    }

    public static class BitWiseOperationMethods
    {
        /// <summary>
        /// C# masks the shift count to its low five bits, so Rsh(x, 33) equals Rsh(x, 1).
        /// </summary>
        public static int Rsh(int input, int num)
        {
            return input >> num; 
        }
    
        /// <summary>
        /// Bits shifted past bit 31 are lost without error, e.g. Lsh(0x40000000, 1) gives
        /// int.MinValue.
        /// </summary>
        public static int Lsh(int input, int num)
        {
            return input << num; 
        }
    }
}

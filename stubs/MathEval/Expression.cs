// Stands in for MathEval's Expression (org.matheval style): a formula text, a result scale and
// Eval<T>(); the parsing and evaluation are done by NCalc.
using System;
using System.Globalization;

namespace MathEval
{
    public class Expression
    {
        private readonly string _formula;
        private int _scale = -1;

        public Expression(string formula)
        {
            _formula = formula ?? string.Empty;
        }

        /// <summary>Number of decimals the result is rounded to.</summary>
        public Expression SetScale(int scale)
        {
            _scale = scale;
            return this;
        }

        /// <summary>Evaluates the formula; throws when it is empty or malformed.</summary>
        public T Eval<T>()
        {
            // MathEval writes powers as a ^ b; NCalc reads ^ as xor and a ** b as the power.
            var expr = new NCalc.Expression(_formula.Replace("^", "**"),
                NCalc.ExpressionOptions.DecimalAsDefault | NCalc.ExpressionOptions.IgnoreCaseAtBuiltInFunctions);
            object res = expr.Evaluate();
            if (res is null) throw new InvalidOperationException($"Expression '{_formula}' has no value");
            if (_scale >= 0 && res is decimal dec) res = Math.Round(dec, Math.Min(_scale, 28), MidpointRounding.AwayFromZero);
            else if (_scale >= 0 && res is double dbl) res = Math.Round(dbl, Math.Min(_scale, 15), MidpointRounding.AwayFromZero);
            return (T)Convert.ChangeType(res, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}

using System;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;

namespace I4Framework
{
    public static partial class Func
    {
        /// <summary>Tools the framework lends its user controls.</summary>
        public static class UCtrl
        {
            /// <summary>
            /// Works out a spread's price from its two legs' prices with the spread's formula: an arithmetic expression in
            /// which A stands for the first leg and B for the second ("A-B", "A/B", "2*A-B"); a formula that names
            /// neither is the operator between them ("-" gives A-B).
            /// </summary>
            public class FormulaTool
            {
                /// <summary>The formula's value for the two legs; calculatorName names the calculator the caller asks
                /// for, of which the framework has one.</summary>
                public double Calculate(string calculatorName, string formula, double a, double b)
                {
                    string expression = Regex.IsMatch(formula, "[AaBb]") ? formula : "A" + formula + "B";
                    expression = Regex.Replace(expression, "[Aa]", "(" + a.ToString("R", CultureInfo.InvariantCulture) + ")");
                    expression = Regex.Replace(expression, "[Bb]", "(" + b.ToString("R", CultureInfo.InvariantCulture) + ")");
                    return Convert.ToDouble(new DataTable().Compute(expression, null), CultureInfo.InvariantCulture);
                }
            }
        }
    }
}

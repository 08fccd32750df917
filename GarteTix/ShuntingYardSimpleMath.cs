using System;
using System.Collections.Generic;
using System.Globalization;

namespace GarteTix
{
    /// <summary>
    /// Evaluates a formula that SY_Prepare has split into tokens: numbers, ( ), the binary
    /// operators + - * / % ^ and the function operators SY_Prepare writes in front of a bracket:
    /// "a r x" is the a-th root of x (SQRT = "2 r"), "a g x" the logarithm of x to base a
    /// (LOG = "10 g") and "a l x" the natural logarithm of x (LN = "2 l"; a is not used).
    /// The shunting-yard algorithm turns the infix tokens into postfix order, which is then
    /// evaluated on a stack. A "-" at the start, after "(" or after an operator is a sign.
    /// Tokens that are not numbers are looked up in variables; an unknown token throws.
    /// </summary>
    public class ShuntingYardSimpleMath
    {
        private const string Negate = "neg";

        public ShuntingYardSimpleMath()
        {
        }

        public double Execute(List<string> tokens, Dictionary<string, double> variables)
        {
            List<string> postfix = new List<string>();
            Stack<string> operators = new Stack<string>();
            bool operandExpected = true;
            foreach (string token in tokens)
            {
                if (token.Length == 0) continue;
                if (token == "(")
                {
                    operators.Push(token);
                    operandExpected = true;
                }
                else if (token == ")")
                {
                    while (operators.Peek() != "(") postfix.Add(operators.Pop());
                    operators.Pop();
                    operandExpected = false;
                }
                else if (token == "-" && operandExpected)
                {
                    operators.Push(Negate);
                }
                else if (Precedence(token) > 0)
                {
                    // ^ and the sign bind from the right, all others from the left.
                    while (operators.Count > 0 && operators.Peek() != "("
                        && (Precedence(operators.Peek()) > Precedence(token)
                        || (Precedence(operators.Peek()) == Precedence(token) && token != "^")))
                        postfix.Add(operators.Pop());
                    operators.Push(token);
                    operandExpected = true;
                }
                else
                {
                    postfix.Add(token);
                    operandExpected = false;
                }
            }
            while (operators.Count > 0) postfix.Add(operators.Pop());

            Stack<double> values = new Stack<double>();
            foreach (string token in postfix)
            {
                if (token == Negate)
                {
                    values.Push(-values.Pop());
                }
                else if (Precedence(token) > 0)
                {
                    double right = values.Pop();
                    double left = values.Pop();
                    values.Push(Apply(token, left, right));
                }
                else if (variables != null && variables.ContainsKey(token))
                {
                    values.Push(variables[token]);
                }
                else
                {
                    values.Push(double.Parse(token, CultureInfo.CurrentCulture));
                }
            }
            if (values.Count != 1) throw new FormatException("Incomplete formula");
            return values.Pop();
        }

        private static int Precedence(string op)
        {
            switch (op)
            {
                case "+":
                case "-":
                    return 1;
                case "*":
                case "/":
                case "%":
                    return 2;
                case Negate:
                    return 3;
                case "^":
                    return 4;
                case "r":
                case "g":
                case "l":
                    return 5;
                default:
                    return 0;
            }
        }

        private static double Apply(string op, double left, double right)
        {
            switch (op)
            {
                case "+": return left + right;
                case "-": return left - right;
                case "*": return left * right;
                case "/": return left / right;
                case "%": return left % right;
                case "^": return Math.Pow(left, right);
                case "r": return Math.Pow(right, 1.0 / left);
                case "g": return Math.Log(right, left);
                default: return Math.Log(right);
            }
        }
    }
}

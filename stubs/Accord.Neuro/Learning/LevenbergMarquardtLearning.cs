// Stand-in for Accord.NET's Accord.Neuro.Learning.LevenbergMarquardtLearning, written from the
// program's callers: Levenberg-Marquardt steps (JᵀJ + μI)·Δw = Jᵀe on the Jacobian of the outputs,
// with optional Bayesian regularization (the objective β·Σe² + α·Σw², α and β re-estimated from
// the effective number of parameters). Linear algebra by MathNet.Numerics.
using MathNet.Numerics.LinearAlgebra;

namespace Accord.Neuro.Learning
{
    public class LevenbergMarquardtLearning
    {
        readonly ActivationNetwork network;
        readonly bool useRegularization;
        double mu = 0.1, alpha = 0, beta = 1;

        public LevenbergMarquardtLearning(ActivationNetwork network, bool useRegularization)
        {
            this.network = network;
            this.useRegularization = useRegularization;
        }

        /// <summary>One accepted step (or up to 10 rejected tries); returns the sum of squared errors before it.</summary>
        public double RunEpoch(double[][] input, double[][] output)
        {
            int count = Backward.ParameterCount(network);
            int outputs = output[0].Length;
            var J = Matrix<double>.Build.Dense(input.Length * outputs, count);
            var e = Vector<double>.Build.Dense(input.Length * outputs);
            var row = new double[count];
            double sse = 0;
            for (int i = 0; i < input.Length; i++)
            {
                var y = network.Compute(input[i]);
                for (int k = 0; k < outputs; k++)
                {
                    var unit = new double[outputs];
                    unit[k] = 1;
                    Backward.Gradient(network, input[i], Backward.Deltas(network, unit), row);
                    J.SetRow(i * outputs + k, row);
                    double error = output[i][k] - y[k];
                    e[i * outputs + k] = error;
                    sse += error * error;
                }
            }

            var w = Parameters();
            double objective = beta * sse + alpha * w.DotProduct(w);
            var JtJ = J.TransposeThisAndMultiply(J);
            var Jte = J.TransposeThisAndMultiply(e);
            var identity = Matrix<double>.Build.DenseIdentity(count);

            for (int tries = 0; tries < 10; tries++)
            {
                var A = beta * JtJ + (alpha + mu) * identity;
                var step = A.Solve(beta * Jte - alpha * w);
                Backward.Add(network, step.ToArray());
                var w2 = Parameters();
                double sse2 = Backward.SquaredError(network, input, output);
                double objective2 = beta * sse2 + alpha * w2.DotProduct(w2);
                if (objective2 < objective && !double.IsNaN(objective2))
                {
                    mu = System.Math.Max(mu / 10, 1e-10);
                    if (useRegularization)
                        UpdateRegularization(JtJ, count, input.Length * outputs, sse2, w2.DotProduct(w2));
                    return sse;
                }
                Backward.Add(network, (-step).ToArray());
                // Bounded, so that a converged network (every try rejected) does not drive μ to
                // infinity and its weights to NaN.
                mu = System.Math.Min(mu * 10, 1e10);
            }
            return sse;
        }

        // γ = N − α·tr((βJᵀJ + αI)⁻¹) parameters in use; α = γ / (2·Σw²), β = (n − γ) / (2·Σe²).
        void UpdateRegularization(Matrix<double> JtJ, int count, int residuals, double sse, double sumW2)
        {
            double a = alpha == 0 ? 1e-3 : alpha;
            var inverse = (beta * JtJ + a * Matrix<double>.Build.DenseIdentity(count)).Inverse();
            double gamma = count - a * inverse.Trace();
            double newAlpha = gamma / (2 * sumW2);
            double newBeta = (residuals - gamma) / (2 * sse);
            if (newAlpha > 0 && newBeta > 0 && !double.IsInfinity(newAlpha) && !double.IsInfinity(newBeta))
            {
                alpha = newAlpha;
                beta = newBeta;
            }
        }

        Vector<double> Parameters()
        {
            var w = Vector<double>.Build.Dense(Backward.ParameterCount(network));
            int k = 0;
            foreach (var layer in network.Layers)
                foreach (ActivationNeuron neuron in layer.Neurons)
                {
                    foreach (var x in neuron.Weights) w[k++] = x;
                    w[k++] = neuron.Threshold;
                }
            return w;
        }
    }
}

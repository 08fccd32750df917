// Stand-in for Accord.NET's Accord.Neuro.Learning.BackPropagationLearning, written from the
// program's callers: per-sample gradient descent on the squared error with a learning rate.
namespace Accord.Neuro.Learning
{
    public class BackPropagationLearning
    {
        readonly ActivationNetwork network;

        public BackPropagationLearning(ActivationNetwork network)
        {
            this.network = network;
        }

        public double LearningRate { get; set; } = 0.1;

        /// <summary>One pass over the samples; returns the sum of squared errors seen before each update.</summary>
        public double RunEpoch(double[][] input, double[][] output)
        {
            double sum = 0;
            var step = new double[Backward.ParameterCount(network)];
            for (int i = 0; i < input.Length; i++)
            {
                var y = network.Compute(input[i]);
                var errors = new double[y.Length];
                for (int k = 0; k < y.Length; k++)
                {
                    errors[k] = output[i][k] - y[k];
                    sum += errors[k] * errors[k];
                }
                Backward.Gradient(network, input[i], Backward.Deltas(network, errors), step);
                for (int k = 0; k < step.Length; k++)
                    step[k] *= LearningRate;
                Backward.Add(network, step);
            }
            return sum;
        }
    }
}

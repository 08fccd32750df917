// Part of the stand-in for Accord.NET's Accord.Neuro.Learning, written from the program's callers:
// error back-propagation through an ActivationNetwork, shared by the learning methods.
namespace Accord.Neuro.Learning
{
    internal static class Backward
    {
        /// <summary>
        /// After network.Compute(input): the delta of every neuron, δ = f′(y)·(error at its output),
        /// for the given errors at the output layer.
        /// </summary>
        public static double[][] Deltas(ActivationNetwork network, double[] outputErrors)
        {
            var layers = network.Layers;
            var deltas = new double[layers.Length][];
            for (int l = layers.Length - 1; l >= 0; l--)
            {
                var neurons = layers[l].Neurons;
                deltas[l] = new double[neurons.Length];
                for (int j = 0; j < neurons.Length; j++)
                {
                    double error;
                    if (l == layers.Length - 1)
                        error = outputErrors[j];
                    else
                    {
                        error = 0;
                        var next = layers[l + 1].Neurons;
                        for (int k = 0; k < next.Length; k++)
                            error += deltas[l + 1][k] * next[k].Weights[j];
                    }
                    var neuron = (ActivationNeuron)neurons[j];
                    deltas[l][j] = error * neuron.ActivationFunction.Derivative2(neuron.Output);
                }
            }
            return deltas;
        }

        /// <summary>The input seen by layer l for the last computed sample.</summary>
        public static double[] LayerInput(ActivationNetwork network, double[] input, int l)
            => l == 0 ? input : network.Layers[l - 1].Output;

        /// <summary>Number of weights and thresholds, in the order used by the flat parameter vectors.</summary>
        public static int ParameterCount(ActivationNetwork network)
        {
            int count = 0;
            foreach (var layer in network.Layers)
                count += layer.Neurons.Length * (layer.InputsCount + 1);
            return count;
        }

        /// <summary>Adds step[k] to parameter k (each neuron's weights, then its threshold).</summary>
        public static void Add(ActivationNetwork network, double[] step)
        {
            int k = 0;
            foreach (var layer in network.Layers)
                foreach (ActivationNeuron neuron in layer.Neurons)
                {
                    for (int w = 0; w < neuron.Weights.Length; w++)
                        neuron.Weights[w] += step[k++];
                    neuron.Threshold += step[k++];
                }
        }

        /// <summary>Writes, for parameter k, δ of its neuron times its input into row (1 for thresholds).</summary>
        public static void Gradient(ActivationNetwork network, double[] input, double[][] deltas, double[] row)
        {
            int k = 0;
            for (int l = 0; l < network.Layers.Length; l++)
            {
                var layerInput = LayerInput(network, input, l);
                var neurons = network.Layers[l].Neurons;
                for (int j = 0; j < neurons.Length; j++)
                {
                    for (int w = 0; w < neurons[j].Weights.Length; w++)
                        row[k++] = deltas[l][j] * layerInput[w];
                    row[k++] = deltas[l][j];
                }
            }
        }

        /// <summary>Σ of squared output errors over all samples.</summary>
        public static double SquaredError(ActivationNetwork network, double[][] input, double[][] output)
        {
            double sum = 0;
            for (int i = 0; i < input.Length; i++)
            {
                var y = network.Compute(input[i]);
                for (int k = 0; k < y.Length; k++)
                    sum += (output[i][k] - y[k]) * (output[i][k] - y[k]);
            }
            return sum;
        }
    }
}

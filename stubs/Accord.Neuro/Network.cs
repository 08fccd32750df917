// Stand-in for Accord.NET's Accord.Neuro networks, layers and neurons (Network, Layer, Neuron,
// ActivationNetwork, ActivationNeuron), written from the program's callers: a fully connected
// feed-forward network, each neuron computing f(Σ wᵢxᵢ + threshold).
using System;
using System.Linq;

namespace Accord.Neuro
{
    [Serializable]
    public abstract class Neuron
    {
        protected Neuron(int inputs)
        {
            // Weights start at zero here, and a neuron with no inputs gets an empty array;
            // Accord.NET's neuron constructor fills the weights at random and keeps at least one
            // input.
            Weights = new double[inputs];
        }

        public double[] Weights { get; }

        public double Output { get; protected set; }

        public abstract double Compute(double[] input);
    }

    [Serializable]
    public class ActivationNeuron : Neuron
    {
        public ActivationNeuron(int inputs, IActivationFunction function) : base(inputs)
        {
            ActivationFunction = function;
        }

        public double Threshold { get; set; }

        public IActivationFunction ActivationFunction { get; set; }

        public override double Compute(double[] input)
        {
            double s = Threshold;
            // This loop does not check the input length: extra inputs are ignored and too few
            // throw IndexOutOfRangeException, unlike Accord.NET, which throws ArgumentException
            // for a wrong-length input.
            for (int i = 0; i < Weights.Length; i++)
                s += Weights[i] * input[i];
            return Output = ActivationFunction.Function(s);
        }
    }

    [Serializable]
    public class Layer
    {
        public Layer(Neuron[] neurons, int inputs)
        {
            Neurons = neurons;
            InputsCount = inputs;
            Output = new double[neurons.Length];
        }

        public int InputsCount { get; }

        public Neuron[] Neurons { get; }

        public double[] Output { get; private set; }

        public double[] Compute(double[] input)
        {
            var output = new double[Neurons.Length];
            for (int i = 0; i < Neurons.Length; i++)
                output[i] = Neurons[i].Compute(input);
            return Output = output;
        }
    }

    [Serializable]
    public abstract class Network
    {
        protected Network(int inputs, Layer[] layers)
        {
            InputsCount = inputs;
            Layers = layers;
        }

        public int InputsCount { get; }

        public Layer[] Layers { get; }

        public double[] Compute(double[] input)
        {
            var output = input;
            foreach (var layer in Layers)
                output = layer.Compute(output);
            return output;
        }
    }

    [Serializable]
    public class ActivationNetwork : Network
    {
        /// <summary>
        /// One layer per entry of <paramref name="neuronsCount"/> (the last is the output layer),
        /// weights and thresholds drawn at random from [−1, 1).
        /// </summary>
        public ActivationNetwork(IActivationFunction function, int inputsCount, params int[] neuronsCount)
            : base(inputsCount, Build(function, inputsCount, neuronsCount))
        {
        }

        static Layer[] Build(IActivationFunction function, int inputsCount, int[] neuronsCount)
        {
            var random = new Random();
            var layers = new Layer[neuronsCount.Length];
            int inputs = inputsCount;
            for (int l = 0; l < layers.Length; l++)
            {
                var neurons = new Neuron[neuronsCount[l]];
                for (int i = 0; i < neurons.Length; i++)
                {
                    // The draws fall in [−1, 1) here, while Accord.NET draws from its neuron
                    // random range, which is [0, 1] by default.
                    var neuron = new ActivationNeuron(inputs, function) { Threshold = 2 * random.NextDouble() - 1 };
                    for (int w = 0; w < inputs; w++)
                        neuron.Weights[w] = 2 * random.NextDouble() - 1;
                    neurons[i] = neuron;
                }
                layers[l] = new Layer(neurons, inputs);
                inputs = neurons.Length;
            }
            return layers;
        }

        public void SetActivationFunction(IActivationFunction function)
        {
            foreach (var neuron in Layers.SelectMany(l => l.Neurons).Cast<ActivationNeuron>())
                neuron.ActivationFunction = function;
        }
    }
}

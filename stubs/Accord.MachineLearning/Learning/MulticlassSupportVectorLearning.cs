// Stand-in for Accord.NET's Accord.MachineLearning.VectorMachines.Learning.MulticlassSupportVectorLearning<TKernel>,
// written from the program's callers: one-vs-one learning of class labels 0..k-1, one inner learner
// (made by Learner) per pair of classes, run in parallel.
using System;
using System.Linq;
using System.Threading.Tasks;
using Accord.Statistics.Kernels;

namespace Accord.MachineLearning.VectorMachines.Learning
{
    public class MulticlassSupportVectorLearning<TKernel> where TKernel : IKernel, new()
    {
        public Func<InnerParameters<SupportVectorMachine<TKernel>, double[]>, SequentialMinimalOptimization<TKernel>> Learner { get; set; }

        public ParallelOptions ParallelOptions { get; } = new ParallelOptions();

        /// <summary>The kernel of the machines; estimated from all inputs when the inner learners ask for it.</summary>
        public TKernel Kernel { get; set; } = new TKernel();

        public MulticlassSupportVectorMachine<TKernel> Learn(double[][] x, int[] y)
        {
            int classes = y.Max() + 1;
            var parameters = new InnerParameters<SupportVectorMachine<TKernel>, double[]>();
            if (Learner(parameters).UseKernelEstimation && KernelEstimation.EstimateGaussian(x) is TKernel estimated)
                Kernel = estimated;

            var machines = new SupportVectorMachine<TKernel>[classes][];
            for (int i = 0; i < classes; i++)
                machines[i] = new SupportVectorMachine<TKernel>[i];
            var pairs = (from i in Enumerable.Range(0, classes) from j in Enumerable.Range(0, i) select new[] { i, j }).ToArray();
            Parallel.ForEach(pairs, ParallelOptions, pair =>
            {
                int a = pair[0], b = pair[1];
                var idx = Enumerable.Range(0, y.Length).Where(k => y[k] == a || y[k] == b).ToArray();
                if (!idx.Any(k => y[k] == a) || !idx.Any(k => y[k] == b))
                    return;
                var learner = Learner(parameters);
                learner.Kernel = Kernel;
                machines[a][b] = learner.Learn(idx.Select(k => x[k]).ToArray(), idx.Select(k => y[k] == a).ToArray());
            });
            return new MulticlassSupportVectorMachine<TKernel>(classes, machines);
        }
    }
}

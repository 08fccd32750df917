using MathNet.Numerics.LinearAlgebra;

namespace GarteTix
{
    /// <summary>
    /// Singular value decomposition of m, kept to the first nofactors components. For the
    /// symmetric cross-product matrices the program passes (X·Xᵀ) the singular values are its
    /// eigenvalues. LeftSingularVectors[k] is the k-th left singular vector (one value per row of
    /// m); it is only computed when computeVectors is set.
    /// </summary>
    public class SVDhome
    {
        public double[] Eigenvalues;
        public double[][] LeftSingularVectors;

        public SVDhome(double[,] m, int nofactors, bool computeVectors)
        {
            var svd = Matrix<double>.Build.DenseOfArray(m).Svd(computeVectors);
            Eigenvalues = new double[nofactors];
            for (int k = 0; k < nofactors; k++) Eigenvalues[k] = svd.S[k];
            if (computeVectors)
            {
                LeftSingularVectors = new double[nofactors][];
                for (int k = 0; k < nofactors; k++) LeftSingularVectors[k] = svd.U.Column(k).ToArray();
            }
        }
    }
}

/*
 * Keeps a model's state in public fields and adds numeric helpers that work only on their
 * arguments and never touch those fields. ApplyWeightedCorrection removes a weighted least-squares
 * polynomial, taken over the column index, from each row of a matrix. getCVGroups splits an
 * ordered sample list into a held-out fold (the "2" arrays) and the remainder (the "3" arrays).
 * meanCenter centres the "3" arrays in place and records the means it used. The getHValues
 * overloads project rows onto the first factors columns of a PLS weight matrix and turn the scores
 * into averaged normalised squared scores and nearest-neighbour distances against a reference set.
 */
namespace GarteTix
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Accord.MachineLearning;
    using Accord.MachineLearning.VectorMachines;
    using Accord.MachineLearning.VectorMachines.Learning;
    using Accord.Neuro;
    using Accord.Neuro.ActivationFunctions;
    using Accord.Neuro.Learning;
    using System.Data.SQLite;
    using Accord.Neuro.Networks;
    using System.Windows.Threading;
    using Accord.Neuro.Neurons;
    using Accord.Statistics.Analysis;
    using Microsoft.Scripting.Hosting;
    using IronPython.Hosting;

    [Serializable]
    public partial class PredictionNew
    {
        /// <summary>
        /// These fields start as null, zero or empty and are assigned elsewhere. Because the class
        /// is [Serializable], all of them, including the private ones, go through .NET runtime
        /// serialization with the instance.
        /// </summary>
        public int[] nw = null;
        public int[] nw1 = null;
        public float[] sw = null;
        public float[] ew = null;
        public float[] wi = null;
        public int nc = 0;
        
        public int[] nws = null;
        public float[] sws = null;
        public float[] ews = null;
        public float[] wis = null;

        public string[] sns = null;
        public string[] mns = null;
        public string fileid = "";
        public string[] UID = null;
        public string[] sn = null;
        public string[] mn = null;
        public string[] nameeqa = null;
        public string[] eqaformular = null;
        public int[] eqa_ns = null;
        public int[] eqa_nw = null;
        public float[] eqa_mean = null;
        public int[] scatt = null;
        public int[] scatt2 = null;
        public int[] signal = null;
        public int[] signal2 = null;
        public int[] fact = null;
        public int[] factor = null;
        public int[] StartFactor = null;
        public int[] StopFactor = null;
        public int[] FStartFactor = null;
        public int[] FStopFactor = null;
        /// <summary>
        /// Defaults to 30 rather than zero, unlike the other numeric scalars here.
        /// </summary>
        public int maxFactor = 30;
        public double[] TOutlier = null;
        public double[] HOutlier = null;
        public int[,] der = null;
        public int[,] der2 = null;
        public float[][] mscmean = null;
        public float[][] mscmean2 = null;
        float[] emsc_vector1 = null;
        public float[][] emsc_vector = null;
        public float[][] emsc_vector2 = null;
        public float[,] scP = null;
        public float[][][] V = null;
        public char[][] oi = null;
        public bool[] nr = null;
        public float[] bias = null;
        public float[] slope = null;
        public float[][] b0 = null;
        public float[][] eqa_sec = null;
        public float[][] eqa_r2 = null;
        public float[][] eqa_secv = null;
        public float[][][] bs = null;
        public float[][][][] bss = null;
        public int[] cvg = null;
        public int[][] dp = null;
        public int[][] dndp = null;
        public int[][] nder = null;
        public int[][] dnder = null;
        public int[][] ngap = null;
        public int[][] dngap = null;
        public int[][] nsm = null;
        public int[][] dnsm = null;
        public bool[] std_flag = null;
        
        int preskip = 0;
        int postskip = 0;
        int preskip_STD = 0;
        int postskip_STD = 0;
        public int preoffset = 0;
        public int postoffset = 0;
        public int ppreoffset = 0;
        public int ppostoffset = 0;
        
        public bool PCA = false;
        public int pcascatt = 0;
        /// <summary>
        /// Fixed length of 5, allocated with the instance, so valid indices are 0 to 4.
        /// </summary>
        public int[] pcader = new int[5];
        public int fullwave = 0;
        public int pcasamples = 0;
        public int pcafactor = 0;
        /// <summary>
        /// Buffers of 3000 floats, allocated on construction. Any index of 3000 or more throws
        /// IndexOutOfRangeException.
        /// </summary>
        public float[] pcamean = new float[3000];
        public float[] pcasd = new float[3000];
        public float[] pcamscmean = new float[3000];
        public float[] pcaemscmean = new float[3000];
        public float Hfactor = 0;
        public float[][] pls1mean = null;

        public char[] pcaoi = null;

        public float[][] r = null;
        public float[] Eigenvalues = null;
        public float[][][] weights = null;
        public float[][][] loadings = null;
        public float[][][] cscores = null;
        
        public string[][] calsamples = null;
        public string[][] variables = null;
        
        public Serie[] database = null;
        public Spectra[] l_db = null;

        public Serie[] rserie = null;
        public float[] rfactor = null;
        public int[] rf = null;
        public int[] NoSamples = null;
        public int[] SelectionRule = null;

        public int[] OutlierPasses = null;
        public double[] TOutl = null;
        public double[] HOutl = null;


        public double[] jinn = null;
        /// <summary>
        /// Also 3000-float buffers allocated with the instance; the same index limit applies.
        /// </summary>
        public float[] filestd = new float[3000];
        public float[] filestdb = new float[3000];
        public float[] filestdc = new float[3000];
        public float[] stdshift = new float[3000];
        public float[,] pds = null;

        public int half_window_width = 0;
        public float[] erg = null;
        public float[][][] l_erg = null;
        public float[][][] l_ergs = null;
        public float H = 0;
        public float[][][] l_H = null;
        public float[][][] l_nH = null;

        public string[][][] l_Neighbor = null;

        public float[][][] l_scores = null;

        public float[] rmsepx = null;
        public double[][][] e = null;
        public double[][][] ee = null;
        public string woutput = "";
        public bool zeroing = false;
        public bool[] logValue = null;

        public float[] transx = null;

        public bool running = false;
        public bool severalLOCAL = false;
        public int sequence = 0;

        public bool stopped = false;
        public bool newdata = false;

        /// <summary>
        /// Model arrays from Accord stay null until assigned. Code that indexes them must first
        /// check that they were set.
        /// </summary>
        public SupportVectorMachine<Accord.Statistics.Kernels.IKernel>[] svm = null;
        public MulticlassSupportVectorMachine<Accord.Statistics.Kernels.Gaussian>[] mcs = null;
        public ActivationNetwork[] network = null;
        /// <summary>
        /// Defaults to a comma.
        /// </summary>
        public string separator = ",";

        public TModel[] TModel = null;
        public string pathname = "";

        public float[][] XMean = null;
        public float[][] XSd = null;
        public float[][] XdeMean = null;
        public float[] YMean = null;
        public float[] YSd = null;
        public float[] YMin = null;
        public float[] YMax = null;
        public double[][][][] d3array = null;
        public float[][] range = null;
        public double[][] Minx = null;
        public double[][] Maxx = null;
        public float[][] rplsw = null;

        public string[] Unit = null;
        public string[] xUnit = null;
        public string[] yUnit = null;
        public string[] Alligator_version = null;
        public string[] subtype = null;
        public string[] substitution = null;

        public List<PrincipalComponentAnalysis>[] l_pca = null;

        /// <summary>
        /// Returns x with a weighted polynomial over the column index removed from every row, when
        /// npar &gt; 1. The polynomial has npar - 1 terms, so its degree is npar - 2. When npar
        /// &lt;= 1 it returns x unchanged. The weights w must have one entry per column of x,
        /// because the products below multiply an r×c matrix by a w.Length square matrix.
        /// </summary>
        public double[][] ApplyWeightedCorrection(double[][] x, double[] w, int npar)
        {
            // Starts as a reference to x itself, not a copy. When npar <= 1 the caller gets back
            // the same array object.
            double[][] result = x;
            // Local r counts the rows of x and c the columns of its first row; within this method
            // r hides the field of the same name.
            int r = x.GetLength(0);
            int c = x[0].GetLength(0);
            double sw = Accord.Math.Matrix.Sum(w);
            // Scales the weights so they sum to 1. If they sum to zero, every weight becomes NaN
            // or infinite.
            w = Accord.Math.Elementwise.Divide(w, sw);
            // Multiplying the identity by the weights gives a diagonal matrix W with the
            // normalised weights on its diagonal and zeros elsewhere.
            double[][] diag_wi = Accord.Math.Elementwise.MultiplyWithDiagonal(w, I(w.Length));

            // At npar <= 1 no basis is built.
            if (npar > 1)
            {

                // Builds one row per column index f, holding the npar - 1 basis values for that
                // position. Column 0 is the constant term.
                double[][] cubic = new double[c][];

                for (int f = 0; f < c; f++)
                {
                    cubic[f] = new double[npar - 1];
                    for (int g = 0; g < npar - 1; g++)
                    {
                        cubic[f][g] = 1;
                    }

                    // Columns 1 to npar - 2 get powers of the column index f, with the
                    // exponent equal to the column. For npar = 5 the row for f = 4 becomes
                    // [1, 4, 16, 64].
                    for (int h = 0; h < npar - 2; h++)
                    {
                        cubic[f][h + 1] = Math.Pow(f, h + 1);
                    }

                }
                // After transposing, P has npar - 1 rows and c columns, and each row is one basis
                // function sampled at every column index.
                cubic = Accord.Math.Matrix.Transpose<double>(cubic);


                result = Accord.Math.Matrix.Dot(Accord.Math.Matrix.Dot(cubic, diag_wi), Accord.Math.Matrix.Transpose<double>(cubic));
                result = Accord.Math.Matrix.Transpose<double>(Accord.Math.Matrix.Dot(Accord.Math.Matrix.Dot(cubic, diag_wi), Accord.Math.Matrix.Transpose<double>(cubic)));

                result = Accord.Math.Matrix.Dot(Accord.Math.Matrix.Dot(Accord.Math.Matrix.Dot(x, diag_wi), Accord.Math.Matrix.Transpose<double>(cubic)), Accord.Math.Matrix.Dot(Accord.Math.Matrix.Dot(cubic, diag_wi), Accord.Math.Matrix.Transpose<double>(cubic)));

                result = Accord.Math.Matrix.Dot(Accord.Math.Matrix.Dot(Accord.Math.Matrix.Dot(Accord.Math.Matrix.Dot(x, diag_wi), Accord.Math.Matrix.Transpose<double>(cubic)), Accord.Math.Matrix.Inverse(Accord.Math.Matrix.Dot(Accord.Math.Matrix.Dot(cubic, diag_wi), Accord.Math.Matrix.Transpose<double>(cubic)))), cubic);
                // Computes x - (x W Pᵀ)(P W Pᵀ)⁻¹ P, the residual of each row after a weighted
                // least-squares fit of the basis. With npar = 2, P is a single row of ones and P W
                // Pᵀ = 1, so each row loses its weighted mean: for row [2, 4] with weights [1, 3],
                // normalised to [0.25, 0.75], the mean is 3.5 and the row becomes [-1.5, 0.5].
                // npar = 3 removes a weighted straight line. Matrix.Inverse needs P W Pᵀ to be
                // invertible, for example at least npar - 1 nonzero weights.
                result = Accord.Math.Elementwise.Subtract(x, Accord.Math.Matrix.Dot(Accord.Math.Matrix.Dot(Accord.Math.Matrix.Dot(Accord.Math.Matrix.Dot(x, diag_wi), Accord.Math.Matrix.Transpose<double>(cubic)), Accord.Math.Matrix.Inverse(Accord.Math.Matrix.Dot(Accord.Math.Matrix.Dot(cubic, diag_wi), Accord.Math.Matrix.Transpose<double>(cubic)))), cubic));
            }


            // Weights the result column by column; result2 holds the mean of each weighted row. This
            // also applies when npar is 1 or less and result is still x.
            double[][] diff_wi = Accord.Math.Matrix.Dot(result, diag_wi);

            double[] result2 = new double[diff_wi.GetLength(0)];
            for (int j = 0; j < result2.GetLength(0); j++)
            {
                result2[j] = Accord.Math.Matrix.Sum(diff_wi[j]) / diff_wi[j].GetLength(0);
            }


            // Returns the corrected matrix from the npar > 1 branch, or x itself otherwise.
            return result;
        }

        /// <summary>
        /// Builds a size×size identity as a jagged array. Every row is a new array, so callers can
        /// change one row without affecting the others.
        /// </summary>
        double[][] I(int size)
        {
            double[][] eye = new double[size][];
            for (int i = 0; i < size; i++)
            {
                eye[i] = new double[size];
            }
            for (int j = 0; j < size; j++)
            {
                eye[j][j] = 1;
            }

            return eye;
        }

        /// <summary>
        /// Carries one cross-validation split. The "2" arrays hold the held-out fold and the "3"
        /// arrays hold the rest. pos2 and pos3 keep each row's sample Position, so results can be
        /// mapped back to the original samples.
        /// </summary>
        public struct CVGroups
        {
            public int x;
            public int y;

            public double[][] inputs2;
            public double[][] outputs2;
            public double[][] inputs3;
            public double[][] outputs3;
            /// <summary>
            /// getCVGroups leaves these two fields at their defaults; only meanCenter fills them.
            /// </summary>
            public double[] spec_mean3;
            public double lab_mean3;
            public int[] pos2;
            public int[] pos3;

            /// <summary>
            /// After getCVGroups they equal the number of rows in each set, because they are reset
            /// and then counted again as the rows are filled.
            /// </summary>
            public int count2;
            public int count3;
        }

        /// <summary>
        /// Centres the first eqa_nw columns of inputs3 and the single column of outputs3. If
        /// spec_mean3 is null it first computes the means from inputs3 itself, and in that case the
        /// lab_mean3 argument is ignored. If means are supplied, they are used as given, so a
        /// second set can be centred with the means of the first.
        /// </summary>
        CVGroups meanCenter(double[][] inputs3, double[][] outputs3, double[] spec_mean3, double lab_mean3, int eqa_nw)
        {
            CVGroups cVGroups;
            cVGroups = new CVGroups();

            if (spec_mean3 == null)
            {
                // Only the first eqa_nw columns are averaged. Each inputs3 row must have at least
                // eqa_nw entries, and each outputs3 row at least one.
                spec_mean3 = new double[eqa_nw];
                lab_mean3 = 0.0f;

                for (int i = 0; i < inputs3.GetLength(0); i++)
                {
                    for (int y = 0; y < eqa_nw; y++)
                    {
                        spec_mean3[y] += inputs3[i][y];
                    }
                    lab_mean3 += outputs3[i][0];
                }
                for (int a = 0; a < eqa_nw; a++)
                {
                    // Turns the column sums into means. With no rows, 0/0 gives NaN, and every
                    // mean becomes NaN.
                    spec_mean3[a] = spec_mean3[a] / inputs3.GetLength(0);
                }
                lab_mean3 /= inputs3.GetLength(0);
            }

            // Subtracts in place, so the caller's row arrays are changed. Calling this twice on
            // the same rows centres them twice.
            for (int i = 0; i < inputs3.GetLength(0); i++)
            {
                for (int y = 0; y < eqa_nw; y++)
                {
                    inputs3[i][y] -= spec_mean3[y];
                }
                outputs3[i][0] -= lab_mean3;
            }

            // Returns the same array objects it received. The "2" arrays, the positions and the
            // counts stay at their defaults in the returned struct.
            cVGroups.inputs3 = inputs3;
            cVGroups.outputs3 = outputs3;
            cVGroups.spec_mean3 = spec_mean3;
            cVGroups.lab_mean3 = lab_mean3;

            return cVGroups;
        }

        public struct STDans
        {
            public float[] specta;
            public float ssw;
            public float sew;
            public float swi;
            public int wave;
            public int dcj;
        }

        /// <summary>
        /// Splits the first count samples of cvsamples into fold k of groups folds. The list order
        /// decides which samples share a fold. Each selected sample's first eqa_nw Inn values and
        /// its Out value are copied into new arrays, so later centring does not change cvsamples.
        /// groups must be nonzero, because both branches divide or take a remainder by it.
        /// </summary>
        CVGroups getCVGroups(List<CVSample> cvsamples, int CVtype, int eqa_nw, int groups, int k, int count)
        {
            CVGroups cVGroups;
            cVGroups = new CVGroups();
            cVGroups.count2 = 0;
            cVGroups.count3 = 0;

            // When CVtype is greater than 2, folds are interleaved: sample i is held out when i %
            // groups == k. For count 10, groups 3 and k 1, samples 1, 4 and 7 are held out, and
            // the other 7 go to the "3" set.
            if (CVtype > 2)
            {
                // A first pass only counts, so that each array can be allocated at its exact
                // length.
                for (int i = 0; i < count; i++)
                {
                    if (i % groups == k)
                        cVGroups.count2++;
                    else
                        cVGroups.count3++;
                }

                cVGroups.inputs2 = new double[cVGroups.count2][];
                cVGroups.outputs2 = new double[cVGroups.count2][];
                cVGroups.inputs3 = new double[cVGroups.count3][];
                cVGroups.outputs3 = new double[cVGroups.count3][];
                cVGroups.pos2 = new int[cVGroups.count2];
                cVGroups.pos3 = new int[cVGroups.count3];
                // The counters are reset here and then used as write positions while the rows are
                // filled.
                cVGroups.count2 = 0;
                cVGroups.count3 = 0;

                for (int i = 0; i < count; i++)
                {
                    if (i % groups == k)
                    {
                        cVGroups.inputs2[cVGroups.count2] = new double[eqa_nw];
                        cVGroups.outputs2[cVGroups.count2] = new double[1];
                        for (int y = 0; y < eqa_nw; y++)
                        {
                            cVGroups.inputs2[cVGroups.count2][y] = cvsamples[i].Inn[y];

                        }
                        cVGroups.outputs2[cVGroups.count2][0] = cvsamples[i].Out;
                        // Keeps the sample's own Position, not its list index i.
                        cVGroups.pos2[cVGroups.count2] = cvsamples[i].Position;

                        // if selected for validation set...
                        cVGroups.count2++;
                    }
                    else
                    {
                        cVGroups.inputs3[cVGroups.count3] = new double[eqa_nw];
                        cVGroups.outputs3[cVGroups.count3] = new double[1];
                        for (int y = 0; y < eqa_nw; y++)
                        {
                            cVGroups.inputs3[cVGroups.count3][y] = cvsamples[i].Inn[y];

                        }
                        cVGroups.outputs3[cVGroups.count3][0] = cvsamples[i].Out;
                        cVGroups.pos3[cVGroups.count3] = cvsamples[i].Position;

                        cVGroups.count3++;
                    }
                }
            }
            else
            {
                // compute number of samples for calibration and validation set...
                cVGroups.count2 = count / groups;
                // For last fold, need to include all samples to avoid rounding errors.
                if (k == groups - 1)
                {
                    // Otherwise each fold is a contiguous block of count / groups samples, and the
                    // last fold also takes the remainder. For count 10 and groups 3, folds 0 and 1
                    // hold 3 samples and fold 2 holds 4.
                    cVGroups.count2 = cVGroups.count2 + count % groups;
                }
                // The calibration remainder is every sample that isn't in the fold.
                cVGroups.count3 = count - cVGroups.count2;

                cVGroups.inputs2 = new double[cVGroups.count2][];
                cVGroups.outputs2 = new double[cVGroups.count2][];
                cVGroups.inputs3 = new double[cVGroups.count3][];
                cVGroups.outputs3 = new double[cVGroups.count3][];
                cVGroups.pos2 = new int[cVGroups.count2];
                cVGroups.pos3 = new int[cVGroups.count3];
                cVGroups.count2 = 0;
                cVGroups.count3 = 0;

                for (int i = 0; i < count; i++)
                {
                    // Selects the block from k×len to (k+1)×len - 1, where len is the fold length
                    // just allocated. For count 10, groups 3 and k 1, len is 3, so samples 3, 4
                    // and 5 are selected.
                    if ((i > (k * cVGroups.inputs2.GetLength(0)) - 1) && (i < (k + 1) * cVGroups.inputs2.GetLength(0)))
                    {
                        cVGroups.inputs2[cVGroups.count2] = new double[eqa_nw];
                        cVGroups.outputs2[cVGroups.count2] = new double[1];
                        for (int y = 0; y < eqa_nw; y++)
                        {
                            cVGroups.inputs2[cVGroups.count2][y] = cvsamples[i].Inn[y];

                        }
                        cVGroups.pos2[cVGroups.count2] = cvsamples[i].Position;
                        cVGroups.outputs2[cVGroups.count2][0] = cvsamples[i].Out;
                        // if selected for validation set...
                        cVGroups.count2++;
                    }
                    else if (k == groups - 1 && i > count - cVGroups.inputs2.GetLength(0) - 1)
                    {
                        // On the last fold, len includes the remainder, so the block test above
                        // starts too late. This branch also takes every sample with an index of at
                        // least count - len. For count 10, groups 3 and k 2, len is 4: the block
                        // test catches samples 8 and 9, and this branch catches 6 and 7, giving
                        // the last 4 samples.
                        cVGroups.inputs2[cVGroups.count2] = new double[eqa_nw];
                        cVGroups.outputs2[cVGroups.count2] = new double[1];
                        for (int y = 0; y < eqa_nw; y++)
                        {
                            cVGroups.inputs2[cVGroups.count2][y] = cvsamples[i].Inn[y];

                        }
                        cVGroups.pos2[cVGroups.count2] = cvsamples[i].Position;
                        cVGroups.outputs2[cVGroups.count2][0] = cvsamples[i].Out;
                        // if selected for validation set...
                        cVGroups.count2++;
                    }
                    else
                    {
                        // All other samples go to the calibration set, keeping their list order.
                        cVGroups.inputs3[cVGroups.count3] = new double[eqa_nw];
                        cVGroups.outputs3[cVGroups.count3] = new double[1];
                        for (int y = 0; y < eqa_nw; y++)
                        {
                            cVGroups.inputs3[cVGroups.count3][y] = cvsamples[i].Inn[y];
                        }
                        cVGroups.outputs3[cVGroups.count3][0] = cvsamples[i].Out;
                        cVGroups.pos3[cVGroups.count3] = cvsamples[i].Position;

                        cVGroups.count3++;
                    }
                }
            }

            return cVGroups;
        }

        /// <summary>
        /// Results of getHValues, with one row per scored sample. gH holds one value per sample,
        /// and gHs and nHs hold one value per factor. nH and nN rows have 10 slots, but only index
        /// 0 is ever written.
        /// </summary>
        public struct HValues
        {
            public double[] gH;
            public double[][] gHs;
            public double[][] nH;
            public double[][] nHs;
            public int[][] nN;
        }

        /// <summary>
        /// Scores each input row on the first factors PLS weight columns and measures each row
        /// against the same rows. Only gH and gHs are filled; nH rows stay zero, and nHs and nN
        /// stay null. factors must not exceed the columns of pls.Weights, and startfactors must be
        /// between 1 and factors.
        /// </summary>
        HValues getHValues(Accord.Statistics.Analysis.PartialLeastSquaresAnalysis pls, double[][] inputs, int factors, int startfactors)
        {

            HValues hValues;

            hValues = new HValues();
            hValues.gH = new double[inputs.GetLength(0)];
            hValues.gHs = new double[inputs.GetLength(0)][];

            for (int t = 0; t < inputs.GetLength(0); t++)
                hValues.gHs[t] = new double[factors];

            hValues.nH = new double[inputs.GetLength(0)][];
            for (int t = 0; t < inputs.GetLength(0); t++)
                hValues.nH[t] = new double[10];

            double[][] normzscore = new double[inputs.GetLength(0)][];
            double[] numerator = new double[inputs.GetLength(0)];
            double[] denominator = new double[factors];

            // Score t[i][j] is the dot product of row i with weight column j, taken over
            // pls.NumberOfInputs variables. The rows must have at least that many entries.
            for (int i = 0; i < inputs.GetLength(0); i++)
            {
                normzscore[i] = new double[factors];
                for (int j = 0; j < factors; j++)
                {
                    for (int k = 0; k < pls.NumberOfInputs; k++)
                    {
                        normzscore[i][j] = normzscore[i][j] + inputs[i][k] * pls.Weights[k][j];
                    }
                }
            }

            //mean squared zscore (across samples) of each  factor
            for (int i = 0; i < factors; i++)
            {
                for (int j = 0; j < inputs.GetLength(0); j++)
                {
                    denominator[i] += normzscore[j][i] * normzscore[j][i];
                }
                // If a factor's scores are zero for every sample, its mean square is 0, and the
                // divisions below give NaN or infinity.
                denominator[i] = denominator[i] / inputs.GetLength(0);
            }

            for (int p = 0; p < inputs.GetLength(0); p++)
            {
                for (int f = 0; f < factors; f++)
                {
                    numerator[p] += normzscore[p][f] * normzscore[p][f] / denominator[f];
                    // Running average: gHs[p][f] is the sum of t²/mean(t²) over factors 0 to f,
                    // divided by f + 1. With normalised squares 2, 1 and 0 for three factors, it
                    // is 2, 1.5 and 1.
                    hValues.gHs[p][f] = numerator[p] / (f + 1);
                }

                numerator[p] = 0;
                // Restarts the sum over factors startfactors - 1 to factors - 1 only. startfactors
                // = 0 would start at index -1 and throw.
                for (int f = startfactors - 1; f < factors; f++)
                {
                    numerator[p] += normzscore[p][f] * normzscore[p][f] / denominator[f];
                }

                // Divides by the number of factors summed. For factors 5 and startfactors 3,
                // factors 2, 3 and 4 are summed and divided by 3.
                numerator[p] = numerator[p] / (factors - startfactors + 1);

                hValues.gH[p] = numerator[p];

            }

            return hValues;
        }

        /// <summary>
        /// Like the overload above, but it scores the rows of inputt against the reference rows of
        /// inputs. It also fills nHs, plus nH[p][0] and nN[p][0], with nearest-neighbour distances.
        /// Each factor's scale comes from the reference set, so a test row far outside it gets
        /// large values.
        /// </summary>
        HValues getHValues(Accord.Statistics.Analysis.PartialLeastSquaresAnalysis pls, double[][] inputt, double[][] inputs, int factors, int startfactors)
        {

            HValues hValues;

            hValues = new HValues();
            hValues.gH = new double[inputt.GetLength(0)];
            hValues.gHs = new double[inputt.GetLength(0)][];
            for (int k = 0; k < inputt.GetLength(0); k++)
                hValues.gHs[k] = new double[factors];

            hValues.nH = new double[inputt.GetLength(0)][];
            for (int k = 0; k < inputt.GetLength(0); k++)
                hValues.nH[k] = new double[10];

            hValues.nHs = new double[inputt.GetLength(0)][];
            for (int k = 0; k < inputt.GetLength(0); k++)
                hValues.nHs[k] = new double[factors];


            hValues.nN = new int[inputt.GetLength(0)][];
            for (int k = 0; k < inputt.GetLength(0); k++)
                hValues.nN[k] = new int[10];


            double[][] normzscore = new double[inputt.GetLength(0)][];
            double[] numerator = new double[inputt.GetLength(0)];
            double[] denominator = new double[factors];

            for (int i = 0; i < inputt.GetLength(0); i++)
            {
                normzscore[i] = new double[factors];
                for (int j = 0; j < factors; j++)
                {
                    for (int k = 0; k < pls.NumberOfInputs; k++)
                    {
                        normzscore[i][j] = normzscore[i][j] + inputt[i][k] * pls.Weights[k][j];
                    }
                }
            }

            #region slower


            // Reference scores use the same weight columns, so both sets sit in the same score
            // space.
            double[][] xnormzscore = new double[inputs.GetLength(0)][];
            for (int i = 0; i < inputs.GetLength(0); i++)
            {
                xnormzscore[i] = new double[factors];
                for (int j = 0; j < factors; j++)
                {
                    for (int k = 0; k < pls.NumberOfInputs; k++)
                    {
                        xnormzscore[i][j] = xnormzscore[i][j] + inputs[i][k] * pls.Weights[k][j];
                    }
                }
            }


            //mean squared zscore (across samples) of each  factor
            for (int i = 0; i < factors; i++)
            {
                for (int j = 0; j < inputs.GetLength(0); j++)
                {
                    denominator[i] += xnormzscore[j][i] * xnormzscore[j][i];
                }
                // The scaling denominators use only the reference rows. An empty inputs set makes
                // them NaN.
                denominator[i] = denominator[i] / inputs.GetLength(0);
            }

            for (int p = 0; p < inputt.GetLength(0); p++)
            {
                double[] numerator_f = new double[factors];
                double numerator_f2 = 0;
                // The loop starts at factor 1. gHs[p][0] stays 0, and factor 0 is in none of these
                // running sums, although each sum is still divided by f + 1.
                for (int f = 1; f < factors; f++)
                {
                    numerator_f[f] += normzscore[p][f] * normzscore[p][f] / denominator[f];
                    numerator_f2 += numerator_f[f];
                    hValues.gHs[p][f] = numerator_f2 / (f + 1);
                }


                for (int f = startfactors - 1; f < factors; f++)
                {

                    // Sums the squares of the running averages themselves, not the per-factor
                    // terms.
                    numerator[p] += hValues.gHs[p][f] * hValues.gHs[p][f];
                }

                numerator[p] = numerator[p] / (factors - startfactors + 1);

                // gH is the root mean square of gHs over factors startfactors - 1 to factors - 1.
                // For factors 4, startfactors 2 and gHs values 1, 2 and 2, it is sqrt((1 + 4 + 4)
                // / 3) = sqrt(3).
                hValues.gH[p] = Math.Sqrt(numerator[p]);
            }


            for (int p = 0; p < inputt.GetLength(0); p++)
            {
                // 100000 acts as the starting best. A distance at or above it is never recorded,
                // and if nothing qualifies the value stays 100000.
                double nearestDistance = 100000;
                int nearestSample = 0;
                for (int f = 1; f < factors; f++)
                {
                    nearestDistance = 100000;
                    nearestSample = 0;
                    for (int j = 0; j < inputs.GetLength(0); j++)
                    {
                        double ss = 0;
                        // For column f of nHs, only the first f factors (0 to f - 1) are compared.
                        // The sum is then divided by f + 1. nHs[p][0] stays 0.
                        for (int m = 0; m < f; m++)
                        {
                            ss += (normzscore[p][m] - xnormzscore[j][m]) * (normzscore[p][m] - xnormzscore[j][m]) / denominator[m];
                        }
                        ss /= f + 1;

                        // Distances of 0.00001 or less are skipped, so a reference row identical
                        // to the test row, such as the test row itself, is not its own nearest
                        // neighbour in nHs.
                        if (ss > 0.00001 && ss < nearestDistance)
                        {
                            nearestDistance = ss;
                            nearestSample = j;
                        }
                    }
                    hValues.nHs[p][f] = nearestDistance;

                }


                nearestDistance = 100000;
                nearestSample = 0;

                // The overall nearest neighbour uses factors startfactors - 1 to factors - 1 with
                // no lower threshold, so an identical reference row gives 0 here.
                for (int j = 0; j < inputs.GetLength(0); j++)
                {
                    double ss = 0;
                    for (int f = startfactors - 1; f < factors; f++)
                    {
                        ss += (normzscore[p][f] - xnormzscore[j][f]) * (normzscore[p][f] - xnormzscore[j][f]) / denominator[f];
                    }

                    if (ss < nearestDistance)
                    {
                        nearestDistance = ss;
                        nearestSample = j;
                    }
                }
                // Stores the distance averaged over the factors used, and in nN the index of that
                // row within inputs. When inputs is empty, the values stay 100000 and 0.
                hValues.nH[p][0] = nearestDistance / (factors - startfactors + 1);
                hValues.nN[p][0] = nearestSample;

            }
            #endregion


            return hValues;
        }

        /// <summary>
        /// Same computation as the first overload, for a PLShome model. Its Weights is a
        /// rectangular array indexed [input, factor]. Again only gH and gHs are filled.
        /// </summary>
        HValues getHValues(PLShome pls, double[][] inputs, int factors, int startfactors)
        {
            HValues hValues;

            hValues = new HValues();
            hValues.gH = new double[inputs.GetLength(0)];
            hValues.gHs = new double[inputs.GetLength(0)][];

            for (int t = 0; t < inputs.GetLength(0); t++)
                hValues.gHs[t] = new double[factors];

            hValues.nH = new double[inputs.GetLength(0)][];
            for (int t = 0; t < inputs.GetLength(0); t++)
                hValues.nH[t] = new double[10];

            double[][] normzscore = new double[inputs.GetLength(0)][];
            double[] numerator = new double[inputs.GetLength(0)];
            double[] denominator = new double[factors];



            for (int i = 0; i < inputs.GetLength(0); i++)
            {
                normzscore[i] = new double[factors];
                for (int j = 0; j < factors; j++)
                {
                    for (int k = 0; k < pls.NumberOfInputs; k++)
                    {
                        // pls.NumberOfInputs sets how many variables enter each score, so each
                        // input row needs at least that many entries.
                        normzscore[i][j] = normzscore[i][j] + inputs[i][k] * pls.Weights[k, j];
                    }
                }
            }

            //mean squared zscore (across samples) of each  factor
            for (int i = 0; i < factors; i++)
            {
                for (int j = 0; j < inputs.GetLength(0); j++)
                {
                    denominator[i] += normzscore[j][i] * normzscore[j][i];
                }
                denominator[i] = denominator[i] / inputs.GetLength(0);
            }



            for (int p = 0; p < inputs.GetLength(0); p++)
            {
                for (int f = 0; f < factors; f++)
                {
                    // gHs[p][f] is the running average of normalised squared scores over factors 0
                    // to f. gH then averages factors startfactors - 1 to factors - 1 only.
                    numerator[p] += normzscore[p][f] * normzscore[p][f] / denominator[f];
                    hValues.gHs[p][f] = numerator[p] / (f + 1);
                }

                numerator[p] = 0;
                for (int f = startfactors - 1; f < factors; f++)
                {
                    numerator[p] += normzscore[p][f] * normzscore[p][f] / denominator[f];
                }

                numerator[p] = numerator[p] / (factors - startfactors + 1);

                hValues.gH[p] = numerator[p];

            }


            return hValues;
        }


        /// <summary>
        /// Same computation as the inputt/inputs overload, for a PLShome model with rectangular
        /// Weights. It gives the same gH, gHs, nHs, nH[p][0] and nN[p][0], with the same skipped
        /// factor 0 and the same thresholds.
        /// </summary>
        HValues getHValues(PLShome pls, double[][] inputt, double[][] inputs, int factors, int startfactors)
        {

            HValues hValues;

            hValues = new HValues();
            hValues.gH = new double[inputt.GetLength(0)];
            hValues.gHs = new double[inputt.GetLength(0)][];
            for (int k = 0; k < inputt.GetLength(0); k++)
                hValues.gHs[k] = new double[factors];

            hValues.nH = new double[inputt.GetLength(0)][];
            for (int k = 0; k < inputt.GetLength(0); k++)
                hValues.nH[k] = new double[10];

            hValues.nHs = new double[inputt.GetLength(0)][];
            for (int k = 0; k < inputt.GetLength(0); k++)
                hValues.nHs[k] = new double[factors];


            hValues.nN = new int[inputt.GetLength(0)][];
            for (int k = 0; k < inputt.GetLength(0); k++)
                hValues.nN[k] = new int[10];


            double[][] normzscore = new double[inputt.GetLength(0)][];
            double[] numerator = new double[inputt.GetLength(0)];
            double[] denominator = new double[factors];

            for (int i = 0; i < inputt.GetLength(0); i++)
            {
                normzscore[i] = new double[factors];
                for (int j = 0; j < factors; j++)
                {
                    for (int k = 0; k < pls.NumberOfInputs; k++)
                    {
                        // Test rows are projected here; the reference rows are projected below
                        // with the same weight columns.
                        normzscore[i][j] = normzscore[i][j] + inputt[i][k] * pls.Weights[k, j];
                    }
                }
            }

            #region slower...


            double[][] xnormzscore = new double[inputs.GetLength(0)][];
            for (int i = 0; i < inputs.GetLength(0); i++)
            {
                xnormzscore[i] = new double[factors];
                for (int j = 0; j < factors; j++)
                {
                    for (int k = 0; k < pls.NumberOfInputs; k++)
                    {
                        xnormzscore[i][j] = xnormzscore[i][j] + inputs[i][k] * pls.Weights[k, j];
                    }
                }
            }


            //mean squared zscore (across samples) of each  factor
            for (int i = 0; i < factors; i++)
            {
                for (int j = 0; j < inputs.GetLength(0); j++)
                {
                    denominator[i] += xnormzscore[j][i] * xnormzscore[j][i];
                }
                denominator[i] = denominator[i] / inputs.GetLength(0);
            }

            // gHs skips factor 0, and gH is the root mean square of gHs from startfactors - 1
            // onward, as in the Accord overload.
            for (int p = 0; p < inputt.GetLength(0); p++)
            {
                double[] numerator_f = new double[factors];
                double numerator_f2 = 0;
                for (int f = 1; f < factors; f++)
                {
                    numerator_f[f] += normzscore[p][f] * normzscore[p][f] / denominator[f];
                    numerator_f2 += numerator_f[f];
                    hValues.gHs[p][f] = numerator_f2 / (f + 1);
                }


                for (int f = startfactors - 1; f < factors; f++)
                {

                    numerator[p] += hValues.gHs[p][f] * hValues.gHs[p][f];
                }

                numerator[p] = numerator[p] / (factors - startfactors + 1);

                hValues.gH[p] = Math.Sqrt(numerator[p]);
            }


            // For each factor count f, this finds the nearest reference row beyond the 0.00001
            // threshold, over the first f factors. Then it finds the overall nearest row, with no
            // threshold, over factors startfactors - 1 to factors - 1.
            for (int p = 0; p < inputt.GetLength(0); p++)
            {
                double nearestDistance = 100000;
                int nearestSample = 0;
                for (int f = 1; f < factors; f++)
                {
                    nearestDistance = 100000;
                    nearestSample = 0;
                    for (int j = 0; j < inputs.GetLength(0); j++)
                    {
                        double ss = 0;
                        for (int m = 0; m < f; m++)
                        {
                            ss += (normzscore[p][m] - xnormzscore[j][m]) * (normzscore[p][m] - xnormzscore[j][m]) / denominator[m];
                        }
                        ss /= f + 1;

                        if (ss > 0.00001 && ss < nearestDistance)
                        {
                            nearestDistance = ss;
                            nearestSample = j;
                        }
                    }
                    hValues.nHs[p][f] = nearestDistance;

                }


                nearestDistance = 100000;
                nearestSample = 0;

                // With a zero threshold here, a test row that also appears in inputs gets nH[p][0]
                // = 0, and its own index goes to nN[p][0].
                for (int j = 0; j < inputs.GetLength(0); j++)
                {
                    double ss = 0;
                    for (int f = startfactors - 1; f < factors; f++)
                    {
                        ss += (normzscore[p][f] - xnormzscore[j][f]) * (normzscore[p][f] - xnormzscore[j][f]) / denominator[f];
                    }

                    if (ss < nearestDistance)
                    {
                        nearestDistance = ss;
                        nearestSample = j;
                    }
                }
                hValues.nH[p][0] = nearestDistance / (factors - startfactors + 1);
                hValues.nN[p][0] = nearestSample;

            }
            #endregion


            return hValues;
        }


    }


}

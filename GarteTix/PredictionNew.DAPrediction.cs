/*
 * Classifies every spectrum held in a Spectra object against each configured model and writes the
 * outcome into shared fields indexed [spectrum][model]. Each spectrum is optionally matched to a
 * standard, resampled onto the model's wavelength axis when the axes differ, and pretreated. It is
 * then reduced to a feature vector, either PCA scores or points sampled every rf positions. An SVM
 * decision or the nearest PCA group gives a group number, which the substitution tables map to a
 * name. The per-model fields must already be filled before this method is called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using IronPython.Hosting;
using Accord.MachineLearning.VectorMachines;
using Accord.Statistics.Kernels;
using Accord.MachineLearning;
using Accord.Statistics.Analysis;
using RDotNet;
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.Math.Optimization.Losses;
using Accord.Neuro;
using Accord.Statistics.Analysis.Base;
using System.Security.Cryptography;
using Accord.Math;
using System.Security.Policy;
using System.Windows.Forms;

namespace GarteTix
{
    public partial class PredictionNew
    {
        /// <summary>
        /// Method to calculate the Qvalues for stats.
        /// </summary>
        /// <param name="spc">Spectra.</param>
        /// <returns>0</returns>
        public int calculateDA(Spectra spc)
        {
            running = true;
            float[] data1 = new float[spc.nw];
            float[] IR1 = new float[spc.nw];

            // The four result arrays are rebuilt on every call, so results from earlier calls are
            // discarded.
            l_erg = new float[spc.ns][][];

            l_H = new float[spc.ns][][];
            l_nH = new float[spc.ns][][];
            l_Neighbor = new string[spc.ns][][];

            // string array containing the pair-wise matching tables
            string[][] tables = new string[spc.nc][];
            for (int p = 0; p < nc; p++)
            {
                // Each substitution entry is split into its lines; each line maps a name to a
                // group number and is parsed after classification.
                tables[p] = substitution[p].Split(new[] { '\n' });
            }

            for (int j = 0; j < spc.ns; j++)
            {
                l_erg[j] = new float[nc][];
                l_H[j] = new float[nc][];
                l_nH[j] = new float[nc][];
                l_Neighbor[j] = new string[nc][];

                for (int i = 0; i < spc.nw; i++)
                {
                    // Row j of spc.l_spect is copied so that each model starts from the same raw
                    // spectrum.
                    data1[i] = spc.l_spect[j, i];
                }

                for (int i = 0; i < nc; i++)
                {
                    erg = new float[1];
                    l_erg[j][i] = new float[1];
                    l_nH[j][i] = new float[1];
                    l_Neighbor[j][i] = new string[1];

                    int wave = spc.nw;
                    float ssw = spc.sw;
                    float sew = spc.ew;
                    float swi = spc.wi;
                    int dcj = spc.nw1;

                    float[] oIR = new float[spc.nw];
                    for (int k = 0; k < wave; k++)
                    {
                        oIR[k] = data1[k];
                    }

                    if (std_flag[i])
                    {
                        // The standard matching can change the spectrum and its axis (point count,
                        // start, end, interval), so every later step uses these local values
                        // rather than spc's.
                        var ident1 = matchstdspc(data1, spc.sw, spc.ew, spc.wi, spc.nw, i, wave, ssw, sew, swi, dcj);
                        oIR = ident1.specta;
                        wave = ident1.wave;
                        ssw = ident1.ssw;
                        sew = ident1.sew;
                        swi = ident1.swi;
                        dcj = ident1.dcj;
                    }

                    // Axes are treated as equal when start, end and interval each differ by less
                    // than 0.01; otherwise SpLine resamples the spectrum onto model i's grid and
                    // the local axis takes the model's values.
                    if (Math.Abs(sw[i] - ssw) < 0.01 && Math.Abs(ew[i] - sew) < 0.01 && Math.Abs(wi[i] - swi) < 0.01)
                    {
                    }
                    else
                    {
                        STDans ident1 = SpLine(oIR, ssw, swi, wave, sw[i], wi[i], nw[i], dcj);
                        oIR = ident1.specta;
                        dcj = ident1.dcj;
                        wave = nw[i];
                        ssw = sw[i];
                        sew = ew[i];
                        swi = wi[i];
                    }

                    // dcj is taken from the model, whatever matching or resampling returned.
                    dcj = nw1[i];
                    IR1 = pretreatment(oIR, wave, i, dcj);

                    double[] input = null;
                    if (UID[i].StartsWith("PCA scores"))
                    {
                        input = new double[Eigenvalues.Length];
                        for (int k = 0; k < Eigenvalues.Length; k++)
                        {
                            int h = 0;
                            for (int j1 = 0; j1 < wave; j1++)
                            {
                                // Only positions whose pcaoi entry is neither the character '0'
                                // nor zero count, and h advances only on them, so pcamean, pcasd
                                // and weights are indexed by included position. With a mask "101",
                                // j1 = 0 uses h = 0 and j1 = 2 uses h = 1.
                                if (pcaoi[j1] != '0' && pcaoi[j1] != 0)
                                {
                                    // When the standard deviation is near zero (at most 1E-7), the
                                    // value is only centred, so division by zero is avoided.
                                    if (Math.Abs(pcasd[h]) > 1E-7)
                                        input[k] = input[k] + (IR1[j1] - pcamean[h]) / pcasd[h] * weights[k][h][0];  // Scores [ncomponent][nwave][0]
                                    else
                                        input[k] = input[k] + (IR1[j1] - pcamean[h]) * weights[k][h][0];
                                    h++;
                                }
                            }
                        }

                    }
                    else
                    {
                        // Calculate non-constant positions of the spectra
                        int nconstant = 0;
                        // Counts the sampled positions: every rf[i]-th point from preoffset, below
                        // wave - postoffset. With preoffset 2, rf 3, wave 20 and postoffset 2, the
                        // points are j1 = 2, 5, 8, 11, 14, 17, so 6 inputs.
                        for (int j1 = preoffset; j1 < spc.nw; j1++)
                        {
                            if (((j1 - preoffset) % rf[i]) == 0 && j1 < wave - postoffset) 
                                nconstant++;
                        }

                        input = new double[nconstant];
                        for (int h = 0; h < nconstant; h++)
                        {
                            input[h] = IR1[h * rf[i] +preoffset];
                        }
                    }

                    if (subtype[i] == "SVM")
                    {
                        l_H[j][i] = new float[d3array[i].Length];

                        // The SVM decision is used as the group number for this model.
                        double decision = mcs[i].Decide(input);
                        double[] logLikelihood = mcs[i].LogLikelihoods(input);

                        double[] probabilities = mcs[i].Probabilities(input);

                        // For each group in d3array, entry 0 acts as a lower and entry 4 as an
                        // upper limit per feature. l_H counts how many limits the input breaks, so
                        // a lower count means the input fits that group more closely.
                        for (int j1 = 0; j1 < d3array[i].Length; j1++)
                        {
                            int outsideCount = 0;
                            for (int k = 0; k < input.Length; k++)
                            {
                                if (d3array[i][j1][k][0] > input[k])
                                    outsideCount++;

                                if (d3array[i][j1][k][4] < input[k])
                                    outsideCount++;
                            }

                            l_H[j][i][j1] = outsideCount;
                        }
                        
                        l_erg[j][i][0] = (float)decision;
                    }
                    else
                    {
                        l_H[j][i] = new float[d3array[i].Length];

                        for (int all = 0; all < l_pca[i].Count; all++)
                        {
                            double[] scores = new double[l_pca[i][all].Eigenvalues.Length];

                            for (int k = 0; k < l_pca[i][all].Eigenvalues.Length; k++)
                            {
                                // Project the spectra onto the feature space
                                for (int pos = 0; pos < eqa_nw[i]; pos++)
                                {    
                                    // The input is centred by the group's means and projected onto
                                    // each component, using the first eqa_nw[i] inputs.
                                    scores[k] = scores[k] + (input[pos] - l_pca[i][all].Means[pos]) * l_pca[i][all].ComponentVectors[k][pos];
                                }
                            }

                            double sum = 0;
                            // Squared scores are scaled by their eigenvalues, skipping the last
                            // component. The sum is divided by the number of components minus one,
                            // giving a mean scaled distance to that group.
                            for (int k = 0; k < l_pca[i][all].Eigenvalues.Length - 1; k++)
                            {
                                sum += scores[k] * scores[k] / l_pca[i][all].Eigenvalues[k];
                            }

                            l_H[j][i][all] = (float)(sum / (l_pca[i][all].Eigenvalues.Length - 1));
                        }

                        // End of projecting

                        // Find closest group:
                        int gr = 0;
                        // The group with the smallest distance wins; on a tie the lower index is
                        // kept.
                        for (int all = 1; all < l_pca[i].Count; all++)
                        {
                            if (l_H[j][i][all] < l_H[j][i][gr])
                            {
                                gr = all;
                            }
                        }

                        // Assign group by inserting the nearest group neighbor.
                        l_erg[j][i][0] = gr;
                    }

                    int group = (int)l_erg[j][i][0];
                    // The neighbor stays empty when no table line names the chosen group.
                    l_Neighbor[j][i][0] = "";

                    // Parses Neighbor by splitting the tables by substitution and finding the closest neighbors.
                    for (int k = 0; k < tables[i].Length; k++)
                    {
                        // Splitting on the characters '-' and '>' leaves an empty field between
                        // the parts. "Name->3" gives ["Name", "", "3"], so the number sits at
                        // index 2; "A->B->2" gives five fields, with the number at index 4. A
                        // non-numeric field makes short.Parse throw a FormatException. When
                        // several lines match, the last one wins.
                        string[] tmp1 = tables[i][k].Split("->".ToCharArray());
                        if (tmp1.Length >= 3 && tables[i][k].LastIndexOf("->") == tables[i][k].IndexOf("->"))
                        {
                            // If two classes, assign name when correct
                            if (group == short.Parse(tmp1[2]))
                            {
                                l_Neighbor[j][i][0] = tmp1[0];
                            }
                        }
                        else if (tmp1.Length > 3)
                        {
                            // If three classes, assign name when correct
                            if (group == short.Parse(tmp1[4]))
                            {
                                l_Neighbor[j][i][0] = tmp1[0];
                            }
                        }
                    }
                }
            }

            // Always returns 0; results are only available through the fields.
            return 0;
        }

    }
}

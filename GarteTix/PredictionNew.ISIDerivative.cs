/*
 * Computes a discrete difference of selectable order and spacing over a float array, then runs two
 * moving-average passes over the result and returns the twice-smoothed array. Data moves through
 * three buffers of the same length: the difference goes into dX, the first average into SmoothedA
 * and the second into SmoothedB. Each pass reads only the index range the previous stage filled.
 * The class fields preoffset and postoffset are overwritten on every call and grow at each stage.
 * After return they hold how many leading and trailing entries, beyond ppreoffset and ppostoffset,
 * were never filled and so remain zero.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Management;
using System.Net.NetworkInformation;
using System.Data.SQLite;

using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Annotations;

using MathNet.Numerics.Statistics;
using MathNet.Numerics.LinearAlgebra.Single;
using MathNet.Numerics.LinearAlgebra.Double;

using Microsoft.Win32;
using Ionic.Zlib;
using Renci.SshNet;
using HelixToolkit.Wpf;
using OxyPlot.Wpf;
using Ionic.Zip;

using Accord.Neuro.Networks;
using Accord.Neuro;
using Accord;
using Accord.Neuro.Learning;
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.MachineLearning.VectorMachines;
using IronPython;
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using System.Windows.Threading;
using System.Net.Mail;
using Accord.Statistics.Analysis;
using System.Speech.Synthesis;
using PdfSharpCore.Charting;

using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;

using MigraDocCore.Rendering;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Drawing.Layout;
using PdfSharpCore.Pdf.Content.Objects;
using PdfSharpCore.Pdf.IO;
using Document = MigraDocCore.DocumentObjectModel.Document;
using Orientation = MigraDocCore.DocumentObjectModel.Orientation;
using Table = MigraDocCore.DocumentObjectModel.Tables.Table;
using System.Runtime.CompilerServices;

namespace GarteTix
{
	public partial class PredictionNew
	{
#region ISIableit
	/// <summary>
	/// Returns a new array of length wave. X must hold at least wave - ppostoffset entries, because
	/// every read of X stays below that index. n selects the difference order (0 to 4), m the
	/// spacing between stencil points, and o and p the window widths (1 to 40) of the two averaging
	/// passes. An n, o or p outside those ranges matches no case and leaves its buffer all zero,
	/// which makes every later stage zero as well. ppreoffset and ppostoffset are only read here,
	/// never set.
	/// </summary>
	public float[] ISIableit(float[] X, int n, int m, int o, int p, int wave)

	{  
		int i;
		// Working copies of the parameters; the switches and loops below use only these.
		int nn = n;
		int mm = m;
		int oo = o;
		int pp = p;
		int waves = wave;

		// All three buffers start at zero, and no stage writes outside its valid range, so the
		// unreached positions of the result are 0.
		float[] dX = new float[waves];
		float[] SmoothedA = new float[waves];
		float[] SmoothedB = new float[waves];
		

        // calculate the new pre- and post offset values corresponding to new d and s
        preoffset = nn * mm / 2;
        // Integer division rounds nn * mm / 2 down and (nn * mm + 1) / 2 up, so an odd product
        // puts the extra point on the trailing side: n = 1, m = 3 gives preoffset 1 and postoffset
        // 2.
        postoffset = (nn * mm + 1) / 2;
        
		// The rounded-down and rounded-up halves add back to the product, so stencilReach equals
		// nn * mm, the distance from the first to the last stencil point; for n = 2, m = 3 it is 3
		// + 3 = 6.
		int stencilReach = preoffset + postoffset;
		
		// Each nonzero order reads X at i, i + m, up to i + n*m, and stores the result at
		// dX[preoffset + i], the centre of its stencil rather than its first point.
		switch (nn)
        {
            // Order zero copies X unshifted over the fixed range from ppreoffset up to wave -
            // ppostoffset; preoffset and postoffset are both 0 here, so the averaging passes start
            // from that same range.
            case 0: // calc dY
                for (i = ppreoffset; i < waves - ppostoffset; i++)
                {
                    dX[i] = X[i];
                }
                break;
            // With m = 3, preoffset is 1, so X[i] - X[i+3] is stored at dX[i+1].
            case 1: // calc dY = X[i] - X[i+m]
                // Subtracting stencilReach from the bound keeps the farthest read, X[i + m], below
                // wave - ppostoffset.
                for (i = ppreoffset; i < waves - ppostoffset - stencilReach; i++)
                {
                    dX[preoffset + i] = X[i] - X[mm + i];
                }
                break;
            // The coefficients are the binomial row 1, -2, 1, with alternating signs. The highest
            // index read is i + 2m, which the stencilReach term in the bound keeps inside the
            // spectrum.
            case 2: // calc dY = X[i] - 2X[i+m] + X[i+2m]
                // If wave were 100 and both fixed margins 0, with m = 3: i runs from 0 to 93, the
                // last read is X[99], and dX[3] through dX[96] are filled.
                for (i = ppreoffset; i < waves - ppostoffset - stencilReach; i++)
                {
                    dX[preoffset + i] = X[i] - 2 * X[mm + i] + X[2 * mm + i];
                }
                break;
            // With m = 1, preoffset is 1 and postoffset is 2, so the value for the stencil X[i] to
            // X[i+3] lands at dX[i+1].
            case 3: // calc dY = X[i] - 3X[i+m] + 3X[i+2m] - X[i+3m]
                for (i = ppreoffset; i < waves - ppostoffset - stencilReach; i++)
                {
                    dX[preoffset + i] = X[i] - 3 * X[mm + i] + 3 * X[2 * mm + i] - X[3 * mm + i];
                }
                break;
            // The coefficients 1, -4, 6, -4, 1 sum to zero, so a constant input gives 0. With m =
            // 2 the reach is 8 and the value lands at dX[i+4], the middle of the stencil.
            case 4: // calc dY = X[i] - 4X[i+m] + 6X[i+2m] - 4X[i+3m] + X[i+4m]
                for (i = ppreoffset; i < waves - ppostoffset - stencilReach; i++)
                {
                    dX[preoffset + i] = X[i] - 4 * X[mm + i] + 6 * X[2 * mm + i] - 4 * X[3 * mm + i] + X[4 * mm + i];
                }
                break;
        }
        // For a window of k points, each case adds (k-1)/2 rounded down to preoffset and k/2
        // rounded down to postoffset. The loop therefore starts at the first filled dX entry plus
        // the window's backward reach and stops where its forward reach would pass the last filled
        // entry. Each pass shortens the valid range by k - 1 entries.
        switch (oo) // apply smoothing 
        {
            // Window 1 leaves both margins unchanged. It copies the fixed range as is, including
            // the zeros that dX holds outside its filled part.
            case 1: // no smoothing
                for (i = ppreoffset; i < waves - ppostoffset; i++)
                {
                    SmoothedA[i] = dX[i];
                }
                break;
            // The two-point window reads i and i+1, so only the trailing margin grows; assigning
            // preoffset to itself leaves it as it was.
            case 2: // 2 data points adjacent averaging: # y = (x1+x2)/2
                preoffset = preoffset;
                postoffset++;
                // In the order-two example (margins 3 and 3, dX filled at 3 to 96), the margins
                // become 3 and 4, so i runs from 3 to 95 and reads dX[3] through dX[96].
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    // dX holds floats, so the sum and the division stay in floating point.
                    SmoothedA[i] = (dX[i] + dX[i + 1]) / 2;
                }
                break;
            // The three-point window is centred on i, so both margins grow by one.
            case 3: // 3 data points adjacent averaging: # y = (x1+x2+x3)/3 etc.
                preoffset++;
                postoffset++;
                // In the order-two example the margins become 4 and 4, so i runs from 4 to 95 and
                // reads exactly dX[3] through dX[96].
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 1] + dX[i] + dX[i + 1]) / 3;
                }
                break;
            // The four points are i-1 through i+2, one back and two forward, so the margins grow
            // by 1 and 2.
            case 4: // 4 data points adjacent averaging
                preoffset++;
                postoffset = postoffset + 2;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2]) / 4;
                }
                break;
            // The five-point window spans i-2 to i+2. In the order-two example it gives margins 5
            // and 5 and fills SmoothedA[5] through SmoothedA[94], which is 90 entries, four fewer
            // than dX.
            case 5: // 5 data points adjacent averaging
                preoffset = preoffset + 2;
                postoffset = postoffset + 2;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2]) / 5;
                }
                break;
            // The six points are two before i and three after; in an even window, the point beyond
            // the centred odd window always goes forward.
            case 6: // 6 data points adjacent averaging
                preoffset = preoffset + 2;
                postoffset = postoffset + 3;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3]) / 6;
                }
                break;
            // The seven-point window is centred, three entries on each side, so three more entries
            // are trimmed at each end of the valid range.
            case 7: // 7 data points adjacent averaging
                preoffset = preoffset + 3;
                postoffset = postoffset + 3;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3]) / 7;
                }
                break;
            // Eight points span i-3 to i+4. After order one with m = 3 (dX filled at 1 to 97 for
            // wave 100 and zero fixed margins), the margins become 4 and 6 and i runs from 4 to
            // 93.
            case 8: // 8 data points adjacent averaging
                preoffset = preoffset + 3;
                postoffset = postoffset + 4;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4]) / 8;
                }
                break;
            // The centred nine-point window reaches four entries each way; for example,
            // SmoothedA[j] averages dX[j-4] through dX[j+4].
            case 9: // 9 data points adjacent averaging
                preoffset = preoffset + 4;
                postoffset = postoffset + 4;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4]) / 9;
                }
                break;
            // The ten points are four before i and five after, so the margins grow by 4 and 5.
            case 10: // 10 data points adjacent averaging
                preoffset = preoffset + 4;
                postoffset = postoffset + 5;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5]) / 10;
                }
                break;
            // After order zero with wave 100 and zero fixed margins, the margins become 5 and 5
            // and i runs from 5 to 94; SmoothedA[5] averages dX[0] through dX[10].
            case 11: // 11 data points adjacent averaging
                preoffset = preoffset + 5;
                postoffset = postoffset + 5;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5]) / 11;
                }
                break;
            // Twelve points: five before i and six after.
            case 12: // 12 data points adjacent averaging
                preoffset = preoffset + 5;
                postoffset = postoffset + 6;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6]) / 12;
                }
                break;
            // The thirteen-point window is centred, six entries each side, and drops twelve
            // entries from the valid range.
            case 13: // 13 data points adjacent averaging
                preoffset = preoffset + 6;
                postoffset = postoffset + 6;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6]) / 13;
                }
                break;
            // Fourteen points span i-6 to i+7, so the margins grow by 6 and 7.
            case 14: // 14 data points adjacent averaging
                preoffset = preoffset + 6;
                postoffset = postoffset + 7;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7]) / 14;
                }
                break;
            // The fifteen-point window is centred, seven entries each side.
            case 15: // 15 data points adjacent averaging
                preoffset = preoffset + 7;
                postoffset = postoffset + 7;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7]) / 15;
                }
                break;
            // Sixteen points: seven before i and eight after.
            case 16: // 16 data points adjacent averaging
                preoffset = preoffset + 7;
                postoffset = postoffset + 8;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8]) / 16;
                }
                break;
            // The seventeen-point window is centred, eight entries each side; with 100 filled dX
            // entries, 84 averaged values remain.
            case 17: // 17 data points adjacent averaging
                preoffset = preoffset + 8;
                postoffset = postoffset + 8;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8]) / 17;
                }
                break;
            // Eighteen points span i-8 to i+9, so the margins grow by 8 and 9.
            case 18: // 18 data points adjacent averaging
                preoffset = preoffset + 8;
                postoffset = postoffset + 9;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9]) / 18;
                }
                break;
            // The nineteen-point window is centred, nine entries each side.
            case 19: // 19 data points adjacent averaging
                preoffset = preoffset + 9;
                postoffset = postoffset + 9;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9]) / 19;
                }
                break;
            // Twenty points: nine before i and ten after; the leading and trailing margins grow by
            // 9 and 10.
            case 20: // 20 data points adjacent averaging
                preoffset = preoffset + 9;
                postoffset = postoffset + 10;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10]) / 20;
                }
                break;
            // The twenty-one-point window is centred, ten entries each side.
            case 21: // 21 data points adjacent averaging
                preoffset = preoffset + 10;
                postoffset = postoffset + 10;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10]) / 21;
                }
                break;
            // Twenty-two points span i-10 to i+11.
            case 22: // 22 data points adjacent averaging
                preoffset = preoffset + 10;
                postoffset = postoffset + 11;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10] + dX[i + 11]) / 22;
                }
                break;
            // The twenty-three-point window is centred, eleven entries each side.
            case 23: // 23 data points adjacent averaging
                preoffset = preoffset + 11;
                postoffset = postoffset + 11;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 11] + dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10] + dX[i + 11]) / 23;
                }
                break;
            // Twenty-four points: eleven before i and twelve after.
            case 24: // 24 data points adjacent averaging
                preoffset = preoffset + 11;
                postoffset = postoffset + 12;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 11] + dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10] + dX[i + 11] + dX[i + 12]) / 24;
                }
                break;
            // After order zero with wave 100 and zero fixed margins, the centred twenty-five-point
            // window gives margins 12 and 12, so i runs from 12 to 87 and reads dX[0] through
            // dX[99].
            case 25: // 25 data points adjacent averaging
                preoffset = preoffset + 12;
                postoffset = postoffset + 12;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 12] + dX[i - 11] + dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10] + dX[i + 11] + dX[i + 12]) / 25;
                }
                break;
            // Twenty-six points span i-12 to i+13, so the margins grow by 12 and 13.
            case 26: // 26 data points adjacent averaging
                preoffset = preoffset + 12;
                postoffset = postoffset + 13;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 12] + dX[i - 11] + dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10] + dX[i + 11] + dX[i + 12] + dX[i + 13]) / 26;
                }
                break;
            // The twenty-seven-point window is centred, thirteen entries each side.
            case 27: // 27 data points adjacent averaging
                preoffset = preoffset + 13;
                postoffset = postoffset + 13;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 13] + dX[i - 12] + dX[i - 11] + dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10] + dX[i + 11] + dX[i + 12] + dX[i + 13]) / 27;
                }
                break;
            // Twenty-eight points: thirteen before i and fourteen after.
            case 28: // 28 data points adjacent averaging
                preoffset = preoffset + 13;
                postoffset = postoffset + 14;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 13] + dX[i - 12] + dX[i - 11] + dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10] + dX[i + 11] + dX[i + 12] + dX[i + 13] + dX[i + 14]) / 28;
                }
                break;
            // The twenty-nine-point window is centred, fourteen entries each side.
            case 29: // 29 data points adjacent averaging
                preoffset = preoffset + 14;
                postoffset = postoffset + 14;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 14] + dX[i - 13] + dX[i - 12] + dX[i - 11] + dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10] + dX[i + 11] + dX[i + 12] + dX[i + 13] + dX[i + 14]) / 29;
                }
                break;
            // After order zero with wave 100 and zero fixed margins, thirty points give margins 14
            // and 15, so i runs from 14 to 84, leaving 71 values, which is 100 - 29.
            case 30: // 30 data points adjacent averaging
                preoffset = preoffset + 14;
                postoffset = postoffset + 15;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 14] + dX[i - 13] + dX[i - 12] + dX[i - 11] + dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10] + dX[i + 11] + dX[i + 12] + dX[i + 13] + dX[i + 14] + dX[i + 15]) / 30;
                }
                break;
            // The thirty-one-point window is centred, fifteen entries each side.
            case 31: // 31 data points adjacent averaging
                preoffset = preoffset + 15;
                postoffset = postoffset + 15;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 15] + dX[i - 14] + dX[i - 13] + dX[i - 12] + dX[i - 11] + dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10] + dX[i + 11] + dX[i + 12] + dX[i + 13] + dX[i + 14] + dX[i + 15]) / 31;
                }
                break;
            // Thirty-two points span i-15 to i+16.
            case 32: // 32 data points adjacent averaging
                preoffset = preoffset + 15;
                postoffset = postoffset + 16;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 15] + dX[i - 14] + dX[i - 13] + dX[i - 12] + dX[i - 11] + dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10] + dX[i + 11] + dX[i + 12] + dX[i + 13] + dX[i + 14] + dX[i + 15] + dX[i + 16]) / 32;
                }
                break;
            // The thirty-three-point window is centred, sixteen entries each side.
            case 33: // 33 data points adjacent averaging
                preoffset = preoffset + 16;
                postoffset = postoffset + 16;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 16] + dX[i - 15] + dX[i - 14] + dX[i - 13] + dX[i - 12] + dX[i - 11] + dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10] + dX[i + 11] + dX[i + 12] + dX[i + 13] + dX[i + 14] + dX[i + 15] + dX[i + 16]) / 33;
                }
                break;
            // Thirty-four points: sixteen before i and seventeen after.
            case 34: // 34 data points adjacent averaging
                preoffset = preoffset + 16;
                postoffset = postoffset + 17;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 16] + dX[i - 15] + dX[i - 14] + dX[i - 13] + dX[i - 12] + dX[i - 11] + dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10] + dX[i + 11] + dX[i + 12] + dX[i + 13] + dX[i + 14] + dX[i + 15] + dX[i + 16] + dX[i + 17]) / 34;
                }
                break;
            // The thirty-five-point window is centred, seventeen entries each side.
            case 35: // 35 data points adjacent averaging
                preoffset = preoffset + 17;
                postoffset = postoffset + 17;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 17] + dX[i - 16] + dX[i - 15] + dX[i - 14] + dX[i - 13] + dX[i - 12] + dX[i - 11] + dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10] + dX[i + 11] + dX[i + 12] + dX[i + 13] + dX[i + 14] + dX[i + 15] + dX[i + 16] + dX[i + 17]) / 35;
                }
                break;
            // Thirty-six points span i-17 to i+18, so the margins grow by 17 and 18.
            case 36: // 36 data points adjacent averaging
                preoffset = preoffset + 17;
                postoffset = postoffset + 18;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 17] + dX[i - 16] + dX[i - 15] + dX[i - 14] + dX[i - 13] + dX[i - 12] + dX[i - 11] + dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10] + dX[i + 11] + dX[i + 12] + dX[i + 13] + dX[i + 14] + dX[i + 15] + dX[i + 16] + dX[i + 17] + dX[i + 18]) / 36;
                }
                break;
            // The thirty-seven-point window is centred, eighteen entries each side.
            case 37: // 37 data points adjacent averaging
                preoffset = preoffset + 18;
                postoffset = postoffset + 18;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 18] + dX[i - 17] + dX[i - 16] + dX[i - 15] + dX[i - 14] + dX[i - 13] + dX[i - 12] + dX[i - 11] + dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10] + dX[i + 11] + dX[i + 12] + dX[i + 13] + dX[i + 14] + dX[i + 15] + dX[i + 16] + dX[i + 17] + dX[i + 18]) / 37;
                }
                break;
            // Thirty-eight points: eighteen before i and nineteen after.
            case 38: // 38 data points adjacent averaging
                preoffset = preoffset + 18;
                postoffset = postoffset + 19;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 18] + dX[i - 17] + dX[i - 16] + dX[i - 15] + dX[i - 14] + dX[i - 13] + dX[i - 12] + dX[i - 11] + dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10] + dX[i + 11] + dX[i + 12] + dX[i + 13] + dX[i + 14] + dX[i + 15] + dX[i + 16] + dX[i + 17] + dX[i + 18] + dX[i + 19]) / 38;
                }
                break;
            // The thirty-nine-point window is centred, nineteen entries each side.
            case 39: // 39 data points adjacent averaging
                preoffset = preoffset + 19;
                postoffset = postoffset + 19;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 19] + dX[i - 18] + dX[i - 17] + dX[i - 16] + dX[i - 15] + dX[i - 14] + dX[i - 13] + dX[i - 12] + dX[i - 11] + dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10] + dX[i + 11] + dX[i + 12] + dX[i + 13] + dX[i + 14] + dX[i + 15] + dX[i + 16] + dX[i + 17] + dX[i + 18] + dX[i + 19]) / 39;
                }
                break;
            // The widest window, forty points, spans i-19 to i+20. After order zero with wave 100
            // and zero fixed margins, i runs from 19 to 79, giving 61 values. If the filled range
            // is shorter than the window, the loop does not run and SmoothedA stays all zero.
            case 40: // 40 data points adjacent averaging
                preoffset = preoffset + 19;
                postoffset = postoffset + 20;
                for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++)
                {
                    SmoothedA[i] = (dX[i - 19] + dX[i - 18] + dX[i - 17] + dX[i - 16] + dX[i - 15] + dX[i - 14] + dX[i - 13] + dX[i - 12] + dX[i - 11] + dX[i - 10] + dX[i - 9] + dX[i - 8] + dX[i - 7] + dX[i - 6] + dX[i - 5] + dX[i - 4] + dX[i - 3] + dX[i - 2] + dX[i - 1] + dX[i] + dX[i + 1] + dX[i + 2] + dX[i + 3] + dX[i + 4] + dX[i + 5] + dX[i + 6] + dX[i + 7] + dX[i + 8] + dX[i + 9] + dX[i + 10] + dX[i + 11] + dX[i + 12] + dX[i + 13] + dX[i + 14] + dX[i + 15] + dX[i + 16] + dX[i + 17] + dX[i + 18] + dX[i + 19] + dX[i + 20]) / 40;
                }
                break;
        }

		// The second pass applies the same windows to SmoothedA. It adds to margins already raised
		// by the difference step and the first pass, so its reads stay inside the range SmoothedA
		// was filled over. Total leading margin is nm/2 + (o-1)/2 + (p-1)/2, each rounded down.
		// For example, n = 2, m = 3, o = 5, p = 3 gives 3 + 2 + 1 = 6.
		switch (pp) // apply smoothing 
		{
		
			// This copy spans every index from 0 to wave - 1, unlike window 1 of the first pass.
			// SmoothedA is still zero outside its filled range, so the margins carry over
			// unchanged.
			case 1: // no smoothing
				for (i = 0; i < waves; i++) {
					SmoothedB[i] = SmoothedA[i];
				}
				break;
			// Continuing the example where o = 5 left margins 5 and 5 and SmoothedA filled at 5 to
			// 94: p = 2 gives margins 5 and 6 and fills SmoothedB[5] through SmoothedB[93].
			case 2: // 2 data points adjacent averaging: # y = (x1+x2)/2
				preoffset = preoffset; // adjust offset due to diff
				postoffset = postoffset + 1; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i] + SmoothedA[i + 1]) / 2;
				}
				break;
			// With o = 5 before it, p = 3 gives margins 6 and 6, so i runs from 6 to 93 and reads
			// SmoothedA[5] through SmoothedA[94].
			case 3: // 3 data points adjacent averaging: # y = (x1+x2+x3)/3 etc.
				preoffset = preoffset + 1; // adjust offset due to diff
				postoffset = postoffset + 1; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1]) / 3;
				}
				break;
			// Four points, i-1 through i+2. In the same example the margins become 6 and 7 and i
			// runs from 6 to 92.
			case 4: // 4 data points adjacent averaging
				preoffset = preoffset + 1; // adjust offset due to diff
				postoffset = postoffset + 2; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2]) / 4;
				}
				break;
			// The centred five-point window on top of o = 5 gives margins 7 and 7 and fills
			// SmoothedB[7] through SmoothedB[92].
			case 5: // 5 data points adjacent averaging
				preoffset = preoffset + 2; // adjust offset due to diff
				postoffset = postoffset + 2; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2]) / 5;
				}
				break;
			// Six points: two before i and three after.
			case 6: // 6 data points adjacent averaging
				preoffset = preoffset + 2; // adjust offset due to diff
				postoffset = postoffset + 3; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3]) / 6;
				}
				break;
			// The centred seven-point window after o = 5 gives margins 8 and 8, so i runs from 8
			// to 91.
			case 7: // 7 data points adjacent averaging
				preoffset = preoffset + 3; // adjust offset due to diff
				postoffset = postoffset + 3; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3]) / 7;
				}
				break;
			// Eight points span i-3 to i+4, so the margins grow by 3 and 4.
			case 8: // 8 data points adjacent averaging
				preoffset = preoffset + 3; // adjust offset due to diff
				postoffset = postoffset + 4; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4]) / 8;
				}
				break;
			// The nine-point window is centred, four entries each side.
			case 9: // 9 data points adjacent averaging
				preoffset = preoffset + 4; // adjust offset due to diff
				postoffset = postoffset + 4; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4]) / 9;
				}
				break;
			// Ten points after o = 5 give margins 9 and 10, so i runs from 9 to 89; the last read
			// is SmoothedA[94], the final filled entry.
			case 10: // 10 data points adjacent averaging
				preoffset = preoffset + 4; // adjust offset due to diff
				postoffset = postoffset + 5; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5]) / 10;
				}
				break;
			// The eleven-point window is centred, five entries each side.
			case 11: // 11 data points adjacent averaging
				preoffset = preoffset + 5; // adjust offset due to diff
				postoffset = postoffset + 5; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5]) / 11;
				}
				break;
			// Twelve points: five before i and six after.
			case 12: // 12 data points adjacent averaging
				preoffset = preoffset + 5; // adjust offset due to diff
				postoffset = postoffset + 6; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6]) / 12;
				}
				break;
			// The thirteen-point window is centred, six entries each side.
			case 13: // 13 data points adjacent averaging
				preoffset = preoffset + 6; // adjust offset due to diff
				postoffset = postoffset + 6; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6]) / 13;
				}
				break;
			// Fourteen points span i-6 to i+7.
			case 14: // 14 data points adjacent averaging
				preoffset = preoffset + 6; // adjust offset due to diff
				postoffset = postoffset + 7; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7]) / 14;
				}
				break;
			// The fifteen-point window is centred, seven entries each side.
			case 15: // 15 data points adjacent averaging
				preoffset = preoffset + 7; // adjust offset due to diff
				postoffset = postoffset + 7; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7]) / 15;
				}
				break;
			// Sixteen points: seven before i and eight after.
			case 16: // 16 data points adjacent averaging
				preoffset = preoffset + 7; // adjust offset due to diff
				postoffset = postoffset + 8; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8]) / 16;
				}
				break;
			// The seventeen-point window is centred, eight entries each side.
			case 17: // 17 data points adjacent averaging
				preoffset = preoffset + 8; // adjust offset due to diff
				postoffset = postoffset + 8; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8]) / 17;
				}
				break;
			// Eighteen points span i-8 to i+9, so the margins grow by 8 and 9.
			case 18: // 18 data points adjacent averaging
				preoffset = preoffset + 8; // adjust offset due to diff
				postoffset = postoffset + 9; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9]) / 18;
				}
				break;
			// The nineteen-point window is centred, nine entries each side.
			case 19: // 19 data points adjacent averaging
				preoffset = preoffset + 9; // adjust offset due to diff
				postoffset = postoffset + 9; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9]) / 19;
				}
				break;
			// Twenty points: nine before i and ten after.
			case 20: // 20 data points adjacent averaging
				preoffset = preoffset + 9; // adjust offset due to diff
				postoffset = postoffset + 10; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10]) / 20;
				}
				break;
			// After o = 5 (SmoothedA filled at 5 to 94), the centred twenty-one-point window gives
			// margins 15 and 15 and fills SmoothedB[15] through SmoothedB[84], 70 values.
			case 21: // 21 data points adjacent averaging
				preoffset = preoffset + 10; // adjust offset due to diff
				postoffset = postoffset + 10; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10]) / 21;
				}
				break;
			// Twenty-two points span i-10 to i+11.
			case 22: // 22 data points adjacent averaging
				preoffset = preoffset + 10; // adjust offset due to diff
				postoffset = postoffset + 11; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10] + SmoothedA[i + 11]) / 22;
				}
				break;
			// The twenty-three-point window is centred, eleven entries each side.
			case 23: // 23 data points adjacent averaging
				preoffset = preoffset + 11; // adjust offset due to diff
				postoffset = postoffset + 11; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 11] + SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10] + SmoothedA[i + 11]) / 23;
				}
				break;
			// Twenty-four points: eleven before i and twelve after.
			case 24: // 24 data points adjacent averaging
				preoffset = preoffset + 11; // adjust offset due to diff
				postoffset = postoffset + 12; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 11] + SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10] + SmoothedA[i + 11] + SmoothedA[i + 12]) / 24;
				}
				break;
			// The twenty-five-point window is centred, twelve entries each side.
			case 25: // 25 data points adjacent averaging
				preoffset = preoffset + 12; // adjust offset due to diff
				postoffset = postoffset + 12; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 12] + SmoothedA[i - 11] + SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10] + SmoothedA[i + 11] + SmoothedA[i + 12]) / 25;
				}
				break;
			// Twenty-six points span i-12 to i+13.
			case 26: // 26 data points adjacent averaging
				preoffset = preoffset + 12; // adjust offset due to diff
				postoffset = postoffset + 13; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 12] + SmoothedA[i - 11] + SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10] + SmoothedA[i + 11] + SmoothedA[i + 12] + SmoothedA[i + 13]) / 26;
				}
				break;
			// The twenty-seven-point window is centred, thirteen entries each side.
			case 27: // 27 data points adjacent averaging
				preoffset = preoffset + 13; // adjust offset due to diff
				postoffset = postoffset + 13; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 13] + SmoothedA[i - 12] + SmoothedA[i - 11] + SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10] + SmoothedA[i + 11] + SmoothedA[i + 12] + SmoothedA[i + 13]) / 27;
				}
				break;
			// Twenty-eight points: thirteen before i and fourteen after.
			case 28: // 28 data points adjacent averaging
				preoffset = preoffset + 13; // adjust offset due to diff
				postoffset = postoffset + 14; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 13] + SmoothedA[i - 12] + SmoothedA[i - 11] + SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10] + SmoothedA[i + 11] + SmoothedA[i + 12] + SmoothedA[i + 13] + SmoothedA[i + 14]) / 28;
				}
				break;
			// The twenty-nine-point window is centred, fourteen entries each side.
			case 29: // 29 data points adjacent averaging
				preoffset = preoffset + 14; // adjust offset due to diff
				postoffset = postoffset + 14; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 14] + SmoothedA[i - 13] + SmoothedA[i - 12] + SmoothedA[i - 11] + SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10] + SmoothedA[i + 11] + SmoothedA[i + 12] + SmoothedA[i + 13] + SmoothedA[i + 14]) / 29;
				}
				break;
			// Thirty points span i-14 to i+15, so the margins grow by 14 and 15.
			case 30: // 30 data points adjacent averaging
				preoffset = preoffset + 14; // adjust offset due to diff
				postoffset = postoffset + 15; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 14] + SmoothedA[i - 13] + SmoothedA[i - 12] + SmoothedA[i - 11] + SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10] + SmoothedA[i + 11] + SmoothedA[i + 12] + SmoothedA[i + 13] + SmoothedA[i + 14] + SmoothedA[i + 15]) / 30;
				}
				break;
			// The thirty-one-point window is centred, fifteen entries each side.
			case 31: // 31 data points adjacent averaging
				preoffset = preoffset + 15; // adjust offset due to diff
				postoffset = postoffset + 15; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 15] + SmoothedA[i - 14] + SmoothedA[i - 13] + SmoothedA[i - 12] + SmoothedA[i - 11] + SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10] + SmoothedA[i + 11] + SmoothedA[i + 12] + SmoothedA[i + 13] + SmoothedA[i + 14] + SmoothedA[i + 15]) / 31;
				}
				break;
			// Thirty-two points: fifteen before i and sixteen after.
			case 32: // 32 data points adjacent averaging
				preoffset = preoffset + 15; // adjust offset due to diff
				postoffset = postoffset + 16; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 15] + SmoothedA[i - 14] + SmoothedA[i - 13] + SmoothedA[i - 12] + SmoothedA[i - 11] + SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10] + SmoothedA[i + 11] + SmoothedA[i + 12] + SmoothedA[i + 13] + SmoothedA[i + 14] + SmoothedA[i + 15] + SmoothedA[i + 16]) / 32;
				}
				break;
			// The thirty-three-point window is centred, sixteen entries each side.
			case 33: // 33 data points adjacent averaging
				preoffset = preoffset + 16; // adjust offset due to diff
				postoffset = postoffset + 16; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 16] + SmoothedA[i - 15] + SmoothedA[i - 14] + SmoothedA[i - 13] + SmoothedA[i - 12] + SmoothedA[i - 11] + SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10] + SmoothedA[i + 11] + SmoothedA[i + 12] + SmoothedA[i + 13] + SmoothedA[i + 14] + SmoothedA[i + 15] + SmoothedA[i + 16]) / 33;
				}
				break;
			// Thirty-four points span i-16 to i+17.
			case 34: // 34 data points adjacent averaging
				preoffset = preoffset + 16; // adjust offset due to diff
				postoffset = postoffset + 17; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 16] + SmoothedA[i - 15] + SmoothedA[i - 14] + SmoothedA[i - 13] + SmoothedA[i - 12] + SmoothedA[i - 11] + SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10] + SmoothedA[i + 11] + SmoothedA[i + 12] + SmoothedA[i + 13] + SmoothedA[i + 14] + SmoothedA[i + 15] + SmoothedA[i + 16] + SmoothedA[i + 17]) / 34;
				}
				break;
			// The thirty-five-point window is centred, seventeen entries each side.
			case 35: // 35 data points adjacent averaging
				preoffset = preoffset + 17; // adjust offset due to diff
				postoffset = postoffset + 17; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 17] + SmoothedA[i - 16] + SmoothedA[i - 15] + SmoothedA[i - 14] + SmoothedA[i - 13] + SmoothedA[i - 12] + SmoothedA[i - 11] + SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10] + SmoothedA[i + 11] + SmoothedA[i + 12] + SmoothedA[i + 13] + SmoothedA[i + 14] + SmoothedA[i + 15] + SmoothedA[i + 16] + SmoothedA[i + 17]) / 35;
				}
				break;
			// Thirty-six points: seventeen before i and eighteen after.
			case 36: // 36 data points adjacent averaging
				preoffset = preoffset + 17; // adjust offset due to diff
				postoffset = postoffset + 18; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 17] + SmoothedA[i - 16] + SmoothedA[i - 15] + SmoothedA[i - 14] + SmoothedA[i - 13] + SmoothedA[i - 12] + SmoothedA[i - 11] + SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10] + SmoothedA[i + 11] + SmoothedA[i + 12] + SmoothedA[i + 13] + SmoothedA[i + 14] + SmoothedA[i + 15] + SmoothedA[i + 16] + SmoothedA[i + 17] + SmoothedA[i + 18]) / 36;
				}
				break;
			// The thirty-seven-point window is centred, eighteen entries each side.
			case 37: // 37 data points adjacent averaging
				preoffset = preoffset + 18; // adjust offset due to diff
				postoffset = postoffset + 18; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 18] + SmoothedA[i - 17] + SmoothedA[i - 16] + SmoothedA[i - 15] + SmoothedA[i - 14] + SmoothedA[i - 13] + SmoothedA[i - 12] + SmoothedA[i - 11] + SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10] + SmoothedA[i + 11] + SmoothedA[i + 12] + SmoothedA[i + 13] + SmoothedA[i + 14] + SmoothedA[i + 15] + SmoothedA[i + 16] + SmoothedA[i + 17] + SmoothedA[i + 18]) / 37;
				}
				break;
			// Thirty-eight points span i-18 to i+19.
			case 38: // 38 data points adjacent averaging
				preoffset = preoffset + 18; // adjust offset due to diff
				postoffset = postoffset + 19; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 18] + SmoothedA[i - 17] + SmoothedA[i - 16] + SmoothedA[i - 15] + SmoothedA[i - 14] + SmoothedA[i - 13] + SmoothedA[i - 12] + SmoothedA[i - 11] + SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10] + SmoothedA[i + 11] + SmoothedA[i + 12] + SmoothedA[i + 13] + SmoothedA[i + 14] + SmoothedA[i + 15] + SmoothedA[i + 16] + SmoothedA[i + 17] + SmoothedA[i + 18] + SmoothedA[i + 19]) / 38;
				}
				break;
			// The thirty-nine-point window is centred, nineteen entries each side.
			case 39: // 39 data points adjacent averaging
				preoffset = preoffset + 19; // adjust offset due to diff
				postoffset = postoffset + 19; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 19] + SmoothedA[i - 18] + SmoothedA[i - 17] + SmoothedA[i - 16] + SmoothedA[i - 15] + SmoothedA[i - 14] + SmoothedA[i - 13] + SmoothedA[i - 12] + SmoothedA[i - 11] + SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10] + SmoothedA[i + 11] + SmoothedA[i + 12] + SmoothedA[i + 13] + SmoothedA[i + 14] + SmoothedA[i + 15] + SmoothedA[i + 16] + SmoothedA[i + 17] + SmoothedA[i + 18] + SmoothedA[i + 19]) / 39;
				}
				break;
			// Forty points after o = 5 give margins 24 and 25, so i runs from 24 to 74, reads
			// SmoothedA[5] through SmoothedA[94], and leaves 51 values.
			case 40: // 40 data points adjacent averaging
				preoffset = preoffset + 19; // adjust offset due to diff
				postoffset = postoffset + 20; // adjust offset due to diff
				for (i = ppreoffset + preoffset; i < waves - ppostoffset - postoffset; i++) {
					SmoothedB[i] = (SmoothedA[i - 19] + SmoothedA[i - 18] + SmoothedA[i - 17] + SmoothedA[i - 16] + SmoothedA[i - 15] + SmoothedA[i - 14] + SmoothedA[i - 13] + SmoothedA[i - 12] + SmoothedA[i - 11] + SmoothedA[i - 10] + SmoothedA[i - 9] + SmoothedA[i - 8] + SmoothedA[i - 7] + SmoothedA[i - 6] + SmoothedA[i - 5] + SmoothedA[i - 4] + SmoothedA[i - 3] + SmoothedA[i - 2] + SmoothedA[i - 1] + SmoothedA[i] + SmoothedA[i + 1] + SmoothedA[i + 2] + SmoothedA[i + 3] + SmoothedA[i + 4] + SmoothedA[i + 5] + SmoothedA[i + 6] + SmoothedA[i + 7] + SmoothedA[i + 8] + SmoothedA[i + 9] + SmoothedA[i + 10] + SmoothedA[i + 11] + SmoothedA[i + 12] + SmoothedA[i + 13] + SmoothedA[i + 14] + SmoothedA[i + 15] + SmoothedA[i + 16] + SmoothedA[i + 17] + SmoothedA[i + 18] + SmoothedA[i + 19] + SmoothedA[i + 20]) / 40;
				}
				break;
		}

		// Unless a parameter matched no case, valid values run from ppreoffset + preoffset up to
		// wave - ppostoffset - postoffset - 1, using the field values this call leaves behind;
		// every other entry is 0.
		return SmoothedB;
	}
#endregion ISIableit
}
}

/*
 * Builds a scatter plot of two chosen variables over the active sample set. Radio buttons pick the
 * source of each axis: either a spectral point, given by the 1-based xdp or ydp column of tspect,
 * or a lab value indexed by myNUP1 or myNUP2. Each of the four combinations makes two passes over
 * the samples, first counting the rows to keep and then filling a two-column table.
 * PaintValOnCanvas then draws that table on mySpectraData with xvsy set.
 */
using System;
using System.Linq;

namespace GarteTix
{
    public partial class MainWindow
    {
        //plot of X variable versus Y variable from spectra samples
        private void OnxxGraph(float[,] tspect, int xdp, int ydp)
        {
            // check xdp and ydp are within range
            if (xdp <= 0) return;
            // Both indices are 1-based and reduced by one when reading tspect, so zero or negative
            // values return before anything is drawn.
            if (ydp <= 0) return;
            // A spectral axis must fit both the set's Nw count and the width of tspect, since xdp
            // - 1 indexes its second dimension.
            if (myRB11.IsChecked == true && (xdp > aktiveserie.Nw || xdp > tspect.GetLength(1))) return;
            if (myRB21.IsChecked == true && (ydp > aktiveserie.Nw || ydp > tspect.GetLength(1))) return;
            if (myRB12.IsChecked == true && xdp > aktiveserie.Nc) return;
            if (myRB22.IsChecked == true && ydp > aktiveserie.Nc) return;
            // tsne is cleared once the range checks pass, even if no radio combination below
            // matches and nothing is drawn.
            tsne = false;

            //spectra versus spectra
            if (myRB11.IsChecked == true && myRB21.IsChecked == true)
            {
                // The first pass counts samples whose l_delete flag is 0; for example, Ns = 4 with
                // flags 0,1,0,0 gives yy = 3 and a 3 by 2 table.
                int yy = 0;

                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    if (spc.l_delete[i] == 0)
                        yy += 1;
                }

                float[,] tabxy = new float[yy, 2];
                // yy is reset to act as the write row, and after the fill it equals the number of
                // rows handed to PaintValOnCanvas.
                yy = 0;

                for (int i = 0; i < tspect.GetLength(0); i++)
                {
                    if (spc.l_delete[i] == 0)
                    {
                        tabxy[yy, 0] = tspect[i, xdp - 1];
                        tabxy[yy, 1] = tspect[i, ydp - 1];
                        yy += 1;
                    }
                }
                xvsy = true;
                PaintValOnCanvas(mySpectraData, tabxy, yy);
            }

            //spectra versus lab value
            if (myRB11.IsChecked == true && myRB22.IsChecked == true)
            {
                int yy = 0;

                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    // A lab value counts as missing when it lies within 0.0001 of miss, and such
                    // samples are left out of both passes along with deleted ones. The count and
                    // fill conditions must stay identical or the table size will not match the
                    // rows written.
                    if (Math.Abs(aktiveserie.samples[i].Lab[(int)myNUP2.Value - 1] - miss) > 0.0001 && spc.l_delete[i] == 0)
                        yy += 1;
                }

                float[,] tabxy = new float[yy, 2];
                yy = 0;

                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    if (Math.Abs(aktiveserie.samples[i].Lab[(int)myNUP2.Value - 1] - miss) > 0.0001 && spc.l_delete[i] == 0)
                    {
                        tabxy[yy, 0] = tspect[i, xdp - 1];
                        tabxy[yy, 1] = aktiveserie.samples[i].Lab[(int)myNUP2.Value - 1];
                        yy += 1;
                    }
                }
                xvsy = true;
                PaintValOnCanvas(mySpectraData, tabxy, yy);
            }

            //lab values versus spectra
            if (myRB12.IsChecked == true && myRB21.IsChecked == true)
            {
                int yy = 0;

                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    if (Math.Abs(aktiveserie.samples[i].Lab[(int)myNUP1.Value - 1] - miss) > 0.0001 && spc.l_delete[i] == 0)
                        yy += 1;
                }

                float[,] tabxy = new float[yy, 2];
                yy = 0;

                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    if (Math.Abs(aktiveserie.samples[i].Lab[(int)myNUP1.Value - 1] - miss) > 0.0001 && spc.l_delete[i] == 0)
                    {
                        tabxy[yy, 0] = aktiveserie.samples[i].Lab[(int)myNUP1.Value - 1];
                        tabxy[yy, 1] = tspect[i, ydp - 1];
                        yy += 1;
                    }
                }
                xvsy = true;
                PaintValOnCanvas(mySpectraData, tabxy, yy);
            }

            //lab values versus lab values
            if (myRB12.IsChecked == true && myRB22.IsChecked == true)
            {
                int yy = 0;

                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    // Lab against lab keeps a sample only when both selected lab values are
                    // present and the sample is not deleted.
                    if ((Math.Abs(aktiveserie.samples[i].Lab[(int)myNUP1.Value - 1] - miss) > 0.0001
                       && Math.Abs(aktiveserie.samples[i].Lab[(int)myNUP2.Value - 1] - miss) > 0.0001) && spc.l_delete[i] == 0)
                        yy += 1;
                }

                float[,] tabxy = new float[yy, 2];
                yy = 0;

                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    if ((Math.Abs(aktiveserie.samples[i].Lab[(int)myNUP1.Value - 1] - miss) > 0.0001
                       && Math.Abs(aktiveserie.samples[i].Lab[(int)myNUP2.Value - 1] - miss) > 0.0001) && spc.l_delete[i] == 0)
                    {
                        tabxy[yy, 0] = aktiveserie.samples[i].Lab[(int)myNUP1.Value - 1];
                        tabxy[yy, 1] = aktiveserie.samples[i].Lab[(int)myNUP2.Value - 1];
                        yy += 1;
                    }
                }
                xvsy = true;
                PaintValOnCanvas(mySpectraData, tabxy, yy);
            }
        }
    }
}

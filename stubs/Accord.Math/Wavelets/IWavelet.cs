// Stand-in for Accord.NET's Accord.Math.Wavelets.IWavelet, written from the program's callers:
// in-place forward and backward transforms of a signal.
namespace Accord.Math.Wavelets
{
    public interface IWavelet
    {
        void Forward(double[] data);

        void Backward(double[] data);
    }
}

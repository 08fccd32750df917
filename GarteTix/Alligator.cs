using System;

namespace Alligator
{
    // The legacy model and data types of the encrypted export/import archives
    // (MainWindow.SerializeWithEncryption.cs, MainWindow.DataIO.cs): the GarteTix classes of the
    // same names under the old namespace, with the constructors those files call. The number
    // arguments give the size of the arrays where the class has one array of that size; the copy by
    // property name that follows every construction sets all the rest.

    [Serializable]
    public class PLSModel : GarteTix.PLSModel
    {
        public PLSModel() { }
        public PLSModel(int nw) { }
    }

    [Serializable]
    public class PLSFactor : GarteTix.PLSFactor
    {
        public PLSFactor() { }
        public PLSFactor(int nw) { }
    }

    [Serializable]
    public class PLSFactorBs : GarteTix.PLSFactorBs
    {
        public PLSFactorBs() { }
        public PLSFactorBs(int nw) { B = new float[nw]; }
    }

    [Serializable]
    public class PCASample : GarteTix.PCASample
    {
        public PCASample() { }
        public PCASample(int nc) { Labs = new double[nc]; }
    }

    [Serializable]
    public class MLRModel : GarteTix.MLRModel
    {
        public MLRModel() { }
        public MLRModel(int nw) { }
    }

    [Serializable]
    public class MLRTerm : GarteTix.MLRTerm
    {
    }

    [Serializable]
    public class NRTerm : GarteTix.NRTerm
    {
    }

    [Serializable]
    public class LOCALModel : GarteTix.LOCALModel
    {
        public LOCALModel() { }
        public LOCALModel(int ns, int nw) { }
    }

    [Serializable]
    public class LOCALSubmodel : GarteTix.LOCALSubmodel
    {
    }

    [Serializable]
    public class SVMModel : GarteTix.SVMModel
    {
        public SVMModel() { }
        public SVMModel(int nw) { }
    }

    [Serializable]
    public class SVMSubmodel : GarteTix.SVMSubmodel
    {
    }

    [Serializable]
    public class PCAModel : GarteTix.PCAModel
    {
        public PCAModel() { }
        public PCAModel(int nw) { }
    }

    [Serializable]
    public class PCAFactor : GarteTix.PCAFactor
    {
        public PCAFactor() { }
        public PCAFactor(int nw) { }
    }

    [Serializable]
    public class DAModel : GarteTix.DAModel
    {
        public DAModel() { }
        public DAModel(int nw) { }
    }

    [Serializable]
    public class ANNModel : GarteTix.ANNModel
    {
        public ANNModel() { }
        public ANNModel(int nw) { }
    }

    [Serializable]
    public class CalcModel : GarteTix.CalcModel
    {
    }

    [Serializable]
    public class ModelSet : GarteTix.ModelSet
    {
    }

    [Serializable]
    public class Serie : GarteTix.Serie
    {
    }

    [Serializable]
    public class Sample : GarteTix.Sample
    {
        public Sample() { }
        public Sample(int nc, int nw) { Lab = new float[nc]; Spect = new float[nw]; }
    }

    [Serializable]
    public class Constituent : GarteTix.Constituent
    {
    }
}

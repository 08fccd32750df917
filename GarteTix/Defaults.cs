using System;

namespace GarteTix
{
    /// <summary>
    /// The settings record of a project. Only the first entry of Project.defaults is used.
    /// Der and Der2 hold kind, derivative, gap, smooth and smooth2 of the two pretreatments.
    /// DisplayOutlier is a bit mask GH=1, NH=2, T2=4, L=8, X=16, CD=32; ApplyOutlier uses GH=1,
    /// NH=2, T2=4, CD=32, T=64. SerialCheck names the radio: 2 mySCDefault, 1 mySCISI, 0 mySCno.
    /// </summary>
    [Serializable]
    public class Defaults
    {
        public string Name { get; set; }
        public int DecimalsResults { get; set; }
        public int DecimalsOutlier { get; set; }
        public int DisplayOutlier { get; set; }
        public int ApplyOutlier { get; set; }
        public int SerialCheck { get; set; }
        public int Rf { get; set; }
        public int OutlierPasses { get; set; }
        public int ScatterCorrection { get; set; }
        public int ScatterCorrection2 { get; set; }
        public int CDlimitInd { get; set; }
        public int MaxFactors { get; set; }
        public int SkipFactors { get; set; }
        public int NoSamples { get; set; }
        public int PLSmethod { get; set; }
        public int MLRmethod { get; set; }
        public int CVType { get; set; }
        public int CVFactors { get; set; }
        public int CVGroups { get; set; }
        public int ValPlotStyle { get; set; }
        public int ValPlotSelected { get; set; }
        public int[] Der { get; set; }
        public int[] Der2 { get; set; }
        public bool ValidationCaseSensitive { get; set; }
        public bool ReplRedGreen { get; set; }
        public bool apply2ndpass { get; set; }
        public bool Grouping { get; set; }
        public bool PredictionAutoAddModel { get; set; }
        public bool Zeroing { get; set; }
        public double GHlimit { get; set; }
        public double NHlimit { get; set; }
        public double GHlimitC { get; set; }
        public double Tlimit { get; set; }
        public double TlimitC { get; set; }
        public double Sig_Level { get; set; }
        public float MissingValue { get; set; }
        public string Separator { get; set; }

        public Defaults()
        {
            Der = new int[5];
            Der2 = new int[5];
        }
    }
}

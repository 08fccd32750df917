using System;

namespace GarteTix.LORVAREN_Res
{
    /// <summary>
    /// Result of the uncertainty evaluation of a sample set (OnSerieUncertaintyCalculation). It
    /// arrives in e.Result and is handed on unchanged to the results window; no caller reads a
    /// member of it.
    /// </summary>
    [Serializable]
    public class UncertaintyRes
    {
        public UncertaintyRes()
        {
        }
    }
}

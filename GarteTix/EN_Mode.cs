namespace GarteTix
{
    /// <summary>
    /// Mode of a PLS run as cast from the mode number: 0 PLS, 1 PCA regression, 2 next PLS.
    /// </summary>
    public enum EN_Mode
    {
        PLS = 0,
        PCR = 1,
        nPLS = 2
    }
}

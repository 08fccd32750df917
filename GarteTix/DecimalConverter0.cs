namespace GarteTix
{
    /// <summary>
    /// DecimalConverter for categorical columns: whole numbers, no decimals.
    /// </summary>
    public class DecimalConverter0 : DecimalConverter
    {
        public DecimalConverter0() : base(0)
        {
        }
    }
}

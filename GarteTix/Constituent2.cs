namespace GarteTix
{
    /// <summary>
    /// Row of the ParameterNames grid. Pos is 1-based here. The grid's "Use" column is Active.
    /// </summary>
    public class Constituent2 : Constituent
    {
        public bool Delete { get; set; }
        public bool IsReadOnly { get; set; }
        public bool Use { get => Active; set => Active = value; }

        public Constituent2(int pos, string name, string unit, bool active, bool categorical, bool isReadOnly)
            : base(pos, name, unit, active, categorical)
        {
            IsReadOnly = isReadOnly;
        }

        public Constituent2(int pos, string name, string unit, bool active, bool categorical, string annotation, bool isReadOnly)
            : base(pos, name, unit, active, categorical, annotation)
        {
            IsReadOnly = isReadOnly;
        }
    }
}

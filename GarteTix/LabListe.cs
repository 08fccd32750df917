namespace GarteTix
{
    /// <summary>
    /// A row of pasted or imported reference data (referencedataadd): LbListe under the name its
    /// callers use.
    /// </summary>
    public class LabListe : LbListe
    {
        public LabListe(string pos, string[] Items) : base(pos, Items)
        {
        }
    }
}

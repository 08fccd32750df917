// Stand-in for Accord.NET's Accord.Math.Random.Generator, written from the program's callers:
// a settable seed for the randomness of the stand-in's own algorithms (t-SNE).
namespace Accord.Math.Random
{
    public static class Generator
    {
        static int? seed;
        static System.Random random = new System.Random();

        public static int? Seed
        {
            get { return seed; }
            set
            {
                seed = value;
                random = value.HasValue ? new System.Random(value.Value) : new System.Random();
            }
        }

        public static System.Random Random => random;
    }
}

// Stand-in for RDotNet.REngineExtension: makes R values from .NET values.
namespace RDotNet
{
    public static class REngineExtension
    {
        public static CharacterVector CreateCharacter(this REngine engine, string value)
        {
            return new CharacterVector(new[] { value });
        }
    }
}

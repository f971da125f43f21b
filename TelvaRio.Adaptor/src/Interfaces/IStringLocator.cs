/*
 * Maps a key to display text; ExpectedExcetpion uses type names as its keys.
 */
namespace TelvaRio.Adaptor.Interfaces
{
    public interface IStringLocator
    {
        string GetString(string baseString);
    }
}

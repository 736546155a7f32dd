/*
 * Instance wrapper whose property returns one static Strings object shared by every instance.
 */
namespace MisaLio.Client.FileIO
{
    public class LocalizedStrings
    {
        public LocalizedStrings() { }

        public Strings StringResource
        {
            get { return _stringResource; }
        }

        static Strings _stringResource = new Strings();
    }
}

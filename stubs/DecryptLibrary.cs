// Stand-in for DecryptLibrary, which hides the DB user and password from a reader. It decodes
// nothing: the Oracle stand-in has no sign-in, so the connection opens without them.
namespace DecryptLibrary
{
    public class DecryptLibrary
    {
        public static string DecryptData(string strEncryptedString)
        {
            return string.Empty;
        }
    }
}

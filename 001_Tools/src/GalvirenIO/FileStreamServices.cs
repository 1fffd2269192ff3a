using System.IO;
using System.Text;

namespace Tools.GalvirenIO
{
    public class FileStreamServices
    {
        /// <summary>
        /// Otvori subor len na citanie; ak ho iny proces este zapisuje, vyhodi IOException (volajuci opakuje pokus).
        /// </summary>
        public StreamReader GetStreamReader(string path, Encoding encoding, int bufferSize)
        {
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            return new StreamReader(fs, encoding, true, bufferSize);
        }
    }
}

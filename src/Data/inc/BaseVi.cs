/*
 * Holds body and dt strings, and offers a static helper that gzip-compresses a byte array in
 * memory.
 */
using System.IO.Compression;
using System.Linq;

namespace LiveAnchoView.Data.inc
{
    public class BaseVi
    {
        public BaseVi(string body, string dt)
        {   
            this.body = body;

            this.dt = dt;
        }

        public string body { set; get; }

        public string dt { set; get; }

        public static byte[] CompressBytes(byte[] bytes)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipStream gs = new GZipStream(ms, CompressionMode.Compress))
                {
                    gs.Write(bytes, 0, bytes.Length);

                }
                // This is read after gs is disposed, which flushes the gzip footer into ms;
                // ToArray still works on the closed stream.
                return ms.ToArray();
            }

        }


    }
}

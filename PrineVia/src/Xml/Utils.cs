using System.IO;

namespace PrineVia.Xml
{
    internal static class Utils
    {
        /// <summary>
        /// Reads the stream from its current position to the end; the stream is left open.
        /// </summary>
        internal static byte[] ReadAllBytes(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}

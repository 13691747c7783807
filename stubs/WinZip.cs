// Stand-in for the node's archive helper (Node.Lib.Utility.WinZip), on System.IO.Compression.
using System.Collections;
using System.IO;
using System.IO.Compression;

namespace Node.Lib.Utility
{
    public class WinZip
    {
        /// <summary>
        /// Zips each entry name -> content bytes of the table into one archive.
        /// </summary>
        public byte[] CreateZip(Hashtable files)
        {
            MemoryStream stream = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (DictionaryEntry file in files)
                {
                    byte[] content = (byte[])file.Value ?? new byte[0];
                    using (Stream entry = archive.CreateEntry((string)file.Key).Open())
                        entry.Write(content, 0, content.Length);
                }
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Returns entry name -> content bytes; bytes that are not an archive throw.
        /// </summary>
        public Hashtable ExtractZip(byte[] zip)
        {
            Hashtable files = new Hashtable();
            using (ZipArchive archive = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    MemoryStream content = new MemoryStream();
                    using (Stream stream = entry.Open())
                        stream.CopyTo(content);
                    files.Add(entry.FullName, content.ToArray());
                }
            }
            return files;
        }
    }
}

using System.Linq;
using System.Security.Cryptography;
using System.IO;

namespace DorroTro
{
    /// <summary>
    /// Holds one file record in memory. All values are set once in the constructor and are
    /// read-only from outside the class.
    /// </summary>
    public class SDFile
    {
        /// <summary>
        /// Represents a DorroTro file as an object and keeps it in memory
        /// </summary>
        /// <param name="filename">The name of the file</param>
        /// <param name="extension">The extension of the file after the period</param>
        /// <param name="path">The path from the main folder where the file is stored. example: program1 -> "\path\to\file" -> file</param>
        /// <param name="encrypted">If the file is encrypted</param>
        /// <param name="hash">The hash of the file</param>
        public SDFile(string filename, string extension, string path, bool encrypted, string hash)
        {
            this.Filename   = filename;
            this.Extension  = extension;
            // Any non-empty path gets a leading backslash so it can be appended straight after the
            // main folder; "a\b" becomes "\a\b". An empty path stays empty rather than becoming a
            // lone "\".
            if (path != "")
            {
                this.Path   = "\\" + path;
            }
            else
            {
                this.Path = "";
            }
            this.Encrypted  = encrypted;
            // The hash is stored as given; nothing here computes or checks it.
            this.Hash       = hash;
        }

        //Sets properties of the class initialized above in the constructor
        public string Filename { get; private set; }
        public string Extension { get; private set; }
        public string Path { get; private set; }
        public bool Encrypted { get; private set; }
        public string Hash { get; private set; }
    }
}

/*
 * Static factories that open a StreamReader or StreamWriter on a file path by calling the matching
 * System.IO constructor directly.
 */
using System;
using System.IO;

namespace CvDotNetCoreStub
{
    public static class CvStreamReader
    {
        public static StreamReader Create(String path, System.Text.Encoding encoding)
        {
            return new StreamReader(path, encoding);
        }

        public static System.IO.StreamReader Create(String path)
        {
            return new StreamReader(path);
        }
    }

    public static class CvStreamWriter
    {
        /// <summary>
        /// With append true, writes go to the end of an existing file; with false, the file is
        /// overwritten; in both cases a missing file is created.
        /// </summary>
        public static System.IO.StreamWriter Create(String path, Boolean append)
        {
            return new StreamWriter(path, append);
        }
    }
}

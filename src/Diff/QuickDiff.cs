/*
 * Treats two files as different when their UTC last-write times or byte lengths differ, without
 * reading their contents.
 */
using System.IO;

namespace Soltemex.DroidBuilder.Diff
{
    public class QuickDiff
    {
        public static bool IsDifferent(string fileNameA, string fileNameB)
        {
            FileInfo fileInfoA = new FileInfo(fileNameA);
            FileInfo fileInfoB = new FileInfo(fileNameB);
            return fileInfoA.LastWriteTimeUtc != fileInfoB.LastWriteTimeUtc ||
                fileInfoA.Length != fileInfoB.Length;
        }
    }
}

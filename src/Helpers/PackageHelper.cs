/*
 * Wraps DotNetZip to build, patch, query, extract and trim archives. Each method opens the
 * archive, works on it and disposes it within a single call. Apart from Contains and Extract, each
 * call rewrites the file in place. Only Create reports progress, through StatusReport.
 */
using System;
using Ionic.Zip;
using Soltemex.DroidBuilder.Common;
using Soltemex.DroidBuilder.Properties;

namespace Soltemex.DroidBuilder.Helpers
{
  public static class PackageHelper
  {
    public static void Create(string directory, string fileName)
    {
      using (ZipFile zip = new ZipFile())
      {
        // The empty path puts the directory's contents at the archive root, not inside a folder
        // named after it.
        zip.AddDirectory(directory, string.Empty);
        zip.SaveProgress += OnSaveProgress;
        zip.Save(fileName);
      }
    }

    public static void UpdateFile( string fileName, string fileToCompress)
    {
      using (ZipFile zip = ZipFile.Read(fileName))
      {
        // The file goes to the archive root, replacing any root entry with the same name.
        zip.UpdateFile(fileToCompress, string.Empty);
        zip.Save(fileName);
      }
    }

    public static void UpdateDirectory(string fileName, string directoryToCompress)
    {
      using (ZipFile zip = ZipFile.Read(fileName))
      {
        zip.UpdateDirectory(directoryToCompress, string.Empty);
        zip.Save(fileName);
      }
    }

    public static bool Contains(string fileName, string name)
    {
      bool result = false;
      using (ZipFile zip = Ionic.Zip.ZipFile.Read(fileName))
      {
        result = zip.ContainsEntry(name);
        // Archives often lack explicit folder entries, so a name such as "res/" also matches when
        // any entry starts with it, for example "res/values/strings.xml".
        if (!result && name.EndsWith("/"))
        {
          // For directory check only
          foreach (var entry in zip.EntryFileNames)
          {
            if (entry.StartsWith(name))
            {
              result = true;
              break;
            }
          }
        }
      }
      return result;
    }

    public static void Extract(string fileName, string targetDirectory)
    {
      using (var zip = Ionic.Zip.ZipFile.Read(fileName))
      {
        zip.ExtractAll(targetDirectory, ExtractExistingFileAction.OverwriteSilently);
      }
    }

    public static void Delete(string fileName, string name)
    {
      using (ZipFile zip = ZipFile.Read(fileName))
      {
        zip.RemoveEntry(name);
        zip.Save(fileName);
      }
    }

    private static void OnSaveProgress( object sender, SaveProgressEventArgs e )
    {
      if( e.EventType == ZipProgressEventType.Saving_AfterWriteEntry ) {
        // For example, after 3 of 4 entries the ratio is 0.75, which the P0 format shows as about
        // 75%.
        double progress = (double)e.EntriesSaved / e.EntriesTotal;
        StatusReport.Update( Lang.Build_Compress_Progress, progress.ToString("P0") );
      }
    }
  }
}

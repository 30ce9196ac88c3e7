using System.IO;
using Ionic.Zip;

/// <summary>
/// Zips folders, each under its own name, into an archive in memory.
/// </summary>
public static class ZipUtil
{
    public static byte[] ZipDirectories(string[] directories)
    {
        using (ZipFile zip = new ZipFile())
        {
            for (int i = 0; i < directories.Length; i++)
            {
                string directory = directories[i].TrimEnd('/', '\\');
                zip.AddDirectory(directory, Path.GetFileName(directory));
            }
            using (MemoryStream stream = new MemoryStream())
            {
                zip.Save(stream);
                return stream.ToArray();
            }
        }
    }
}

using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;

namespace Lib.Common {
  /// <summary>
  /// 压缩文件和文件夹
  /// </summary>
  public static class Zip {
    /// <summary>
    /// 压缩文件夹
    /// </summary>
    /// <param name="srcFilePath">源文件夹路径</param>
    /// <param name="desZipFilePath">目标文件夹路径</param>
    public static void CreateZip(string srcFilePath, string desZipFilePath) {
      CreateZip(new List<string> { srcFilePath }, null, desZipFilePath);
    }

    /// <summary>
    /// 压缩文件和文件夹
    /// </summary>
    /// <param name="srcFilePaths">要压缩的文件夹，如果空就忽略</param>
    /// <param name="srcFiles">要压缩的文件，如果空就忽略</param>
    /// <param name="desZipFilePath">压缩文件的目标路径</param>
    public static void CreateZip(List<string> srcFilePaths, List<string> srcFiles, string desZipFilePath) {
      // File.Create overwrites the target. Folder contents are stored relative to each folder,
      // without the folder name itself.
      srcFilePaths = FormatPaths(srcFilePaths);
      var zipStream = new ZipOutputStream(File.Create(desZipFilePath)); //创建文件流
      zipStream.SetLevel(6); //压缩级别
      var crc = new Crc32();

      if (srcFilePaths != null) {
        foreach (string srcFilePath in srcFilePaths) {
          // The folder path is passed as basePath, so names are cut after its trailing '\'.
          // Example: C:\a\ with C:\a\b\c.txt gives "b\c.txt".
          CreateZipFiles(srcFilePath, crc, zipStream, srcFilePath);
        }
      }

      if (srcFiles != null) {
        foreach (string srcFile in srcFiles) {
          CreateZipFile(srcFile, crc, zipStream, srcFile);
        }
      }

      zipStream.Finish();
      zipStream.Close();
    }

    /// <summary>
    /// Null stays null so the caller skips folders. Empty items are dropped. The trailing separator
    /// added here makes the prefix cut remove the whole folder path.
    /// </summary>
    private static List<string> FormatPaths(List<string> srcFilePaths) {
      if (srcFilePaths == null)
        return null;

      var formattedPaths = new List<string>();

      foreach (var item in srcFilePaths) {
        if (string.IsNullOrEmpty(item))
          continue;
        if (item[item.Length - 1] != Path.DirectorySeparatorChar)
          formattedPaths.Add(item + Path.DirectorySeparatorChar);  //添加‘/’
        else
          formattedPaths.Add(item);
      }
      return formattedPaths;
    }

    private static void CreateZipFiles(string sourceFilePath, Crc32 crc, ZipOutputStream zipStream, string basePath) {

      // Returns files and subfolders. Recursion keeps the top-level basePath so names stay
      // relative to it. Empty subfolders add no entries.
      string[] filesArray = Directory.GetFileSystemEntries(sourceFilePath);

      foreach (string file in filesArray) {
        if (Directory.Exists(file))     //如果当前是文件夹，递归
        {
          CreateZipFiles(file, crc, zipStream, basePath);
        }
        else                            //如果是文件，开始压缩
        {
          CreateZipFile(file, crc, zipStream, basePath);
        }
      }
    }


    //压缩单个文件

    private static void CreateZipFile(string file, Crc32 crc, ZipOutputStream zipStream, string basePath) {
      // The whole file is read into memory because Size and Crc must be set on the entry before
      // PutNextEntry. The shared Crc32 is reset for each file.
      FileStream fileStream = File.OpenRead(file);

      var buffer = new byte[fileStream.Length];
      fileStream.Read(buffer, 0, buffer.Length);
      string entryName = file.Substring(basePath.LastIndexOf(Path.DirectorySeparatorChar) + 1);

      var entry = new ZipEntry(entryName);
      // Stamped with the time of zipping, not the file's own time.
      entry.DateTime = System.DateTime.Now;
      entry.Size = fileStream.Length;
      fileStream.Close();

      crc.Reset();
      crc.Update(buffer);
      entry.Crc = crc.Value;
      zipStream.PutNextEntry(entry);
      zipStream.Write(buffer, 0, buffer.Length);
    }
  }
}

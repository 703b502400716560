/*
 * Keeps a single registered DLL version string in savedata.xml next to the application. Every
 * query or update reads the file again first; an update then writes back the whole object.
 */
using Lib.AppLog;
using Lib.Base;
using System;
using System.IO;

namespace Lib.Common
{
  [Serializable]
  public sealed class SaveData
  {
    public String Dll_RegNeXTVersion { get; set; }
  }

  public static class SaveDataHandler
  {
    public static readonly String FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "savedata.xml");

    public static SaveData Read()
    {
      SaveData result = new SaveData();

      // With no file, an empty SaveData is returned, so the stored version is null.
      if (!File.Exists(FilePath))
      {
        return result;
      }

      string content = File.ReadAllText(FilePath);
      result = content.ToObjectFromXml<SaveData>();
      return result;
    }

    public static void Write(SaveData saveData)
    {
      string content = saveData.ToXml();
      // Replaces the whole file.
      File.WriteAllText(FilePath, content);
    }

    public static Boolean IsNeedRegDLL(string ver)
    {
      SaveData saveData = Read();
      // Returns true when nothing is stored yet, because null differs from any non-null version.
      return saveData.Dll_RegNeXTVersion != ver;
    }

    public static void Update_Dll_RegNeXTVersion(string ver)
    {
      SaveData saveData = Read();
      saveData.Dll_RegNeXTVersion = ver;
      Write(saveData);
    }
  }
}

/*
 * Serializable data carried between wizard steps, rooted at WizardData, which holds the name,
 * selected devices, audio and video settings, Ethernet entries and Xnet groups. Constructors
 * create every list and sub-object, so callers can add to them straight away without null checks.
 * The Dispose methods are plain methods, not IDisposable, so they run only when called explicitly.
 */
namespace Truck.Model.Configuration.Wizard
{
  using System;
  using System.Collections.Generic;
  using Truck.Unity;

  [Serializable]
  public class AVSettingModel
  {
    public AVSettingModel()
    {
      Audio = new AudioFormate();
      Video = new VideoFormate();
    }
    public VideoFormate Video { get; set; }
    public AudioFormate Audio { get; set; }
  }

  [Serializable]
  public class VideoFormate
  {
    public string StandardFormate { get; set; }

    public string Formate { get; set; }

    public string LowResCodec { get; set; }

    public string LowResBitrate { get; set; }

    public string CodecIntra { get; set; }

    public string Bitrate { get; set; }

    public string FiledLable { get; set; }

    public string ResolutionLabel { get; set; }

    public string CodecIntraLabel { get; set; }

    /// <summary>
    /// Nulls six strings, while FiledLable, ResolutionLabel and CodecIntraLabel keep their values.
    /// </summary>
    public void Dispose()
    {
      StandardFormate = null;
      Formate = null;
      LowResCodec = null;
      LowResBitrate = null;
      CodecIntra = null;
      Bitrate = null;
    }
  }

  [Serializable]
  public class AudioFormate
  {
    public string Nbmono { get; set; }

    public void Dispose()
    {
      Nbmono = null;
    }
  }

  [Serializable]
  public class WizardData
  {
    public WizardData()
    {
      // Starts with a placeholder name rather than null or empty.
      ConfigurationName = "Configuration Name";
      DeviceSelectList = new SyncListTruck<CommonData>();
      AVSettingModel = new AVSettingModel();
      Ethernets = new List<WizardEthernetModel>();
      XnetList = new List<XnetModel>();
    }
    public string ConfigurationName { get; set; }
    public bool isLoadData { get; set; }

    public SyncListTruck<CommonData> DeviceSelectList { get; set; }
    public AVSettingModel AVSettingModel { get; set; }
    public List<WizardEthernetModel> Ethernets { get; set; }
    public List<XnetModel> XnetList { get; set; }

    /// <summary>
    /// Empties the collections in place and resets the format strings, so the same instance can be
    /// reused. Each collection, plus AVSettingModel with its Video and Audio, must be non-null
    /// here, because each one is dereferenced.
    /// </summary>
    public void Dispose()
    {
      Ethernets.Clear();
      XnetList.Clear();
      DeviceSelectList.Clear();
      AVSettingModel.Video.Dispose();
      AVSettingModel.Audio.Dispose();
    }

  }


  [Serializable]
  public class XnetModel
  {
    public XnetModel()
    {
      XnetList = new List<CommonData>();
    }
    public List<CommonData> XnetList { get; set; }
    public string XnetName { get; set; }
    public short XnetNumber { get; set; }
    /// <summary>
    /// Read from XnetList on every access, so it always matches that list's current size.
    /// </summary>
    public int XnetsCount { get { return XnetList.Count; } }
  }

}

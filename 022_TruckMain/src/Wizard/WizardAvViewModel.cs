/*
 * Drives an audio/video settings page as a chain of three selections: a field-rate format, then a
 * resolution inside it, then an intra codec inside that resolution. The codec supplies the default
 * bitrate and the range the bitrate text box is validated against. InitAVSetting builds the whole
 * tree from the cached format data. Init picks the starting format from the wizard data being
 * edited or, for a new wizard, from choices saved as JSON in AVsettingIndex.txt. Each selection
 * setter rebuilds the list below it and picks a child, so one assignment at the top runs the whole
 * chain; UpdateFirstLevelConfig rewrites the index file as values settle, and GetData copies the
 * selections back into WizardData.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Truck.Controls.Validator;
using Truck.Unity;
using Truck.Model.Configuration;
using Truck.Model.Configuration.Wizard;
using Truck.Model.Configuration.XML;
using System.Collections.Generic;
using Lib.Base;
using Truck.Unity.Configuration.Data;
using Truck.Main.Wizard.Pages;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Windows.Controls;

namespace Truck.Main.Wizard
{
    public class WizardAvViewModel : WizardViewModelBase
    {
        #region fielder

        /// <summary>
        /// Intra codecs of SelectVideo, refilled by VideoChangeHandle; each entry carries its own
        /// default bitrate and min/max bounds as strings.
        /// </summary>
        private ObservableCollection<CodeBit> _codecIntras = new ObservableCollection<CodeBit>();

        /// <summary>
        /// Text of the bitrate box, taken either from the codec default or from the bitrate saved
        /// in WizardData (see UpdateBitrate).
        /// </summary>
        private string _bitrate;

        private string _lowResBitRate = "5";

        private ObservableCollection<string> _lowResCodec = new ObservableCollection<string>();

        private string _nbmono;

        /// <summary>
        /// Allowed audio track counts as invariant-culture strings, refilled by InitAVSetting.
        /// </summary>
        private ObservableCollection<string> _nbmonos = new ObservableCollection<string>();

        /// <summary>
        /// Captured from the bound TextBox on the first LoadCommand; until then CodeBitChangeHandle
        /// sets no range and no bitrate.
        /// </summary>
        private RangeValidator _rangeValidator;

        private string _selectedLowResCodec;

        private CodeBit _selectCodeBit;

        private StandardFormate _selectStandardFormate;

        private Video _selectVideo;

        /// <summary>
        /// True only while TrySetDefault is inside SetDefault, so that a nested call falls back
        /// instead of rebuilding again.
        /// </summary>
        private bool _isSettingDefault;

        private ObservableCollection<Video> _videos = new ObservableCollection<Video>();

        /// <summary>
        /// Top level of the selection tree built by InitAVSetting; SetDefault clears and refills
        /// this same collection instead of replacing it.
        /// </summary>
        private ObservableCollection<StandardFormate> _standardFormates = new ObservableCollection<StandardFormate>();

        #endregion fielder

        #region Command

        public WizardAvViewModel()
        {
            // Revalidates the bitrate on each edit and reports the result. The selection is saved
            // to the index file only when the value lies within the codec's range.
            TextChangedCommand = new RelayCommand<RoutedEventArgs>(e =>
            {
                bool isvalided = _rangeValidator.Validate();
                OnErrorNotifyEvent(isvalided, 1);
                if (isvalided) FormatDataCache.UpdateFirstLevelAction?.Invoke();
            });
            LoadCommand = new RelayCommand<RoutedEventArgs>(e =>
            {
                // The first load only captures the validator from the event's TextBox. Later
                // loads, and only on a new wizard, reset its style and revalidate the current
                // text.
                if (_rangeValidator == null)
                {
                    var el = e.Source as TextBox;
                    _rangeValidator = ValidatorService.GetValidator(el) as RangeValidator;
                }
                else
                {
                    if (WizardNum == WizardNum.New)
                    {
                        _rangeValidator.SetValidStyle();
                        bool isvalided = _rangeValidator.Validate();
                        OnErrorNotifyEvent(isvalided, 1);
                    }
                }
            });
        }

        public ICommand TextChangedCommand { get; set; }

        public ICommand LoadCommand { get; set; }

        #endregion Command

        #region Propertis

        public string SelectedLowResCodec
        {
            get => _selectedLowResCodec;
            set
            {
                _selectedLowResCodec = value;
                RaisePropertyChanged(nameof(SelectedLowResCodec));
            }
        }

        public string LowResBitRate
        {
            get => _lowResBitRate;
            set
            {
                _lowResBitRate = value;
                RaisePropertyChanged(nameof(LowResBitRate));
            }
        }

        public ObservableCollection<string> LowResCodec
        {
            get => _lowResCodec;
            set
            {
                _lowResCodec = value;
                RaisePropertyChanged(nameof(LowResCodec));
            }
        }

        public string Bitrate
        {
            get => _bitrate;
            set
            {
                _bitrate = value;
                RaisePropertyChanged(nameof(Bitrate));
            }
        }

        /// <summary>
        /// Blank values are ignored, so the track count can't be cleared through this setter. Any
        /// other value is stored and triggers the index-file update.
        /// </summary>
        public string Nbmono
        {
            get => _nbmono;
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                _nbmono = value;
                FormatDataCache.UpdateFirstLevelAction.Invoke();
                RaisePropertyChanged(nameof(Nbmono));
            }
        }

        public ObservableCollection<StandardFormate> StandardFormates
        {
            get { return _standardFormates; }
            set
            {
                _standardFormates = value;
                RaisePropertyChanged(nameof(StandardFormates));
            }
        }

        public ObservableCollection<Video> Videos
        {
            get { return _videos; }
            set
            {
                _videos = value;
                RaisePropertyChanged(nameof(Videos));
            }
        }

        public ObservableCollection<CodeBit> CodecIntras
        {
            get { return _codecIntras; }
            set
            {
                _codecIntras = value;
                RaisePropertyChanged(nameof(CodecIntras));
            }
        }

        public ObservableCollection<string> Nbmonos
        {
            get { return _nbmonos; }
            set { _nbmonos = value; }
        }

        /// <summary>
        /// Assigning a format runs FormateChangeHandle before notifying the view; that picks a
        /// resolution, which in turn picks a codec and a bitrate.
        /// </summary>
        public StandardFormate SelectStandardFormate
        {
            get { return _selectStandardFormate; }
            set
            {
                _selectStandardFormate = value;
                FormateChangeHandle();
                RaisePropertyChanged(nameof(SelectStandardFormate));
            }
        }

        /// <summary>
        /// With defaultValue, rebuilds Videos and selects the resolution with that value, keeping
        /// the current selection if none matches. Without it, the order of preference is: the
        /// resolution saved in WizardData; the format's default when nothing was selected; the same
        /// resolution value as before; the same list position as before; then the default. Example:
        /// the old selection sat at index 2 and the new format lacks its value, so with four
        /// resolutions Videos[2] is chosen and with two the default is.
        /// </summary>
        private void FormateChangeHandle(string defaultValue = null)
        {
            if (SelectStandardFormate == null) return;
            if (!defaultValue.IsNullOrEmpty())
            {
                Videos.Clear();
                SelectStandardFormate.VideoFormates.ForEach(x => Videos.Add(x));
                var defaultItem = Videos.FirstOrDefault(x => x.ResolutionValue.Equals(defaultValue));
                if (defaultItem != null)
                {
                    SelectVideo = defaultItem;
                }
            }
            else
            {
                if (Videos != null)
                {
                    var oldSelectVideo = SelectVideo;
                    // The old position is read before Clear so the fallback can reuse it in the
                    // rebuilt list.
                    var index = Videos.IndexOf(SelectVideo);
                    Videos.Clear();
                    SelectStandardFormate.VideoFormates.ForEach(a => Videos.Add(a));
                    if (Videos.Count > 0)
                    {
                        var itemFromWizardData = Videos.FirstOrDefault(a => a.ResolutionValue.Equals(WizardData.AVSettingModel.Video.Formate));
                        var defaultVideo = Videos.FirstOrDefault(a => a.ResolutionValue.Equals(SelectStandardFormate.DefaultResolutionValue));
                        // If the format's declared default resolution is missing from the list,
                        // the tree is rebuilt once through TrySetDefault and this call stops,
                        // since the nested reselection has replaced it. Inside that rebuild the
                        // first resolution serves as the default instead.
                        if (defaultVideo == null)
                        {
                            if (TrySetDefault()) return;
                            defaultVideo = Videos[0];
                        }

                        if (itemFromWizardData == null)
                        {
                            if (oldSelectVideo == null)
                            {
                                SelectVideo = defaultVideo;
                            }
                            else
                            {
                                var item = Videos.FirstOrDefault(a =>
                                    a.ResolutionValue.Equals(oldSelectVideo.ResolutionValue));
                                if (item != null)
                                {
                                    SelectVideo = item;
                                }
                                else
                                {
                                    if (index >= 0 && index < Videos.Count)
                                    {
                                        SelectVideo = Videos[index];
                                    }
                                    else
                                    {
                                        SelectVideo = defaultVideo;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A resolution stored in WizardData wins over the previous selection
                            // and the default.
                            SelectVideo = itemFromWizardData;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Setting a resolution rebuilds its codec list via VideoChangeHandle before the view is
        /// notified.
        /// </summary>
        public Video SelectVideo
        {
            get { return _selectVideo; }
            set
            {
                _selectVideo = value;
                VideoChangeHandle();
                RaisePropertyChanged(nameof(SelectVideo));
            }
        }

        /// <summary>
        /// Does for codecs what FormateChangeHandle does for resolutions, one level down. It uses
        /// the same order of preference and the same position fallback, and rebuilds once through
        /// TrySetDefault when the resolution's default codec is absent. With defaultValue it only
        /// selects the matching codec, keeping the current one if none matches.
        /// </summary>
        private void VideoChangeHandle(string defaultValue = null)
        {
            if (SelectVideo != null)
            {
                if (!defaultValue.IsNullOrEmpty())
                {
                    CodecIntras.Clear();
                    SelectVideo.CodeBits.ForEach(item => CodecIntras.Add(item));
                    var defaultItem = CodecIntras.FirstOrDefault(x => x.CodecIntraValue.Equals(defaultValue));
                    if (defaultItem != null)
                    {
                        SelectCodeBit = defaultItem;
                    }
                }
                else
                {
                    var oldSelectCodeBit = SelectCodeBit;
                    var index = CodecIntras.IndexOf(SelectCodeBit);
                    CodecIntras.Clear();
                    SelectVideo.CodeBits.ForEach(item => CodecIntras.Add(item));
                    if (CodecIntras != null && CodecIntras.Count > 0)
                    {
                        var itemFromWizardData = CodecIntras.FirstOrDefault(x =>
                            x.CodecIntraValue.Equals(WizardData.AVSettingModel.Video.CodecIntra));
                        var defaultCodeBit = CodecIntras.FirstOrDefault(x =>
                            x.CodecIntraValue.Equals(SelectVideo.DefaultCodecIntraValue));

                        if (defaultCodeBit == null)
                        {
                            if (TrySetDefault()) return;
                            defaultCodeBit = CodecIntras[0];
                        }

                        if (itemFromWizardData == null)
                        {
                            if (oldSelectCodeBit == null)
                            {
                                SelectCodeBit = defaultCodeBit;
                            }
                            else
                            {
                                var item = CodecIntras.FirstOrDefault(x =>
                                    x.CodecIntraValue.Equals(oldSelectCodeBit.CodecIntraValue));
                                if (item != null)
                                {
                                    SelectCodeBit = item;
                                }
                                else
                                {
                                    if (index >= 0 && index < CodecIntras.Count)
                                    {
                                        SelectCodeBit = CodecIntras[index];
                                    }
                                    else
                                    {
                                        SelectCodeBit = defaultCodeBit;
                                    }
                                }
                            }
                        }
                        else
                        {
                            SelectCodeBit = itemFromWizardData;
                        }
                    }

                    // Only on the path without a defaultValue, a track count stored in WizardData
                    // replaces the current one, provided the allowed counts have been loaded.
                    if (Nbmonos.Count > 0 && !WizardData.AVSettingModel.Audio.Nbmono.IsNullOrEmpty())
                    {
                        Nbmono = WizardData.AVSettingModel.Audio.Nbmono;
                    }
                }
            }
        }

        /// <summary>
        /// Setting a codec updates the validator range and the bitrate through CodeBitChangeHandle.
        /// </summary>
        public CodeBit SelectCodeBit
        {
            get { return _selectCodeBit; }
            set
            {
                _selectCodeBit = value;
                CodeBitChangeHandle();
                RaisePropertyChanged(nameof(SelectCodeBit));
            }
        }

        /// <summary>
        /// Does nothing until both a codec and the validator exist. It then sets the range from the
        /// codec, e.g. MinBit "10" and MaxBit "50" give Min 10 and Max 50. The bitrate comes from
        /// UpdateBitrate when WizardData names no codec or names this one (compared ignoring case),
        /// so a saved bitrate is kept; switching to a different codec takes that codec's default
        /// bitrate and saves the selection.
        /// </summary>
        private void CodeBitChangeHandle()
        {
            if (SelectCodeBit != null && _rangeValidator != null)
            {
                _rangeValidator.Min = int.Parse(SelectCodeBit.MinBit);
                _rangeValidator.Max = int.Parse(SelectCodeBit.MaxBit);
                _rangeValidator.ErrorMessage =
                    $"Only input number, min: {_rangeValidator.Min}, max: {_rangeValidator.Max}";

                if (WizardData.AVSettingModel.Video.CodecIntra != null)
                {
                    if (WizardData.AVSettingModel.Video.CodecIntra.Equals(SelectCodeBit.CodecIntraValue, StringComparison.CurrentCultureIgnoreCase))
                    {
                        UpdateBitrate();
                    }
                    else
                    {
                        Bitrate = SelectCodeBit.Bitrate;
                        FormatDataCache.UpdateFirstLevelAction?.Invoke();
                    }
                }
                else
                {
                    UpdateBitrate();
                }
            }
        }

        /// <summary>
        /// Called only from CodeBitChangeHandle, after it has checked that the codec and validator
        /// are set. If WizardData holds no bitrate, the codec default is used and the selection
        /// saved. Otherwise the saved bitrate is shown but saved only if it lies within range: with
        /// a range of 10–50, a saved "60" appears in the box while the index file stays as it was.
        /// </summary>
        private void UpdateBitrate()
        {
            if (string.IsNullOrWhiteSpace(WizardData.AVSettingModel.Video.Bitrate))
            {
                Bitrate = _selectCodeBit.Bitrate;
                FormatDataCache.UpdateFirstLevelAction?.Invoke();
            }
            else
            {
                Bitrate = WizardData.AVSettingModel.Video.Bitrate;
                if (Bitrate.ToInt32() >= _rangeValidator.Min && Bitrate.ToInt32() <= _rangeValidator.Max)
                {
                    FormatDataCache.UpdateFirstLevelAction?.Invoke();
                }
            }
        }

        /// <summary>
        /// Default field rate from the format data; used when neither WizardData nor the index file
        /// decides the format.
        /// </summary>
        public string DefaultFieldValue { get; set; }

        /// <summary>
        /// Runs SetDefault unless it is already running. False means the caller is inside that
        /// rebuild and must fall back on its own, so a default missing from the format data
        /// cannot recurse.
        /// </summary>
        private bool TrySetDefault()
        {
            if (_isSettingDefault) return false;
            _isSettingDefault = true;
            try { SetDefault(); } finally { _isSettingDefault = false; }
            return true;
        }

        /// <summary>
        /// Rebuilds the tree from the format data and reselects a format. It takes the one named in
        /// WizardData if any, which yields null when that format no longer exists, and otherwise
        /// the configured default field rate.
        /// </summary>
        private void SetDefault()
        {
            InitAVSetting();
            if (!string.IsNullOrEmpty(WizardData.AVSettingModel.Video.StandardFormate))
            {
                if (StandardFormates != null)
                {
                    SelectStandardFormate =
                        StandardFormates.FirstOrDefault(x =>
                            x.Frequency.Equals(WizardData.AVSettingModel.Video.StandardFormate));
                }
            }
            else
            {
                if (StandardFormates != null && StandardFormates.Count > 0)
                {
                    SelectStandardFormate =
                        StandardFormates.FirstOrDefault(x => x.Frequency.Equals(DefaultFieldValue));
                }
            }
        }
        #endregion Propertis

        #region methods

        /// <summary>
        /// Registers UpdateFirstLevelConfig as the cache's update action before any selection is
        /// made, so the changes that follow are saved. Only a new wizard takes its starting format
        /// from the index file; editing uses WizardData's format. A missing file or a null parse
        /// result falls back to WizardData, then to DefaultFieldValue. Errors are logged and the
        /// page stays as far as it got.
        /// </summary>
        private void Init()
        {
            try
            {
                FormatDataCache.UpdateFirstLevelAction = UpdateFirstLevelConfig;
                InitAVSetting();


                var indexfile = Path.Combine(FileUnity.WizardConfigurationPath, "AVsettingIndex.txt");
                if (File.Exists(indexfile))
                {
                    var indexModel = File.ReadAllText(indexfile).ToObjectInTM<AVSettingIndex>();

                    // A null result is handled like a missing file, in the branch further down.
                    if (indexModel != null)
                    {
                        // When editing, a WizardData without a format leaves nothing selected.
                        if (WizardNum == WizardNum.Edit)
                        {
                            if (!string.IsNullOrEmpty(WizardData.AVSettingModel.Video.StandardFormate))
                            {
                                if (StandardFormates != null)
                                {
                                    SelectStandardFormate =
                                        StandardFormates.FirstOrDefault(x =>
                                            x.Frequency.Equals(WizardData.AVSettingModel.Video.StandardFormate));
                                }
                            }
                        }
                        else if (WizardNum == WizardNum.New)
                        {
                            if (StandardFormates != null && StandardFormates.Count > 0)
                            {
                                var savedStandardFormate =
                                    StandardFormates.FirstOrDefault(x =>
                                        x.Frequency.Equals(indexModel.DefaultStandardFormate));
                                if (savedStandardFormate != null)
                                {
                                    // The setter first cascades using WizardData's values. The
                                    // explicit calls that follow reselect the resolution, codec
                                    // and track count saved in the index file, and
                                    // CodeBitChangeHandle reapplies range and bitrate for the
                                    // final codec. A saved value that no longer exists leaves the
                                    // cascade's choice in place.
                                    SelectStandardFormate = savedStandardFormate;
                                    FormateChangeHandle(indexModel.DefaultResolutionValue);
                                    VideoChangeHandle(indexModel.DefaultCodecIntraValue);
                                    CodeBitChangeHandle();
                                    Nbmono = indexModel.DefaultNbmono;
                                }
                                else
                                {
                                    if (StandardFormates != null && StandardFormates.Count > 0)
                                    {
                                        SelectStandardFormate =
                                            StandardFormates.FirstOrDefault(x => x.Frequency.Equals(DefaultFieldValue));
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(WizardData.AVSettingModel.Video.StandardFormate))
                        {
                            if (StandardFormates != null)
                            {
                                SelectStandardFormate =
                                    StandardFormates.FirstOrDefault(x =>
                                        x.Frequency.Equals(WizardData.AVSettingModel.Video.StandardFormate));
                            }
                        }
                        else
                        {
                            if (StandardFormates != null && StandardFormates.Count > 0)
                            {
                                SelectStandardFormate =
                                    StandardFormates.FirstOrDefault(x => x.Frequency.Equals(DefaultFieldValue));
                            }
                        }
                    }
                }
                else
                {
                    // No index file: same choice as SetDefault, but without rebuilding the tree
                    // again.
                    if (!string.IsNullOrEmpty(WizardData.AVSettingModel.Video.StandardFormate))
                    {
                        if (StandardFormates != null)
                        {
                            SelectStandardFormate =
                                StandardFormates.FirstOrDefault(x =>
                                    x.Frequency.Equals(WizardData.AVSettingModel.Video.StandardFormate));
                        }
                    }
                    else
                    {
                        if (StandardFormates != null && StandardFormates.Count > 0)
                        {
                            SelectStandardFormate =
                                StandardFormates.FirstOrDefault(x => x.Frequency.Equals(DefaultFieldValue));
                        }
                    }
                }
                // Clears the saved bitrate once the initial selection has used it, so later codec
                // changes get the codec's default bitrate from UpdateBitrate until GetData writes
                // a value back.
                WizardData.AVSettingModel.Video.Bitrate = string.Empty;
            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", "Init data error", e);
                return;
            }

        }

        /// <summary>
        /// Returns without changes when no format data is cached. Otherwise it rebuilds the track
        /// counts and the format → resolution → codec tree, keeping only allowed entries that have
        /// a labelled value. A format or resolution whose children all lack labels is still added,
        /// with an empty child list. Nbmono gets the configured default only when blank, so a
        /// chosen count survives a rebuild.
        /// </summary>
        private void InitAVSetting()
        {
            var formatData = FormatDataCache.Instance.GetFormatData();
            if (formatData == null) return;
            Nbmonos.Clear();
            List<int> list = formatData.FirstLevelConfigurationTree.AllowedNumberOfAudioTracks.NumberOfAudioTracks;
            if (string.IsNullOrWhiteSpace(Nbmono))
            {
                Nbmono = formatData.FirstLevelConfigurationTree.AllowedNumberOfAudioTracks.@default.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            list.ForEach(x => Nbmonos.Add(x.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            if (StandardFormates != null)
            {
                StandardFormates.Clear();
            }

            // Rebuilding also refreshes the default field rate used by SetDefault and Init.
            DefaultFieldValue = formatData.FirstLevelConfigurationTree.AllowedFieldRates.@default;
            formatData.FirstLevelConfigurationTree.AllowedFieldRates.AllowedFieldRate.ForEach(x =>
            {
                // Allowed entries are matched by value against the labelled value lists; an
                // allowed field rate without a label is skipped together with everything under it.
                var fieldRate =
                    formatData.FirstLevelConfigurationValues.FieldRates.FirstOrDefault(a => a.value.Equals(x.value));
                if (fieldRate != null)
                {
                    var standardFormate = new StandardFormate
                    {
                        Frequency = x.value,
                        StandardName = fieldRate.label,
                        DefaultResolutionValue = x.AllowedResolutions.@default
                    };
                    x.AllowedResolutions.AllowedResolution.ForEach(resolution =>
                    {
                        var resol =
                            formatData.FirstLevelConfigurationValues.Resolutions.FirstOrDefault(a =>
                                a.value.Equals(resolution.value));
                        if (resol != null)
                        {
                            var videoResolution = new Video
                            {
                                ResolutionValue = resolution.value,
                                ResolutionName = resol.label,
                                DefaultCodecIntraValue = resolution.AllowedCodecsIntra.@default
                            };
                            resolution.AllowedCodecsIntra.AllowedCodecIntra.ForEach(codec =>
                            {
                                var codecIntra =
                                    formatData.FirstLevelConfigurationValues.CodecsIntra.FirstOrDefault(a =>
                                        a.value.Equals(codec.value));
                                if (codecIntra != null)
                                {
                                    // Bounds and bitrate are kept as strings; CodeBitChangeHandle
                                    // parses MinBit and MaxBit back to int.
                                    var bit = new CodeBit
                                    {
                                        Bitrate = $"{codec.Bitrate.@default}",
                                        CodecIntraValue = codec.value,
                                        CodecIntra = codecIntra.label,
                                        MaxBit = $"{codec.Bitrate.max}",
                                        MinBit = $"{codec.Bitrate.min}"
                                    };
                                    videoResolution.CodeBits.Add(bit);
                                }
                            });
                            standardFormate.VideoFormates.Add(videoResolution);
                        }
                    });
                    StandardFormates.Add(standardFormate);
                }
            });
        }
        /// <summary>
        /// Writes the current format, resolution, codec, bitrate and track count as JSON to
        /// AVsettingIndex.txt, overwriting the file; Init reads it back for new wizards. Nothing is
        /// written until all three selections exist, and write errors are only logged.
        /// </summary>
        public void UpdateFirstLevelConfig()
        {
            try
            {
                var indexfile = Path.Combine(FileUnity.WizardConfigurationPath, "AVsettingIndex.txt");
                var indexModel = new AVSettingIndex();
                if (SelectStandardFormate == null || SelectVideo == null || SelectCodeBit == null)
                {
                    return;
                }
                indexModel.DefaultStandardFormate = SelectStandardFormate.Frequency;
                indexModel.DefaultResolutionValue = SelectVideo.ResolutionValue;
                indexModel.DefaultCodecIntraValue = SelectCodeBit.CodecIntraValue;
                indexModel.DefaultBitrate = Bitrate;
                indexModel.DefaultNbmono = Nbmono;
                System.IO.File.WriteAllText(indexfile, indexModel.ToJsonInTM());
            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", "Update the First level A/V setting xml file from T.M ", e);
            }
        }

        public override void InitData()
        {
            Init();
        }

        /// <summary>
        /// Copies the selections back into WizardData; a null selection or value leaves the
        /// matching WizardData fields as they were.
        /// </summary>
        public override void GetData()
        {
            if (SelectStandardFormate != null)
            {
                WizardData.AVSettingModel.Video.StandardFormate = SelectStandardFormate.Frequency;
                WizardData.AVSettingModel.Video.FiledLable = SelectStandardFormate.StandardName;
            }

            if (SelectVideo != null)
            {
                WizardData.AVSettingModel.Video.Formate = SelectVideo.ResolutionValue;
                WizardData.AVSettingModel.Video.ResolutionLabel = SelectVideo.ResolutionName;
            }

            if (Nbmono != null)
            {
                WizardData.AVSettingModel.Audio.Nbmono = Nbmono;
            }

            if (Bitrate != null)
            {
                WizardData.AVSettingModel.Video.Bitrate = Bitrate;
            }

            if (SelectCodeBit != null)
            {
                WizardData.AVSettingModel.Video.CodecIntra = SelectCodeBit.CodecIntraValue;
            }

            if (SelectCodeBit != null)
            {
                WizardData.AVSettingModel.Video.CodecIntraLabel = SelectCodeBit.CodecIntra;
            }

        }

        /// <summary>
        /// Collections are emptied before the selections are nulled. Each null assignment still
        /// runs its change handler, but all three handlers return at once on null, so none reads
        /// WizardData before it is dropped.
        /// </summary>
        public override void Dispose()
        {
            TextChangedCommand = null;
            LoadCommand = null;
            _codecIntras.Clear();
            _lowResCodec.Clear();
            _nbmonos.Clear();
            _videos.Clear();
            _standardFormates.Clear();
            SelectStandardFormate = null;
            SelectVideo = null;
            SelectCodeBit = null;
            WizardData = null;
        }

        #endregion methods
    }
}

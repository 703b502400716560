using BerLib;
using EmberLib.Glow;
using GalaSoft.MvvmLight;
using PRIRORIO.Plugins.Truck.Core.Logger;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Resources;
using System.Windows;
using TruckManagerPlugin.Common.SessionEntity;

namespace TruckManagerPlugin.Common.Model
{
    /// <summary>
    /// The model of the MainWindow View
    /// </summary>
    public class MainModel : ViewModelBase
    {
        #region Properties

        #region Private property
        /// <summary>
        /// If the plugin is connected success
        /// </summary>
        private bool _onLine;
        /// <summary>
        /// Indicates if need to add keywords to the new recorded clips
        /// </summary>
        private bool _addKeywordsOnClip;
        /// <summary>
        /// Indicates if need to add keywords on the marks when the mark added
        /// </summary>
        private bool _addKeywordsOnMark;
        /// <summary>
        /// Indicates if should force Automation control panel on the Take action on 
        /// the panel change
        /// </summary>
        private bool _autoLoadOnPgm;
        /// <summary>
        /// The destination layer ID of the clip slot.
        /// </summary>
        private int _clipDestinationPage;
        /// <summary>
        /// The destination bank ID of the clip slot.
        /// </summary>
        private int _clipDestinationBank;
        /// <summary>
        /// The destination layer ID of the playlist slot.
        /// </summary>
        private int _playlistDestinationPage;
        /// <summary>
        /// The destination bank ID of the playlist slot.
        /// </summary>
        private int _playlistDestinationBank;
        /// <summary>
        /// Indicates if the new clip is named with a custom content
        /// </summary>
        private bool _autoClipIsCustom;
        /// <summary>
        /// The content of autoclip, 
        /// </summary>
        private string _autoClipContent;
        /// <summary>
        /// Indicates the trucker server's id for the plugin
        /// </summary>
        private int _attachServerId;
        /// <summary>
        /// The Id of the selected Remote server or tray.
        /// </summary>
        private int _attachRemoteId;
        /// <summary>
        /// Provide the General Config with the trucker server's transition
        /// </summary>
        private string _transitions;
        /// <summary>
        /// The duration in second Config to apply to next transition
        /// </summary>
        private int _tranDurSecond;
        /// <summary>
        /// The duration in frame Config to apply to next transition
        /// </summary>
        private int _tranDurFrame;
        #endregion

        #region Public property

        /// <summary>
        /// If the plugin is connected success
        /// </summary>
        public bool OnLine
        {
            get { return _onLine; }
            // Every set raises PropertyChanged, even when the value is unchanged, so bound views
            // refresh on each assignment.
            set
            {
                _onLine = value;
                RaisePropertyChanged(() => OnLine);
            }
        }

        /// <summary>
        /// Indicates if need to add keywords to the new recorded clips
        /// </summary>
        public bool AddKeywordsOnClip
        {
            get { return _addKeywordsOnClip; }
            // Protected setters such as this one are only written by the constructor, by
            // ConvertToModel and by a subclass copying a loaded model, so these settings change
            // only by loading a new model.
            protected set
            {
                _addKeywordsOnClip = value;
                RaisePropertyChanged(() => AddKeywordsOnClip);
            }
        }

        /// <summary>
        /// Indicates if need to add keywords on the marks when the mark added
        /// </summary>
        public bool AddKeywordsOnMark
        {
            get { return _addKeywordsOnMark; }
            protected set
            {
                _addKeywordsOnMark = value;
                RaisePropertyChanged(() => AddKeywordsOnMark);
            }
        }

        /// <summary>
        /// Indicates if should force Automation control panel on the Take action on 
        /// the panel change
        /// </summary>
        public bool AutoLoadOnPGM
        {
            get { return _autoLoadOnPgm; }
            protected set
            {
                _autoLoadOnPgm = value;
                RaisePropertyChanged(() => AutoLoadOnPGM);
            }
        }   

        /// <summary>
        /// The destination layer ID of the clip slot.
        /// </summary>
        public int ClipDestinationPage
        {
            get { return _clipDestinationPage; }
            set
            {
                _clipDestinationPage = value;
                RaisePropertyChanged(() => ClipDestinationPage);
            }
        }

        /// <summary>
        /// The destination bank ID of the clip slot.
        /// </summary>
        public int ClipDestinationBank
        {
            get { return _clipDestinationBank; }
            set
            {
                _clipDestinationBank = value;
                RaisePropertyChanged(() => ClipDestinationBank);
            }
        }

        /// <summary>
        /// The destination layer ID of the playlist slot.
        /// </summary>
        public int PlaylistDestinationPage
        {
            get { return _playlistDestinationPage; }
            set
            {
                _playlistDestinationPage = value;
                RaisePropertyChanged(() => PlaylistDestinationPage);
            }
        }

        /// <summary>
        /// The destination bank ID of the playlist slot.
        /// </summary>
        public int PlaylistDestinationBank
        {
            get { return _playlistDestinationBank; }
            protected set
            {
                _playlistDestinationBank = value;
                RaisePropertyChanged(() => PlaylistDestinationBank);
            }
        }

        /// <summary>
        /// Indicates the IP of the Trucker server being connected. 
        /// </summary>
        public string AttachServerIp { get; set; }

        /// <summary>
        /// Indicates the name of the Trucker server being connected. 
        /// </summary>
        public string AttachServerName { get; set; }

        /// <summary>
        /// Indicates the trucker server's id for the plugin
        /// </summary>
        public int AttachServerId
        {
            get { return _attachServerId; }
            set
            {
                _attachServerId = value;
                RaisePropertyChanged(() => AttachServerId);
            }
        }

        /// <summary>
        /// The Id of the selected Remote server or tray.
        /// </summary>
        public int AttachRemoteId
        {
            get { return _attachRemoteId; }
            set
            {
                _attachRemoteId = value;
                RaisePropertyChanged(() => AttachRemoteId);
            }
        }

        /// <summary>
        /// Indicates if the new clip is named with a custom content
        /// </summary>
        public bool AutoClipIsCustom
        {
            get { return _autoClipIsCustom; }
            protected set
            {
                _autoClipIsCustom = value;
                RaisePropertyChanged(() => AutoClipIsCustom);
            }
        }

        /// <summary>
        /// The content of autoclip, 
        /// </summary>
        public string AutoClipContent
        {
            get { return _autoClipContent; }
            protected set
            {
                _autoClipContent = value;
                RaisePropertyChanged(() => AutoClipContent);
            }
        }

        /// <summary>
        /// Provide the trucker server's transition
        /// </summary>
        public string Transitions
        {
            get { return _transitions; }
            protected set
            {
                _transitions = value;
                RaisePropertyChanged(() => Transitions);
            }
        }

        /// <summary>
        /// The duration in second to apply to next transition
        /// </summary>
        public int TranDurSecond
        {
            get { return _tranDurSecond; }
            protected set
            {
                _tranDurSecond = value;
                RaisePropertyChanged(() => TranDurSecond);
            }
        }

        /// <summary>
        /// The duration in frame to apply to next transition
        /// </summary>
        public int TranDurFrame
        {
            get { return _tranDurFrame; }
            protected set
            {
                _tranDurFrame = value;
                RaisePropertyChanged(() => TranDurFrame);
            }
        }

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public MainModel()
        {
            // These defaults apply to a new model and stay in place when a container is not
            // accepted during conversion.
            OnLine = false;
            AddKeywordsOnClip = false;
            AddKeywordsOnMark = false;
            // Loading into the Automation control panel on a Take is on by default; the other
            // flags start off.
            AutoLoadOnPGM = true;

            // Clip and playlist destinations both default to page 7, bank 1.
            ClipDestinationPage = 7;
            ClipDestinationBank = 1;

            PlaylistDestinationPage = 7;
            PlaylistDestinationBank = 1;

            AutoClipIsCustom = false;
            // Used as the clip-name content when AutoClipIsCustom is false.
            AutoClipContent = "Recorder name";
            // Zero stands for no attached server or remote until one is picked.
            AttachServerId = 0;
            AttachRemoteId = 0;

            // The transition is kept as the enum name text, so the default is "MIX" with a
            // duration of 0 seconds and 10 frames.
            Transitions = TransitionTypes.MIX.ToString();
            TranDurSecond = TransitionDurationHelper.DefaultSecond;
            TranDurFrame = TransitionDurationHelper.DefaultFrame;

            // Empty rather than null, so that a new model always serialises these two as strings.
            AttachServerIp = "";
            AttachServerName = "";
        }

        #endregion

        #region Methods

        /// <summary>
        /// Transform the model data to the ember format
        /// </summary>
        /// <returns>The specified Container</returns>
        public static GlowContainer ConvertToEmberData(MainModel model)
        {
            // Each setting becomes a qualified node numbered 1 to 17 with one parameter child of
            // the same number; the value is carried as text in the parameter's Description.
            var container = GlowRootElementCollection.CreateRoot();

            try
            {
                #region Synchronizer
                // The node Description labels the kind of control or value, for example "CheckBox"
                // or "Int", while the parameter Description holds the value itself.
                var onLine = new GlowQualifiedNode(new int[] { 1 })
                {
                    Identifier = "OnLine",
                    Description = "OnLine",
                    Children = new GlowElementCollection(GlowTags.Parameter.Children)
                };
                // bool.ToString gives "True" or "False", which bool.Parse reads back when the tree
                // is converted to the model.
                onLine.Children.Insert(new GlowParameter(1)
                {
                    Identifier = onLine.Identifier,
                    Description = model.OnLine.ToString()
                });
                container.Insert(onLine);

                var addKeywordsOnClip = new GlowQualifiedNode(new int[] { 2 })
                {
                    Identifier = "AddKeywordsOnClip",
                    Description = "CheckBox",
                    Children = new GlowElementCollection(GlowTags.Parameter.Children)
                };
                addKeywordsOnClip.Children.Insert(new GlowParameter(2)
                {
                    Identifier = addKeywordsOnClip.Identifier,
                    Description = model.AddKeywordsOnClip.ToString()
                });
                container.Insert(addKeywordsOnClip);

                var addKeywordsOnMark = new GlowQualifiedNode(new int[] { 3 })
                {
                    Identifier = "AddKeywordsOnMark",
                    Description = "CheckBox",
                    Children = new GlowElementCollection(GlowTags.Parameter.Children)
                };
                addKeywordsOnMark.Children.Insert(new GlowParameter(3)
                {
                    Identifier = addKeywordsOnMark.Identifier,
                    Description = model.AddKeywordsOnMark.ToString()
                });
                container.Insert(addKeywordsOnMark);

                var autoLoadOnPGM = new GlowQualifiedNode(new int[] { 4 })
                {
                    Identifier = "AutoLoadOnPGM",
                    Description = "CheckBox",
                    Children = new GlowElementCollection(GlowTags.Parameter.Children)
                };
                autoLoadOnPGM.Children.Insert(new GlowParameter(4)
                {
                    Identifier = autoLoadOnPGM.Identifier,
                    Description = model.AutoLoadOnPGM.ToString()
                });
                container.Insert(autoLoadOnPGM);

                var clipDestinationPage = new GlowQualifiedNode(new int[] { 5 })
                {
                    Identifier = "ClipDestinationPage",
                    Description = "DropDownList",
                    Children = new GlowElementCollection(GlowTags.Parameter.Children)
                };
                clipDestinationPage.Children.Insert(new GlowParameter(5)
                {
                    Identifier = clipDestinationPage.Identifier,
                    Description = model.ClipDestinationPage.ToString()
                });
                container.Insert(clipDestinationPage);

                var clipDestinationBank = new GlowQualifiedNode(new int[] { 6 })
                {
                    Identifier = "ClipDestinationBank",
                    Description = "DropDownList",
                    Children = new GlowElementCollection(GlowTags.Parameter.Children)
                };
                clipDestinationBank.Children.Insert(new GlowParameter(6)
                {
                    Identifier = clipDestinationBank.Identifier,
                    Description = model.ClipDestinationBank.ToString()
                });
                container.Insert(clipDestinationBank);

                var playlistDestinationPage = new GlowQualifiedNode(new int[] { 7 })
                {
                    Identifier = "PlaylistDestinationPage",
                    Description = "DropDownList",
                    Children = new GlowElementCollection(GlowTags.Parameter.Children)
                };
                playlistDestinationPage.Children.Insert(new GlowParameter(7)
                {
                    Identifier = playlistDestinationPage.Identifier,
                    Description = model.PlaylistDestinationPage.ToString()
                });
                container.Insert(playlistDestinationPage);

                var playlistDestinationBank = new GlowQualifiedNode(new int[] { 8 })
                {
                    Identifier = "PlaylistDestinationBank",
                    Description = "DropDownList",
                    Children = new GlowElementCollection(GlowTags.Parameter.Children)
                };
                playlistDestinationBank.Children.Insert(new GlowParameter(8)
                {
                    Identifier = playlistDestinationBank.Identifier,
                    Description = model.PlaylistDestinationBank.ToString()
                });
                container.Insert(playlistDestinationBank);

                var autoClipIsCustom = new GlowQualifiedNode(new int[] { 9 })
                {
                    Identifier = "AutoClipIsCustom",
                    Description = "bool",
                    Children = new GlowElementCollection(GlowTags.Parameter.Children)
                };
                autoClipIsCustom.Children.Insert(new GlowParameter(9)
                {
                    Identifier = autoClipIsCustom.Identifier,
                    Description = model.AutoClipIsCustom.ToString()
                });
                container.Insert(autoClipIsCustom);

                var autoClipContent = new GlowQualifiedNode(new int[] { 10 })
                {
                    Identifier = "AutoClipContent",
                    Description = "String",
                    Children = new GlowElementCollection(GlowTags.Parameter.Children)
                };
                // Strings are stored unchanged, so a null AutoClipContent, Transitions,
                // AttachServerIp or AttachServerName produces a parameter with a null Description.
                autoClipContent.Children.Insert(new GlowParameter(10)
                {
                    Identifier = autoClipContent.Identifier,
                    Description = model.AutoClipContent
                });
                container.Insert(autoClipContent);

                var attachServerId = new GlowQualifiedNode(new int[] { 11 })
                {
                    Identifier = "AttachServerId",
                    Description = "Int",
                    Children = new GlowElementCollection(GlowTags.Parameter.Children)
                };
                attachServerId.Children.Insert(new GlowParameter(11)
                {
                    Identifier = attachServerId.Identifier,
                    Description = model.AttachServerId.ToString()
                });
                container.Insert(attachServerId);

                // The node is labelled "CheckBox" but carries an integer id; ConvertToModel reads
                // it back with Int32.Parse and ignores this label.
                var attachRemoteId = new GlowQualifiedNode(new int[] { 12 })
                {
                    Identifier = "AttachRemoteId",
                    Description = "CheckBox",
                    Children = new GlowElementCollection(GlowTags.Parameter.Children)
                };     
                attachRemoteId.Children.Insert(new GlowParameter(12)
                {
                    Identifier = attachRemoteId.Identifier,
                    Description = model.AttachRemoteId.ToString()
                });
                container.Insert(attachRemoteId);

                var transitions = new GlowQualifiedNode(new int[] { 13 })
                {
                    Identifier = "Transitions",
                    Description = "String",
                    Children = new GlowElementCollection(GlowTags.Parameter.Children)
                };
                transitions.Children.Insert(new GlowParameter(13)
                {
                    Identifier = transitions.Identifier,
                    Description = model.Transitions
                });
                container.Insert(transitions);

                var tranDurSecond = new GlowQualifiedNode(new int[] { 14 })
                {
                    Identifier = "TranDurSecond",
                    Description = "Int",
                    Children = new GlowElementCollection(GlowTags.Parameter.Children)
                };
                tranDurSecond.Children.Insert(new GlowParameter(14)
                {
                    Identifier = tranDurSecond.Identifier,
                    Description = model.TranDurSecond.ToString()
                });
                container.Insert(tranDurSecond);

                var tranDurFrame = new GlowQualifiedNode(new int[] { 15 })
                {
                    Identifier = "TranDurFrame",
                    Description = "Int",
                    Children = new GlowElementCollection(GlowTags.Parameter.Children)
                };
                tranDurFrame.Children.Insert(new GlowParameter(15)
                {
                    Identifier = tranDurFrame.Identifier,
                    Description = model.TranDurFrame.ToString()
                });
                container.Insert(tranDurFrame);

                var attachServerIp = new GlowQualifiedNode(new int[]{ 16 })
                {
                    Identifier = "AttachServerIp",
                    Description = "String",
                    Children = new GlowElementCollection(GlowTags.Parameter.Children)
                };
                attachServerIp.Children.Insert(new GlowParameter(16)
                {
                    Identifier = attachServerIp.Identifier,
                    Description = model.AttachServerIp
                });
                container.Insert(attachServerIp);

                var attachServerName = new GlowQualifiedNode(new int[] { 17 })
                {
                    Identifier = "AttachServerName",
                    Description = "String",
                    Children = new GlowElementCollection(GlowTags.Parameter.Children)
                };
                attachServerName.Children.Insert(new GlowParameter(17)
                {
                    Identifier = attachServerName.Identifier,
                    Description = model.AttachServerName
                });
                container.Insert(attachServerName);
                #endregion
            }
            catch (Exception ex)
            {
                // On any failure the partly built tree is dropped and null is returned, so callers
                // must check for null before sending it.
                LogWritter.WriteLog("Cann't convert the Model to the GlowContainer, the exception message:" + ex.Message, TraceEventType.Error);
                return null;
            }
            return container;
        }

        /// <summary>
        /// Converts the List of elements to the underlying model
        /// </summary>
        /// <param name="elementList"></param>
        /// <returns></returns>
        public static MainModel ConvertToModel(List<EmberPlus.Core.Element> elementList)
        {
            var mainModel = new MainModel();
            try
            {
                // Each setting is read by position, not by Identifier: element i holds the node
                // numbered i + 1 by ConvertToEmberData, and its first child carries the value as
                // text in Description.
                mainModel.OnLine = bool.Parse(elementList[0].Children.ToList()[0].Description);
                // Inserting, removing or reordering a node in ConvertToEmberData shifts every
                // later index here, and the two methods must change together.
                mainModel.AddKeywordsOnClip = bool.Parse(elementList[1].Children.ToList()[0].Description);
                mainModel.AddKeywordsOnMark = bool.Parse(elementList[2].Children.ToList()[0].Description);
                mainModel.AutoLoadOnPGM = bool.Parse(elementList[3].Children.ToList()[0].Description);
                // Int32.Parse uses the current culture, matching the ToString calls that wrote
                // these values.
                mainModel.ClipDestinationPage = Int32.Parse(elementList[4].Children.ToList()[0].Description);
                mainModel.ClipDestinationBank = Int32.Parse(elementList[5].Children.ToList()[0].Description);
                mainModel.PlaylistDestinationPage = Int32.Parse(elementList[6].Children.ToList()[0].Description);
                mainModel.PlaylistDestinationBank = Int32.Parse(elementList[7].Children.ToList()[0].Description);
                mainModel.AutoClipIsCustom = bool.Parse(elementList[8].Children.ToList()[0].Description);
                // Free-text values are taken as they stand; a null Description stays null instead
                // of failing like the parsed fields.
                mainModel.AutoClipContent = elementList[9].Children.ToList()[0].Description;
                mainModel.AttachServerId = Int32.Parse(elementList[10].Children.ToList()[0].Description);
                mainModel.AttachRemoteId = Int32.Parse(elementList[11].Children.ToList()[0].Description);
                mainModel.Transitions = elementList[12].Children.ToList()[0].Description;
                mainModel.TranDurSecond = Int32.Parse(elementList[13].Children.ToList()[0].Description);
                mainModel.TranDurFrame = Int32.Parse(elementList[14].Children.ToList()[0].Description);
                mainModel.AttachServerIp = elementList[15].Children.ToList()[0].Description;
                // With fewer than 17 elements, or an element without children, the indexing throws
                // and the whole model is discarded instead of keeping the settings already read.
                mainModel.AttachServerName = elementList[16].Children.ToList()[0].Description;
            }
            catch (Exception ex)
            {
                // Any bad entry, such as a flag that is not "True" or "False" or a number that
                // does not parse, makes the result null, so callers must check for null.
                LogWritter.WriteLog("Cann't convert the List<Element> to the Model, the exception message:" + ex.Message, TraceEventType.Error);
                return null;
            }
            return mainModel;
        }

        /// <summary>
        /// Convert the container to the underlying model
        /// </summary>
        /// <param name="glow"></param>
        /// <returns></returns>
        public static MainModel ConvertToModel(GlowContainer glow)
        {
            var root = EmberPlus.Core.Element.CreateRoot();
            var model = new MainModel();
            try
            {
                // Only a tree the visitor accepts is read; when Accept returns false the freshly
                // constructed model with its default settings is returned, not null.
                if (glow.Accept<object, bool>(root, null))
                {
                    // The visitor fills root.Children in tree order, so the child list must keep
                    // the order of numbers 1 to 17 that ConvertToModel(List) reads by position.
                    model = ConvertToModel(new List<EmberPlus.Core.Element>(root.Children));
                }
            }
            catch (Exception ex)
            {
                LogWritter.WriteLog("Cann't convert the GlowContainer to the Model, the exception message:" + ex.Message, TraceEventType.Error);
                return null;
            }
            return model;
        }
        #endregion
    }
}

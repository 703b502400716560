/*
 * Adds a second instance of the settings model, ModifyData, to hold the user's pending edits while
 * the inherited values keep what was last loaded. The view model compares the two field by field
 * to tell which settings changed.
 */
using TruckManagerPlugin.Common.Model;
using PRIRORIO.Plugins.Truck.Core;
namespace PRIRORIO.Plugins.Truck
{
    public class MainModelForUi : MainModel
    {
        /// <summary>
        /// Null until the first edit. CheckModifyDataInstance then creates it, and SetUiData and
        /// GetXTServerList read it ahead of the base values whenever it exists.
        /// </summary>
        private MainModelForUi _modifyData;
        public MainModelForUi ModifyData
        {
            get { return _modifyData; }
            set
            {
                _modifyData = value;
            }
        }
        public bool IsRefresh { get; set; }

        /// <summary>
        /// Copies every setting, so the ones the panel does not edit go back to the device as they
        /// were loaded; ModifyData and IsRefresh stay untouched.
        /// </summary>
        public void CopyValueFromMainModel(MainModel model)
        {
            OnLine = model.OnLine;            
            ClipDestinationPage = model.ClipDestinationPage;
            ClipDestinationBank = model.ClipDestinationBank;
            PlaylistDestinationPage = model.PlaylistDestinationPage;
            AttachServerId = model.AttachServerId;
            AttachRemoteId = model.AttachRemoteId;
            AttachServerIp = model.AttachServerIp;
            AttachServerName = model.AttachServerName;
            AddKeywordsOnClip = model.AddKeywordsOnClip;
            AddKeywordsOnMark = model.AddKeywordsOnMark;
            AutoLoadOnPGM = model.AutoLoadOnPGM;
            PlaylistDestinationBank = model.PlaylistDestinationBank;
            AutoClipIsCustom = model.AutoClipIsCustom;
            AutoClipContent = model.AutoClipContent;
            Transitions = model.Transitions;
            TranDurSecond = model.TranDurSecond;
            TranDurFrame = model.TranDurFrame;
        }
    }   
}

/*
 * View model for the message window. It holds the observable message list and an OK command that
 * calls whatever Close action the window assigned.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Truck.Controls.Configuration.Interfaces;
using Truck.Controls.Configuration.Messages.Business;

namespace Truck.Controls.Configuration.Messages
{
    public sealed class MessagesViewModel : ViewModelBase, IMessagesViewModel
    {
        private ObservableCollection<IMessage> _messages;
        public Action Close { get; set; }
        
        public ICommand OkCommand { get; set; }
        public MessagesViewModel()
        {
            InitCommand();
        }


        /// <summary>
        /// Created on first read, so callers never see a null list.
        /// </summary>
        public ObservableCollection<IMessage> Messages => _messages ?? (_messages = new ObservableCollection<IMessage>());
        
        private void InitCommand()
        {
            OkCommand = new RelayCommand(() =>
            {
                // Does nothing until a Close action has been assigned.
                Close?.Invoke();
            });
        }
    }
}

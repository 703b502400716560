/*
 * Base for wizard pages that share one WizardData. Each page loads it in InitData and writes it
 * back in GetData. A page reports pass or fail through ErrorNotifyEvent, as a CustomEventArgs
 * carrying the result and the page index.
 */
using System;
using GalaSoft.MvvmLight;
using Truck.Model.Configuration.Wizard;

namespace Truck.Main.Wizard
{
    public class CustomEventArgs : EventArgs
    {
        public bool IsNotError;

        public int PageIndex;

        public CustomEventArgs(bool isNotError, int pageIndex)
        {
            IsNotError = isNotError;
            PageIndex = pageIndex;
        }
    }

    public abstract class WizardViewModelBase : ViewModelBase, IDisposable

    {
        public WizardNum WizardNum { get; set; }
        public WizardData WizardData { get; set; }
        public Action<bool> BusyAction { get; set; }
        public EventHandler<CustomEventArgs> ErrorNotifyEvent { get; set; }
        public abstract void InitData();
        public abstract void GetData();
        public abstract void Dispose();

        protected virtual void OnErrorNotifyEvent(bool e, int pageIndex)
        {
            // Copies the handler first, so a subscriber removed between the null check and the
            // call cannot cause a null call.
            var handler = ErrorNotifyEvent;
            if (handler != null)
            {
                handler(this, new CustomEventArgs(e, pageIndex));
            }
        }
    }
}

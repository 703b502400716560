/*
 * Carries the outcome of one license check to an event handler: whether the license passed, how
 * many whole days remain before expiry, and a text message that the constructor leaves null.
 */
namespace Lib.License
{
    using System;

    public class LicenseValidateResultEventArgs : EventArgs
    {
        private bool _isValid;
        private int _daysRemaining;
        private string _message;

        public bool IsValid
        {
            get => _isValid;
            set => _isValid = value;
        }

        public int DaysRemaining
        {
            get => _daysRemaining;
            set => _daysRemaining = value;
        }

        public string Message
        {
            get => _message;
            set => _message = value;
        }

        public LicenseValidateResultEventArgs(bool isValid, int daysRemaining)
        {
            this.IsValid = isValid;
            this.DaysRemaining = daysRemaining;
        }
    }
}

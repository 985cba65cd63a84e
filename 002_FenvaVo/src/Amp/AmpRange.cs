/*
 * Describes one amp range: its identifier, name, patch storage slot count and generation, plus a
 * patch-save validator, message parser and load predicate. IsTVPAvailable is the only property
 * that raises PropertyChanged; the others change silently.
 */
using System;
using System.ComponentModel;

namespace FenvaVo.Amp
{
    public class AmpRange : INotifyPropertyChanged
    {
        public System.Int16 RangeID { get; set; }

        public string Range { get; set; }

        public int StandardPatchStorageSlots { get; set; }

        public IPatchSaveValidator PatchSaveValidator { get; set; }

        public IAmpMessageParser AmpMessageParser { get; set; }

        public string Generation { get; set; }

        public Predicate<Patch> CanLoad { get; set; }

        private bool _isTVPAvailable;

        public bool IsTVPAvailable
        {
            get { return _isTVPAvailable; }
            set
            {
                _isTVPAvailable = value;
                // Notification fires on every assignment, even when the value is unchanged.
                OnPropertyChanged("IsTVPAvailable");
            }
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so this check skips raising it.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}

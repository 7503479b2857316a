/*
 * Wraps a Downloader.Subtitle for data binding, passing its Use flag straight through and showing
 * its LanguageName as Language.
 */
using System.ComponentModel;

namespace Rennonex
{
    public class SubtitleViewModel : INotifyPropertyChanged
    {
        private readonly Downloader.Subtitle _subtitle;

        public SubtitleViewModel(Downloader.Subtitle subtitle)
        {
            _subtitle = subtitle;
        }

        public bool Use
        {
            get
            {
                return _subtitle.Use;
            }
            set
            {
                // The flag is stored on the wrapped subtitle, not here, and listeners hear only
                // real changes.
                if (_subtitle.Use != value)
                {
                    _subtitle.Use = value;
                    var changed=PropertyChanged;
                    if (changed != null)
                        changed(this,new PropertyChangedEventArgs("Use"));
                }
            }
        }

        public string Language
        {
            get
            {
                // Read-only, so no change notification is needed.
                return _subtitle.LanguageName;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}

/*
 * Exposes one playlist entry to data binding: fixed details plus a checkable flag whose changes
 * are announced through PropertyChanged.
 */
using System.ComponentModel;

namespace Rennonex
{
    public partial class PlaylistContentItemViewModel:INotifyPropertyChanged
    {
        private bool _isChecked;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Equal values are ignored, so setting true while already true sends no
                // notification.
                if (_isChecked != value)
                {
                    _isChecked = value;
                    // CallerMemberName supplies "IsChecked" here, so no name string is written.
                    RaisePropertyChanged();
                }
            }
        }
        public string Name { get; }
        public int Duration { get; }
        public string ThumbnailUrl { get; }
        public Downloader.VideoInfo VideoInfo { get; }
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Copying the handler first keeps a concurrent unsubscribe from leaving a null
            // delegate between check and call.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

// Stand-in for InTheHand.Forms (not served here): a media player view with no player. It keeps
// its source and a playback state, and ToString describes them.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace InTheHand.Forms
{
    public enum MediaElementState
    {
        Closed,
        Stopped,
        Playing
    }

    public class MediaElement : View
    {
        Uri source;
        MediaElementState currentState;

        /// <summary>
        /// Raised when Play is called with no source.
        /// </summary>
        public event EventHandler MediaFailed;

        public bool AutoPlay { get; set; }

        public bool ShowsPlaybackControls { get; set; }

        public IDictionary<string, string> HttpHeaders { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Setting a source stops playback, or starts it when AutoPlay is on.
        /// </summary>
        public Uri Source
        {
            get => source;
            set
            {
                source = value;
                OnPropertyChanged();
                CurrentState = value == null ? MediaElementState.Closed
                    : AutoPlay ? MediaElementState.Playing : MediaElementState.Stopped;
            }
        }

        public MediaElementState CurrentState
        {
            get => currentState;
            private set
            {
                currentState = value;
                OnPropertyChanged();
            }
        }

        public void Play()
        {
            if (source == null)
            {
                MediaFailed?.Invoke(this, EventArgs.Empty);
                return;
            }
            CurrentState = MediaElementState.Playing;
        }

        /// <summary>
        /// E.g. "Media https://example.com/video.mp4 (Playing)".
        /// </summary>
        public override string ToString()
        {
            return "Media " + (source?.ToString() ?? "none") + " (" + CurrentState + ")";
        }
    }
}

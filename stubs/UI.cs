// Stand-in for Unity's UI, Video and TextMeshPro components: they hold what the scripts set, and the
// video player only keeps time.
using UnityEngine;

namespace UnityEngine.UI
{
    public class RawImage : MonoBehaviour { }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        /// <summary>The clip's length in seconds, set by the host.</summary>
        public double length;
        double playedAt = double.PositiveInfinity;

        public event EventHandler loopPointReached;

        public void Play() => playedAt = Engine.time;

        void Update()
        {
            if (Engine.time - playedAt < length)
                return;
            playedAt = double.PositiveInfinity;
            loopPointReached?.Invoke(this);
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text = "";
    }
}

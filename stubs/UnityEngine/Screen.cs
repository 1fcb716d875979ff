// Stand-in for the Unity engine (UnityEngine): screen metrics. Not the real engine.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width
        {
            get { return 1920; }
        }

        public static int height
        {
            get { return 1080; }
        }

        /// <summary>-1 = never sleep, -2 = system setting.</summary>
        public static int sleepTimeout { get; set; } = -2;
    }
}

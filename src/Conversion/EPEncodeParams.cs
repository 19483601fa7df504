/*
 * Carries the screen size, media type and platform that media is converted for. Instances are made
 * only through the two factory methods and are read-only after construction.
 */
using System.Drawing;
using ZALRELIN.Device;

namespace ZALRELIN.Conversion
{
    /// <summary>
    /// What media must be converted to before it goes onto a device.
    /// </summary>
    public interface IEncodeParams
    {
        Size ScreenSize { get; }

        MediaType MediaType { get; }

        MobilePlatformID Platform { get; }
    }

    public class EPEncodeParams : IEncodeParams
    {
        private EPEncodeParams(Size screenSize, MediaType mediaType, MobilePlatformID platform)
        {
            this.ScreenSize = screenSize;
            this.MediaType = mediaType;
            this.Platform = platform;
        }

        public static IEncodeParams Build(Size screenSize, MediaType mediaType, MobilePlatformID platform)
        {
            return new EPEncodeParams(screenSize, mediaType, platform);
        }

        public static IEncodeParams BuildAudioEncodeParams(MobilePlatformID platform)
        {
            // Audio has no screen, so its size is Size.Empty, whose width and height are both
            // zero.
            return new EPEncodeParams(Size.Empty, MediaType.Audio, platform);
        }

        public Size ScreenSize { get; private set; }

        public MediaType MediaType { get; private set; }

        public MobilePlatformID Platform { get; private set; }
    }
}

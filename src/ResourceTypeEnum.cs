    /// <summary>
    /// Each category owns one high bit; formats add a low number, so PictureJPEG is 0x12.
    /// </summary>
    public enum ResourceTypeEnum
    {
    Picture = 0x10, PicturePNG = 0x11, PictureJPEG,
    Sound = 0x20, SoundMP3 = 0x21,  SoundWAV = 0x22,
    Movie = 0x40, MovieMP4 = 0x41,
    Model = 0x80, ModelNVM = 0x81
    };

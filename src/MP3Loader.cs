using UnityEngine;
using NAudio.Wave;
using System.IO;
using System;

/// <summary>
/// Utility for loading .wav and .mp3 data into a Unity AudioClip.
/// Only the left channel is put into the clip.
/// </summary>

public class MP3Loader
{
    /// <summary>
    /// Load a WAV from the file system and return a new AudioClip.
    /// </summary>
    public static AudioClip FromWavFile(string filename)
    {
        return FromWavData(File.ReadAllBytes(filename));
    }
    /// <summary>
    /// Converts a byte array containing .wav format data into an AudioClip.
    /// </summary>
    public static AudioClip FromWavData(byte[] data)
    {
        var wav = new MP3Loader(data);
        // Creates a mono clip, because only the left channel is copied in even when the source is
        // stereo.
        var clip = AudioClip.Create("wavclip", wav.SampleCount, 1, wav.Frequency, false);
        clip.SetData(wav.LeftChannel, 0);
        return clip;
    }

    /// <summary>
    /// The left audio channel.
    /// </summary>
    float[] LeftChannel { get; set; }
    /// <summary>
    /// Right audio channel, or null if mono.
    /// </summary>
    float[] RightChannel { get; set; }
    /// <summary>
    /// The number of channels.
    /// </summary>
    int ChannelCount { get; set; }

    /// <summary>
    /// The number of samples.
    /// </summary>
    int SampleCount { get; set; }

    /// <summary>
    /// The sample frequency.
    /// </summary>
    int Frequency { get; set; }
    /// <summary>
    /// Parse the WAV data.
    /// </summary>
    /// <param name="wav">The bytes of a .wav file</param>
    private MP3Loader(byte[] wav)
    {


        // The following are various bytes ripped out of the WAV's header,
        // with various assumptions being made about the WAV itself.

        // Offset 0x16, 2 bytes : Number of channels (1 = mono, 2 = stereo)
        ChannelCount = wav[22];

        // Offset 0x18, 4 bytes : Frequency
        Frequency = BytesToInt(wav, 24);

        // Find where the data chunk starts
        int pos = 12;

        // Keep iterating until we find the data chunk (i.e. 64 61 74 61 ...... (i.e. 100 97 116 97 in decimal))
        while (!(wav[pos] == 100 && wav[pos + 1] == 97 && wav[pos + 2] == 116 && wav[pos + 3] == 97))
        {
            pos += 4;
            int chunkSize = wav[pos] + wav[pos + 1] * 256 + wav[pos + 2] * 65536 + wav[pos + 3] * 16777216;
            pos += 4 + chunkSize;
        }
        // Steps over the "data" tag and its 4-byte size, so pos ends up at the first sample.
        pos += 8;

        // 16-bit samples; stereo holds two samples per frame
        SampleCount = (wav.Length - pos) / 2;
        if (ChannelCount == 2)
        {
            SampleCount /= 2;
        }



        // Allocate memory (supporting left channel only)
        LeftChannel = new float[SampleCount];

        // Allocate memory (supporting left and right channels)
        if (ChannelCount == 2)
            RightChannel = new float[SampleCount];
        else
            RightChannel = null;

        // Write to float array/s:
        int i = 0;
        // Leaves room to read a full frame: 2 bytes for mono, 4 for stereo, so the read at pos + 3
        // stays within the array.
        int wavSize = wav.Length - ((RightChannel == null) ? 1 : 3);
        while (i < SampleCount && pos < wavSize)
        {
            LeftChannel[i] = BytesToFloat(wav[pos], wav[pos + 1]);
            pos += 2;
            if (ChannelCount == 2)
            {
                RightChannel[i] = BytesToFloat(wav[pos], wav[pos + 1]);
                pos += 2;
            }
            i++;
        }
    }

    // Helper conversion methods
    static float BytesToFloat(byte firstByte, byte secondByte)
    {
        // convert two bytes to one short (little endian)
        // convert to range from -1 to (just below) 1
        return ((short)((secondByte << 8) | firstByte)) / 32768.0f;
    }

    /// <summary>
    /// Reads a little-endian 32-bit integer starting at offset.
    /// </summary>
    static int BytesToInt(byte[] bytes, int offset = 0)
    {
        int value = 0;
        for (int i = 0; i < 4; i++)
        {
            value |= bytes[offset + i] << (i * 8);
        }
        return value;
    }

    /// <summary>
    /// Writes a string representation of an instance to the console for debugging.
    /// </summary>
    public override string ToString()
    {
        return string.Format("[WAV: LeftChannel={0}, RightChannel={1}, ChannelCount={2}, SampleCount={3}, Frequency={4}]", LeftChannel, RightChannel, ChannelCount, SampleCount, Frequency);
    }
    public static AudioClip FromMp3File(string filename)
    {
        return FromMp3Data(File.ReadAllBytes(filename));

    }
    public static AudioClip FromMp3Data(byte[] data)
    {
        // Load the data into a stream
        using var waveStream = new Mp3FileReader(new MemoryStream(data));
        // Convert the data in the stream to WAV format
        using var waveStreamPCM = WaveFormatConversionStream.CreatePcmStream(waveStream);
        // Rewrites the PCM data as an in-memory WAV so that the same header parser can be used for
        // both MP3 and WAV input.
        var chunk = AudioMemStream(waveStreamPCM).ToArray();
        var wav = new MP3Loader(chunk);
        var clip = AudioClip.Create("testSound", wav.SampleCount, 1, wav.Frequency, false);
        clip.SetData(wav.LeftChannel, 0);

        return clip;
    }
    public static AudioClip FromMp3Stream(Stream s)
    {
        // Load the data into a stream
        using var waveStream = new Mp3FileReader(s);
        // Convert the data in the stream to WAV format
        using var waveStreamPCM = WaveFormatConversionStream.CreatePcmStream(waveStream);
        var chunk = AudioMemStream(waveStreamPCM).ToArray();
        var wav = new MP3Loader(chunk);
        var clip = AudioClip.Create("testSound", wav.SampleCount, 1, wav.Frequency, false);
        clip.SetData(wav.LeftChannel, 0);

        return clip;
    }
    static MemoryStream AudioMemStream(WaveStream waveStream)
    {
        MemoryStream outputStream = new MemoryStream();
        using (WaveFileWriter waveFileWriter = new WaveFileWriter(outputStream, waveStream.WaveFormat))
        {
            // Reads the whole stream in a single call, so the length must fit in an int, and a
            // short read would leave zeros in the buffer.
            byte[] bytes = new byte[waveStream.Length];
            waveStream.Position = 0;
            waveStream.Read(bytes, 0, Convert.ToInt32(waveStream.Length));
            waveFileWriter.Write(bytes, 0, bytes.Length);
            waveFileWriter.Flush();

        }
        return outputStream;
    }


    /// <summary>
    /// An empty AudioClip.
    /// </summary>
    public static AudioClip Empty { get { return _empty; } }

    /// <summary>
    /// One second of silence at 44.1 kHz, created once when the class is first used.
    /// </summary>
    static AudioClip _empty = AudioClip.Create("EmptySound", 44100, 1, 44100, true);
}

/*
 * Builds a fixed two-second sine tone and plays it, keeping made clips in a dictionary keyed by an
 * int.
 */
using System.Collections.Generic;
using UnityEngine;

public class NoteMaker
{
    private Dictionary<int, AudioClip> NoteLibrary;
    public NoteMaker()
    {
        NoteLibrary = new Dictionary<int, AudioClip>();
    }
    /// <summary>
    /// Packs the three values into one int by overlaying fields. Pitch is stored in halves and
    /// Value in 1/8192 steps. On a little-endian machine, Octave 4, Pitch 1.5 and Value 0.5 give
    /// bytes 4 and 3 plus ushort 4096, so Result = 4 + 3*256 + 4096*65536 = 268436228.
    /// </summary>
    private int NoteIndex(int Octave, float Pitch, float Value)
    {
        NoteIndexConverter converter = new NoteIndexConverter();
        converter.Octave = (byte)Octave;
        converter.Pitch = (byte)(Pitch * 2);
        converter.Value = (ushort)(Value * 8192);
        return converter.Result;
    }
    public AudioClip MakeNote(int Octave, float Pitch, float Value)
    {

        return null;
    }
    public AudioClip MakeNote()
    {
        int sampleRate = 44000;
        AudioClip audioClip = AudioClip.Create("NoteC", sampleRate * 2, 1, sampleRate, false);
        float[] samples = new float[sampleRate * 2];
        float f = 261.63f; // 振荡频率
        // At 44000 samples a second this is about 168.2 samples per period.
        var samplesPerPeriod = sampleRate / f;
        for (var i = 0; i < samples.Length; i++)
        {
            float t = (float)i; // 振荡的时间段
            // One whole sine wave per period, within the -1 to 1 sample range.
            samples[i] = Mathf.Sin(t % samplesPerPeriod / samplesPerPeriod * 2 * 3.1416f);
        }
        audioClip.SetData(samples, 0);
        return audioClip;
    }
    public void PlayNote()
    {
        // The fixed note is made once and kept in the library.
        if (!NoteLibrary.ContainsKey(0)) NoteLibrary.Add(0, MakeNote());
        UnityEngine.AudioSource.PlayClipAtPoint(NoteLibrary[0],new Vector3(0,0,0));
    }
    /// <summary>
    /// Result shares its four bytes with the other three fields, which is what NoteIndex relies on.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    struct NoteIndexConverter
    {

        [System.Runtime.InteropServices.FieldOffset(0)]
        public byte Octave;//八度
        [System.Runtime.InteropServices.FieldOffset(1)]
        public byte Pitch;//半音
        [System.Runtime.InteropServices.FieldOffset(2)]
        public ushort Value;//音高
        [System.Runtime.InteropServices.FieldOffset(0)]
        public int Result;
    }


}

/*
 * Locates resources on disk and loads them as textures, audio clips or movie paths. Each loader
 * tries up to four folders in a fixed order: the per-file folder (FileName plus a fixed suffix)
 * under FilePath, the same under InterpreterPath, then a fixed common folder under FilePath and
 * then under InterpreterPath. A null base path skips its candidates, and the first candidate that
 * loads wins. Deploy separately reads the header of a packed resource file.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class ResFile
{
    /// <summary>
    /// These static paths must be set before any loader runs; a null FilePath or InterpreterPath
    /// only skips those folders.
    /// </summary>
    public static string InterpreterPath;
    public static string FilePath;
    public static string FileName;

    /// <summary>
    /// Reads an Int32 count, that many entries of a string, 16 bytes and an Int64, then one
    /// character per entry; true means these reads finished without an exception.
    /// </summary>
    public static bool Deploy(string filename, string target)
    {
        try
        {
            // The directory is created before the source is opened, so it exists even when reading
            // then fails.
            if (!Directory.Exists(target)) { Directory.CreateDirectory(target); }
            List<(string, byte[], long)> files = new List<(string, byte[], long)>();
            using FileStream fileStream = File.OpenRead(filename);
            using BinaryReader binaryReader = new BinaryReader(fileStream);

            int FileCount = binaryReader.ReadInt32();
            for (int i = 0; i < FileCount; i++)
            {
                string Name = binaryReader.ReadString();
                byte[] MD5 = binaryReader.ReadBytes(16);
                long len = binaryReader.ReadInt64();
            }
            for (int i = 0; i < FileCount; i++)
            {
                binaryReader.Read();
            }
            binaryReader.Close();
            fileStream.Close();
            return true;

        }
        catch
        {
            // Any failure, including a missing or truncated file, yields false; the using
            // declarations close the streams in that case too.
            return false;
        }
    }

    public static Texture2D LoadPicture(string resfile)
    {
        byte[] bytes = null;
        // Paths are joined with backslashes, Windows-style.
        if (FilePath != null && File.Exists(FilePath + "\\" + FileName + "_资源\\" + resfile))
        {
            try
            {
                // A read error leaves bytes null, so the next candidate is tried.
                bytes = File.ReadAllBytes(FilePath + "\\" + FileName + "_资源\\" + resfile);
            }
            catch { }
        }
        // Each later candidate is checked only while bytes is still null, so an earlier hit wins.
        if (bytes == null && InterpreterPath != null && File.Exists(InterpreterPath + "\\" + FileName + "_资源\\" + resfile))
        {
            try
            {
                bytes = File.ReadAllBytes(InterpreterPath + "\\" + FileName + "_资源\\" + resfile);
            }
            catch { }
        }
        if (bytes == null && FilePath != null && File.Exists(FilePath + "\\共享资源\\" + resfile))
        {
            try
            {
                bytes = File.ReadAllBytes(FilePath + "\\共享资源\\" + resfile);
            }
            catch { }
        }
        if (bytes == null && InterpreterPath != null && File.Exists(InterpreterPath + "\\共享资源\\" + resfile))
        {
            try
            {
                bytes = File.ReadAllBytes(InterpreterPath + "\\共享资源\\" + resfile);
            }
            catch { }
        }
        if (bytes != null)
        {
            // LoadImage replaces the 1x1 size with the decoded image's size.
            Texture2D tex = new Texture2D(1, 1, UnityEngine.TextureFormat.ARGB32, false);
            try
            {
                if (tex.LoadImage(bytes)) return tex;
            }
            catch { }
            // A file that does not decode as an image gives null, as a missing one does.
            Object.Destroy(tex);
            return null;
        }
        else
        {
            return null;
        }
    }

    public static AudioClip LoadSound(string resfile)
    {
        if(FilePath != null && File.Exists(FilePath + "\\" + FileName + "_资源\\" + resfile))
        {
            try
            {
                // The extension test is case-sensitive and includes the dot, so only exact .wav
                // and .mp3 load; any other extension, or a loader exception, moves on to the next
                // folder.
                if (Path.GetExtension(resfile) == ".wav")
                {
                    return MP3Loader.FromWavFile(FilePath + "\\" + FileName + "_资源\\" + resfile);
                }
                else if (Path.GetExtension(resfile) == ".mp3")
                {
                    return MP3Loader.FromMp3File(FilePath + "\\" + FileName + "_资源\\" + resfile);
                }
            }
            catch { }
        }
        if(InterpreterPath != null && File.Exists(InterpreterPath + "\\" + FileName + "_资源\\" + resfile))
        {
            try
            {
                if (Path.GetExtension(resfile) == ".wav")
                {
                    return MP3Loader.FromWavFile(InterpreterPath + "\\" + FileName + "_资源\\" + resfile);
                }
                else if (Path.GetExtension(resfile) == ".mp3")
                {
                    return MP3Loader.FromMp3File(InterpreterPath + "\\" + FileName + "_资源\\" + resfile);
                }
            }
            catch { }
        }
        if (FilePath != null && File.Exists(FilePath + "\\共享资源\\" + resfile))
        {
            try
            {
                if (Path.GetExtension(resfile) == ".wav")
                {
                    return MP3Loader.FromWavFile(FilePath + "\\共享资源\\" + resfile);
                }
                else if (Path.GetExtension(resfile) == ".mp3")
                {
                    return MP3Loader.FromMp3File(FilePath + "\\共享资源\\" + resfile);
                }
            }
            catch { }
        }
        if (InterpreterPath != null && File.Exists(InterpreterPath + "\\共享资源\\" + resfile))
        {
            try
            {
                if (Path.GetExtension(resfile) == ".wav")
                {
                    return MP3Loader.FromWavFile(InterpreterPath + "\\共享资源\\" + resfile);
                }
                else if (Path.GetExtension(resfile) == ".mp3")
                {
                    return MP3Loader.FromMp3File(InterpreterPath + "\\共享资源\\" + resfile);
                }
            }
            catch { }
        }
        // Null when no folder yields a supported file that loads.
        return null;
    }

    /// <summary>
    /// Returns the first existing path without opening the file.
    /// </summary>
    public static string LoadMovie(string resfile)
    {
        if (FilePath != null && File.Exists(FilePath + "\\" + FileName + "_资源\\" + resfile))
        {
            return FilePath + "\\" + FileName + "_资源\\" + resfile;
        }
        else if (InterpreterPath != null && File.Exists(InterpreterPath + "\\" + ResFile.FileName + "_资源\\" + resfile))
        {
            return InterpreterPath + "\\" + ResFile.FileName + "_资源\\" + resfile;
        }
        else if (FilePath != null && File.Exists(FilePath + "\\共享资源\\" + resfile))
        {
            return FilePath + "\\共享资源\\" + resfile;
        }
        else if (InterpreterPath != null && File.Exists(InterpreterPath + "\\共享资源\\" + resfile))
        {
            return InterpreterPath + "\\共享资源\\" + resfile;
        }
        // An empty string, not null, means no candidate exists.
        return "";
    }
}

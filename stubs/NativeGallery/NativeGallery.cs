// Stand-in for the NativeGallery plugin and the game's NativeGalleryExtension (Instagram sharing):
// the device gallery is the folder DATA_DIR/gallery/<album>/; an image is written there as a real
// PNG and reported as "[gallery] saved <path>" (or "[share] instagram <path>"), then the callback
// hears success (a null error). Permission is always granted.
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    public enum Permission { Denied = 0, Granted = 1 }

    /// <summary>error is null when the image was saved.</summary>
    public delegate void MediaSaveCallback(string error);

    public static Permission CheckPermission() => Permission.Granted;

    public static Permission SaveImageToGallery(Texture2D image, string album, string filename, MediaSaveCallback callback = null)
    {
        Engine.Report("gallery", "saved " + Save(image, album, filename));
        callback?.Invoke(null);
        return Permission.Granted;
    }

    public static void OpenSettings() => Engine.Report("gallery", "open settings");

    internal static string Save(Texture2D image, string album, string filename)
    {
        var folder = Path.Combine(Engine.DataDir, "gallery", album);
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, filename);
        File.WriteAllBytes(path, image.EncodeToPNG());
        return path;
    }
}

public static class NativeGalleryExtension
{
    /// <summary>Saves the image to the gallery and hands it to Instagram.</summary>
    public static void ShareOnInstagram(Texture2D image, string album, string filename, NativeGallery.MediaSaveCallback callback)
    {
        Engine.Report("share", "instagram " + NativeGallery.Save(image, album, filename));
        callback?.Invoke(null);
    }
}

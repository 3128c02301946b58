using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace I4Framework
{
    public static partial class Func
    {
        /// <summary>A string, brush or style from the app's resources and their merged dictionaries. Where WPF itself
        /// is absent (Mono), no resource can be found and the default answers.</summary>
        public static object GetResource(string key, object defaultValue = null)
        {
            if (key == null)
                return defaultValue;
            object value = null;
            try
            {
                value = FindAppResource(key);
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is TypeLoadException)
            {
            }
            return value ?? defaultValue;
        }

        private static object FindAppResource(string key)
        {
            Application app = Application.Current;
            if (app == null)
                return null;
            return app.Dispatcher.CheckAccess() ? app.TryFindResource(key) : app.Dispatcher.Invoke(new Func<object>(() => app.TryFindResource(key)), null);
        }

        /// <summary>The same lookup where the caller gives a typed default (a string for text): the resource when it is of
        /// that type, else the default.</summary>
        public static T GetResource<T>(string key, T defaultValue)
        {
            object value = GetResource(key, (object)null);
            return value is T ? (T)value : defaultValue;
        }

        /// <summary>Loads a loose XAML dictionary file and merges it into the app's resources.</summary>
        public static ResourceDictionary LoadResourceDictionary(string path)
        {
            try
            {
                ResourceDictionary dictionary = new ResourceDictionary { Source = new Uri(Path.GetFullPath(path), UriKind.Absolute) };
                if (Application.Current != null)
                    Application.Current.Resources.MergedDictionaries.Add(dictionary);
                return dictionary;
            }
            catch (Exception ex)
            {
                SystemLogger(Define.LogStatus.ERROR, null, "LoadResourceDictionary " + path + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>An image file read into memory (the file stays unlocked); frozen for use on any thread when asked.
        /// A missing or unreadable file gives null.</summary>
        public static BitmapImage GetImageFromFile(object owner, string path, ImageFormat format, bool freeze = false)
        {
            try
            {
                if (!File.Exists(path))
                    return null;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(File.ReadAllBytes(path));
                image.EndInit();
                if (freeze)
                    image.Freeze();
                return image;
            }
            catch (Exception ex)
            {
                SystemLogger(Define.LogStatus.ERROR, owner, "GetImageFromFile " + path + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>An image by file name, looked up in the culture's Images folder when inDictionaries is set.</summary>
        public static BitmapImage GetBitmapImage(object owner, string fileName, bool inDictionaries, bool freeze)
        {
            string path = inDictionaries ? Prop.AppDictionariesAPath + "Images" + Path.DirectorySeparatorChar + fileName : fileName;
            return GetImageFromFile(owner, path, ImageFormat.Png, freeze);
        }
    }
}

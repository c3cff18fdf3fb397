/*
 * Turns a SOLRIFENDocument into a grid row with a formatted date, a formatted size and a file-type
 * icon. Setting Type fetches the icon for that extension through Win32 once per distinct type and
 * keeps the converted image in a static cache shared by every row, so later rows of the same type
 * reuse it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using SOLRIFENEndpoints;
using SystemTray.Properties;


namespace SystemTray.HelperClasses
{
    public class SOLRIFENGridModel
    {
        public bool IsChecked { get; set; }
        private static Dictionary<string, ImageSource> _allImageSources = new Dictionary<string, ImageSource>();
        public ImageSource ImageSrc { get; set; }
        public string Name { get; set; }
        public DateTime ModifiedDate { get; set; }
        public DateTime LastSyncModifiedDate { get; set; }
        public long Size { get; set; }
        public string Id { get; set; }
        public string Path { get; set; }

        private string _type;

        /// <summary>
        /// Uses the user's date-time format from AuthorizationSingleton, read again on each access.
        /// </summary>
        public string ModifiedDateString => this.ModifiedDate.ToString(AuthorizationSingleton.Instance.UserDateTimeFormat);
        public string SizeString => CalcSize(Size);
        public string Type
        {
            get { return _type; }
            set
            {
            _type = value;
            // A document with no type has no icon.
            if (string.IsNullOrWhiteSpace(_type))
                return;
            //add image source if it doesn't exist yet
            if (_allImageSources.ContainsKey(_type))
            {
                ImageSrc = _allImageSources[_type];
            }
            else
            {
                var icon = Win32.GetIconFromExtension(_type);
                // When no icon is found nothing is cached, so the lookup is tried again for the
                // next row of that type and ImageSrc keeps its old value.
                if (icon != null)
                {
                    ImageSource imageSource = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty,
                        System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    _allImageSources[_type] = imageSource;
                    Win32.DestroyIcon(icon);
                    ImageSrc = imageSource;
                }
            }
        }
    }

        public SOLRIFENGridModel(SOLRIFENDocument doc)
        {
            IsChecked = false;
            Name = doc.Name;
            Type = doc.Type;
            ModifiedDate = doc.ModifiedDate;
            Size = doc.Size;
            Id = doc.Id;
            Path = doc.RemoteDisplayPath;
        }


        static readonly string[] Sizes = {Resources.SizeBytes, Resources.SizeKB, Resources.SizeMB, Resources.SizeGB, Resources.SizeTB};
        /// <summary>
        /// Divides by 1024 while the quotient stays at least 1: 1536 gives one step and '1.50' in
        /// the SizeKB format, while 500 stays whole in SizeBytes. Negative sizes get a leading '-'.
        /// </summary>
        static string CalcSize(long value)
        {
            if (value < 0) { return "-" + CalcSize(-value); }
            int mag = 0;
            decimal floatValue = value;
            while (mag < Sizes.Length && (floatValue / 1024) >= 1)
            {
                floatValue = floatValue / 1024;
                mag++;
            }
            return string.Format(Sizes[mag], mag == 0 ? $"{floatValue}" : $"{floatValue:F2}");
        }
    }
}

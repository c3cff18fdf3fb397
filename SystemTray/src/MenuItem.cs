/*
 * Plain data for one menu entry: its icon, tooltip text and click callback.
 */
using System;
using System.Windows.Media;

namespace SystemTray
{
    public class MenuItem
    {
        #region Public Properties

        public ImageSource ImageSrc { get; set; }
        public Action OnClicked { get; set; }
        public string Tooltip { get; set; }

        #endregion Public Properties
    }
}

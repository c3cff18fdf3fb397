/*
 * Backs a tray menu grid made of an avatar button with a sign-out menu, a firm label that opens a
 * menu of linked accounts, and help, settings and VO buttons. Clicks go out through the public
 * Action properties that the host assigns. All linked-account items share one cached command,
 * which passes the item's userID to LinkedAcctClicked. The constructor builds the button templates
 * and puts grey brushes on their named parts. The mouse-over handlers then animate those brushes
 * between white and the same grey.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using SOLRIFENEndpoints;
using SystemTray.HelperClasses;
using SystemTray.Properties;

namespace SystemTray
{
    /// <summary>
    ///     Interaction logic for GridMenuControl.xaml
    /// </summary>
    public partial class GridMenuControl
    {
        /// <summary>
        /// Created lazily by LinkedAcctClickedCommand, so every linked-account item gets this one
        /// command instance.
        /// </summary>
        private ICommand _linkedAcctClickedCommand;

        /// <summary>
        /// Each callback is invoked with ?., so a click on a button whose callback the host has not
        /// set does nothing.
        /// </summary>
        public Action LogoutClicked { get; set; }
        public Action HelpClicked { get; set; }
        public Action SettingsClicked { get; set; }
        public Action VOClicked { get; set; }

        /// <summary>
        /// Receives the userID that addUserLogin stored as the clicked item's CommandParameter.
        /// </summary>
        public Action<string> LinkedAcctClicked { get; set; }

        /// <summary>
        /// Stays null until UpdateInitials runs, which is why the avatar hover handlers check it
        /// before animating.
        /// </summary>
        private Label initialsAvatar { get; set; }

        /*
         * Loads the Bento Grid Menu upon launch.
         */
        public GridMenuControl()
        {
            // Styling and string loading look up named elements, so they must run after
            // InitializeComponent has created those elements.
            InitializeComponent();
            PerformBentoStyling();
            LoadStrings();
        }

        /// <summary>
        /// Hides the arrow and the account menu and detaches the firm label's handlers, so the
        /// account list can no longer open. Removing a handler that is not attached does nothing,
        /// so repeated calls are harmless.
        /// </summary>
        public void disableMultiUser()
        {
            txtArrow.Visibility = Visibility.Hidden;
            lblFirm.MouseEnter -= lblFirm_MouseEnter;
            lblFirm.MouseLeave -= lblFirm_MouseLeave;
            lblFirm.MouseUp -= lblFirm_MouseUp;
            lblFirm.Cursor = Cursors.Arrow;
            lblFirmContext.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Undoes disableMultiUser. Each call attaches the three handlers once more.
        /// </summary>
        public void enableMultiUser()
        {
            txtArrow.Visibility = Visibility.Visible;
            lblFirm.MouseEnter += lblFirm_MouseEnter;
            lblFirm.MouseLeave += lblFirm_MouseLeave;
            lblFirm.MouseUp += lblFirm_MouseUp;
            lblFirm.Cursor = Cursors.Hand;
            lblFirmContext.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the settings button and stops its hover animation.
        /// </summary>
        public void disableSettings()
        {
            btnSettings.Visibility = Visibility.Hidden;
            btnSettings.MouseEnter -= btnSettings_MouseEnter;
            btnSettings.MouseLeave -= btnSettings_MouseLeave;
        }

        /// <summary>
        /// Hides the VO button and stops its hover animation.
        /// </summary>
        public void disableVO()
        {
            btnVO.Visibility = Visibility.Hidden;
            btnVO.MouseEnter -= btnVO_MouseEnter;
            btnVO.MouseLeave -= btnVO_MouseLeave;
        }

        private void PerformBentoStyling()
        {
            // ApplyTemplate builds each template now, so that FindName below can return its named
            // parts during construction. Without this, the lookups could return null and the
            // property assignments would throw.
            btnAvatar.ApplyTemplate();
            btnQuestion.ApplyTemplate();
            btnSettings.ApplyTemplate();
            btnVO.ApplyTemplate();

            var avatarTemplate = btnAvatar.Template;
            var helpTemplate = btnQuestion.Template;
            var settingsTemplate = btnSettings.Template;
            var voTemplate = btnVO.Template;

            var btnEllipse = (Ellipse) avatarTemplate.FindName("btnEllipse", btnAvatar);
            var btnEllipseHelp = (Ellipse) helpTemplate.FindName("btnEllipseHelp", btnQuestion);
            var lblHelp = (Label) helpTemplate.FindName("lblHelp", btnQuestion);
            var lblSettings = (Label) settingsTemplate.FindName("lblSettings", btnSettings);
            var lblVO = (Label) voTemplate.FindName("lblVO", btnVO);

            // The same grey goes into separate brushes, so animating one element on hover does not
            // recolour the others. helpStroke is shared by the help ring and the help label, so
            // those two always change together.
            var helpStroke = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FFAEAEAE"));

            var avatarStroke = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FFAEAEAE"));

            var textColor = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FFAEAEAE"));

            var voTextColor = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FFAEAEAE"));

            btnEllipseHelp.Stroke = helpStroke;
            btnEllipseHelp.StrokeThickness = 2.5;
            // The avatar ring gets a thinner line (0.7) than the help ring (2.5).
            btnEllipse.StrokeThickness = 0.7;
            btnEllipse.Stroke = avatarStroke;
            lblHelp.Foreground = helpStroke;
            lblSettings.Foreground = textColor;
            lblVO.Foreground = voTextColor;
        }

        private void LoadStrings()
        {
            // Bento Grid Avi Text
            btnAvatarContext.ApplyTemplate();
            // Expects the sign-out entry to be the first item of the avatar menu. Its header text
            // comes from the resources.
            var lblSignOut = (System.Windows.Controls.MenuItem) btnAvatarContext.Items[0];
            lblSignOut.Header = Properties.Resources.SignOut;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Enables the avatar menu and opens it directly below the avatar button.
            btnAvatar.ContextMenu.IsEnabled = true;
            btnAvatar.ContextMenu.PlacementTarget = btnAvatar;
            btnAvatar.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            btnAvatar.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Takes the first character of each name; for example "Ann" and "Bell" give "AB". An empty
        /// or null name throws here.
        /// </summary>
        public void UpdateInitials(string firstName, string lastName)
        {
            var template = btnAvatar.Template;
            initialsAvatar = new Label();
            initialsAvatar.Content = firstName[0].ToString() + lastName[0].ToString();
            initialsAvatar.FontFamily = new FontFamily("Arial");
            // Gets its own unfrozen grey brush so the avatar hover handlers can animate it to
            // white and back.
            initialsAvatar.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FFAEAEAE"));
            initialsAvatar.FontSize = 12;
            initialsAvatar.HorizontalContentAlignment = HorizontalAlignment.Center;
            initialsAvatar.VerticalContentAlignment = VerticalAlignment.Center;
            initialsAvatar.Name = "intAvatar";
            var grid = (Grid) template.FindName("grdAvatar", btnAvatar);
            // The avatar grid holds its base content plus at most one initials label. When there
            // are two children, index 1 is removed first, so repeated calls replace the label
            // instead of stacking a new one each time.
            if (grid.Children.Count == 2)
                grid.Children.RemoveAt(1);
            grid.Children.Add(initialsAvatar);
        }

        /// <summary>
        /// Removes only MenuItem entries that have a CommandParameter, meaning the ones added by
        /// addUserLogin. Items without a parameter and items of other types stay in the menu.
        /// </summary>
        public void clearLinkedAccts()
        {
            var itemsToRemove = new List<System.Windows.Controls.MenuItem>();
            // Items are collected first and removed afterwards, because changing the Items
            // collection while enumerating it throws.
            foreach (var item in lblFirmContext.Items)
            {
                // This is an exact type comparison, so subclasses of MenuItem are not collected.
                if (item.GetType() == typeof(System.Windows.Controls.MenuItem))
                    itemsToRemove.Add((System.Windows.Controls.MenuItem)item);
            }
            foreach (var item in itemsToRemove)
            {
                if (item.CommandParameter != null)
                {
                    lblFirmContext.Items.Remove(item);
                }
            }
        }

        public void clearAvatar()
        {
            // Drops the picture set by UpdateImage by nulling the avatar template's image brush
            // source.
            var imgBrush = (System.Windows.Media.ImageBrush)btnAvatar.Template.FindName("imgAvatar", btnAvatar);
            imgBrush.ImageSource = null;
        }

        public void UpdateImage(string base64Avatar)
        {
            // Invalid base64 throws FormatException here, before the avatar changes. StreamSource
            // is set between BeginInit and EndInit because BitmapImage accepts property
            // initialization only inside that pair.
            var imagedata = Convert.FromBase64String(base64Avatar);
            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = new MemoryStream(imagedata);
            image.EndInit();
            // Change the button's image
            var imgBrush = (System.Windows.Media.ImageBrush)btnAvatar.Template.FindName("imgAvatar", btnAvatar);
            imgBrush.ImageSource = image;
        }

        public void UpdateCompany(string displayName, string companyDisplay)
        {
            // Puts the display name on the first line and the company on the second.
            lblFirmText.Text = displayName + "\n" + companyDisplay;
        }

        /// <summary>
        /// Appends one linked-account entry to the firm menu, with the account name above the firm
        /// name. The userID becomes the CommandParameter, which lets clearLinkedAccts find the
        /// entry and lets the shared command report which account was clicked.
        /// </summary>
        public void addUserLogin(string firmName, string acctName, string userID)
        {
            var newLink = new System.Windows.Controls.MenuItem();
            newLink.Background = Brushes.White;
            var firm = new TextBlock();
            firm.Text = firmName;
            firm.FontSize = 14;
            var acct = new TextBlock();
            acct.Text = acctName;
            acct.FontSize = 12;
            acct.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FF797979"));
            acct.HorizontalAlignment = HorizontalAlignment.Left;
            var headerPanel = new StackPanel();
            var headerMargin = headerPanel.Margin;
            // The negative left (-20) and right (-40) margins pull the header outward past its
            // slot on both sides.
            headerMargin.Left = -20;
            headerMargin.Right = -40;
            headerPanel.Margin = headerMargin;
            lblFirmContext.ApplyTemplate();

            // The account name is added first, so it shows above the firm name, smaller and in
            // darker grey.
            headerPanel.Children.Add(acct);
            headerPanel.Children.Add(firm);
            newLink.Header = headerPanel;
            newLink.Command = LinkedAcctClickedCommand;
            newLink.CommandParameter = userID;
            lblFirmContext.Items.Add(newLink);
        }

        /// <summary>
        /// Built on first access and cached. The parameter is passed on with as string, so a
        /// parameter that is not a string reaches LinkedAcctClicked as null.
        /// </summary>
        public ICommand LinkedAcctClickedCommand
        {
            get
            {
                return _linkedAcctClickedCommand ??
                       (_linkedAcctClickedCommand =
                           new CommandHandler(param =>
                           {
                               LinkedAcctClicked?.Invoke(param as string);
                           }, null));
            }
        }

        #region Mouse over animations

        /// <summary>
        /// Fades the ring stroke, and the initials if present, to white over 0.15 s. This works
        /// because both brushes were created in code and so are not frozen.
        /// </summary>
        private void btnAvatar_MouseEnter(object sender, MouseEventArgs e)
        {
            var toWhiteAnim = new ColorAnimation(
                Colors.White,
                new Duration(TimeSpan.FromSeconds(.15)))
            {
            };
            var template = btnAvatar.Template;
            var btnEllipse = (Ellipse) template.FindName("btnEllipse", btnAvatar);
            btnEllipse.Stroke.BeginAnimation(SolidColorBrush.ColorProperty, toWhiteAnim);
            if (initialsAvatar != null)
                initialsAvatar.Foreground.BeginAnimation(SolidColorBrush.ColorProperty, toWhiteAnim);
        }

        /// <summary>
        /// Mirrors the enter handler and returns to the #FFAEAEAE grey used at construction.
        /// </summary>
        private void btnAvatar_MouseLeave(object sender, MouseEventArgs e)
        {
            var toGreyAnim = new ColorAnimation(
                (Color) ColorConverter.ConvertFromString("#FFAEAEAE"),
                new Duration(TimeSpan.FromSeconds(.15)))
            {
            };
            var template = btnAvatar.Template;
            var btnEllipse = (Ellipse) template.FindName("btnEllipse", btnAvatar);
            btnEllipse.Stroke.BeginAnimation(SolidColorBrush.ColorProperty, toGreyAnim);
            if (initialsAvatar != null)
                initialsAvatar.Foreground.BeginAnimation(SolidColorBrush.ColorProperty, toGreyAnim);
        }

        /// <summary>
        /// Forwards the sign-out click to the host.
        /// </summary>
        private void LblLogout_OnMouseUp(object sender, RoutedEventArgs e)
        {
            LogoutClicked?.Invoke();
        }

        /// <summary>
        /// Brightens the firm label and its arrow together.
        /// </summary>
        private void lblFirm_MouseEnter(object sender, MouseEventArgs e)
        {
            var toWhiteAnim = new ColorAnimation(
                Colors.White,
                new Duration(TimeSpan.FromSeconds(.15)))
            {
            };

            lblFirm.Foreground.BeginAnimation(SolidColorBrush.ColorProperty, toWhiteAnim);
            txtArrow.Foreground.BeginAnimation(SolidColorBrush.ColorProperty, toWhiteAnim);
        }

        private void lblFirm_MouseLeave(object sender, MouseEventArgs e)
        {
            var toGreyAnim = new ColorAnimation(
                (Color) ColorConverter.ConvertFromString("#FFAEAEAE"),
                new Duration(TimeSpan.FromSeconds(.15)))
            {
            };

            lblFirm.Foreground.BeginAnimation(SolidColorBrush.ColorProperty, toGreyAnim);
            txtArrow.Foreground.BeginAnimation(SolidColorBrush.ColorProperty, toGreyAnim);

        }

        /// <summary>
        /// Attached only while multi-user is enabled, and opens the account menu on any button
        /// release.
        /// </summary>
        private void lblFirm_MouseUp(object sender, MouseButtonEventArgs e)
        {
            lblFirmContext.IsOpen = true;
        }

        private void Help_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            HelpClicked?.Invoke();
        }

        /// <summary>
        /// The ring and the label share helpStroke, so the second BeginAnimation replaces the first
        /// on that same brush.
        /// </summary>
        private void btnQuestion_MouseEnter(object sender, MouseEventArgs e)
        {
            var toWhiteAnim = new ColorAnimation(
                Colors.White,
                new Duration(TimeSpan.FromSeconds(.15)))
            {
            };
            var template = btnQuestion.Template;
            var btnEllipse = (Ellipse) template.FindName("btnEllipseHelp", btnQuestion);
            var lblText = (Label) template.FindName("lblHelp", btnQuestion);
            btnEllipse.Stroke.BeginAnimation(SolidColorBrush.ColorProperty, toWhiteAnim);
            lblText.Foreground.BeginAnimation(SolidColorBrush.ColorProperty, toWhiteAnim);
        }

        private void btnQuestion_MouseLeave(object sender, MouseEventArgs e)
        {
            var toGreyAnim = new ColorAnimation(
                (Color) ColorConverter.ConvertFromString("#FFAEAEAE"),
                new Duration(TimeSpan.FromSeconds(.15)))
            {
            };
            var template = btnQuestion.Template;
            var btnEllipse = (Ellipse) template.FindName("btnEllipseHelp", btnQuestion);
            var lblText = (Label) template.FindName("lblHelp", btnQuestion);
            btnEllipse.Stroke.BeginAnimation(SolidColorBrush.ColorProperty, toGreyAnim);
            lblText.Foreground.BeginAnimation(SolidColorBrush.ColorProperty, toGreyAnim);
        }

        /// <summary>
        /// Only the label text is animated, because the settings template has no ring.
        /// </summary>
        private void btnSettings_MouseEnter(object sender, MouseEventArgs e)
        {
            var toWhiteAnim = new ColorAnimation(
                Colors.White,
                new Duration(TimeSpan.FromSeconds(.15)))
            {
            };
            var template = btnSettings.Template;
            var lblText = (Label) template.FindName("lblSettings", btnSettings);
            lblText.Foreground.BeginAnimation(SolidColorBrush.ColorProperty, toWhiteAnim);
        }

        private void btnSettings_MouseLeave(object sender, MouseEventArgs e)
        {
            var toGreyAnim = new ColorAnimation(
                (Color) ColorConverter.ConvertFromString("#FFAEAEAE"),
                new Duration(TimeSpan.FromSeconds(.15)))
            {
            };
            var template = btnSettings.Template;
            var lblText = (Label) template.FindName("lblSettings", btnSettings);
            lblText.Foreground.BeginAnimation(SolidColorBrush.ColorProperty, toGreyAnim);
        }

        /// <summary>
        /// As with settings, only the VO label is animated.
        /// </summary>
        private void btnVO_MouseEnter(object sender, MouseEventArgs e)
        {
            var toWhiteAnim = new ColorAnimation(
                Colors.White,
                new Duration(TimeSpan.FromSeconds(.15)))
            {
            };
            var template = btnVO.Template;
            var lblText = (Label)template.FindName("lblVO", btnVO);
            lblText.Foreground.BeginAnimation(SolidColorBrush.ColorProperty, toWhiteAnim);
        }

        private void btnVO_MouseLeave(object sender, MouseEventArgs e)
        {
            var toGreyAnim = new ColorAnimation(
                (Color)ColorConverter.ConvertFromString("#FFAEAEAE"),
                new Duration(TimeSpan.FromSeconds(.15)))
            {
            };
            var template = btnVO.Template;
            var lblText = (Label)template.FindName("lblVO", btnVO);
            lblText.Foreground.BeginAnimation(SolidColorBrush.ColorProperty, toGreyAnim);
        }

        #endregion

        /// <summary>
        /// Forwards the VO click to the host.
        /// </summary>
        private void VO_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            VOClicked?.Invoke();
        }

        /// <summary>
        /// Forwards the settings click to the host.
        /// </summary>
        private void Settings_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            SettingsClicked?.Invoke();
        }
    }
}

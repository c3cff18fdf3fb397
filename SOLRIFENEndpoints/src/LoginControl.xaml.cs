/*
 * Code-behind for a login view. It creates a LoginViewModel whose View points back at this
 * control, then fills the label text from resources. It runs the view model's login command with
 * the typed password when the user presses Enter in the password box or releases the mouse on the
 * sign-in label. The sign-in label's border turns a darker orange while the pointer is over it and
 * goes back to the lighter orange when the pointer leaves.
 */
using SOLRIFENEndpoints.SOLRIFEN.Login.interfaces;
using SOLRIFENEndpoints.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SOLRIFENEndpoints
{
    /// <summary>
    /// Interaction logic for LoginControl.xaml
    /// </summary>
    public partial class LoginControl : UserControl, ILoginView
    {
        public LoginControl()
        {
            InitializeComponent();
            DataContext = new SOLRIFEN.Login.LoginViewModel { View = this };
            LoadStrings();
		}

        //when the window loads we need to make sure labels have correct strings, because string resource loader does not work will during design
        //mode.
        private void LoadStrings()
        {
            lbl_Username.Content =     Properties.Resources.Username;
            lbl_Password.Content =     Properties.Resources.Password;
            lbl_SignIn.Content =       Properties.Resources.SignIn;
        }
        private void DoLogin()
        {
            var vm = DataContext as ILoginViewModel;
            if (vm != null)
            {
                // The password goes in as the command parameter, read straight from the
                // PasswordBox; a DataContext that is not an ILoginViewModel does nothing.
                vm.LoginCommand.Execute(txt_Password.Password);
            }
        }
        private void Txt_Password_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) //allow the user to "hit enter"
            {
                DoLogin();
            }
        }

        
        private void Lbl_SignIn_OnMouseEnter(object sender, MouseEventArgs e)
        {
            lbl_SignIn.BorderBrush = new SolidColorBrush(Color.FromRgb(162,96,8)); 
        }

        private void Lbl_SignIn_OnMouseLeave(object sender, MouseEventArgs e)
        {
            lbl_SignIn.BorderBrush = new SolidColorBrush(Color.FromRgb(220,130,11));
        }

        private void Lbl_SignIn_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
                DoLogin(); 
        }

        /// <summary>
        /// Exposed through ILoginView; it blanks the password box.
        /// </summary>
        public void ClearPasswordField()
        {
            txt_Password.Password = "";
        }
    }
}

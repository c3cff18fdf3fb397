/*
 * Login view model contract. Password is write-only, so a password can be pushed in but never read
 * back; LoginCommand starts a login and LoginSuccessful carries the user id.
 */
using System;
using System.Windows.Input;

namespace SOLRIFENEndpoints.SOLRIFEN.Login.interfaces
{
    public interface ILoginViewModel
    {
        string Username { get; set; }
        string Password { set; }

        #region Commands
        ICommand LoginCommand { get; }
        #endregion Commands

        #region Events
        event EventHandler<LoginEventArgs> LoginSuccessful;
        #endregion Events
    }
}

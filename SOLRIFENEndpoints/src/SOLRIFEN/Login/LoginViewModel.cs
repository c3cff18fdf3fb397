/*
 * View model for a login screen: it keeps credentials in a model read by
 * LoginModel.CreateFromRegistry, and LoginCommand runs DoLogin with the command parameter as the
 * password. DoLogin checks both fields, has AuthorizationSingleton create and validate a token,
 * then either sets LoginError or raises LoginSuccessful with the user id. When
 * AuthorizationSingleton raises Changed, the credentials are reloaded from a new model. Every
 * property change reaches bindings through PropertyChanged.
 */
using SOLRIFENEndpoints;
using SOLRIFENEndpoints.SOLRIFEN.Login.interfaces;
using SOLRIFENEndpoints.Properties;
using SOLRIFENEndpoints.SecurityServices;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

#nullable disable
namespace SOLRIFENEndpoints.SOLRIFEN.Login
{
  public class LoginViewModel : ILoginViewModel, INotifyPropertyChanged
  {
    private string _loginError;

    public event PropertyChangedEventHandler PropertyChanged;

    private ILoginModel Model { get; set; }

    public ILoginView View { get; set; }

    public LoginViewModel()
    {
      this.Model = LoginModel.CreateFromRegistry();
      // A command parameter that is not a string reaches DoLogin as a null password.
      this.LoginCommand = new CommandHandler(p => this.DoLogin(p as string), null);
      // Changed may be raised off the UI thread. Invoke runs the reload on the dispatcher of the
      // thread that creates this view model (the UI thread, with or without a WPF Application), so
      // the bindings update there, and the raising thread waits until it finishes.
      Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
      AuthorizationSingleton.Instance.Changed += (sender, args) => dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => this.OnAuthorizationChanged(sender, args)));
    }

    private void OnAuthorizationChanged(object sender, EventArgs eventArgs)
    {
      // A fresh model is read; the setters below raise PropertyChanged only for values that differ
      // from the current model.
      ILoginModel loginModel = LoginModel.CreateFromRegistry();
      this.Username = loginModel.Username;
      this.Password = loginModel.Password;
    }

    public ICommand LoginCommand { get; private set; }

    public event EventHandler<LoginEventArgs> LoginSuccessful;

    public string LoginError
    {
      get => this._loginError;
      set
      {
        if (this._loginError == value)
          return;
        this._loginError = value;
        this.RaisePropertyChanged(nameof (LoginError));
        // LoginErrorVisibility is derived from LoginError, so bindings on it must be told whenever
        // LoginError changes.
        this.RaisePropertyChanged("LoginErrorVisibility");
      }
    }

    /// <summary>
    /// With no subscriber the event is skipped, so raising it never throws.
    /// </summary>
    private void RouteLoginEvent(EventHandler<LoginEventArgs> eventHandler, LoginEventArgs args = null)
    {
      if (eventHandler == null)
        return;
      eventHandler(this, args);
    }

    public string LoginErrorVisibility
    {
      // Whitespace counts as no error: "" or "  " gives "Hidden", "Bad input" gives "Visible".
      get => !string.IsNullOrWhiteSpace(this.LoginError) ? "Visible" : "Hidden";
    }

    public string DisplayWaitCursor { get; set; }

    private bool InLogin { get; set; }

    /// <summary>
    /// The InLogin flag makes a second command ignored while an earlier one is still awaiting the
    /// token calls.
    /// </summary>
    private async void DoLogin(string password)
    {
      if (this.InLogin)
        return;
      this.InLogin = true;
      // The password goes through the setter into the model, so the empty-field check and
      // CreateToken both see it.
      this.Password = password;
      try
      {
        using (new WaitCursor())
        {
          if (string.IsNullOrWhiteSpace(this.Model.Username) || string.IsNullOrWhiteSpace(this.Model.Password))
          {
            this.LoginError = Resources.CompleteAllFields;
          }
          else
          {
            // The earlier message is cleared before awaiting, so it is hidden while the token
            // request runs.
            this.LoginError = string.Empty;
            await AuthorizationSingleton.Instance.CreateToken(this.Model);
            if (!await AuthorizationSingleton.Instance.IsTokenValid(null))
            {
              // A token that fails because context switching is refused gets its own message; any
              // other invalid token is reported as a bad username or password.
              if (AuthorizationSingleton.Instance.SecurityEndpointStatus == SecurityEndpointStatus.ContextSwitchingNotAllowed)
                this.LoginError = Resources.ContextSwitchingNotAllowed;
              else
                this.LoginError = Resources.InvalidUsernamePassword;
            }
            else
            {
              this.RouteLoginEvent(this.LoginSuccessful, new LoginEventArgs()
              {
                UserId = AuthorizationSingleton.Instance.UserId
              });
              // The error is cleared only after the LoginSuccessful handlers have run.
              this.LoginError = "";
            }
          }
        }
      }
      catch (Exception ex)
      {
        // The failure is shown, so the user sees that the sign-in did not happen.
        this.LoginError = ex.Message;
      }
      // The catch takes every exception, so this line runs on each path and the next login is
      // allowed.
      this.InLogin = false;
    }

    public string Username
    {
      get => this.Model.Username;
      set
      {
        if (this.Model.Username == value)
          return;
        this.Model.Username = value;
        this.RaisePropertyChanged(nameof (Username));
      }
    }

    /// <summary>
    /// Write-only, so a binding can set the password but never read it back.
    /// </summary>
    public string Password
    {
      set
      {
        if (this.Model.Password == value)
          return;
        this.Model.Password = value;
        this.RaisePropertyChanged(nameof (Password));
      }
    }

    private void RaisePropertyChanged(string propertyName)
    {
      // Reading the delegate once keeps an unsubscribe between the check and the call from causing
      // a null call.
      PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
      if (propertyChanged == null)
        return;
      propertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}

/*
 * View contract that lets the login logic clear the password field.
 */
namespace SOLRIFENEndpoints.SOLRIFEN.Login.interfaces
{
    public interface ILoginView
    {
        void ClearPasswordField();
    }
}

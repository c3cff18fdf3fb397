/*
 * Credential store contract: username, password and user id, plus reading from and saving to the
 * registry.
 */
namespace SOLRIFENEndpoints.SOLRIFEN.Login.interfaces
{
    public interface ILoginModel
    {
        string Username { get; set; }
        string Password { get; set; }
        string userID { get; set; }

        void SaveToRegistry();
        void ReadInputFromRegistry();
    }
}

/*
 * Minimal view contract: the caller supplies the data context object.
 */
namespace SystemTray.Interfaces
{
    public interface IView {
        void SetDataContext(object dataContext);
    }
}

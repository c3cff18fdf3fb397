namespace SystemTray.Interfaces {
    /// <summary>
    /// Marks a model that a view can be bound to (IView.SetDataContext).
    /// </summary>
    public interface IModel {
    }
}

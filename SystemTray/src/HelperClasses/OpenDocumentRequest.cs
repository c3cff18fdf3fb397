/*
 * Holds a document's URL and name plus user and contact ids.
 */
namespace SystemTray.HelperClasses;

public class OpenDocumentRequest
{
    public string Url { get; set; }
    public string Name { get; set; }
    public string UserId { get; set; }
    public string contactId { get; set; }
}

/*
 * Methods the page script calls on the host object: default name, upload, closing and the stored
 * client id.
 */
namespace SOLRIFEN.Drivers.DocAdder
{
	public interface IDMSScriptingHelper
	{
		string GetDefaultDocumentName();
		void UploadAndClose(string filename, string containerId, string containerType, string replaceExistingId = "",
			object onSuccess = null, object onError = null);
		void CloseWindow();
		string ReadPreviouslySelectedClientId();
		void WritePreviouslySelectedClientId(string clientId);
	}
}

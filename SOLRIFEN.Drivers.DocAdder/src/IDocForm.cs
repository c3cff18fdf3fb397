/*
 * What the scripting helper needs from the window: naming, container choice, upload, closing and
 * re-checking authorization.
 */
using System.Threading.Tasks;

namespace SOLRIFEN.Drivers.DocAdder
{
	public interface IDocForm
	{
		void browser_setFilename(string name);
		string browser_getFilename();
		void SetContainerType(string type);
		void SetContainerId(string id);
		Task Upload(string replaceExistingDocumentId = null);
		void Close();
		void DisposeBrowserAndClose();
		void CheckAuthorization();
	}
}

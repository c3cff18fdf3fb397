/*
 * Contract for invoking a script callback and returning a task to await.
 */
using System.Threading.Tasks;

namespace SOLRIFEN.Drivers.DocAdder
{
	public interface IJSCallback
	{
		Task ExecuteAsync(params object[] parms);
	}
}

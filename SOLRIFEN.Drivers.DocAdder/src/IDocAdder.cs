/*
 * COM-visible contract for feeding document commands one command and value at a time.
 */
using System.Runtime.InteropServices;

namespace SOLRIFEN.Drivers.DocAdder
{
	[ComVisible(true)]
	internal interface IDocAdder
	{
		bool ProcessCommand(string command, string value);
	}
}

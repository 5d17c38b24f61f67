/*
 * Shows a file by path, and the dialog title defaults to "Datei öffnen mit" when omitted.
 */
namespace Education.Interfaces
{
	public interface IDocumentViewer
	{
		void ShowDocumentFile(string filePath, string dialogTitle = "Datei öffnen mit");
	}
}

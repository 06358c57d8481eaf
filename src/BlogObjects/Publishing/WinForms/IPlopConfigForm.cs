using System;

namespace Galvirel.Applications.PowerBlog.BlogObjects.Publishing.WinForms
{
	/// <summary>
	/// The configuration UI of a plop type: a UserControl that edits its plop and raises ConfigSaved
	/// when it has written its values to the plop.
	/// </summary>
	public interface IPlopConfigForm
	{
		/// <summary>The plop being configured.</summary>
		Plop Plop { get; }

		/// <summary>Asks for the script editor; Description is the script id or "".</summary>
		event DescribedEventHandler ShowScriptEditor;

		/// <summary>Asks for the template editor; Description is the template id or "".</summary>
		event DescribedEventHandler ShowTemplateEditor;

		/// <summary>The values were written to the plop.</summary>
		event EventHandler ConfigSaved;
	}
}

// Stand-in for the file browser (TriLibCore.SFB): each dialog prints its title and reads the chosen
// path as one line of standard input; an empty line cancels. Not the file browser.
using System;
using System.Collections.Generic;

namespace TriLibCore.SFB
{
	public class ExtensionFilter
	{
		public ExtensionFilter(string filterName, params string[] filterExtensions)
		{
		}
	}

	/// <summary>
	/// One chosen file; Name is its path, or "" when the dialog was cancelled.
	/// </summary>
	public class FileItem
	{
		public string Name { get; set; }
	}

	public static class StandaloneFileBrowser
	{
		public static FileItem SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
		{
			return AskPath(title);
		}

		public static IList<FileItem> OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
		{
			return new List<FileItem> { AskPath(title) };
		}

		private static FileItem AskPath(string title)
		{
			Console.WriteLine($"[{title}] path (empty line cancels):");
			return new FileItem { Name = (Console.In.ReadLine() ?? "").Trim() };
		}
	}
}

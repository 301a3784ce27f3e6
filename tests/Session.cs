/*
 * Gives each test its own temporary folder, a local CloudServer with the AWS endpoint pointed at
 * it, and a started Scene. Run and Capture swap Console.In and Console.Out so typed commands go in
 * and printed output comes back. Text and Shown read the scene by path. Dispose stops the server
 * before deleting the folder.
 */
using System;
using System.IO;
using AWS.Core;
using CloudStandIn;
using SceneHost;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// The cloud stand-in on a temporary folder and the scene built and started as the start does;
	/// Run feeds it commands as a person types them and returns what the program printed.
	/// </summary>
	public sealed class Session : IDisposable
	{
		public const string AdminEmail = "admin@example.com";
		public const string AdminPassword = "admin1234";

		private readonly CloudServer _server;

		public Session()
		{
			Folder = Directory.CreateTempSubdirectory("cpr-tests").FullName;
			_server = CloudServer.Start(Path.Combine(Folder, "standin-data"));
			// Set before the scene is built and started, so anything created at start already sees
			// the local server's address.
			Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", _server.Url);
			Scene = new Scene();
			Capture(Scene.Start);
		}

		public string Folder { get; }
		public Scene Scene { get; }
		public LambdaRequestManager Lambda => Scene.Find("LambdaRequestManager").GetComponent<LambdaRequestManager>();

		public string Run(params string[] lines)
		{
			// Lines are joined with newlines, so an empty string becomes an empty answer line.
			Console.SetIn(new StringReader(string.Join("\n", lines)));
			return Capture(Scene.RunCommands);
		}

		public string SignIn(string email = AdminEmail, string password = AdminPassword) =>
			Run($"type LoginManager/Email {email}", $"type LoginManager/Password {password}", "click LoginManager/_loginButton");

		public string Text(string path)
		{
			GameObject target = Scene.Find(path);
			// Tries an input field's text first, then a dropdown's caption, then plain text. A
			// path that finds nothing makes this throw.
			return target.GetComponent<TMP_InputField>()?.text ?? target.GetComponent<TMP_Dropdown>()?.captionText.text ?? target.GetComponent<TMP_Text>().text;
		}

		/// <summary>
		/// A path that finds no object counts as not shown instead of throwing.
		/// </summary>
		public bool Shown(string path) => Scene.Find(path) is GameObject target && Scene.IsOnScreen(target);

		public string PathIn(string name) => Path.Combine(Folder, name);

		public static string Capture(Action action)
		{
			TextWriter previous = Console.Out;
			var output = new StringWriter();
			Console.SetOut(output);
			try
			{
				action();
			}
			finally
			{
				// Restored in finally, so a throwing action still leaves Console.Out as it was.
				// Its captured output is lost with the exception.
				Console.SetOut(previous);
			}
			return output.ToString();
		}

		public void Dispose()
		{
			_server.Dispose();
			// The recursive delete runs after the server stops and also removes the server's data
			// subfolder.
			Directory.Delete(Folder, true);
		}
	}
}

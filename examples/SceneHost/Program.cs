using System;
using System.IO;
using CloudStandIn;

namespace SceneHost
{
	/// <summary>
	/// The start: with AWS_ENDPOINT_URL unset, starts the cloud stand-in on a free 127.0.0.1 port
	/// with its data in standin-data/, then builds the scene, calls Start and reads commands.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			CloudServer server = null;
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL")))
			{
				server = CloudServer.Start(Path.Combine(Environment.CurrentDirectory, "standin-data"));
				Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", server.Url);
				Console.WriteLine($"Cloud stand-in on {server.Url}, data in standin-data/");
			}

			var scene = new Scene();
			scene.Start();
			Console.WriteLine("Commands: type PATH TEXT | click PATH | choose PATH INDEX | show | quit");
			scene.RunCommands();
			server?.Dispose();
		}
	}
}

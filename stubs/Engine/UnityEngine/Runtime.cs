// Stand-in for the small Unity engine types the scripts use: Color, Debug, Random, Application
// and the inspector attributes. Not Unity.
using System;
using System.IO;

namespace UnityEngine
{
	public struct Color
	{
		public float r, g, b, a;
	}

	/// <summary>
	/// Writes to the console, as Unity's console would show it.
	/// </summary>
	public static class Debug
	{
		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}
	}

	public static class Random
	{
		private static readonly System.Random Generator = new System.Random();

		/// <summary>
		/// The upper bound is excluded, as in Unity's int overload.
		/// </summary>
		public static int Range(int minInclusive, int maxExclusive)
		{
			return Generator.Next(minInclusive, maxExclusive);
		}
	}

	public static class Application
	{
		public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class TextAreaAttribute : Attribute
	{
		public TextAreaAttribute()
		{
		}

		public TextAreaAttribute(int minLines, int maxLines)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string fileName { get; set; }
		public string menuName { get; set; }
	}
}

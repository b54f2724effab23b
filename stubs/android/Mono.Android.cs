// Stand-in for Mono.Android, which needs the Android workload that this machine lacks:
// only the types and members that EvmeRio.Droid uses.
using System;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions)
		{
		}
	}

	public class Activity
	{
		protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
		{
		}

		internal void Create() => OnCreate(new Android.OS.Bundle());
	}
}

namespace Android.OS
{
	public sealed class Bundle
	{
	}
}

namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		// The resource ids of this device are those that the code holds.
		public static void UpdateIdValues()
		{
		}
	}
}

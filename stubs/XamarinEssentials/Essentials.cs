// Stand-in for Xamarin.Essentials as the host (the Android app, not rebuilt here) provides it: the
// package's net10.0 assembly is a reference assembly whose device members throw
// NotImplementedInReferenceAssemblyException. Only the members the app (083, 085) calls are here, with
// the answers of a device that has no camera, location, browser or settings screen: permissions are
// denied, there is no location, nothing can be launched, and the calling thread is the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public readonly struct DevicePlatform : IEquatable<DevicePlatform>
	{
		readonly string name;
		DevicePlatform(string name) => this.name = name;
		public static DevicePlatform Android { get; } = new DevicePlatform("Android");
		public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
		public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");
		public static DevicePlatform Create(string devicePlatform) => new DevicePlatform(devicePlatform);
		public bool Equals(DevicePlatform other) => name == other.name;
		public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
		public override int GetHashCode() => name?.GetHashCode() ?? 0;
		public override string ToString() => name ?? string.Empty;
		public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
		public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
	}

	public static class DeviceInfo
	{
		/// <summary>
		/// A fixed Unknown here, whereas Xamarin.Essentials reports the platform the app runs on.
		/// </summary>
		public static DevicePlatform Platform => DevicePlatform.Unknown;
		public static string Name => Environment.MachineName;
		public static string Manufacturer => "Test";
		public static string Model => "Test";
		public static Version Version => Environment.OSVersion.Version;
		public static string VersionString => Environment.OSVersion.VersionString;
	}

	public static class AppInfo
	{
		public static string PackageName => "test.app";
		public static string VersionString => "1.0.0";
		public static string BuildString => "1";
		public static void ShowSettingsUI() { }
	}

	public static class VersionTracking
	{
		/// <summary>
		/// The history lives only in memory here. With a fixed version it never holds more than one
		/// entry, so IsFirstLaunchEver stays true, whereas Xamarin.Essentials keeps the history in
		/// preferences across launches.
		/// </summary>
		static readonly List<string> versions = new List<string>();
		public static bool IsFirstLaunchEver => versions.Count <= 1;
		public static string CurrentVersion => AppInfo.VersionString;
		public static string CurrentBuild => AppInfo.BuildString;

		public static void Track()
		{
			if (!versions.Contains(CurrentVersion))
				versions.Add(CurrentVersion);
		}
	}

	public static class FileSystem
	{
		public static string CacheDirectory => Path.GetTempPath();
		public static string AppDataDirectory => Path.GetTempPath();
	}

	public static class Browser
	{
		public static Task OpenAsync(Uri uri) => Task.CompletedTask;
		public static Task OpenAsync(string uri) => Task.CompletedTask;
	}

	public static class Launcher
	{
		public static Task<bool> TryOpenAsync(string uri) => Task.FromResult(false);
		public static Task<bool> TryOpenAsync(Uri uri) => Task.FromResult(false);
	}

	public class ShareFile
	{
		public ShareFile(string fullPath) => FullPath = fullPath;
		public ShareFile(string fullPath, string contentType) : this(fullPath) => ContentType = contentType;
		public string FullPath { get; }
		public string ContentType { get; set; }
	}

	public class ShareFileRequest
	{
		public string Title { get; set; }
		public ShareFile File { get; set; }
	}

	public static class Share
	{
		/// <summary>
		/// The request is ignored and nothing is shown, whereas Xamarin.Essentials opens the
		/// platform's share sheet.
		/// </summary>
		public static Task RequestAsync(ShareFileRequest request) => Task.CompletedTask;
	}

	public enum GeolocationAccuracy { Default = 0, Lowest = 1, Low = 2, Medium = 3, High = 4, Best = 5 }

	public class GeolocationRequest
	{
		public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
		{
			DesiredAccuracy = accuracy;
			Timeout = timeout;
		}
		public GeolocationAccuracy DesiredAccuracy { get; set; }
		public TimeSpan Timeout { get; set; }
	}

	public class Location
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double? Accuracy { get; set; }
		public DateTimeOffset Timestamp { get; set; }
	}

	public static class Geolocation
	{
		public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult<Location>(null);
		public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult<Location>(null);
	}

	public enum PermissionStatus { Unknown = 0, Denied = 1, Disabled = 2, Granted = 3, Restricted = 4 }

	public static partial class Permissions
	{
		public abstract class BasePermission { }
		public class Camera : BasePermission { }
		public class LocationWhenInUse : BasePermission { }
		public class Microphone : BasePermission { }
		public class StorageWrite : BasePermission { }

		public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => Task.FromResult(PermissionStatus.Denied);
		public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => Task.FromResult(PermissionStatus.Denied);
	}

	public static class MainThread
	{
		public static bool IsMainThread => true;
		public static void BeginInvokeOnMainThread(Action action) => action();
		public static Task InvokeOnMainThreadAsync(Action action) { action(); return Task.CompletedTask; }
		public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => funcTask();
	}
}

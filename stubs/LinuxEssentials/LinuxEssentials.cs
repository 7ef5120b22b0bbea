// Stand-in for the Linux part of the MAUI platform (MAUI has no Linux backend): implementations of
// MAUI Essentials' Preferences, FileSystem, AppInfo and FilePicker, plugged in through the internal
// SetDefault/SetCurrent hooks that each of them has.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace LinuxEssentials
{
    public static class Essentials
    {
        /// <summary>Plugs the Linux implementations in for the app whose assembly is given.</summary>
        public static void Init(Assembly appAssembly, TextReader input = null, TextWriter output = null)
        {
            var appInfo = new LinuxAppInfo(appAssembly);
            var fileSystem = new LinuxFileSystem(appInfo.Name);
            Hook(typeof(AppInfo), "SetCurrent", appInfo);
            Hook(typeof(FileSystem), "SetCurrent", fileSystem);
            Hook(typeof(Preferences), "SetDefault", new LinuxPreferences(Path.Combine(fileSystem.AppDataDirectory, "preferences.json")));
            Hook(typeof(FilePicker), "SetDefault", new TerminalFilePicker(input ?? Console.In, output ?? Console.Out));
        }

        private static void Hook(Type type, string method, object implementation) =>
            type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, new[] { implementation });
    }

    public class LinuxAppInfo : IAppInfo
    {
        private readonly AssemblyName _name;
        public LinuxAppInfo(Assembly assembly) => _name = assembly.GetName();
        public string PackageName => _name.Name;
        public string Name => _name.Name;
        public string VersionString => Version.ToString(3);
        public Version Version => _name.Version ?? new Version(1, 0, 0);
        public string BuildString => Version.Revision.ToString();
        /// <summary>
        /// The body is empty, so nothing opens here, unlike MAUI on Android, iOS and Windows, where
        /// ShowSettingsUI opens the app's settings page.
        /// </summary>
        public void ShowSettingsUI() { }
        /// <summary>
        /// Always Light, whatever the desktop uses, where MAUI reports the theme that the system
        /// asks for.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }

    /// <summary>App data in LocalApplicationData/&lt;app name&gt;; package files beside the program.</summary>
    public class LinuxFileSystem : IFileSystem
    {
        public LinuxFileSystem(string appName)
        {
            AppDataDirectory = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), appName)).FullName;
            CacheDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), appName + "-cache")).FullName;
        }

        public string CacheDirectory { get; }
        public string AppDataDirectory { get; }
        private static string PackageFile(string name) => Path.Combine(AppContext.BaseDirectory, name);
        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(PackageFile(filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(PackageFile(filename)));
    }

    /// <summary>Preferences kept as one JSON file; each shared name is a section of it.</summary>
    public class LinuxPreferences : IPreferences
    {
        private readonly string _file;
        private readonly object _lock = new();

        public LinuxPreferences(string file) => _file = file;

        private Dictionary<string, Dictionary<string, JsonElement>> Load() => File.Exists(_file)
            ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, JsonElement>>>(File.ReadAllText(_file)) : new();

        private void Change(Action<Dictionary<string, Dictionary<string, JsonElement>>> change)
        {
            lock (_lock)
            {
                var all = Load();
                change(all);
                File.WriteAllText(_file, JsonSerializer.Serialize(all));
            }
        }

        public bool ContainsKey(string key, string sharedName = null) { lock (_lock) return Load().GetValueOrDefault(sharedName ?? "")?.ContainsKey(key) == true; }
        public void Remove(string key, string sharedName = null) => Change(all => all.GetValueOrDefault(sharedName ?? "")?.Remove(key));
        public void Clear(string sharedName = null) => Change(all => all.Remove(sharedName ?? ""));

        public void Set<T>(string key, T value, string sharedName = null) => Change(all =>
        {
            if (!all.TryGetValue(sharedName ?? "", out var section)) all[sharedName ?? ""] = section = new();
            section[key] = JsonSerializer.SerializeToElement(value);
        });

        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            lock (_lock)
                return Load().GetValueOrDefault(sharedName ?? "")?.TryGetValue(key, out var v) == true ? v.Deserialize<T>() : defaultValue;
        }
    }

    /// <summary>
    /// Stands in for the system's file dialog: prints what is asked on the terminal and reads a
    /// path; an empty line cancels, a path that does not exist is refused and asked again.
    /// </summary>
    public class TerminalFilePicker : IFilePicker
    {
        private readonly TextReader _input;
        private readonly TextWriter _output;
        public TerminalFilePicker(TextReader input, TextWriter output) { _input = input; _output = output; }

        public Task<FileResult> PickAsync(PickOptions options = null) => Task.Run(() =>
        {
            var types = options?.FileTypes == null ? Enumerable.Empty<string>() : FileTypes(options.FileTypes);
            // The file types appear only in the question: AskPath checks only that the file
            // exists, so a file of any type is accepted, whereas MAUI's dialog lets the user
            // choose only files of the given types.
            var path = TerminalPrompt.AskPath(_input, _output, $"{options?.PickerTitle ?? "Pick a file"} [{string.Join(", ", types)}]", File.Exists);
            return path == null ? null : new FileResult(path);
        });

        /// <summary>The types the caller gave for any platform (Linux is not one of MAUI's).</summary>
        private static IEnumerable<string> FileTypes(FilePickerFileType fileType)
        {
            var perPlatform = typeof(FilePickerFileType).GetMethod("GetPlatformFileType", BindingFlags.Instance | BindingFlags.NonPublic);
            var types = new List<string>();
            foreach (var platform in new[] { DevicePlatform.WinUI, DevicePlatform.macOS, DevicePlatform.MacCatalyst, DevicePlatform.iOS, DevicePlatform.Android })
                try { types.AddRange((IEnumerable<string>)perPlatform!.Invoke(fileType, new object[] { platform })!); }
                catch (TargetInvocationException) { }
            return types.Select(t => t.TrimStart('.')).Distinct();
        }

        public async Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null)
        {
            var file = await PickAsync(options);
            // Only one file can be chosen here, so the list holds at most one result, whereas
            // MAUI's dialog lets the user select several files at once.
            return file == null ? Array.Empty<FileResult>() : new[] { file };
        }
    }

    public static class TerminalPrompt
    {
        private static readonly SemaphoreSlim OneAtATime = new(1, 1);

        public static string AskPath(TextReader input, TextWriter output, string question, Func<string, bool> exists)
        {
            OneAtATime.Wait();
            try
            {
                while (true)
                {
                    output.WriteLine(question);
                    output.Write("path (empty line cancels)> ");
                    output.Flush();
                    var line = input.ReadLine()?.Trim();
                    if (string.IsNullOrEmpty(line)) return null;
                    var path = Path.GetFullPath(line.StartsWith("~/") ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), line[2..]) : line);
                    if (exists(path)) return path;
                    output.WriteLine($"{path} does not exist");
                }
            }
            finally { OneAtATime.Release(); }
        }
    }
}

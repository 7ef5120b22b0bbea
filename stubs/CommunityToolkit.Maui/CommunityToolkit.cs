// Stand-in for the package CommunityToolkit.Maui (not served here): UseMauiCommunityToolkit and the
// folder picker, which asks for a folder on the terminal that started the program (an empty line
// cancels; a folder that does not exist is refused and asked again).
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public class Folder
    {
        public Folder(string path) => Path = path;
        public string Path { get; }
        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/'));
    }
}

namespace CommunityToolkit.Maui.Storage
{
    using CommunityToolkit.Maui.Core;

    public record FolderPickerResult(Folder Folder, Exception Exception)
    {
        public bool IsSuccessful => Exception == null;
    }

    public static class FolderPicker
    {
        public static TextReader Input { get; set; } = Console.In;
        public static TextWriter Output { get; set; } = Console.Out;

        public static Task<FolderPickerResult> PickAsync(string initialPath, CancellationToken cancellationToken) => Task.Run(() =>
        {
            var path = LinuxEssentials.TerminalPrompt.AskPath(Input, Output, $"Pick a folder (starting at {initialPath})", Directory.Exists);
            return path == null
                ? new FolderPickerResult(null, new OperationCanceledException("The folder picker was cancelled"))
                : new FolderPickerResult(new Folder(path), null);
        }, cancellationToken);
    }
}

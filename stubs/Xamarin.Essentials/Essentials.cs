// Stand-in for Xamarin.Essentials on the device stand-in: the served package's netstandard build
// throws for every platform call. Only the members the app calls. What the phone hands to another
// app (browser, dialer, mail, clipboard) is written to the console, and secure storage is a file
// in the device's app folder ($HOME).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string PackageName { get; set; } = "uk.co.renlarix.guidelines.mobile";
        public static string BuildString { get; set; } = "1";
    }

    /// <summary>
    /// Key-value storage kept in the app's folder. A read runs on a worker thread, as on Android.
    /// </summary>
    public static class SecureStorage
    {
        static readonly object _lock = new object();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".securestorage");

        static Dictionary<string, string> Load()
        {
            var values = new Dictionary<string, string>();
            lock (_lock)
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var parts = line.Split(new[] { '\t' }, 2);
                        if (parts.Length == 2)
                            values[Uri.UnescapeDataString(parts[0])] = Uri.UnescapeDataString(parts[1]);
                    }
            return values;
        }

        static void Store(Dictionary<string, string> values)
        {
            var lines = new List<string>();
            foreach (var pair in values)
                lines.Add(Uri.EscapeDataString(pair.Key) + "\t" + Uri.EscapeDataString(pair.Value));
            lock (_lock)
                File.WriteAllLines(FilePath, lines);
        }

        public static Task<string> GetAsync(string key) => Task.Run(() => Load().TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            var values = Load();
            values[key] = value;
            Store(values);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var values = Load();
            var removed = values.Remove(key);
            Store(values);
            return removed;
        }
    }

    public static class MainThread
    {
        /// <summary>
        /// Posts the action to the UI thread's context when there is one, else runs it now.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            var context = SynchronizationContext.Current;
            if (context == null)
                action();
            else
                context.Post(_ => action(), null);
        }
    }

    public static class Launcher
    {
        static readonly string[] _schemes = { "http:", "https:", "mailto:", "tel:" };

        public static Task<bool> CanOpenAsync(string uri)
        {
            foreach (var scheme in _schemes)
                if (uri.Trim().StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
                    return Task.FromResult(true);
            return Task.FromResult(false);
        }

        public static Task OpenAsync(string uri)
        {
            Console.WriteLine($"open: {uri}");
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine($"email: {message.Subject}");
            Console.WriteLine(message.Body);
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            Console.WriteLine($"clipboard: {text}");
            return Task.CompletedTask;
        }
    }
}

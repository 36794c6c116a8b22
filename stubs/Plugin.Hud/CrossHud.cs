// Stand-in for the Plugin.Hud package (not served by any registry here): the progress overlay,
// which on a phone draws over the page. Here the device's console shows what it says.
using System;
using Plugin.Hud.Abstractions;

namespace Plugin.Hud.Abstractions
{
    public interface IProgressHUD
    {
        void Show(string message);
        void ShowSuccess(string message);
        void Dismiss();
    }
}

namespace Plugin.Hud
{
    public static class CrossHud
    {
        public static IProgressHUD Current { get; } = new ConsoleHud();

        class ConsoleHud : IProgressHUD
        {
            public void Show(string message) => Console.WriteLine($"hud: {message}");
            public void ShowSuccess(string message) => Console.WriteLine($"hud success: {message}");
            public void Dismiss() => Console.WriteLine("hud: dismissed");
        }
    }
}

// Stand-in for Syncfusion's Core package (a paid control library that no registry here serves):
// the text input layout and the licence provider, with only the members the app uses. The licence
// provider accepts no key; like the real library it only warns.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ContainerType
    {
        Filled
    }

    /// <summary>
    /// Holds one input view and shows a hint and, with HasError, an error text.
    /// </summary>
    public class SfTextInputLayout : ContentView
    {
        public string Hint { get; set; }
        public Color FocusedColor { get; set; }
        public Color ContainerBackgroundColor { get; set; }
        public ContainerType ContainerType { get; set; }
        public bool EnablePasswordVisibilityToggle { get; set; }
        public bool HasError { get; set; }
        public Color ErrorColor { get; set; }
        public string ErrorText { get; set; }
    }
}

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>
        /// No key is valid here: the call is kept and a warning is written.
        /// </summary>
        public static void RegisterLicense(string licenseKey)
        {
            Console.Error.WriteLine("Syncfusion licence: the key is not valid; the controls run unlicensed.");
        }
    }
}

/*
 * A WebView that forwards its navigation events to bindable commands and holds one string callback
 * that other code can invoke. The constructor hooks Navigating and Navigated so that each event is
 * wrapped with its sender and args and passed to NavigatingCommand or NavigatedCommand, when one
 * is set and CanExecute allows it. RegisterAction stores a single callback, InvokeAction calls it,
 * and Cleanup clears it.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Guidelines.Mobile.Custom
{
    public class HybridWebView : WebView
    {
        /// <summary>
        /// Bindable so that a view model can supply the command from XAML; with the default null,
        /// navigation events are not forwarded.
        /// </summary>
        public static readonly BindableProperty NavigatingCommandProperty = BindableProperty.Create(
            propertyName: nameof(NavigatingCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(HybridWebView),
            defaultValue: null);

        public static readonly BindableProperty NavigatedCommandProperty = BindableProperty.Create(
            propertyName: nameof(NavigatedCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(HybridWebView),
            defaultValue: null);
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            propertyName: nameof(Uri),
            returnType: typeof(string),
            declaringType: typeof(HybridWebView),
            defaultValue: default(string));

        public ICommand NavigatingCommand
        {
            get { return (ICommand)GetValue(NavigatingCommandProperty); }
            set { SetValue(NavigatingCommandProperty, value); }
        }
        public ICommand NavigatedCommand
        {
            get { return (ICommand)GetValue(NavigatedCommandProperty); }
            set { SetValue(NavigatedCommandProperty, value); }
        }
        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        public HybridWebView()
        {
            Navigating += (s, e) =>
            {
                var obj = new WebViewClass();
                obj.sender = s;
                obj.e = e;
                // CanExecute receives the raw event args, while Execute receives the wrapper that
                // holds the sender and args, so a bound command sees two different parameter
                // types.
                if (NavigatingCommand?.CanExecute(e) == true) NavigatingCommand.Execute(obj);
            };

            Navigated += (s, e) =>
            {
                var obj = new NavigatedWebViewClass();
                obj.sender = s;
                obj.e = e;
                if (NavigatedCommand?.CanExecute(e) == true) NavigatedCommand.Execute(obj);
            };
        }

        /// <summary>
        /// Only one callback is kept, and a later RegisterAction replaces the earlier one.
        /// </summary>
        private System.Action<string> action;

        public void RegisterAction(System.Action<string> callback)
        {
            action = callback;
        }

        public void Cleanup()
        {
            action = null;
        }

        public void InvokeAction(string data)
        {
            // Calls are ignored while no callback is registered, for example after Cleanup, and
            // null data is never passed on.
            if (action == null || data == null)
            {
                return;
            }
            action.Invoke(data);
        }
    }


    /// <summary>
    /// Pairs the event sender with its args so that both reach the command as one parameter.
    /// </summary>
    public class WebViewClass
    {
        public object sender { get; set; }
        public WebNavigatingEventArgs e { get; set; }
    }

    public class NavigatedWebViewClass
    {
        public object sender { get; set; }
        public WebNavigatedEventArgs e { get; set; }
    }
}

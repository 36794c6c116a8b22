// Part of the device stand-in: what the phone's screen shows. It tracks which pages are on
// screen, sends them Appearing and Disappearing as the Android platform does, and prints the
// page that is on top.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.SfPdfViewer.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.RichTextEditor;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Shapes;

namespace DeviceStandIn
{
    sealed class Screen
    {
        static readonly PropertyInfo _isPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        static readonly FieldInfo _names = typeof(NameScope).GetField("_names", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly Regex _link = new Regex(@"<a\s[^>]*?href\s*=\s*[""']([^""']*)[""'][^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex _image = new Regex(@"<img\s[^>]*?src\s*=\s*[""']([^""']*)[""'][^>]*>", RegexOptions.IgnoreCase);
        static readonly Regex _hidden = new Regex(@"<(head|style|script)[^>]*>.*?</\1>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex _break = new Regex(@"<br[^>]*>|</(p|div|h[1-6]|li|tr|table|ul|ol)>", RegexOptions.IgnoreCase);
        static readonly Regex _tag = new Regex("<[^>]*>");

        List<Page> _visible = new List<Page>();
        readonly HashSet<WebView> _scripted = new HashSet<WebView>();

        /// <summary>
        /// The list items and web links printed last, numbered as printed.
        /// </summary>
        public List<(BindableObject List, object Item)> Items { get; } = new List<(BindableObject, object)>();
        public List<(WebView WebView, string Url)> Links { get; } = new List<(WebView, string)>();
        public List<AlertArguments> Alerts { get; } = new List<AlertArguments>();

        public static Page Root
        {
            get
            {
                var mainPage = Application.Current?.MainPage;
                if (mainPage == null)
                    return null;
                var modals = mainPage.Navigation.ModalStack;
                return modals.Count > 0 ? modals[modals.Count - 1] : mainPage;
            }
        }

        /// <summary>
        /// The page a user sees: the open flyout, else the current page of the detail or stack.
        /// </summary>
        public static Page Top
        {
            get
            {
                var page = Root;
                while (true)
                {
                    if (page is FlyoutPage flyoutPage)
                        page = flyoutPage.IsPresented ? flyoutPage.Flyout : flyoutPage.Detail;
                    else if (page is NavigationPage navigationPage)
                        page = navigationPage.CurrentPage;
                    else
                        return page;
                }
            }
        }

        static void Expand(Page page, List<Page> pages)
        {
            if (page == null)
                return;
            pages.Add(page);
            if (page is FlyoutPage flyoutPage)
            {
                Expand(flyoutPage.Detail, pages);
                if (flyoutPage.IsPresented)
                    Expand(flyoutPage.Flyout, pages);
            }
            else if (page is NavigationPage navigationPage)
                Expand(navigationPage.CurrentPage, pages);
        }

        /// <summary>
        /// Sends Disappearing to the pages that left the screen and Appearing to those that came on.
        /// </summary>
        public void Update()
        {
            var visible = new List<Page>();
            Expand(Root, visible);
            foreach (var page in _visible.Where(x => !visible.Contains(x)).Reverse().ToList())
                page.SendDisappearing();
            var appearing = visible.Where(x => !_visible.Contains(x)).ToList();
            _visible = visible;
            foreach (var page in appearing)
            {
                _isPlatformEnabled.SetValue(page, true);
                page.SendAppearing();
            }
        }

        public static string NameOf(Element element)
        {
            for (Element e = element; e != null; e = e.Parent)
                if (NameScope.GetNameScope(e) is NameScope scope)
                {
                    var names = (Dictionary<string, object>)_names.GetValue(scope);
                    var name = names.FirstOrDefault(x => x.Value == element).Key;
                    if (name != null)
                        return name;
                }
            return null;
        }

        /// <summary>
        /// The views of the top page in order, its title view first.
        /// </summary>
        public static IEnumerable<Element> Views()
        {
            var page = Top;
            var titleView = page == null ? null : NavigationPage.GetTitleView(page);
            return Walk(titleView).Concat(Walk(page));
        }

        static IEnumerable<Element> Walk(Element element)
        {
            if (element == null || (element is VisualElement visual && !visual.IsVisible))
                yield break;
            yield return element;
            if (element is ItemsView || element is ListView)
                yield break;
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                foreach (var e in Walk(child))
                    yield return e;
        }

        public void Print()
        {
            Items.Clear();
            Links.Clear();
            var page = Top;
            if (page == null)
                return;
            Console.WriteLine($"== {page.GetType().Name}{(string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"")}");
            foreach (var item in page.ToolbarItems)
                Console.WriteLine($"toolbar: {item.Text ?? NameOf(item)}{(item.IconImageSource is FileImageSource icon ? $" [{icon.File}]" : "")}");

            int unnamed = 0;
            foreach (var element in Views())
            {
                var name = NameOf(element);
                switch (element)
                {
                    case Label label when !string.IsNullOrWhiteSpace(label.Text):
                        Console.WriteLine($"label: {label.Text}");
                        break;
                    case Entry entry:
                        Console.WriteLine($"entry {name ?? $"entry{++unnamed}"}: \"{entry.Text}\"");
                        break;
                    case SfNumericTextBox box:
                        var layout = box.Parent as SfTextInputLayout;
                        Console.WriteLine($"box {name}: {box.Value}{(layout?.HasError == true ? $" (error: {layout.ErrorText})" : "")}");
                        break;
                    case SfRichTextEditor editor:
                        Console.WriteLine($"editor {name}: \"{editor.Text}\"");
                        break;
                    case SfSegmentedControl segments:
                        var texts = segments.ItemsSource.Cast<object>().Select((x, i) => i == segments.SelectedIndex ? $"[{x}]" : x.ToString());
                        Console.WriteLine($"segments {name}: {string.Join(" ", texts)}");
                        break;
                    case Button button:
                        Console.WriteLine($"button: {button.Text}{(button.IsEnabled ? "" : " (disabled)")}");
                        break;
                    case ImageButton imageButton:
                        Console.WriteLine($"button: {name}{(imageButton.Source is FileImageSource file ? $" [{file.File}]" : "")}");
                        break;
                    case ActivityIndicator indicator when indicator.IsRunning:
                        Console.WriteLine("(busy)");
                        break;
                    case Xamarin.Forms.Shapes.Rectangle rectangle when rectangle.Fill is SolidColorBrush brush:
                        Console.WriteLine($"bar: {brush.Color.ToHex()}");
                        break;
                    case SfPdfViewer viewer:
                        Console.WriteLine(viewer.InputFileStream == null ? "pdf: no document" : $"pdf: {viewer.InputFileStream.Length} bytes");
                        break;
                    case ItemsView itemsView:
                        PrintItems(itemsView, itemsView.ItemsSource, itemsView.ItemTemplate, null);
                        break;
                    case ListView listView:
                        PrintItems(listView, listView.ItemsSource, listView.ItemTemplate, listView.Footer);
                        break;
                    case WebView webView when webView.Source is HtmlWebViewSource html:
                        PrintWeb(webView, html.Html);
                        break;
                }
            }
            foreach (var alert in Alerts.Take(1))
                Console.WriteLine($"alert: {alert.Title} - {alert.Message} [{string.Join("/", new[] { alert.Accept, alert.Cancel }.Where(x => x != null))}]");
        }

        void PrintItems(BindableObject list, IEnumerable source, DataTemplate template, object footer)
        {
            Console.WriteLine("list:");
            foreach (var item in source?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                Items.Add((list, item));
                var content = (template is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : template)?.CreateContent();
                var view = content is ViewCell cell ? cell.View : content as View;
                if (view == null)
                {
                    Console.WriteLine($"  {Items.Count}. {item}");
                    continue;
                }
                view.BindingContext = item;
                var parts = Walk(view).Select(x => x is Label l ? l.Text : x is Image i && i.Source is FileImageSource f ? $"[{f.File}]" : null)
                    .Where(x => !string.IsNullOrWhiteSpace(x));
                Console.WriteLine($"  {Items.Count}. {string.Join(" | ", parts)}");
            }
            if (footer is Label label)
                Console.WriteLine($"  footer: {label.Text}");
        }

        void PrintWeb(WebView webView, string html)
        {
            if (_scripted.Add(webView))
                ((IWebViewController)webView).EvaluateJavaScriptRequested += script =>
                {
                    Console.WriteLine($"script: {script}");
                    return System.Threading.Tasks.Task.FromResult("null");
                };
            Console.WriteLine("web:");
            html = _hidden.Replace(html ?? string.Empty, string.Empty);
            html = _image.Replace(html, m => $"[image {m.Groups[1].Value}]");
            html = _link.Replace(html, m =>
            {
                Links.Add((webView, m.Groups[1].Value));
                return $"[link {Links.Count}: {_tag.Replace(m.Groups[2].Value, "").Trim()} -> {m.Groups[1].Value}]";
            });
            html = _break.Replace(html, "\n");
            foreach (var line in WebUtility.HtmlDecode(_tag.Replace(html, " ")).Split('\n'))
            {
                var text = Regex.Replace(line, @"\s+", " ").Trim();
                if (text.Length > 0)
                    Console.WriteLine($"  {text}");
            }
        }
    }
}

// Stand-in for the phone platform's XAML parser behind Application.LoadComponent: creates the
// elements, sets the attributes the stand-in types have, hooks events and applies x:Uid strings.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Windows.ApplicationModel.Resources;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;

namespace Device
{
    internal static class XamlReader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] Namespaces = { "Windows.UI.Xaml.Controls", "Windows.UI.Xaml.Media.Imaging", "Windows.UI.Xaml.Media", "Windows.UI.Xaml" };
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Reads ms-appx:///X.xaml from the app's output folder onto the component.</summary>
        public static void Load(object component, Uri uri)
        {
            var root = XDocument.Load(Path.Combine(AppContext.BaseDirectory, uri.AbsolutePath.TrimStart('/'))).Root;
            Apply(component, root, component);
        }

        private static void Apply(object target, XElement element, object component)
        {
            var type = target.GetType();
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName, value = attribute.Value;
                if (attribute.Name.Namespace == X)
                {
                    if (name == "Name") { type.GetProperty("Name")?.SetValue(target, value); component.GetType().GetField(value, Members)?.SetValue(component, target); }
                    if (name == "Uid")
                        foreach (var s in ResourceLoader.Strings.Where(s => s.Key.StartsWith(value + ".")))
                            Set(target, s.Key.Substring(value.Length + 1), s.Value);
                    continue;
                }
                // Attached properties such as Grid.Row, attributes in other namespaces and values
                // in braces are skipped in this stub, while the platform parser applies them and
                // evaluates the markup extensions.
                if (attribute.Name.Namespace != XNamespace.None || name.Contains('.') || value.StartsWith("{")) continue;
                var handler = type.GetEvent(name);
                if (handler != null)
                    handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, component, component.GetType().GetMethod(value, Members)));
                else
                    Set(target, name, value);
            }
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName.Contains('.'))
                {
                    var property = type.GetProperty(child.Name.LocalName.Split('.')[1]);
                    foreach (var item in child.Elements())
                        if (property != null && Create(item, component) is object created) property.SetValue(target, created);
                }
                else if (Create(child, component) is object created)
                    ((DependencyObject)target).AddChild(created);
            }
        }

        private static object Create(XElement element, object component)
        {
            var ns = element.Name.NamespaceName;
            var type = ns.StartsWith("using:")
                ? component.GetType().Assembly.GetType(ns.Substring(6) + "." + element.Name.LocalName)
                : Namespaces.Select(n => typeof(XamlReader).Assembly.GetType(n + "." + element.Name.LocalName)).FirstOrDefault(t => t != null);
            // In this stub, an element whose type is not found is dropped along with its children,
            // where the platform parser raises a parse error.
            if (type == null) return null;
            var created = Activator.CreateInstance(type);
            Apply(created, element, component);
            return created;
        }

        private static void Set(object target, string name, string value)
        {
            var property = target.GetType().GetProperty(name);
            if (property == null || !property.CanWrite) return;
            var t = property.PropertyType;
            object converted =
                t == typeof(string) || t == typeof(object) ? value :
                t == typeof(double) ? double.Parse(value, CultureInfo.InvariantCulture) :
                t == typeof(bool) ? bool.Parse(value) :
                t.IsEnum ? Enum.Parse(t, value, true) :
                t == typeof(Thickness) ? ParseThickness(value) :
                t == typeof(Brush) ? new SolidColorBrush(ParseColor(value)) :
                t == typeof(ImageSource) ? new BitmapImage(new Uri("ms-appx:///" + value.TrimStart('/'))) :
                null;
            // In this stub, values of types not listed above, and names with no writable property,
            // are left unset, where the platform converts such values or reports a parse error.
            if (converted != null) property.SetValue(target, converted);
        }

        private static Thickness ParseThickness(string value)
        {
            var n = value.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
        }

        private static Color ParseColor(string value)
        {
            if (value.StartsWith("#"))
            {
                var hex = value.Substring(1);
                var argb = uint.Parse(hex.Length == 6 ? "FF" + hex : hex, NumberStyles.HexNumber);
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            var named = System.Drawing.Color.FromName(value);
            return Color.FromArgb(named.A, named.R, named.G, named.B);
        }
    }
}

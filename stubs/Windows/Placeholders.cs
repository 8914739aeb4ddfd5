// Stand-in placeholders: namespaces of the phone platform that the app imports and calls nothing
// from get one empty type each, so that their using directives compile.
namespace Windows.UI.Xaml.Controls.Primitives { public class Popup { } }
namespace Windows.UI.Xaml.Data { public enum BindingMode { OneWay } }
namespace Windows.UI.Xaml.Interop { public struct TypeName { } }
namespace Windows.UI.Xaml.Documents { public class Run { } }
namespace Windows.UI.Xaml.Media.Animation { public class Storyboard { } }
namespace Windows.UI.Text { public static class FontWeights { } }
namespace Windows.UI.Input { public class PointerPoint { } }
namespace Windows.UI.Input.Inking { public class InkManager { } }
namespace Windows.UI.ViewManagement { public class StatusBar { } }
namespace Windows.Globalization.NumberFormatting { public class DecimalFormatter { } }
namespace Windows.Foundation.Collections { public enum CollectionChange { Reset } }
namespace Windows.Foundation.Metadata { public static class ApiInformation { } }
namespace Windows.ApplicationModel { public class Package { } }
namespace Windows.ApplicationModel.DataTransfer { public class DataPackage { } }
namespace Windows.Web.Http { public struct HttpProgress { } }

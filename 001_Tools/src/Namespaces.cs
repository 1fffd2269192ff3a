// Namespaces that callers only import (using); each holds no public type.
namespace Tools.Collections { internal static class NamespaceDoc { } }
namespace Tools.Linq { internal static class NamespaceDoc { } }
namespace Tools.Converting { internal static class NamespaceDoc { } }
namespace Tools.ConvertObjects.Binding { internal static class NamespaceDoc { } }
namespace Tools.Device.EuroReg.Krio { internal static class NamespaceDoc { } }
namespace Tools.Windows.Forms.Properties.Configurations { internal static class NamespaceDoc { } }

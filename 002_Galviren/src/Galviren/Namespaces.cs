// Namespaces that files only import (using); none holds a type.
namespace Galviren.Controls { }
namespace Galviren.Dataset { }
namespace Galviren.DataAdapters { }
namespace Galviren.Database { }
namespace Galviren.Schema { }
namespace Galviren.ServiceModel { }
namespace Galviren.Core.Logging { }

// Stand-in for the contact manager's .NET API; it is not the real product. The add-in imports
// these namespaces but uses none of their types; a namespace exists in an assembly only while it
// holds a public type, so each holds one empty class.
namespace Act.Framework.Activities
{
    public class ActivitiesNamespace { }
}

namespace Act.Framework.ComponentModel
{
    public class ComponentModelNamespace { }
}

namespace Act.Framework.Entities
{
    public class EntitiesNamespace { }
}

namespace Act.Framework.InfoCenter
{
    public class InfoCenterNamespace { }
}

namespace Act.Shared
{
    public class SharedNamespace { }
}

namespace Act.Shared.Collections
{
    public class CollectionsNamespace { }
}

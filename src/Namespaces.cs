// Core.cs imports these namespaces, and nothing of the core lives in them. A namespace exists
// once it is declared, even empty, which is all a using directive needs.

namespace PelviMex.Exceptions
{
}

namespace PelviMex.IO
{
}

namespace PelviMex.SystemProcess
{
}

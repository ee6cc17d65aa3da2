// Namespaces that using lines of the query side name and nothing else declares.
namespace Mirodor.Application.Query.Extensions { }
namespace Mirodor.Application.Query.Mapping { }
namespace Mirodor.Application.Query.Dtos.Record { }

// Stand-in for the Microsoft Office Excel interop assembly, which no package registry here serves.
// Form1.Handlers.cs names its namespace in a using directive and calls none of its members, so the
// namespace alone is all that is needed.
namespace Microsoft.Office.Interop.Excel
{
}

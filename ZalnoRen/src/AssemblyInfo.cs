// The tests read the kit's internal models (saved sessions, reports) back.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("General.Tests")]

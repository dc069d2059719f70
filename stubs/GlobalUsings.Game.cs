// Stand-in for SQLite4Unity3d's type names in src/: aliases to sqlite-net-pcl, and the namespaces src/ only imports.
// Compiled into src/Program.csproj, not Stubs: a namespace with no types is seen only in its own compilation.
global using SQLiteConnection = SQLite.SQLiteConnection;
global using SQLiteOpenFlags = SQLite.SQLiteOpenFlags;
global using TableMapping = SQLite.TableMapping;
global using PrimaryKeyAttribute = SQLite.PrimaryKeyAttribute;
global using IndexedAttribute = SQLite.IndexedAttribute;

namespace SQLite4Unity3d { }
namespace Unity.VisualScripting.FullSerializer { }
namespace PluginUtilities { }
namespace Miscs { }
namespace ExitGames.Client.Photon.StructWrapping { }
namespace UnityEngine.Playables { }

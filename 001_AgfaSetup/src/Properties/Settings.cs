using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using AgfaSetup.Annotations;

namespace AgfaSetup.Properties
{
	internal sealed partial class Settings
	{	
	}
}

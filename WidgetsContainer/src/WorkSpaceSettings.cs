using System.Collections.Generic;
using Predefine.Domains.Infrastructure.ConfigData;

namespace WidgetsContainer
{
	/// <summary>
	/// The workspaces the user has saved and the one opened last, kept in the config store under the type's
	/// name.
	/// </summary>
	public class WorkSpaceSettings : ConfigJsonData
	{
		public string Last { get; set; }

		public List<string> AllWorkSpace { get; } = new List<string>();
	}
}

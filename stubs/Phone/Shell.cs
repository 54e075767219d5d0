// Stand-in for the phone's Microsoft.Phone.Shell tiles. The phone stand-in pins the tiles, the first one
// being the application tile; each tile keeps what Update gives it, and a property left unset keeps the
// tile's earlier value.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
	public class StandardTileData
	{
		public int? Count { get; set; }
		public string BackContent { get; set; }
		public Uri BackBackgroundImage { get; set; }
	}

	public class ShellTile
	{
		internal static readonly List<ShellTile> Pinned = new List<ShellTile>();

		internal ShellTile(Uri navigationUri)
		{
			NavigationUri = navigationUri;
		}

		public static IEnumerable<ShellTile> ActiveTiles
		{
			get { return Pinned; }
		}

		public Uri NavigationUri { get; private set; }

		internal StandardTileData Data { get; } = new StandardTileData();

		public void Update(StandardTileData data)
		{
			Data.Count = data.Count ?? Data.Count;
			Data.BackContent = data.BackContent ?? Data.BackContent;
			Data.BackBackgroundImage = data.BackBackgroundImage ?? Data.BackBackgroundImage;
		}
	}
}

// Stand-in for the editor's asset manager: answers from the asset's file below a root folder the host sets.
using System;
using System.Collections.Generic;
using System.IO;

namespace Elravo.Models.Assets.Tools
{
	public static class AssetManager
	{
		private static readonly Dictionary<string, FileCategory.Names> sCategoriesByExtension = new Dictionary<string, FileCategory.Names>(StringComparer.OrdinalIgnoreCase)
		{
			{ ".png", FileCategory.Names.Image }, { ".jpg", FileCategory.Names.Image }, { ".jpeg", FileCategory.Names.Image },
			{ ".gif", FileCategory.Names.Image }, { ".bmp", FileCategory.Names.Image },
			{ ".wav", FileCategory.Names.Audio }, { ".mp3", FileCategory.Names.Audio }, { ".ogg", FileCategory.Names.Audio },
			{ ".mp4", FileCategory.Names.Video }, { ".avi", FileCategory.Names.Video },
			{ ".txt", FileCategory.Names.Document }, { ".pdf", FileCategory.Names.Document }
		};

		/// <summary>
		/// The folder the assets' files are kept in; the working folder while it is not set.
		/// </summary>
		public static string RootFolder { get; set; }

		/// <summary>
		/// The file's size in bytes; 0 when the file is missing.
		/// </summary>
		public static long GetFileSize(Asset aAsset)
		{
			FileInfo file = new FileInfo(GetFullFilePath(aAsset));
			return file.Exists ? file.Length : 0;
		}

		/// <summary>
		/// The file's path relative to the root folder, with '/' between folders.
		/// </summary>
		public static string GetRepositoryKey(Asset aAsset)
		{
			return aAsset.FileName.Replace('\\', '/');
		}

		public static string GetFullFilePath(Asset aAsset)
		{
			return System.IO.Path.GetFullPath(System.IO.Path.Combine(RootFolder ?? string.Empty, GetRepositoryKey(aAsset)));
		}

		/// <summary>
		/// From the file's extension; null when it is no known kind.
		/// </summary>
		public static FileCategory GetCategory(Asset aAsset)
		{
			FileCategory.Names category;
			return sCategoriesByExtension.TryGetValue(System.IO.Path.GetExtension(aAsset.FileName), out category) ? new FileCategory(category) : null;
		}

		public static AssetState GetState(Asset aAsset)
		{
			return File.Exists(GetFullFilePath(aAsset)) ? AssetState.Present : AssetState.Missing;
		}
	}
}

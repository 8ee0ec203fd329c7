using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Yandex.Disk.WP.Elements;


namespace Yandex.Disk.WP.Storage
{
	/// <summary>
	/// Управляет кэшем приложения.
	/// </summary>
	public static class Cache
	{
		/// <summary>
		/// Папка кэша приложения.
		/// </summary>
		public static StorageFolder Folder 
			= ApplicationData.Current.LocalCacheFolder;
		
		/// <summary>
		/// Создает папки кэша.
		/// </summary>
		public async static void Init()
		{
			// OpenIfExists lets Init run on every start without failing when the thumbnail folder
			// already exists.
			await Folder.CreateFolderAsync(CacheFolders.LocalThumbs,
				CreationCollisionOption.OpenIfExists);
			await Temp.Init();
		}
		
		/// <summary>
		/// Существует ли папка в основном кэше хранилища.
		/// </summary>
		/// <param name="name">Имя папки.</param>
		/// <returns>Результат проверки.</returns>
		public async static Task<bool> ExistsFolderRoot(string name)
		{
			return await LocalStorage.ExistsFolder(Folder, name);
		}

		/// <summary>
		/// Существует ли файл.
		/// </summary>
		/// <param name="folderPath">Путь папки от корня кэша, например, Temp.</param>
		/// <param name="fileName">Имя файла.</param>
		/// <returns>Результат проверки.</returns>
		public async static Task<bool> ExistsFile(string folderPath, string fileName)
		{
			// GetFolderAsync throws rather than returning false when folderPath does not exist.
			var folder = await Folder.GetFolderAsync(folderPath);
			var list = await folder.GetFilesAsync();
			// Name comparison is ordinal and case-sensitive.
			return list.Any(e => e.Name == fileName);
		}

		/// <summary>
		/// Очищает все внутреннее хранилище кэша.
		/// </summary>
		public async static Task Clear()
		{
			var list = await Folder.GetFoldersAsync();
			foreach (var e in list)
			{
				// The thumbnail folder survives clearing; only the other subfolders are deleted
				// permanently, bypassing any recycle bin.
				if (e.Name != CacheFolders.LocalThumbs)
					await e.DeleteAsync(StorageDeleteOption.PermanentDelete);
			}
			// Temp is cleared separately after the subfolders are deleted.
			await Temp.Clear();
		}

		/// <summary>
		/// Размер кэша.
		/// </summary>
		public async static Task<ulong> Size()
		{
			var size = await LocalStorage.GetFolderContentSize(Folder);
			var list = await Folder.GetFoldersAsync();
			foreach (var e in list)
			{
				// Thumbnails are skipped here just as Clear skips them, so the size reported is
				// what clearing would free.
				if (e.Name != CacheFolders.LocalThumbs)
					size += await LocalStorage.GetFolderSize(e);	
			}
			size += await Temp.Size();
			return size;
		}
	}
}

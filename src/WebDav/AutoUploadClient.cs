/*
 * Uploads local photo files to the WebDav server's photostream folder and reads or writes the
 * account's autoupload setting. AutoUpload takes the file's size, MD5 and SHA-256 and a
 * timestamp-based name, then asks the server for that target's upload status. Only a 202 or 302
 * reply passes control to Upload, which resumes the PUT from the offset that a HEAD check reports.
 * The settings pair sends PROPFIND and PROPPATCH to the server folder. Exceptions are swallowed
 * and reported as false or an empty string.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Windows.Storage;
using Windows.Web.Http;
using Windows.Web.Http.Headers;
using WebDav;
using Yandex.Disk.WP.Portable.Elements;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.AlriRia;
using Yandex.Disk.WP.Utils;
using HttpResponseMessage = Windows.Web.Http.HttpResponseMessage;

namespace WebDav
{
	public static class AutoUploadClient
	{

		public static string PhotoDirName = "Фотокамера";
		/// <summary>
		/// Remote folder for uploads, used both for the PUT target and for the HEAD offset check,
		/// so the two must stay in step.
		/// </summary>
		private const string path = "/photostream/";
		public delegate void Callback(NetResult nr);

		public static async Task<bool> AutoUpload(StorageFile pic, Callback stopCallback)
		{
			try
			{
				var props = await pic.GetBasicPropertiesAsync();
				ulong fileLen = props.Size;
				string md5 = await StreamHelpers.GetMD5(pic);
				string sha256 = await StreamHelpers.GetSHA256(pic);
				// The name comes only from the item date and extension, so two files with the same
				// timestamp and extension map to the same remote path.
				string ufileName = await GetAutouploadName(pic);
				string uNewPath = WebDavData.Server + Path.Combine(path, ufileName);


				var ulf = await BWebDav.GetUploadingFileStatus(uNewPath, fileLen, md5, sha256);

				// 201 and 409 return true without uploading. Only 202 and 302 fall through to the
				// PUT, which uses the Location returned by the status check.
				switch ((int)ulf.Status)
				{
					case 201: // processing
						return true;
					case 202:
					case 302: // upload
						break;
					case 409: // conflict
						return true;
					case 507: //too long
						if (stopCallback != null)
							stopCallback.Invoke(new NetResult("507", false));
						return false;
					default:
						return false;
				}

				return await Upload(pic, ulf.Location, fileLen, md5, sha256);
			}
			catch (FileNotFoundException)
			{
				//file is deleted
				return true;
			}
			catch (WebException)
			{
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}


		public static async Task<bool> Upload(StorageFile file, Uri uri, ulong fileLen, string md5, string sha256)
		{
			try
			{
				// The returned offset is where the PUT resumes, so 0 sends the whole file.
				long startByte = await BWebDav.HeadFile(await GetAutouploadName(file), path, md5, (long)fileLen, true, false);

				var httpClient = BWebDav.CreateHttpClientE();

				if (sha256 != string.Empty)
					httpClient.DefaultRequestHeaders["Sha256"] = sha256;
				httpClient.DefaultRequestHeaders["X-Yandex-Target-MD5"] = md5;
				httpClient.DefaultRequestHeaders["Expect"] = "100-continue";

				var imageStream = await file.OpenReadAsync();

				using (var fileStream = imageStream)
				{
					var rangeFrom = (ulong) startByte;
					var ssubStream = fileStream.GetInputStreamAt(rangeFrom);

					var data = new HttpStreamContent(ssubStream);

					// For fileLen 1000 and startByte 400, the range is 400-999/1000 and the length
					// is 600, which matches the substream that starts at byte 400.
					data.Headers.ContentRange = new HttpContentRangeHeaderValue(rangeFrom, fileLen - 1, fileLen);
					data.Headers.ContentLength = fileLen - (ulong) startByte;

					using (var response = await httpClient.PutAsync(uri, data))
					{
						return (response != null && response.IsSuccessStatusCode);
					}
				}
			}
			catch (OperationCanceledException)
			{
				// A cancelled or timed-out send is tried again.
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static async Task<string> GetAutouploadName(StorageFile pic)
		{
			var fileProperties = await pic.GetBasicPropertiesAsync();
			// The extension is upper-cased, so photo.jpeg gives .JPEG, and a name without an
			// extension gets .JPG.
			string ext = Path.GetExtension(pic.Name).ToUpper();
			if (ext == string.Empty)
				ext = ".JPG";

			return fileProperties.ItemDate.ToString("yyyy-MM-dd HH-mm-ss") + ext;
		}

		public static async Task<string> GetAutouploadSettings()
		{
			try
			{
				var mClient = BWebDav.CreateWebClientE();
				mClient.Headers["Depth"] = "0";

				var propfindTask = mClient.UploadStringTaskAsync(WebDavData.ServerFolder + "/", "PROPFIND",
					DavData.clientsettings);

				// If the request faults, the await throws and the catch below leaves the
				// empty-string result.
				await TaskEx.WhenAll(propfindTask);

				if (propfindTask.Exception == null)
				{
						var ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(propfindTask.Result));
						var serializer = new XmlSerializer(typeof (Root));
						var root = (Root) serializer.Deserialize(ms);
						// Depth 0 limits the reply to the folder itself, so only the first
						// response is read, and a missing autoupload value becomes an empty
						// string.
						var prop = root.Responses[0].propstat.prop;
						return prop.photostream.autoupload == null ? String.Empty : prop.photostream.autoupload;
					}
			}
			catch (Exception)
			{
			}
			return String.Empty;
		}


		public static void SetAutouploadSettings(string data)
		{
			try
			{
				if (NetHelpers.IsConnected())
				{
					var mClient = BWebDav.CreateWebClientE();

					// The task is not awaited, so the method returns before the PROPPATCH finishes
					// and nothing here sees its result. When offline, nothing is sent.
					mClient.UploadStringTaskAsync(
						WebDavData.ServerFolder + "/",
						"PROPPATCH",
						DavData.AutoUploadSettings(data));
				}
			}
			catch (Exception)
			{
			}
		}
	}
}

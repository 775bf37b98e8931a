/*
 * Finds the desktop tool's newest release, its release note and a set of documents by asking a
 * document server for every file listed under one sales code, then downloads them to local
 * folders; it also checks for the FTDI USB driver and starts installers. IsNewerDSTAvailableAsync
 * fills the three shared record fields that the release-note, DST and IOM downloads then read, so
 * it has to run before them. Each download sends every property of a record as a query parameter
 * to the same endpoint and saves the reply under the record's file name.
 */
using DriveSupport;
using FTD2XX_NET;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Jaltelio.DST.Build;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Content;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Framework.Storage;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Services.Storage;

namespace Jaltelio.DST.Services.Domain.Services
{
	[Export(typeof(IExternalSoftwareServices), AsSelf = true, LifeStyle = ComponentLifeStyle.Singleton)]
	public class ExternalSoftwareServices : IExternalSoftwareServices, ILoggable
	{
		private static readonly string _dstInstallationFolder = "DST installation";
		private static readonly string _iomDownloadFolder = "IOM documents";
		/// <summary>
		/// The trailing "{0}" is filled by string.Format with an endpoint name, so "GetDocuments"
		/// gives the server URL followed by GetDocuments.
		/// </summary>
		private static string _baseUrl => Settings.SettingsRoot<ApplicationSettings>._.DocumentServerUrl + "{0}";

		[Import(true)]
		private readonly IStorageServices _storageServices;
		[Import(true)]
		private readonly IContentServices _contentServices;
		private List<dynamic> _iomFileRecords;
		private dynamic _zipFileRecord;
		private dynamic _releaseNoteRecord;
		/// <summary>
		/// Reads a named property by reflection and casts it to string, which works on the
		/// anonymous objects built in LoadFileInformationListAsync, where dynamic member access
		/// would not.
		/// </summary>
		private Func<dynamic, string, string> GetDynamicVal = (d, v) => (string)d.GetType().GetProperty(v).GetValue(d, null);


		public ExternalSoftwareServices()
		{
		}

		
		/// <summary>
		/// Any failure, such as no connection, no zip record or a revision that is not a valid
		/// version, gives false. If the product is at 2.3.1 and the server has publRev "2.4", the
		/// result is true.
		/// </summary>
		public async Task<bool> IsNewerDSTAvailableAsync()
		{
			try
			{
				await PopulateFileRecordsFromTpiAsync();

				var current = Version.Parse(BuildInfo.ProductVersion);
				var remote = Version.Parse(GetDynamicVal(_zipFileRecord, "publRev"));
				return remote > current;
			}
			catch
			{
				return false;
			}

		}


		private async Task PopulateFileRecordsFromTpiAsync()
		{
			// Unanchored: it matches names such as "DST Release Note 2.4.pdf", with at least one
			// character before "Release" and at least one between "Note" and ".pdf".
			var regex = new Regex(".+Release\\sNote.+\\.pdf");
			var fileRecords = await LoadFileInformationListAsync("DST 001", false);
			_releaseNoteRecord = fileRecords.FirstOrDefault(d => regex.IsMatch(GetDynamicVal(d, "fileName"))); 
			_zipFileRecord = fileRecords.FirstOrDefault(d => GetDynamicVal(d, "fileName").Contains(".zip"));
			// These records are the ones DownloadLatestIomAsync downloads side by side.
			_iomFileRecords = fileRecords.Where(f => f.categoryId == "1").ToList();
		}

		public async Task OpenReleaseNoteAsync()
		{
			var url = string.Format(_baseUrl, "GetPDFByteArray");

			var uriBuilder = new UriBuilder(url);
			var queryString = HttpUtility.ParseQueryString(uriBuilder.Query);

			// Every record property becomes a query parameter, so the server receives fileName,
			// physDocDd, publNo, publRev and categoryId.
			foreach (PropertyDescriptor entry in TypeDescriptor.GetProperties(_releaseNoteRecord))
			{
				string value = entry.GetValue(_releaseNoteRecord);
				queryString.Add(entry.Name, value);
			}
			uriBuilder.Query = queryString.ToString();

			var zipClient = new WebClient();
			var folder = _storageServices.GetContentRootFolder().GetDirectory("Documents").Ensure();
			// The file name is read back from the query collection, and any plus signs in it are
			// turned into spaces.
			var fileName = Path.Combine(folder.FullName, queryString["fileName"].Replace("+", " "));

			// When the download succeeds, the file is opened with the shell's default handler for
			// its type; an error or a cancellation is only logged.
			zipClient.DownloadFileCompleted += (object s, AsyncCompletedEventArgs e) =>
			{
				if (e.Error != null || e.Cancelled)
				{
					this.LogError($"Failed to download the release note: \"{fileName}\". Reason: {e.Error?.Message ?? "cancelled"}");
					return;
				}
				new Process { StartInfo = new ProcessStartInfo(fileName) { UseShellExecute = true } }.Start();
			};

			try
			{
				// Empties the Documents folder first so that older release notes do not pile up.
				new DirectoryInfo(folder.FullName).GetFiles().ToList().ForEach(f =>
				{
					try 
					{
						f.Delete();
					}
					catch
					{
						/// The file is opened. Does not matter since its overwritten when downloaded.
					}
				});

				zipClient.DownloadFileAsync(uriBuilder.Uri, fileName);
			}
			finally
			{
				zipClient.Dispose();
			}
		}

		public async Task<string> DownloadLatestDstAsync(IProgress<int> progress, CancellationToken ct)
		{
			// Uses the zip record that IsNewerDSTAvailableAsync loaded, and by default the
			// download empties this folder before it saves the archive.
			var folder = _storageServices.GetDynamicContentRootFolder().GetDirectory(_dstInstallationFolder).Ensure();
			var zipFilePath = await DownloadTpiFilesAsync(_zipFileRecord, folder, progress, ct);
			ZipFile.ExtractToDirectory(zipFilePath, folder.FullName);
			// Expects the archive to hold an executable named like the archive itself, so
			// "DST_2.4.zip" leads to "DST_2.4.exe" in the same folder.
			var executablePath = Path.Combine(folder.FullName, string.Format("{0}.exe", Path.GetFileNameWithoutExtension(zipFilePath)));
			return executablePath;
		}

		public async Task DownloadLatestIomAsync()
		{
			var folder = _storageServices.GetDynamicContentRootFolder().GetDirectory(_iomDownloadFolder).Ensure();
			// The downloads run side by side: the folder is emptied once, here, not by each of them.
			new DirectoryInfo(folder.FullName).GetFiles().ForEach(f =>
			{
				try
				{
					f.Delete();
				}
				catch
				{
					/// The file is opened. Does not matter since its overwritten when downloaded.
				}
			});
			// The record is dynamic, and so would be the call's result: typed as the download's task, it is awaited below.
			var tasks = _iomFileRecords.Select(f => Task.Run(() => (Task<string>)DownloadTpiFilesAsync(f, folder, emptyFolder: false)));
			await Task.WhenAll(tasks);
		}
		

		/// <summary>
		/// Turns WebClient's event-based download into an awaitable one by polling flags that the
		/// event handlers set, and returns the saved file's path.
		/// </summary>
		private async Task<string> DownloadTpiFilesAsync(dynamic fileRecord, DirectoryInfo folder, IProgress<int> progress = null, CancellationToken ct = default, bool emptyFolder = true)
		{
			long bytesRecived = 0;
			long totalByteToRecive = 0;
			var url = string.Format(_baseUrl, "GetPDFByteArray");
			var uriBuilder = new UriBuilder(url);
			var queryString = HttpUtility.ParseQueryString(uriBuilder.Query);

			foreach (PropertyDescriptor entry in TypeDescriptor.GetProperties(fileRecord))
			{
				string value = entry.GetValue(fileRecord);
				queryString.Add(entry.Name, value);
			}
			uriBuilder.Query = queryString.ToString();

			var webClient = new WebClient();
			try
			{
				// The byte counters written here are what the polling loop below compares to
				// detect a stalled download.
				webClient.DownloadProgressChanged += (object s, DownloadProgressChangedEventArgs e) =>
				{
					bytesRecived = e.BytesReceived;
					totalByteToRecive = e.TotalBytesToReceive;
					progress?.Report(e.ProgressPercentage);
				};

				var fileName = Path.Combine(folder.FullName, queryString["fileName"].Replace("+", " "));
				if (emptyFolder)
				{
					new DirectoryInfo(folder.FullName).GetFiles().ForEach(f =>
					{
						try
						{
							f.Delete();
						}
						catch
						{
							/// The file is opened. Does not matter since its overwritten when downloaded.
						}
					});
				}

				bool isDownloading = true;
				Exception downloadError = null;
				// Marks the end of the download and keeps any error, which is rethrown once the
				// loop has finished.
				Action<object, AsyncCompletedEventArgs> onDownlaodCompleted = (object s, AsyncCompletedEventArgs e) =>
				{
					downloadError = e.Error;
					isDownloading = false;
				};
				webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(onDownlaodCompleted);

				webClient.DownloadFileAsync(uriBuilder.Uri, fileName);

				// Counts the consecutive one-second checks in which no new bytes arrived and
				// resets the count on any progress. The download is aborted after 31 such checks,
				// and a cancellation is noticed within about a second.
				int bytesRecivedPauseCount = 0;
				while(isDownloading)
				{
					var preBytesRecived = bytesRecived;
					await Task.Delay(TimeSpan.FromSeconds(1));
					bytesRecivedPauseCount = bytesRecived == preBytesRecived ? bytesRecivedPauseCount + 1 : 0;
					if(bytesRecivedPauseCount > 30 || ct.IsCancellationRequested)
					{
						webClient.CancelAsync();
						webClient.Dispose();
						// A cancellation surfaces as OperationCanceledException, while a stall
						// surfaces as a plain Exception.
						throw ct.IsCancellationRequested ? new OperationCanceledException() : new Exception();
					}
				}

				if (downloadError != null)
				{
					throw downloadError;
				}

				return fileName;
			}
			finally
			{
				webClient.Dispose();
			}
		}


		private async Task<List<dynamic>> LoadFileInformationListAsync(string salesCode, bool oldEditions)
		{
			// Posts a JSON sales-code search, with ShowOldEditions both inside the search
			// arguments and at the top level, and reads the whole reply synchronously.
			var url = string.Format(_baseUrl, "GetDocuments");
			var content = new Dictionary<string, dynamic>
			{
				["searchArguments"] = new Dictionary<string, dynamic>
				{
					["SearchType"] = "SalesCodeSearch",
					["ShowOldEditions"] = oldEditions,
					["SalesCode"] = new Dictionary<string, string>
					{
						["SalesCode"] = salesCode
					}
				},
				["ShowOldEditions"] = oldEditions
			};
			var data = JsonConvert.SerializeObject(content);
			var webRequest = WebRequest.Create(url);
			webRequest.ContentType = "application/json";
			webRequest.Method = "POST";

			using (var sw = new StreamWriter(webRequest.GetRequestStream()))
			{
				sw.Write(data);
				sw.Close();

				using (HttpWebResponse httpResponse = (HttpWebResponse)webRequest.GetResponse())
				using (var sr = new StreamReader(httpResponse.GetResponseStream()))
				{
					var json = sr.ReadToEnd();
					var response = JsonConvert.DeserializeObject<List<dynamic>>(json);
					// Maps the server's upper-case fields to short property names, which later
					// become the query parameter names of the download requests.
					var result = response.Select(o => new
					{
						fileName = o["FILE_NAME"],
						physDocDd = o["PHYS_DOC_ID"],
						publNo = o["PUBL_NO"],
						publRev = o["PUBL_REV"],
						categoryId = o["Category"]["ID"],
					}).ToList<dynamic>();
					return result;
				}
			}
		}	
		
		internal static bool IsClassicDriverInstalled()
		{
			// Looks under the system folder's DriverStore\FileRepository, for example
			// C:\Windows\System32\DriverStore\FileRepository, for any folder whose path contains
			// "ftdibus"; the match is case-sensitive.
			var driverPath = Path.Combine(Environment.SystemDirectory, "DriverStore", "FileRepository");
			var directoryNames = Directory.GetDirectories(driverPath);
			return directoryNames.Where(f => f.Contains("ftdibus")).Any();
		}

		internal static bool IsUsbConverterConnected()
		{
			uint deviceCount = 0;
			// True only when the FTDI library call returns FT_OK and reports at least one device.
			return new FTD2XX_NET.FTDI().GetNumberOfDevices(ref deviceCount) == FTD2XX_NET.FTDI.FT_STATUS.FT_OK && deviceCount > 0;
		}


		public async Task InstallDstAsync(string path)
		{
			// Starts the installer and returns without waiting for it; the method contains no
			// await, so it completes synchronously.
			Process.Start(path);
		}

		public async Task<bool> IsFtdiInstalledAsync()
		{
			// Either a driver folder in the store or a connected FTDI device counts as installed.
			return IsClassicDriverInstalled() || IsUsbConverterConnected(); 
		}

		public async Task InstallFtdiDriversAsync()
		{
			// Runs the driver setup executable that ships in the "Resources" content directory.
			Process.Start(Path.Combine(_contentServices.GetContentDirectory("Resources").ToString(), "CDM212364_Setup.exe"));
		}

	}
}

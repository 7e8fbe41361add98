/*
 * Downloads files asynchronously with WebClient and hands the results back to the caller's thread
 * through a queue. Download joins a relative name onto remotePath and localPath. DownloadFile
 * creates the target folder and starts the transfer. The WebClient events update the shared
 * progress fields and, on completion, record a DownErrCode, unzip if asked, and append the
 * DownloadInfo to doneTasks. ProcessTasks, polled by the owner, drains that queue and runs each
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ComponentModel;
using System.IO;

namespace mmo
{
	public class DownloadInfo
	{
		// 下载地址
		public string url;
		// 要保存为
		public string localFile;
		// 回调函数
		public DownloadResultHandler callback = null;
		// 回调参数
		public object param = null;
		// 下载结果
		public DownErrCode result = DownErrCode.Invalid;
		// ZIP模式,表示url是ZIP文件,下载完成后自动解压到localFile中
		public bool zipMode = false;
	}

	// 资源下载器
	public class Downloader
	{
		// 累计下载字节数
		public long bytesDown;
		// 下载进度,百分比
		public int progress;
		// 下载地址的根路径,file://ip/ 这样的格式
		public string remotePath;
		// 本地保存的根目录
		public string localPath;

		// 已完成的任务
		private List<DownloadInfo> doneTasks = new List<DownloadInfo>();

		// 执行回调,因为完成回调的时候那还是工作线程,不能直接调用,所以要排队挨个执行
		public void ProcessTasks()
		{
			// Each pass peeks at the head under the lock but runs the callback outside it, so
			// completion handlers can keep adding meanwhile. The entry is removed in finally, so a
			// throwing callback is not run twice, though its exception ends this call.
			while (true)
			{
				DownloadInfo task;
				lock (doneTasks)
				{
					if (doneTasks.Count == 0)
						break;
					task = doneTasks[0];
				}
				try
				{
					task.callback(task);
				}
				finally
				{
					lock (doneTasks)
					{
						doneTasks.RemoveAt(0);
					}
				}
			}
		}

		// fileName下载的相对路径,相对于remotePath
		public void Download(string fileName, DownloadResultHandler callbackFunc, object param, bool bZipFile)
		{
			DownloadFile(remotePath + fileName, localPath + fileName, callbackFunc, param, bZipFile);
		}
		
		private void DownloadFile(string url, string localFile, DownloadResultHandler callbackFunc, object param, bool bZipFile)
		{
			Console.WriteLine("begin download");

			// 创建不存在的目录
			int lastSep = localFile.LastIndexOf('/');
			// localFile must contain '/'; otherwise LastIndexOf gives -1 and Substring throws
			// before any download starts.
			string localFilePath = localFile.Substring(0, lastSep);
			System.IO.Directory.CreateDirectory(localFilePath);

			// 启动异步下载
			DownloadInfo di = new DownloadInfo();
			di.url = url;
			di.localFile = localFile;
			di.callback = callbackFunc;
			di.param = param;
			di.zipMode = bZipFile;

			// 清0进度信息
			bytesDown = 0;
			// These two fields are shared by every download, so they show whichever transfer
			// reported last.
			progress = 0;

			try
			{
				WebClient client = new WebClient();
				client.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadCompleted);
				client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
				// The query suffix changes every minute, so caches see a new URL. In zip mode both
				// the URL and the saved file get ".zip", which DownloadCompleted expects when it
				// unzips.
				client.DownloadFileAsync(
					new Uri(url + (di.zipMode ? ".zip" : "") + "?" + DateTime.Now.ToString("yyyyMMddHHmm")),
					localFile + (di.zipMode ? ".zip" : ""),
					di);
			}
			catch (System.Net.WebException webEx)
			{
				Console.WriteLine(webEx.ToString());
				//check for a common reason for this exception
				if (webEx.Status == WebExceptionStatus.ConnectFailure)
				{
					Console.WriteLine("Are you behind a firewall?  If so, go through the proxy server.");
				}
				di.result = DownErrCode.BeginAsyncFail;
				lock (doneTasks)
				{
					doneTasks.Add(di);
				}
			}
		}
		
		// 文件下载的进度回调
		void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			bytesDown = e.BytesReceived;
			progress = e.ProgressPercentage;
		}

		// 文件下载结束回调
		private void DownloadCompleted(object sender, AsyncCompletedEventArgs e)
		{
			DownloadInfo info = e.UserState as DownloadInfo;

			if (!e.Cancelled && e.Error == null)
			{;
				Console.WriteLine("download ok. {0}", info.url);
				info.result = DownErrCode.OK;
				if (info.zipMode)
				{
					try
					{
						// Extracts into the folder of localFile and then deletes the archive; an
						// extract failure turns the OK result into CancelOrError.
						DownMgr.UnzipFile(info.localFile + ".zip", Path.GetDirectoryName(info.localFile));
						File.Delete(info.localFile + ".zip");
					}
					catch (System.Exception ex)
					{
						Console.WriteLine("unzip fail. {0} {1}", info.url, ex.ToString());
						info.result = DownErrCode.CancelOrError;
					}
				}
			}
			else
			{
				Console.WriteLine("download fail. {0}", info.url);
				info.result = DownErrCode.CancelOrError;
			}

			try
			{
				Console.WriteLine("AddTask");
				lock (doneTasks)
				{
					doneTasks.Add(info);
				}
			}
			catch (System.Exception)
			{
				Console.WriteLine("callback exception {0}", info.url);
			}

		}
	}
}

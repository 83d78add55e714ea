/*
 * Buffers log entries in a local file and uploads them as gzip. AddEntry appends prefixed lines
 * and creates the file on first use. Upload closes the file, compresses it, deletes both files and
 * passes the bytes to the send callback. A file that already exists at creation is treated as a
 * previous crash: it gets an "Unexpected close" line and is uploaded first. In the editor, each
 * entry goes straight to the callback and NeedsFlushing stays false.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.GZip;
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace Tracking
{
	public class LogFile
	{
		const int MaxCharsBeforeFlush = 40000;

		public delegate void SendCallback(byte[] data, Action onComplete);

		readonly SendCallback onUpload;
		readonly string filepath;

		StreamWriter currentFile;
		int currentEntryCount;
		int currentCharCount;
		double lastFlushTime;

		/// <summary>
		/// True once more than 60 seconds have passed since the last Upload or the count exceeds
		/// 40000 characters; the count is reset only when a new file is created.
		/// </summary>
		public bool NeedsFlushing
		{
			get
			{
				if (Utils.IsEditor) return false;
				if (Time.time - lastFlushTime > 60.0d) return true;
				return currentCharCount > MaxCharsBeforeFlush;
			}
		}

		public LogFile(string directory, string baseFilename, SendCallback onSend)
		{
			onUpload = onSend;

			string filename = string.Format("{0}.log", baseFilename);
			filepath = Path.Combine(directory, filename);

			lastFlushTime = Time.time;
		}

		public void AddEntry(string time, string userId, string type, string message, string lastSessionUserId)
		{
			if (string.IsNullOrEmpty(message))
				return;

			message = GenerateMessagePrefix(time, userId, type) + message;
			currentCharCount += message.Length;

			if (Utils.IsEditor)
			{
				var data = new UTF8Encoding().GetBytes(message);
				if (onUpload != null)
					onUpload(data, () => { });
				return;
			}

			if (currentFile == null)
				CreateFile(time, type, lastSessionUserId);

			currentFile.WriteLine(message);
			// Flushing after each line keeps the file current on disk, so CreateFile can still
			// find it after an unexpected close.
			currentFile.Flush();
		}

		public void Upload(Action onComplete)
		{
			// The timer resets even when there is nothing to upload.
			lastFlushTime = Time.time;

			if (currentFile == null)
			{
				if (onComplete != null)
					onComplete();
				return;
			}

			currentFile.Flush();
			currentFile.Close();

			byte[] data = null;
			string gzFilepath = filepath + ".gz";
			try
			{
				if (File.Exists(gzFilepath))
					File.Delete(gzFilepath);
				using (FileStream fsOut = File.Create(gzFilepath))
				using (var gzip = new GZipOutputStream(fsOut))
				using (var inputStream = File.OpenRead(filepath))
				{
					gzip.SetLevel(3);
					var buffer = new byte[4096];
					StreamUtils.Copy(inputStream, gzip, buffer);
					gzip.IsStreamOwner = true; // closing the OutputStream will also close fsOut.
				}

				// Read only after the using blocks have disposed the streams, so the gzip data is
				// complete.
				data = File.ReadAllBytes(gzFilepath);

				File.Delete(gzFilepath);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
				currentFile = null;
				if (onComplete != null)
					onComplete();
				return;
			}
			finally
			{
				// The plain log is removed whether compression succeeded or not; File.Delete does
				// not throw when a file is already gone.
				File.Delete(filepath);
				File.Delete(gzFilepath);
			}

			currentFile = null;

			if (onUpload == null)
			{
				if (onComplete != null)
					onComplete();
				return;
			}

			// onComplete runs only when the send callback invokes the action it is given.
			onUpload(data, () =>
			{
				if (onComplete != null)
					onComplete();
			});
		}

		public void Discard()
		{
			if (currentFile == null)
				return;

			currentFile.Close();
			currentFile = null;
			File.Delete(filepath);
		}

		void CreateFile(string time, string type, string lastSessionUserId)
		{
			// A leftover file gets a closing line under the previous session's user id and is
			// uploaded, which closes and deletes it before the new file is opened.
			if (File.Exists(filepath))
			{
				// we crashed last time
				currentFile = File.AppendText(filepath);
				currentFile.WriteLine(GenerateMessagePrefix(time, lastSessionUserId, type) + "Unexpected close");
				Upload(null);
			}

			currentFile = File.AppendText(filepath);
			currentEntryCount = 0;
			currentCharCount = 0;
		}

		static string GenerateMessagePrefix(string time, string userId, string type)
		{
			// For example: "[time] userid=[id] type: " followed by the message.
			return string.Format("[{0}] userid=[{1}] {2}: ",
				time,
				userId,
				type);
		}
	}
}
